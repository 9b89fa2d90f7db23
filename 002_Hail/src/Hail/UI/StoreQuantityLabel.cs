/*
 * Shows a product or drop quantity, formatted and coloured by its consumable type.
 */
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class StoreQuantityLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        /// <summary>
        /// Localization key for a format that takes the quantity as {0}; when empty, plain digits
        /// are shown.
        /// </summary>
        [SerializeField]
        private string _Format;

        public override void ConfigView(DecoratorConfig config)
        {
            if (config.ProductView == null)
            {
                return;
            }
            _Text.text = GetFormattedQuantity(config.ProductView.Quantity);
            _Text.color = GetTextColor(config.ProductView.ViewId, config.ProductView.ConsumableType);
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            _Text.text = GetFormattedQuantity(drop.GetQuantity());
            _Text.color = GetTextColor(drop.GetID(), drop.ConsumableType());
        }

        private string GetFormattedQuantity(int quantity)
        {
            string result = string.Empty;
            // Quantities of 1 or less show an empty string. So 1 gives "", while 5 gives "5" or
            // the localized format filled with 5.
            if (quantity > 1)
            {
                if (!string.IsNullOrEmpty(_Format))
                {
                    result = string.Format(LocalizationProvider.Localize(_Format), quantity);
                }
                else
                {
                    result = quantity.ToString();
                }
            }
            return result;
        }

        private Color GetTextColor(string dropId, Types consumableType)
        {
            Color color = Color.white;
            // Soft currency, hard currency and TeamXP get a currency colour, with the current text
            // colour passed as the extra argument. All other types are white.
            switch (consumableType)
            {
                case Types.SoftCurrency:
                case Types.HardCurrency:
                case Types.TeamXP:
                    color = UIColorsHelper.GetCurrencyColor(consumableType, _Text.color);
                    break;
            }
            return color;
        }
    }
}
