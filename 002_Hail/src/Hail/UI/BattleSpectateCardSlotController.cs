/*
 * Represents one card slot in the spectator tray. It starts hidden with a placeholder card and
 * later shows the real card once that card is played. Init resets the slot and starts
 * InternalInit, which loads the card view once and, a frame later, applies the data and sets the
 * slot's alpha to 0. PlayIntro makes the slot visible and runs the swap-in animation. RevealCard
 * adds the reveal animation and a mana-used callout only after that intro has finished.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class BattleSpectateCardSlotController : UIMonoBehaviour
    {
        public CardData cardData => _cardData;
        public int slotIndex => _slotIndex;

        [SerializeField]
        private Transform _CardContainer;

        [SerializeField]
        private Animation _SlotAnimation;

        [SerializeField]
        private float _ManaUsedOffset;

        private UICharacterCardView _characterCard;
        private UICharacterCardView.CharConfig _cardConfig = new UICharacterCardView.CharConfig();
        private CardData _cardData;
        private int _slotIndex = -1;
        private CanvasGroup _canvasGroup;

        private const string ANIM_CARD_INTRO = "BtnLoadoutSlotSwapIn";
        private const string ANIM_CARD_REVEAL = "BtnLoadoutSlotSpectateReveal";
        /// <summary>
        /// Set by the intro animation's completion callback, reset by Init, and checked by
        /// RevealCard.
        /// </summary>
        private bool _introPlayed;

        public void Init(CardData data, int slotIndex = -1)
        {
            _cardData = data;
            _slotIndex = slotIndex;
            _introPlayed = false;

            // The CanvasGroup is added once and reused across re-inits; it keeps the slot hidden
            // until PlayIntro.
            if (_canvasGroup == null) {
                _canvasGroup = _SlotAnimation.gameObject.AddComponent<CanvasGroup>();
            }

            StartCoroutine(InternalInit());
        }

        private IEnumerator InternalInit()
        {
            if (_characterCard == null)
            {
                _characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard", false, false, false);
                ExpandToParent(_CardContainer.transform, _characterCard.GetComponent<RectTransform>());
            }

            // The card view is loaded before this yield, so it already exists when Init returns.
            // The alpha is cleared a frame later, so a PlayIntro made in that same frame would be
            // hidden again.
            yield return null;

            SetCard();
            if (_canvasGroup != null) {
                _canvasGroup.alpha = 0f;
            }
        }

        /// <summary>
        /// Stretches the child to fill the parent exactly, using full anchors with zero size and
        /// zero offset.
        /// </summary>
        private void ExpandToParent(Transform parent, RectTransform childRt)
        {
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }

        private void SetCard()
        {
            UpdateConfigForData();
            _characterCard.SetConfig(_cardConfig);
        }

        private void UpdateConfigForData()
        {
            // With no data, the slot shows the unreleased icon, cost -1 with the cost hidden, and
            // rarity 0. With data, the cost is shown only when it is 0 or more.
            _cardConfig = new UICharacterCardView.CharConfig
            {
                SpritePath = cardData != null ? cardData.GetIcon() : "icon_card_unreleased",
                Cost = cardData != null ? cardData.Model.Cost.GetValue() : -1,
                ShowCost = cardData != null && cardData.Model.Cost.GetValue() >= 0,
                State = UICharacterCardView.State.INACTIVE,
                Rarity = cardData != null ? cardData.Model.Rarity.GetValue() : 0,
                SmallText = string.Empty,
                MainText = string.Empty,
                ShowLabel = false
            };
        }

        public void PlayIntro()
        {
            if (_canvasGroup != null) {
                _canvasGroup.alpha = 1f;
            }

            StartCoroutine(_SlotAnimation.PlayWithCallback(ANIM_CARD_INTRO, () =>
            {
                _introPlayed = true;
            }));
        }

        public void RevealCard(CardData data)
        {
            _cardData = data;
            SetCard();
            _characterCard.SetState(UICharacterCardView.State.ACTIVE);

            // Before or during the intro, the card is swapped in silently. The reveal animation
            // and callout play only once the intro has completed.
            if (_SlotAnimation != null && _introPlayed && !_SlotAnimation.IsPlaying(ANIM_CARD_INTRO)) {
                _SlotAnimation.Play(ANIM_CARD_REVEAL);
                Vector2 pt = WindowsManager.ScreenPointToUIRect(WindowsManager.WorldToUIScreen(this.transform.position));
                // The callout sits _ManaUsedOffset above the slot's UI position and shows a minus
                // sign before the card's Cost.
                pt.y += _ManaUsedOffset;
                GlobalCalloutsController.ShowCallout($"-{data.Model.Cost}", pt, "Hail/1.0_Battle/Callouts/ManaUsed", null);
            }
        }
    }
}
