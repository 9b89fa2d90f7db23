/*
 * Shows a one-time tournament reward at a given win count and lets the player claim it. Init
 * stores the config and writes the wins label. It enables the button and plays the animation only
 * when the reward is claimable, then builds the drop widget view from the store product. A claim
 * locks top-bar updates, calls the manager and runs OnClaim. It then opens the chest reveal if the
 * drop view id contains "chest", or plays drop effects otherwise. Every path unlocks the top bar,
 * and OnComplete runs after the reveal or the effects end.
 */
using System;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class TournamentOneTimeRewardTooltipController : UIMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _AtWins;
        [SerializeField] private LiveEventRewardsDropWidget _DropWidget;
        [SerializeField] private TextMeshProUGUI _Description;
        [SerializeField] private ButtonBaseController _Button;
        [SerializeField] private Animation _Anim;
        
        /// <summary>
        /// Kept from Init. The claim path reads Claimable, OnClaim, OnComplete and Product from it,
        /// so Init must run before any claim.
        /// </summary>
        private Config _config;
        /// <summary>
        /// Built in Init from the product view. It stays null if the widget is missing or the
        /// product has no view, and a null value sends a claim down the drop-effect path.
        /// </summary>
        private LiveEventRewardsDropWidget.ViewConfig _dropViewConfig;
        
        public void Init(Config config)
        {
            _config = config;

            TMProExtension.Text(_AtWins, string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_CONFIRMATION_AT_WINS"), config.Wins));
            
            if (_Button != null) 
            {
                _Button.Interactable = config.Claimable;
            }

            if (_Anim != null && config.Claimable)
            {
                _Anim.Play();
            }

            if (_DropWidget != null)
            {
                // Cards and both currencies describe the first content entry as a single item. Any
                // other consumable type is shown as the product itself, through a key/value entry
                // of the product id with value "1".
                StoreProductView view = ServiceLocator.Get<IStoreProductViewsProvider>().GetViewForStoreProduct(config.Product);
                if (view != null)
                {
                    if (view.ConsumableType == Consumables.Types.Card)
                    {
                        _dropViewConfig = LiveEventRewardsDropWidget.GetDropConfigForItem(view.Contents[0]);
                    }
                    
                    else if (view.ConsumableType == Consumables.Types.SoftCurrency || view.ConsumableType == Consumables.Types.HardCurrency)
                    {
                        _dropViewConfig = LiveEventRewardsDropWidget.GetDropConfigForItem(view.Contents[0]);
                    }
                    
                    else
                    {
                        _dropViewConfig = LiveEventRewardsDropWidget.GetDropConfigForProduct(ServiceLocator.Get<IStoreProductViewsProvider>(), new GamedataKeyValueStringInteger() { Key = config.Product, _value = 1.ToString()});
                    }

                    _DropWidget.Init(_dropViewConfig);
                }
            }
        }

        public void OnClickClaimOneTimeReward()
        {
            // Rewards that are not claimable ignore the click. ClaimOneTimeReward itself does not
            // check the flag.
            if (_config.Claimable)
            {
                ClaimOneTimeReward();
            }
        }

        public void ClaimOneTimeReward()
        {
            WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
            // Top-bar updates stay locked from here until one of three points: a failed response,
            // entry into the chest branch, or the end of the drop effects. Each of those unlocks
            // them.
            GlobalTopBarController.LockUpdates(true);

            TournamentManager.Instance.ClaimOneTimeReward((err, response) =>
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);
                if (err != null || response == null || response.DropWrapper == null || response.DropWrapper.Drops == null)
                {
                    GlobalTopBarController.LockUpdates(false);
                    return;
                }

                // OnClaim runs as soon as the server confirms, before any reveal or effect.
                if (_config.OnClaim != null)
                {
                    _config.OnClaim();
                }
                
                // A drop view id containing "chest" opens the chest reveal, with the product id as
                // the chest id. The top bar is unlocked and refreshed before the reveal opens.
                if (_dropViewConfig != null && _dropViewConfig.Id.Contains("chest"))
                {
                    GlobalTopBarController.LockUpdates(false);
                    GlobalTopBarController.UpdateValues();

                    var TreasureConfigsList = new System.Collections.Generic.List<TreasureRevealController.TreasureConfig>();
                    for (int i = 0; i < response.DropWrapper.Drops.Count; ++i)
                    {
                        var treaseConfig = new TreasureRevealController.TreasureConfig(response.DropWrapper.Drops[i]);
                        TreasureConfigsList.Add(treaseConfig);
                    }

                    var config = new TreasureRevealController.TreasureRevealConfig();
                    config.Treasures   = TreasureConfigsList;
                    config.SortTreasures = true;
                    config.ChestId = _config.Product;
                    config.OnComplete  = () =>
                    {
                        if (_config.OnComplete != null)
                        {
                            _config.OnComplete();
                        }
                    };
                    
                    var controller = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening", UILayer.POPUP);
                    controller.Init(config);
                }
                else
                {
                    // An invisible loading view covers the fly-out effects, which start at this
                    // widget's position. Top-bar unlock, refresh and OnComplete all wait for the
                    // effects to finish.
                    WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, true, true);
                    DropFx.ShowFXForDrops(DropFx.CreateFxConfigsForDrops(response.DropWrapper.Drops), transform.position, () =>
                    {
                        WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                        GlobalTopBarController.LockUpdates(false);
                        GlobalTopBarController.UpdateValues();
                        if (_config.OnComplete != null)
                        {
                            _config.OnComplete();
                        }
                    });
                }
            });
        }
        
        /// <summary>
        /// Settings for Init: the win count for the label, the store product id, the two claim
        /// callbacks, and whether the button is interactable and animated.
        /// </summary>
        public class Config
        {
            public int     Wins;
            public string  Product;
            public Action OnClaim;
            public Action OnComplete;
            public bool    Claimable;
        }
    }
}
