/*
 * Labels a unit about to be placed with its level and localized name. While the player lacks mana
 * for it, it also shows a current/cost mana readout. It listens for ON_MANA_CHANGED from enable
 * until disable or OnUnitPlaced, and checks the mana again on each event.
 */
using BELNEZA;
using BELNEZA.Events;
using BELNEZA.Simulation;
using TMPro;
using UnityEngine;

namespace Hail.UI {

	public class PreSpawnTextController : MonoBehaviour {

		[SerializeField]
		private TextMeshProUGUI _Level;
		[SerializeField]
		private TextMeshProUGUI _UnitName;
		[SerializeField]
		private GameObject _ManaGroup;
		[SerializeField]
		private TextMeshProUGUI _ManaCost;

		private CardData _cardData;

		/// <summary>
		/// CheckAndUpdateManaText reads _cardData, so Init must run before the first mana event
		/// after enabling.
		/// </summary>
		public void Init(CardData cardData) {

			_cardData = cardData;

			_Level.text = "Lvl. " + cardData.Level;
			_UnitName.text = cardData.GetLocalizedName();
			CheckAndUpdateManaText();
		}

		void OnEnable () {
			GameEventsManager.Instance.RegisterListener("ON_MANA_CHANGED" , OnManaChanged);
		}

		void OnDisable () {
			GameEventsManager.Instance.UnregisterListener("ON_MANA_CHANGED" , OnManaChanged);
		}

		/// <summary>
		/// Stops mana updates once the unit is placed; OnDisable unregisters again later.
		/// </summary>
		public void OnUnitPlaced () {
			GameEventsManager.Instance.UnregisterListener("ON_MANA_CHANGED" , OnManaChanged);
		}

		private void OnManaChanged () {
			CheckAndUpdateManaText();
		}

		private void CheckAndUpdateManaText () {
			// Energy is cut to an int and floored at 0 before it is compared with the cost. For
			// example, energy 3.7 with cost 5 shows 3/5, and energy 5.2 with cost 5 hides the
			// group.
			int manaAvailable = Mathf.Max((int) AISystem.Instance.CurrentState.player.energy, 0);
			if (manaAvailable < (int) _cardData.Model.Cost) {
				_ManaGroup.SetActive(true);
				_ManaCost.text = manaAvailable + "/" + _cardData.Model.Cost;
			}
			else {
				_ManaGroup.SetActive(false);
			}
		}
	}
}
