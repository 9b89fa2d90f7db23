/*
 * Static helpers that map rarity and card-type enum values to localization IDs and return the text
 * localized through the ILocalizationProvider found via ServiceLocator. Values without a case log
 * an error and pass an empty ID to Localize.
 */
using BELNEZA.Client.Gamedata;
using UnityEngine;
using BELNEZA.Keystone.Services;
using static GameplayCommon;

namespace Hail.UI
{
    public class UICardUtility : MonoBehaviour
    {
        public static string GetLocalizedRarity(RarityTypes rarity)
        {
            // Stays empty when the rarity has no matching case.
            string textId = string.Empty;

            switch (rarity)
            {
                case GameplayCommon.RarityTypes.Common:
                    textId = "ID_RARITY_COMMON";
                    break;
                case GameplayCommon.RarityTypes.Rare:
                    textId = "ID_RARITY_RARE";
                    break;
                case GameplayCommon.RarityTypes.Epic:
                    textId = "ID_RARITY_EPIC";
                    break;
                case GameplayCommon.RarityTypes.Legendary:
                    textId = "ID_RARITY_LEGENDARY";
                    break;
                default:
                    Debug.LogError("Unknown rarity type: " + rarity);
                    break;
            }

            return ServiceLocator.Get<ILocalizationProvider>().Localize(textId);
        }

        /// <summary>
        /// Only TROOP, BUILDING and SPELL are mapped; any other card type, such as TOWER or
        /// SPECIAL, falls to the default case.
        /// </summary>
        public static string GetLocalizedCardType(CardTypes cardType)
        {
            string textId = string.Empty;

            switch (cardType)
            {
                case GameplayCommon.CardTypes.TROOP:
                    textId = "ID_CARD_TYPE_TROOP";
                    break;
                case GameplayCommon.CardTypes.BUILDING:
                    textId = "ID_CARD_TYPE_BUILDING";
                    break;
                case GameplayCommon.CardTypes.SPELL:
                    textId = "ID_CARD_TYPE_SPELL";
                    break;
                default:
                    Debug.LogError("Unknown card type: " + cardType);
                    break;
            }

            return ServiceLocator.Get<ILocalizationProvider>().Localize(textId);
        }
    }
}
