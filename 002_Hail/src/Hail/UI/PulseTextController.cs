/*
 * Wraps a text field with a pulse animation. SetText can hold back the new text until one pulse
 * ends, and the pulse can also loop or stop.
 */
using System;
using BELNEZA.Keystone;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	// Pulse Text Component
	public class PulseTextController : MonoBehaviour {
		[SerializeField] Animation _Animation;
		[SerializeField] TMPro.TextMeshProUGUI _Text;
		private string _textToSet;

		public Color Color {
			get {
				if (_Text == null) {
					return Color.white;
				}
				return _Text.color;
			}

			set {
				if (_Text == null) {
					return;
				}
				_Text.color = value;
			}
		}
		
		public string Text {
			get {
				if (_Text == null) {
					return null;
				}
				return _Text.text;
			}

			set {
				if (_Text == null) {
					return;
				}
				_Text.text = value;
			}
		}
		
		public void SetText(string text, bool pulse = false) {
			// Stored so that the deferred ChangeText applies the latest value, even if SetText is
			// called again mid-pulse.
			_textToSet = text;
			if (pulse) {
				// only pulse once, updating the text at the end of pulse
				PulseOnce(() => { ChangeText(); });
			}
			else {
				// set text value directly
				Text = text;
			}
		}

		private void ChangeText() {
			if (!Text.Equals(_textToSet)) {
				Text = _textToSet;
			}
		}

		/// <summary>
		/// Pulse once
		/// </summary>
		public void PulseOnce(Action onComplete) {
			// Coroutines cannot run on an inactive object, so the callback fires at once and any
			// deferred text is applied immediately.
			if (!gameObject.activeInHierarchy) {
				if (onComplete != null) { onComplete(); }
				return;
			}
			// Play once
			_Animation.wrapMode = WrapMode.Clamp;

			StartCoroutine(_Animation.PlayWithCallback(onComplete));
		}

		/// <summary>
		/// Pulse in a loop
		/// </summary>
		public void PulseLoop() {
			// Looping and stopping switch the clip's wrap mode. An inactive object is left
			// untouched.
			if (!gameObject.activeInHierarchy) {
				return;
			}
			// Play in loop
			_Animation.clip.wrapMode = WrapMode.Loop;
			_Animation.Play();
		}

		/// <summary>
		/// Stop Pulse
		/// </summary>
		public void Stop() {
			if (!gameObject.activeInHierarchy) {
				return;
			}
			_Animation.clip.wrapMode = WrapMode.Clamp;
			_Animation.Stop();
		}

		public void Animate(int startAmount, int targetAmount,  System.Action onComplete = null, float duration = 1.0f, float delayStart = 0.0f) {
			// Passes all arguments straight to the text component's Animate.
			_Text.Animate(startAmount, targetAmount, onComplete, duration, delayStart);
		}
	}
}
