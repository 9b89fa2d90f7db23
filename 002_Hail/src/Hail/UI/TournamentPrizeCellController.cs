/*
 * Fills one prize row with preformatted wins, currency and card-count text, then rebuilds its
 * rarity badges. The parent of the badge area is hidden when no rarity has a positive amount.
 */
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public class TournamentPrizeCellController : UIMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _WinText;
        [SerializeField] private TextMeshProUGUI _Currency;
        [SerializeField] private TextMeshProUGUI _Cards;
        [SerializeField] private Transform       _RaritiesContainer;

        public void Init(Config config)
        {
            if (config == null)
            {
                return;
            }

            if (_WinText != null)
            {
                _WinText.text = config.Wins;
            }

            if (_Currency != null)
            {
                _Currency.text = config.Currency;
            }

            if (_Cards != null)
            {
                _Cards.text = config.Cards;
            }

            if (_RaritiesContainer != null)
            {
                // Clear it out first
                for (int i = _RaritiesContainer.childCount - 1; i >= 0; --i)
                {
                    // Children are destroyed from the last index down. Unity's Destroy takes
                    // effect at the end of the frame, so the old badges are still children while
                    // the new ones are added.
                    Destroy(_RaritiesContainer.GetChild(i).gameObject);
                }

                int childCount = 0;

                if (config.RarityConfigs != null)
                {
                    for (int i = 0; i < config.RarityConfigs.Count; ++i)
                    {
                        Config.RarityConfig rarityConfig = config.RarityConfigs[i];
                        // Rarities with a zero or negative amount get no badge and do not count
                        // toward childCount.
                        if (rarityConfig.Amount <= 0)
                        {
                            continue;
                        }

                        var rarityController = UIPrefabsManager.Load<CardRarityAmountController>("Hail/2.0_MainHub/CardRarityAmount");
                        rarityController.transform.SetParent(_RaritiesContainer, false);
                        // The int rarity is cast straight to the rarity enum, so a Rarity value of
                        // n maps to the enum member numbered n.
                        rarityController.Init((GameplayCommon.RarityTypes)rarityConfig.Rarity, rarityConfig.Amount);
                        
                        ++childCount;
                    }
                }

                // The container's parent is toggled, not the container itself. For example,
                // amounts [0, 2, 0] give one badge and show the area, while all zeros or a null
                // list hide it.
                _RaritiesContainer.parent.gameObject.SetActive(childCount > 0);
            }
        }
        
        /// <summary>
        /// All text fields arrive already formatted by the caller. RarityConfigs may be null, which
        /// leaves no badges.
        /// </summary>
        public class Config
        {
            public string        Wins;
            public string        Currency;
            public string        Cards;
            public System.Collections.Generic.List<RarityConfig> RarityConfigs;

            public class RarityConfig
            {
                public int Rarity;
                public int Amount;
            }
        }
    }
}
