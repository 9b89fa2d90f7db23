/*
 * Shows the subscription day count in a localized format. Both overloads ignore the drop and use
 * the view's product.
 */
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class StoreSubscriptionDaysLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        public override void ConfigView(DecoratorConfig config)
        {
            int days = GetDays(config);
            _Text.text = string.Format(LocalizationProvider.Localize("ID_STORE_SUBSCRIPTION_DAYS_FORMAT"), days);
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            int days = GetDays(decoratorConfig);
            _Text.text = string.Format(LocalizationProvider.Localize("ID_STORE_SUBSCRIPTION_DAYS_FORMAT"), days);
        }

        /// <summary>
        /// Gives the remaining days while the subscription is active, and otherwise the product's
        /// ClubCardDays. A null view or an unknown product id gives 0, which is shown as 0 days.
        /// </summary>
        private int GetDays(DecoratorConfig decoratorConfig)
        {
            if (decoratorConfig.ProductView == null)
            {
                return 0;
            }
            Product productById = ProductsManager.Instance.GetProductById(decoratorConfig.ProductView.ViewId);
            if (productById != null)
            {
                return productById.IsSubscriptionActive() ? productById.SubscriptionDaysRemaining() : productById.ClubCardDays;
            }
            return 0;
        }
    }
}
