/*
 * Animates a stack of card slots in the card checkout popup as single cards, or the whole
 * remaining stock, are bought. Each CanvasGroup in _Cards is shown or hidden through its alpha.
 * Init decides from the remaining count which slots are visible and which slot is the last card.
 * PlayBuy1Sequence lowers CurrentCount, flies _FakeCard and shifts the group, then calls Init
 * again. PlayBuyAllSequence plays every slot's fly clip in turn and reports completion through a
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Log;
using BELNEZA.Keystone;
using BELNEZA.Client.Services;
using System.Collections.Generic;
using Hail.Datamodels;
using Hail.Utilities.DeviceTypeUtility;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
	public class StoreCardCheckoutAnimationController : MonoBehaviour
	{
        [SerializeField]
        private Animation _GroupAnimation;
        
        [SerializeField]
        private CanvasGroup[] _Cards;
        
        [SerializeField]
        private Animation _FakeCard;
        
        [SerializeField]
        private UIFXController _UIFX;
        
        /// <summary>
        /// One Animation per card slot, at the same index as in _Cards; filled in Awake.
        /// </summary>
        private Animation[] _cardAnimations;
        private RectTransform _GroupRect;
        private Animation _lastCard;
        private const string ANIM_GROUP_MOVE_RIGHT = "CardGroupBuy1";
        private const string ANIM_GROUP_RESET = "CardGroupBuyReset";
        private const string ANIM_FIRST_CARD_BUY_1 = "CardCheckoutBuy1";
        private const string ANIM_CARD_RESET = "CardCheckoutReset";
        private const string ANIM_LAST_CARD_INTRO = "CardCheckoutSlideIntro";

        [SerializeField]
        private float _LeftOffset = 4f;
        [SerializeField]
        private float _OffsetAnimationTime = 0.3f;

        private int _lastCardIndex = 5;

        /// <summary>
        /// Number of cards still to sell. Setup sets it, and PlayBuy1Sequence and PlayBuyAllRoutine
        /// lower it.
        /// </summary>
        public int CurrentCount = 10;
        
        private int maxCards
        {
            get
            {
                return _Cards.Length;
            }
        }

        private Animation lastCard
        {
            get
            {
                return _lastCard;
            }
        }
        
        private void Awake()
        {
            _GroupRect = _GroupAnimation.GetComponent<RectTransform>();
            _cardAnimations = new Animation[_Cards.Length];
            for(int i = 0; i < _Cards.Length; i++)
            {
                _cardAnimations[i] = _Cards[i].gameObject.GetComponent<Animation>();
            }
        }

        /// <summary>
        /// Sets the count and rebuilds the visible slots; Init alone leaves CurrentCount unchanged.
        /// </summary>
        public void Setup(int cardCount)
        {
            CurrentCount = cardCount;
            Init(cardCount);
        }

        public void Init(int cardCount)
        {
            // With no cards left, the last-card slot is shown in its inactive state.
            if(cardCount <= 0)
            {
                _Cards[_lastCardIndex].alpha = 1;
                UICharacterCardView cardView = _Cards[_lastCardIndex].gameObject.GetComponentInChildren<UICharacterCardView>();
                cardView.SetState(UICharacterCardView.State.INACTIVE);
                return;
            }
            // Slots at index cardCount or below are shown. Example with 6 slots and cardCount 3:
            // slots 0 to 3 are shown and 4 to 5 hidden. Slot 0 is then hidden below and slot 3
            // becomes the last card, leaving slots 1 to 3 visible.
            for(int i = 0; i < _Cards.Length; i++)
            {
                if(i > cardCount)
                {
                    _Cards[i].alpha = 0;
                }
                else
                {
                    _Cards[i].alpha = 1;
                }
            }

            int newLastIndex = Mathf.Clamp(cardCount, 0, _Cards.Length - 1);
            // When the count fills every slot, for example 10 cards in 6 slots, all slots stay
            // visible and slot 0 acts as the last card.
            if(cardCount >= _Cards.Length)
            {
                _lastCardIndex = 0;
            }
            else
            {
                _Cards[0].alpha = 0;
                _lastCardIndex = newLastIndex;
            }

            _lastCard = _cardAnimations[_lastCardIndex];
        }

        private void PlayCardFly()
        {
            if(_FakeCard != null)
            {
                _FakeCard.Play(ANIM_FIRST_CARD_BUY_1);
            }
        }

        private void PlayFX()
        {
            if(_UIFX != null)
            {
                _UIFX.PlayEC();
            }
        }

        /// <summary>
        /// Adds _LeftOffset to the group's x over _OffsetAnimationTime, but only once fewer cards
        /// remain than there are slots.
        /// </summary>
        private void MoveGroupLeft()
        {
            if(CurrentCount < _Cards.Length)
            {
                LeanTween.value(_GroupAnimation.gameObject, UpdateGroupPosition, _GroupRect.anchoredPosition.x, _GroupRect.anchoredPosition.x + _LeftOffset, _OffsetAnimationTime);
            }
        }

        /// <summary>
        /// The callback is passed through PlayWithCallback on the group's Animation, or runs at
        /// once when none is assigned, so the chain in PlayBuy1Sequence still reaches Init.
        /// </summary>
        private void MoveGroupRight(System.Action callback)
        {
            if(_GroupAnimation != null)
            {
                StartCoroutine(_GroupAnimation.PlayWithCallback(ANIM_GROUP_MOVE_RIGHT, () =>
                {
                    if(callback != null)
                    {
                        callback();
                    }
                }));
            }
            else
            {
                if(callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Same pattern as MoveGroupRight, for the intro clip on the current last card.
        /// </summary>
        private void AnimateLastCardIn(System.Action callback)
        {
            if(lastCard != null)
            {
                StartCoroutine(lastCard.PlayWithCallback(ANIM_LAST_CARD_INTRO, () =>
                {
                    if(callback != null)
                    {
                        callback();
                    }
                }));
            }
            else
            {
                if(callback != null)
                {
                    callback();
                }
            }
        }

        public void PlayBuy1Sequence()
        {
            if(CurrentCount <= 0)
            {
                return;
            }

            // Decremented before any animation, so the checks below see the count after the
            // purchase.
            CurrentCount--;

            PlayCardFly();
            PlayFX();

            MoveGroupLeft();

            // Slot 0 and the old last card are hidden at once; Init then shows the new
            // arrangement.
            _Cards[0].alpha = 0;
            _Cards[_lastCardIndex].alpha = 0;

            // Example with 6 slots: going from 7 to 6 cards still fills every slot, so the group
            // slides right and the last card slides in before Init(6). Going from 6 to 5 shifts
            // the group and calls Init(5) directly.
            if(CurrentCount >= _Cards.Length)
            {
                MoveGroupRight(
                    () =>
                    {
                        AnimateLastCardIn(
                            () =>
                            {
                                Init(CurrentCount);
                            }
                        );
                    }
                );
            }
            else
            {
                Init(CurrentCount);
            }
        }

        /// <summary>
        /// Update target for LeanTween.value; changes only the x of the anchored position.
        /// </summary>
        public void UpdateGroupPosition(float newX)
        {
            Vector2 newPosition = _GroupRect.anchoredPosition;
            newPosition.x = newX;
            _GroupRect.anchoredPosition = newPosition;
        }
        
        /// <summary>
        /// Shifts the group by _LeftOffset for each empty slot. Example: 6 slots, 2 cards and an
        /// offset of 4 add 16 to x. Amounts at or above the slot count add nothing.
        /// </summary>
        public void SetGroupPosition(int cardAmount)
        {
            Vector2 newPosition = _GroupRect.anchoredPosition;
            newPosition.x += _LeftOffset * Mathf.Clamp(maxCards - cardAmount, 0, maxCards);
            _GroupRect.anchoredPosition = newPosition;
        }

        public void PlayBuyAll()
        {
            PlayBuyAllSequence();
        }

        public void PlayBuyAllSequence(Action onComplete = null)
        {
            PlayFX();
            StartCoroutine(PlayBuyAllRoutine(onComplete));
        }
        
        private IEnumerator PlayBuyAllRoutine(Action onComplete)
        {
            _GroupAnimation.Play(ANIM_GROUP_RESET);
            _Cards[0].alpha = 1;
            // As the last sibling, card 0 draws above the other slots; as the first sibling,
            // _FakeCard draws behind them.
            _Cards[0].transform.SetAsLastSibling();
            _FakeCard.transform.SetAsFirstSibling();
            _FakeCard.GetComponent<CanvasGroup>().alpha = 1;
            _FakeCard.Play(ANIM_CARD_RESET);
            UICharacterCardView cardView = _FakeCard.gameObject.GetComponentInChildren<UICharacterCardView>();
            cardView.SetState(UICharacterCardView.State.INACTIVE);
            
            // Each slot plays the fly clip with a group shift, 0.2 seconds apart, so 6 slots take
            // about 1.2 seconds before the final shift and the callback. Each shift starts from
            // the group's position at the moment it is called.
            for(int i = 0; i < _cardAnimations.Length; i++)
            {
                _cardAnimations[i].Play(ANIM_FIRST_CARD_BUY_1);
                LeanTween.value(_GroupAnimation.gameObject, UpdateGroupPosition, _GroupRect.anchoredPosition.x, _GroupRect.anchoredPosition.x + _LeftOffset, _OffsetAnimationTime);
                yield return new WaitForSeconds(0.2f);
            }
            LeanTween.value(_GroupAnimation.gameObject, UpdateGroupPosition, _GroupRect.anchoredPosition.x, _GroupRect.anchoredPosition.x + _LeftOffset, _OffsetAnimationTime);
            CurrentCount = 0;

            if(onComplete != null)
            {
                onComplete();
            }
        }
	}
}
