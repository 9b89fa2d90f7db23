/*
 * A news slideshow cell that shows a store product named in the news payload. It fills a large
 * store cell, lists the product's guild gifts as item cells, and shows the player's guild name and
 * icon. The timer override looks up the same product and shows a countdown only when the product
 * has a positive expiry.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class VisualAdsProductCellController : VisualAdsCellController
    {
        [SerializeField] private StoreLargeCellController _StoreCell;
        [SerializeField] private Transform _GuildGiftsContainer;

        [SerializeField] private GuildInfoWidgetController _GuildInfo;

        public override void Init(VisualAdConfig config)
        {
            base.Init(config);

            // Without a store cell, Init stops here, so neither the product nor the guild gifts
            // are set.
            if (_StoreCell == null)
                return;

            if (_config.News != null && _config.News.Payload != null)
            {
                SetProduct(_config.News.Payload.ProductId);
            }
        }

        /// <summary>
        /// An unknown product id leaves the cell, gifts and guild info untouched.
        /// </summary>
        private void SetProduct(string productId) 
        {
            Product p = ProductsManager.Instance.GetProductById(productId);
            if (p != null) 
            {
                StoreProduct storeProduct = new StoreProduct(p);
                _StoreCell.Init(storeProduct);

                SetGuildGifts(p);
            }
        }

        protected override void SetTimer(VisualAdConfig config)
        {
            long expires = 0;
            // As in Init, a config without news or payload leaves no product.
            Product p = (config.News != null && config.News.Payload != null)
                ? ProductsManager.Instance.GetProductById(config.News.Payload.ProductId)
                : null;
            if (p != null) 
                expires = p.ExpiresAt;

            // Any running countdown is stopped first. The timer is shown only for a positive
            // expiry, and 0 covers both "no product" and "no expiry".
            if (_Timer != null)
            {
                _Timer.StopAllCoroutines();

                if (expires > 0)
                {
                    _Timer.gameObject.SetActive(true);
                    _Timer.Init(expires, null, "<sprite=\"currency\" index=14> {0}");
                }
                else
                {
                    _Timer.gameObject.SetActive(false);
                }
            }
        }

        private void SetGuildGifts(Product p) 
        {
            if (_GuildGiftsContainer != null) 
            {
                List<ProductDrop> rewards = p.GetGuildGifts();

                // Clears gifts from an earlier Init, walking from the last child down to index 0.
                for (int i = _GuildGiftsContainer.childCount - 1; i >= 0; i--)
                {
                    GameObject.Destroy(_GuildGiftsContainer.GetChild(i).gameObject);
                }

                if (rewards != null)
                {
                    for (int i = 0; i < rewards.Count; i++)
                    {
                        // Each drop picks its item prefab by layout name, so every layout needs a
                        // matching pf_store_item_ prefab.
                        string layout = rewards[i].GetLayout();
                        string iconLayout = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + layout;
                        StoreItemCell cell = UIPrefabsManager.Load<StoreItemCell>(iconLayout);
                        cell.transform.SetParent(_GuildGiftsContainer, false);
                        cell.Init(rewards[i], null);
                    }
                }
            }
            if (_GuildInfo != null) {
                IUserStatProvider userStatProvider = ServiceLocator.Get<IUserStatProvider>();
                
                // Guild info is set only when a stat provider is registered.
                if (userStatProvider != null) {
                    _GuildInfo.Set(userStatProvider.UserStat.GuildName, userStatProvider.UserStat.GuildIcon);
                }
            }
        }
    }
}
