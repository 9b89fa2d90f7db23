/*
 * Adds guild details to a store section. After the base product cells are built, it shows the
 * player's guild name and icon and lists the guild gifts of the section's first product. Between
 * Start and OnDestroy, the guild info is refreshed again whenever either guild change event fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Model;

namespace Hail.UI
{
    public class StoreGuildDisplayController : StoreDisplayController
    {
        [SerializeField] private Transform _GuildGiftsContainer;
        [SerializeField] private GuildInfoWidgetController _GuildInfo;

        private void Start()
        {
            GameEventsManager.Instance.RegisterListener("ON_CURRENT_GUILD_UPDATED", SetGuildInfo);
            GameEventsManager.Instance.RegisterListener("ON_GUILD_PLAYER_GUILD_CHANGE", SetGuildInfo);
        }

        private void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("ON_CURRENT_GUILD_UPDATED", SetGuildInfo);
            GameEventsManager.Instance.UnregisterListener("ON_GUILD_PLAYER_GUILD_CHANGE", SetGuildInfo);
        }

        /// <summary>
        /// The nested yield runs the whole base build first, so the guild parts are set after
        /// Initialized is already true. Unlike the base build, this step needs config.Products to
        /// be non-null.
        /// </summary>
        protected override IEnumerator InternalInit(ViewConfig config)
        {
            // Base init.
            yield return base.InternalInit(config);

            // Set Guild info.
            SetGuildInfo();

            // Set up gifts.
            if (config.Products.Count > 0)
            {
                // Only the first product's gifts are shown; after the base sort, that is the
                // cheapest product.
                SetupGuildGifts(config.Products[0]);
            }
        }

        private void SetGuildInfo()
        {
            if (_GuildInfo != null)
            {
                var userStatService = ServiceLocator.Get<IUserStatProvider>();
                if (userStatService != null)
                {
                    // Nothing changes when no guild widget is assigned or no user stat provider is
                    // registered.
                    _GuildInfo.Set(userStatService.UserStat.GuildName, userStatService.UserStat.GuildIcon);
                }
            }
        }

        private void SetupGuildGifts(StoreProduct storeProduct)
        {
            // The cast expects ProductObj to hold a Product. With no product the gift list stays
            // empty, so the container is only cleared.
            var product = (Product)storeProduct.ProductObj;
            List<BELNEZA.Client.Model.ProductDrop> guildGifts = new List<ProductDrop>();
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
                    var layout = StoreUtilities.GetBundleItemLayout(guildGifts[i]);
                    var path = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + layout;
                    var g = UIPrefabsManager.Load<StoreItemCell>(path);
                    g.transform.SetParent(_GuildGiftsContainer, false);
                    g.Init(guildGifts[i], storeProduct);
                }
            }
        }
    }
}
