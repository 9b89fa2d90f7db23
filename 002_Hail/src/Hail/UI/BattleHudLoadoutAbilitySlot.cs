/*
 * Drives the special-ability button in the battle HUD through the State enum. Init sets up the
 * card visuals. With a positive cooldown it starts CooldownRoutine, which counts simulation ticks
 * from AISystem, updates the countdown and then parks the slot in MANA_COOLDOWN. Otherwise the
 * card is activated at once. After that, the owner calls StateUpdate with the current mana, which
 * switches the slot between READY and MANA_COOLDOWN by comparing the card cost with a smoothed
 * mana value. A click in READY sends a spawn action through HailGame. Success slides the card out
 * and ends in USED, and failure puts the slot back to READY.
 */
using System;
using System.Collections;
using BELNEZA.Client.Connection;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	public class BattleHudLoadoutAbilitySlot : ButtonBaseController
	{
		/// <summary>
		/// NONE is the field's default value until Init assigns a state. USED is final, because
		/// StateUpdate and OnClick both ignore the slot once it is set.
		/// </summary>
		public enum State
		{
			NONE,		   // slot is empty
			COOLDOWN,	   // slot is on cooldown
			READY,		   // slot can be used
			USED,		    // slot has been used
			MANA_COOLDOWN   // slot is on cooldown due to mana
		}

		[SerializeField]
		private Transform _CardContainer;
		[SerializeField]
		private Animation _SlotAnimation;
		[SerializeField]
		private TextMeshProUGUI _CooldownText;
		[SerializeField]
		private Image _CooldownImage;
		[SerializeField]
		private Animation _CalloutAnimation;
		[SerializeField]
		private TextMeshProUGUI _CalloutText;

		private UICharacterCardView _characterCard;
		/// <summary>
		/// Smoothed mana from the previous StateUpdate call. It starts at 0, so a large first
		/// reading is also eased in.
		/// </summary>
		private float _lastMana;
		private const float MAX_DELTA = 0.1f; // max acceptable mana increase per frame

		private CardData _cardData;
		private UICharacterCardView.State _lastState;
		private CanvasGroup _canvasGroup;
		private Action _onCooldownComplete;
		private State _currentState;
		/// <summary>
		/// Cooldown length in simulation ticks, set by Init. CooldownRoutine compares it with the
		/// owner's specialCooldown counter.
		/// </summary>
		private int _cooldownFrames;

		private WaitForSeconds _waitOneSecond = new WaitForSeconds(1f);            
		private UICharacterCardView.CharConfig _cardConfig = new UICharacterCardView.CharConfig();

		private const string ANIM_SLIDE_OUT = "HUDAbilityOut";
		private const string ANIM_WIGGLE = "BtnSpecialActive";
		private const string ANIM_IDLE = "BtnLoadoutSlotIdle";

		private HailGame.PlayerTags _owner;

		public bool Ready => _currentState == State.READY;
		public CardData cardData => _cardData;

        public void Init(CardData data, int cooldown, Action onCooldownComplete = null, HailGame.PlayerTags owner = HailGame.PlayerTags.PLAYER)
        {
            _cardData = data;
            _onCooldownComplete = onCooldownComplete;
            // Integer division. For example, 3000 gives 90 ticks, which the countdown shows as 3
            // seconds because it counts 30 ticks per second.
            _cooldownFrames = cooldown / 33;
            _owner = owner;

			// Starts disabled. The cooldown path or ActivateCard decides when the button turns on.
			SetState(ButtonState.DISABLED);
            Interactable = true;

			// CharacterCardView is instantiated via a prefab
			if (_characterCard == null)
            {
				// The card view is loaded only on the first Init, and later Init calls reuse it.
				_characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/AbilityCard", false, false);
				ExpandToParent(_CardContainer.transform, _characterCard.GetComponent<RectTransform>());
			}

            if (_CooldownText != null)
			{
				_CooldownText.text = string.Empty;
                _CooldownText.richText = true;
            }

            SetCard();

            // A positive cooldown leaves the slot in COOLDOWN until the routine finishes. Zero or
            // negative activates the card and calls the completion callback straight away.
            if (cooldown > 0)
            {
                _currentState = State.COOLDOWN;

				// don't animate anything on this frame, 
				// instead wait a little bit to let the hud load a little
				StartCoroutine(CooldownRoutine());
			}
			else
			{
				ActivateCard();

				if(_onCooldownComplete != null)
				{
					_onCooldownComplete();
				}
			}
		}

		/// <summary>
		/// Changes only the card visuals. The slot's state and cooldown are untouched.
		/// </summary>
		public void ShowCard(CardData data)
		{
			_cardData = data;
            SetCard();
		}

        public void DisableInputFunctionality()
        {
            Interactable = false;
            // Also turns off raycasts, so the button stops catching pointer events as well as
            // taps.
            GetComponent<Graphic>().raycastTarget = false;
        }

        // sets data for the character card
        private void SetCard()
        {
            UpdateConfigForData();
			_characterCard.SetConfig(_cardConfig);
		}

		// populates parent with child object, fitted to maximum size
		private void ExpandToParent(Transform parent, RectTransform childRt)
		{
			// Stretches the child to its parent's full rect by using corner anchors with zero size
			// and offset.
			childRt.transform.SetParent(parent, false);
			childRt.anchorMin = Vector2.zero;
			childRt.anchorMax = Vector2.one;
			childRt.sizeDelta = Vector2.zero;
			childRt.anchoredPosition = Vector2.zero;
		}

		/// <summary>
		/// Rebuilds the config from scratch. Null card data gives a placeholder icon, a cost of -1
		/// (which hides the cost) and rarity 0. ActivateCard and DeactivateCard later change only
		/// State.
		/// </summary>
		private void UpdateConfigForData()
		{
			_cardConfig = new UICharacterCardView.CharConfig();
            _cardConfig.SpritePath = (cardData != null) ? cardData.GetIcon() : "icon_card_unreleased";
			_cardConfig.Cost = (cardData != null) ? cardData.Model.Cost.GetValue() : -1;
			_cardConfig.ShowCost = _cardConfig.Cost >= 0;
			_cardConfig.State = UICharacterCardView.State.INACTIVE;
			_cardConfig.Rarity = (cardData != null) ? cardData.Model.Rarity.GetValue() : 0;
			_cardConfig.SmallText = string.Empty;
			_cardConfig.MainText = string.Empty;
			_cardConfig.ShowLabel = false;
			_cardConfig.FramePath = "card_frame_ability";
		}

        public void OnClick()
        {
			// USED, MANA_COOLDOWN and NONE ignore the click. COOLDOWN shows a localized callout
			// instead.
			switch(_currentState)
			{
				// Clearing Interactable before sending the spawn blocks a second tap while
				// the server reply is pending; a failed reply restores READY.
				case State.READY:
					if(Interactable)
					{
						Interactable = false;
						UseAbility();
					}
					break;
				case State.USED:
					break;
                case State.COOLDOWN:
					// Turns the slot's world position into screen coordinates, then into UI rect
					// coordinates, so the callout appears over the button.
					Vector2 pos = WindowsManager.ScreenPointToUIRect(WindowsManager.WorldToUIScreen(transform.position));
					GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CALLOUT_ABILITY_ON_COOLDOWN"), pos, "Hail/0.0_Global/HudTextCallout");
                    break;
            }
		}

		/// <summary>
		/// Final state: it disables the button, greys out the card and empties the fill.
		/// </summary>
		private void SetUsedState()
		{
			_currentState = State.USED;

			SetState(ButtonState.DISABLED);
			_characterCard.SetState(UICharacterCardView.State.INACTIVE);
			_CooldownImage.fillAmount = 0f;
            Interactable = false;
		}

		private void UseAbility()
		{
			IntVector2 position = new IntVector2();
			// The zero vector is snapped by the card's SpawnAt rule and then scaled by 1000 before
			// it is sent with the spawn action.
			position = AIWorld.OverrideSnap(position, _cardData.Model.SpawnAt) * 1000;

			HailGame.Instance.SendSpawnCardAction(cardData, 0, position, (success) => 
																						{
																							if (success)
																							{
																								PlayAbilityUsed();
																							}
																							else
																							{
																								// On a rejected spawn the slot becomes usable again,
																								// which undoes the Interactable lock set in OnClick.
																								_currentState = State.READY;
                                                                    							SetState(ButtonState.ACTIVE);
																								Interactable = true;
																							}
																						});
		}

		public void PlayAbilityUsed()
		{
			// If the ability is used while still in COOLDOWN, the slot skips straight to the end
			// of the slide-out. Otherwise USED is set at once, so StateUpdate leaves the slot
			// alone during the animation, and SetUsedState runs when the animation finishes.
			if (_currentState == State.COOLDOWN)
			{
				SetUsedState();
				_SlotAnimation.Play(ANIM_SLIDE_OUT);
				_SlotAnimation[ANIM_SLIDE_OUT].normalizedTime = 1.0f;
			}
			else if (_SlotAnimation != null)
			{
				_SlotAnimation.Stop();
				_currentState = State.USED;
				StartCoroutine(_SlotAnimation.PlayWithCallback(ANIM_SLIDE_OUT, 
										() => 
										{
											SetUsedState();
										}));
			}
		}

		private void ActivateCard()
		{
			// The guard stops repeated StateUpdate calls, made while mana stays high enough, from
			// replaying the wiggle every frame.
			if(_currentState != State.READY)
            {
				_cardConfig.State = UICharacterCardView.State.ACTIVE;
                SetState(ButtonState.ACTIVE);
				_characterCard.SetState(UICharacterCardView.State.ACTIVE);
				_currentState = State.READY;
                Interactable = true;
				
				if (_SlotAnimation != null)
				{
					_SlotAnimation.Play(ANIM_WIGGLE); 
				}
				if (_CooldownText != null)
				{
					_CooldownText.text = string.Empty;
				}
			}
		}

		private void DeactivateCard()
		{
			// The guard keeps a used slot from reviving and keeps the idle animation from
			// restarting on every call. The cooldown text then shows the card's cost next to a
			// currency sprite.
			if(_currentState != State.MANA_COOLDOWN && _currentState != State.USED)
			{
				_cardConfig.State = UICharacterCardView.State.INACTIVE;
                SetState(ButtonState.DISABLED);
				_characterCard.SetState(UICharacterCardView.State.INACTIVE);
				_currentState = State.MANA_COOLDOWN;
				
				if (_SlotAnimation != null)
				{
					_SlotAnimation.Play(ANIM_IDLE);
				}
				if (_CooldownText != null)
				{
					_CooldownText.text = "<sprite=\"currency\" index=3>" + cardData.Model.Cost;
				}
			}
		}

		private IEnumerator CooldownRoutine()
		{
			// Without an AISystem the routine stops early. The state stays COOLDOWN and the
			// completion callback never runs.
			if (AISystem.Instance == null)
			{
				yield break;
			}

			int systemFrameStart = AISystem.Instance.TotalTicks;
            int systemLastFrame = systemFrameStart;
			int systemLastSecondFrame = systemFrameStart;
			AISystem.Player player = AISystem.Instance.CurrentState.GetAIPlayerForSlot(AISystem.TeamToSlot((int)_owner));

			while (player.specialCooldown < _cooldownFrames)
			{
				if (AISystem.Instance == null)
				{
					yield break;
				}

				// Yields one render frame at a time until the simulation tick count changes, so
				// the body runs at most once per tick.
				while((systemLastFrame == AISystem.Instance.TotalTicks) )
				{
					yield return null;
					if (AISystem.Instance == null)
					{
						yield break;
					}
				}

                systemLastFrame = AISystem.Instance.TotalTicks;

				// Every 30 ticks it refreshes the player data and the countdown text.
				if (systemLastFrame - systemLastSecondFrame >= 30)
				{
					player = AISystem.Instance.CurrentState.GetAIPlayerForSlot(AISystem.TeamToSlot((int)_owner));
					systemLastSecondFrame = systemLastFrame;	

					// The leftover ticks are truncated to whole seconds, and one is added so the
					// display never shows zero while ticks remain. For example, 1800 left gives
					// 60, then 61 s, shown as "1:01".
					int remaining = _cooldownFrames - player.specialCooldown;
					remaining = remaining / 30;

					TimeSpan t = TimeSpan.FromSeconds(remaining + 1);

					string cooldownSeconds = $"{t.Minutes}:{t.Seconds:00}";
					if (t.Minutes <= 0)
					{
						cooldownSeconds = t.GetFormattedTime();
					}
					
					if (_CooldownText != null)
					{
						_CooldownText.text = "<mspace=2.50em>" + cooldownSeconds + "</mspace>";
					}
				}
				
				if (_CooldownImage != null && _CooldownImage.type == Image.Type.Filled)
				{
					// The fill drains from 1 to 0 as the cooldown runs. For example, 90 frames
					// with 45 elapsed gives 0.5.
					_CooldownImage.fillAmount = Mathf.Clamp((float)(_cooldownFrames - player.specialCooldown) / (float)_cooldownFrames, 0f, 1f);
				}
			}

            // After cooldown an unused slot goes to MANA_COOLDOWN rather than READY, so the next
            // StateUpdate decides from mana whether it becomes active.
            if (_currentState != State.USED)
            {
                _currentState = State.MANA_COOLDOWN;
            }

			if (_CooldownImage != null && _CooldownImage.type == Image.Type.Filled)
			{
				_CooldownImage.fillAmount = 0f;
			}
			if (_CooldownText != null)
			{
				_CooldownText.text = string.Empty;
			}
			if(_onCooldownComplete != null)
			{
				_onCooldownComplete();
			}
		}

		/// <summary>
		/// Called by the loadout controller on every mana update. Slots in COOLDOWN or USED are
		/// skipped, so the mana logic only starts after CooldownRoutine moves the slot to
		/// MANA_COOLDOWN.
		/// </summary>
		public void StateUpdate(float mana)
		{
			if(_currentState == State.USED || _currentState == State.COOLDOWN)
			{
				return;
			}

			if(cardData == null || cardData.Model == null)
			{
				return;
			}

			int cost = cardData.Model.Cost;

			// Only increases are slowed. For example, a last value of 2.0 and a reading of 3.0 is
			// a jump of 1.0, above MAX_DELTA, so the slot uses 2.25. Decreases pass through
			// unchanged, so the button lights up a little after a sudden mana gain.
			if (mana - _lastMana > MAX_DELTA) // clamp increases to a maximum rate
            {
				mana = ((mana - _lastMana) * 0.25f) + _lastMana;
            }
            _lastMana = mana;

			if(cost <= mana)
			{
				if(_currentState != State.USED)
					ActivateCard();
			}
			else
			{
				DeactivateCard();
			}

			if(_currentState == State.USED)
			{
				_CooldownImage.fillAmount = 0;
			}
			else if (_CooldownImage != null && _CooldownImage.type == Image.Type.Filled)
			{
				// The fill shows the share of the cost still missing. For example, cost 4 with
				// mana 3 gives 0.25.
				_CooldownImage.fillAmount = 1f - Mathf.Clamp(mana / cost, 0f, 1f);
			}

			if(_characterCard != null)
			{
				_characterCard.SetState(_cardConfig.State);
			}

			if(_canvasGroup != null)
			{
				_canvasGroup.alpha = 0;
			}
			
			_lastState = _cardConfig.State;
		}

        public void DecreaseTimer(int ticks)
        {
            // Only shows a "-Ns" callout while cooling down, for example "-3s" for 90 ticks. The
            // countdown itself still comes from the simulation.
            if(_currentState == State.COOLDOWN)
			{
				if(_cardData == null)
				{
					return;
				}

				int seconds = ticks / 30;
				ShowTimeCallout(seconds);
            }
        }

        private void ShowTimeCallout(int time)
		{
			if(_CalloutText != null)
			{
				_CalloutText.text = "-" + time + "s";
			}
			
			if(_CalloutAnimation != null)
			{
				_CalloutAnimation.Play();
			}
		}
	}
}
