/*
 * Fills a popup showing the tower and ability cards unlocked on a league promotion. A card whose
 * ID is not found in the game data has its container hidden and its name left unset.
 */
using UnityEngine;
using TMPro;
using UI;

namespace Hail.UI
{
	public class LeaguePromotionUnlocksPopupController : WindowController 
	{
		[SerializeField] TextMeshProUGUI _TowerNameText;
		[SerializeField] TextMeshProUGUI _AbilityNameText;
		[SerializeField] UICharacterCardController _TowerCardContainer;
		[SerializeField] UICharacterCardController _AbilityCardContainer;

		public void Init(string towerId, string abilityId, int playerLevel)
		{
			CardModel towerCard		= GamedataProvider.Gamedata.Cards.GetCardModelByID(towerId);
			CardModel abilityCard	= GamedataProvider.Gamedata.Cards.GetCardModelByID(abilityId);
	
			if(_TowerCardContainer != null)
			{
				if(towerCard == null)
				{
					_TowerCardContainer.gameObject.SetActive(false);
				}
				else
				{
					_TowerNameText.Text(towerCard.GetLocalizedName());
				}
				// Init is called even after the container is hidden for a missing card. The filter
				// passed accepts every card.
				_TowerCardContainer.Init(towerId, playerLevel, (CardModel card) => {return true;}, false, true, true);
			}

			if(_AbilityCardContainer != null)
			{
				if(abilityCard == null)
				{
					_AbilityCardContainer.gameObject.SetActive(false);
				}
				else
				{
					_AbilityNameText.Text(abilityCard.GetLocalizedName());
				}
				_AbilityCardContainer.Init(abilityId, playerLevel, (CardModel card) => {return true;}, false, true, true);
			}
		}
	}
}
