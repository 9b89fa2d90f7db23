/*
 * Lets the player pick a card for one deck slot from a scrolling grid. Init stores the slot and
 * equip callback, reads the card menu prefab's size and builds _cellConfigs for the current card's
 * type. It then marks the scroll view dirty and shows the current card in a preview slot. As the
 * scroll delegate it serves header and card-row cells from _cellConfigs. Clicking a slot scrolls
 * it into view and opens, closes or moves one shared card menu; dragging or the close button hides
 * it. Equipping, from the menu or from the info popup, calls the equip callback at once and plays
 * a swap animation into the preview slot, closing the window when it ends.
 */
using static GameplayCommon;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class TowerSelectController : WindowController, SimpleScrollView.ISimpleScrollViewDelegate, LoadoutSlotController.ISlotEventListener, CardMenuController.ICardMenuListener
    {
        [SerializeField]
        TextMeshProUGUI _HeaderText = null;
        [SerializeField]
        SimpleScrollView _ScrollView = null;
        [SerializeField]
        TowerDeckSlotController _TowerSlot = null;
        /// <summary>
        /// Duration of the flight from the chosen slot to the preview slot, eased by _SwapTween.
        /// </summary>
        [SerializeField]
        float _SwapTime = 0.6f;
        [SerializeField]
        LeanTweenType _SwapTween = LeanTweenType.easeInBack;
        [SerializeField]
        UICharacterCardController _SwapCardContainer = null;

        /// <summary>
        /// Row width for the grid; for example 9 cards give rows of 4, 4 and 1.
        /// </summary>
        const int CARDS_PER_ROW = 4;
        /// <summary>
        /// Size delta of the card menu prefab, added to a cell position to get the area that must
        /// be visible for the menu to fit.
        /// </summary>
        private Vector2 _cardMenuSize;
        /// <summary>
        /// Headers and card rows in display order; an entry's index is its scroll view cell index.
        /// </summary>
        List<CardCollectionScrollViewController.CellConfig> _cellConfigs = new List<CardCollectionScrollViewController.CellConfig>();
        /// <summary>
        /// Fades the swap card in and out; taken from _SwapCardContainer in Awake.
        /// </summary>
        CanvasGroup _swapContainerCanvasGroup;
        Action<UserCard> _equipCallback;
        int _slot;

        private const string CARD_MENU_PREFAB = "Hail/3.0_DeckManagement/CharacterCardMenu";
        private CardMenuController _cardMenuController;
        /// <summary>
        /// Slot whose card menu is open, or null when none is; ReleaseCardMenu does nothing while
        /// it is null.
        /// </summary>
        private LoadoutSlotController _currentSelectedSlot;
        

        void Awake()
        {
            if (_ScrollView != null)
            {
                _ScrollView.Delegate = this;
                // Any drag closes the open card menu.
                _ScrollView.IsDragging = OnDrag;
            }

            if (_SwapCardContainer != null)
            {
                _swapContainerCanvasGroup = _SwapCardContainer.GetComponent<CanvasGroup>();
            }
        }

        public void Init(UserCard currentCard, int slot, Action<UserCard> equipCard)
        {
            _slot = slot;
            _equipCallback = equipCard;

            // Only the prefab's sizeDelta is read here; the shown menu is loaded separately in
            // ShowCardMenu.
            var cardMenuPrefab = UIPrefabsManager.Load(CARD_MENU_PREFAB);
            var rectTrans = cardMenuPrefab.GetComponent<RectTransform>();
            var size = rectTrans.sizeDelta;
            _cardMenuSize = size;

            // Create configs
            CreateConfigs(currentCard.Model.CardType);

            // send refresh event to card collection
            if (_ScrollView != null)
            {
                // Cells are rebuilt from _cellConfigs, so CreateConfigs must finish before this.
                _ScrollView.SetDirty();
            }

           if (_TowerSlot != null)
           {
               // Preview slot gets no callback, so clicking change there forwards nothing.
               _TowerSlot.Init(slot, currentCard, null, currentCard.Model.CardType);
           }

            if(_HeaderText != null)
            {
                // Header key uses the upper-cased type name, e.g. "ID_GLOBAL_SELECT_TOWER".
                _HeaderText.text = LocalizationProvider.Localize("ID_GLOBAL_SELECT_" + currentCard.Model.CardType.ToString().ToUpper());
            }
        }


        /// <summary>
        /// Builds up to three sections: owned cards that are released and not equipped, sorted by
        /// arena; a not-found header with placeholders for available IDs the player has not
        /// unlocked; and a coming-soon header with unreleased cards.
        /// </summary>
        void CreateConfigs(CardTypes cardType)
        {
            // Clear
            _cellConfigs.Clear();

            // Create configs
            List<UserCard> cardCollection = null;
            List<string> defaultCollection = null;
            List<UserCard> unreleasedTowers = null;
            List<UserCard> notFoundCards = new List<UserCard>();
            List<UserCard> availableCards = new List<UserCard>();

            if (cardType == CardTypes.TOWER)
            {
                cardCollection = CardManager.Instance.GetTowerCollection();
                defaultCollection = CardManager.Instance.GetAllTowersAvailable();
                unreleasedTowers = CardManager.Instance.GetUnreleasedTowers();
            }
            else
            {
                cardCollection = CardManager.Instance.GetAbilityCollection();
                defaultCollection = CardManager.Instance.GetAllAbilitiesAvailable();
                unreleasedTowers = CardManager.Instance.GetUnreleasedAbilites();
            }

            for (int i = 0; i < cardCollection.Count; i++)
            {
                //Sifts through card collection to find available cards
                string cardId = cardCollection[i].ID;

                // Equipped cards are excluded, including the one already in this slot.
                if (!CardManager.Instance.IsCardEquipped(cardId) && CardManager.Instance.IsCardReleased(cardId))
                {
                    availableCards.Add(cardCollection[i]);
                }                
            }

            // Ascending ArenaUnlock; List.Sort is unstable, so cards sharing an arena have no
            // fixed order.
            availableCards.Sort((BELNEZA.Client.Model.UserCard a, BELNEZA.Client.Model.UserCard b) => { return a.Model.ArenaUnlock.CompareTo(b.Model.ArenaUnlock); });

            for (int i = 0; i < defaultCollection.Count; i++)
            {
                if (!CardManager.Instance.IsCardUnlocked(defaultCollection[i]))
                {
                    // Placeholder card with only an ID, zero accumulated and the player's level,
                    // shown for cards not yet found.
                    UserCard card = new UserCard();
                    card.ID = defaultCollection[i];
                    card.Accumulated = 0;
                    card.Level = (int)ClientManager.Instance.UserStat.Level;
                    notFoundCards.Add(card);
                }
            }

            notFoundCards.Sort((BELNEZA.Client.Model.UserCard a, BELNEZA.Client.Model.UserCard b) => { return a.Model.ArenaUnlock.CompareTo(b.Model.ArenaUnlock); });

            AddCardRows(availableCards);
            // Each header is added only when its section has cards, so empty sections leave no
            // header.
            if (notFoundCards != null && notFoundCards.Count > 0)
            {
                _cellConfigs.Add(new LoadoutHeaderController.Config("ID_CARD_COLLECTION_NOT_FOUND_HEADER", "Hail/3.0_DeckManagement/Header"));
                AddCardRows(notFoundCards);
            }
            if (unreleasedTowers != null && unreleasedTowers.Count > 0)
            {
                _cellConfigs.Add(new LoadoutHeaderController.Config("ID_CARD_COLLECTION_COMING_SOON_HEADER", "Hail/3.0_DeckManagement/Header"));
                AddCardRows(unreleasedTowers);
            }
        }

        private void AddCardRows(List<UserCard> cards)
        {
            // Float division rounds partial rows up; 5 cards give 1.25 and so 2 rows.
            int rows = Mathf.CeilToInt(cards.Count / (float)(CARDS_PER_ROW));

            for (int i = 0; i < rows; i++)
            {
                LoadoutCardRowController.Config rowConfig = new LoadoutCardRowController.Config();
                for (int j = 0; j < CARDS_PER_ROW; j++)
                {
                    int cardIndex = (i * CARDS_PER_ROW) + j;
                    if (cardIndex >= cards.Count)
                    {
                        // Stops filling at the end of the list, so the last row may hold fewer
                        // than four cards.
                        break;
                    }

                    // Count before the row is added equals the index this row will take, since the
                    // row is appended after the loop.
                    rowConfig.IndexInList = _cellConfigs.Count;
                    rowConfig.CardConfigs.Add(cards[cardIndex]);
                    rowConfig.CardSlotPrefabPath = "Hail/Cards/TowerCardSlot";
                }

                _cellConfigs.Add(rowConfig);
            }
        }

        void OnDrag(bool dragging)
        {
            if (dragging)
            {
                ReleaseCardMenu();
            }
        }

        #region SIMPLE_SCROLLVIEW
        public int CellCount()
        {
            return _cellConfigs.Count;
        }

        public string GetCellPath(int index)
        {
            // Headers use their own prefab; every other cell uses the shared card-row prefab.
            if (_cellConfigs[index].CellType == CardCollectionScrollViewController.CellConfig.CellTypes.Header)
            {
                return (_cellConfigs[index] as LoadoutHeaderController.Config).Prefab;
            }
            else
            {
                return "Hail/3.0_DeckManagement/CardRow";
            }
        }

        /// <summary>
        /// Casts the cell by its config type; entries of any other type are left untouched.
        /// </summary>
        public void SetCell(int index, BELNEZA.Keystone.UI.ScrollViewCell cell)
        {
            if (_cellConfigs[index].CellType == CardCollectionScrollViewController.CellConfig.CellTypes.Header)
            {
                (cell as LoadoutHeaderController).Init((_cellConfigs[index] as LoadoutHeaderController.Config).Header);
            }
            else if (_cellConfigs[index].CellType == CardCollectionScrollViewController.CellConfig.CellTypes.CardRow)
            {
                (cell as LoadoutCardRowController).Init((_cellConfigs[index] as LoadoutCardRowController.Config), this);
            }
        }

        public Vector2 GetCellSize(int index)
        {
            return Vector2.zero;
        }
        #endregion

        #region CARD_SLOT_DELEGATE
        public void OnClickSlot(LoadoutSlotController slot)
        {
            if (slot != null)
            {
                // Move to center
                if (_ScrollView != null)
                {
                    // Uses absolute coordinates as the top of the range pos to pos plus menu size,
                    // and scrolls only when that range is not already visible.
                    var pos = _ScrollView.GetCellPosition(slot.ScrollIndex);
                    pos.x = Math.Abs(pos.x);
                    pos.y = Math.Abs(pos.y);

                    var max = _cardMenuSize + pos;
                    if (!_ScrollView.IsRangeVisible(pos, max))
                    {
                        _ScrollView.ScrollToRange(pos, max, false);
                    }
                }

                // Show menu
                if (_currentSelectedSlot == null)
                {
                    // No menu open: remember this slot and show the menu following its
                    // MenuContainer.
                    _currentSelectedSlot = slot;
                    ShowCardMenu(_ScrollView.transform, slot.Card, slot.MenuContainer);
                }
                else if (_currentSelectedSlot.Card.ID.Equals(slot.Card.ID))
                {
                    // Clicking the card that is already selected, compared by ID, closes the menu.
                    ReleaseCardMenu();
                }
                else
                {
                    // A different card moves the single shared menu to the new slot.
                    _currentSelectedSlot = slot;
                    ShowCardMenu(_ScrollView.transform, slot.Card, slot.MenuContainer);
                }
            }
            else
            {
                // A null slot means the click landed outside any card, so the menu closes.
                ReleaseCardMenu();
            }
        }
        #endregion

        #region CARD_POPUP
        CardMenuController ShowCardMenu(Transform parent, UserCard card, Transform followTransform)
        {
            // Loaded once and reused; ReleaseCardMenu only hides it.
            if (_cardMenuController == null)
            {
                _cardMenuController = UIPrefabsManager.Load<CardMenuController>(CARD_MENU_PREFAB);
            }

            _cardMenuController.gameObject.SetActive(true);
            _cardMenuController.Init(card, this);
            // Parented under the scroll view at its origin, then told to follow the slot's menu
            // container.
            _cardMenuController.transform.SetParent(parent, false);
            _cardMenuController.transform.localPosition = Vector3.zero;
            _cardMenuController.SetTransformToFollow(followTransform);

            return _cardMenuController;
        }

        void ReleaseCardMenu()
        {
            // Parks the menu back under this window, moves it away and deactivates it, then clears
            // the selection so the next click opens it again.
            if (_cardMenuController != null && _currentSelectedSlot != null)
            {
                _cardMenuController.transform.SetParent(this.transform, false);
                _cardMenuController.transform.position = Vector3.one * 999;
                _cardMenuController.gameObject.SetActive(false);
                _currentSelectedSlot = null;
            }
        }

        public void CardPopupStartEquip(UserCard cardToEquip)
        {
             // Invisible loading view shown for the length of the animation and hidden in its
             // completion callback.
             WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, true, false);

            // Animate card slot with the selected card
            _SwapCardContainer.transform.localScale = new Vector3(1.2f, 1.2f);
            // The swap card starts at 1.2 scale and transparent over the selected slot's
            // SwapTransform, fades in over 0.05 s and shrinks to 1 over 0.5 s while flying to the
            // preview slot. _currentSelectedSlot must be set here.
            _swapContainerCanvasGroup.alpha = 0;
            // The filter passed to the card always returns true.
            _SwapCardContainer.Init(cardToEquip.ID, cardToEquip.Level, (CardModel model) => { return true; }, true, true, true);
            _SwapCardContainer.transform.position = _currentSelectedSlot.SwapTransform.position;

            LeanTween.alphaCanvas(_swapContainerCanvasGroup, 1, 0.05f);
            LeanTween.scale(_SwapCardContainer.gameObject, Vector3.one, 0.5f).setEaseInOutBack();


            SwapUtility.SwapAnimation(_SwapCardContainer.gameObject, _TowerSlot.SwapTarget, _SwapTime, () =>
            {
                // When the flight ends the preview slot shows the new card, the swap card is
                // hidden again, loading is cleared and the window closes.
                _TowerSlot.Init(_slot, cardToEquip, null, cardToEquip.Model.CardType);
                _swapContainerCanvasGroup.alpha = 0;

                WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, false, false);

                Close();
            }, _SwapTween);

            // Equip the card
            if (_equipCallback != null)
            {
                // The callback fires immediately, before the animation ends.
                _equipCallback(cardToEquip);
            }
        }
        #endregion

        #region CARD_MENU_DELEGATE
        public void OnEquipCard(UserCard card)
        {
            // Must run before ReleaseCardMenu, which clears the _currentSelectedSlot that the
            // animation starts from.
            CardPopupStartEquip(card);

            // Close
            ReleaseCardMenu();
        }

        public void OnClickInfo(UserCard card)
        {
            // Saved because ReleaseCardMenu clears the selection; the use callback restores it so
            // the swap can start from that slot.
            LoadoutSlotController slotSelected = _currentSelectedSlot;
            ReleaseCardMenu();

            var towerInfoPopup = WindowsManager.Open<TowerInfoPopupController>("Hail/3.0_DeckManagement/3.5_TowerInfo");
            if (towerInfoPopup != null)
            {
                towerInfoPopup.Init(card, 
                (UserCard userCard) => 
                {
                    _currentSelectedSlot = slotSelected;
                    // Equips the card captured here; the popup passes back the same card it was
                    // given.
                    CardPopupStartEquip(card);
                });
            }
        }

        public void OnClickRequest(UserCard card)
        {
            
        }
        #endregion

        #region UNITY_BUTTONS
        /// <summary>
        /// The close button only hides the card menu.
        /// </summary>
        public void OnClick() // close
        {
            ReleaseCardMenu();
        }
        #endregion
    }
}
