/*
 * Drives the UI layer under the headless engine. Views are written as JSON descriptions and loaded
 * back as asset bundles. They refer to the helper types here by type name, or take them as
 * listener or delegate. Each test builds a view, acts on it with Pointer.Click and
 * PlayerLoop.Frame, and checks the resulting hierarchy and callbacks.
 */
using System.Collections.Generic;
using System.IO;
using BELNEZA;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Hail.Tests
{
	/// <summary>
	/// The panel test's view sets only Target, by child path. The test expects Label, Icon and
	/// Names to be filled anyway: Label with a child named Label, Icon with an Image child, and
	/// Names with an empty list. Rename is the method the Ok button's onClick calls.
	/// </summary>
	public class UiPanel : MonoBehaviour
	{
		public Transform Target;
		public TextMeshProUGUI Label;
		/// <summary>
		/// The field is private and serialized, with only a getter, so a non-null Icon can come
		/// only from the view loading.
		/// </summary>
		[SerializeField] private Graphic _Icon;
		public List<string> Names;

		public Graphic Icon
		{
			get { return _Icon; }
		}

		public void Rename(string newName)
		{
			name = newName;
		}
	}

	/// <summary>
	/// Each callback is stored as a string, "setup" or "previous&gt;current", so a test can compare
	/// the whole call order at once, for example "-1&gt;0" followed by "setup".
	/// </summary>
	public class TabRecorder : ITabViewListener
	{
		public List<string> Changes = new List<string>();

		public void OnTabsSetup()
		{
			Changes.Add("setup");
		}

		public void OnTabChange(int previousTab, int currentTab)
		{
			Changes.Add(previousTab + ">" + currentTab);
		}
	}

	/// <summary>
	/// Every cell comes from the same view path. SetCell keeps the last cell handed over for each
	/// index, which lets the test read positions and check reuse. Count is public so a test can
	/// shrink the list.
	/// </summary>
	public class CellList : IScrollViewDelegate
	{
		public int Count = 3;
		public Dictionary<int, ScrollViewCell> Cells = new Dictionary<int, ScrollViewCell>();

		public int CellCount() { return Count; }
		public string GetCellPath(int index) { return "Test/Cell"; }
		public void SetCell(int index, ScrollViewCell cell) { Cells[index] = cell; }
	}

	/// <summary>Views written to a folder of their own, read as the asset bundle of that name.</summary>
	public static class TestViews
	{
		public static AssetBundle Bundle(string name, Dictionary<string, string> views)
		{
			// A new Guid folder on every call keeps two bundles with the same name, such as
			// test_bundle in separate tests, from sharing files. The bundle's name is the last
			// folder segment.
			string dir = Path.Combine(Path.GetTempPath(), "hail-views-" + System.Guid.NewGuid().ToString("N"), name);
			foreach (KeyValuePair<string, string> view in views)
			{
				string file = Path.Combine(dir, view.Key + ".json");
				// Keys may contain slashes, as in "test/cell", which become subfolders, so each
				// file creates its own directory.
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				// Single quotes become double quotes so the JSON can sit inside C# strings. As a
				// result, a view cannot contain a literal single quote.
				File.WriteAllText(file, view.Value.Replace('\'', '"'));
			}
			return WWW.LoadFromCacheOrDownload(dir, 1).assetBundle;
		}
	}

	[Collection("Engine")]
	public class UiTests
	{
		public UiTests()
		{
			Fresh.Engine();
		}

		[Fact]
		public void AClickReachesAButtonOnlyWhileItIsActiveAndInteractable()
		{
			int clicks = 0;
			// The RectTransform makes the button a UI object that Pointer.Click can reach.
			Button button = new GameObject("button", typeof(RectTransform)).AddComponent<Button>();
			GameObject label = new GameObject("label", typeof(RectTransform));
			label.transform.SetParent(button.transform, false);
			button.onClick.AddListener(() => clicks++);

			// The click lands on the child label and still reaches the parent button.
			Assert.True(Pointer.Click(label));
			Assert.Equal(1, clicks);

			// Three blocked states follow: the button not interactable, a CanvasGroup not
			// interactable, and the object inactive. Only the inactive case checks that Click
			// returns false, but the count must stay at 1 through all three.
			button.interactable = false;
			Pointer.Click(button.gameObject);
			button.interactable = true;
			button.gameObject.AddComponent<CanvasGroup>().interactable = false;
			Pointer.Click(button.gameObject);
			// The CanvasGroup is removed at once, so it cannot still block the next click.
			Object.DestroyImmediate(button.GetComponent<CanvasGroup>());
			button.gameObject.SetActive(false);
			Assert.False(Pointer.Click(button.gameObject));
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void AViewFillsWhatItLeavesEmptyAndItsClonesReferToTheirOwnChildren()
		{
			AssetBundle bundle = TestViews.Bundle("test_bundle", new Dictionary<string, string>
			{
				["panel"] = "{ 'name': 'Panel', 'components': [ { 'type': 'Hail.Tests.UiPanel', 'Target': 'Body/Inner' } ], 'children': [ { 'name': 'Body', 'children': [ { 'name': 'Inner' } ] },"
					+ "{ 'name': 'Ok', 'components': [ { 'type': 'Button', 'onClick': [ { 'target': '.', 'method': 'Rename', 'argument': 'renamed' } ] } ] } ] }"
			});
			// Assets are loaded as assets/bundles/<bundle>/<key>.prefab.
			GameObject template = (GameObject)bundle.LoadAsset("assets/bundles/test_bundle/panel.prefab");
			// The loaded template is inactive and cannot be found in the scene, so loading alone
			// puts no live Panel in play.
			Assert.False(template.activeInHierarchy);
			Assert.Null(GameObject.Find("Panel"));

			UiPanel panel = Object.Instantiate(template).GetComponent<UiPanel>();

			// Target must point into the clone's own children, not the template's.
			Assert.Same(panel.transform.Find("Body/Inner"), panel.Target);
			Assert.Same(panel.transform.Find("Label"), panel.Label.transform);
			Assert.IsType<Image>(panel.Icon);
			Assert.Same(panel.transform, panel.Icon.transform.parent);
			Assert.Empty(panel.Names);
			Pointer.Click(panel.transform.Find("Ok").gameObject);
			// The onClick target "." resolves to the clone, so only the clone is renamed.
			Assert.Equal("renamed", panel.name);
			Assert.Equal("Panel", template.name);
			Assert.Null(bundle.LoadAsset("assets/bundles/test_bundle/missing.prefab"));
			Assert.Null(Resources.Load("Missing/View"));
			// A Sprite load from a missing path still returns a sprite, named after the last path
			// segment, while the untyped load returns null.
			Assert.Equal("icon", Resources.Load<Sprite>("Missing/icon").name);
		}

		[Fact]
		public void ATabViewSwitchesTabsOnAClickAndTellsItsListeners()
		{
			// The tab controller is wired by path to a TabView with two cells and to a toggle
			// group of two buttons in the same order.
			AssetBundle bundle = TestViews.Bundle("test_bundle", new Dictionary<string, string>
			{
				["tabs"] = "{ 'name': 'Tabs', 'components': [ { 'type': 'UI.UITabViewNavigationController', '_TabView': 'View', '_TabConfigs': [ 'View/News', 'View/Mail' ], '_TabButtons': 'Buttons' } ], 'children': ["
					+ "{ 'name': 'View', 'components': [ { 'type': 'TabView' } ], 'children': [ { 'name': 'News', 'components': [ { 'type': 'TabViewCell' } ] }, { 'name': 'Mail', 'components': [ { 'type': 'TabViewCell' } ] } ] },"
					+ "{ 'name': 'Buttons', 'components': [ { 'type': 'ButtonBaseToggleGroup', '_Buttons': [ 'Buttons/News', 'Buttons/Mail' ] } ], 'children': [ { 'name': 'News', 'components': [ { 'type': 'ButtonBaseController' } ] }, { 'name': 'Mail', 'components': [ { 'type': 'ButtonBaseController' } ] } ] } ] }"
			});
			GameObject tabs = Object.Instantiate((GameObject)bundle.LoadAsset("assets/bundles/test_bundle/tabs.prefab"));
			TabView view = tabs.GetComponentInChildren<TabView>();
			TabRecorder recorder = new TabRecorder();
			view.AddListener(recorder);

			// The setup callbacks arrive only after a frame, and the change from -1 to 0 is
			// reported before "setup".
			PlayerLoop.Frame();
			Assert.Equal(new[] { "-1>0", "setup" }, recorder.Changes);
			Assert.True(view.GetTab(0).gameObject.activeSelf);
			Assert.False(view.GetTab(1).gameObject.activeSelf);

			// No frame follows the click, so the tab switch and the button states must update
			// synchronously.
			Pointer.Click(tabs.transform.Find("Buttons/Mail").gameObject);

			Assert.Equal(new[] { "-1>0", "setup", "0>1" }, recorder.Changes);
			Assert.Equal(1, view.CurrentTab);
			Assert.False(view.GetTab(0).gameObject.activeSelf);
			Assert.True(view.GetTab(1).gameObject.activeSelf);
			Assert.Equal(ButtonState.SELECTED, tabs.transform.Find("Buttons/Mail").GetComponent<ButtonBaseController>().state);
			Assert.Equal(ButtonState.ACTIVE, tabs.transform.Find("Buttons/News").GetComponent<ButtonBaseController>().state);
		}

		[Fact]
		public void AScrollViewFillsItsCellsFromItsDelegateAndReusesThem()
		{
			AssetBundle ui = TestViews.Bundle("ui_bundle", new Dictionary<string, string>
			{
				["test/cell"] = "{ 'name': 'Cell', 'components': [ { 'type': 'RectTransform', 'sizeDelta': [ 200, 50 ] }, { 'type': 'ScrollViewCell' } ] }",
				["test/list"] = "{ 'name': 'List', 'components': [ { 'type': 'ScrollRect', 'content': 'Content' }, { 'type': 'BELNEZA.Keystone.UI.ScrollView', 'Direction': 'Vertical' } ], 'children': [ { 'name': 'Content' } ] }"
			});
			// The test bundle is placed straight into AssetManager's bundle table under ui_bundle.
			// UIPrefabsManager then finds "Test/List", even though the bundle's keys were written
			// in lowercase.
			new GameObject("Setup").AddComponent<AssetManager>().GetBundles()["ui_bundle"] = ui;
			ScrollView list = Hail.UI.UIPrefabsManager.Load<ScrollView>("Test/List");
			CellList cells = new CellList();
			list.Delegate = cells;

			PlayerLoop.Frame();

			Assert.Equal(3, cells.Cells.Count);
			Assert.Equal(3, list.ScrollRect.content.childCount);
			// Cells are 50 high and stacked vertically, so index 2 sits at 2 × 50 = 100 below the
			// top.
			Assert.Equal(new Vector2(0, -100), cells.Cells[2].RectTransform.anchoredPosition);
			// The reuse id is the path GetCellPath returned.
			Assert.Equal("Test/Cell", cells.Cells[2].ReuseId);
			Assert.Null(Hail.UI.UIPrefabsManager.Load("Test/Missing"));

			List<ScrollViewCell> before = new List<ScrollViewCell>(cells.Cells.Values);
			cells.Count = 1;
			// Clearing the record first means only cells handed out after the refresh are counted.
			cells.Cells.Clear();
			list.SetDirty();
			PlayerLoop.Frame();
			// Content still holds three children after shrinking to one, so unused cells are kept,
			// and the one cell given out is an earlier instance.
			Assert.Equal(3, list.ScrollRect.content.childCount);
			Assert.Single(cells.Cells);
			Assert.Contains(cells.Cells[0], before);
		}
	}
}
