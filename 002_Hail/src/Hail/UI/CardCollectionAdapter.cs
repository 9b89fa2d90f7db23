/*
 * Builds the ordered list of scroll-view cell configs for the card collection screen. Init first
 * rebuilds the card lists from CardManager: equipped cards, owned cards not in the deck, released
 * cards not yet unlocked, and unreleased preview cards. Each of the last three lists is then
 * sorted by the chosen mode. Next, each requested section is turned, in layout order, into header,
 * deck or card-row configs appended to one shared list. The scroll view reads that list through
 * GetConfigs. Init must run before GetConfigs, and each Init clears and refills the same list
 * instance.
 */
using Hail.UI;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Modifier;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public class CardCollectionAdapter
    {
        /// <summary>
        /// Width of a card row; every Fill method slices its card list into chunks of this size.
        /// </summary>
        private const int CARDS_PER_ROW = 4;

        /// <summary>
        /// Building blocks a caller lists in Init's layout; the order of the list is the on-screen
        /// order of the sections.
        /// </summary>
        public enum Sections
        {
            Deck_Header,
            Deck_Cards,
            Deck_Footer,

            Collection_Header,
            Collection_Cards,

            Not_Found_Header,
            Not_Found_Cards,

            Unreleased_Header,
            Unreleased_Cards
        }

        /// <summary>
        /// Primary sort key applied by SortUserCardList; the scroll view cycles through these in
        /// declaration order, so their numeric values matter.
        /// </summary>
        public enum SortMode
        {
            RARITY,
            LEAGUE,
            COST,
        }

        const string HEADER_DECKS = "Header_Deck";
        const string HEADER_SIMPLE = "Header";
        const string HEADER_COLLECTION = "Header_Collection";

        const string FOOTER_DECKS = "Footer_Deck";

        /// <summary>
        /// Replaced wholesale by the CardManager result in GetCollection, so this initial list only
        /// exists until the first Init.
        /// </summary>
        private List<UserCard> _equippedCards = new List<UserCard>(8);
        private List<UserCard> _ownedCards = new List<UserCard>();
        private List<UserCard> _notOwnedCards = new List<UserCard>();
        private List<UserCard> _previewCards = new List<UserCard>();

        /// <summary>
        /// Output of Init, returned by reference from GetConfigs; rebuilding clears it in place, so
        /// holders of the reference see the new contents.
        /// </summary>
        private List<CardCollectionScrollViewController.CellConfig> _sectionCellConfig = new List<CardCollectionScrollViewController.CellConfig>();

        /// <summary>
        /// Card lists must be filled before the sections are set up, because the Setup methods
        /// decide whether to emit headers and rows from those lists' counts.
        /// </summary>
        public void Init(List<Sections> layout, SortMode sortMode = SortMode.LEAGUE)
        {
            FillCards(sortMode);

            _sectionCellConfig.Clear();

            // Sections are appended in layout order, so a section listed twice produces its cells
            // twice.
            for (int i = 0; i < layout.Count; i++)
            {
                SetupSection (layout[i]);
            }
        }

        private void FillCards(SortMode sortMode)
        {
            _equippedCards.Clear();
            _ownedCards.Clear();
            _notOwnedCards.Clear();
            _previewCards.Clear();

            GetCollection(sortMode);
        }

        /// <summary>
        /// Owned cards are the collection minus anything equipped in the selected deck, so a card
        /// never shows both in the deck and in the collection grid.
        /// </summary>
        private void GetCollection(SortMode sortMode)
        {
            _equippedCards = CardManager.Instance.GetEquippedCards();

            var cardList = CardManager.Instance.GetCardCollection();
            for (int i = 0; i < cardList.Count; i++)
            {
                string ID = cardList[i].ID;

                if (!CardManager.Instance.IsCardEquipped(ID))
                {
                    _ownedCards.Add(cardList[i]);
                }
            }
            SortUserCardList(_ownedCards, sortMode);

            // A card counts as "not found" only if it is released but not unlocked; unreleased
            // cards are left to the preview list instead.
            var cardAll = CardManager.Instance.GetAllCardsAvailable();
            for (int i = 0; i < cardAll.Count; i++)
            {
                if (!CardManager.Instance.IsCardUnlocked(cardAll[i]) && CardManager.Instance.IsCardReleased(cardAll[i]))
                {
                    // Synthesized entry for a card the player does not have, with zero progress
                    // and level 1, so the row cells can render it like an owned card.
                    UserCard card = new UserCard();
                    card.ID = cardAll[i];
                    card.Accumulated = 0;
                    card.Level = 1;
                    _notOwnedCards.Add(card);
                }
            }
            SortUserCardList(_notOwnedCards, sortMode);

            _previewCards = CardManager.Instance.GetUnreleasedCards();
            SortUserCardList(_previewCards, sortMode, false);
        }

        /// <summary>
        /// Sorts in place, ascending, using a chain of tie-breakers that depends on the mode.
        /// Example in LEAGUE mode: two cards with equal ArenaUnlock and Rarity are ordered by Cost,
        /// and if that also ties, by localized name.
        /// </summary>
        private void SortUserCardList(List<UserCard> cardList, SortMode sortMode, bool reverse = true)
        {
            cardList.Sort((a, b) =>
            {
                switch (sortMode)
                {
                    // Cheapest cards come first, then lower rarity, then earlier arena unlock.
                    case SortMode.COST:
                        {
                            int compareValue = a.Model.Cost.CompareTo(b.Model.Cost);
                            if (compareValue == 0)
                            {
                                compareValue = a.Model.Rarity.CompareTo(b.Model.Rarity);
                                if (compareValue == 0)
                                {
                                    compareValue = a.Model.ArenaUnlock.CompareTo(b.Model.ArenaUnlock);
                                }
                            }
                            return compareValue;
                        }

                    // The only mode whose final tie-breaker is the localized name; the other modes
                    // leave full ties to List.Sort.
                    case SortMode.LEAGUE:
                        {
                            int compareValue = a.Model.ArenaUnlock.CompareTo(b.Model.ArenaUnlock);
                            if (compareValue == 0)
                            {
                                compareValue = a.Model.Rarity.CompareTo(b.Model.Rarity);
                                if (compareValue == 0)
                                {
                                    compareValue = a.Model.Cost.CompareTo(b.Model.Cost);
                                    if (compareValue == 0)
                                    {
                                        compareValue = a.Model.GetLocalizedName().CompareTo(b.Model.GetLocalizedName());
                                    }
                                }
                            }
                            return compareValue;
                        }

                    case SortMode.RARITY:
                        {
                            int compareValue = a.Model.Rarity.CompareTo(b.Model.Rarity);
                            if (compareValue == 0)
                            {
                                compareValue = a.Model.ArenaUnlock.CompareTo(b.Model.ArenaUnlock);
                                if (compareValue == 0)
                                {
                                    compareValue = a.Model.Cost.CompareTo(b.Model.Cost);
                                }
                            }
                            return compareValue;
                        }

                    default:
                        return a.Model.ArenaUnlock.CompareTo(b.Model.ArenaUnlock);
                }
            });
        }

        public List<CardCollectionScrollViewController.CellConfig> GetConfigs()
        {
            return _sectionCellConfig;
        }


        /// <summary>
        /// Dispatches one layout entry to the method that appends that section's cells to
        /// _sectionCellConfig.
        /// </summary>
        void SetupSection(Sections section)
        {
            switch (section)
            {
                case Sections.Deck_Header:
                    SetupDeckHeader();
                    break;

                case Sections.Deck_Cards:
                    SetupDeckCards();
                    break;

                case Sections.Deck_Footer:
                    SetupDeckFooter();
                    break;

                case Sections.Collection_Header:
                    SetupCollectionHeader();
                    break;

                case Sections.Collection_Cards:
                    SetupCollectionCards();
                    break;

                case Sections.Not_Found_Header:
                    SetupNotFoundHeader();
                    break;

                case Sections.Not_Found_Cards:
                    SetupNotFoundCards();
                    break;

                case Sections.Unreleased_Header:
                    SetupUnreleasedHeader();
                    break;

                case Sections.Unreleased_Cards:
                    SetupUnreleasedCards();
                    break;
            }
        }

        void SetupDeckHeader()
        {
        }

        /// <summary>
        /// Adds the single decks cell; the scroll view recognizes it by its cell type and builds
        /// the deck UI from it.
        /// </summary>
        void SetupDeckCards()
        {
            var headerConfig = new LoadoutDecksController.Config();
            _sectionCellConfig.Add(headerConfig);
        }

        void SetupDeckFooter()
        {
        }

        /// <summary>
        /// The collection header is added even when there are no owned cards, unlike the not-found
        /// and coming-soon headers below.
        /// </summary>
        void SetupCollectionHeader()
        {
            _sectionCellConfig.Add(new LoadoutHeaderController.Config("ID_CARD_COLLECTION_TITLE", "Hail/3.0_DeckManagement/Header_Collection"));
        }

        void SetupCollectionCards()
        {
            if (_ownedCards == null || _ownedCards.Count <= 0) { return; }
            FillOwned();
        }

        /// <summary>
        /// The header is skipped when the list is empty, so an empty section leaves no orphan
        /// title.
        /// </summary>
        void SetupNotFoundHeader()
        {
            if (_notOwnedCards == null || _notOwnedCards.Count <= 0) { return; }
            _sectionCellConfig.Add(new LoadoutHeaderController.Config("ID_CARD_COLLECTION_NOT_FOUND_HEADER", "Hail/3.0_DeckManagement/Header"));
        }

        void SetupNotFoundCards()
        {
            if (_notOwnedCards == null || _notOwnedCards.Count <= 0) { return; }
            FillNotOwned();
        }

        void SetupUnreleasedHeader()
        {
            if (_previewCards == null || _previewCards.Count <= 0) { return; }
            _sectionCellConfig.Add(new LoadoutHeaderController.Config("ID_CARD_COLLECTION_COMING_SOON_HEADER", "Hail/3.0_DeckManagement/Header"));
        }

        void SetupUnreleasedCards()
        {
            if (_previewCards == null || _previewCards.Count <= 0) { return; }
            FillUnreleased();
        }

        /// <summary>
        /// Chunks the cards into rows of CARDS_PER_ROW. Example: 10 cards give CeilToInt(2.5) = 3
        /// rows holding 4, 4 and 2 cards. IndexInList records the row's position in the final cell
        /// list.
        /// </summary>
        private void FillDeck()
        {
            int rows = Mathf.CeilToInt(_equippedCards.Count / (float)(CARDS_PER_ROW));
            for (int i = 0; i < rows; ++i)
            {
                LoadoutCardRowController.Config rowConfig = new LoadoutCardRowController.Config();
                for (int j = 0; j < CARDS_PER_ROW; ++j)
                {
                    int index = (i * CARDS_PER_ROW) + j;
                    if (index >= _equippedCards.Count) { break; }
                    rowConfig.CardConfigs.Add(_equippedCards[index]);
                }
                rowConfig.IndexInList = _sectionCellConfig.Count;
                _sectionCellConfig.Add(rowConfig);
            }
        }

        /// <summary>
        /// Same chunking as the other Fill methods. IndexInList is the list count before this row
        /// is added, so it equals the row's index in _sectionCellConfig.
        /// </summary>
        private void FillOwned()
        {
            int rows = Mathf.CeilToInt(_ownedCards.Count / (float)(CARDS_PER_ROW));
            for (int i = 0; i < rows; ++i)
            {
                LoadoutCardRowController.Config rowConfig = new LoadoutCardRowController.Config();
                for (int j = 0; j < CARDS_PER_ROW; ++j)
                {
                    int index = (i * CARDS_PER_ROW) + j;
                    // The break stops the last, partial row from indexing past the end of the
                    // list.
                    if (index >= _ownedCards.Count) { break; }
                    rowConfig.IndexInList = _sectionCellConfig.Count;
                    rowConfig.CardConfigs.Add(_ownedCards[index]);
                }
                _sectionCellConfig.Add(rowConfig);
            }
        }

        private void FillNotOwned()
        {
            int rows = Mathf.CeilToInt(_notOwnedCards.Count / (float)(CARDS_PER_ROW));
            for (int i = 0; i < rows; ++i)
            {
                LoadoutCardRowController.Config rowConfig = new LoadoutCardRowController.Config();
                for (int j = 0; j < CARDS_PER_ROW; ++j)
                {
                    int index = (i * CARDS_PER_ROW) + j;
                    if (index >= _notOwnedCards.Count) { break; }
                    rowConfig.CardConfigs.Add(_notOwnedCards[index]);
                }
                rowConfig.IndexInList = _sectionCellConfig.Count;
                _sectionCellConfig.Add(rowConfig);
            }
        }

        private void FillUnreleased()
        {
            int rows = Mathf.CeilToInt(_previewCards.Count / (float)(CARDS_PER_ROW));
            for (int i = 0; i < rows; ++i)
            {
                LoadoutCardRowController.Config rowConfig = new LoadoutCardRowController.Config();
                for (int j = 0; j < CARDS_PER_ROW; ++j)
                {
                    int index = (i * CARDS_PER_ROW) + j;
                    if (index >= _previewCards.Count) { break; }
                    rowConfig.CardConfigs.Add(_previewCards[index]);
                }
                rowConfig.IndexInList = _sectionCellConfig.Count;
                _sectionCellConfig.Add(rowConfig);
            }
        }

        /// <summary>
        /// Writes the card into the given slot of the currently selected deck; callers must rebuild
        /// the lists afterwards, because the owned/equipped split is only computed in Init.
        /// </summary>
        public void EquipCardAtIndex (int index, UserCard card)
        {
            CardManager.Instance.EquipCardInDeck(CardManager.Instance.SelectedDeck.ID, index, card.ID);
        }
    }
}
