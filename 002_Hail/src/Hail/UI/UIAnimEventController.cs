using System;
using UnityEngine;

namespace Hail.UI {
	/// <summary>
	/// Receives the animation events of the Animation beside it and hands their names to the
	/// registered callback.
	/// </summary>
	public class UIAnimEventController : MonoBehaviour {
		private Action<string> _callback;

		public void RegisterCallback(Action<string> callback) {
			_callback = callback;
		}

		public void OnAnimEvent(string animEvent) {
			if (_callback != null) {
				_callback(animEvent);
			}
		}
	}
}
