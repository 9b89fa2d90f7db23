/*
 * Shows the upcoming loadout card with a countdown before it becomes usable. Init stores the card
 * and callback, loads the card view once, and shows the card as INACTIVE. It then either starts
 * CooldownRoutine or activates the card at once. Both paths end in ActivateCard followed by the
 * optional callback, so Ready turns true before the callback runs. CooldownRoutine measures time
 * in simulation ticks from AISystem, not in real seconds.
 */
using BELNEZA.Simulation;
using BELNEZA.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Hail.UI
{
	public class BattleHudLoadoutNextSlot : MonoBehaviour
	{
		[SerializeField] Transform _CardContainer;
		[SerializeField] Animation _SlotAnimation;
		[SerializeField] TextMeshProUGUI _CooldownText;

		UICharacterCardView _characterCard;
		CardData _cardData;
		Action _onCooldownComplete;
		bool _ready;
		string CLIP_BTN_ACTIVE = "BtnLoadoutSlotActive";
		const string _locSecondsID = "ID_STAT_CARD_SECONDS";
		string _localizedSeconds = _locSecondsID;
		/// <summary>
		/// Length of the countdown in simulation ticks, set from game data on every Init.
		/// </summary>
		int _cooldownFrames;
		Coroutine _cooldownRoutine;

		WaitForSeconds _waitOneSecond = new WaitForSeconds(1);
		UICharacterCardView.CharConfig _cardConfig = new UICharacterCardView.CharConfig();

		public bool Ready { get { return _ready; } }
		public CardData cardData { get { return _cardData; } }

		public void Init(CardData data, float cooldown, Action onCooldownComplete = null)
		{
			_cardData = data;
			_onCooldownComplete = onCooldownComplete;
			_ready = false;

			_localizedSeconds = LocalizationManager.Instance.Localize(_locSecondsID);
			// The tick count comes from game data, not from the cooldown argument; for example, a
			// returned value of 3300 gives 100 ticks.
			_cooldownFrames = BELNEZA.Simulation.AISystem.Instance.GameDataProvider.GetUseCardCooldown() / 33;

			if (_characterCard == null) {
				_characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard");
				ExpandToParent(_CardContainer.transform, _characterCard.GetComponent<RectTransform>());
			}

			if (_CooldownText != null) {
				_CooldownText.text = string.Empty;
			}

			SetCard();

			// Stop a countdown left over from an earlier Init, so that an old routine cannot
			// activate the card or fire the new callback early.
			if (_cooldownRoutine != null) {
				StopCoroutine(_cooldownRoutine);
				_cooldownRoutine = null;
			}
			// This argument only chooses whether to wait or activate now; the wait's length is
			// _cooldownFrames.
			if (cooldown > 0) {
				_cooldownRoutine = StartCoroutine(CooldownRoutine());
			} else {
				ActivateCard();
				if (_onCooldownComplete != null) {
					_onCooldownComplete();
				}
			}
		}

		void SetCard()
		{
			UpdateConfigForData();
			_characterCard.SetConfig(_cardConfig);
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
			newConfig.SpritePath = cardData.GetIcon();
			newConfig.Cost = (int)cardData.Model.Cost;
			newConfig.State = UICharacterCardView.State.INACTIVE;
			newConfig.Rarity = (int)cardData.Model.Rarity;
			newConfig.SmallText = string.Empty;
			newConfig.MainText = string.Empty;
			newConfig.ShowLabel = false;
			_cardConfig = newConfig;
		}

		private void ActivateCard()
		{
			_ready = true;
			_SlotAnimation.Play(CLIP_BTN_ACTIVE);
			_characterCard.SetState(UICharacterCardView.State.ACTIVE);
		}

		IEnumerator CooldownRoutine()
		{
			// With no simulation running, the routine exits without activating the card, so Ready
			// stays false.
			if ( BELNEZA.Simulation.AISystem.Instance == null) {
				yield break;
			}

			var player = BELNEZA.Simulation.AISystem.Instance.CurrentState.player;
			var systemFrameStart = BELNEZA.Simulation.AISystem.Instance.TotalTicks;
			var systemLastFrame = BELNEZA.Simulation.AISystem.Instance.TotalTicks;

			// Loops until _cooldownFrames ticks have passed since the start; the inner loop yields
			// frames while TotalTicks still equals the value read at the start.
			while ( BELNEZA.Simulation.AISystem.Instance.TotalTicks - systemFrameStart < _cooldownFrames  ) {
				while ( systemLastFrame == BELNEZA.Simulation.AISystem.Instance.TotalTicks ) {
						yield return null;
				}

				var delta = BELNEZA.Simulation.AISystem.Instance.TotalTicks - systemFrameStart;
				var time = _cooldownFrames - delta;
				// With integer ticks, _cooldownFrames 100 and delta 1 give 99 / 30 = 3, which is
				// shown as "4" plus the localized seconds text.
				time /= 30;
				var text = (time + 1) + " " + _localizedSeconds;

				if (_CooldownText != null)
				{
					_CooldownText.text = text;
				}

				yield return null;

				// If the simulation disappears mid-countdown, the routine stops without clearing
				// the text or activating the card.
				if ( BELNEZA.Simulation.AISystem.Instance == null) {
					yield break;
				}
			}

			if (_CooldownText != null)
			{
				_CooldownText.text = string.Empty;
			}

			ActivateCard();
			if (_onCooldownComplete != null)
			{
				_onCooldownComplete();
			}
		}
	}
}
