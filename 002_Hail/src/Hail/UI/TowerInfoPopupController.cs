/*
 * Shows a detail popup for one card: card view, name, description, arena, stats and an optional
 * use button. Init loads the card view once, builds a card config and keeps it in _cardConfig,
 * fills the texts, hides the not-found objects for locked cards and shows stats at the card's own
 * level. ToggleTournamentMode switches between the draft battle-mode level, derived from rarity,
 * and the card's own level. Each switch changes only the label texts of the stored config before
 * reapplying it. OnClickUse passes the card to the callback given to Init and closes the window.
 */
using System;
using BELNEZA.Client.Model;
using BELNEZA.Client.Tournaments;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class TowerInfoPopupController : WindowController
    {
        [SerializeField]
        TextMeshProUGUI _ArenaText = null;
        [SerializeField]
        TextMeshProUGUI _UnitNameText = null;
        [SerializeField]
        TextMeshProUGUI _DescriptionText = null;
        [SerializeField]
        ButtonBaseController _UseButton = null;     
        [SerializeField]
        GameObject[] _HideWhenNotFound = null;
        [SerializeField]
        StatsDisplayController _StatsDisplay = null;
        [SerializeField]
        Transform _CardContainer = null;
        [SerializeField]
        ButtonBaseController _TournamentToggle = null;

        /// <summary>
        /// Loaded on the first Init and reused afterwards; the template depends on the card type at
        /// that time.
        /// </summary>
        UICharacterCardView _cardView;
        Action<UserCard> _onUse;
        UserCard _card;
        /// <summary>
        /// Kept so the tournament toggles can change MainText and SmallText and reapply the rest
        /// unchanged.
        /// </summary>
        UICharacterCardView.CharConfig _cardConfig;
        /// <summary>
        /// Flipped by ToggleTournamentMode, so the first toggle enters tournament view.
        /// </summary>
        Boolean _tournamentView = false;

        IUserStatProvider UserStatProvider { get { return ServiceLocator.Get<IUserStatProvider>(); } }

        public void Init(UserCard card, System.Action<UserCard> onUse)
        {
            _card = card;
            _onUse = onUse;

            if (_cardView == null)
            {
                // Card types other than TOWER and SPECIAL use the CharacterCard template.
                string template = "CharacterCard";
                if (card.Model.CardType == GameplayCommon.CardTypes.TOWER)
                {
                    template = "TowerCard";
                }
                else if (card.Model.CardType == GameplayCommon.CardTypes.SPECIAL)
                {
                    template = "AbilityCard";
                }

                _cardView = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/" + template);

                BELNEZA.Keystone.UI.UIUtility.ExpandToParent(_CardContainer, _cardView.GetComponent<RectTransform>());
            }

            UICharacterCardView.CharConfig cardConfig = new UICharacterCardView.CharConfig();
            cardConfig.SpritePath = card.Model.Icon;
            cardConfig.ShowCost = card.Model.CardType == GameplayCommon.CardTypes.SPECIAL;
            cardConfig.Cost = (int)card.Model.Cost;
            cardConfig.Rarity = (int)card.Model.Rarity;
            cardConfig.FramePath = card.Model.CardType == GameplayCommon.CardTypes.TOWER ? "card_frame_tower" : "card_frame_ability";
            // State follows the unlock status, so placeholder cards for unowned IDs open with the
            // NOT_FOUND look.
            cardConfig.State = CardManager.Instance.IsCardUnlocked(card.ID) ? UICharacterCardView.State.ACTIVE : UICharacterCardView.State.NOT_FOUND;

            // Only towers get a label, such as the localised level word followed by " 5";
            // ShowLabel tracks whether that text is empty, so abilities show no label.
            cardConfig.MainText = card.Model.CardType == GameplayCommon.CardTypes.TOWER ? LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL") + " " + card.Level : string.Empty;
            cardConfig.ShowLabel = !string.IsNullOrEmpty(cardConfig.MainText);

            if (cardConfig.ShowLabel)
            {
                // Label text and background colours come from the card's rarity type.
                cardConfig.MainTextColor = global::UI.UIColorsHelper.GetRarityColor(card.Model.RarityType).TextColor;
                cardConfig.LabelColor = global::UI.UIColorsHelper.GetRarityColor(card.Model.RarityType).SecondaryColor;
            }

            if (_cardView != null)
            {
                _cardView.SetConfig(cardConfig);
            }

            _cardConfig = cardConfig;

            SetupView(card, card.Model);
            UpdateState(card, card.Model);

            if(_StatsDisplay != null)
            {
                _StatsDisplay.SetStats(card.Model, card.Level, StatInfoUtility.StatsDisplayType.ALL, false, false, false, "Hail/3.0_DeckManagement/CardInfoStatWidget", true);
            }

            if (_UseButton != null)
            {
                // Hidden when the card is already equipped or no use callback was given, as when
                // TowerDeckSlotController opens this popup.
                _UseButton.gameObject.SetActive(!CardManager.Instance.IsCardEquipped(card.ID) && _onUse != null);
            }

            if (_TournamentToggle != null)
            {
                // SPECIAL cards have no tournament view, so the toggle is hidden for them.
                _TournamentToggle.gameObject.SetActive(!(_card.Model.CardType == GameplayCommon.CardTypes.SPECIAL));
            }
        }

        public void SetupView(UserCard card, CardModel cardData)
        {
            SetText(_UnitNameText, cardData.GetLocalizedName());
            SetText(_DescriptionText, cardData.GetLocalizedDescription());
            SetText(_ArenaText, LocalizationProvider.Localize("ID_CARD_SLOT_ARENA") + " " + cardData.ArenaUnlock);
        }

        /// <summary>
        /// Tolerates unassigned text fields so each serialized reference stays optional.
        /// </summary>
        void SetText(TextMeshProUGUI textComponent, string text)
        {
            if (textComponent != null)
            {
                textComponent.text = text;
            }
        }

        void UpdateState(UserCard card, CardModel cardData)
        {

            // Only hides objects, for cards the player has not unlocked; nothing here shows them
            // again.
            if (!CardManager.Instance.IsCardUnlocked(_card.ID))
            {
                SetNotFound();
            }
        }

        void SetNotFound()
        {
            ToggleObjects(_HideWhenNotFound, false);
        }

        /// <summary>
        /// Skips null entries but expects the array itself to be assigned.
        /// </summary>
        void ToggleObjects(GameObject[] objects, bool active)
        {
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i] != null)
                {
                    objects[i].SetActive(active);
                }
            }
        }

        public void ShowTournamentMode()
        {
            if (_TournamentToggle != null)
            {
                _TournamentToggle.SetState(ButtonState.SELECTED, true);
            }

            // Draft level comes from the card's rarity alone and replaces the card's own level in
            // both the label and the stats.
            int level = GamedataProvider.Gamedata.BattleModes.GetCardLevelForBattleMode((int)_card.Model.Rarity, BELNEZA.Client.Gamedata.DataBattleMode.DRAFT);

            // Show draft level
            if (_cardView != null)
            {
                _cardConfig.MainText = _card.Model.CardType == GameplayCommon.CardTypes.TOWER ? LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL") + " " + level : string.Empty;
                _cardConfig.SmallText = LocalizationProvider.Localize("ID_TOURNAMENT_LEVEL");
                _cardView.SetConfig(_cardConfig);
            }

            if (_StatsDisplay != null)
            {
                _StatsDisplay.SetStats(_card.Model, level, StatInfoUtility.StatsDisplayType.ALL, false, false, false, "Hail/3.0_DeckManagement/CardInfoStatWidget", true);
            }

            // Prefixes the name with an inline TextMeshPro sprite from the "currency" sprite
            // asset.
            SetText(_UnitNameText, "<sprite=\"currency\" index=8> " + _card.Model.GetLocalizedName());

            if (_UseButton != null)
            {
                // The use button stays hidden in tournament view whatever the equip state.
                _UseButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Restores what Init set: the normal toggle state, the plain name, the use-button rule,
        /// the own-level label with SmallText cleared, and the own-level stats.
        /// </summary>
        public void HideTournamentMode()
        {
            if (_TournamentToggle != null)
            {
                _TournamentToggle.SetState(ButtonState.ACTIVE, true);
            }

            SetText(_UnitNameText, _card.Model.GetLocalizedName());

            // Unlike Init this uses SafeSetActive.
            if (_UseButton != null)
            {
                _UseButton.gameObject.SafeSetActive(!CardManager.Instance.IsCardEquipped(_card.ID) && _onUse != null);
            }

            if (_cardView != null)
            {
                _cardConfig.MainText = _card.Model.CardType == GameplayCommon.CardTypes.TOWER ? LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL") + " " + _card.Level : string.Empty;
                _cardConfig.SmallText = string.Empty;
                _cardView.SetConfig(_cardConfig);
            }

            if (_StatsDisplay != null)
            {
                _StatsDisplay.SetStats(_card.Model, _card.Level, StatInfoUtility.StatsDisplayType.ALL, false, false, false, "Hail/3.0_DeckManagement/CardInfoStatWidget", true);
            }
        }

        public void ToggleTournamentMode()
        {
            _tournamentView = !_tournamentView;

            if (_tournamentView)
            {
                ShowTournamentMode();
            }
            else
            {
                HideTournamentMode();
            }
        }

        #region BUTTON BEHAVIOURS
        /// <summary>
        /// With no callback this only closes the window.
        /// </summary>
        public void OnClickUse()
        {
            if (_onUse != null)
            {
                _onUse(_card);
            }

            Close();
        }
        #endregion
    }
}
