/*
 * Routes named events from broadcasters to the listeners kept per name, in registration order. One
 * lazily created instance holds every listener. A broadcast calls each listener registered for the
 * name at that moment and passes the argument only to the one-argument kind.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Events
{
	/// <summary>
	/// Named game events: listeners take no argument or the broadcast's argument (null when the
	/// broadcast has none).
	/// </summary>
	public class GameEventsManager
	{
		private static GameEventsManager _instance;

		/// <summary>
		/// One list may mix Action and Action&lt;object&gt;. The same delegate added twice is
		/// called twice.
		/// </summary>
		private readonly Dictionary<string, List<Delegate>> _listeners = new Dictionary<string, List<Delegate>>();

		public static GameEventsManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameEventsManager();
				}
				return _instance;
			}
		}

		public void RegisterListener(string eventName, Action listener)
		{
			Add(eventName, listener);
		}

		public void RegisterListener(string eventName, Action<object> listener)
		{
			Add(eventName, listener);
		}

		public void UnregisterListener(string eventName, Action listener)
		{
			Remove(eventName, listener);
		}

		public void UnregisterListener(string eventName, Action<object> listener)
		{
			Remove(eventName, listener);
		}

		public void BroadcastMessage(string eventName)
		{
			BroadcastMessage(eventName, null);
		}

		public void BroadcastMessage(string eventName, object argument)
		{
			List<Delegate> listeners;
			if (!_listeners.TryGetValue(eventName, out listeners))
			{
				return;
			}
			// Iterates over a copy, so listeners may register or unregister during a broadcast.
			// Such changes take effect from the next broadcast.
			foreach (Delegate listener in listeners.ToArray())
			{
				// Anything that is not an Action was added through the Action<object> overload, so
				// the cast holds.
				if (listener is Action action)
				{
					action();
				}
				else
				{
					((Action<object>)listener)(argument);
				}
			}
		}

		private void Add(string eventName, Delegate listener)
		{
			List<Delegate> listeners;
			if (!_listeners.TryGetValue(eventName, out listeners))
			{
				listeners = new List<Delegate>();
				_listeners[eventName] = listeners;
			}
			// There is no duplicate check: registering twice means two calls per broadcast until
			// each one is removed.
			listeners.Add(listener);
		}

		private void Remove(string eventName, Delegate listener)
		{
			List<Delegate> listeners;
			if (_listeners.TryGetValue(eventName, out listeners))
			{
				// List.Remove drops only the first equal delegate, that is, the same method on the
				// same target. An unknown name or listener is ignored, and an emptied list stays
				// in the dictionary.
				listeners.Remove(listener);
			}
		}
	}
}
