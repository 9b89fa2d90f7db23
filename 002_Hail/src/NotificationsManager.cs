using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Events;

/// <summary>
/// The badges of new things (mail, news, quests, cards...), by type and id, each with an optional
/// value; kept for the session. Nothing registers it: it makes its own object when first used.
/// </summary>
public partial class NotificationsManager : MonoBehaviour
{
	static NotificationsManager _instance;

	public static NotificationsManager Instance
	{
		get
		{
			if (_instance == null) {
				_instance = new GameObject("NotificationsManager").AddComponent<NotificationsManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	readonly Dictionary<NotificationType, Dictionary<string, object>> _notifications = new Dictionary<NotificationType, Dictionary<string, object>>();

	void Awake()
	{
		_instance = this;
	}

	public void StoreNewNotification(NotificationType type, string id, object value = null)
	{
		GetNotificationsForType(type)[id] = value ?? true;
	}

	public object GetNotificationForID(NotificationType type, string id)
	{
		object value;
		return GetNotificationsForType(type).TryGetValue(id, out value) ? value : null;
	}

	public Dictionary<string, object> GetNotificationsForType(NotificationType type)
	{
		Dictionary<string, object> list;
		if (!_notifications.TryGetValue(type, out list)) {
			list = new Dictionary<string, object>();
			_notifications[type] = list;
		}
		return list;
	}

	public int GetNotificationsCountForType(NotificationType type)
	{
		return GetNotificationsForType(type).Count;
	}

	public int GetNotificationsCountForID(NotificationType type, string id)
	{
		return GetNotificationForID(type, id) != null ? 1 : 0;
	}

	public void RemoveNotification(NotificationType type, string id)
	{
		GetNotificationsForType(type).Remove(id);
	}

	public void RemoveAllNotifications(NotificationType type)
	{
		GetNotificationsForType(type).Clear();
	}
}
