/*
 * Drives the card collection scroll view from the configs that CardCollectionAdapter produces. It
 * implements the scroll-view delegate, which maps each config to a prefab path and binds it to a
 * cell. It also wires the decks cell's callbacks into deck switching and card equipping. Every
 * state change runs through RefreshCollection, which re-runs the adapter with the stored layout
 * and current sort mode and then marks the view dirty or re-sorts it. Init must be called before
 * any refresh, and Awake registers this object as the scroll view's delegate and drag listener.
 */
using Hail.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.UI.Animator;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class CardCollectionScrollViewController : MonoBehaviour, SimpleScrollView.ISimpleScrollViewDelegate, LoadoutSlotController.ISlotEventListener
    {
        /// <summary>
        /// Base for the per-cell configs; CellType decides which prefab path and which Init call
        /// the delegate methods use.
        /// </summary>
        public class CellConfig
        {
            public enum CellTypes
            {
                Header,
                CardRow,
                Decks,
            }
            public CellTypes CellType;

            /// <summary>
            /// -1 until the adapter assigns the cell's position in the config list.
            /// </summary>
            public int IndexInList = -1;
        }

        [SerializeField] private ScrollRect _ViewScroll;
        [SerializeField] private SimpleScrollView _ScrollView;
        /// <summary>
        /// Amount subtracted from a slot's top edge in OnClickSlot, so the slot is not scrolled
        /// flush against the hidden top area.
        /// </summary>
        [SerializeField] private float _ScrollHiddenTopOffset = 30f;

        /// <summary>
        /// Cached from the first bound decks cell and reused; it stays null until that cell has
        /// been bound, which is why most calls to it are null-checked.
        /// </summary>
        private LoadoutDecksController _decksController;
        List<CellConfig> _cellConfigs = new List<CellConfig>();

        private CardCollectionAdapter _collectionAdapter;
        private CardCollectionAdapter.SortMode _currentSortMode = CardCollectionAdapter.SortMode.LEAGUE;
        internal Vector2 CardMenuSize;

        private LoadoutSlotController.ISlotEventListener _slotEventListener;
        private List<CardCollectionAdapter.Sections> _layout;

        public void Init(List<CardCollectionAdapter.Sections> layout, CardCollectionAdapter collectionAdapter, LoadoutSlotController.ISlotEventListener slotListener)
        {
            _layout = layout;
            _collectionAdapter = collectionAdapter;
            _slotEventListener = slotListener;

            RefreshCollection();
        }

        private void Awake()
        {
            if (_ScrollView != null)
            {
                _ScrollView.Delegate = this;
                _ScrollView.IsDragging = OnDrag;
            }
        }

        public float GetScrollPosition()
        {
            return _ViewScroll.content.anchoredPosition.y;
        }

        /// <summary>
        /// Captures the scroll offset before the rebuild and restores it afterwards with Sort, so
        /// the list does not jump back to the top.
        /// </summary>
        public void RefreshCollectionScrollBack()
        {
            float vertical = _ViewScroll.content.anchoredPosition.y;

            RefreshCollection();

            _ScrollView.Sort(vertical, true);
        }

        /// <summary>
        /// When sort is true, the view is repositioned to the given vertical offset instead of
        /// merely being marked dirty.
        /// </summary>
        public void RefreshCollection(bool sort = false, float vertical = 0f, bool wait = false)
        {
            if (_ScrollView != null)
            {
                _cellConfigs.Clear();
                // Uses the layout and listener stored by Init, so calling this before Init
                // dereferences a null adapter.
                _collectionAdapter.Init(_layout, _currentSortMode);
                _cellConfigs = _collectionAdapter.GetConfigs();

                if (_ScrollView != null)
                {
                    if (sort)
                    {
                        _ScrollView.Sort(vertical, wait);
                    }
                    else
                    {
                        _ScrollView.SetDirty();
                    }
                }

                if (_decksController != null)
                {
                    _decksController.Refresh();
                }
            }
        }

        public void PlayIntro()
        {
            if (_decksController != null)
            {
                _decksController.PlayIntro();
            }
        }

        public void PlayIdle()
        {
            if (_decksController != null)
            {
                _decksController.PlayIdle();
            }
        }

        /// <summary>
        /// Values of 1 put a Unity ScrollRect at its top and right ends; any equip-in-progress is
        /// cancelled first.
        /// </summary>
        public void Reset(float vertical = 1f, float horizontal = 1f)
        {
            CancelEquipping();
            if (_ViewScroll)
            {
                _ViewScroll.verticalNormalizedPosition = vertical;
                _ViewScroll.horizontalNormalizedPosition = horizontal;
            }
        }

        /// <summary>
        /// Scrolls to a fixed offset and then locks scrolling; OnCardEquipped or CancelEquipping
        /// unlocks it again.
        /// </summary>
        public void StartCardEquipping(UserCard card)
        {
            _decksController.OnStartEquip(card);
            _ScrollView.ScrollToPosition(140f, false, () =>
            {
                _ScrollView.ToggleScrolling(false);
            });
        }

        /// <summary>
        /// Closes any open slot menu first, then refreshes only if CardManager reports that the
        /// selected deck actually changed.
        /// </summary>
        void OnActiveDeckChange(int selected)
        {
            if (_slotEventListener != null) { _slotEventListener.OnClickSlot(null); }

            if (CardManager.Instance.ChangeSelectedDeck(selected))
            {
                RefreshCollection();
                _decksController.PlayChangeDeckAnim();
            }
        }

        /// <summary>
        /// A null card means the equip was abandoned, so the collection is left as it was and only
        /// the equip state is cleared.
        /// </summary>
        void OnCardEquipped (int slotIndex, UserCard card)
        {
            _ScrollView.ToggleScrolling(true);

            if (card != null)
            {
                _collectionAdapter.EquipCardAtIndex(slotIndex, card);
                RefreshCollection();
            }
            else
            {
                CancelEquipping();
            }
        }

        public void CancelEquipping()
        {
            _ScrollView.ToggleScrolling(true);

            if (_decksController != null && _decksController.EquipState)
            {
                _decksController.CancelEquipping();
            }
        }

        /// <summary>
        /// Starting a drag closes the open slot menu by reporting a null slot to the listener.
        /// </summary>
        private void OnDrag (bool dragging)
        {
            if (dragging && _slotEventListener != null)
            {
                _slotEventListener.OnClickSlot(null);
            }
        }

        /// <summary>
        /// Makes the slot's card menu fully visible before forwarding the click. Example: a cell at
        /// (0,-500) with CardMenuSize (300,200) gives the range (0,470) to (300,700) when the
        /// offset is 30.
        /// </summary>
        public void OnClickSlot(LoadoutSlotController slot)
        {
            if (slot != null && _ScrollView != null)
            {
                Vector2 targetPosition = _ScrollView.GetCellPosition(slot.ScrollIndex);

                // Cell positions come back signed; absolute values turn them into positive
                // distances from the content origin, which the range checks work with.
                targetPosition.x = Math.Abs(targetPosition.x);
                targetPosition.y = Math.Abs(targetPosition.y);

                Vector2 topRightPosition = CardMenuSize + targetPosition;//topRight position is important for not missing the amount passed in the card edit menu height with vertical layout only.
                
                targetPosition.y = targetPosition.y - _ScrollHiddenTopOffset;


                if (!_ScrollView.IsRangeVisible(targetPosition, topRightPosition))
                {
                    _ScrollView.ScrollToRange(targetPosition, topRightPosition, false, null);
                }
            }

            if (_slotEventListener != null)
            {
                _slotEventListener.OnClickSlot(slot);
            }
        }

        #region IScrollViewDelegate

        public int CellCount()
        {
            return _cellConfigs.Count;
        }

        /// <summary>
        /// Header configs carry their own prefab path; any type that is neither Header nor CardRow
        /// falls through to the decks prefab.
        /// </summary>
        public string GetCellPath(int index)
        {
            if (_cellConfigs[index].CellType == CellConfig.CellTypes.Header)
            {
                return (_cellConfigs[index] as LoadoutHeaderController.Config).Prefab;
            }
            else if (_cellConfigs[index].CellType == CellConfig.CellTypes.CardRow)
            {
                return "Hail/3.0_DeckManagement/CardRow";
            }

            return "Hail/3.0_DeckManagement/Section_Decks_v2";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            if (_cellConfigs[index].CellType == CellConfig.CellTypes.Header)
            {
                (cell as LoadoutHeaderController).Init((_cellConfigs[index] as LoadoutHeaderController.Config).Header);

                LoadoutCollectionHeaderController collectionHeaderCell = cell as LoadoutCollectionHeaderController;
                if (collectionHeaderCell != null)
                {
                    collectionHeaderCell.SetOnClickSort(_currentSortMode, NextSortMode);
                }
            }
            else if (_cellConfigs[index].CellType == CellConfig.CellTypes.CardRow)
            {
                (cell as LoadoutCardRowController).Init((_cellConfigs[index] as LoadoutCardRowController.Config), this);
            }
            else
            {
                // The decks cell is initialized only once; later bindings reuse the cached
                // controller and keep its callbacks and state.
                if (_decksController == null)
                {
                    _decksController = cell as LoadoutDecksController;

                    LoadoutDecksController.Config decksConfig = (_cellConfigs[index] as LoadoutDecksController.Config);
                    decksConfig.OnActiveDeckChange = OnActiveDeckChange;
                    decksConfig.OnCardEquipped = OnCardEquipped;

                    _decksController.Init(_cellConfigs[index] as LoadoutDecksController.Config, this);
                }

                // Moving it to the last sibling makes Unity UI draw it above the other cells.
                _decksController.transform.SetAsLastSibling();
            }
        }

        public Vector2 GetCellSize(int index)
        {
            return Vector2.zero;
        }

        #endregion

        /// <summary>
        /// Steps to the next enum value and wraps to the first, e.g. COST (2) goes back to RARITY
        /// (0); this assumes the values are contiguous from zero. The rebuild keeps the current
        /// scroll offset.
        /// </summary>
        private void NextSortMode()
        {
            List<CardCollectionAdapter.SortMode> sortList = System.Enum
                .GetValues(typeof(CardCollectionAdapter.SortMode))
                .Cast<CardCollectionAdapter.SortMode>()
                .ToList();
            int index = (int)_currentSortMode + 1;
            if (index >= sortList.Count) index = 0;
            _currentSortMode = (CardCollectionAdapter.SortMode)index;

            RefreshCollection(true, _ViewScroll.content.anchoredPosition.y, true);
        }
    }
}
