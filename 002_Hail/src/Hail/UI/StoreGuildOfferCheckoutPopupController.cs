/*
 * Extends the bundle checkout popup so that, after the base view is set, the product's guild gifts
 * are listed in their own container. Each gift gets an item cell whose prefab is picked by
 * GetLayout from its consumable type.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Model;
using Types = BELNEZA.Client.Consumables.Types;

namespace Hail.UI
{
    public class StoreGuildOfferCheckoutPopupController : StoreBundleCheckoutPopupController
    {
        [SerializeField] private Transform _GuildGiftsContainer;

        protected override void SetView(StoreProduct product, DecoratorConfig config)
        {
            // Set base view (description, reward icons, etc).
            base.SetView(product, config);

            SetupGuildGifts(product);
        }

        /// <summary>
        /// Old gift cells are always destroyed first, so showing the popup again for another
        /// product does not mix the two products' gifts.
        /// </summary>
        private void SetupGuildGifts(StoreProduct storeProduct)
        {
            var product = (Product)storeProduct.ProductObj;
            List<ProductDrop> guildGifts = new List<ProductDrop>();
            if (product != null)
            {
                guildGifts = product.GetGuildGifts();
            }

            // Clear container.
            for (int i = _GuildGiftsContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(_GuildGiftsContainer.GetChild(i).gameObject);
            }

            // Add contents.
            if (guildGifts != null)
            {
                for (int i = 0; i < guildGifts.Count; i++)
                {
                    var layout = GetLayout(guildGifts[i]);
                    var path = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + layout;
                    var g = UIPrefabsManager.Load<StoreItemCell>(path);
                    g.transform.SetParent(_GuildGiftsContainer, false);
                    g.Init(guildGifts[i], storeProduct);
                }
            }
        }

        /// <summary>
        /// Maps a drop to a prefab suffix: Card gives card_bundle, Chest gives chest_bundle, and
        /// either currency gives currency_bundle. A Recipe whose ID contains "chest"
        /// (case-sensitive) also gives chest_bundle. Other types give chest_bundle when the ID
        /// contains "chest" and currency_bundle otherwise.
        /// </summary>
        private string GetLayout(ProductDrop drop)
        {
            var type = drop.ConsumableType();
            string layout = string.Empty;

            switch (type)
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
                    if (drop.GetID().Contains("chest"))
                    {
                        layout = "chest";
                    }
                    break;

                default:
                    if (drop.GetID().Contains("chest"))
                    {
                        layout = "chest";
                    }
                    else
                    {
                        layout = "currency";
                    }
                    break;
            }

            // Return result.
            return layout + "_bundle";
        }
    }
}
