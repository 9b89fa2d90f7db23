/*
 * Store section for subscriptions. It uses the subscription cell prefab for the product list.
 * Before the base build runs, it fills an extra group for the player's active subscription when
 * the config is a SubscriptionViewConfig with one set. For any other config, including a plain
 * ViewConfig, the active group is hidden.
 */
using System.Collections;
using UnityEngine;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
    public class StoreSubscriptionsDisplayController : StoreDisplayController
    {
        [SerializeField] private GameObject _SubscriptionActiveGroup;
        [SerializeField] private StoreItemCell _ActiveSubscriptionCell;
        [SerializeField] private ButtonBaseController _ActiveSubscriptionButton;

        protected override string DefaultCellPrefab
        {
            get { return "Hail/4.0_Store/StoreSubscriptionCellWidget"; }
        }

        protected override IEnumerator InternalInit(ViewConfig config)
        {
            yield return null;

            // Setup active subscription cell.
            if (_SubscriptionActiveGroup != null)
            {
                var subviewConfig = config as SubscriptionViewConfig;
                if (subviewConfig != null && subviewConfig.ActiveSubscription != null)
                {
                    // Item.
                    if (_ActiveSubscriptionCell != null)
                    {
                        // The active cell is filled from the view registered under the
                        // subscription's ViewId.
                        var proData = ServiceLocator.Get<IStoreProductViewsProvider>()
                            .GetViewForStoreProduct(subviewConfig.ActiveSubscription.ViewId);
                        _ActiveSubscriptionCell.Init(proData);
                    }

                    // Claim button.
                    if (_ActiveSubscriptionButton != null)
                    {
                        // Claimable returns false, so the claim button is set to DISABLED on every
                        // build.
                        if (Claimable())
                        {
                            _ActiveSubscriptionButton.SetState(ButtonState.SELECTED);
                        }
                        else
                        {
                            _ActiveSubscriptionButton.SetState(ButtonState.DISABLED);
                        }
                    }

                    _SubscriptionActiveGroup.SafeSetActive(true);
                }
                else
                {
                    _SubscriptionActiveGroup.SafeSetActive(false);
                }
            }

            // The base build waits another frame before clearing and rebuilding the cells, so
            // Initialized turns true only after both parts are done.
            yield return base.InternalInit(config);
        }

        private bool Claimable()
        {
            return false;
        }

        public class SubscriptionViewConfig : StoreDisplayController.ViewConfig
        {
            public StoreProduct ActiveSubscription;
            public int SubscriptionDaysLeft;
            public int SubscriptionNextClaimAt;
        }
    }
}
