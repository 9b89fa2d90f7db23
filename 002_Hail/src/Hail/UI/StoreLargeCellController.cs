/*
 * A large store cell that rebuilds its layout on every Init instead of reusing it. Each nested
 * view of the product is cloned with its quantity and loaded as its own item prefab, named by
 * StoreUtilities.GetStoreItemLayout from the view and the nested-view count. If an item's layout
 * contains "chest_single", that view id is looked up as a product, and the chest's guaranteed card
 * counts per rarity are shown as counters.
 */
namespace Hail.UI
{
    using UnityEngine;
    using BELNEZA.Client;

    public class StoreLargeCellController : StoreBaseCellController, IDecoratable
    {
        [SerializeField] private Transform _ChestCardAmountsContainer;

        /// <summary>
        /// Sets the layout items within the cell (bundle, card, chest, etc),
        /// Also sets the stats from the given StoreProduct
        /// </summary>
        protected override void SetLayout(string layoutId, StoreProduct productConfig, DecoratorConfig config)
        {
            // All children are destroyed on every call, unlike the base class, which keeps a
            // layout whose id did not change.
            for (int i = _LayoutContainer.childCount - 1; i >= 0; --i)
            {
                Destroy(_LayoutContainer.GetChild(i).gameObject);
            }

            var nestedViews = config.ProductView.GetNestedViews(productConfig);
            var widgetToShow = string.Empty;
            if (nestedViews != null)
            {
                for (int i = 0; i < nestedViews.Count; ++i)
                {
                    var view = StoreProductView.GetStoreProductViewForKey(nestedViews[i].ViewId);
                    var quantView = StoreProductView.Clone(view, nestedViews[i].Quantity, string.Empty);
                    var layout = StoreUtilities.GetStoreItemLayout(quantView, nestedViews.Count);

                    if (layout.Contains("chest_single"))
                    {
                        // If several items are single chests, the last one decides the card
                        // amounts shown.
                        widgetToShow = quantView.ViewId;
                    }

                    var path = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + layout;
                    var storeItem = UIPrefabsManager.Load<StoreItemCell>(path);
                    storeItem.transform.SetParent(_LayoutContainer, false);
                    storeItem.Init(quantView);
                }
            }

            // Set chest card amounts
            if (!string.IsNullOrEmpty(widgetToShow))
            {
                var chestProduct = ProductsManager.Instance.GetProductById(widgetToShow);
                // With no product for that id the card amounts are left as they were.
                if(chestProduct != null)
                {
                    var chestData = ChestData.GetChestDataForProduct(chestProduct);
                    SetChestCardAmounts(chestData);
                }
            }
        }

        private void SetChestCardAmounts(ChestData chestData)
        {
            if (chestData == null)
            {
                return;
            }
            if (_ChestCardAmountsContainer != null)
            {
                // Remove current children
                for (int i = _ChestCardAmountsContainer.childCount - 1; i >= 0; --i)
                {
                    Destroy(_ChestCardAmountsContainer.GetChild(i).gameObject);
                }

                // Create children
                if (chestData.GuaranteedCountForRarity != null && chestData.GuaranteedCountForRarity.Length > 0)
                {
                    for (int i = 0; i < chestData.GuaranteedCountForRarity.Length; ++i)
                    {
                        // The array index is cast to the rarity enum, so position i holds the
                        // count for rarity i; for counts [0, 3, 1] two counters appear, for
                        // rarities 1 and 2.
                        if (chestData.GuaranteedCountForRarity[i] > 0)
                        {
                            var rarityCounter = UIPrefabsManager.Load<CardRarityAmountController>("Hail/2.0_MainHub/CardRarityAmount");
                            rarityCounter.transform.SetParent(_ChestCardAmountsContainer.transform, false);
                            rarityCounter.Init((GameplayCommon.RarityTypes)i, chestData.GuaranteedCountForRarity[i]);
                        }
                    }
                }
            }
        }
	}
}
