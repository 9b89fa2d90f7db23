/*
 * Shows a radial countdown before a spawn. The fill drains from full to empty over the given
 * seconds, in the player's or opponent's colour or a given colour. An optional flash animation
 * then plays, and the indicator removes itself from the canvas.
 */
using System.Collections;
using UnityEngine;
using static UI.UIColorsHelper;
using UI.UIWindowBlock;
using UnityEngine.UI;

namespace Hail.UI {

	public class SpawnIndicatorController : MonoBehaviour {

		[SerializeField]
		private Image Radial;
		[SerializeField]
		private Animation Anim;

		private const string TIMER_FLASH = "UnitTimerFlash";

		[SerializeField]
		private float FadeTime = 0.5f;

		public void ShowSpawn (float seconds, bool isOpponent) {

			if (isOpponent) {
				Radial.color = OpponentColors.ImageColor;
			}
			else {
				Radial.color = PlayerColors.ImageColor;
			}

			// Each call starts a new coroutine. Calling again before one finishes runs two that
			// both write the fill.
			StartCoroutine (RadialRoutine(seconds));
		}

		public void ShowSpawn (float seconds, Color radialColor) {

			Radial.color = radialColor;

			StartCoroutine (RadialRoutine(seconds));
		}

		private IEnumerator RadialRoutine (float seconds) {

			float totalTime = seconds;

			// With seconds at 0 or less, the loop is skipped and the flash starts at once.
			while (totalTime > 0) {

				totalTime -= Time.deltaTime;
				// The fill is remaining time over total time; for example, 0.6 s left of 2 s gives
				// 0.3. The last frame can go below 0, which Image clamps to 0.
				Radial.fillAmount = totalTime / seconds;

				yield return null;
			}

			if (Anim != null) {
				Anim.Play(TIMER_FLASH);

				// Waits for the flash to end before removing the indicator.
				while (Anim.isPlaying) {
					yield return null;
				}
			}

			WindowsManager.RemoveFromCanvas(gameObject);
		}
	}
}
