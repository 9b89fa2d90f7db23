/*
 * Holds the card a menu is open for and passes it to a listener on each button click. The Init
 * variant decides whether the use or the request button shows, and a followed transform keeps the
 * menu on its card.
 */
using BELNEZA.Client.Model;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// The menu shown over a selected collection card: info and use, or info and request.
	/// </summary>
	public class CardMenuController : MonoBehaviour
	{
		public interface ICardMenuListener
		{
			void OnEquipCard(UserCard card);

			void OnClickInfo(UserCard card);

			void OnClickRequest(UserCard card);
		}

		[SerializeField] private GameObject _EquipButton;
		[SerializeField] private GameObject _RequestButton;

		private UserCard _card;
		private ICardMenuListener _listener;
		private Transform _follow;

		public void Init(UserCard card, ICardMenuListener listener)
		{
			Set(card, listener, false);
		}

		public void InitRequestable(UserCard card, ICardMenuListener listener)
		{
			Set(card, listener, true);
		}

		private void Set(UserCard card, ICardMenuListener listener, bool requestable)
		{
			_card = card;
			_listener = listener;
			_EquipButton.SetActive(!requestable);
			_RequestButton.SetActive(requestable);
		}

		public void SetTransformToFollow(Transform follow)
		{
			_follow = follow;
		}

		/// <summary>
		/// LateUpdate runs after every Update, so the menu takes the target's final position in the
		/// frame; a destroyed target equals null, which ends the following.
		/// </summary>
		private void LateUpdate()
		{
			if (_follow != null)
			{
				transform.position = _follow.position;
			}
		}

		/// <summary>
		/// Init or InitRequestable must run first, because the listener is called without a null
		/// check.
		/// </summary>
		public void OnClickEquip()
		{
			_listener.OnEquipCard(_card);
		}

		public void OnClickInfo()
		{
			_listener.OnClickInfo(_card);
		}

		public void OnClickRequest()
		{
			_listener.OnClickRequest(_card);
		}
	}
}
