/*
 * Shows one deck slot holding a tower or ability card, or a locked placeholder when the card is
 * null. Init stores the slot index, card, equip callback and slot type, then fills the card view,
 * name, league, slot-type text and notification type. The card view is created on the first
 * SetUpCard and reused on later Init calls, such as the one TowerSelectController makes after a
 * swap. Clicking change opens the tower select window with OnChangeCard as its callback, which
 * passes the chosen card and this slot's index to the stored callback. Clicking the card opens the
 * info popup, and both clicks clear the card's new-card notification first.
 */
using static GameplayCommon;
using System;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class TowerDeckSlotController : UIMonoBehaviour
    {
        [SerializeField]
        Transform _CardContainer = null;
        [SerializeField]
        TextMeshProUGUI _NameText = null;
        [SerializeField]
        TextMeshProUGUI _LeagueName = null;
        [SerializeField]
        TextMeshProUGUI _LeagueNumber = null;
        [SerializeField]
        TextMeshProUGUI _SlotTypeText = null;
        [SerializeField]
        NotificationsListenerController _NotifierWidget = null;
        [SerializeField]
        ButtonBaseController _ChangeButton = null;

        
        /// <summary>
        /// Slot type sets the card template on first load, the frame, the localisation keys and
        /// which notifications the widget listens to.
        /// </summary>
        CardTypes _slotType;
        UICharacterCardView _cardView;
        BELNEZA.Client.Model.UserCard _card;
        int _slotIndex;
        System.Action<int, BELNEZA.Client.Model.UserCard> _onCardEquipped;
        

        /// <summary>
        /// World position that TowerSelectController animates the swapped card towards; falls back
        /// to this object's position when no container is assigned.
        /// </summary>
        public Vector3 SwapTarget
        {
            get
            {
                if (_CardContainer != null)
                {
                    return _CardContainer.transform.position;
                }
                else
                {
                    return this.transform.position;
                }
            }
        }

        /// <summary>
        /// Init may run more than once on the same slot. A null onEquip makes OnChangeCard do
        /// nothing, as in the preview slot inside TowerSelectController.
        /// </summary>
        public void Init(int slotIndex, BELNEZA.Client.Model.UserCard card, System.Action<int, BELNEZA.Client.Model.UserCard> onEquip, CardTypes slotType)
        {
            _card = card;
            _slotIndex = slotIndex;
            _onCardEquipped = onEquip;
            _slotType = slotType;

            // A null card gives the button its disabled look, but it stays interactable in both
            // cases, so a click still reaches OnClickChange and shows the locked-slot callout
            // there.
            if (_ChangeButton != null)
            {
                if (_card == null)
                {
                    _ChangeButton.SetState(ButtonState.DISABLED, true);
                }
                else
                {
                    _ChangeButton.SetState(ButtonState.ACTIVE, true);
                }

                _ChangeButton.Interactable = true;
            }

            // SetUpCard reads _slotType and _card, so those fields must be assigned before this
            // call.
            SetUpCard(card);

            if (_SlotTypeText != null)
            {
                // Key is built from the upper-cased enum name; TOWER gives
                // "ID_GLOBAL_SLOT_TYPE_TOWER".
                _SlotTypeText.text = LocalizationProvider.Localize("ID_GLOBAL_SLOT_TYPE_" + slotType.ToString().ToUpper());
            }

            if (_card == null)
            {
                if (_NameText != null)
                {
                    _NameText.Text(LocalizationProvider.Localize("ID_GLOBAL_SLOT_LOCKED"));
                }

                if (_LeagueName != null)
                {
                    _LeagueName.Text(string.Empty);
                }

                if (_LeagueNumber != null)
                {
                    _LeagueNumber.text = string.Empty;
                }
            }
            else
            {
                if (_NameText != null)
                {
                    _NameText.Text(card.Model.GetLocalizedName());
                }

                if (_LeagueName != null)
                {
                    // League name is looked up by the card's ArenaUnlock value cast to int.
                    _LeagueName.Text(LocalizationProvider.Localize(GamedataProvider.Gamedata.PvpLeaguesData.GetNameForLeagueNumber((int)card.Model.ArenaUnlock)));
                }

                if (_LeagueNumber != null)
                {
                    _LeagueNumber.text = LocalizationProvider.Localize("ID_CARD_SLOT_ARENA") + " " + card.Model.ArenaUnlock;
                }
            }

            if (_NotifierWidget != null)
            {
                // Any slot type other than TOWER listens for new-ability notifications.
                if (slotType == CardTypes.TOWER)
                {
                    _NotifierWidget.NotificationType = NotificationType.NEW_TOWERS;
                }
                else
                {
                    _NotifierWidget.NotificationType = NotificationType.NEW_ABILITIES;
                }
            }
        }

        void SetUpCard(BELNEZA.Client.Model.UserCard card)
        {
            // The template is chosen only on first load, so a later Init with another slot type
            // keeps the earlier template. Only SPECIAL gets AbilityCard; every other type uses
            // TowerCard.
            if (_cardView == null)
            {
                string template = "TowerCard";
                if (_slotType == CardTypes.SPECIAL)
                {
                    template = "AbilityCard";
                }

                _cardView = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/" + template);

                ExpandToParent(_CardContainer, _cardView.GetComponent<RectTransform>());
            }

            string iconPath = string.Empty;
            if (_card == null)
            {
                iconPath = "icon_card_locked";
            }
            else
            {
                iconPath = card.Model.Icon;

                // Unreleased cards and cards with no icon path both get the unreleased placeholder
                // icon.
                if (card.Model.AvailableDateType == CardModel.AvailableType.Unreleased || string.IsNullOrEmpty(iconPath))
                {
                    iconPath = "icon_card_unreleased";
                }
            }

            UICharacterCardView.CharConfig config = new UICharacterCardView.CharConfig();
            config.SpritePath = iconPath;
            // Cost is shown only for SPECIAL cards; a null card gets zero cost and rarity and the
            // NOT_FOUND state.
            config.ShowCost = card == null ? false : card.Model.CardType == CardTypes.SPECIAL;
            config.Cost = card == null ? 0 : card.Model.Cost.GetValue();
            config.Rarity = card == null ? 0 : card.Model.Rarity.GetValue();
            config.State = card != null ? UICharacterCardView.State.ACTIVE : UICharacterCardView.State.NOT_FOUND;
            config.FramePath = _slotType == CardTypes.TOWER ? "card_frame_tower" : "card_frame_ability";

            _cardView.SetConfig(config);
        }

        /// <summary>
        /// Stretches the child's anchors over the whole parent and zeroes its size delta and
        /// offset, so it fills the container exactly; SetParent with false keeps the local layout
        /// instead of the world position.
        /// </summary>
        void ExpandToParent(Transform parent, RectTransform childRt)
        {
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Given to TowerSelectController as its equip callback, so the chosen card reaches the
        /// owner tagged with this slot's index.
        /// </summary>
        void OnChangeCard(BELNEZA.Client.Model.UserCard newTower)
        {
            if (_onCardEquipped != null)
            {
                _onCardEquipped(_slotIndex, newTower);
            }
        }

        /// <summary>
        /// Needs a non-null _card; both click handlers return before calling this when the slot is
        /// empty.
        /// </summary>
        void RemoveNotification()
        {
            CardManager.RemoveNewCardNotificationForId(_card.ID);
        }

        #region BUTTON BEHAVIOUR
        public void OnClickChange()
        {
            if (_card == null)
            {
                // The enum name is appended without ToUpper here, unlike the slot-type text in
                // Init.
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CALLOUT_LOCKED_SLOT_TYPE_" + _slotType), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.TOP));
                return;
            }

            RemoveNotification();

            var slotWindow = WindowsManager.Open<TowerSelectController>("Hail/3.0_DeckManagement/3.4_SelectTower");
            slotWindow.Init(_card, _slotIndex, OnChangeCard);

            // The notification group cleared follows the card's own type, not the slot type.
            if (_card.Model.CardType == CardTypes.TOWER)
            {
                NotificationsManager.Instance.RemoveAllNotifications(NotificationType.NEW_TOWERS);
            }
            else
            {
                NotificationsManager.Instance.RemoveAllNotifications(NotificationType.NEW_ABILITIES);
            }
        }

        public void OnClickCard()
        {
            if (_card == null)
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CALLOUT_EMPTY_SLOT_TYPE_" + _slotType), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.TOP));
                return;
            }

            RemoveNotification();

            var slotWindow = WindowsManager.Open<TowerInfoPopupController>("Hail/3.0_DeckManagement/3.5_TowerInfo");
            // No use callback is passed, so the popup keeps its use button hidden.
            slotWindow.Init(_card, null);
        }
        #endregion
    }
}
