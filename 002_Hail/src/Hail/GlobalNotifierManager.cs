/*
 * Queues notifications and plays them one at a time through a single notifier, which is loaded on
 * first use. A notification plays only while the current game mode equals its ModeToShow. The
 * static AddNotification drops notifications until an instance has run Awake. Each add and each
 * ON_GAME_MODE_READY event rescans the list. Each completion callback removes the played entry and
 * rescans, so playback chains until no matching entry remains.
 */
namespace Hail
{
	using System.Collections.Generic;
	using Hail.UI;
	using BELNEZA.Events;
	using BELNEZA.Keystone;
	using UnityEngine;

	public class NotificationInfo
	{
		/// <summary>
		/// Defaults to HailMenuMode, so a notification without an explicit mode waits for that
		/// mode.
		/// </summary>
		public GameModeManager.GameModeType ModeToShow = GameModeManager.GameModeType.HailMenuMode;

		public string Icon;
		public string Text;
	}

	public class GlobalNotifierManager : MonoBehaviour
	{
		private static GlobalNotifierManager _instance;

		private List<NotificationInfo> _notificationsList = new List<NotificationInfo>();
		private GlobalNotifierController _notifierController;
		/// <summary>
		/// Holds the enum's default value until the first ON_GAME_MODE_READY event sets it.
		/// </summary>
		private GameModeManager.GameModeType _currentModeType;
		/// <summary>
		/// Stops a second notification from starting while one is animating; only the completion
		/// callback clears it.
		/// </summary>
		private bool _playingNotification;

		/// <summary>
		/// Add a notification to the stack.  It will be played shortly after being added.
		/// </summary>
		/// <param name="notification">The notification to add to the stack.</param>
		public static void AddNotification(NotificationInfo notification)
		{
			if (_instance == null)
			{
				return;
			}

			_instance.AddNotificationInternal(notification);
		}

		/// <summary>
		/// Clean up the global notification UI.
		/// </summary>
		public static void CleanUp()
		{
			if (_instance == null)
			{
				return;
			}

			_instance.CleanUpInternal();
		}

		private void Awake()
		{
			_instance = this;
		}

		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_GAME_MODE_READY", OnGameModeReady);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_GAME_MODE_READY", OnGameModeReady);
		}

		private void AddNotificationInternal(NotificationInfo notification)
		{
			_notificationsList.Add(notification);
			CheckNotifications();
		}

		private void OnGameModeReady(object modeObject)
		{
			_currentModeType = (GameModeManager.GameModeType) modeObject;
			CheckNotifications();
		}

		private void CheckNotifications()
		{
			if (_playingNotification)
			{
				return;
			}

			for (var i = 0; i < _notificationsList.Count; ++i)
			{
				if (_notificationsList[i].ModeToShow == _currentModeType)
				{
					// The captured index stays valid for the removal, because adds only append to
					// the end and no other removal can run while the flag is set.
					var index = i;
					_playingNotification = true;

					PlayNotification(_notificationsList[index], () =>
					{
						_notificationsList.RemoveAt(index);
						_playingNotification = false;
						CheckNotifications();
					});
					break;
				}
			}
		}

		private void PlayNotification(NotificationInfo notification, System.Action onComplete)
		{
			// Create a new notifier prefab if needed.
			if (_notifierController == null)
			{
				_notifierController = UI.UIPrefabsManager.Load<GlobalNotifierController>("Hail/0.0_Global/Global_NotifierTop");
				WindowsManager.AddToCanvas(_notifierController.gameObject, UILayer.DIALOGUE);
			}

			// Play the notification on that prefab instance.
			_notifierController.PlayNotification(notification, onComplete);
		}

		private void CleanUpInternal()
		{
			if (_notifierController == null)
			{
				return;
			}

			WindowsManager.RemoveFromCanvas(_notifierController.gameObject);
		}
	}
}
