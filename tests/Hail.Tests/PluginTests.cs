/*
 * Exercises tweened UI helpers on the headless engine. SwapUtility moves two cards into each
 * other's slot with an animation, and LeanTween value tweens are checked for delay and
 * cancellation. PlayerLoop.Run advances engine time by a set amount, so each assertion sees a
 * known point in the tween.
 */
using System.Collections.Generic;
using Hail.UI;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	[Collection("Engine")]
	public class PluginTests
	{
		public PluginTests()
		{
			Fresh.Engine();
		}

		/// <summary>
		/// The card sits under its own "Slot" object at the given position. The test treats the
		/// Swapable's SwapContainer as that slot.
		/// </summary>
		private static SwapUtility.Swapable Card(string name, Vector3 at)
		{
			Transform container = new GameObject(name + "Slot").transform;
			container.position = at;
			GameObject card = new GameObject(name);
			card.transform.SetParent(container, false);
			return card.AddComponent<SwapUtility.Swapable>();
		}

		[Fact]
		public void SwapTweensTwoCardsIntoEachOthersPlaceAndCallsBackOnce()
		{
			SwapUtility.Swapable a = Card("a", new Vector3(0f, 0f, 0f));
			SwapUtility.Swapable b = Card("b", new Vector3(10f, 0f, 0f));
			Transform slotA = a.SwapContainer, slotB = b.SwapContainer;
			Transform area = new GameObject("swapArea").transform;
			int completed = 0;

			SwapUtility.SwapAnimated(area, a, b, 0.5f, () => completed++);
			// A quarter second into the 0.5 s swap, card a is held under the swap area and b has
			// left x = 10. The callback has not run yet.
			PlayerLoop.Run(0.25f);
			Assert.Same(area, a.SwapContainer);
			Assert.NotEqual(10f, b.transform.position.x);
			Assert.Equal(0, completed);

			// At 0.75 s in total the swap is over: the positions and containers are exchanged, and
			// the callback has run exactly once.
			PlayerLoop.Run(0.5f);
			Assert.Equal(10f, a.transform.position.x, 3);
			Assert.Equal(0f, b.transform.position.x, 3);
			Assert.Same(slotB, a.SwapContainer);
			Assert.Same(slotA, b.SwapContainer);
			Assert.Equal(1, completed);
		}

		[Fact]
		public void ADelayedTweenWaitsAndACancelledOneStopsWithoutCompleting()
		{
			GameObject go = new GameObject("g");
			List<float> values = new List<float>();
			bool completed = false;
			LeanTween.value(go, values.Add, 0f, 1f, 1f).setDelay(0.5f).setOnComplete(() => completed = true);

			// At 0.4 s the 0.5 s delay still holds, so no value has been reported. At 1.0 s about
			// half of the 1 s tween has run, hence the 0.2 to 0.8 range.
			PlayerLoop.Run(0.4f);
			Assert.Empty(values);
			PlayerLoop.Run(0.6f);
			float reached = values[values.Count - 1];
			Assert.InRange(reached, 0.2f, 0.8f);

			// Cancelling by the object stops any further values: the last one stays as it was and
			// the completion callback never runs.
			LeanTween.cancel(go);
			PlayerLoop.Run(1f);
			Assert.Equal(reached, values[values.Count - 1]);
			Assert.False(completed);
		}
	}
}
