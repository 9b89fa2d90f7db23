// Stand-in for the UTNotifications plug-in: it initialises at once and keeps the local notifications
// scheduled; with no push service here no registration id ever comes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	public class Manager : MonoBehaviour
	{
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

		private static Manager _instance;

		/// <summary>The notifications waiting to be shown: id, title, text and when.</summary>
		public readonly List<(int id, string title, string text, DateTime at)> Scheduled = new List<(int, string, string, DateTime)>();

		public event OnSendRegistrationIdHandler OnSendRegistrationId;

		public static Manager Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("UTNotificationsManager");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<Manager>();
				}
				return _instance;
			}
		}

		public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
		{
			return true;
		}

		/// <summary>Schedules a notification; one of the same id takes the place of the earlier one.</summary>
		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile)
		{
			Scheduled.RemoveAll(n => n.id == id);
			Scheduled.Add((id, title, text, DateTime.Now.AddSeconds(triggerInSeconds)));
			Debug.Log("Notifications: \"" + title + "\" in " + triggerInSeconds + " s");
		}

		public void CancelAllNotifications()
		{
			Scheduled.Clear();
		}
	}
}
