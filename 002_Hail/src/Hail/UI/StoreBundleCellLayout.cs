/*
 * Loads item prefabs for at most the first two nested views of a product into the two slots _Item1
 * and _Item2. Each nested view is cloned with its quantity, an item layout name is picked from its
 * consumable type, and "pf_store_item_<layout>_bundle" is loaded and initialised with the clone.
 * StoreBaseCellController.SetLayout calls it only when the loaded layout is this type.
 */
namespace Hail.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using BELNEZA.Client;
    using static BELNEZA.Client.Consumables;
    using BELNEZA.Keystone.UI;

    public class StoreBundleCellLayout : StoreBaseCellLayout, IDecoratable
    {
        [SerializeField] private Transform _Item1;
        [SerializeField] private Transform _Item2;

        public void SetBundleItems(StoreProductView productView, StoreProduct productConfig)
        {
            List<StoreProductView.NestedView> nestedViews = productView.GetNestedViews(productConfig);
            if (nestedViews != null)
            {
                for (int i = 0; i < nestedViews.Count; ++i)
                {
                    // Only two slots exist, so a third or later nested view is not shown.
                    if (i >= 2)
                    {
                        break;
                    }

                    StoreProductView view = StoreProductView.GetStoreProductViewForKey(nestedViews[i].ViewId);
                    // The clone carries the nested quantity, so the item shows the amount inside
                    // the bundle.
                    StoreProductView quantView = StoreProductView.Clone(view, nestedViews[i].Quantity, string.Empty);

                    var layout = string.Empty;
                    switch (quantView.ConsumableType)
                    {
                        case Types.Card:
                            layout = "card";
                            break;
                        case Types.Chest:
                            layout = "chest";
                            break;
                        case Types.SoftCurrency:
                        case Types.HardCurrency:
                            layout = "currency";
                            break;
                        case Types.Recipe:
                            // Recipe reads the product's content at the same index as the nested
                            // view; without "chest" in its id the layout stays empty and the path
                            // becomes "pf_store_item__bundle".
                            if (productConfig.Contents[i].GetID().Contains("chest"))
                            {
                                layout = "chest";
                            }
                            break;
                        default:
                            // Other types fall back on the view id: one containing "chest" gets
                            // the chest item, anything else the currency item.
                            layout = quantView.ViewId.Contains("chest") ? "chest" : "currency";
                            break;
                    }

                    // A subscription view overrides the type-based choice.
                    if (quantView.Subscription)
                    {
                        layout = "subscription";
                    }

                    var path = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + layout + "_bundle";

                    var bundleItem = UIPrefabsManager.Load<StoreItemCell>(path);

                    if (i == 0)
                    {
                        UIUtility.ExpandToParent(_Item1, bundleItem.transform as RectTransform);
                    }
                    else if(i == 1)
                    {
                        UIUtility.ExpandToParent(_Item2, bundleItem.transform as RectTransform);
                    }

                    bundleItem.Init(quantView);
                }
            }
        }
    }
}
