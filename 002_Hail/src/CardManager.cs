/*
 * Keeps the player's card list and deck data on the client and builds the views the screens read.
 * Rewards, level-ups and arena progress change the list in place. Each change broadcasts
 * ON_CARD_COLLECTION_UPDATED, ON_CARD_UPGRADED or ON_DECKS_UPDATED. Card types and release state
 * come from the cards table, and an owned card whose id has no row there is left out of every
 * typed list. Instance is set in Awake, so other code must not use it before this component wakes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;

/// <summary>
/// The player's cards and decks as the server last sent them (the envelope's "cards" and "deck"),
/// the selected deck and what it equips, and the card collection against the game data.
/// </summary>
public partial class CardManager : MonoBehaviour
{
	public static CardManager Instance { get; private set; }

	/// <summary>
	/// Null until the first UpdateCard or UpdateCardAmounts, and null again after
	/// ClearCardsAndDecks. Readers treat null as owning nothing.
	/// </summary>
	public List<UserCard> Cards { get; private set; }

	Deck _deck;
	/// <summary>
	/// Filled by StorePreviousCardIds. It starts empty, so IsNewCard is true for every id until a
	/// snapshot is taken.
	/// </summary>
	List<string> _previousCardIds = new List<string>();

	void Awake()
	{
		Instance = this;
	}

	static CardWrapper CardData
	{
		get { return GamedataManager.Instance.Gamedata.Cards; }
	}

	static CardModel Model(string id)
	{
		return CardData.GetCardModelByID(id);
	}

	static bool IsOfType(string id, GameplayCommon.CardTypes type)
	{
		CardModel model = Model(id);
		// An id with no row in the cards table is of no type.
		return model != null && model.CardType == type;
	}

	static bool IsCollectionCard(CardModel model)
	{
		// A card counts as a collection card unless it is a tower, an ability or a spawned card.
		// The model must be non-null.
		return model.CardType != GameplayCommon.CardTypes.TOWER && model.CardType != GameplayCommon.CardTypes.SPECIAL && model.CardType != GameplayCommon.CardTypes.SPANWED;
	}

	public static bool IsTower(string id)
	{
		return IsOfType(id, GameplayCommon.CardTypes.TOWER);
	}

	public static bool IsAbility(string id)
	{
		return IsOfType(id, GameplayCommon.CardTypes.SPECIAL);
	}

	public static bool IsCardNew(string id)
	{
		return NotificationsManager.Instance.GetNotificationForID(NotificationType.NEW_CARDS, id) != null;
	}

	public static void RemoveNewCardNotificationForId(string id)
	{
		NotificationsManager.Instance.RemoveNotification(NotificationType.NEW_CARDS, id);
	}

	// ---- cards ----

	public void UpdateCard(Card card)
	{
		// On the first load Cards is null, so nothing is flagged new. Later loads flag each
		// incoming id the old list lacked.
		if (Cards != null) {
			for (int i = 0; i < card.Cards.Count; i++) {
				if (GetUserCardById(card.Cards[i].ID) == null) {
					NotificationsManager.Instance.StoreNewNotification(NotificationType.NEW_CARDS, card.Cards[i].ID);
				}
			}
		}
		// The whole list is replaced; a null list from the server becomes empty so later reads
		// never see null.
		Cards = card.Cards ?? new List<UserCard>();
		GameEventsManager.Instance.BroadcastMessage("ON_CARD_COLLECTION_UPDATED");
	}

	public UserCard GetUserCardById(string id)
	{
		if (Cards == null) {
			return null;
		}
		return Cards.Find(c => c.ID == id);
	}

	/// <summary>Adds copies to owned cards; a card not owned yet joins the collection at level 1.</summary>
	public void UpdateCardAmounts(Dictionary<string, int> amounts)
	{
		if (Cards == null) {
			Cards = new List<UserCard>();
		}
		// Example: amounts {a: 3} with a already at Accumulated 2 gives 5. An unowned b with 4 is
		// added at level 1 holding 4 and is flagged new.
		foreach (var pair in amounts) {
			UserCard card = GetUserCardById(pair.Key);
			if (card == null) {
				card = new UserCard { ID = pair.Key, Level = 1, Accumulated = 0 };
				Cards.Add(card);
				NotificationsManager.Instance.StoreNewNotification(NotificationType.NEW_CARDS, pair.Key);
			}
			card.Accumulated += pair.Value;
		}
		GameEventsManager.Instance.BroadcastMessage("ON_CARD_COLLECTION_UPDATED");
	}

	public void DecrementAccumulated(string id)
	{
		UserCard card = GetUserCardById(id);
		// The count never goes below 0, and no event fires when nothing changed.
		if (card != null && card.Accumulated > 0) {
			card.Accumulated--;
			GameEventsManager.Instance.BroadcastMessage("ON_CARD_COLLECTION_UPDATED");
		}
	}

	public void LevelUpCard(UserCard card, Action<ResponseError> callback)
	{
		ClientManager.Instance.CardService.LevelUpCard(card, (err, upgraded) => {
			// On an error or a null result nothing local changes. The callback still runs, with
			// the error or null.
			if (err == null && upgraded != null) {
				// The caller's card takes its new level in place: the level-up screen reads it back.
				card.Level = upgraded.Level;
				card.Accumulated = upgraded.Accumulated;
				// Cards is used without a null check, so a level-up needs a loaded list. The list
				// entry is replaced by the server's copy.
				int index = Cards.FindIndex(c => c.ID == upgraded.ID);
				if (index >= 0) {
					Cards[index] = upgraded;
				} else {
					Cards.Add(upgraded);
				}
				GameEventsManager.Instance.BroadcastMessage("ON_CARD_UPGRADED");
			}
			if (callback != null) {
				callback(err);
			}
		});
	}

	/// <summary>Remembers the cards owned now, so that IsNewCard tells the ones a reward brings.</summary>
	public void StorePreviousCardIds()
	{
		// ConvertAll copies the ids, so later changes to Cards do not alter the snapshot.
		_previousCardIds = Cards != null ? Cards.ConvertAll(c => c.ID) : new List<string>();
	}

	public bool IsNewCard(string id)
	{
		return !_previousCardIds.Contains(id);
	}

	public bool IsCardUnlocked(string id)
	{
		return GetUserCardById(id) != null;
	}

	/// <summary>Time left until a release date (server time, in seconds).</summary>
	public TimeSpan GetTimeSpanToRelease(int availableDate)
	{
		// Subtracts the current time from the release time and clamps the result at 0. A release
		// at 1000 seen at time 940 gives 60 seconds; seen at time 1200 it gives zero.
		return TimeSpan.FromSeconds(Math.Max(0.0, availableDate - ClientManager.Instance.GetUTCTime()));
	}

	public bool IsCardReleased(string id)
	{
		CardModel model = Model(id);
		if (model == null) {
			return false;
		}
		// Any availability type other than Available and ReleaseDate counts as not released, as
		// does an id without a row.
		switch (model.AvailableDateType) {
			case CardModel.AvailableType.Available:
				return true;
			case CardModel.AvailableType.ReleaseDate:
				return GetTimeSpanToRelease((int)model.AvailableDate) <= TimeSpan.Zero;
			default:
				return false;
		}
	}

	/// <summary>Towers and abilities whose arena is reached join the collection.</summary>
	public void CheckAndUnlockTowersAndAbilitiesForLeague(int league)
	{
		if (Cards == null) {
			return;
		}
		bool added = false;
		foreach (CardModel model in CardData.Items) {
			bool towerOrAbility = model.CardType == GameplayCommon.CardTypes.TOWER || model.CardType == GameplayCommon.CardTypes.SPECIAL;
			// Hidden rows never unlock. With league 3, a tower or ability whose ArenaUnlock is 3
			// or less is added at level 1 if not yet owned.
			if (towerOrAbility && model.AvailableDateType != CardModel.AvailableType.Hidden && model.ArenaUnlock <= league && !IsCardUnlocked(model.ID)) {
				Cards.Add(new UserCard { ID = model.ID, Level = 1 });
				NotificationsManager.Instance.StoreNewNotification(model.CardType == GameplayCommon.CardTypes.TOWER ? NotificationType.NEW_TOWERS : NotificationType.NEW_ABILITIES, model.ID);
				added = true;
			}
		}
		// One broadcast covers any number of additions; none is sent when nothing was added.
		if (added) {
			GameEventsManager.Instance.BroadcastMessage("ON_CARD_COLLECTION_UPDATED");
		}
	}

	public void ClearCardsAndDecks()
	{
		// Afterwards every getter answers as if nothing were loaded. The next UpdateCard flags
		// nothing new, since Cards is null.
		Cards = null;
		_deck = null;
		_previousCardIds.Clear();
	}

	// ---- collections ----

	List<UserCard> Owned(Predicate<CardModel> match)
	{
		// Keeps the order of Cards and skips cards that have no row in the cards table.
		List<UserCard> owned = new List<UserCard>();
		if (Cards == null) {
			return owned;
		}
		for (int i = 0; i < Cards.Count; i++) {
			CardModel model = Model(Cards[i].ID);
			if (model != null && match(model)) {
				owned.Add(Cards[i]);
			}
		}
		return owned;
	}

	static List<string> AllOf(Predicate<CardModel> match)
	{
		List<string> ids = new List<string>();
		foreach (CardModel model in CardData.Items) {
			// Walks the whole cards table in order and leaves out Hidden rows. Ownership plays no
			// part here.
			if (model.AvailableDateType != CardModel.AvailableType.Hidden && match(model)) {
				ids.Add(model.ID);
			}
		}
		return ids;
	}

	List<UserCard> Unreleased(Predicate<CardModel> match)
	{
		// Visible entries not yet released, returned as new placeholder UserCards at level 1 with
		// nothing accumulated. They are not entries of Cards.
		return AllOf(match).FindAll(id => !IsCardReleased(id)).ConvertAll(id => new UserCard { ID = id, Level = 1, Accumulated = 0 });
	}

	public List<UserCard> GetCardCollection()
	{
		return Owned(IsCollectionCard);
	}

	public List<UserCard> GetTowerCollection()
	{
		return Owned(m => m.CardType == GameplayCommon.CardTypes.TOWER);
	}

	public List<UserCard> GetAbilityCollection()
	{
		return Owned(m => m.CardType == GameplayCommon.CardTypes.SPECIAL);
	}

	public List<string> GetAllCardsAvailable()
	{
		return AllOf(IsCollectionCard);
	}

	public List<string> GetAllTowersAvailable()
	{
		return AllOf(m => m.CardType == GameplayCommon.CardTypes.TOWER);
	}

	public List<string> GetAllAbilitiesAvailable()
	{
		return AllOf(m => m.CardType == GameplayCommon.CardTypes.SPECIAL);
	}

	public List<UserCard> GetUnreleasedCards()
	{
		return Unreleased(IsCollectionCard);
	}

	public List<UserCard> GetUnreleasedTowers()
	{
		return Unreleased(m => m.CardType == GameplayCommon.CardTypes.TOWER);
	}

	public List<UserCard> GetUnreleasedAbilites()
	{
		return Unreleased(m => m.CardType == GameplayCommon.CardTypes.SPECIAL);
	}

	public int GetTotalCardCollectionCount()
	{
		// Counts every non-hidden collection card, whether owned or released or not.
		return GetAllCardsAvailable().Count;
	}

	public int GetCollectedCountForCollection(List<UserCard> cards)
	{
		if (cards == null) {
			return 0;
		}
		// Counts only entries of the list passed in. For example, three cards of which one is a
		// tower gives 2.
		return cards.FindAll(c => Model(c.ID) != null && IsCollectionCard(Model(c.ID))).Count;
	}

	// ---- decks ----

	public void UpdateDeck(Deck deck)
	{
		// Null is accepted here; every deck lookup then returns null.
		_deck = deck;
		GameEventsManager.Instance.BroadcastMessage("ON_DECKS_UPDATED");
	}

	public UserDeck GetDeckById(int id)
	{
		if (_deck == null || _deck.Decks == null) {
			return null;
		}
		return _deck.Decks.Find(d => d.ID == id);
	}

	public UserDeck SelectedDeck
	{
		// Null when no deck data is loaded or when the selected id matches no deck.
		get { return _deck != null ? GetDeckById(_deck.SelectedDeck) : null; }
	}

	/// <summary>True when the selection changed.</summary>
	public bool ChangeSelectedDeck(int id)
	{
		// Changes only the local selection; CallUpdateSelectedDeck sends it to the server.
		// Selecting the current deck or an unknown id is refused.
		if (_deck == null || _deck.SelectedDeck == id || GetDeckById(id) == null) {
			return false;
		}
		_deck.SelectedDeck = id;
		return true;
	}

	/// <summary>Sends the selected deck to the server; with broadcast, the screens showing decks refresh.</summary>
	public void CallUpdateSelectedDeck(bool broadcast)
	{
		// _deck must be loaded. The request's outcome does not change any local state.
		ClientManager.Instance.CardService.UpdateUserSelectedDeck(_deck.SelectedDeck, (err) => { });
		if (broadcast) {
			GameEventsManager.Instance.BroadcastMessage("ON_DECKS_UPDATED");
		}
	}

	void SaveDecks()
	{
		// Sends the whole deck data. The screens refresh at once, without waiting for the reply.
		ClientManager.Instance.CardService.UpdateUserDecks(_deck, (err) => { });
		GameEventsManager.Instance.BroadcastMessage("ON_DECKS_UPDATED");
	}

	static void SetSlot(List<string> slots, int index, string id)
	{
		// Pads with nulls so the index exists. A two-slot list [x, y] set at index 4 becomes [x,
		// y, null, null, id]. The list must be non-null.
		while (slots.Count <= index) {
			slots.Add(null);
		}
		slots[index] = id;
	}

	public void EquipCardInDeck(int deckId, int index, string id)
	{
		// The deck id must exist, since GetDeckById's result is used directly.
		SetSlot(GetDeckById(deckId).Cards, index, id);
		SaveDecks();
	}

	public void EquipAbilityInDeck(int deckId, int index, string id)
	{
		SetSlot(GetDeckById(deckId).Abilities, index, id);
		SaveDecks();
	}

	/// <summary>The arena tower stands in both tower slots of the deck.</summary>
	public void EquipArenaTowerInBothSlots(int deckId, string id)
	{
		UserDeck deck = GetDeckById(deckId);
		// Slot 0 is the one GetEquippedArenaTower reads.
		SetSlot(deck.Towers, 0, id);
		SetSlot(deck.Towers, 1, id);
		SaveDecks();
	}

	List<UserCard> ToCards(List<string> ids)
	{
		List<UserCard> cards = new List<UserCard>();
		if (ids == null) {
			return cards;
		}
		// Keeps slot order but drops null padding and ids the player does not own, so positions
		// can shift from the deck's slots.
		for (int i = 0; i < ids.Count; i++) {
			UserCard card = GetUserCardById(ids[i]);
			if (card != null) {
				cards.Add(card);
			}
		}
		return cards;
	}

	public List<UserCard> GetEquippedCardsForDeck(int deckId)
	{
		UserDeck deck = GetDeckById(deckId);
		return ToCards(deck != null ? deck.Cards : null);
	}

	public List<UserCard> GetEquippedTowersForDeck(int deckId)
	{
		UserDeck deck = GetDeckById(deckId);
		return ToCards(deck != null ? deck.Towers : null);
	}

	public List<UserCard> GetEquippedAbilitiesForDeck(int deckId)
	{
		UserDeck deck = GetDeckById(deckId);
		return ToCards(deck != null ? deck.Abilities : null);
	}

	int SelectedId
	{
		// With no deck data GetDeckById returns null, and the equipped lists come back empty.
		get { return _deck != null ? _deck.SelectedDeck : -1; }
	}

	public List<UserCard> GetEquippedCards()
	{
		return GetEquippedCardsForDeck(SelectedId);
	}

	public List<UserCard> GetEquippedTowers()
	{
		return GetEquippedTowersForDeck(SelectedId);
	}

	public List<UserCard> GetEquippedAbilities()
	{
		return GetEquippedAbilitiesForDeck(SelectedId);
	}

	public UserCard GetEquippedArenaTower()
	{
		List<UserCard> towers = GetEquippedTowers();
		return towers.Count > 0 ? towers[0] : null;
	}

	public UserCard GetEquippedAbilityCard()
	{
		List<UserCard> abilities = GetEquippedAbilities();
		return abilities.Count > 0 ? abilities[0] : null;
	}

	public bool IsCardEquipped(string id)
	{
		UserDeck deck = SelectedDeck;
		// Checks the raw slot ids of the selected deck, so an id counts as equipped even when it
		// is not owned.
		return deck != null && ((deck.Cards != null && deck.Cards.Contains(id)) || (deck.Towers != null && deck.Towers.Contains(id)) || (deck.Abilities != null && deck.Abilities.Contains(id)));
	}
}
