/*
 * Perk line widget: shows the description and turns on the highlight only for an unlocked perk.
 * Unassigned fields are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Hail.UI {
	public class GuildPerkWidgetController : StatWidgetBaseController {

		[SerializeField]
		private TextMeshProUGUI _perkDescription;

		[SerializeField]
		private Image _highlight;

		public void Init(bool unlocked, string perkDescription) {
			if (_perkDescription != null) {
				_perkDescription.text = perkDescription;
			}
			if (_highlight != null) {
				_highlight.gameObject.SetActive(unlocked);
			}
		}
	}
}
