/*
 * Holds the display data for one store entry (name, description, image, quantity, bonus labels and
 * contents), built from a Product, a ProductDrop or a PrismShopItem, with part of it read from
 * JSON. Views are kept in a shared IStoreProductViewsProvider fetched through the ServiceLocator.
 * GetNestedViews turns a product's contents into view id and quantity pairs, looking each key up
 * there and registering a new view for any key it cannot find. Fields marked JsonIgnore never come
 * from JSON; those that do are merged over constructor values by Override.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Webrequests;
using BELNEZA.Keystone.Services;
using UnityEngine;
using Types = BELNEZA.Client.Consumables.Types;

namespace Hail.UI
{
    public class StoreProductView
    {
        [JsonProperty("bonus")]
        public string[] BonusLabel;
        [JsonProperty("qty")]
        public int Quantity;
        [JsonProperty("contents")]
        public List<GamedataKeyValueStringInteger> Contents;

        [JsonIgnore]
        public string ViewId;
        [JsonIgnore]
        public Types ConsumableType;
        [JsonIgnore]
        public string NameLoc = string.Empty;
        [JsonIgnore]
        public string DescLoc = string.Empty;

        /// <summary>
        /// Defaults to -1 and stays -1 when the JSON has no league key, because Override copies it
        /// unconditionally.
        /// </summary>
        [JsonProperty("league")]
        public int League = -1;
        [JsonProperty("img")]
        public string Image = string.Empty;
        [JsonProperty("cell_bg")]
        public string CellBackground = string.Empty;

        [JsonIgnore]
        public bool Subscription;

        public StoreProductView()
        {

        }

        public StoreProductView(string viewId)
        {
            ViewId = viewId;
        }

        public StoreProductView(Product product)
        {
            ViewId = product.ID;
            NameLoc = ServiceLocator.Get<ILocalizationProvider>().Localize(product.Name);
            DescLoc = ServiceLocator.Get<ILocalizationProvider>().Localize(product.Description);
            Image = string.Empty;
            Subscription = product.ClubCard;
            // ConsumableType and Quantity keep their defaults when the product has no consumable.
            if (product.HasConsumable)
            {
                ConsumableType = product.GenericProductConsumableType;
            }
            if (product.HasConsumable)
            {
                Quantity = product.GenericProductGetConsumble.GetQuantity();
            }

            // Overrides based on viewconfig.
            var viewPayload = product.Payload == null ? string.Empty : product.Payload.ToString();
            if (!string.IsNullOrEmpty(viewPayload))
            {
                // Newtonsoft fills only the JsonProperty fields, so the parsed view has empty
                // NameLoc and DescLoc and Override keeps the localized text. Keys missing from the
                // payload keep the field defaults, for example League -1 and Contents null.
                var viewFromPayload = JsonConvert.DeserializeObject<StoreProductView>(viewPayload);
                Override(viewFromPayload);
            }
        }

        /// <summary>
        /// Uses the given id as ViewId rather than anything taken from the drop, so the view
        /// carries the key it was created for.
        /// </summary>
        public StoreProductView(string id, ProductDrop product)
        {
            ViewId = id;
            NameLoc = product.GetLocalizedName();
            DescLoc = product.GetLocalizedDescription();
            Image = product.GetIcon();
            Quantity = product.GetQuantity();
            ConsumableType = product.ConsumableType();
            Subscription = false;
        }

        public StoreProductView(PrismShopItem product)
        {
            ViewId = product.GenericProductID;
            NameLoc = product.GetLocalizedName();
            DescLoc = product.GetLocalizedDescription();
            Image = product.GetIcon();
            ConsumableType = product.GenericProductConsumableType;
            Subscription = false;
            // Quantity stays 0 when the shop item has no consumable.
            if (product.GenericProductGetConsumble != null)
            {
                Quantity = product.GenericProductGetConsumble.GetQuantity();
            }
        }

        public override string ToString()
        {
            return string.Format("ViewId: {0} Type: {1} NameLoc: {2}", ViewId, ConsumableType, NameLoc);
        }

        /// <summary>
        /// Copies every display field except Contents, which stays null on the copy.
        /// quantityOverride applies only when above 0, and idOverride only when non-empty. For
        /// example, Clone(v, 3) gives v's view with quantity 3, while Clone(v, 0) keeps v's
        /// quantity.
        /// </summary>
        public static StoreProductView Clone(StoreProductView originalView, int quantityOverride = -1, string idOverride = "")
        {
            var view = new StoreProductView(originalView.ViewId);
            view.NameLoc = originalView.NameLoc;
            view.DescLoc = originalView.DescLoc;
            view.ConsumableType = originalView.ConsumableType;
            view.Image = originalView.Image;
            view.BonusLabel = originalView.BonusLabel;
            view.Quantity = originalView.Quantity;
            view.CellBackground = originalView.CellBackground;
            view.League = originalView.League;
            view.Subscription = originalView.Subscription;

            if (quantityOverride > 0)
            {
                view.Quantity = quantityOverride;
            }

            if (!string.IsNullOrEmpty(idOverride))
            {
                view.ViewId = idOverride;
            }

            return view;
        }

        /// <summary>
        /// Image, NameLoc and DescLoc are replaced only by non-empty values, and Quantity only by a
        /// value above 0. League, Contents, BonusLabel and CellBackground are always replaced, even
        /// by null or empty. For example, an override with qty 0 and img set keeps the current
        /// quantity but takes the new image.
        /// </summary>
        public void Override(StoreProductView overrideProductView)
        {
            League = overrideProductView.League;
            Image = string.IsNullOrEmpty(overrideProductView.Image) ? Image : overrideProductView.Image;
            NameLoc = string.IsNullOrEmpty(overrideProductView.NameLoc) ? NameLoc : overrideProductView.NameLoc;
            DescLoc = string.IsNullOrEmpty(overrideProductView.DescLoc) ? DescLoc : overrideProductView.DescLoc;
            Quantity = overrideProductView.Quantity <= 0 ? Quantity : overrideProductView.Quantity;
            Contents = overrideProductView.Contents;
            BonusLabel = overrideProductView.BonusLabel;
            CellBackground = overrideProductView.CellBackground;
        }

        /// <summary>
        /// Server-defined Contents on this view take priority over the product's drops. With
        /// neither, the result is null, so callers must handle null as well as a list. product is
        /// read only when this view has no contents.
        /// </summary>
        public List<NestedView> GetNestedViews(StoreProduct product)
        {
            if (Contents != null && Contents.Count > 0)
            {
                // Contents are defined via server defs. This overrides all other options.
                return CreateContentsInfoFromKeyVal(Contents);
            }
            else if (product.Contents != null && product.Contents.Count > 0)
            {
                // Contents are from itemkeys attached directly to product. This will be way most things get their contents.
                return CreateContentsInfoFromDrops(product.Contents);
            }
            // Else, there are no viable ways to find the contents, just return null.
            return null;
        }

        private List<NestedView> CreateContentsInfoFromKeyVal(List<GamedataKeyValueStringInteger> contentsKeyVals)
        {
            // Make contents info based on view defines.
            var contents = new List<NestedView>();
            for (int i = 0; i < contentsKeyVals.Count; i++)
            {
                // A registered view supplies only its ViewId; the quantity always comes from the
                // key-value entry.
                var containedView = GetStoreProductViewForKey(contentsKeyVals[i].Key);
                if (containedView != null)
                {
                    // Found the view.
                    var cInfo = new NestedView()
                    {
                        ViewId = containedView.ViewId,
                        Quantity = contentsKeyVals[i].GetValue(),
                    };
                    contents.Add(cInfo);
                }
                else
                {
                    // Check the key.
                    var info = new NestedView();

                    var key = contentsKeyVals[i].Key;
                    // For an unknown key, a drop is built from the key and value, typed from the
                    // consumable catalogue when the key is found there. It is then registered as a
                    // new view whose ViewId is the key.
                    var consumable = Consumables.FindItemByKey(key);
                    var productDrop = new ProductDrop();
                    productDrop.Key = key;
                    productDrop.Quantity = contentsKeyVals[i].GetValue();
                    if (consumable != null)
                    {
                        productDrop.Type = (int)consumable.ConsumableType();
                    }

                    // Create a temp view.
                    containedView = new StoreProductView(key, productDrop);
                    AddStoreProductViewForKey(containedView);

                    info.ViewId = containedView.ViewId;
                    info.Quantity = productDrop.GetQuantity();
                    contents.Add(info);
                }
            }

            return contents;
        }

        private List<NestedView> CreateContentsInfoFromDrops(List<ProductDrop> drops)
        {
            var contents = new List<NestedView>();
            for (int i = 0; i < drops.Count; i++)
            {
                // Root views of the features/drops
                var key = drops[i].Key;
                // A drop without a key is looked up by its consumable type name instead; for
                // example, a SoftCurrency drop with an empty key uses the key "SoftCurrency".
                if (string.IsNullOrEmpty(key))
                {
                    key = drops[i].ConsumableType().ToString();
                }

                var containedView = GetStoreProductViewForKey(key);
                var info = new NestedView();
                if (containedView != null)
                {
                    info.ViewId = containedView.ViewId;
                    info.Quantity = drops[i].GetQuantity();
                }
                else
                {
                    // Either not found, or there are physical product, so we need to make a temp entry.
                    containedView = new StoreProductView(key, drops[i]);
                    AddStoreProductViewForKey(containedView);

                    // Add to contents.
                    info.ViewId = containedView.ViewId;
                    info.Quantity = drops[i].GetQuantity();
                }

                contents.Add(info);
            }

            return contents;
        }

        /// <summary>
        /// Adds view to looup.
        /// </summary>
        public static void AddStoreProductViewForKey(StoreProductView view)
        {
            // Does nothing when no view provider is registered.
            var provider = ServiceLocator.Get<IStoreProductViewsProvider>();
            if (provider == null)
            {
                return;
            }
            provider.AddViewForProduct(view);
        }

        public static StoreProductView GetStoreProductViewForKey(string key)
        {
            // Returns null when there is no provider, which sends every content key down the
            // new-view path in the methods above.
            var provider = ServiceLocator.Get<IStoreProductViewsProvider>();
            if (provider == null)
            {
                return null;
            }
            return provider.GetViewForStoreProduct(key);
        }

        /// <summary>
        /// One entry of a product's contents: the view to show and how many of it.
        /// </summary>
        public class NestedView
        {
            public string ViewId;
            public int Quantity;
        }
    }
}
