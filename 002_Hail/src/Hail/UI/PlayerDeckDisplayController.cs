using System.Collections.Generic;
using BELNEZA.Client.Data;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI;
using static GameplayCommon;

namespace Hail.UI
{
	public class PlayerDeckDisplayController : UIMonoBehaviour
	{
		#region ACCESSORS

		private Transform _container { get { return _Container; } }
		public List<UICharacterCardController> Cards { get { return _cards; } }

		#endregion // ACCESSORS

		#region INSTANCE MEMBERS

		private const string AVERAGE_COST_KEY = "ID_CARD_MANAGEMENT_AVERAGECOST";
		private const string CURRENCY_TOKEN_START = "<sprite=\"currency\" index=3>";
		private const string DECK_DISPLAY_CARD_PREFAB_PATH = "Hail/Cards/DeckDisplayCardCell";

		[SerializeField] private TextMeshProUGUI _DeckName;
		[SerializeField] private TextMeshProUGUI _DeckCost;
		[SerializeField] private Transform _Container;

		private GridLayoutGroup _gridLayout;

		List<UICharacterCardController> _cards = new List<UICharacterCardController>();
		#endregion // INSTANCE MEMBERS

		#region Deck Cards

		/// <summary>
		/// Splits cards by type and forwards them to the draft layout. Only towers[1] and
		/// abilities[0] are shown, as inserted by InsertExtraCardsInSortedDeck.
		/// </summary>
		public void InitUnfiltered(List<UserCard> unfilteredCards)
		{
			if(unfilteredCards == null || unfilteredCards.Count <= 0)
			{
				if(_DeckCost != null)
					_DeckCost.text = string.Format(LocalizationManager.Instance.Localize(AVERAGE_COST_KEY), CURRENCY_TOKEN_START, 0);
				
				return;
			}
			
			List<UserCard> activeCards = new List<UserCard>();
			List<UserCard> activeTowers = new List<UserCard>();
			List<UserCard> activeAbility = new List<UserCard>();
			
			// Sort the given list in activecards, towers, abilities
			for(int i = 0; i < unfilteredCards.Count; i++)
			{
				UserCard card = unfilteredCards[i];

				if(card.Model.CardType == CardTypes.SPECIAL)
				{
					activeAbility.Add(card);
				}
				else if(card.Model.CardType == CardTypes.TOWER)
				{
					activeTowers.Add(card);
				}
				else
				{
					activeCards.Add(card);
				}
			}
			
			// Init the deck
			InitForDraftedDeck(activeCards, activeTowers, activeAbility);
		}

		private void InitForDraftedDeck(List<UserCard> cards, List<UserCard> towers, List<UserCard> abilities)
		{
			// Create a sorted array in accordance to the deckview
			UserCard[] sortedDeck = new UserCard[cards.Count];
			// This index interleaves the cards: even positions fill the first half in order, and
			// odd positions fill the second half. For 8 cards, i=0,2,4,6 map to slots 0..3 and
			// i=1,3,5,7 map to slots 4..7. With an odd count, the first half holds one extra
			// slot.
			int sortedIndex = (int)(cards.Count * 0.5f);
			for(int i = 0; i < cards.Count; i++)
			{
				int deckIdx = 0;
				
				// Even index
				if(i % 2 == 0)
				{
					deckIdx = i / 2;
				}
				else // Odd index
				{
					deckIdx = (i) + ((cards.Count + 1) / 2 - i / 2) - 1;
				}
				
				if(deckIdx >= 0 && deckIdx < sortedDeck.Length)
					sortedDeck[deckIdx] = cards[i];
			}

			List<UserCard> sortedDeckList = new List<UserCard>(sortedDeck);
			
			// If the list is longer than the fixed length, we will need to manually re-enter the card that was overriden. It goes to the
			// middle of the deck
			sortedDeckList.Reverse(0, sortedIndex);
			// Each half is reversed in place. Both calls use sortedIndex as the count, so for an
			// odd count the last element is left out of the reversal.
			sortedDeckList.Reverse(sortedIndex, sortedIndex);
			InsertExtraCardsInSortedDeck(sortedDeckList, towers, abilities);
			CreateDeckViewFromSortedUserCards(sortedDeckList, false, true);
			// The average cost uses only the regular cards. Towers and abilities are excluded.
			SetDeckCost(cards);
		}

		public void Init(List<UserCard> cards, List<UserCard> towers, List<UserCard> abilities, string deckName = "")
		{
			List<UserCard> deckCards = new List<UserCard>();

			if(cards != null)
				deckCards.AddRange(cards);

			// We have a specific way the cards are displayed, so lets sort the cards for better reference
			int sortedIndex = (int)(deckCards.Count * 0.5f);
			deckCards.Reverse(0, sortedIndex);
			deckCards.Reverse(sortedIndex, sortedIndex);
			InsertExtraCardsInSortedDeck(deckCards, towers, abilities);
			CreateDeckViewFromSortedUserCards(deckCards);
			SetDeckCost(cards);
			SetDeckName(deckName);
		}

		private void InsertExtraCardsInSortedDeck(List<UserCard> sortedDeck, List<UserCard> towers, List<UserCard> abilities)
		{
			// First tower (online base attack), should be placed with the rest of the cards, at half of the stack
			if(towers != null && towers.Count > 1)
				sortedDeck.Insert((int)(sortedDeck.Count * 0.5f),towers[1]);

			// Special ability, should be placed at the end of the stack after all the cards
			if(abilities != null && abilities.Count > 0)
				sortedDeck.Add(abilities[0]);
		}

		private void CreateDeckViewFromSortedUserCards(List<UserCard> sortedDeck, bool smallCard = true,	bool draft = false)
		{
			CreateCards(sortedDeck.Count);

			for(int i = 0; i < sortedDeck.Count; i++)
			{
				if(sortedDeck[i] == null)
					continue;

				// The card cells were just created with exactly sortedDeck.Count entries. This
				// bounds check only guards against a mismatch.
				if(i >= 0 && i < _cards.Count)
				{
					UICharacterCardController card = _cards[i];
					if(card != null)
					{
						card.Init(sortedDeck[i].ID, (int)sortedDeck[i].Level, 
							// Allow all cards, even the ones we don't have
							(cardModel) => { return true; },
							// Taxed HP only for the preview line-up
							!draft, !draft,
							smallCard
						);
					}
				}
			}
		}

		public void Init(BELNEZA.Client.Model.UserDeck deck, List<BELNEZA.Client.Model.UserCard> cards, int userLevel)
		{
			if(deck == null)
				return;

			List<string> deckCardsIds = new List<string>();
			// We have a specific way the cards are displayed, so lets sort the cards for better reference
			deckCardsIds.AddRange(deck.Cards);
			int sortedIndex = (int)(deckCardsIds.Count * 0.5f);
			deckCardsIds.Reverse(0, sortedIndex);
			deckCardsIds.Reverse(sortedIndex, sortedIndex);
			
			// First tower (online base attack), should be placed with the rest of the cards, at half of the stack
			if(deck.Towers.Count > 1)
				deckCardsIds.Insert(sortedIndex, deck.Towers[1]);
			
			// Special ability, should be placed at the end of the stack after all the cards
			if(deck.Abilities != null && deck.Abilities.Count > 0)
				deckCardsIds.Add(deck.Abilities[0]);

			CreateCards(deckCardsIds.Count);
			
			for(int i = 0; i < deckCardsIds.Count; i++)
			{
				// By default 1 level
				int level = 1;
				// Find that card in the collection to get its level
				for(int j = 0; j < cards.Count; j++)
				{
					if(cards[j].ID.Equals(deckCardsIds[i]))
					{
						// Towers and specials at level 1 or below display at the user's level.
						// Cards not found in the collection display at level 1.
						if((cards[j].Model.CardType == CardTypes.TOWER || cards[j].Model.CardType == CardTypes.SPECIAL)
							&& cards[j].Level <= 1)
						{
							level = userLevel;
						}
						else
						{
							level = (int)cards[j].Level;
						}
							
						break;
					}
				}

				if(i >= 0 && i < _cards.Count)
				{
					UICharacterCardController card = _cards[i];
					card.Init(deckCardsIds[i], level, 
						// Allow all cards, even the ones we don't have
						(cardModel) => { return true; },
						false, true
					);
				}
			}
			
			SetDeckCost(deck.Cards);
			
			// Update the text based on the deck's index. Note this only matters for player's decks, since draft decks are named by the backend under
			// the Name property
			string deckName = deck.Name;
			if(string.IsNullOrEmpty(deckName))
				deckName = string.Format(LocalizationProvider.Localize("ID_GLOBAL_DEFAULT_DECK_NAME"), (deck.ID + 1));
			SetDeckName(deckName);
		}
		#endregion //Deck Cards
		#region DRAFT FUNCTIONS

		public void InitForDraft(int totalCards)
		{
			if(_cards == null || _cards.Count <= 0)
			{
				if(_gridLayout == null)
				{
					_gridLayout = GetComponent<GridLayoutGroup>();
					
					if(_gridLayout != null)
						_gridLayout.startCorner = GridLayoutGroup.Corner.UpperLeft;
				}
				
				// No cards, so create the deck view from scratch
				for(int i = 0; i < totalCards; i++)
				{
					UICharacterCardController card = UIPrefabsManager.Load<UICharacterCardController>(DECK_DISPLAY_CARD_PREFAB_PATH);
					card.transform.SetParent(_container, false);
					_cards.Add(card);
					
					card.Init("", -1, null,
						true, true, true
					);
				}
			}
			
			if(_DeckCost != null)
				_DeckCost.text = string.Format(LocalizationManager.Instance.Localize(AVERAGE_COST_KEY), CURRENCY_TOKEN_START, 0);
		}
		
		/// <summary>
		/// On the first call, this builds empty cells and then replays every card in the current
		/// loadout recursively. After the cells exist, each call places only the single drafted
		/// card.
		/// </summary>
		public void InitDraftCard(UserCard draftCard, List<UserCard> currentLoadout, int totalCards)
		{
			// If it's the first corpus call, initialize and build the deck centered around the first cards in the list
			if(_cards == null || _cards.Count <= 0)
			{
				InitForDraft(totalCards);
				
				List<UserCard> currentLoadoutCards = new List<UserCard>();
 
				for(int i = 0; i < currentLoadout.Count; i++)
				{
					currentLoadoutCards.Add(currentLoadout[i]);
					InitDraftCard(currentLoadout[i], currentLoadoutCards, totalCards);
				}
			}

			// Update the cost of the current deck automatically
			List<UserCard> cleanCards = new List<UserCard>();
			bool hasTower = false;
			bool hasAbility = false;
			for(int i = 0; i < currentLoadout.Count; i++)
			{
				UserCard card = currentLoadout[i];
				if(card.Model.CardType == CardTypes.TOWER)
				{
					hasTower = true;
				}
				else if(card.Model.CardType == CardTypes.SPECIAL)
				{
					hasAbility = true;
				}
				else
				{
					cleanCards.Add(card);
				}
			}
			SetDeckCost(cleanCards);
			
			// Find the card index based on how these are arranged in the user loadout (towers in half-2, abilities at the last index)
			int cardIndex = 0;
			if(draftCard.Model.CardType == CardTypes.TOWER)
			{
				cardIndex = 0;
			}
			else if(draftCard.Model.CardType == CardTypes.SPECIAL)
			{
				// Tower and special cards use fixed slots: the tower takes 0 and the special takes
				// totalCards/2. Regular cards fill the remaining positions.
				cardIndex = totalCards / 2;
			}
			else
			{
				int sortedIndex = currentLoadout.Count;
				if(hasTower)
					sortedIndex--;
				if(hasAbility)
					sortedIndex--;
				
				// Two slots are reserved for the tower and the special. The regular card index is
				// clamped to the remaining capacity.
				int maxCardCount = (totalCards - 2);
				
				if(sortedIndex > maxCardCount)
					sortedIndex = maxCardCount;
				
				// We need to alternate the index of the card to be centered in the row, like in the Init() function
				// Even index
				if(sortedIndex % 2 == 0)
				{
					// Even picks go into the second half and odd picks into the first, which
					// mirrors the interleave in InitForDraftedDeck. For totalCards=10 (max 8):
					// pick 0 lands at slot 5, pick 1 at 1, pick 2 at 6, and pick 3 at 2.
					cardIndex = sortedIndex + ((maxCardCount / 2) - sortedIndex / 2);
					
					// Add one since towers already take the index at the start of the row
					cardIndex++;
				}
				else // Odd index
				{
					cardIndex = (sortedIndex) - (((sortedIndex + 1) / 2) - 1);
				}
			}
			
			// Out-of-range indices are dropped silently, so the drafted card is simply not shown.
			if(cardIndex < 0 || cardIndex >= _cards.Count)
			{
				// This could happen because of deck that have more cards than the given
				// Parameters to fit the display, are given and invalid configuration, or
				// Simply protection against other kinds of wrong. This is to stop the corpus
				// from crashing :(
				return;
			}
			
			// Show the card
			foreach(UICharacterCardController card in _cards)
			{
				card.ResetCellAnim();
			}
			
			_cards[cardIndex].InitWithIntro(draftCard.ID, (int)draftCard.Level,
				// Allow all cards, even the ones we don't have
				(cardMode) => { return true; }, false);
		}
		#endregion //DRAFT FUNCTIONS

		private void CreateCards(int count)
		{
			// Cells are rebuilt only when the count changes. When the count matches, existing
			// cells are reused and keep their old content until they are re-initialised.
			if(_cards == null || _cards.Count <= 0 || _cards.Count != count)
			{
				// Clear all the cards in the container
				for(int i = _container.childCount - 1; i >= 0; i--)
				{
					Destroy(_container.GetChild(i).gameObject);
				}
				_cards.Clear();
				
				// No cards, so create the deck view from scratch
				for(int i = 0; i < count; i++)
				{
					UICharacterCardController card = UIPrefabsManager.Load<UICharacterCardController>(DECK_DISPLAY_CARD_PREFAB_PATH);
					card.transform.SetParent(_container, false);
					_cards.Add(card);
				}
			}
		}

		private void SetDeckCostText(int cardCostTotal, int cardCount)
		{
			// If every card model is null, the count is 0 and the average is shown as 0.
			decimal averageDeckCost = cardCount > 0 ? (decimal)((float)cardCostTotal / (float)cardCount) : 0m;
			// The average is rounded to one decimal. For example, a total of 29 over 8 cards is
			// 3.625, which displays as 3.6.
			averageDeckCost = decimal.Round(averageDeckCost, 1);

			if(_DeckCost != null)
				_DeckCost.text = string.Format(LocalizationManager.Instance.Localize(AVERAGE_COST_KEY), CURRENCY_TOKEN_START, averageDeckCost.ToString());
		}

		private void SetDeckCost(List<string> cards)
		{
			if(cards == null || cards.Count <= 0)
			{
				if(_DeckCost != null)
					_DeckCost.text = string.Format(LocalizationManager.Instance.Localize(AVERAGE_COST_KEY), CURRENCY_TOKEN_START, 0);
				
				return;
			}
			
			if(_DeckCost != null)
			{
				int actualCardsCount = 0;
				int totalCost = 0;
				for(int i = 0; i < cards.Count; i++)
				{
					CardModel cardModel = GamedataProvider.Gamedata.Cards.GetCardModelByID(cards[i]);
					if(cardModel != null)
					{
						actualCardsCount++;
						totalCost += cardModel.Cost;
					}
				}

				SetDeckCostText(totalCost, actualCardsCount);
			}
		}

		private void SetDeckCost(List<UserCard> cards)
		{
			if(cards == null || cards.Count <= 0)
			{
				if(_DeckCost != null)
					_DeckCost.text = string.Format(LocalizationManager.Instance.Localize(AVERAGE_COST_KEY), CURRENCY_TOKEN_START, 0);
				
				return;
			}

			if(_DeckCost != null)
			{
				int actualCardsCount = 0;
				int totalCost = 0;
				for(int i = 0; i < cards.Count; i++)
				{
					CardModel cardModel = cards[i].Model;
					if(cardModel != null)
					{
						actualCardsCount++;
						totalCost += cardModel.Cost;
					}
				}

				SetDeckCostText(totalCost, actualCardsCount);
			}
		}

		private void SetDeckName(string name)
		{
			if(string.IsNullOrEmpty(name))
				return;
			
			if(_DeckName != null)
				_DeckName.text = name;
		}

	}
}
