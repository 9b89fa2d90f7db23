/*
 * Shows progress by scaling a bar's x from 0 to 1, optionally with a label, and animates it over
 * time in coroutines that can be skipped through ISkippable. _isPlaying marks a running animation
 * and gates the tick sound that the Text setter plays. Skip sets a flag that the next frame of a
 * running routine consumes to jump to the end.
 */
using System;
using System.Collections;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	public class ProgressBarController : MonoBehaviour, ISkippable
	{

		[SerializeField]
		private Transform Bar;

		[SerializeField]
		private TextMeshProUGUI TextMesh;

		[SerializeField]
		private float AnimationTime = 1f;

		bool audioBankAvailable = false; 
		public string audioBankId = "ui_progress";

		private bool _isPlaying;
		private bool _skip;

		public string Text
		{
			set
			{
				if (TextMesh != null)
				{
					// Sound plays only mid-animation and only when the label actually changes, so
					// repeated identical text stays silent.
					if (_isPlaying && audioBankAvailable && TextMesh.text != value)
					{
						AudioManager.Instance.PlayFromAudioBank(audioBankId);
					}
					TextMesh.text = value;
				}
			}
		}

		public void Start()
		{
			if (!String.IsNullOrEmpty(audioBankId))
			{
				audioBankAvailable = true;
			}
		}

		public void Set(float progress, string text = "")
		{
			Vector3 localScale = Bar.localScale;
			// Out-of-range progress is clamped, e.g. 1.3 fills the bar and -0.2 empties it.
			float x = Mathf.Clamp(progress, 0f, 1f);

			Bar.localScale = new Vector3(x, localScale.y, localScale.z);

			if (!string.IsNullOrEmpty(text))
			{
				Text = text;
			}
		}

		public void Animate(float target, Action onComplete = null, float timeOverride = 0f)
		{
			StartCoroutine(AnimateRoutine(target, onComplete, timeOverride));
		}

		IEnumerator AnimateRoutine(float target, Action onComplete, float timeOverride)
		{
			_isPlaying = true;

			float animTime = AnimationTime;

			// Overrides of zero or less fall back to AnimationTime.
			if (timeOverride > 0f)
			{
				animTime = timeOverride;
			}

			float elapsed = 0f;

			float startX = Bar.localScale.x;

			while (elapsed <= animTime)
			{
				// Skipping sets elapsed to the full time; after the deltaTime step the lerp factor
				// exceeds 1, Mathf.Lerp clamps it, the bar lands on target and the loop ends.
				if (_skip)
				{
					_skip = false;
					elapsed = animTime;
				}

				elapsed += Time.deltaTime;

				float localX = Mathf.Lerp(startX, target, elapsed / animTime);

				Set(localX, string.Empty);

				yield return null;
			}

			_isPlaying = false;

			if (onComplete != null)
			{
				onComplete();
			}
		}


		public void AnimateWithText(int current, int target, int max, Action onComplete = null, float timeOverride = 0f)
		{
			// Label and bar show the start value at once, before the routine's first frame.
			Set((float)current / (float)max, current + "/" + max);

			StartCoroutine(AnimateWithTextRoutine(current, target, max, onComplete, timeOverride));
		}

		IEnumerator AnimateWithTextRoutine(int current, int target, int max, Action onComplete, float timeOverride)
		{
			_isPlaying = true;

			float animTime = AnimationTime;

			if (timeOverride > 0f)
			{
				animTime = timeOverride;
			}

			float barAnimTime = animTime;

			// When target exceeds max the bar fills up as the counter hits max and the counter
			// keeps running, e.g. current 5, target 15, max 10, time 1: bar time 1 * (1 - 5/10) = 0.5.
			if (target - max > 0)
			{
				barAnimTime = animTime * (1f - (float)Mathf.Abs(target - max) / (float)(target - current));
			}

			float elapsed = 0f;

			float startX = Bar.localScale.x;

			int currentAmount = current;

			while (elapsed <= animTime)
			{
				if (_skip)
				{
					_skip = false;
					elapsed = animTime;
				}

				elapsed += Time.deltaTime;

				// The cast truncates, e.g. 5 to 15 at factor 0.55 gives 10.5, shown as 10; the
				// last frame's factor exceeds 1, so the counter ends on target.
				currentAmount = (int)Mathf.Lerp(current, target, elapsed / (animTime));

				// The bar target is capped at full, and the shorter bar time lets the bar finish
				// before the counter.
				float localX = Mathf.Lerp(startX, Mathf.Min((float)target / (float)max, 1f), elapsed / (barAnimTime));

				Set(localX, string.Empty);

				Text = currentAmount + "/" + max;

				yield return null;
			}

			_isPlaying = false;

			if (onComplete != null)
			{
				onComplete();
			}
		}

		public bool IsPlaying()
		{
			return _isPlaying;
		}

		public void Skip()
		{
			_skip = true;
		}

		public string SkipId
		{
			get
			{
				return this.gameObject.name;
			}
		}
	}
}
