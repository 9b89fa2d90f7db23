using BELNEZA.Events;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// A badge that shows while notifications of its type are stored.
	/// </summary>
	public class NotificationsListenerController : MonoBehaviour
	{
		[SerializeField] private GameObject _Badge;

		public NotificationType NotificationType;

		private void Update()
		{
			_Badge.SetActive(NotificationsManager.Instance != null && NotificationsManager.Instance.GetNotificationsCountForType(NotificationType) > 0);
		}
	}
}
