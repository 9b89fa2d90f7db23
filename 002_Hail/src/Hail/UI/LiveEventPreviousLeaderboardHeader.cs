/*
 * Shows a previous-event results row with the event icon and a title built from a localized format
 * string and the event name, and opens the event info popup on click.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	public class LiveEventPreviousLeaderboardHeader : ScrollViewCell
	{
		[SerializeField]
		private Image _Icon;

		[SerializeField]
		private TextMeshProUGUI _Text;

		private LiveOpsEventData _eventData;

		public void Init(LiveOpsEventData eventData)
		{
			_eventData = eventData;
			if (_Icon != null)
			{
				_Icon.sprite = HailSpriteManager.Instance.GetSprite(eventData.Icon);
			}
			if (_Text != null)
			{
				_Text.text = string.Format(LocalizationProvider.Localize("ID_PREVIOUS_EVENT_RESULTS_FORMAT"), LocalizationProvider.Localize(eventData.NameLocId));
			}
		}

		/// <summary>
		/// Uses the event data stored by Init, so Init must run first.
		/// </summary>
		public void OnClickInfo()
		{
			var controller = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo", UILayer.POPUP, false);
			if (controller != null)
			{
				controller.Init(_eventData.Id, LocalizationProvider.Localize(_eventData.NameLocId));
			}
		}
	}
}
