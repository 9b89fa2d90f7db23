/*
 * Static helpers for store purchases and price display. They cover alert popups for confirmation
 * and errors, soft-currency purchases of PrismShopItem products that fall back to the upsell popup
 * when the balance is short, and affordability checks. They also map a product's price type or
 * consumable type to rich-text prices, colours, material styles and layout keys. The purchase
 * helpers show a UI loading view around each server request and report the outcome through a bool
 * callback. The class keeps no fields, so balances are read at call time.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UI;

namespace Hail.UI
{
    public class StoreUtilities : MonoBehaviour
    {
        /// <summary>
        /// Shows the localized purchase confirmation alert on the popup layer, using the global
        /// popup prefab.
        /// </summary>
        public static void ShowPurchaseConfirmation(global::UI.FXFlyingType fxType = FXFlyingType.NONE)
        {
            Alert.Config config = new Alert.Config()
            {
                Title = ServiceLocator.Get<ILocalizationProvider>().Localize("ID_4_PURCHASE_CONFIRMATION_TITLE"),
                Message = ServiceLocator.Get<ILocalizationProvider>().Localize("ID_4_PURCHASE_CONFIRMATION_BODY"),
                PrefabName = "Hail/0.0_Global/GlobalPopup",
                UILayer = UILayer.POPUP
            };
            Alert.Show(config);
        }

        /// <summary>
        /// Shows the same alert as the single-type overload.
        /// </summary>
        public static void ShowPurchaseConfirmation(List<global::UI.FXFlyingType> fxList)
        {
            Alert.Config config = new Alert.Config()
            {
                Title = ServiceLocator.Get<ILocalizationProvider>().Localize("ID_4_PURCHASE_CONFIRMATION_TITLE"),
                Message = ServiceLocator.Get<ILocalizationProvider>().Localize("ID_4_PURCHASE_CONFIRMATION_BODY"),
                PrefabName = "Hail/0.0_Global/GlobalPopup",
                UILayer = UILayer.POPUP
            };
            Alert.Show(config);
        }

        /// <summary>
        /// Hides the UI loading view before alerting, so callers arriving from a failed request
        /// don't have to. The literal error "Cancel" selects the cancel texts; any other message,
        /// including null, gets the generic error texts.
        /// </summary>
        public static void ShowPurchaseError(string error)
        {
            WindowsManager.HideLoading(LoadingViewType.UI);
            string title = "ID_4_PURCHASE_ERROR_TITLE";
            string body = "ID_4_PURCHASE_ERROR_BODY";
            if (error == "Cancel")
            {
                title = "ID_4_PURCHASE_CANCEL_TITLE";
                body = "ID_4_PURCHASE_CANCEL_BODY";
            }
            Alert.Config config = new Alert.Config()
            {
                Title = ServiceLocator.Get<ILocalizationProvider>().Localize(title),
                Message = ServiceLocator.Get<ILocalizationProvider>().Localize(body),
                UILayer = UILayer.POPUP
            };
            Alert.Show(config);
        }

        /// <summary>
        /// Buys one PrismShopItem with soft currency. With enough balance it sends the request and
        /// reports false on an error or a null shop, otherwise true. With too little it opens the
        /// upsell popup for the full Price. When that popup completes, the balance is checked again
        /// and the purchase is retried through this same method, or false is reported if the
        /// balance is still short.
        /// </summary>
        public static void OnPurchasePrism(PrismShopItem product, bool inStore, System.Action<bool> successCallback)
        {
            if (ServiceLocator.Get<IUserStatProvider>().UserStat.SoftCurrency >= product.Price)
            {
                WindowsManager.ShowLoading(LoadingViewType.UI);

                ProductsManager.Instance.BuyPrismShopItem(product, (err, shop) =>
                 {
                     WindowsManager.HideLoading(LoadingViewType.UI);
                     if (err != null || shop == null)
                     {
                         // err.message is passed on so that a cancelled purchase shows the cancel
                         // texts.
                         ShowPurchaseError(err != null ? err.message : null);
                         if (successCallback != null) successCallback(false);
                         return;
                     }

                     if (successCallback != null) successCallback(true);
                 });
            }
            else
            {
                var prefabLocation = "Hail/4.0_Store/4.3_Upsell";
                var upsellController = WindowsManager.Open<UpsellPopupController>(prefabLocation, UILayer.POPUP, false);  //UpsellPopup
                // UpsellPopupController runs this callback from its Close, so it fires whenever
                // the upsell closes, not only after a top-up. The balance recheck decides between
                // a retry and false.
                upsellController.Init(UpsellPopupController.UpsellState.UseOtherCurrency, inStore, product.Price, () =>
                {
                    if (ServiceLocator.Get<IUserStatProvider>().UserStat.SoftCurrency >= product.Price)
                    {
                        OnPurchasePrism(product, inStore, successCallback);
                    }
                    else if (successCallback != null) successCallback(false);
                });
            }
        }

        /// <summary>
        /// Same flow as OnPurchasePrism, but priced and bought by PriceMulti. Here the callback
        /// receives false before the error alert is shown.
        /// </summary>
        public static void OnPurchaseMultiplePrism(PrismShopItem product, bool inStore, System.Action<bool> successCallback)
        {
            if (ServiceLocator.Get<IUserStatProvider>().UserStat.SoftCurrency >= product.PriceMulti)
            {
                WindowsManager.ShowLoading(LoadingViewType.UI);

                ProductsManager.Instance.BuyMultiplePrismShopItems(product, (err, shop) =>
                {
                    WindowsManager.HideLoading(LoadingViewType.UI);
                    if (err != null || shop == null)
                    {
                        if (successCallback != null) successCallback(false);
                        ShowPurchaseError(err != null ? err.message : null);
                        return;
                    }

                    if (successCallback != null) successCallback(true);
                });
            }
            else
            {
                var prefabLocation = "Hail/4.0_Store/4.3_Upsell";
                var upsellController = WindowsManager.Open<UpsellPopupController>(prefabLocation, UILayer.POPUP, false);  //UpsellPopup
                upsellController.Init(UpsellPopupController.UpsellState.UseOtherCurrency, inStore, product.PriceMulti, () =>
                {
                    if (ServiceLocator.Get<IUserStatProvider>().UserStat.SoftCurrency >= product.PriceMulti)
                    {
                        OnPurchaseMultiplePrism(product, inStore, successCallback);
                    }
                    else if (successCallback != null) successCallback(false);
                });
            }
        }

        /// <summary>
        /// Soft currency is checked against SoftCurrency, hard currency against
        /// TotalPremiumCurrency, and in-app purchases only against store availability. Any other
        /// price type, PrismCurrency included, counts as unaffordable.
        /// </summary>
        public static bool UserCanBuy(StoreProduct product)
        {
            switch(product.PriceType)
            {
                case Types.SoftCurrency:
                    return ClientManager.Instance.UserStat.SoftCurrency >= product.Price;
                case Types.HardCurrency:
                    return ClientManager.Instance.UserStat.TotalPremiumCurrency >= product.Price;
                case Types.InAppPurchase:
                    return InAppPurchaseManager.InAppPurchaseAvailable();
            }
            return false;
        }

        /// <summary>
        /// Shows a single PURCHASE button wired to onComplete. The English title and a message
        /// containing the product's NameLoc are passed through Localize as they are.
        /// </summary>
        public static void PurchaseConfirmationPopup(StoreProduct product, System.Action onComplete)
        {
            string title = "Confirm purchase";
            string message = "Are you sure you want to buy " + StoreProductView.GetStoreProductViewForKey(product.Id).NameLoc + "?";

            Alert.Config config = new Alert.Config()
            {
                Title = ServiceLocator.Get<ILocalizationProvider>().Localize(title),
                Message = ServiceLocator.Get<ILocalizationProvider>().Localize(message),
                PrefabName = "Hail/0.0_Global/GlobalPopup",
                UILayer = UILayer.POPUP,
                WindowActions = new List<System.Action>(){ onComplete },
                ButtonInfo = new List<string>(){ "PURCHASE" }
            };

            Alert.Show(config);
        }

        /// <summary>
        /// Builds TextMeshPro rich text: a currency sprite index chosen by type (0 soft, 2 hard, 4
        /// prism) followed by the price, so a soft price of 250 gives the index 0 sprite then 250.
        /// In-app products show the store's price string from ProductInfo when it is loaded,
        /// otherwise "? " and the raw price.
        /// </summary>
        public static string FormatPrice(StoreProduct p)
        {
            string priceText = p.Price.ToString();
            string priceStr = string.Empty;
            switch (p.PriceType)
            {
                case Types.SoftCurrency:
                    priceStr = "<sprite=\"currency\" index=0>" + priceText;
                    break;
                case Types.HardCurrency:
                    priceStr = "<sprite=\"currency\" index=2>" + priceText;
                    break;
                case Types.PrismCurrency:
                    priceStr = "<sprite=\"currency\" index=4>" + priceText;
                    break;
                case Types.InAppPurchase:
                    Product productObj = (Product)p.ProductObj;
                    if (productObj == null || productObj.ProductInfo == null)
                    {
                        priceStr = "? " + p.Price;
                    }
                    else
                    {
                        priceStr = productObj.ProductInfo.price;
                    }
                    break;
                default:
                    priceStr = priceText;
                    break;
            }
            return priceStr;
        }

        /// <summary>
        /// Uses the same sprites as the product overload, but with no product object an in-app
        /// price always shows as "? " plus the number.
        /// </summary>
        public static string FormatPrice(Types priceType, float price)
        {
            string priceTypeStr = string.Empty;
            switch (priceType)
            {
                case Types.SoftCurrency:
                    priceTypeStr = "<sprite=\"currency\" index=0>" + price;
                    break;
                case Types.HardCurrency:
                    priceTypeStr = "<sprite=\"currency\" index=2>" + price;
                    break;
                case Types.PrismCurrency:
                    priceTypeStr = "<sprite=\"currency\" index=4>" + price;
                    break;
                case Types.InAppPurchase:
                    priceTypeStr = "? " + price;
                    break;
                default:
                    priceTypeStr = price.ToString();
                    break;
            }
            return priceTypeStr;
        }

        /// <summary>
        /// Unaffordability is checked first, so an inactive product the user cannot pay for still
        /// shows the low-currency colour.
        /// </summary>
        public static Color GetPriceColor(StoreProduct product)
        {
            Color color = Color.white;
            if (!UserCanBuy(product))
            {
                color = UIColorsHelper.GetLowCurrencyPriceColor();
            }
            else if(product.Active != Active.TRUE)
            {
                color = UIColorsHelper.GetInactivePriceColor();
            }
            else
            {
                color = UIColorsHelper.GetDefaultPriceColor();
            }
            return color;
        }

        /// <summary>
        /// Uses the same priority as GetPriceColor: INVALID when unaffordable, otherwise DISABLED
        /// when not active, otherwise IDLE.
        /// </summary>
        public static MaterialPresetAnimation.MaterialStyles GetPriceMaterialStyle(StoreProduct product)
        {
            MaterialPresetAnimation.MaterialStyles materialStyle = MaterialPresetAnimation.MaterialStyles.IDLE;
            if (!UserCanBuy(product))
            {
                materialStyle = MaterialPresetAnimation.MaterialStyles.INVALID;
            }
            else if (product.Active != Active.TRUE)
            {
                materialStyle = MaterialPresetAnimation.MaterialStyles.DISABLED;
            }
            return materialStyle;
        }

        /// <summary>
        /// Returns a layout key from the product's consumable type. Recipes and unknown types whose
        /// ViewId contains "chest" become "chest", with "_single" appended for a drop count of 1.
        /// Traced through: a Recipe whose ViewId lacks "chest" gives an empty key, or "_single"
        /// with one drop; a default-type ViewId without "chest" gives "currency" whatever the
        /// count.
        /// </summary>
        public static string GetStoreItemLayout(StoreProductView storeProductView, int dropCount)
        {
            Types type = storeProductView.ConsumableType;
            string resultStr = string.Empty;
            switch (type)
            {
                case Types.Card:
                    resultStr = "card";
                    break;
                case Types.Chest:
                    resultStr = "chest";
                    break;
                case Types.SoftCurrency:
                case Types.HardCurrency:
                    resultStr = "currency";
                    break;
                case Types.Recipe:
                    if (storeProductView.ViewId.Contains("chest"))
                    {
                        resultStr = "chest";
                    }
                    if (dropCount == 1)
                    {
                        resultStr = resultStr + "_single";
                    }
                    break;
                default:
                    if (storeProductView.ViewId.Contains("chest"))
                    {
                        resultStr = "chest";
                        if (dropCount == 1)
                        {
                            resultStr = resultStr + "_single";
                        }
                    }
                    else
                    {
                        resultStr = "currency";
                    }
                    break;
            }
            return resultStr;
        }

        /// <summary>
        /// Uses the same type mapping as GetStoreItemLayout but keys on the drop's ID, has no
        /// single variant, and always appends "_bundle". A Card drop gives "card_bundle"; a Recipe
        /// whose ID lacks "chest" gives "_bundle".
        /// </summary>
        public static string GetBundleItemLayout(ProductDrop drop)
        {
            Types type = drop.ConsumableType();
            string resultStr = string.Empty;
            switch (type)
            {
                case Types.Card:
                    resultStr = "card";
                    break;
                case Types.Chest:
                    resultStr = "chest";
                    break;
                case Types.SoftCurrency:
                case Types.HardCurrency:
                    resultStr = "currency";
                    break;
                case Types.Recipe:
                    if (drop.GetID().Contains("chest"))
                    {
                        resultStr = "chest";
                    }
                    break;
                default:
                    if (drop.GetID().Contains("chest"))
                    {
                        resultStr = "chest";
                    }
                    else
                    {
                        resultStr = "currency";
                    }
                    break;
            }
            return resultStr + "_bundle";
        }
    }
}
