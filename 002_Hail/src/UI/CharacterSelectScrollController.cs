/*
 * Animates a horizontal selector between its two ends and reports which hero is chosen. A drag in
 * either direction snaps the scroll rect fully right or left with a coroutine, then passes Orc or
 * Human to the Init callback. CharacterSelectController also calls Scroll and reads Scrolling to
 * ignore clicks during the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
	public class CharacterSelectScrollController : MonoBehaviour
	{
		public ScrollRect SelectorScrollRect;
		public float ScrollDuration = 0.2f;
		public bool ScrollEnabled = true;

		/// <summary>
		/// True for the whole coroutine; OnScroll and CharacterSelectController's click handler
		/// both return early while it is set.
		/// </summary>
		internal bool Scrolling = false;
		private int _currentIndex = 0;
		private float _currentScroll = 0;

		private System.Action<CharacterSelectController.Heroes> _onSelect;
		// Use this for initialization
		void Start () 
		{
			SelectorScrollRect.onValueChanged.AddListener(OnScroll);
		}

		public void Init(System.Action<CharacterSelectController.Heroes> onSelect)
		{
			_onSelect = onSelect;
		}

        void SelectCharacter(CharacterSelectController.Heroes character)
		{
			if (_onSelect != null) 
			{
				_onSelect(character);
			}
		}

		public void Scroll(int target, int total, System.Action callback = null)
		{
			// Turns target into a normalized position, so target 1 of total 2 scrolls to 0.5.
			InternalScroll(_currentScroll, (float)target / total, callback);
		}

		void InternalScroll(float start, float end, System.Action callback = null)
		{
			StartCoroutine(ScrollRoutine(start, end, callback));
		}

		public void OnScroll(Vector2 pos)
		{
			if (!ScrollEnabled) return;
			// Vertical movement is reset on every change, even during the animation.
			SelectorScrollRect.verticalNormalizedPosition = 0;
			if (Scrolling) return;

			// Any move right of the last settled position snaps to 1 and selects Orc; any move
			// left snaps to 0 and selects Human.
			if (SelectorScrollRect.horizontalNormalizedPosition > _currentScroll && _currentScroll != 1)
			{
                InternalScroll(0, 1, delegate() 
				{
					SelectCharacter(CharacterSelectController.Heroes.Orc);
				});
			}
			else if (SelectorScrollRect.horizontalNormalizedPosition < _currentScroll && _currentScroll != 0)
			{
                InternalScroll(1, 0, delegate() 
	            {
		            SelectCharacter(CharacterSelectController.Heroes.Human);
	            });
			}
		}

		IEnumerator ScrollRoutine(float start, float final, System.Action callback = null)
		{
			// Scrolling is set before the position changes, so the onValueChanged events fired by
			// the writes below return early in OnScroll instead of starting another scroll.
			// Disabling the ScrollRect stops user dragging during the animation.
			Scrolling = true;
			SelectorScrollRect.enabled = false;
			if (ScrollDuration > 0)
			{
				float currTime = 0;
				float currentPos = start;
				while (currTime < ScrollDuration)
				{
					currTime += Time.deltaTime;
					// Lerp clamps its factor, so a last frame past ScrollDuration still lands on
					// final. With 0.2 s and 0.05 s frames, the factors are 0.25, 0.5, 0.75 and 1.
					_currentScroll = Mathf.Lerp(start, final, currTime / ScrollDuration);
					SelectorScrollRect.horizontalNormalizedPosition = _currentScroll;
					yield return null;
				}
			}

			// Covers a ScrollDuration of zero or less, where the loop is skipped and the jump is
			// immediate.
			_currentScroll = final;
			SelectorScrollRect.horizontalNormalizedPosition = _currentScroll;

			Scrolling = false;
			SelectorScrollRect.enabled = true;

			// The callback runs only after the ScrollRect is enabled again.
			if (callback != null) 
			{
				callback();
            }
		}
	}
}
