/*
 * Shows a product's price, an optional original price, and a text style for the product's state.
 * SetProduct writes the texts and stores the product, then RefreshColor picks the style. While the
 * component is enabled, user stat updates rerun RefreshColor, so a change in affordability
 * restyles the price.
 */
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class StorePriceController : UIMonoBehaviour
    {
        [SerializeField]
        private GameObject _OriginalPriceGroup;

        [SerializeField]
        private TextMeshProUGUI _OriginalPrice;

        [SerializeField]
        private TextMeshProUGUI _CurrentPrice;

        [SerializeField]
        private MaterialPresetAnimation[] _presetAnimators;

        /// <summary>
        /// Stays null until SetProduct runs, which keeps RefreshColor a no-op for any stat events
        /// that arrive before then.
        /// </summary>
        private StoreProduct _product;

        private void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", RefreshColor);
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", RefreshColor);
        }

        public void SetProduct(StoreProduct productConfig)
        {
            _CurrentPrice.text = StoreUtilities.FormatPrice(productConfig);
            if (_OriginalPriceGroup != null)
            {
                // The original price group is shown only for an Available product with a non-empty
                // original price.
                if (productConfig.Active == StoreProductAvailability.Available && !string.IsNullOrEmpty(productConfig.OriginalPrice))
                {
                    if (_OriginalPrice != null)
                    {
                        _OriginalPrice.text = productConfig.OriginalPrice;
                    }
                    _OriginalPriceGroup.SetActive(true);
                }
                else
                {
                    _OriginalPriceGroup.SetActive(false);
                }
            }
            _product = productConfig;
            RefreshColor();
        }

        private void RefreshColor()
        {
            if (_product == null)
            {
                return;
            }
            // Affordability is checked first, so a product the user cannot buy gets INVALID
            // whatever its availability.
            if (!StoreUtilities.UserCanBuy(_product))
            {
                SetTextMaterial(MaterialPresetAnimation.MaterialStyles.INVALID);
            }
            else if (_product.Active != StoreProductAvailability.Available)
            {
                SetTextMaterial(MaterialPresetAnimation.MaterialStyles.DISABLED);
                // Replaces the formatted price with a key built from the availability name in
                // upper case, so each non-Available value needs a matching "ID_STORE_" entry.
                _CurrentPrice.text = LocalizationProvider.Localize("ID_STORE_" + _product.Active.ToString().ToUpper());
            }
            else
            {
                SetTextMaterial(MaterialPresetAnimation.MaterialStyles.IDLE);
            }
        }

        public void SetTextMaterial(MaterialPresetAnimation.MaterialStyles style)
        {
            for (int i = 0; i < _presetAnimators.Length; i++)
            {
                _presetAnimators[i].SetTextMaterial(style);
            }
        }
    }
}
