/*
 * Builds and fills one card slot for a card ID. Init loads a card-view prefab into the container
 * when none exists, then fills a CharConfig with icon, cost, frame, rarity, active state and label
 * text derived from release status, card type and level, and hands it to the view. InitWithIntro
 * first destroys any existing view, so a matching prefab is reloaded, and then plays the cell-in
 * animation from the start. OnClick uses release and unlock state, the user's league and the block
 * flags saved by Init to open a tower/ability or card info popup or to show a callout, then
 * broadcasts a click event.
 */
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Extensions;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using System;
using BELNEZA.Client.Model;
using BELNEZA.Events;

namespace Hail.UI {
    public class UICharacterCardController : UIMonoBehaviour
    {
        [SerializeField] private Transform _CardContainer;
        [SerializeField] private Animation _CellAnim;
        /// <summary>
        /// Reused across Init calls and destroyed only by ClearCard, so the prefab type is set by
        /// the first card loaded.
        /// </summary>
        private UICharacterCardView _characterCard;

        private CardModel _card;
        private int _level;
        private bool _blockPopupForLockedCards;
        private bool _blockPopupForReleaseDateCards;
        private IUserStatProvider _userStatProvider;
        private Func<CardModel, bool> _activeCondition;

        private UICharacterCardView.CharConfig _cardConfig = new UICharacterCardView.CharConfig();
        public CardModel Card { get { return _card; } }

        private const string ANIM_CELL_IN = "CardCellIn";

        /// <summary>
        /// Resolved from ServiceLocator on first use and cached.
        /// </summary>
        IUserStatProvider userStatProvider {
            get {
                if (_userStatProvider == null) {
                    _userStatProvider = ServiceLocator.Get<IUserStatProvider>();
                }
                return _userStatProvider;
            }
        }

        public void InitWithIntro(string cardId, int level = -1, Func<CardModel, bool> activeCondition = null, bool blockPopupForLockedCards = true, bool blockPopupForReleaseDateCards = true, bool abreviateText = true)
        {
            ClearCard();
            Init(cardId, level, activeCondition, blockPopupForLockedCards, blockPopupForReleaseDateCards, abreviateText);
            _CellAnim.playAutomatically = true;
            // Sampling frame 0 resets the pose before playback, so the intro always starts from
            // the beginning.
            _CellAnim.SampleAtTime(ANIM_CELL_IN, 0.0f);
            _CellAnim.Play(ANIM_CELL_IN);
        }

        public void ResetCellAnim()
        {
            // Samples the clip at its full length, jumping the cell to its final pose.
            _CellAnim.SampleAtTime(ANIM_CELL_IN, _CellAnim.GetClip(ANIM_CELL_IN).length);
        }

        public void ClearCard()
        {
            if(_characterCard != null)
            {
                Destroy(_characterCard.gameObject);
                _characterCard = null;
            }
        }

        public void Init(string cardId, int level = -1, Func<CardModel, bool> activeCondition = null, bool blockPopupForLockedCards = true, bool blockPopupForReleaseDateCards = true, bool abreviateText = true) {
            // For an empty ID, an empty-card view is loaded only if no view exists; _card and the
            // other fields keep their previous values, which OnClick still uses.
            if(string.IsNullOrEmpty(cardId))
            {
                if(_characterCard == null)
                {
                    _characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/EmptyCard");
                    ExpandToParent(_CardContainer, _characterCard.GetComponent<RectTransform>());
                }
                return;
            }
            var cardModel = GamedataProvider.Gamedata.Cards.GetCardModelByID(cardId);
            _card = cardModel;
            _level = level;
            _blockPopupForLockedCards = blockPopupForLockedCards;
            _blockPopupForReleaseDateCards = blockPopupForReleaseDateCards;
            _activeCondition = activeCondition;

            if (_characterCard == null)
            {
                // Tower cards use TowerCard, special cards use AbilityCard, and all others use
                // CharacterCard.
                string prefabName = "CharacterCard";

                if (cardModel.CardType == GameplayCommon.CardTypes.TOWER)
                    prefabName = "TowerCard";
                else if (cardModel.CardType == GameplayCommon.CardTypes.SPECIAL)
                    prefabName = "AbilityCard";

                _characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/" + prefabName);
                ExpandToParent(_CardContainer, _characterCard.GetComponent<RectTransform>());
            }

            string iconPath = cardModel.Icon;
            if (string.IsNullOrEmpty(iconPath))
            {
                iconPath = "icon_card_unreleased";
            }

            UICharacterCardView.CharConfig config = new UICharacterCardView.CharConfig();

            config.SpritePath = iconPath;

            config.Cost = (int)cardModel.Cost;
            // Cost is hidden only for towers.
            config.ShowCost = cardModel.CardType == GameplayCommon.CardTypes.TOWER ? false : true;

            // Left empty for character cards, so UICardView.SetFrame returns early and the
            // prefab's own frame stays.
            config.FramePath = string.Empty;
            if (cardModel.CardType == GameplayCommon.CardTypes.TOWER)
            {
                config.FramePath = "card_frame_tower";
            }
            else if (cardModel.CardType == GameplayCommon.CardTypes.SPECIAL)
            {
                config.FramePath = "card_frame_ability";
            }

            config.Rarity = (int)cardModel.Rarity;
            bool state = true;

            // A supplied condition replaces the unlock check in deciding whether the card looks
            // active.
            if (_activeCondition != null)
            {
                state = _activeCondition(cardModel);
            } else
            {
                state = CardManager.Instance.IsCardUnlocked(cardModel.ID);
            }

            config.State = state ? UICharacterCardView.State.ACTIVE : UICharacterCardView.State.INACTIVE;

            // Unreleased cards show a "soon" label when they have no date, otherwise a countdown:
            // 3 days left gives "3 " plus the localized days word, and less than a day uses the
            // formatted time.
            if(!CardManager.Instance.IsCardReleased(_card.ID))
            {
                if(_card.AvailableDateType == CardModel.AvailableType.Unreleased)
                {
                    config.SmallText = LocalizationProvider.Localize("ID_CARD_SLOT_AVAILABLE");
                    config.MainText = LocalizationProvider.Localize("ID_CARD_SLOT_SOON");
                }
                else
                {
                    config.SmallText = LocalizationProvider.Localize("ID_CARD_SLOT_RELEASEDIN");
                    var time = CardManager.Instance.GetTimeSpanToRelease((int)cardModel.AvailableDate);
                    if(time.Days > 0)
                    {
                        config.MainText = time.Days + " " + LocalizationManager.Instance.Localize("ID_CARD_SLOT_DAYS");
                    }
                    else
                    {
                        config.MainText = TimeSpanExtension.GetFormattedTime(time, 1);
                    }
                }
            }
            else if (cardModel.CardType != GameplayCommon.CardTypes.SPECIAL)
            {
                if (abreviateText)
                {
                    // Abbreviated text shows a level only when it is positive, so the default
                    // level of -1 leaves no label.
                    config.MainText = level > 0 ? string.Format(LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL_SMALL_FORMAT"), level) : string.Empty;
                }
                else
                {
                    // At or above the rarity's maximum level, the max-level text replaces the
                    // level number.
                    if(level >= GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(cardModel.RarityType))
                    {
                        config.MainText = LocalizationProvider.Localize("ID_GLOBAL_CARD_MAX_LEVEL");
                    }
                    else
                    {
                        config.MainText = level > 0 ? LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL") + " " + level : string.Empty;
                    }
                    
                }

                config.SmallText = string.Empty;
            }
            else
            {
                // Released special cards get no label text.
                config.MainText = string.Empty;
                config.SmallText = string.Empty;
            }
            
            // The label and its rarity colours are set only when there is main text.
            config.ShowLabel = string.IsNullOrEmpty(config.MainText) ? false : true;
            if (config.ShowLabel)
            {
                config.MainTextColor = global::UI.UIColorsHelper.GetRarityColor(_card.RarityType).TextColor;
                config.LabelColor = global::UI.UIColorsHelper.GetRarityColor(cardModel.RarityType).SecondaryColor;
            }

            _cardConfig = config;
            _characterCard.SetConfig(_cardConfig);
        }

        private void ExpandToParent(Transform parent, RectTransform childRt)
        {
            // Passing false keeps local layout values; zero anchors-to-one with zero size and
            // offset stretch the child to fill the container.
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }

        public void OnClick()
        {
            if (_card == null)
            {
                return;
            }

            // Cards that are released or have no release date type take the unlock-based branch;
            // dated cards not yet released take the branches below.
            if(_card.AvailableDateType == CardModel.AvailableType.Unreleased || CardManager.Instance.IsCardReleased(_card.ID))
            {
                if (CardManager.Instance.IsCardUnlocked(_card.ID))
                {
                    OpenPopup();
                }
                else
                {
                    // A locked card is blocked only when its unlock league is above the user's
                    // current league; the callout shows that league number.
                    if (_blockPopupForLockedCards && _card.ArenaUnlock > userStatProvider.UserStat.League)
                    {
                        GlobalCalloutsController.ShowCallout(String.Format(LocalizationProvider.Localize("ID_2_3_1_CALLOUT_CARD_FOUND_IN_LEAGUE"), _card.ArenaUnlock), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
                    }
                    else
                    {
                        OpenPopup();
                    }
                }
            }
            else if (_card.AvailableDateType == CardModel.AvailableType.ReleaseDate && !_blockPopupForReleaseDateCards)
            {
                OpenPopup();
            }
            else
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CARD_SLOT_AVAILABLESOON"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
            }

            // Broadcast on every click that has a card, whichever branch ran.
            GameEventsManager.Instance.BroadcastMessage("loadout_slot_character_card_clicked");
        }

        private void OpenPopup()
        {
            if(_card.CardType == GameplayCommon.CardTypes.TOWER || _card.CardType == GameplayCommon.CardTypes.SPECIAL)
            {
                var popup = WindowsManager.Open<TowerInfoPopupController>("Hail/3.0_DeckManagement/3.5_TowerInfo");
                if (popup != null)
                {
                    var userCard = new BELNEZA.Client.Model.UserCard();
                    userCard.ID = _card.ID;
                    // A non-positive level, such as the default -1, is shown as level 1 with no
                    // accumulated progress.
                    userCard.Level = _level > 0 ? _level : 1;
                    userCard.Accumulated = 0;
                    popup.Init(userCard, null);
                }
            }
            else
            {
                var popup = WindowsManager.Open<CardInfoPopupController>("Hail/3.0_DeckManagement/3.1_CardInfo");
                if (popup != null)
                {
                    bool unlocked = true;
                    if (_activeCondition != null)
                    {
                        // The popup's unlocked flag comes from the active condition when one was
                        // given, otherwise it is true.
                        unlocked = _activeCondition(_card);
                    }
                    
                    popup.Init(_card, _level > 0 ? _level : 1, unlocked);
                }
            }
        }
    }

}
