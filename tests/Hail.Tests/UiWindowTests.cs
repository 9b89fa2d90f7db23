/*
 * Checks WindowsManager against the real ui_bundle. The constructor resets the engine, starts the
 * bundle load, and runs one frame. It then takes the popup layer from the MainUICanvas under the
 * manager. The tests open and close windows and alerts, check the dimmer's sibling order, and
 * check when fade callbacks run.
 */
using System;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Keystone.UI;
using Hail.UI;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	[Collection("Engine")]
	public class UiWindowTests
	{
		private readonly Transform _popups;

		/// <summary>The ui_bundle loaded as the start does it; MainUI comes from it on first use.</summary>
		public UiWindowTests()
		{
			Fresh.Engine();
			AssetManager assets = new GameObject("Setup").AddComponent<AssetManager>();
			assets.StartCoroutine(assets.LoadBundleAsync("ui_bundle"));
			PlayerLoop.Frame();
			// This lookup relies on the bundle load and the MainUI creation finishing within the
			// single frame above.
			_popups = WindowsManager.Instance.transform.Find("MainUICanvas/PopupLayer");
		}

		[Fact]
		public void AWindowOpensFromItsViewOnItsLayerAndIsDestroyedWhenClosed()
		{
			LoadingViewController window = WindowsManager.Open<LoadingViewController>("Hail/Loading/GenericLoadingView", UILayer.DIALOGUE);
			PlayerLoop.Frame();

			Assert.Same(WindowsManager.Instance.transform.Find("MainUICanvas/DialogueLayer"), window.transform.parent);
			// A window is named after the view path it was opened from.
			Assert.Equal("Hail/Loading/GenericLoadingView", window.name);
			Assert.True(window.TopMostWindow);
			Assert.Equal(1, WindowsManager.GetWindowCountForLayer(UILayer.DIALOGUE));

			window.Close();
			PlayerLoop.Frame();
			// A destroyed object compares equal to null only through Unity's == operator, so
			// Assert.Null is not used here.
			Assert.True(window == null);
			Assert.Null(WindowsManager.Open("Hail/Missing"));
		}

		[Fact]
		public void AnAlertShowsItsTextsAndAButtonRunsItsActionAndClosesIt()
		{
			List<string> log = new List<string>();
			Alert.Show(new Alert.Config
			{
				Title = "Quit", Message = "Sure?", ButtonInfo = new List<string> { "Yes", "No" },
				WindowActions = new List<Action> { () => log.Add("yes") }, OnClose = () => log.Add("closed")
			});
			// The newest alert is the last child of the popup layer.
			Transform alert = _popups.GetChild(_popups.childCount - 1);
			Assert.Equal("Quit", alert.Find("Title").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("Sure?", alert.Find("Message").GetComponent<TMPro.TextMeshProUGUI>().text);

			Pointer.Click(alert.Find("Buttons/Yes").gameObject);
			PlayerLoop.Frame();

			// The pressed button's action runs before OnClose. Only the first button has an
			// action.
			Assert.Equal(new[] { "yes", "closed" }, log);
			Assert.True(alert == null);
		}

		[Fact]
		public void TheDimmerStaysUnderTheTopPopupAndClosingALayerClosesAllOfIt()
		{
			Alert.Show(new Alert.Config { Title = "first" });
			Alert.Show(new Alert.Config { Title = "second" });
			Transform dimmer = _popups.Find("Dimmer");
			// The dimmer sits at childCount - 2, directly under the topmost popup.
			Assert.Equal(_popups.childCount - 2, dimmer.GetSiblingIndex());

			WindowsManager.CloseAllOnLayer(UILayer.POPUP);
			PlayerLoop.Frame();

			Assert.Equal(0, WindowsManager.GetWindowCountForLayer(UILayer.POPUP));
			// The dimmer survives closing the whole layer and ends up as its first child.
			Assert.Same(dimmer, _popups.GetChild(0));
		}

		[Fact]
		public void AFadeToWhereTheScreenAlreadyIsRunsItsCallbackAtOnceAndNotAgainAfterTheNextFade()
		{
			int fadedIn = 0, fadedOut = 0;
			bool done = false;
			WindowsManager.FadeIn(() => fadedIn++);
			WindowsManager.FadeOut(() => done = true);
			// RunUntil gives up after 5 seconds, and the assertion then fails.
			Assert.True(PlayerLoop.RunUntil(() => done, 5f));
			// This fade-out is requested right after a completed fade-out.
			WindowsManager.FadeOut(() => fadedOut++);

			done = false;
			WindowsManager.FadeIn(() => done = true);
			Assert.True(PlayerLoop.RunUntil(() => done, 5f));
			done = false;
			WindowsManager.FadeOut(() => done = true);
			Assert.True(PlayerLoop.RunUntil(() => done, 5f));

			// Each counting callback ran exactly once, even though further fades of both kinds
			// followed, so a callback is not kept for later fades.
			Assert.Equal((1, 1), (fadedIn, fadedOut));
		}
	}
}
