/*
 * Plays a window's intro, idle and outro clips from its Animation component, found by position
 * rather than by name. StartIntroSequence moves the window off screen for one frame, moves it
 * back, then chains intro into idle before running the callback. A missing clip just runs the
 * callback at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Keystone;
using UnityEngine;

namespace Hail.UI
{

	[RequireComponent(typeof(Animation))]
	public class WindowAnimationController : MonoBehaviour
	{
		public enum WindowAnims
		{
			IDLE,
			INTRO,
			OUTRO
		}

		private Animation _anim;

		public bool AutoPlay = true;

		private List<string> _animationClips = new List<string>();

		private Vector3 _originalPosition; // Used to set the window out of the screen and then deactivated once the initial animation is triggered.

		public Animation anim
		{
			get
			{
				if (_anim == null)
				{
					_anim = GetComponent<Animation>();
				}

				return _anim;
			}
		}

		private void Awake()
		{
			if (anim != null)
			{
				_animationClips = new List<string>();

				// Clips keep the component's enumeration order; slots without a clip become empty
				// strings so positions stay aligned with WindowAnims: 0 IDLE, 1 INTRO, 2 OUTRO.
				foreach (AnimationState state in anim)
				{
					if (state.clip != null && !string.IsNullOrEmpty(state.name))
					{
						_animationClips.Add(state.name);
					}
					else
					{
						_animationClips.Add(string.Empty);
					}
				} 
			}

		}

		public void StartIntroSequence(Action callback = null)
		{
			// StartCoroutine needs an active object, so an inactive window only gets the idle
			// path.
			if (gameObject.activeInHierarchy && !string.IsNullOrEmpty(GetAnimationId(WindowAnims.INTRO)))
			{
				SetOffScreen();
				StartCoroutine(SetOriginalPos(callback));
			}
			else
			{
				Play(WindowAnims.IDLE, callback);
			}
		}

		void SetOffScreen()
		{

			_originalPosition = transform.position;

			Vector3 newPos = _originalPosition;

			newPos.x = 999f;
			newPos.y = 999f;

			transform.position = newPos;
		}

		private IEnumerator SetOriginalPos(Action callback = null)
		{
			yield return null;
			transform.position = _originalPosition;

			Play(WindowAnims.INTRO, () => {
				Play(WindowAnims.IDLE, callback);
			});
		}

		public void Play(WindowAnims animationToPlay, Action callback = null)
		{
			string id = GetAnimationId(animationToPlay);

				if (!string.IsNullOrEmpty(id))
				{
				StartCoroutine(anim.PlayWithCallback(id, () => {
						OnAnimationFinished(callback);
					}));
				}
				else
				{
					OnAnimationFinished(callback);
				}
		}

		private void OnAnimationFinished(Action requesterCallback = null)
		{
			if (requesterCallback != null)
			{
				requesterCallback();
			}
		}

		private string GetAnimationId(WindowAnims animIndex)
		{
			if (anim == null || _animationClips == null)
			{
				return null;
			}

			// For an int-backed enum GetHashCode returns the underlying value, e.g. OUTRO gives 2.
			int index = animIndex.GetHashCode();

			// When there are fewer clips than the requested index, the result is null, which Play
			// treats as no animation.
			if (index >= _animationClips.Count)
			{
				return null;
			}

			return _animationClips[index];
		}
	}
}
