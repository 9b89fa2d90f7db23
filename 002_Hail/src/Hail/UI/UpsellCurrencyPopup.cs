/*
 * Upsell popup for a soft-currency shortfall: it shows the missing amount and offers to cover it
 * with hard currency at a rate taken from the game constants. Buying calls PurchaseEssence for the
 * missing amount and, on success, closes through the controller, whose Close runs the caller's
 * completion callback. When premium currency is short, it hands over to the controller's
 * go-to-store popup instead.
 */
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Services;
using BELNEZA.Keystone.Services;
using UnityEngine;
using UI;

namespace Hail.UI
{
    public class UpsellCurrencyPopup : UpsellPopup
    {
        protected override void SetUpPopup()
        {
            if (TitleText != null)
            {
                TitleText.text = LocalizationProvider.Localize("ID_4_3_UPSELL_BUY_SOFT_TITLE");
            }
            if (DialogueText != null)
            {
                string currency = string.Empty;
                switch (_currencyMissing)
                {
                    case Types.SoftCurrency:
                        currency = string.Format("<sprite=\"currency\" index={0}>", 0);
                        break;
                }
                // The sprite is only filled in for soft currency; any other missing type leaves
                // that format slot empty.
                DialogueText.text = string.Format(LocalizationProvider.Localize("ID_4_3_UPSELL_BUY_SOFT_DESC"), currency, _amountMissing);
            }
            if (Button != null)
            {
                // Sprite index 2 is the one FormatPrice uses for hard currency, which is what the
                // button price is charged in.
                string softCurrency = string.Format("<sprite=\"currency\" index={0}>", 2);
                string buttonTitle = LocalizationProvider.Localize("ID_BUTTON_USE");
                int cost = ConvertToHardCurrency(_currencyMissing, _amountMissing);
                Button.SetText(string.Format("{0} {1} {2}", buttonTitle, softCurrency, cost));
                // The same comparison in BuyMissingCurrency decides between purchasing and
                // redirecting to the store.
                if (ServiceLocator.Get<IUserStatProvider>().UserStat.TotalPremiumCurrency < cost)
                {
                    Button.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.INVALID);
                }
                else
                {
                    Button.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.IDLE);
                }
            }
        }

        /// <summary>
        /// Rounds up so a partial unit still costs a whole one: with a conversion constant of 20,
        /// 70 missing gives 3.5 and costs 4.
        /// </summary>
        private int ConvertToHardCurrency(Types type, int amount)
        {
            int totalCost = Mathf.CeilToInt(amount / (float)GamedataProvider.Gamedata.Constants.GetIntConstant("currency_conversion_soft", 0));
            
            return totalCost;
        }

        private void BuyMissingCurrency()
        {
            int cost = ConvertToHardCurrency(_currencyMissing, _amountMissing);

            if (ServiceLocator.Get<IUserStatProvider>().UserStat.TotalPremiumCurrency >= cost)
            {
                WindowsManager.ShowLoading(LoadingViewType.SERVER);
                ProductsManager.Instance.PurchaseEssence(_amountMissing, (err) =>
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);
                    // On error only the loading view is hidden, and the popup stays open.
                    if (err == null) _controller.UpsellComplete();
                }); 
            }
            else
            {
                // The go-to-store view is shown before this view hides itself, so the controller
                // window keeps a visible popup.
                _controller.ShowGoToStore();
                Exit();
            }
        }

        public void OnBuyWithHardCurrencyButton()
        {
            BuyMissingCurrency();
        }
    }
}
