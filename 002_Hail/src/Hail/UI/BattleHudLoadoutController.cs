/*
 * Connects the loadout tray UI to the spawn controller. Init starts a coroutine that waits until
 * HailGame has the owner's player and that player is Ready. InternalInit then builds one slot per
 * tray card, plus the next-card slot and the ability slot, calls initComplete and sets _init.
 * After that, loadout updates resync the slots by card ID, and mana updates go to every slot's
 * StateUpdate. Slot and input-layer pointer events select slots and drive placement through
 * BattleHudSpawnController. A RESET_LOADOUT event from the simulation clears every selection and
 * any placement in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.FTE;
using BELNEZA.Simulation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Hail.UI
{
    /// <summary>
    /// Joins the loadout and spawning systems together, and takes care of coordinating between the loadout and hud.
    /// </summary>
    public class BattleHudLoadoutController : MonoBehaviour, BattleHudLoadoutSlot.IBattleHudLoadoutSlotListener, InputLayerController.IInputLayerListener, IAIEventListener
    {
        [SerializeField]
        private Transform _NextCardContainer;

        [SerializeField]
        private Transform _CardsContainer;

        [SerializeField]
        private InputLayerController _InputArea;

        [SerializeField]
        private BattleHudLoadoutAbilitySlot _SpecialCard;

        /// <summary>
        /// Display slots in tray order. Each list index matches the slot's slotIndex and its entry
        /// in _playerTray.
        /// </summary>
        private List<BattleHudLoadoutSlot> _trayCards = new List<BattleHudLoadoutSlot>();
        private BattleHudLoadoutNextSlot _nextCard;
        /// <summary>
        /// Most handlers deselect the other slots first, so this usually holds one slot, and most
        /// code acts on entry 0.
        /// </summary>
        private List<BattleHudLoadoutSlot> _selectedSlots = new List<BattleHudLoadoutSlot>();
        private int _traySize;
        private BattleHudSpawnController _spawnController;
        private BattleHudLoadoutSlot _currentlySelectedSlot;
        private HailPlayer _player;
        private HailGame.PlayerTags _owner;
        /// <summary>
        /// Local copy of the tray with 8 entries. An entry is set to null once its card has been
        /// spawned.
        /// </summary>
        private CardData[] _playerTray = new CardData[8];
        private Action _onCardSelectionChange;
        /// <summary>
        /// When false, slots are built with input turned off.
        /// </summary>
        private bool _userInput = true;
        /// <summary>
        /// Set at the end of InternalInit. Until then OnLoadoutUpdate does nothing, because the
        /// slots don't exist yet.
        /// </summary>
        private bool _init;
        /// <summary>
        /// True between a slot's begin-drag and end-drag. While it is set, OnPointerUp leaves the
        /// drop to OnSlotEndDrag.
        /// </summary>
        private bool _cardBeingDragged;
        private Queue<NextCardConfig> _nextCardQueue = new Queue<NextCardConfig>();

        /// <summary>
        /// Returns -1 when no slot is selected.
        /// </summary>
        public int CurrentManaCost => GetSelectedManaCost();
        public List<BattleHudLoadoutSlot> TrayCards => _trayCards;
        public BattleHudLoadoutNextSlot NextCard => _nextCard;
        public BattleHudLoadoutAbilitySlot AbilityCard => _SpecialCard;

        private void OnEnable()
        {
            // The input layer reports to this controller only while it is enabled.
            if(_InputArea != null)
            {
                _InputArea.AddListener(this);
            }
        }

        private void OnDisable()
        {
            if(_InputArea != null)
            {
                _InputArea.RemoveListener(this);
            }
        }

        public void Init(HailGame.PlayerTags owner, BattleHudSpawnController spawnController, int traySize, Action onCardSelectionChange, Action initComplete, bool userInput = true)
        {
            _owner = owner;
            _onCardSelectionChange = onCardSelectionChange;
            _spawnController = spawnController;
            _userInput = userInput;

            StartCoroutine(WaitForLoadoutManager(initComplete));
            // AI events are registered before the slots exist. A reset that arrives early just
            // runs over empty lists.
            AIEventManager.Instance.RegisterForAllEvents(this);
        }

        private void OnDestroy()
        {
            if(AIEventManager.Instance != null)
            {
                AIEventManager.Instance.UnRegisterForAllEvents(this);
            }
        }

        private void InternalInit(Action initComplete)
        {
            _trayCards.Clear();

            CardData[] cardsInTray = _player.Loadout.Tray;

            for (int i = 0; i < cardsInTray.Length; i++)
            {
                BattleHudLoadoutSlot slot = UIPrefabsManager.Load<BattleHudLoadoutSlot>("Hail/Cards/LoadoutSlot", false, false);

                // if this is part of the ftue, update id to correspond with this specific component
                FtueComponent component = slot.GetComponent<FtueComponent>();
                if (component != null)
                {
                    // Each slot's tutorial component gets an id derived from its index, so
                    // tutorial steps can point at one specific slot.
                    component.SetId(component.Id + i);
                }

                slot.transform.SetParent(_CardsContainer, false);
                slot.Init(cardsInTray[i], this, transform, i, false);
                slot.Interactable = _userInput;

                if(!_userInput)
                {
                    slot.DisableInputFunctionality();
                }

                _trayCards.Add(slot);
                _playerTray[i] = cardsInTray[i];
            }

            BattleHudLoadoutNextSlot nextCard = UIPrefabsManager.Load<BattleHudLoadoutNextSlot>("Hail/Cards/LoadoutNextSlot", false, false);
            _nextCard = nextCard;
            nextCard.transform.SetParent(_NextCardContainer, false);
            // Starts with no cooldown and uses UpdateNextCard as its completion callback, so each
            // finished next-card cooldown pulls the next queued card.
            nextCard.Init(_player.Loadout.NextCard, 0, UpdateNextCard);

			if(_SpecialCard != null)
			{
				if(_player.Loadout.SpecialCard != null)
				{
					// The ability slot divides this value by 33 to get simulation ticks. Without a
					// special card the slot is hidden.
					_SpecialCard.Init(_player.Loadout.SpecialCard, (int)_player.Loadout.SpecialCard.Model.Cooldown, owner:_owner);
				}
				else
				{
					_SpecialCard.gameObject.SetActive(false);
				}
			}

            if(initComplete != null)
            {
                initComplete();
            }

            _init = true;
        }

        /// <summary>
        /// Polls once per frame with no timeout. Both the player and its loadout must be ready
        /// before any slot is built.
        /// </summary>
        private IEnumerator WaitForLoadoutManager(Action initComplete)
        {
			// wait for player to be ready
            while(HailGame.Instance.GetPlayerByTag(_owner) == null)
            {
                yield return null;
            }
			_player = HailGame.Instance.GetPlayerByTag(_owner);

			// wait for loadout to be ready
			while(!_player.Ready)
			{
				yield return null;
			}

    		InternalInit(initComplete);
        }

        public void PlayIntro()
        {
            StartCoroutine(PlayIntroRoutine());
        }

        private IEnumerator PlayIntroRoutine()
        {
            // Starts the slot intros 0.2 s apart. With four slots, the last one starts 0.6 s after
            // the first.
            for(int i = 0; i < _trayCards.Count; i++)
            {
                _trayCards[i].PlayIntro();
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Checks for differences in the player's tray and the current ui, and updates any differences.
        /// </summary>
        private void UpdateCardsInTray()
        {
            // Slots are compared by card ID. A matching ID is left alone, a null card clears the
            // slot, and a different ID deselects the slot first, which cancels its placement,
            // before the card is swapped.
            if(_player == null || _player.Loadout == null)
            {
                return;
            }

            //Update _playerTray with the latest card data
            var tray = _player.Loadout.Tray;
            for (int i = 0; i < tray.Length; i++)
            {
                // Tray entries beyond the 8 cached ones are ignored.
                if(i < _playerTray.Length)
                {
                    _playerTray[i] = tray[i];
                }
            }
            
            
            //Update the slots with any new data from the Loadout
            for (int i = 0; i < _playerTray.Length; i++)
            {
                if (i >= _trayCards.Count) //if somehow we ended up with more tray tray cards than display slots.
                {
                    break;
                }
                
                if (_playerTray[i] == null)
                {
                    _trayCards[i].ChangeCard(null);
                }
                else if (_trayCards[i].cardData == null || !_trayCards[i].cardData.GetID().Equals(_playerTray[i].GetID()))
                {
                    if (IsSlotSelected(_trayCards[i]))
                    {
                        DeselectSlot(_trayCards[i]);
                    }
                    _trayCards[i].ChangeCard(_playerTray[i]);
                }
            }
        }

        /// <summary>
        /// Updates the UI of the next card button.
        /// </summary>
        private void UpdateNextCard()
        {
            // Loads a queued card only when the next-card slot reports Ready. Otherwise the card
            // stays queued until the slot's completion callback calls this again.
            if(_player == null || _player.Loadout == null)
            {
                return;
            }

            // If the next card slot is ready, and there is another card in the queue, add it.
            if(_nextCard != null && _nextCard.Ready && _nextCardQueue.Count > 0)
            {
                NextCardConfig card = _nextCardQueue.Dequeue();
                _nextCard.Init(card.Card, card.CooldownTime, UpdateNextCard);
            }
        }

        // adds the next card to the queue
        public void AddNextCardToQueue(CardData card, float cooldownSeconds)
        {
            if(_nextCardQueue == null || card == null)
            {
                return;
            }

            if(_nextCardQueue.Count <= 0)
            {
                _nextCardQueue.Enqueue(new NextCardConfig() { Card = card, CooldownTime = cooldownSeconds });
                
                UpdateNextCard();
                
                return;
            }
            
            // Only the head of the queue is checked for duplicates. With [A] queued, adding A is
            // dropped. With [A, B] queued, adding B is still enqueued, because the head is A.
            NextCardConfig peekedCard = _nextCardQueue.Peek();

            if(peekedCard == null || peekedCard.Card == null)
            {
                return;
            }

            if(!peekedCard.Card.Model.ID.Equals(card.Model.ID))
            {
                _nextCardQueue.Enqueue(new NextCardConfig() {Card = card, CooldownTime = cooldownSeconds});
                UpdateNextCard();
            }
        }

        public void OnLoadoutUpdate()
        {
            if(!_init)
            {
                return;
            }

            UpdateCardsInTray();
        }

        public void OnManaUpdate(float mana)
        {
            // Each tray slot and the ability slot decides from the same mana value whether it can
            // be afforded.
            foreach(BattleHudLoadoutSlot card in _trayCards)
            {
                card.StateUpdate(mana);
            }

			if(_SpecialCard != null)
			{
	            _SpecialCard.StateUpdate(mana);
			}
        }

        public void OnSlotClicked(BattleHudLoadoutSlot slot, PointerEventData eventData)
        {
            // Makes the clicked slot the only selection. Tap-to-use slots stop here, and other
            // slots start a non-drag placement.
            DeselectOtherSlots(slot);
            SelectSlot(slot);
            
			if(slot == null || !IsSlotSelected(slot))
			{
				return;
			}
			else if (slot.TapToUse)
			{
				return;
			}
			
            _cardBeingDragged = false;
            if(_spawnController != null)
            {
                _spawnController.StartUnitPlacement(slot.cardData, slot.slotIndex, false, default(Vector3));
            }
        }

        public void OnSlotBeginDrag(BattleHudLoadoutSlot slot, PointerEventData eventData)
        {
            // While a drag is already running, other selections are kept, and this slot is added
            // to them.
            if(!_cardBeingDragged)
            {
                DeselectOtherSlots(slot);
            }
            SelectSlot(slot);
            
			if(slot == null || !IsSlotSelected(slot))
			{
				return;
			}
            _cardBeingDragged = true;
            if(_spawnController != null)
            {
                _spawnController.StartUnitPlacement(slot.cardData, slot.slotIndex, true, eventData.position);
            }
        }

        public void OnSlotDrag(BattleHudLoadoutSlot slot, PointerEventData eventData)
        {
            if(_spawnController != null)
            {
                _spawnController.UpdateUnitPosition(slot.cardData.GetID(), eventData.position);
            }
        }

        public void OnSlotEndDrag(BattleHudLoadoutSlot slot, PointerEventData eventData)
        {
			if(slot != null && !IsSlotSelected(slot))
			{
				return;
			}
            _cardBeingDragged = false;
            // Sends the drop to the spawn controller at the release point.
            ProcessSlotResponse(slot, eventData.position);
        }

        public void OnSlotDeselected(BattleHudLoadoutSlot slot)
        {
            DeselectSlot(slot);
        }

        public bool IsSlotSelected(BattleHudLoadoutSlot slot)
        {
            if(slot != null)
            {
                return _selectedSlots.Contains(slot);
            }

            return false;
        }

        private void SelectSlot(BattleHudLoadoutSlot slot)
        {
            // Adding a slot clears its pending flag. The change callback fires even if the slot
            // was already selected.
            if(!_selectedSlots.Contains(slot))
            {
                slot.WaitingForResponse = false;
                _selectedSlots.Add(slot);
            }

            _onCardSelectionChange?.Invoke();
        }

        private void DeselectSlot(BattleHudLoadoutSlot slot)
        {
			// The placement is cancelled by card ID before the slot leaves the list, so no
			// placement is left behind for an unselected slot.
			if(_spawnController != null && slot.cardData != null)
			{
				_spawnController.CancelPlacement(slot.cardData.GetID());
			}
            slot.DeselectSlot();

            _selectedSlots.Remove(slot);
            _onCardSelectionChange?.Invoke();
        }

        private void DeselectOtherSlots(BattleHudLoadoutSlot slot)
        {
            // Walks backwards because DeselectSlot removes entries from the list while it runs.
            for(int i = _selectedSlots.Count - 1; i >= 0; i--)
            {
                if(_selectedSlots[i] != slot)
                {
                    DeselectSlot(_selectedSlots[i]);
                }
            }
            
            _onCardSelectionChange?.Invoke();
        }

        private void DeselectAllSlots()
        {
            for (int i = _selectedSlots.Count - 1; i >= 0; i--)
            {
                DeselectSlot(_selectedSlots[i]);
            }

			if(_spawnController != null)
			{
				_spawnController.CancelAllPlacement();
			}

            // Also resets every tray slot, including ones not in the list, and clears
            // WaitingForResponse so a stale pending reply cannot block the next tap.
            for(int i = 0; i < _trayCards.Count; i++)
            {
                if(_trayCards[i] != null)
                {
                    _trayCards[i].WaitingForResponse = false;
                    DeselectSlot(_trayCards[i]);
                }
            }

            _onCardSelectionChange?.Invoke();
        }

        /// <summary>
        /// Sums the costs of the selected cards, skipping null entries. For example, costs 3 and 4
        /// give 7. An empty selection gives -1.
        /// </summary>
        private int GetSelectedManaCost()
        {
            if(_selectedSlots == null || _selectedSlots.Count <= 0)
            {
                return -1;
            }

            int cost = 0;

            for(int i = 0; i < _selectedSlots.Count; i++)
            {
                if(_selectedSlots[i] != null && _selectedSlots[i].cardData != null)
                {
                    cost += _selectedSlots[i].cardData.Model.Cost;
                }
            }

            return (int)cost;
        }

        private void ProcessSlotResponse(BattleHudLoadoutSlot slot, Vector2 position)
        {
            // WaitingForResponse blocks a second submission until the spawn controller answers.
            if(slot.WaitingForResponse)
            {
                return;
            }

            slot.WaitingForResponse = true;

			_spawnController.ProcessClick(slot.cardData.GetID(), position, (spawned) => 
																			{
																			  	slot.WaitingForResponse = false;
																			  	DeselectSlot(slot);

																				// On success the card leaves the local tray and the
																				// slot is emptied until the loadout refills it. On
																				// failure the slot is reselected and a non-drag
																				// placement starts again.
																				if(spawned)
																				{
																					_playerTray[slot.slotIndex] = null;
																					slot.ChangeCard(null);      
																				}
																				else
																				{
                                                                                    SelectSlot(slot);
																					if(slot == null || !IsSlotSelected(slot))
                                                                                    {
                                                                                        return;
                                                                                    }
                                                                                    _spawnController.StartUnitPlacement(slot.cardData, slot.slotIndex);
                                                                                }
																			});
        }

        #region IInputLayer
        /// <summary>
        /// Pressing on the play area while a card is selected restarts that card's placement as a
        /// drag under the pointer, unless a reply is still pending.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if(_selectedSlots.Count > 0)
            {
                DeselectOtherSlots(_selectedSlots[0]);
                SelectSlot(_selectedSlots[0]);
                
				if(_selectedSlots[0] == null || !IsSlotSelected(_selectedSlots[0]))
				{
					return;
				}

				if(_selectedSlots[0] != null && _selectedSlots[0].WaitingForResponse)
				{
					return;
				}

				if(_spawnController != null)
				{
					_spawnController.StartUnitPlacement(_selectedSlots[0].cardData, _selectedSlots[0].slotIndex, true, eventData.position);
				}
            }
        }

        /// <summary>
        /// With nothing selected, the click goes to the spawn controller with no card ID. With a
        /// slot selected and no drag running, the first selected slot is submitted at the release
        /// point.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if(_selectedSlots.Count <= 0 || _selectedSlots.Count <= 0)
            {
                if(_spawnController != null)
                {
                    _spawnController.ProcessClick(null, eventData.position, null);
                }
            }
            else if(!_cardBeingDragged)
            {
                BattleHudLoadoutSlot slot = _selectedSlots[0];
                ProcessSlotResponse(slot, eventData.position);
            }
        }

        /// <summary>
        /// Points the event system's drag target at the selected slot and sends it a begin-drag, so
        /// dragging from the play area works like dragging the card itself.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if(_selectedSlots.Count > 0)
            {
                eventData.selectedObject = _selectedSlots[0].gameObject;
                eventData.pointerDrag = _selectedSlots[0].gameObject;
                ExecuteEvents.Execute<IBeginDragHandler>(_selectedSlots[0].gameObject, eventData, ExecuteEvents.beginDragHandler);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }
        #endregion
        #region IAIEventListener
        public void OnAIEvent(AIEvent e)
        {
			if(e == null)
			{
				return;
			}

            switch (e.EventType)
            {
                // A loadout reset clears all selection, placement and the drag flag.
                case AIEvent.AIEventTypes.RESET_LOADOUT:
                    DeselectAllSlots();
                    _cardBeingDragged = false;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// A queued next card together with the cooldown passed to the next-card slot when it is
        /// loaded.
        /// </summary>
        public class NextCardConfig
        {
            public CardData Card;
            public float CooldownTime;
        }
       
        /* Debug Functions */
        public void DebugSetCardSlot(int index, CardData data)
        {
            _trayCards[index].Init(data, this, transform, index);
        }

        public void DebugSetNextCard(CardData data)
        {
            _nextCard.Init(data, 0, null);
        }
    }
}
