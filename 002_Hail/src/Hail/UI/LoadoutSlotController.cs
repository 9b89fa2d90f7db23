/*
 * Drives one card slot in a loadout grid. Init stores a UserCard and a listener, builds a
 * SlotConfig from release, unlock, level and tournament rules, pushes it into a card view created
 * on first use, and updates the level progress bar and the slot animation. The slot state chosen
 * there is kept in _currentState and gates clicks, the hold-to-show stats tooltip and tooltip
 * closing. Clicks on owned or unlocked cards go to the ISlotEventListener; other cards open an
 * info popup or a callout. A card-donation event re-runs Init for the matching card, and OnEnable
 * replays the stored slot animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using UnityEngine;
using UnityEngine.UI;
using UI;

namespace Hail.UI
{
    [DisallowMultipleComponent]
    public class LoadoutSlotController : ButtonBaseController, SwapUtility.ISwapable, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// Receives the clicked slot, or null when the slot opens a popup instead or is
        /// reinitialised while its menu container has children.
        /// </summary>
        public interface ISlotEventListener
        {
            void OnClickSlot(LoadoutSlotController slot);
        }

        [SerializeField]
        private Transform CardSlot;

        [SerializeField]
        private Transform CardContainer;

        [SerializeField]
        public Transform MenuContainer;

        [SerializeField]
        private CanvasGroup NewLabel;

        [SerializeField]
        private Animation _SlotAnimation;

        [SerializeField] 
        private LoadoutSlotProgressBarController _SlotProgressBar;
        
        #region SLOT ANIMATIONS

        private const string ANIM_SLOT_OWNED = "CardStateIdle";
        private const string ANIM_SLOT_COMING_SOON = "CardStateComingSoon";
        private const string ANIM_SLOT_NOT_FOUND = "CardStateNotFound";
        private const string ANIM_SLOT_WIGGLE = "CardStateWiggle";

        #endregion

        /// <summary>
        /// Card view created on the first Init and reused afterwards; its prefab is picked from
        /// that first card's type.
        /// </summary>
        private UICharacterCardView _characterCard;
        private UserCard _card;
        /// <summary>
        /// Kept so that OnCardDonated can rebuild the slot with the same forceActive value.
        /// </summary>
        private bool _forceActive;
        private IUserStatProvider _userStatProvider;

        /// <summary>
        /// SwapUtility.ISwapable members: the slot itself is what moves, and its current parent is
        /// the container it swaps within.
        /// </summary>
        public Transform SwapTransform
        {
            get
            {
                return transform;
            }
        }

        public Transform SwapContainer
        {
            get
            {
                return transform.parent;
            }
        }

        /// <summary>
        /// Resolved from the ServiceLocator on first use and cached, so every later read returns
        /// the same instance.
        /// </summary>
        private IUserStatProvider userStatProvider
        {
            get
            {
                if (_userStatProvider == null)
                {
                    _userStatProvider = ServiceLocator.Get<IUserStatProvider>();
                }
                return _userStatProvider;
            }
        }

        internal int ScrollIndex;

        /// <summary>
        /// Picks one of three cases in order: not released, released but locked, or usable.
        /// forceActive skips both locked checks, so the card is always shown as usable. SlotState
        /// starts at its enum default of zero, which is Owned, so the usable branch relies on that
        /// default instead of setting it.
        /// </summary>
        private SlotConfig CreateConfig(bool forceActive = false, bool tournamentView = false)
        {
            SlotConfig config = new SlotConfig();
            
            if (!CardManager.Instance.IsCardReleased(_card.ID) && !forceActive)
            {
                if (_card.Model.AvailableDateType == CardModel.AvailableType.Unreleased)
                {
                    config.SmallText = LocalizationProvider.Localize("ID_CARD_SLOT_AVAILABLE");
                    config.MainText = LocalizationProvider.Localize("ID_CARD_SLOT_SOON");
                }
                else
                {
                    config.SmallText = LocalizationProvider.Localize("ID_CARD_SLOT_RELEASEDIN");
                    // AvailableDate is cast to int before being turned into the remaining time
                    // span.
                    TimeSpan timeSpanToRelease = CardManager.Instance.GetTimeSpanToRelease((int)_card.Model.AvailableDate);
                    // For example, 2 days and 5 hours shows the day count followed by the
                    // localized day word, while a span under one day is formatted down to hours.
                    if (timeSpanToRelease.Days > 0)
                    {
                        config.MainText = timeSpanToRelease.Days + " " + LocalizationManager.Instance.Localize("ID_CARD_SLOT_DAYS");
                    }
                    else
                    {
                        config.MainText = timeSpanToRelease.GetFormattedTime(BELNEZA.Keystone.TimeSpanExtension.TimeCode.HOUR);
                    }
                }
                config.MainTextColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).TextColor;
                config.LabelColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).SecondaryColor;
                config.SlotState = SlotState.ComingSoon;
            }
            else if (!CardManager.Instance.IsCardUnlocked(_card.ID) && !forceActive)
            {
                // When the required arena is already reached but the card is still locked, both
                // texts stay empty and only the state and colors are set.
                if (_card.Model.ArenaUnlock > userStatProvider.UserStat.League)
                {
                    config.SmallText = LocalizationProvider.Localize("ID_CARD_SLOT_UNLOCKSAT");
                    config.MainText = LocalizationProvider.Localize("ID_CARD_SLOT_ARENA") + " " + _card.Model.ArenaUnlock;
                }
                config.SlotState = SlotState.NotFound;
                config.MainTextColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).TextColor;
                config.LabelColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).SecondaryColor;
            }
            else
            {
                config.SmallText = string.Empty;
                // Special cards show no level text and keep the default white colors.
                if (_card.Model.CardType == GameplayCommon.CardTypes.SPECIAL)
                {
                    config.MainText = string.Empty;
                }
                else
                {
                    // A card at or above its rarity's maximum level shows the max-level text
                    // instead of a number.
                    if (_card.Level >= GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(_card.Model.RarityType))
                    {
                        config.MainText = LocalizationProvider.Localize("ID_GLOBAL_CARD_MAX_LEVEL");
                    }
                    else
                    {
                        config.MainText = LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL") + " " + _card.Level;
                    }
                    config.MainTextColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).TextColor;
                    config.LabelColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).SecondaryColor;
                }
            }

            // Tournament view overrides the texts of every non-special card, whichever branch ran
            // above, but keeps the main text color chosen there.
            if (tournamentView && _card.Model.CardType != GameplayCommon.CardTypes.SPECIAL)
            {
                config.SmallText = LocalizationProvider.Localize("ID_TOURNAMENT_LEVEL");
                config.MainText = LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL") + " " + _card.Level;
                config.LabelColor = UIColorsHelper.GetRarityColor(_card.Model.RarityType).SecondaryColor;
            }

            config.RarityType = _card.Model.RarityType;
            return config;
        }

        /// <summary>
        /// Registration is paired with OnDisable, so only enabled slots react to donations.
        /// </summary>
        private void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("ON_CARD_DONATED", OnCardDonated);

            // None means Init has not yet chosen a state, so there is nothing to replay.
            if (_currentState != SlotState.None)
            {
                SetSlotState(_currentState, true);
            }
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ON_CARD_DONATED", OnCardDonated);
        }

        /// <summary>
        /// The payload must be a card ID string; any other object, an empty string or another
        /// card's ID is ignored.
        /// </summary>
        private void OnCardDonated(object cardId)
        {
            string id = cardId as String;
            if (!string.IsNullOrEmpty(id) && id.Equals(_card.ID))
            {
                UserCard card = CardManager.Instance.GetUserCardById(id);
                if (card != null)
                {
                    // Reuses the stored listener and forceActive, but tournamentView falls back to
                    // its default of false.
                    Init(card, _slotEventListener, _forceActive);
                }
            }
        }

        private LoadoutSlotController.ISlotEventListener _slotEventListener;
        /// <summary>
        /// Rebuilds the whole slot for card and can be called repeatedly; each call recomputes the
        /// texts, the progress bar, the animation state and the new label.
        /// </summary>
        public void Init(UserCard card, LoadoutSlotController.ISlotEventListener slotEventListener, bool forceActive = false, bool tournamentView = false)
        {
            // If the menu container holds anything, the previous listener is notified with null
            // before it is replaced.
            if (MenuContainer.childCount > 0 && _slotEventListener != null)
            {
                _slotEventListener.OnClickSlot(null);
            }

            _card = card;
            _slotEventListener = slotEventListener;
            _forceActive = forceActive;

            SlotConfig config = CreateConfig(forceActive, tournamentView);

            // The prefab is chosen only here, so a later Init with a card of another type keeps
            // the existing view.
            if (_characterCard == null)
            {
                string prefabName = "CharacterCard";

                if (card.Model.CardType == GameplayCommon.CardTypes.TOWER)
                {
                    prefabName = "TowerCard";
                }
                else if(card.Model.CardType == GameplayCommon.CardTypes.SPECIAL)
                {
                    prefabName = "AbilityCard";
                }
                 
                _characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/" + prefabName);
                ExpandToParent(CardContainer, _characterCard.GetComponent<RectTransform>());
            }

            // Cards with no icon fall back to a fixed placeholder sprite name.
            string iconStr = card.Model.Icon ?? "icon_card_unreleased";

            UICharacterCardView.CharConfig cardConfig = new UICharacterCardView.CharConfig();
            cardConfig.SpritePath = iconStr;
            cardConfig.Cost = (int)card.Model.Cost;
            cardConfig.ShowCost = !(card.Model.CardType == GameplayCommon.CardTypes.TOWER);
            cardConfig.FramePath = string.Empty;
            if (card.Model.CardType == GameplayCommon.CardTypes.TOWER)
            {
                cardConfig.FramePath = "card_frame_tower";
            }
            else if (card.Model.CardType == GameplayCommon.CardTypes.SPECIAL)
            {
                cardConfig.FramePath = "card_frame_ability";
            }
            cardConfig.Rarity = (int)card.Model.Rarity;
            // Owned, value 0, maps to view state 0; ComingSoon and NotFound both map to 1.
            cardConfig.State = (UICharacterCardView.State)((int)config.SlotState == 0 ? 0 : 1);
            cardConfig.SmallText = config.SmallText;
            cardConfig.MainText = config.MainText;
            cardConfig.MainTextColor = config.MainTextColor;
            cardConfig.LabelColor = config.LabelColor;
            // The label is hidden whenever there is no main text, as for special cards.
            cardConfig.ShowLabel = string.IsNullOrEmpty(config.MainText) ? false : true;

            _cardConfig = cardConfig;
            _characterCard.SetConfig(_cardConfig);

            SetupSlot(config);

            BELNEZA.FTE.FtueComponent ftueComponent = GetComponent<FtueComponent>();
            if (ftueComponent != null)
            {
                // Appends the uppercased card model ID to the component's current Id.
                ftueComponent.SetId(ftueComponent.Id + card.Model.ID.ToUpper());
            }

            // Passing false also clears the card's new-card notification in CardManager, but only
            // when a NewLabel is assigned.
            if (CardManager.IsCardNew(_card.ID))
            {
                ToggleNewsNotifications(true);
            }
            else
            {
                ToggleNewsNotifications(false);
            }
        }

        /// <summary>
        /// Reparents without keeping world position, then stretches the anchors over the whole
        /// parent rect with zero size delta and zero offset, so the child fills the parent exactly.
        /// </summary>
        private void ExpandToParent(Transform parent, RectTransform childRt)
        {
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// True when card differs from the stored one by ID, by accumulated duplicates or by level.
        /// </summary>
        private bool Updated(UserCard card)
        {
            return !card.ID.Equals(_card.ID) || card.Accumulated != _card.Accumulated || card.Level != _card.Level;
        }

        /// <summary>
        /// Per-Init result of CreateConfig; text fields start empty and colors start white, so a
        /// branch that skips them shows blank text in white.
        /// </summary>
        private class SlotConfig
        {
            public SlotState SlotState;
            public GameplayCommon.RarityTypes RarityType;
            public string SmallText = string.Empty;
            public string MainText = string.Empty;
            public Color MainTextColor = Color.white;
            public Color LabelColor = Color.white;
        }

        #region State
        /// <summary>
        /// None is only the initial value before Init; Owned is zero and is therefore the default
        /// for a fresh SlotConfig.
        /// </summary>
        public enum SlotState
        {
            None = -1,
            Owned,
            ComingSoon,
            NotFound
        }

        private SlotState _currentState = SlotState.None;
        #endregion

        public UserCard Card
        {
            get
            {
                return _card;
            }
        }

        private UICharacterCardView.CharConfig _cardConfig = new UICharacterCardView.CharConfig();

        /// <summary>
        /// Updates the progress bar first, then stores and animates the slot state.
        /// </summary>
        private void SetupSlot(SlotConfig config)
        {
            UpdateBar();

            SetSlotState(config.SlotState);
        }

        #region Progress bar

        /// <summary>
        /// Requirements are read for the next level: a level 3 card reads the duplicates and soft
        /// currency needed to reach level 4.
        /// </summary>
        private void UpdateBar()
        {
            int maxLevel = GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(_card.Model.RarityType);
            int required = GamedataProvider.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel((_card.Level + 1), _card.Model.RarityType);
            int requiredCost = GamedataProvider.Gamedata.CardCostRequirements.RequiredSoftCurrencyForLevel((_card.Level + 1), _card.Model.RarityType);
            SetBarState(_card.Level, maxLevel, _card.Accumulated, required, requiredCost);
        }

        /// <summary>
        /// At or above max level the state is Max and the bar's target becomes the rarity's
        /// overdraft limit. Below max with enough duplicates it is UpgradableLoop when soft
        /// currency covers cost, otherwise Upgradable; in all other cases it is Idle. For example,
        /// 10 of 10 duplicates with 500 currency and a cost of 400 gives UpgradableLoop, and with
        /// 300 currency gives Upgradable.
        /// </summary>
        public void SetBarState(int currentLevel, int maxLevel, int accumulated, int required, int cost)
        {
            LoadoutSlotProgressBarController.BarState state = LoadoutSlotProgressBarController.BarState.Idle;

            if (currentLevel >= maxLevel)
            {
                state = LoadoutSlotProgressBarController.BarState.Max;
                required = GamedataProvider.Gamedata.Constants.GetCardOverdraftLimitForRarity( _card.Model.RarityType );
            }
            else if (accumulated >= required)
            {
                if (userStatProvider.UserStat.SoftCurrency >= cost)
                {
                    state = LoadoutSlotProgressBarController.BarState.UpgradableLoop;
                }
                else
                {
                    state = LoadoutSlotProgressBarController.BarState.Upgradable;
                }
            }

            // The state is computed even when no bar is assigned, but then nothing is shown.
            if (_SlotProgressBar != null)
            {
                _SlotProgressBar.Set(accumulated, required, state);
            }
        }

        #endregion

        #region States

        /// <summary>
        /// Enabling plays the wiggle clip; disabling replays the stored slot state's clip, which
        /// ends the wiggle.
        /// </summary>
        public void ToggleWiggle(bool enabled)
        {
            if (enabled)
            {                
                if (_SlotAnimation != null)
                {
                    _SlotAnimation.Play(ANIM_SLOT_WIGGLE);
                }
            }
            else
            {
                SetSlotState(_currentState,true);
            }
        }

        /// <summary>
        /// Always stores the state, but plays no animation while the object is inactive in the
        /// hierarchy or has no Animation. OnEnable replays the stored state.
        /// forceUpdate is not read.
        /// </summary>
        private void SetSlotState(SlotState state, bool forceUpdate = false)
        {
            _currentState = state;

            if (!gameObject.activeInHierarchy || _SlotAnimation == null)
            {
                return;
            }

            switch (state)
            {
                case SlotState.Owned:
                    _SlotAnimation.Play(ANIM_SLOT_OWNED);
                    break;
                case SlotState.ComingSoon:
                    _SlotAnimation.Play(ANIM_SLOT_COMING_SOON);
                    break;
                case SlotState.NotFound:
                    _SlotAnimation.Play(ANIM_SLOT_NOT_FOUND);
                    break;
                default:
                    _SlotAnimation.Play(ANIM_SLOT_OWNED);
                    break;

            }
        }

        #endregion

        /// <summary>
        /// With no NewLabel assigned this does nothing, and the notification is not cleared either.
        /// </summary>
        private void ToggleNewsNotifications(bool enable)
        {
            if (NewLabel != null)
            {
                if (enable)
                {
                    NewLabel.alpha = 1;
                }
                else
                {
                    NewLabel.alpha = 0;
                    CardManager.RemoveNewCardNotificationForId(_card.ID);
                }
            }
        }

        /// <summary>
        /// Always hides the new label first. Unlocked or Owned cards are handed to the listener.
        /// Locked cards that are available or released send null to the listener and open the card
        /// info popup, and the rest show an available-soon callout. The click event is broadcast in
        /// every case.
        /// </summary>
        public void OnClickCard()
        {
            ToggleNewsNotifications(false);

            if (CardManager.Instance.IsCardUnlocked(_card.ID) || _currentState == SlotState.Owned)
            {
                if (_slotEventListener != null)
                {
                    _slotEventListener.OnClickSlot(this);
                }
            }
            else
            {
                if (_card.Model.AvailableDateType == CardModel.AvailableType.Available || CardManager.Instance.IsCardReleased(_card.ID))
                {
                    if (_slotEventListener != null)
                    {
                        _slotEventListener.OnClickSlot(null);
                    }
                    
                    CardInfoPopupController controller = WindowsManager.Open<CardInfoPopupController>("Hail/3.0_DeckManagement/3.1_CardInfo", UILayer.POPUP);
                    if (controller != null)
                    {
                        controller.Init(_card, null, null);
                    }

                }
                else
                {
                    GlobalCalloutsController.ShowCallout(
                      LocalizationProvider.Localize("ID_CARD_SLOT_AVAILABLESOON"),
                      GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                      "Hail/0.0_Global/HudTextCallout");
                }
            }

            GameEventsManager.Instance.BroadcastMessage("loadout_slot_character_card_clicked");
        }

        /// <summary>
        /// Follows the same flow as OnClickCard, but opens the tower info popup and broadcasts a
        /// tower-specific event.
        /// </summary>
        public void OnClickTowerCard()
        {
            ToggleNewsNotifications(false);

            if (CardManager.Instance.IsCardUnlocked(_card.ID) || _currentState == SlotState.Owned)
            {
                if (_slotEventListener != null)
                {
                    _slotEventListener.OnClickSlot(this);
                }
            }
            else
            {
                if (_card.Model.AvailableDateType == CardModel.AvailableType.Available || CardManager.Instance.IsCardReleased(_card.ID))
                {
                    if (_slotEventListener != null)
                    {
                        _slotEventListener.OnClickSlot(null);
                    }
                    
                    TowerInfoPopupController tcontroller = WindowsManager.Open<TowerInfoPopupController>("Hail/3.0_DeckManagement/3.5_TowerInfo", UILayer.POPUP);
                    if (tcontroller != null)
                    {
                        tcontroller.Init(_card, null);
                    }

                }
                else
                {
                    GlobalCalloutsController.ShowCallout(
                      LocalizationProvider.Localize("ID_CARD_SLOT_AVAILABLESOON"),
                      GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                      "Hail/0.0_Global/HudTextCallout");
                }
            }

            GameEventsManager.Instance.BroadcastMessage("loadout_slot_tower_card_clicked");
        }

        public void ToggleProgressBar(bool on)
        {
            if (_SlotProgressBar != null)
            {
                _SlotProgressBar.gameObject.SetActive(on);
            }
        }

        #region Pointer events

        /// <summary>
        /// Hold routine that is running; it stays set until CloseTooltip clears it, and while set
        /// it stops OnPointerDown from starting another.
        /// </summary>
        private IEnumerator _pointerDownRoutine;
        /// <summary>
        /// Tooltip opened by this slot, or null when none is shown.
        /// </summary>
        private StatsTooltipController _statsTooltip;

        /// <summary>
        /// Seconds the pointer must be held, measured as summed Time.deltaTime.
        /// </summary>
        [SerializeField]
        private float _HoldTooltipThreshold = 1.0f;

        /// <summary>
        /// Copied to the tooltip's YOffset when the tooltip is created.
        /// </summary>
        [SerializeField]
        private float _TooltipYOffset = 0.5f;

        private bool _pointerDown;

        /// <summary>
        /// Adds up hold time each frame while the pointer stays down, and abandons the hold if the
        /// slot's world position changes. Once the loop ends, any tooltip it opened is closed.
        /// </summary>
        private IEnumerator PointerDownRoutine()
        {
            Vector3 startPos = transform.position;

            float t = 0;
            while (_pointerDown)
            {
                if (startPos != transform.position)
                {
                    break;
                }

                t += Time.deltaTime;
                // With the default threshold of 1.0, the tooltip opens on the first frame after
                // one second of holding, and only when neither this slot nor any other has a
                // tooltip open.
                if (t > _HoldTooltipThreshold && _statsTooltip == null && !StatsTooltipController.TooltipOpen)
                {
                    StatsTooltipController statTooltip = UIPrefabsManager.Load<StatsTooltipController>("Hail/3.0_DeckManagement/CardStatsTooltip");
                    
                    List<StatInfoUtility.IStatInfo> stats = StatInfoUtility.GetStatsForCardPreviewTooltip(_card.Model, _card.Level);
                    statTooltip.SetStats(stats, false, "Hail/3.0_DeckManagement/TooltipStat");
                    statTooltip.YOffset = _TooltipYOffset;
                    
                    // One frame passes between configuring the tooltip and showing it.
                    yield return null;
                    
                    UILayer layer = UILayer.OVERLAY;
                    // Tower and special cards show the tooltip on the dialogue layer; other cards
                    // use the overlay layer.
                    if(_card.Model.CardType == GameplayCommon.CardTypes.TOWER || _card.Model.CardType == GameplayCommon.CardTypes.SPECIAL)
                    {
                        layer = UILayer.DIALOGUE;
                    }
                    
                    StatsTooltipController.ShowStatsTooltip(statTooltip, this.transform.position, layer);
                    _statsTooltip = statTooltip;
                }

                yield return null;
            }

            if (_statsTooltip != null)
            {
                CloseTooltip();
            }
        }

        /// <summary>
        /// Because the class lists the pointer interfaces again, these new methods become the
        /// interface implementations that the EventSystem calls, and each one calls the base
        /// handler first.
        /// </summary>
        public new void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            // The hold tooltip starts only for interactable Owned slots whose card has preview
            // stats, and only if no hold routine is already set.
            if (Interactable && _currentState == SlotState.Owned && _card.Model.StatsToShowPreview != null && _card.Model.StatsToShowPreview.Count > 0 && _pointerDownRoutine == null)
            {
                _pointerDown = true;
                _pointerDownRoutine = PointerDownRoutine();
                StartCoroutine(_pointerDownRoutine);
            }
        }

        public new void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            // Both a click and a pointer exit end the hold and close its tooltip.
            CloseTooltip();
        }

        public new void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            CloseTooltip();
        }

        /// <summary>
        /// Acts only for Owned slots with a hold routine. It stops the routine, clears the field so
        /// a new press can start one, and hides the shared tooltip if this slot opened it.
        /// </summary>
        private void CloseTooltip()
        {
            if (_currentState == SlotState.Owned && _pointerDownRoutine != null)
            {
                _pointerDown = false;
                StopCoroutine(_pointerDownRoutine);
                _pointerDownRoutine = null;

                if (_statsTooltip != null)
                {
                    StatsTooltipController.HideStatsTooltip();
                    _statsTooltip = null;
                }
            }
        }
        #endregion

    }
}
