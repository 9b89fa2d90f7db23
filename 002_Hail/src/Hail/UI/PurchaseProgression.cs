/*
 * Shows a store section's progress toward a stamp-event reward as a row of pips. When a reward is
 * unclaimed, it shows a claim panel with that reward instead. Init must run first: it caches
 * services, stores the section and subscribes Refresh to ON_STAMP_EVENTS_UPDATED. Each event
 * update then re-reads the unclaimed and current events and picks the claim view or the progress
 * view. OnClickToClaim sends the claim for the section's claim type and hands the resulting drops
 * to the drop handler; OnDestroy removes the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using BELNEZA.Client.Services;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Hail.Datamodels;
using System.Linq;
using BELNEZA.Keystone.Analytics;
using BELNEZA.Keystone.Analytics.Types;

namespace Hail.UI
{
    public class PurchaseProgression : UIMonoBehaviour
    {
        [SerializeField]
		private GameObject _ProgressionGroup;
        [SerializeField]
		private GameObject _ClaimGroup;
        [SerializeField]
		private GameObject _TimerGroup;
        [SerializeField]
		private Animation _ClaimGroupAnimation;
        
        [SerializeField]
		private Transform _BarDivisionContainer;
        [SerializeField]
		private Transform _BarFillContainer;
        [SerializeField]
		private GameObject _InfoButton;
        [SerializeField]
		private TimerWidgetController _timer;
        [SerializeField]
		private TextMeshProUGUI _progressText;
        [SerializeField]
		private Transform _RewardContainer;
        [SerializeField]
		private ButtonBaseController _ClaimButton;
        
        /// <summary>
        /// Clip names played on each fill pip's Animation: FilledIn animates a newly earned pip,
        /// FilledOn holds an earned pip and FilledOff shows an empty one.
        /// </summary>
        private const string STORE_BAR_FILLED_IN = "StoreBarFilledIn";
        private const string STORE_BAR_FILLED_ON = "StoreBarFilledOn";
        private const string STORE_BAR_FILLED_OFF = "StoreBarFilledOff";
        
        private StoreController.Section Section;
        
        /// <summary>
        /// Id of the event the claim button will claim. Empty means there is nothing to claim, and
        /// OnClickToClaim then does nothing. Only SetClaim sets it, and Refresh clears it.
        /// </summary>
        private string ClaimEventId = string.Empty;
        private UserStampEvent _unclaimedStampEvent;
        private UserStampEvent _currentStampEvent;
        
		/// <summary>
		/// Zero-based index of the last filled pip from the previous SetProgress call. It is -1
		/// until the first call, so the first fill plays the fill-in clip for its newest pip.
		/// </summary>
		private int _previousCurrent = -1;
        /// <summary>
        /// Blocks a second claim request while one is in flight; the response callback clears it.
        /// </summary>
        private bool ClaimingEvent;
		/// <summary>
		/// Fill-pip Animation components in the child order of _BarFillContainer. SetProgress
		/// indexes this list by pip position, so it must stay aligned with the fill children.
		/// </summary>
		private List<Animation> _progressionAnims = new List<Animation>();
        private StampEventsManager _stampEventsManager;
        private IStoreDropHandler _dropHandler;
        /// <summary>
        /// Product view of the reward last shown; OnClickToClaim checks its ViewId to decide how
        /// the drops are displayed.
        /// </summary>
        private StoreProductView _originalView;
        private IStoreRefresher _storeRefresher;
        
        /// <summary>
        /// Must run before any Refresh, because HasUnclaimedRewardForSection reads the
        /// _stampEventsManager cached here.
        /// </summary>
        public void Init(StoreController.Section section)
        {
            GameEventsManager.Instance.RegisterListener("ON_STAMP_EVENTS_UPDATED", Refresh);
            
            _stampEventsManager = ServiceLocator.Get<StampEventsManager>();
            _dropHandler = ServiceLocator.Get<IStoreDropHandler>();
            _storeRefresher = ServiceLocator.Get<IStoreRefresher>();

            Section = section;
            Refresh();
        }
        
		private void Refresh()
		{
            // Hides all three groups first. If there is neither an unclaimed reward nor a current
            // event, the widget stays empty.
            ResetVisualState();

            _unclaimedStampEvent = ServiceLocator.Get<StampEventsManager>().GetUnclaimedEvent();
            _currentStampEvent = ServiceLocator.Get<StampEventsManager>().GetCurrentEvent();
            ClaimEventId = string.Empty;

            // An unclaimed reward takes precedence over showing progress toward the current event.
            if(HasUnclaimedRewardForSection())
            {
                SetClaim();
            }
            else
            {
                if (_currentStampEvent != null)
                {
                    SetProgressForSection();
                }
            }
		}
        
        private void ResetVisualState()
        {
            for(int i = 0; i < _progressionAnims.Count; i++)
            {
                _progressionAnims[i].Play(STORE_BAR_FILLED_OFF);
            }

            _ProgressionGroup.SafeSetActive(false);
            _ClaimGroup.SafeSetActive(false);
            _TimerGroup.SafeSetActive(false);
        }
        
        /// <summary>
        /// Picks the count and target for the section; for example, Chests reads the user's
        /// ChestCount against the event's ChestCount. Any other section shows nothing.
        /// </summary>
        public void SetProgressForSection()
        {
            switch(Section)
            {
                case StoreController.Section.SoftCurrency:
                    SetProgress(_currentStampEvent.SCCount, _currentStampEvent.StampEvent.SCCount);
                    break;
                
                case StoreController.Section.HardCurrency:
                    SetProgress(_currentStampEvent.HCCount, _currentStampEvent.StampEvent.HCCount);
                    break;
                
                case StoreController.Section.Chests:
                    SetProgress(_currentStampEvent.ChestCount, _currentStampEvent.StampEvent.ChestCount);
                    break;
                
                default:
                    break;
            }
        }
        
        public void SetProgress(int current, int max)
        {
            ResetVisualState();
            
            // A target of zero means this section has no goal in the event, so everything stays
            // hidden.
            if(max == 0)
            {
                return;
            }
            
            ShowReward(_currentStampEvent.GetRewardForSection(Section));
            // While the user is still progressing, the reward is only a preview, so the claim
            // button is disabled.
            _ClaimButton.Interactable = false;

            _ProgressionGroup.SafeSetActive(true);
            _TimerGroup.SafeSetActive(true);
            // When the event ends, the timer flags the store for a refresh.
            _timer.Init(_currentStampEvent.StampEvent.EndsAt, () => { _storeRefresher.RefreshStore = true; }, string.Empty);
            
            _progressText.text = string.Format(GetProgressionText(), current, max);

            // Example: current 3 and max 5 give index 2. Pips 0 and 1 play FilledOn, pip 2 plays
            // FilledIn unless it was already the newest filled pip, and pips 3 and 4 play
            // FilledOff. Current 0 gives -1, so every pip is off.
            int animationIndex = current - 1;
            
            // populate our pips.
            if(_BarDivisionContainer.childCount < max)
            {
                // Grows or shrinks the divider children so there are exactly max of them.
                for(int i = _BarDivisionContainer.childCount; i < max; i++)
                {
                    GameObject item = UIPrefabsManager.Load("Hail/4.0_Store/StoreBarDivision");
                    item.transform.SetParent(_BarDivisionContainer, false);
                }
            }
            else if(_BarDivisionContainer.childCount > max)
            {
                // Removes from the end, highest index first. Unity's Destroy takes effect later in
                // the frame, so childCount still counts these objects, but the loop below only
                // reads indices under max.
                for(int i = _BarDivisionContainer.childCount - 1; i >= max; i--)
                {
                    GameObject.Destroy(_BarDivisionContainer.GetChild(i).gameObject);
                }
            }
            
            // populate our fill bar
            if(_BarFillContainer.childCount < max)
            {
                // Each new fill pip registers its Animation so the list stays index-aligned with
                // the fill children.
                for(int i = _BarFillContainer.childCount; i < max; i++)
                {
                    GameObject item = UIPrefabsManager.Load("Hail/4.0_Store/StoreBarFilled");
                    item.transform.SetParent(_BarFillContainer, false);
                    Animation anim = item.GetComponent<Animation>();
                    if(anim != null)
                    {
                        _progressionAnims.Add(anim);
                    }
                }
            }
            else if(_BarFillContainer.childCount > max)
            {
                // Removed pips are also dropped from _progressionAnims, otherwise ResetVisualState
                // would play clips on destroyed components.
                for(int i = _BarFillContainer.childCount - 1; i >= max; i--)
                {
                    GameObject item = _BarFillContainer.GetChild(i).gameObject;
                    Animation anim = item.GetComponent<Animation>();
                    if(anim != null)
                    {
                        _progressionAnims.Remove(anim);
                    }
                    GameObject.Destroy(item);
                }
            }
            
            // current add the ability to animate the fills.
            for(int i = 0; i < max; i++)
            {
                _BarFillContainer.GetChild(i).gameObject.SafeSetActive(i < max);
                _BarDivisionContainer.GetChild(i).gameObject.SafeSetActive(i < max);
                // FilledIn plays only when this pip has become the newest filled one since the
                // last call. A repeat refresh at the same count plays FilledOn instead of
                // replaying the fill-in.
                if(i == animationIndex && _previousCurrent != i)
                {
                    _progressionAnims[i].Play(STORE_BAR_FILLED_IN);
                }
                else if(i <= animationIndex)
                {
                    _progressionAnims[i].Play(STORE_BAR_FILLED_ON);
                }
                else
                {
                    _progressionAnims[i].Play(STORE_BAR_FILLED_OFF);
                }
            }
            
            // Stored zero-based, so it compares directly with animationIndex on the next call.
            _previousCurrent = current - 1;
		}
		
		public void SetClaim()
		{
            // Set before the view changes so the claim button has an id to send.
            ClaimEventId = _unclaimedStampEvent.ID;
            ResetVisualState();
            
            _ClaimGroup.SafeSetActive(true);
            _ClaimButton.Interactable = true;

            ShowReward(_unclaimedStampEvent.GetRewardForSection(Section));
		}
        
        /// <summary>
        /// Replaces any earlier reward cell with a new one for productId.
        /// StoreUtilities.GetStoreItemLayout returns a layout string that completes the prefab
        /// path, so a layout value x loads pf_store_item_x_bundle.
        /// </summary>
        public void ShowReward(string productId)
        {
            _originalView = StoreProductView.GetStoreProductViewForKey(productId);
            string dimensionality = StoreUtilities.GetStoreItemLayout(_originalView, 2);
            string path = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + dimensionality + "_bundle";
            // Only StoreItemCell children are removed; other children of the container stay.
            // Walking backwards keeps the remaining indices valid.
            for(int i = _RewardContainer.childCount - 1; i >= 0; i--)
            {
                if(_RewardContainer.GetChild(i).GetComponent<StoreItemCell>() != null)
                {
                    GameObject.Destroy(_RewardContainer.GetChild(i).gameObject);
                }
            }
            StoreItemCell cell = UIPrefabsManager.Load<StoreItemCell>(path);
			UIUtility.ExpandToParent(_RewardContainer, cell.GetComponent<RectTransform>());
            cell.Init(_originalView);
        }
        
        public void OnClickInfo()
        {
            StartCoroutine(OpenTooltipRoutine());
        }

        private IEnumerator OpenTooltipRoutine()
        {
            GlobalTooltipController tooltip = UIPrefabsManager.Load<GlobalTooltipController>("Hail/Tooltips/GlobalTooltip");
            if (tooltip != null)
            {
                tooltip.YOffset = 10;
                tooltip.Init(LocalizationProvider.Localize("ID_STORE_PURCHASE_PROGRESS_INFO"));
                // The tooltip is shown one frame after Init sets its localized text.
                yield return null;

                // Anchors the tooltip to the info button, or to this widget when no button is
                // assigned.
                GlobalTooltipController.ShowStatsTooltip(tooltip, _InfoButton == null ? transform.position : _InfoButton.transform.position, UILayer.DIALOGUE);
            }
        }
        
		public bool HasUnclaimedRewardForSection()
		{
            return _stampEventsManager.HasUnclaimedRewardForSection(Section);
		}
        
        private string GetProgressionText()
        {
            switch(Section)
            {
                case StoreController.Section.SoftCurrency:
                    return LocalizationManager.Instance.Localize("ID_STORE_PURCHASE_PROGRESSION_SC");
                case StoreController.Section.HardCurrency:
                    return LocalizationManager.Instance.Localize("ID_STORE_PURCHASE_PROGRESSION_HC");
                case StoreController.Section.Chests:
                    return LocalizationManager.Instance.Localize("ID_STORE_PURCHASE_PROGRESSION_CHEST");
                default:
                    break;
            }

            return string.Empty;
        }

        public void OnClickToClaim()
        {
            // Ignores the click when no unclaimed event is set or a claim is already pending.
            if(string.IsNullOrEmpty(ClaimEventId) || ClaimingEvent)
            {
                return;
            }            
            ClaimingEvent = true;
            // Card ids are stored and top-bar updates are locked before the request. Both the lock
            // and ClaimingEvent are released in the response callback.
            CardManager.Instance.StorePreviousCardIds();
            GlobalTopBarController.LockUpdates(true);
            ClientManager.Instance.ProductService.ClaimStampEvent(GetClaimType(), ClaimEventId, (err, res) => 
            {
                // The response's stamp events are handed to the manager before the drops are
                // shown.
                _stampEventsManager.UpdateEvents(res.StampEvents);
                string chestId = string.Empty;
                // A reward whose view id contains "chest" is shown with that id as the chest; any
                // other reward uses the plain drop display.
                if (_originalView.ViewId.Contains("chest"))
                {
                    chestId = _originalView.ViewId;
                }
                if(!string.IsNullOrEmpty(chestId))
                {
                    _dropHandler.ShowDropsReceived(res.Drops, chestId, 0, 0, new Dictionary<string, int>(), new Dictionary<string, int>());
                }
                else
                {
                    _dropHandler.ShowDropsReceived(res.Drops);
                }
                ClaimingEvent = false;
                GlobalTopBarController.LockUpdates(false);
            });
        }
        
        /// <summary>
        /// Maps the section to the claim type string sent with the claim. Any other section yields
        /// an empty string.
        /// </summary>
        private string GetClaimType()
        {
            if(Section == StoreController.Section.Chests)
            {
                return "chest_count";
            }
            if(Section == StoreController.Section.SoftCurrency)
            {
                return "sc_count";
            }
            if(Section == StoreController.Section.HardCurrency)
            {
                return "hc_count";
            }
            return string.Empty;
        }

        /// <summary>
        /// Pairs with the registration in Init so the event no longer calls Refresh on this
        /// destroyed widget.
        /// </summary>
        public void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("ON_STAMP_EVENTS_UPDATED", Refresh);
        }
    }
}
