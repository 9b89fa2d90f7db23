/*
 * Shows the deck-selection popup that comes before a battle. Init or its timed variant stores the
 * confirm callback, selects the current deck in the toggle group, and fills in the connection,
 * chest-slot and daily-reward readouts. Picking a toggle runs the delegate methods, which call
 * ShowDeck to refill the deck display and name. OnClickConfirm then commits the chosen deck, runs
 * the callback and closes the popup. Connection speed updates arrive through a ClientManager event
 * that is subscribed only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using BELNEZA.Keystone.UI;
using Hail.UI;
using System;
using System.Collections.Generic;
using BELNEZA.Client;

namespace Hail.UI
{
	/// <summary>
	/// Serves as the toggle group's delegate, so deck switches come back through ValidateSelection
	/// and OnButtonSelected.
	/// </summary>
	public class BattleConfirmPopupController : WindowController, IButtonBaseToggleGroupDelegate
	{
		[SerializeField] PulseTextController _DeckNameText;
		[SerializeField] ButtonBaseToggleGroup _DeckToggleGroup;
		[SerializeField] PlayerDeckDisplayController _PlayerDeckDisplay;
		[SerializeField] GameObject _CloseButton = null;
		[SerializeField] global::UI.TimerWidgetController _TimerController = null;
		[SerializeField] ButtonBaseController _ConfirmButton;
		[SerializeField] TextMeshProUGUI _ChestSlotsLeftText;
		[SerializeField] TextMeshProUGUI _RewardsLeftText;
		[SerializeField] GameObject _LowConnectivityIndicator = null;
		[SerializeField] Image _LowConnectivityImage = null;

		/// <summary>
		/// Stored by InternalInit and run once by OnClickConfirm. The timed Init also runs it when
		/// the timer expires.
		/// </summary>
		Action _onClickConfirm;
		bool _hasConfirmed = false;
		List<CanvasGroup> _cardsCanvasGroups = new List<CanvasGroup>();
		/// <summary>
		/// Holds -1 until the first deck is shown. OnButtonSelected uses that value to skip the
		/// animation for the first display.
		/// </summary>
		int _selectedDeck = -1;
	
		public void Init(Action onClickConfirm = null)
		{
			InternalInit(onClickConfirm);
			if (_TimerController != null)  _TimerController.gameObject.SetActive(false);
		}
	
		/// <summary>
		/// The timeout path disables the confirm button and calls the callback directly, not
		/// through OnClickConfirm. It therefore does not set _hasConfirmed or call
		/// ChangeSelectedDeck. The close button is hidden, so the timer is the only way out besides
		/// confirming.
		/// </summary>
		public void Init(double timer, Action onClickConfirm = null)
		{
			Action onTimerEnd = () =>
			{
				_ConfirmButton.SetState(ButtonState.DISABLED);
				if (onClickConfirm != null) onClickConfirm();
				Close();
			};
		
			InternalInit(onClickConfirm);
			_CloseButton.SetActive(false);
			_TimerController.Init(timer, onTimerEnd, LocalizationManager.Instance.Localize("ID_REVENGE_TIME_REMAINING"));
		}

		public void OnlyDeckSelectInit(Action onConfirm)
		{
			Init(onConfirm);
			if (_ChestSlotsLeftText != null) _ChestSlotsLeftText.transform.parent.gameObject.SetActive(false);
			if (_RewardsLeftText != null) _RewardsLeftText.transform.parent.gameObject.SetActive(false);
			if (_TimerController != null) _TimerController.gameObject.SetActive(false);
		}

		void InternalInit(Action onClickConfirm = null)
		{
			_onClickConfirm = onClickConfirm;
			// Seeds the group with the deck currently selected in CardManager, so the popup opens
			// on that deck.
			_DeckToggleGroup.Init(this, CardManager.Instance.SelectedDeck.ID);
			// Applies the current speed status at once, because the event subscription only
			// reports later changes.
			OnConnectionSpeedChange(BELNEZA.Client.ClientManager.Instance.SpeedStatus);
			SetChestSlotsLeft();
			SetGoldRewardsLeft();
		}

		void OnConnectionSpeedChange(ClientManager.SpeedConnectionStatus status)
		{
			if(status == ClientManager.SpeedConnectionStatus.NORMAL)
			{
				_LowConnectivityIndicator.SafeSetActive(false);	
				return;
			}
			_LowConnectivityIndicator.SafeSetActive(true);
			// Any status other than NORMAL shows the indicator, but only CRITICAL and SLOW set a
			// sprite; others keep whatever sprite was last set.
			if(status == ClientManager.SpeedConnectionStatus.CRITICAL)
				_LowConnectivityImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_wifi_1");
			if(status == ClientManager.SpeedConnectionStatus.SLOW)
				_LowConnectivityImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_wifi_2");
		}
	
		void ShowDeck(int deckID, bool animate = true)
		{
			_selectedDeck = deckID;

			if (_PlayerDeckDisplay != null)
			{
				_PlayerDeckDisplay.Init(CardManager.Instance.GetEquippedCardsForDeck(_selectedDeck), CardManager.Instance.GetEquippedTowersForDeck(_selectedDeck), CardManager.Instance.GetEquippedAbilitiesForDeck(_selectedDeck), string.Empty);

				// The CanvasGroups are added only on the first call and reused afterwards. The
				// list is reversed in two halves so the fade starts at the middle of each half.
				// With 8 cards, halfIndex is 4 and the order becomes cards 3,2,1,0,7,6,5,4.
				if (_cardsCanvasGroups.Count <= 0 && _PlayerDeckDisplay != null) 
				{
					for (int i = 0; i < _PlayerDeckDisplay.Cards.Count; i++) 
					{
						_cardsCanvasGroups.Add (_PlayerDeckDisplay.Cards [i].gameObject.AddComponent<CanvasGroup> ());
					}
					int halfIndex = Mathf.CeilToInt (_cardsCanvasGroups.Count * 0.5f);
					_cardsCanvasGroups.Reverse (0, halfIndex);
					_cardsCanvasGroups.Reverse (halfIndex, _cardsCanvasGroups.Count - halfIndex);
				}

				if (animate) PlayChangeDeckAnim();
			}
			SetDeckName(CardManager.Instance.GetDeckById(_selectedDeck).Name, animate);
		}

		public void PlayChangeDeckAnim()
		{
			for (int j = 0; j < _cardsCanvasGroups.Count; j++) 
			{
				CanvasGroup group = _cardsCanvasGroups [j];
				if (group != null) 
				{
					LeanTween.cancel (group.gameObject);
					group.alpha = 0;

					// Fades each card in over 0.1s. With 8 cards the first half gets delays 0,
					// 0.1, 0.2, 0.3 (cards 3 to 0). The second half gets 0.1 to 0.4 (cards 7 to
					// 4), so the second row trails by one step. Cancelling any running tween first
					// lets quick deck switches restart cleanly.
					int halfIndex = (int)(_cardsCanvasGroups.Count * 0.5f);
					float delay = 0;
					if (j < halfIndex) delay = j * 0.1f;
					else delay = (j - halfIndex) * 0.1f + 0.1f;

					LeanTween.alphaCanvas (group, 1, 0.1f).setDelay (delay);
				}
			}
		}
		
		void SetDeckName(string name, bool animate = true)
		{
			if (_DeckNameText != null) 
			{
				// An unnamed deck falls back to a localized default numbered from 1. Deck ID 0
				// becomes the default name formatted with 1.
				if (string.IsNullOrEmpty(name)) name = string.Format(LocalizationProvider.Localize("ID_GLOBAL_DEFAULT_DECK_NAME"), _selectedDeck + 1);
				_DeckNameText.SetText(name, animate);
			}
		}
		
		void SetChestSlotsLeft()
		{
			// Free slots are this cap minus the active PvP chests. One active chest displays 3.
			int MAX_CHEST_COUNT = 4;
			int chestCount = InventoryManager.Instance.GetPVPChestsConfig().ActiveChests.Count;

			if (_ChestSlotsLeftText != null) _ChestSlotsLeftText.text = string.Format(LocalizationProvider.Localize("ID_AMOUNT_LEFT"), MAX_CHEST_COUNT - chestCount);
		}

		void SetGoldRewardsLeft()
		{
			int dailyRewards =  ClientManager.Instance.UserService.DailyRewards;

			if (_RewardsLeftText != null) _RewardsLeftText.text = string.Format(LocalizationProvider.Localize("ID_AMOUNT_LEFT"), dailyRewards);
		}
	
		public void OnClickConfirm()
		{
			// Guards against a second tap running the callback and the deck change twice.
			if (_hasConfirmed) return;
			_hasConfirmed = true;
			// The deck is committed before the callback, so the callback already sees the new
			// selection.
			CardManager.Instance.ChangeSelectedDeck(_selectedDeck);
			if (_onClickConfirm != null) _onClickConfirm();
			Close();
			CardManager.Instance.CallUpdateSelectedDeck(true);
		}

		void OnDisable()
		{
			// The null check lets OnDisable run safely during teardown, when the ClientManager
			// instance may already be gone.
			if(ClientManager.Instance != null)
				ClientManager.Instance.OnConnectionSpeedStatusChange -= OnConnectionSpeedChange;
		}

		void OnEnable()
		{
			ClientManager.Instance.OnConnectionSpeedStatusChange += OnConnectionSpeedChange;
		}


		#region IButtonBaseToggleGroupDelegate implementation
		public bool ValidateSelection(int index, ButtonBaseController button)
		{
			// Rejects re-selecting the deck already shown, so the toggle group ignores that tap.
			if(index == _selectedDeck) return false;
			return true;
		}
		
		public void OnButtonSelected(int index, ButtonBaseController button)
		{
			if (index==_selectedDeck) return;
			
			// Animates only when a deck was already shown, so the first display appears without
			// the card fade.
			ShowDeck(index, _selectedDeck != -1);
		}
		#endregion
	}
}
