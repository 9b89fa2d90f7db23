/*
 * Fades a full-screen image out and back in, through Animator triggers or, when skipping
 * animation, by setting its alpha directly. FadeOut activates the object and counts a pending
 * fade-out. FadeIn counts a fade-in, and its completion hides the object and clears Fading only
 * once both counters are back to zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	public class FaderController : MonoBehaviour
	{
		public enum State
		{
			FADE_IN_IDLE,
			FADING_OUT,
			FADE_OUT_IDLE,
			FADING_IN
		}

		public Image Image;
		public Animator Animator;

		public bool Fading;

		bool _skipAnimation;

		private int _fadeOutCount = 0;
		private int _fadeInCount = 0;

		private State _faderState;

		public State FaderState
		{
			get
			{
				return _faderState;
			}
		}

		public void Init(bool skipAnimation = false)
		{
			_skipAnimation = skipAnimation;

			if (_skipAnimation)
			{
				Animator.enabled = false;
			}

			this.gameObject.SetActive(false);
		}

		public void FadeOut(bool hasThrobber = false, Action onComplete = null)
		{

			if (hasThrobber)
			{
				// Second to last, so the last child stays drawn above the fader.
				this.transform.SetSiblingIndex(this.transform.parent.childCount - 2);
			}
			else
			{
				this.transform.SetAsLastSibling();
			}

			this.gameObject.SetActive(true);

			Fading = true;

			// Counted so that a fade-in finishing while this fade-out still runs leaves the fader
			// active.
			_fadeOutCount++;

			_faderState = State.FADING_OUT;

			TriggerAnimator("FadeOut", () =>
			{
				_faderState = State.FADE_OUT_IDLE;
				_fadeOutCount--;

				if (onComplete != null)
				{
					onComplete();
				}
			});
		}

		public void FadeIn(Action<bool> onFadeIn = null)
		{
			_fadeInCount++;

			_faderState = State.FADING_IN;

			TriggerAnimator("FadeIn", () =>
			{
				_faderState = State.FADE_IN_IDLE;

				_fadeInCount--;

				bool allFadeCompleted = false;

				// E.g. FadeOut, then FadeIn before the fade-out completes: the out count is still
				// 1, so the fader stays visible and onFadeIn gets false.
				if (_fadeInCount == 0 && _fadeOutCount == 0)
				{
					this.gameObject.SetActive(false);
					Fading = false;
					allFadeCompleted = true;
				}

				if (onFadeIn != null)
				{
					onFadeIn(allFadeCompleted);
				}
			});
		}

		private void TriggerAnimator(string trigger, Action onComplete = null)
		{
			// Skipping applies the end alpha and calls onComplete before returning, so callers see
			// the state change synchronously.
			if (_skipAnimation)
			{
				if (trigger == "FadeOut")
				{
					ToggleTransparency(false);
				}
				else
				{
					ToggleTransparency(true);
				}

				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			StartCoroutine(Animator.TriggerWithCallback(trigger, () =>
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}));
		}

		private void ToggleTransparency(bool transparent)
		{
			Color color = Image.color;

			if (transparent)
			{
				color.a = 0;
			}
			else
			{
				color.a = 1f;
			}

			Image.color = color;
		}
	}
}
