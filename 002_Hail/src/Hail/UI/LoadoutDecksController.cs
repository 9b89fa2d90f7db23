/*
 * Builds and maintains the deck editor cell of the loadout scroll view: the selected deck's
 * equipped cards in two rows of four, plus one tower slot and one ability slot, all read from
 * CardManager. Init builds the slots once, and Refresh and CheckDeck re-read the selected deck and
 * then either rebuild the slots or re-init the existing ones. Deck changes and equip results go
 * back to the owner through the Config callbacks rather than being applied here. Equipping is a
 * mode: OnStartEquip shows a spare card and sets _equipping, a later OnClickSlot swaps it into the
 * deck with an animation, and RefreshEquipNextFrame reports the result and leaves the mode.
 */
using LitJson;
using System;
using System.Collections.Generic;
using Battlehub.Utils;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.FTE;
using BELNEZA.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BELNEZA.Client.Unity;

//-------------------------------------------------------------
/// <summary>
/// A UI element with multiple card slots that can be set and reset as the player sees fit.
/// Can switch between thes different decks that the player has stored.
/// </summary>
//-------------------------------------------------------------
namespace Hail.UI
{
    public class LoadoutDecksController : ScrollViewCell, IButtonBaseToggleGroupDelegate, LoadoutSlotController.ISlotEventListener
    {
        [SerializeField]
        private ButtonBaseToggleGroup _DeckToggleGroup = null;
        [SerializeField]
        private Transform _TowerSlotsContainer = null;
        [SerializeField]
        private Transform _TopRowContainer = null;
        [SerializeField]
        private Transform _BotRowContainer = null;
        [SerializeField]
        private TMPro.TextMeshProUGUI _DeckCostText;
        [SerializeField]
        private Animation _SectionAnimation = null;
        [SerializeField]
        private List<GameObject> _HideInFTEButtons;
        [SerializeField]
        private TMPro.TextMeshProUGUI _DeckNameText;

        //Equipping
        [Header("Equipping")]
        [SerializeField]
        private GameObject _CardSwapGroup;
        [SerializeField]
        private float _SwapAnimDuration = 0.5f;
        [SerializeField]
        private LeanTweenType _SwapTweenType = LeanTweenType.easeInBack;
        [SerializeField]
        private Transform _CardToSwapContainer;

        /// <summary>
        /// Listener received by Init; slot clicks made outside equip mode are passed on to it.
        /// </summary>
        LoadoutSlotController.ISlotEventListener _tabListener = null;
        /// <summary>
        /// Guards Init so the slots are built once; Refresh clears it to force a full rebuild.
        /// </summary>
        bool _init = false;

        /// <summary>
        /// Owner-supplied callbacks for deck changes and equip results; null until Init runs, and
        /// every use checks it for null.
        /// </summary>
        Config _deckConfig;

        /// <summary>
        /// True from OnStartEquip until a swap finishes or CancelEquipping runs; while true, deck
        /// toggles are refused and slot clicks swap cards instead of being forwarded.
        /// </summary>
        bool _equipping = false; //This is set to be able to swap cards when not in pages

        /// <summary>
        /// Refresh rebuilds all slots whenever fewer than this many card slots exist.
        /// </summary>
        const int MAX_CARDS_IN_DECK = 8; //all decks are the same size
        /// <summary>
        /// Equipped cards at index 0 to 3 go to the top row and the rest go to the bottom row.
        /// </summary>
        const int MAX_CARDS_IN_ROW = 4;

        /// <summary>
        /// ID of the deck the UI shows; CheckDeck compares it with CardManager's selected deck, and
        /// the default deck name is derived from it.
        /// </summary>
        int _currentDeck;

		//ANIMATION
		const string ANIM_INTRO = "DeckManagementIntro";
		const string ANIM_IDLE = "DeckManagementIdle";

        /// <summary>
        /// Spare slot holding the card being equipped. After each swap it trades places with the
        /// replaced deck slot, so the two controllers are reused rather than recreated.
        /// </summary>
        LoadoutSlotController _cardToSwitch;

        /// <summary>
        /// The tower and ability lists each hold the single slot built in Init, and only index 0 is
        /// used.
        /// </summary>
        List<TowerDeckSlotController> _deckTowers = new List<TowerDeckSlotController>();
        List<TowerDeckSlotController> _deckAbilities = new List<TowerDeckSlotController>();
        /// <summary>
        /// Card slots in deck order; an index into this list is the slot index reported through
        /// OnCardEquipped.
        /// </summary>
        List<LoadoutSlotController> _deckCards = new List<LoadoutSlotController>();

        public bool EquipState { get => _equipping; }

        public void PlayIntro()
        {
			if (_SectionAnimation != null)
			{
				AudioManager.Instance.PlayFromAudioBank("ui_card_loadout_dropdown");
                _SectionAnimation.Play(ANIM_INTRO);
			}
        }

        public void PlayIdle()
        {
			if(_SectionAnimation != null)
			{
				_SectionAnimation.Play(ANIM_IDLE);
			}
        }

        /// <summary>
        /// _currentDeck must be set before SetDeckName, because the fallback name is built from it.
        /// </summary>
        void Start()
        {
            _currentDeck = CardManager.Instance.SelectedDeck.ID;
            _DeckToggleGroup.Init(this, CardManager.Instance.SelectedDeck.ID);
            SetDeckName(CardManager.Instance.SelectedDeck.Name);
        }
                
        #region AddElements
        /// <summary>
        /// Init the UI elements according to the config passed
        /// It adds cards, towers and ability cards to the UI elements.
        /// It adjusts their positions.
        /// </summary>
        /// <param name="deckConfig"></param>
        /// <param name="listener"></param>
        public void Init(Config deckConfig, LoadoutSlotController.ISlotEventListener listener)
        {
            // This runs even when the cell is already initialised, so every Init call moves the
            // cell to the front of its siblings.
            transform.SetAsLastSibling();

            if (_init)
                return;
            ToggleFTEButtons(FtueManager.InFteBattles());

            _deckConfig = deckConfig;
            _tabListener = listener;

            // The lists and containers are reset together so each list matches the slots made in
            // this pass.
            _deckCards.Clear();
            _deckTowers.Clear();
            _deckAbilities.Clear();

            // ClearChildren detaches children at once, so the childCount checks further down count
            // only the slots made in this pass.
            ClearChildren(_TopRowContainer);
            ClearChildren(_BotRowContainer);
            ClearChildren(_TowerSlotsContainer);

            List<UserCard> cards = CardManager.Instance.GetEquippedCards();
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i] != null)
                {
                    var slot = UIPrefabsManager.Load<LoadoutSlotController>("Hail/Cards/CharacterCardSlot");
                    GameObject container = new GameObject("Slot", typeof(RectTransform));

                    // The row depends on the card's index, not on how many slots were made, so a
                    // null entry leaves a gap that the empty-slot fill covers. Example: cards at
                    // indexes 0 to 5 put four slots in the top row and two in the bottom row.
                    if (i < MAX_CARDS_IN_ROW)
                        container.transform.SetParent(_TopRowContainer, false);
                    else
                        container.transform.SetParent(_BotRowContainer, false);

                    // The slot is stretched to fill its fresh container, so the row's layout
                    // decides its size.
                    ParentToSwapContainer(container.transform, slot.GetComponent<RectTransform>());
                    slot.Init(cards[i], this);
                    // The CanvasGroup lets PlayChangeDeckAnim fade the slot.
                    slot.gameObject.AddComponent<CanvasGroup>();
                    _deckCards.Add(slot);
                }
            }

            //Fill in row with empty slots
            if(_TopRowContainer.childCount < 4)
            {
            // Each row is padded to four, so the six-card example gets two empty slots in the
            // bottom row. A row that already holds four or more gets none.
            AddEmptySlots(_TopRowContainer, 4 - _TopRowContainer.childCount);
            }

            if (_BotRowContainer.childCount < 4)
            {
            AddEmptySlots(_BotRowContainer, 4 - _BotRowContainer.childCount);
            }

            // The average cost is computed only after the card slots exist, because it reads them.
            UpdateCardCost();

            // The tower and ability slots both use index 0 and share one container. Their
            // callbacks write the player's choice back to CardManager.
            TowerDeckSlotController towerUISlot = UIPrefabsManager.Load<TowerDeckSlotController>("Hail/3.0_DeckManagement/TowerEquipSlot");
            towerUISlot.transform.SetParent(_TowerSlotsContainer, false);
            towerUISlot.Init(0, CardManager.Instance.GetEquippedArenaTower(), OnEquipTowerCard, GameplayCommon.CardTypes.TOWER);
            _deckTowers.Add(towerUISlot);

            var ability = CardManager.Instance.GetEquippedAbilityCard();
            TowerDeckSlotController abilityUISlot = UIPrefabsManager.Load<TowerDeckSlotController>("Hail/3.0_DeckManagement/TowerEquipSlot");
            abilityUISlot.transform.SetParent(_TowerSlotsContainer, false);
            abilityUISlot.Init(0, ability, OnEquipAbilityCard, GameplayCommon.CardTypes.SPECIAL);
            _deckAbilities.Add(abilityUISlot);            

            _init = true;
        }

        void AddEmptySlots(Transform container, int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                GameObject emptySlot = UIPrefabsManager.Load<GameObject>("Hail/Cards/CharacterCardSlotEmpty");
                emptySlot.transform.SetParent(container, false);
            }
        }

        /// <summary>
        /// The anchors span the whole parent and the size delta and offset are zero, so childRt
        /// fills its parent exactly.
        /// </summary>
        void ParentToSwapContainer(Transform parent, RectTransform childRt)
        {
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }
        #endregion AddElements

        /// <summary>
        /// Delete all elements from containers
        /// </summary>
        /// <param name="t"></param>
        void ClearChildren(Transform t)
        {
            // Children are destroyed from the end. Destroy is deferred to the end of the frame, so
            // DetachChildren is what empties childCount right away.
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Destroy(t.GetChild(i).gameObject);
            }
            t.DetachChildren();
        }

        /// <summary>
        /// Rebuilds only when the selected deck differs from the one shown.
        /// </summary>
        public void CheckDeck()
        {
            if(_currentDeck != CardManager.Instance.SelectedDeck.ID)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Refresh the deck, reset the elements if they are not initialized,
        /// or only update the existing card slots
        /// </summary>
        public void Refresh()
        {
            // The toggle group and deck name are synced to the selected deck before the slots are
            // reloaded.
            _currentDeck = CardManager.Instance.SelectedDeck.ID;
            _DeckToggleGroup.SelectButton(CardManager.Instance.SelectedDeck.ID);
            _DeckToggleGroup.ResetStates();
            SetDeckName(CardManager.Instance.GetDeckById(_currentDeck).Name);

            //Update deck towers
            if (_deckTowers != null && _deckTowers.Count > 0 && _deckTowers[0] != null)
            {
                _deckTowers[0].Init(0, CardManager.Instance.GetEquippedArenaTower(), OnEquipTowerCard, GameplayCommon.CardTypes.TOWER);
            }

            //Update deck abilities
            if (_deckAbilities != null && _deckAbilities.Count > 0 && _deckAbilities[0] != null)
            {
                _deckAbilities[0].Init(0, CardManager.Instance.GetEquippedAbilityCard(), OnEquipAbilityCard, GameplayCommon.CardTypes.SPECIAL);
            }


            // With fewer than eight card slots the whole layout is rebuilt; with a full set, each
            // slot is re-initialised in place. If the deck has fewer cards than slots, the extra
            // slots keep their previous cards.
            if (_deckCards.Count < MAX_CARDS_IN_DECK)
            {
                _init = false;
                Init(_deckConfig, _tabListener);
            }
            else
            {
                List<UserCard> cards = CardManager.Instance.GetEquippedCards();
                for (int i = 0; i < _deckCards.Count; i++)
                {
                    if (i < cards.Count)
                    {
                        _deckCards[i].Init(cards[i], this);
                    }
                }
                UpdateCardCost();
            }
        }

        /// <summary>
        /// Calculate the average card cost of the current deck layout.
        /// </summary>
        void UpdateCardCost()
        {
            int totalNumberOfCards = 0;
            int totalOfCardCosts = 0;
            // Only slots whose card and model are both set count toward the average.
            for(int i = 0; i < _deckCards.Count; i++)
            {
                if(_deckCards[i].Card != null && _deckCards[i].Card.Model != null)
                {
                    totalNumberOfCards += 1;
                    totalOfCardCosts += _deckCards[i].Card.Model.Cost;
                }
            }
            if (_DeckCostText != null)
            {
                // With no cards holding a model, totalNumberOfCards is 0 and the average is
                // shown as 0. Example: costs 3, 4, 4
                // give 11 / 3 = 3.666..., shown as 3.7.
                decimal costPerCard = totalNumberOfCards > 0 ? (decimal)((float)totalOfCardCosts / (float)totalNumberOfCards) : 0m;
                costPerCard = decimal.Round(costPerCard, 1);
                _DeckCostText.text = string.Format(LocalizationManager.Instance.Localize("ID_CARD_MANAGEMENT_AVERAGECOST"), "<sprite=\"currency\" index=3>", costPerCard.ToString());
            }
        }
        
        #region Equipping
        /// <summary>
        /// Wiggling marks the deck slots as swap targets during equip mode.
        /// </summary>
        void ToggleCardsWiggle(bool enabled)
        {
            //Toggle wiggling
            for (int i = 0; i < _deckCards.Count; i++)
            {
                if (_deckCards[i] != null)
                {
                    _deckCards[i].ToggleWiggle(enabled);
                }
            }
        }

        /// <summary>
        /// Does nothing outside equip mode. It hides the swap group and stops the wiggle without
        /// reporting anything to the owner.
        /// </summary>
        public void CancelEquipping()
        {
            if (!_equipping)
                return;

            ToggleCardsWiggle(false);

            if (_CardSwapGroup != null)
            {
                _CardSwapGroup.SetActive(false);
            }
            _equipping = false;
        }

        /// <summary>
        /// Reports slot index -1 with a null card so the owner can treat the click as a cancelled
        /// equip.
        /// </summary>
        public void OnInputAreaClicked()
        {
            if (_deckConfig != null && _deckConfig.OnCardEquipped != null)
            {
                //canceled equipping
                _deckConfig.OnCardEquipped(-1, null);
            }
        }

        public void OnClickTraining()
        {
            // Passed as the alert's window action. It shows a server loading view and requests a
            // training match with the equipped towers, abilities and cards. On success it loads
            // the Hail game mode set to return to the Loadout screen; on an error it only hides
            // the loading view.
            Action startTrainingWindow = () => 
            {
                WindowsManager.ShowLoading(LoadingViewType.SERVER, true);
                ClientManager.Instance.HailPVPService.SendTrainingMatchRequest((ResponseError err, HailMatchFoundResponse response) =>
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);
                    if (err != null)
                        return;

                    HailMenuMode mode = GameModeManager.Instance.GameModeObject.GetComponent<HailMenuMode>();
                    mode.LoadIntoHailGameMode(response, MainHubController.HubScreens.Loadout);
                }, CardManager.Instance.GetEquippedTowers(), CardManager.Instance.GetEquippedAbilities(), CardManager.Instance.GetEquippedCards());
            };

            Alert.Show(new Alert.Config
            {
                Title = LocalizationProvider.Localize("ID_TRAINING_HEADER"),
                Message = LocalizationProvider.Localize("ID_TRAINING_WARNING"),
                UILayer = UILayer.POPUP,
                ButtonInfo = new List<string> { "OK" },
                WindowActions = new List<Action> { startTrainingWindow }
            });
        }

        public void PlayChangeDeckAnim()
        {
            for (int i = 0; i < _deckCards.Count; i++)
            {
                var group = _deckCards[i].GetComponent<CanvasGroup>();
                if(group != null)
                {
                    LeanTween.cancel(group.gameObject);
                    group.alpha = 0;
                    // Top-row delays are 0, 0.1, 0.2 and 0.3 s, and bottom-row indexes 4 to 7 get
                    // 0.1 to 0.4 s, so each bottom card starts 0.1 s after the card above it. The
                    // cancel before it keeps repeated calls from stacking fades.
                    var delay = i < 4 ? i * 0.1f : (i-4) * 0.1f + 0.1f;
                    LeanTween.alphaCanvas(group, 1, 0.1f).setDelay(delay);
                }
            }
        }
        #endregion

        #region Renaming
		/// <summary>
		/// A null or empty name falls back to the localized default, formatted with the deck ID
		/// plus one; for example, deck 0 is shown as number 1.
		/// </summary>
		void SetDeckName(string name)
		{
            if (_DeckNameText != null)
            {
                if (string.IsNullOrEmpty(name))
                {
                    name = string.Format(LocalizationProvider.Localize("ID_GLOBAL_DEFAULT_DECK_NAME"), _currentDeck + 1);
                }
                _DeckNameText.text = name;
            }
		}

		/// <summary>
		/// SetDeckName is passed to the popup as its callback, so a name confirmed there updates
		/// the label.
		/// </summary>
		public void OnClickChangeDeckName()
		{
			string deckName = CardManager.Instance.GetDeckById(_currentDeck).Name;
			if (string.IsNullOrEmpty(deckName))
			{
				deckName = string.Format(LocalizationProvider.Localize("ID_GLOBAL_DEFAULT_DECK_NAME"), _currentDeck + 1);
			}

			var deckEditWindow =  WindowsManager.Open<DeckEditNamePopupController>("Hail/3.0_DeckManagement/3.0.4_NameDeck", UILayer.POPUP);
			deckEditWindow.Init(_currentDeck, deckName, SetDeckName);
		}
        #endregion

        #region Deck Selection
        /// <summary>
        /// Deck toggles can't change while a card is being equipped.
        /// </summary>
        public bool ValidateSelection(int index, ButtonBaseController button)
        {
            return !_equipping;
        }

        /// <summary>
        /// Switch to a new deck.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="button"></param>
        public void OnButtonSelected(int index, ButtonBaseController button)
        {
            // Selecting the deck already shown does nothing. Any other choice goes to the owner,
            // and this method doesn't update the UI itself.
            if (CardManager.Instance.SelectedDeck.ID == index)
                return;

            if (_deckConfig != null && _deckConfig.OnActiveDeckChange != null)
            {
                _deckConfig.OnActiveDeckChange(index);
            }
        }
        #endregion

		#region Card Equipping
		public void OnStartEquip(UserCard cardToEquip)
		{
            // The spare slot is loaded once and then reused. Equip mode starts only when
            // _CardSwapGroup is assigned; without it, the spare slot exists but nothing else
            // changes.
            transform.SetAsLastSibling();
            if (_cardToSwitch == null)
            {
                var cardSlot = UIPrefabsManager.Load<LoadoutSlotController>("Hail/Cards/CharacterCardSlot");
                _cardToSwitch = cardSlot;
                cardSlot.gameObject.AddComponent<CanvasGroup>();
                ParentToSwapContainer(_CardToSwapContainer, cardSlot.GetComponent<RectTransform>());
            }
            if (_CardSwapGroup != null)
            {
                _equipping = true;
                ToggleCardsWiggle(true);

                _cardToSwitch.Init(cardToEquip, this);
                _CardSwapGroup.SetActive(true);
            }
		}

        /// <summary>
        /// The replaced slot is captured first because _deckCards[slotIndex] is overwritten in the
        /// completion callback. The invisible loading view shown here is hidden in
        /// RefreshEquipNextFrame.
        /// </summary>
        void EquipCard(int slotIndex, UserCard cardEquipped)
        {
            LoadoutSlotController slot = _deckCards[slotIndex];
            WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, true);
            ToggleCardsWiggle(false);
            SwapUtility.SwapAnimated(transform, _deckCards[slotIndex], _cardToSwitch, _SwapAnimDuration, () =>
            {
                _deckCards[slotIndex] = _cardToSwitch;
                _cardToSwitch = slot;
                StartCoroutine(RefreshEquipNextFrame(slotIndex, cardEquipped));
            }, _SwapTweenType);  
        }

        /// <summary>
        /// After one frame it reports the index and card to the owner, then closes the swap group
        /// and ends equip mode.
        /// </summary>
        public System.Collections.IEnumerator RefreshEquipNextFrame(int slotIndex, UserCard cardEquipped)
        {
            //wait till end of frame to refresh so animations can update to avoid jumps and conflicts
            yield return new WaitForEndOfFrame();
            if (_deckConfig != null && _deckConfig.OnCardEquipped != null)
            {
                _deckConfig.OnCardEquipped(slotIndex, cardEquipped);
            }
            _CardSwapGroup.SetActive(false);
            _equipping = false;
            WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
        }

		public void OnClickSlot(LoadoutSlotController slot)
		{
            if (slot == null)
                return;

            //Equip slot if not on equip mode, simulate click
            if (!_equipping)
            {
                _tabListener.OnClickSlot(slot);
            }
            //If re-equip while on it, just swap cards
            else
            {
                // The clicked slot is found by card ID; if no ID matches, index 0 is used.
                int slotIndex = 0;
                for (int i = 0; i < _deckCards.Count; i++)
                {
                    if (slot.Card.ID.Equals(_deckCards[i].Card.ID))
                    {
                        slotIndex = i;
                        break;
                    }
                }

                //Done before because controller needs index to swap it
                EquipCard(slotIndex, _cardToSwitch.Card);
            }
		}
		#endregion

		#region Tower and ability cards
		/// <summary>
		/// Stores the tower for the selected deck through EquipArenaTowerInBothSlots. It then
		/// re-inits the UI slot with this same callback so later picks also route here.
		/// </summary>
		void OnEquipTowerCard(int slot, UserCard card)
		{
			CardManager.Instance.EquipArenaTowerInBothSlots(CardManager.Instance.SelectedDeck.ID, card.ID);

			_deckTowers[slot].Init(slot, card, OnEquipTowerCard, GameplayCommon.CardTypes.TOWER);
		}

		/// <summary>
		/// The ability is always stored at deck position 0, while the UI slot index comes from the
		/// callback; only slot 0 exists.
		/// </summary>
		void OnEquipAbilityCard(int slot, UserCard card)
		{
			CardManager.Instance.EquipAbilityInDeck(CardManager.Instance.SelectedDeck.ID, 0, card.ID);
            _deckAbilities[slot].Init(slot, card, OnEquipAbilityCard, GameplayCommon.CardTypes.SPECIAL);
		}
		#endregion

		/// <summary>
		/// Toggles elements in deck management to be interactable or not during FTUE phases.
		/// </summary>
		public void ToggleFTEButtons(bool inFTE)
        {
            // The listed objects are hidden while in FTE and shown otherwise. Init calls this with
            // FtueManager.InFteBattles().
            for (int i = 0; i < _HideInFTEButtons.Count; i++)
            {
                _HideInFTEButtons[i].SetActive(!inFTE);
            }
        }

        /// <summary>
        /// Cell config for the decks cell. The constructor sets CellType to Decks, and the owner
        /// fills in the two callbacks.
        /// </summary>
        public new class Config : CardCollectionScrollViewController.CellConfig
        {
            //Passed in by the controller
            public System.Action<int> OnActiveDeckChange;
            public System.Action<int, UserCard> OnCardEquipped;

            public Config()
            {
                CellType = CellTypes.Decks;
            }
        }
    }
}
