using Hail.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	// Used on the tournament button to link to the event info page.  It opens the event info popup
	// and passes it the event info id and the localized header.
	public class OpenEventInfoComponent : UIMonoBehaviour {

		[SerializeField] string EventInfoId;
		[SerializeField] string HeaderLocId;


		/// <summary>
		/// The header is localized here, so HeaderLocId must be a localization key, not display
		/// text.
		/// </summary>
		public void OpenEventInfo() {
			EventInfoPopupController popup = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo");
			popup.Init(EventInfoId, LocalizationProvider.Localize(HeaderLocId));
		}
	}
}
