/*
 * Writes a localized rarity line for a card product or drop, defaulting to Common when no card
 * model is found.
 */
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class StoreRarityLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        public override void ConfigView(DecoratorConfig config)
        {
            if (config.ProductView == null)
            {
                return;
            }
            GameplayCommon.RarityTypes rarityType = GameplayCommon.RarityTypes.Common;
            // The view id is tried as a card id first. Otherwise the rarity comes from the view's
            // first content entry.
            CardModel cardModelByID = GamedataProvider.Gamedata.Cards.GetCardModelByID(config.ProductView.ViewId);
            if (cardModelByID == null)
            {
                rarityType = GetRarityFromContent(config.ProductView);
            }
            else
            {
                rarityType = cardModelByID.RarityType;
            }
            // The format key receives the localized rarity name as its first argument.
            _Text.text = string.Format(LocalizationProvider.Localize("ID_CARD_RARITY_FORMAT"), UICardUtility.GetLocalizedRarity(rarityType));
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            GameplayCommon.RarityTypes rarityType = GameplayCommon.RarityTypes.Common;
            // Drops check only their own id, so a drop that is not a card always shows Common.
            CardModel cardModelByID = GamedataProvider.Gamedata.Cards.GetCardModelByID(drop.GetID());
            if (cardModelByID != null)
            {
                rarityType = cardModelByID.RarityType;
            }
            _Text.text = string.Format(LocalizationProvider.Localize("ID_CARD_RARITY_FORMAT"), UICardUtility.GetLocalizedRarity(rarityType));
        }

        /// <summary>
        /// Reads only the first content entry. A bundle whose first item is a card shows that
        /// card's rarity; empty or null contents, or a first item that is not a card, give Common.
        /// </summary>
        private GameplayCommon.RarityTypes GetRarityFromContent(StoreProductView storeProductView)
        {
            GameplayCommon.RarityTypes result = GameplayCommon.RarityTypes.Common;
            if (storeProductView.Contents != null && storeProductView.Contents.Count > 0)
            {
                CardModel cardModelByID = GamedataProvider.Gamedata.Cards.GetCardModelByID(storeProductView.Contents[0].Key);
                if (cardModelByID != null)
                {
                    return cardModelByID.RarityType;
                }
            }
            return result;
        }
    }
}
