/*
 * Tests FXPoolManager, which hands out instances of a prefab under a key and counts those out, and
 * FXBase, which fires its FXTrack's events over its length. CountingEvent counts StartEvent calls,
 * so the test can see how often its event fired.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	public class CountingEvent : FXEvent
	{
		public int Started;

		public override void StartEvent()
		{
			Started++;
		}
	}

	[Collection("Engine")]
	public class FxTests
	{
		public FxTests()
		{
			Fresh.Engine();
		}

		[Fact]
		public void ThePoolHandsBackWhatWasReleasedAndCountsWhatIsOut()
		{
			GameObject prefab = new GameObject("bar");
			GameObject first = FXPoolManager.Instance.Get(prefab, "bar");
			GameObject second = FXPoolManager.Instance.Get(prefab, "bar");
			Assert.Equal(2, FXPoolManager.Instance.GetActiveCount("bar"));

			FXPoolManager.Instance.Release(first);
			// A second release of the same object is not counted again, so the active count goes
			// from 2 to 1.
			FXPoolManager.Instance.Release(first);
			Assert.False(first.activeSelf);
			Assert.Equal(1, FXPoolManager.Instance.GetActiveCount("bar"));
			Assert.Same(first, FXPoolManager.Instance.Get(prefab, "bar"));
			Assert.True(first.activeSelf);
			Assert.NotSame(second, first);

			GameObject stranger = new GameObject("stranger");
			FXPoolManager.Instance.Release(stranger);
			// An object the pool never handed out is destroyed when released, so after the frame
			// it compares equal to null.
			PlayerLoop.Frame();
			Assert.True(stranger == null);
		}

		[Fact]
		public void ATimelineFiresItsTrackEventsOnTimeAndEndsUnlessItLoops()
		{
			GameObject go = new GameObject("ec");
			FXBase fx = go.AddComponent<FXBase>();
			fx.fxLength = 0.5f;
			FXTrack track = go.AddComponent<FXTrack>();
			CountingEvent late = new CountingEvent { time = 0.2f };
			track.events = new List<FXEvent> { late };
			track.Prefab = new GameObject("spark");

			fx.Play();
			Assert.Equal(0, late.Started);
			Assert.Same(go.transform, track.PrefabInstance.transform.parent);
			PlayerLoop.Run(0.3f);
			Assert.Equal(1, late.Started);
			Assert.False(fx.HasFinished());
			PlayerLoop.Run(0.3f);
			Assert.True(fx.HasFinished());
			Assert.Equal(FXBase.FXState.FINISHED, fx.currentState);
			Assert.Null(track.PrefabInstance);

			fx.loop = true;
			fx.CurrentTime = 0f;
			fx.Play();
			PlayerLoop.Run(1.0f);
			// Looping, the 0.5-second timeline runs twice in 1.0 seconds and fires the event at
			// 0.2 twice more: 1 + 2 = 3.
			Assert.Equal(3, late.Started);
			Assert.False(fx.HasFinished());
		}
	}
}
