/*
 * Checks that the headless engine behaves as Unity does: the order of object messages, waking on
 * activation, coroutine waits, destroy at the end of a frame, the remapping done by Instantiate,
 * and PlayerPrefs kept in a file. Recorder appends each message name to the static Calls list,
 * which the constructor clears. Fresh.Engine empties the scene and gives the prefs a new folder,
 * so no test sees another's state.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	/// <summary>
	/// Tests in this collection run one at a time, since the scene, Recorder.Calls and the prefs
	/// path are static.
	/// </summary>
	[CollectionDefinition("Engine", DisableParallelization = true)]
	public class EngineCollection
	{
	}

	/// <summary>Fresh engine state for a test: no objects, saved prefs in a folder of its own.</summary>
	public static class Fresh
	{
		public static void Engine()
		{
			Scene.Clear();
			// A new temp folder on each call, so no prefs file is read from an earlier test.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "hail-tests-" + System.Guid.NewGuid().ToString("N"));
		}
	}

	public class Recorder : MonoBehaviour
	{
		public static List<string> Calls = new List<string>();
		public Transform target;
		public GameObject other;

		private void Awake() { Calls.Add("Awake"); }
		private void OnEnable() { Calls.Add("OnEnable"); }
		private void Start() { Calls.Add("Start"); }
		private void Update() { Calls.Add("Update"); }
		private void LateUpdate() { Calls.Add("LateUpdate"); }
		private void OnDisable() { Calls.Add("OnDisable"); }
		private void OnDestroy() { Calls.Add("OnDestroy"); }

		/// <summary>
		/// Goes through each kind of yield in turn and logs after each, so the log shows when each
		/// wait ended.
		/// </summary>
		public IEnumerator Waits(List<string> log)
		{
			log.Add("begin");
			yield return null;
			log.Add("next frame");
			yield return new WaitForSeconds(0.5f);
			log.Add("after 0.5s");
			// An IEnumerator yielded directly runs as a nested routine, as the one started with
			// StartCoroutine below does, so "nested" is logged twice.
			yield return Nested(log);
			log.Add("after nested");
			yield return StartCoroutine(Nested(log));
			log.Add("after coroutine");
		}

		private IEnumerator Nested(List<string> log)
		{
			yield return new WaitForEndOfFrame();
			log.Add("nested");
		}
	}

	[Collection("Engine")]
	public class EngineTests
	{
		public EngineTests()
		{
			Fresh.Engine();
			Recorder.Calls.Clear();
		}

		[Fact]
		public void MessagesArriveInTheEnginesOrder()
		{
			GameObject go = new GameObject("a");
			go.AddComponent<Recorder>();
			// AddComponent on an active object runs Awake and OnEnable at once; Start waits for
			// the next frame, ahead of its first Update.
			Assert.Equal(new[] { "Awake", "OnEnable" }, Recorder.Calls);

			PlayerLoop.Frame();
			Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate" }, Recorder.Calls);

			Recorder.Calls.Clear();
			go.SetActive(false);
			PlayerLoop.Frame();
			go.SetActive(true);
			Object.Destroy(go);
			// Destroy is deferred, so before the frame only the disable and enable from SetActive
			// have run.
			Assert.Equal(new[] { "OnDisable", "OnEnable" }, Recorder.Calls);
			PlayerLoop.Frame();
			// The destroyed object still gets Update and LateUpdate in that frame, and only then
			// OnDisable and OnDestroy.
			Assert.Equal(new[] { "OnDisable", "OnEnable", "Update", "LateUpdate", "OnDisable", "OnDestroy" }, Recorder.Calls);
		}

		[Fact]
		public void AnInactiveObjectIsAwokenOnlyWhenActivated()
		{
			GameObject parent = new GameObject("p");
			parent.SetActive(false);
			GameObject child = new GameObject("c");
			child.transform.SetParent(parent.transform, false);
			child.AddComponent<Recorder>();
			Assert.Empty(Recorder.Calls);
			parent.SetActive(true);
			Assert.Equal(new[] { "Awake", "OnEnable" }, Recorder.Calls);
		}

		[Fact]
		public void CoroutinesWaitForFramesSecondsAndNestedRoutines()
		{
			Recorder r = new GameObject("a").AddComponent<Recorder>();
			List<string> log = new List<string>();
			r.StartCoroutine(r.Waits(log));
			Assert.Equal(new[] { "begin" }, log);
			PlayerLoop.Frame();
			Assert.Equal(new[] { "begin", "next frame" }, log);
			PlayerLoop.Run(0.4f);
			// After 0.4 seconds the half-second wait has not ended, so the log holds two lines; by
			// 0.6 it has, and both end-of-frame waits finish within that run.
			Assert.Equal(2, log.Count);
			PlayerLoop.Run(0.2f);
			Assert.Equal(new[] { "begin", "next frame", "after 0.5s", "nested", "after nested", "nested", "after coroutine" }, log);
		}

		[Fact]
		public void StoppedOrDeactivatedCoroutinesDoNotResume()
		{
			Recorder r = new GameObject("a").AddComponent<Recorder>();
			List<string> log = new List<string>();
			Coroutine c = r.StartCoroutine(r.Waits(log));
			r.StopCoroutine(c);
			r.StartCoroutine(r.Waits(log));
			r.gameObject.SetActive(false);
			r.gameObject.SetActive(true);
			PlayerLoop.Run(1f);
			// Only the synchronous first step of each routine ran: the first was stopped, and
			// deactivating the object stopped the second, which reactivating does not restart.
			Assert.Equal(new[] { "begin", "begin" }, log);
		}

		[Fact]
		public void DestroyTakesEffectAtTheEndOfTheFrame()
		{
			GameObject go = new GameObject("a");
			Recorder r = go.AddComponent<Recorder>();
			Object.Destroy(go);
			Assert.False(go == null);
			Assert.True(r);
			PlayerLoop.Frame();
			// Once destroyed, both objects compare equal to null and convert to false, though the
			// references still point at them.
			Assert.True(go == null);
			Assert.True(r == null);
			Assert.False(r);
			Assert.Null(GameObject.Find("a"));
		}

		[Fact]
		public void InstantiatePointsReferencesInsideTheHierarchyAtTheClones()
		{
			GameObject outside = new GameObject("outside");
			GameObject root = new GameObject("root");
			GameObject child = new GameObject("child");
			child.transform.SetParent(root.transform, false);
			child.transform.localPosition = new Vector3(1, 2, 3);
			Recorder r = root.AddComponent<Recorder>();
			r.target = child.transform;
			r.other = outside;
			Recorder.Calls.Clear();

			Recorder clone = Object.Instantiate(r);

			Assert.Equal("root(Clone)", clone.name);
			// A reference into the copied hierarchy now points at the clone's child; the reference
			// to an object outside it is kept.
			Assert.NotSame(child.transform, clone.target);
			Assert.Same(clone.transform.GetChild(0), clone.target);
			Assert.Equal(new Vector3(1, 2, 3), clone.target.localPosition);
			Assert.Same(outside, clone.other);
			Assert.Equal(new[] { "Awake", "OnEnable" }, Recorder.Calls);
		}

		[Fact]
		public void PlayerPrefsAreKeptInAFile()
		{
			PlayerPrefs.SetString("k", "v");
			PlayerPrefs.SetInt("n", 3);
			PlayerPrefs.Save();
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "playerprefs.json")));
			Assert.Equal("v", PlayerPrefs.GetString("k"));
			Assert.Equal(3, PlayerPrefs.GetInt("n"));
			Assert.Equal(7, PlayerPrefs.GetInt("missing", 7));
		}
	}
}
