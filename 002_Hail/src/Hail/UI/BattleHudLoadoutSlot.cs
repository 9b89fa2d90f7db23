/*
 * Drives one loadout card slot in the battle HUD. Init stores the card and listener, loads the
 * card view, and hides the slot until PlayIntro or ChangeCard shows it. StateUpdate, fed the
 * current mana from outside, smooths mana rises, switches the card between ACTIVE and INACTIVE,
 * plays the ready and wiggle animations, and fills the cooldown image. Pointer handlers forward
 * clicks and drags to the listener, which owns the selection. While a drag is in progress, the
 * animated card is moved onto the drag layer and follows the pointer, and ResetDragState puts it
 * back. Two Animation components run side by side: _StateAnimation for press, select and swap
 * clips, and _SlotAnimation for ready and wiggle clips.
 */
using BELNEZA.Keystone;
using BELNEZA.Simulation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Hail.UI
{
	public class BattleHudLoadoutSlot : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>
		/// The owner decides which slot is selected; the slot never stores selection itself and
		/// queries IsSlotSelected on each read of Selected.
		/// </summary>
		public interface IBattleHudLoadoutSlotListener
		{
			void OnSlotClicked(BattleHudLoadoutSlot slot, PointerEventData eventData);
			void OnSlotBeginDrag(BattleHudLoadoutSlot slot, PointerEventData eventData);
			void OnSlotDrag(BattleHudLoadoutSlot slot, PointerEventData eventData);
			void OnSlotEndDrag(BattleHudLoadoutSlot slot, PointerEventData eventData);
			void OnSlotDeselected(BattleHudLoadoutSlot slot);
			bool IsSlotSelected(BattleHudLoadoutSlot slot);
		}

		public enum StateAnim
		{
			/// <summary>
			/// Starting at None means the first PlayStateAnim call is never skipped as a repeat of
			/// the current state.
			/// </summary>
			None = -1,
			Idle,
			Down,
			Selected,
			SwapOut,
			SwapIn,
			SelectTransition
		}

		public enum SlotAnim
		{
			Idle,
			Ready,
			Wiggle
		}

		public CardData cardData { get { return _cardData; } }
		public int slotIndex { get { return _slotIndex; } }

		[SerializeField] Transform _CardContainer;
		[SerializeField] Animation _StateAnimation;
		[SerializeField] Animation _SlotAnimation;
		[SerializeField] Image _CooldownImage;
		[SerializeField] float _HoldTooltipThreshold = 1;
		[SerializeField] float _TooltipYOffset = 0.5f;

		UICharacterCardView _characterCard;

		int _slotIndex = -1;

		string CLIP_BTN_IDLE = "BtnLoadoutSlotIdle";
		string CLIP_BTN_DOWN = "BtnLoadoutSlotDown";
		string CLIP_BTN_SELECT = "BtnLoadoutSlotSelected";
		string CLIP_BTN_SELECT_TRANSITION = "BtnLoadoutSlotSelectedTransition";
		string CLIP_BTN_SWAP_OUT = "BtnLoadoutSlotSwapOut";
		string CLIP_BTN_SWAP_IN = "BtnLoadoutSlotSwapIn";
		string CLIP_BTN_ACTIVE = "BtnLoadoutSlotActive";
		string CLIP_BTN_WIGGLE = "CardStateWiggle";

		/// <summary>
		/// Re-evaluated on each read, so it reflects changes the listener made during a callback in
		/// the same handler.
		/// </summary>
		bool Selected { get { return _slotListener != null && _slotListener.IsSlotSelected(this); } }

		public bool TapToUse { get { return _tapToUse; } }

		/// <summary>
		/// Largest mana rise per StateUpdate call that is applied without smoothing.
		/// </summary>
		const float MAX_DELTA = 0.1f;

		CardData _cardData;
		float _lastMana;
		bool _dragging = false;
		bool _pointerIn;
		/// <summary>
		/// While true, drag and deselect are ignored and StateUpdate keeps the slot hidden.
		/// </summary>
		public bool WaitingForResponse = false;
		UICharacterCardView.CharConfig _cardConfig = new UICharacterCardView.CharConfig();
		UICharacterCardView.State _lastState;
		bool _tapToUse;

		internal bool Interactable = true;

		StateAnim _currentStateAnim = StateAnim.None;
		SlotAnim _currentSlotAnim;

		/// <summary>
		/// Rest position of the animated card, captured in Start and restored by ResetDragState
		/// after a drag.
		/// </summary>
		Vector3 _originPos = Vector3.zero;

		CanvasGroup _canvasGroup;
		Transform _dragLayer;
		IBattleHudLoadoutSlotListener _slotListener;
		/// <summary>
		/// Non-null while the hold routine runs, which stops a second pointer-down from starting
		/// another one.
		/// </summary>
		IEnumerator _pointerDownRoutine;
		StatsTooltipController _statsTooltip;

		public void Init(CardData data, IBattleHudLoadoutSlotListener slotListener, Transform dragLayer, int slotIndex = -1, bool tapToUse = false)
		{
			_dragLayer = dragLayer;
			_cardData = data;
			_slotListener = slotListener;
			_slotIndex = slotIndex;
			_tapToUse = tapToUse;
			// A coroutine runs synchronously up to its first yield, so the card view is loaded
			// now, but SetCard and the alpha reset run a frame later, after _canvasGroup below is
			// assigned.
			StartCoroutine(InternalInit());

			_canvasGroup = _StateAnimation.GetComponent<CanvasGroup>();
			if (_canvasGroup == null)
			{
				_canvasGroup = _StateAnimation.gameObject.AddComponent<CanvasGroup>();
			}
		}

		public void DisableInputFunctionality()
		{
			GetComponent<Graphic>().raycastTarget = false;
		}

		IEnumerator InternalInit()
		{
			if (_characterCard == null)
			{
				_characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard");
				ExpandToParent(_CardContainer.transform, _characterCard.GetComponent<RectTransform>());
			}

			PlayStateAnim(StateAnim.Idle);

			yield return null;

			SetCard();

			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = 0;
			}
		}

		public void Start()
		{
			_originPos = _StateAnimation.transform.localPosition;
		}

		/// <summary>
		/// Input is disabled until SwapIn finishes; the callback restores it and settles on Idle.
		/// </summary>
		public void PlayIntro()
		{
			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = 1;
			}

			Interactable = false;
			AudioManager.Instance.PlayFromAudioBank("battle_cardfly");
			// PlayStateAnim does not skip SwapIn here because InternalInit has already set the
			// current state to Idle.
			PlayStateAnim(StateAnim.SwapIn, false, () => { Interactable = true; PlayStateAnim(StateAnim.Idle); });
		}

		void SetCard()
		{
			UpdateConfigForData();
			_characterCard.SetConfig(_cardConfig);

			// Legendary cards get a different fill sprite for the cooldown overlay.
			if (_CooldownImage != null && _cardData != null)
			{
				if (_cardData.Model.RarityType == GameplayCommon.RarityTypes.Legendary)
				{
					_CooldownImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_CardFrames", "card_frame_filllegendary");
				}
				else
				{
					_CooldownImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_CardFrames", "card_frame_fill");
				}
			}
		}

		public void ChangeCard(CardData data)
		{
			// Records whether the slot was empty before, which decides between a direct swap-in
			// and a swap-out-then-in.
			bool empty = _cardData == null;

			_cardData = data;

			// A null card hides the slot and blocks input instead of showing a placeholder.
			if (data == null)
			{
				_SlotAnimation.Stop();
				Interactable = false;

				if (_canvasGroup != null)
				{
					_canvasGroup.alpha = 0;
				}

				return;
			}

			Interactable = true;

			if (empty)
			{
				ResetDragState();
                SetCard();

                PlayStateAnim(StateAnim.SwapIn);
                // Queued, so Idle follows SwapIn instead of cutting it off.
                PlayStateAnim(StateAnim.Idle, true);
            }
			else
			{
				//play swap out -> swap in
				_StateAnimation.Stop();
				ResetDragState();

				// The new card face is applied only in the callback, so the old card stays visible
				// while it swaps out.
				PlayStateAnim(StateAnim.SwapOut, false, () =>
				{
					SetCard();
					PlayStateAnim(StateAnim.SwapIn);
					PlayStateAnim(StateAnim.Idle, true);
				});
			}
		}

		private void ExpandToParent(Transform parent, RectTransform childRt)
		{
			childRt.transform.SetParent(parent, false);

			childRt.anchorMin = Vector2.zero;
			childRt.anchorMax = Vector2.one;
			childRt.sizeDelta = Vector2.zero;
			childRt.anchoredPosition = Vector2.zero;
		}

		private void UpdateConfigForData()
		{
			var newConfig = new UICharacterCardView.CharConfig();
            // With no card, a placeholder icon is used and cost -1 hides the cost label.
            newConfig.SpritePath = (cardData != null) ? cardData.GetIcon() : "icon_card_unreleased";
			newConfig.Cost = (cardData != null) ? cardData.Model.Cost.GetValue() : -1;
            newConfig.ShowCost = (newConfig.Cost >= 0);
            newConfig.State = UICharacterCardView.State.INACTIVE;
			newConfig.Rarity = (cardData != null) ? cardData.Model.Rarity.GetValue() : 0;
			newConfig.SmallText = string.Empty;
			newConfig.MainText = string.Empty;
			newConfig.ShowLabel = false;
			_cardConfig = newConfig;
		}

		public void StateUpdate(float mana)
		{
			if (cardData == null || cardData.Model == null)
			{
				return;
			}

			int manaCost = (int)cardData.Model.Cost;

			// Rises larger than MAX_DELTA move only a quarter of the way per call; for example,
			// last 2 and new 3 give 2.25. Drops and small rises are used as they are.
			if (mana - _lastMana > MAX_DELTA) {
				mana = (mana - _lastMana) * 0.25f + _lastMana;
			}

			_lastMana = mana;

			if (manaCost <= mana)
			{
				Interactable = true;
				_cardConfig.State = UICharacterCardView.State.ACTIVE;
				// _lastState holds the previous call's state, so the ready animation plays once on
				// each INACTIVE-to-ACTIVE change.
				if (_cardConfig.State != _lastState)
				{
					PlayReadyAnimation();
				}

				UpdateWiggle(mana);
			}
			else
			{
				_cardConfig.State = UICharacterCardView.State.INACTIVE;
			}

			if (_CooldownImage != null && (_CooldownImage.type == Image.Type.Filled))
			{
				// Shows the unpaid share of the cost; for example, cost 4 and mana 3 give a fill
				// of 1 - 0.75 = 0.25.
				_CooldownImage.fillAmount = 1 - Mathf.Clamp(mana / manaCost, 0, 1);
			}

            if (_characterCard != null)
            {
                _characterCard.SetState(_cardConfig.State);
            }

			if (WaitingForResponse)
			{
				if (_canvasGroup != null)
				{
					_canvasGroup.alpha = 0;
				}
			}

			_lastState = _cardConfig.State;
		}

		void PlayReadyAnimation()
		{
			if (_SlotAnimation == null)
			{
				return;
			}

			// When the ready clip ends, the slot returns to Idle and is marked Idle, which lets
			// UpdateWiggle start the wiggle.
			StartCoroutine(_SlotAnimation.PlayWithCallback(CLIP_BTN_ACTIVE, () =>
			{
				_SlotAnimation.Play(CLIP_BTN_IDLE);
				_currentSlotAnim = SlotAnim.Idle;
			}));
		}

		void UpdateWiggle(float mana)
		{
			if (_SlotAnimation == null)
			{
				return;
			}

            // Wiggles only at full mana and only from Idle, so the wiggle does not restart while
            // the ready clip is still playing.
            if (mana >= BattleHudManaBarController.MAX_MANA && _currentSlotAnim == SlotAnim.Idle)
			{
				_SlotAnimation.Play(CLIP_BTN_WIGGLE);
				_currentSlotAnim = SlotAnim.Wiggle;
			}
            else if (mana < BattleHudManaBarController.MAX_MANA && _currentSlotAnim == SlotAnim.Wiggle)
			{
				_SlotAnimation.Play(CLIP_BTN_IDLE);
				_currentSlotAnim = SlotAnim.Idle;
			}
		}

		void PlaySlotAnim(SlotAnim animToPlay, bool queued = false, System.Action callback = null)
		{
			// Same rule as PlayStateAnim: asking for the current slot animation does nothing.
			if (animToPlay == _currentSlotAnim)
			{
				return;
			}

			string animToPlayName = CLIP_BTN_IDLE;
			switch (animToPlay)
			{
				case SlotAnim.Idle:
					animToPlayName = CLIP_BTN_IDLE;
					break;
				case SlotAnim.Ready:
					animToPlayName = CLIP_BTN_DOWN;
					break;
				case SlotAnim.Wiggle:
					animToPlayName = CLIP_BTN_SELECT;
					break;
				default:
					animToPlayName = CLIP_BTN_IDLE;
					break;
			}

			PlayAnimationWithOptions(_SlotAnimation, animToPlayName, queued, callback);

			_currentSlotAnim = animToPlay;
		}

		void PlayStateAnim(StateAnim animToPlay, bool queued = false, System.Action callback = null)
		{
			// The current state is recorded at request time, even for queued clips, so queuing
			// SelectTransition then Selected compares Selected against SelectTransition.
			if (animToPlay == _currentStateAnim)
			{
				return;
			}

			string animToPlayName = CLIP_BTN_IDLE;
			switch (animToPlay)
			{
				case StateAnim.Idle:
					animToPlayName = CLIP_BTN_IDLE;
					break;
				case StateAnim.Down:
					animToPlayName = CLIP_BTN_DOWN;
					break;
				case StateAnim.Selected:
					animToPlayName = CLIP_BTN_SELECT;
					break;
				case StateAnim.SelectTransition:
					animToPlayName = CLIP_BTN_SELECT_TRANSITION;
					break;
				case StateAnim.SwapOut:
					animToPlayName = CLIP_BTN_SWAP_OUT;
					break;
				case StateAnim.SwapIn:
					animToPlayName = CLIP_BTN_SWAP_IN;
					break;
				default:
					animToPlayName = CLIP_BTN_IDLE;
					break;
			}

			PlayAnimationWithOptions(_StateAnimation, animToPlayName, queued, callback);

			_currentStateAnim = animToPlay;
		}

		/// <summary>
		/// A callback takes priority over queuing. A queued clip waits only if something is already
		/// playing, otherwise it plays at once. With no animator, the callback runs immediately, so
		/// swap chains still complete.
		/// </summary>
		void PlayAnimationWithOptions(Animation animator, string animName, bool queued, System.Action callback)
		{
			if (animator == null)
			{
				if (callback != null)
				{
					callback();
				}

				return;
			}

			if (callback != null)
			{
				StartCoroutine(animator.PlayWithCallback(animName, () => {
					callback();
				}));
			}
			else if (animator.isPlaying && queued)
			{
				animator.PlayQueued(animName);
			}
			else
			{
				animator.Play(animName);
			}
		}

		/// <summary>
		/// Does nothing with no card or while waiting for a response; otherwise returns the card to
		/// rest.
		/// </summary>
		public void DeselectSlot()
		{
			if (cardData == null)
			{
				return;
			}

			if (WaitingForResponse)
			{
				return;
			}

			PlayStateAnim(StateAnim.Idle);
			ResetDragState();
        }

		private void ResetDragState()
		{
			// Reparents with world position kept, then snaps back to the stored local origin;
			// sibling index 0 draws it beneath the slot's other children.
			if (_StateAnimation != null && _StateAnimation.transform != null && this.transform != null)
			{
				_StateAnimation.transform.SetParent(this.transform, true);
				_StateAnimation.transform.localPosition = _originPos;
				_StateAnimation.transform.SetSiblingIndex(0);
			}
			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = 1;
			}
		}

		/// <summary>
		/// Shows the stats tooltip after the pointer has been held for _HoldTooltipThreshold
		/// seconds. The hold is cancelled if the slot itself moves, or once the pointer leaves.
		/// </summary>
		IEnumerator PointerDownRoutine()
		{
			var startPos = transform.position;
			float t = 0;
			while (_pointerIn)
			{
				if (startPos != transform.position)
				{
					break;
				}
				t += Time.deltaTime;
				if (t > _HoldTooltipThreshold && _statsTooltip == null)
				{
					var statTooltip = UIPrefabsManager.Load<StatsTooltipController>("Hail/3.0_DeckManagement/CardStatsTooltip");
					var stats = StatInfoUtility.GetStatsForCardPreviewTooltip(cardData.Model,cardData.Level);
					statTooltip.SetStats(stats,false, "Hail/3.0_DeckManagement/TooltipStat");
					statTooltip.YOffset = _TooltipYOffset;
					// Waits one frame after building the tooltip before showing it at the slot
					// position.
					yield return null;

					StatsTooltipController.ShowStatsTooltip(statTooltip, transform.position, UILayer.OVERLAY);
					_statsTooltip = statTooltip;
				}
				yield return null;
			}
			
			// The tooltip is closed once the pointer is no longer inside the slot.
			if (_statsTooltip != null)
			{
				CloseTooltip();
			}
		}

		void CloseTooltip()
		{
			if (_pointerDownRoutine != null)
			{
				StopCoroutine(_pointerDownRoutine);
			}
			_pointerDownRoutine = null;
			if (_statsTooltip != null)
			{
				StatsTooltipController.HideStatsTooltip();;
				_statsTooltip = null;
			}
		}

		#region PointerHandlers
		public void OnPointerDown(PointerEventData eventData)
		{
			if (Interactable)
			{
				_dragging = false;
				_pointerIn = true;
				PlayStateAnim(StateAnim.Down);
				if ( _pointerDownRoutine == null) {
					_pointerDownRoutine = PointerDownRoutine();
					StartCoroutine(_pointerDownRoutine);
				}
			}
		}

		/// <summary>
		/// A press that became a drag produces no click. The listener is told only when the slot is
		/// not already selected. Selected is then read again, so a selection made inside
		/// OnSlotClicked plays its animation in this same event.
		/// </summary>
		public void OnPointerUp(PointerEventData eventData)
		{
			CloseTooltip();
			if (Interactable && _pointerIn)
			{
				if (_dragging)
				{
					return;
				}

				if (!Selected)
                {
                    _slotListener?.OnSlotClicked(this, eventData);
                }

                if (Selected)
				{
					PlayStateAnim(StateAnim.SelectTransition);
					PlayStateAnim(StateAnim.Selected, true);
				}
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			_pointerIn = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			CloseTooltip();
			_pointerIn = false;
		}

		/// <summary>
		/// The listener gets the first say and may select the slot; the drag starts only if the
		/// slot is selected afterwards.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData)
		{
			if (WaitingForResponse)
			{
				return;
			}

			if (_tapToUse)
			{
				return;
			}

			if (Interactable)
			{
				CloseTooltip();

				if (_slotListener != null)
				{
					_slotListener.OnSlotBeginDrag(this, eventData);
				}

				if (Selected)
				{
					_dragging = true;
					// Moving the card to the drag layer lets it leave the slot's layout while
					// following the pointer.
					_StateAnimation.transform.SetParent(_dragLayer, true);
					PlayStateAnim(StateAnim.SelectTransition);
					PlayStateAnim(StateAnim.Selected, true);
				}
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (WaitingForResponse)
			{
				return;
			}

			if (_tapToUse)
			{
				return;
			}

			if (!_dragging)
			{
				return;
			}

			// If the listener deselects the slot mid-drag, the card snaps back and the drag ends.
			if (!Selected && _dragging)
			{
				PlayStateAnim(StateAnim.Idle);
				_dragging = false;
				ResetDragState();
				return;
			}

			if (_slotListener != null)
			{
				_slotListener.OnSlotDrag(this, eventData);
			}

			var worldPoint = WindowsManager.UIScreenToWorldPoint(eventData.position);
            _StateAnimation.transform.position = worldPoint;

            // Twice the world-space height above the slot; for example, 0.25 above gives 0.5 and
            // alpha 0.5, and 0.5 or more fades fully. Below the slot the value is negative, and
            // GridMix receives it as it is.
            float percentageOfDrag = (worldPoint.y - this.transform.position.y) * 2.0f;
			if (_canvasGroup != null)
			{
                if (percentageOfDrag > 0)
                {
                    if (percentageOfDrag > 1) percentageOfDrag = 1.0f;
                    _canvasGroup.alpha = 1.0f - percentageOfDrag;
                }
                else
                {
                    _canvasGroup.alpha = 1.0f;
                }
			}

            if (RenderGlobals.Instance != null)
            {
                RenderGlobals.Instance.GridMix = percentageOfDrag;
            }

        }

		/// <summary>
		/// Runs even while waiting for a response or in tap-to-use mode, so the listener is always
		/// told that the drag ended.
		/// </summary>
		public void OnEndDrag(PointerEventData eventData)
		{
			_dragging = false;
			if (_slotListener != null)
			{
				_slotListener.OnSlotEndDrag(this, eventData);
			}
		}
		#endregion
	}
}
