/*
 * Holds one AI player's cards and cycles them through a four-slot tray, a single next card and an
 * eight-slot deck queue of card IDs. Init records the cards, builds the ID lookup and calls
 * GenerateTray, which fills Deck with the non-special card IDs (shuffled with the seeded generator
 * when randomize is set), then fills Tray and sets NextCard. UseCard moves a played ID from its
 * tray slot to the back of the deck and leaves the slot null; LoadCard or Reset then fills that
 * slot from NextCard and dequeues the next one. Only the ID arrays and strings are serialized, so
 * RestoreLoadout must rebuild Cards and CardsDict after loading.
 */
namespace BELNEZA.Simulation
{
  using System;
  using System.Collections.Generic;
  using BELNEZA.Keystone;
  using UnityEngine;


  [Serializable]
  public class AICardLoadout
  {
    public const int MAX_CARD_COUNT = 8;
    public const int MAX_TRAY_COUNT = 4;


    /// <summary>
    /// Not serialized; RestoreLoadout rebuilds it from AllCardIDs and AllCardLevels.
    /// </summary>
    [NonSerialized]
    [Newtonsoft.Json.JsonIgnore]
    public List<AICardData> Cards = new List<AICardData>();

    /// <summary>
    /// Lookup by card ID used by Special, CanUseCard and GetCardFromTray; when IDs repeat, the
    /// first card added keeps the key.
    /// </summary>
    [NonSerialized]
    [Newtonsoft.Json.JsonIgnore]
    public Dictionary<string, AICardData> CardsDict = new Dictionary<string, AICardData>();

    /// <summary>
    /// Serialized record of up to MAX_CARD_COUNT cards, parallel to AllCardLevels; unused slots
    /// hold an empty ID and level 1.
    /// </summary>
    public string[] AllCardIDs = new string[MAX_CARD_COUNT];
    public int[] AllCardLevels = new int[MAX_CARD_COUNT];
    /// <summary>
    /// Queue of IDs with the front at index 0; an empty string marks a free slot.
    /// </summary>
    public string[] Deck = new string[MAX_CARD_COUNT];
    /// <summary>
    /// A null slot marks a card that was played and not yet replaced.
    /// </summary>
    public string[] Tray = new string[MAX_TRAY_COUNT];

    public string NextCard;
    public string SpecialCard;

    [Newtonsoft.Json.JsonIgnore]
    public AICardData Special => (string.IsNullOrEmpty(this.SpecialCard)) ? null : this.CardsDict[this.SpecialCard];

    /// <summary>
    /// Lists tray slots, the next card and the deck slots, each slot followed by a comma and a null
    /// slot shown as NULL.
    /// </summary>
    public string LogInfo
    {
      get
      {
        var sb = new System.Text.StringBuilder();

        sb.Append("[T: ");
        for (int i = 0; i < Tray.Length; ++i)
        {
          sb.Append(Tray[i] != null ? Tray[i] : "NULL").Append(",");
        }

        sb.Append("][N: " + (NextCard != null ? NextCard : "NULL"));

        sb.Append("][D:");
        for (int i = 0; i < Deck.Length; ++i)
        {
          sb.Append(Deck[i] != null ? Deck[i] : "NULL").Append(",");
        }

        return sb.ToString();
      }
    }

    void LogCards(string state)
    {
    }

    public void Init(List<AICardData> cards, List<AICardData> abilityCards, bool randomize = true)
    {
      // The first ability card becomes the special card; with none, SpecialCard stays empty and
      // Special returns null.
      this.SpecialCard = string.Empty;
      if (abilityCards.Count > 0)
      {
        this.SpecialCard = abilityCards[0].Model.ID;
      }

      this.Cards.AddRange(cards);
      this.Cards.AddRange(abilityCards);

      if (randomize)
      {
        // Sorting by ID gives an order that doesn't depend on the input list, so the seeded draws
        // in GenerateTray produce the same deck for the same seed.
        this.Cards.Sort((AICardData x, AICardData y) =>
        {
          return x.Model.ID.CompareTo(y.Model.ID);
        });
      }

      // Cards past index 7 are not recorded here, so RestoreLoadout cannot bring them back.
      for (int i = 0; i < this.AllCardIDs.Length; ++i)
      {
        if (this.Cards.Count > i)
        {
          this.AllCardIDs[i] = this.Cards[i].Model.ID;
          this.AllCardLevels[i] = this.Cards[i].Level;
        }
        else
        {
          this.AllCardIDs[i] = string.Empty;
          this.AllCardLevels[i] = 1;
        }
      }

      foreach (var card in this.Cards)
      {
        if (!this.CardsDict.ContainsKey(card.Model.ID))
        {
          this.CardsDict.Add(card.Model.ID, card);
        }
      }

      // Clears the queue so GenerateTray enqueues into a fully free deck.
      for (int i = 0; i < this.Deck.Length; ++i)
      {
        this.Deck[i] = string.Empty;
      }

      this.GenerateTray(randomize);
    }

    /// <summary>
    /// Looks each saved ID up through the game data provider and rebuilds Cards and CardsDict with
    /// the saved level; empty IDs are skipped. Cards is appended to, not cleared, so this fits a
    /// freshly loaded loadout.
    /// </summary>
    public void RestoreLoadout()
    {
      for (int i = 0; i < this.AllCardIDs.Length; ++i)
      {
        if (!string.IsNullOrEmpty(this.AllCardIDs[i]))
        {
          var card = new AICardData(AISystem.Instance.GameDataProvider.GetCardModel(this.AllCardIDs[i]), this.AllCardLevels[i], 0);
          this.Cards.Add(card);
          if (!this.CardsDict.ContainsKey(this.AllCardIDs[i]))
          {
            this.CardsDict.Add(this.AllCardIDs[i], card);
          }
        }
      }
    }

    /// <summary>
    /// Writes the ID into the first free slot; if all eight slots are taken, the ID is not stored.
    /// </summary>
    void EnqueueDeck(string cardId)
    {
      for (int i = 0; i < this.Deck.Length; ++i)
      {
        if (string.IsNullOrEmpty(this.Deck[i]))
        {
          this.Deck[i] = cardId;
          break;
        }
      }
    }

    /// <summary>
    /// Returns the front ID and shifts the rest forward one slot, freeing the last; when the front
    /// is free the result is an empty string.
    /// </summary>
    string DequeueDeck()
    {
      string ret = this.Deck[0];
      for (int i = 1; i < this.Deck.Length; ++i)
      {
        this.Deck[i - 1] = this.Deck[i];
      }

      this.Deck[this.Deck.Length - 1] = string.Empty;
      return ret;
    }

    /// <summary>
    /// Special cards are left out, so they never enter the tray. Example with eight non-special
    /// cards: all eight are enqueued, Tray takes the first four, NextCard the fifth, and three
    /// remain queued.
    /// </summary>
    public void GenerateTray(bool randomize = true)
    {
      List<string> deck = new List<string>();
      foreach (var card in this.Cards)
      {
        if (card.Model.CardType != (int) GameplayCommon.CardTypes.SPECIAL)
        {
          deck.Add(card.Model.ID);
        }
      }

      var size = deck.Count;
      for (int i = 0; i < size; ++i)
      {
        if (randomize)
        {
          // Each draw picks from the cards still left and removes it, so each ID is enqueued once.
          int rand = AISystem.Instance.SeededRand.Next(0, deck.Count);
          this.EnqueueDeck(deck[rand]);
          deck.RemoveAt(rand);
        }
        else
        {
          // Without randomize the cards keep their list order.
          this.EnqueueDeck(deck[i]);
        }
      }

      for (int i = 0; i < MAX_TRAY_COUNT; ++i)
      {
        if (this.Deck.Length <= 0)
        {
          break;
        }
        this.Tray[i] = this.DequeueDeck();
      }

      this.NextCard = this.DequeueDeck();
    }

    public void LoadCard()
    {
      if (this.Deck == null || this.Deck.Length <= 0 || this.Tray == null)
      {
        return;
      }

      // Only a null slot counts as free; if none is null the next card is kept and the deck is not
      // touched.
      bool found = false;
      for (int i = 0; i < this.Tray.Length; ++i)
      {
        if (this.Tray[i] == null)
        {
          this.Tray[i] = this.NextCard;
          found = true;
          break;
        }
      }

      if (!found)
      {
        LogCards("!!LoadCardERR!!");
        return;
      }

      // The front of the deck becomes the new next card.
      this.NextCard = this.DequeueDeck();
    }


    public bool CanUseCard(int selected, int mana)
    {
      if (selected < 0 || selected > this.Tray.Length - 1)
      {
        return false;
      }

      // A null or empty slot is not a key in CardsDict, so it cannot be used.
      if (string.IsNullOrEmpty(this.Tray[selected]))
      {
        return false;
      }

      // Example: a tray card with cost 4 can be used with 4 mana but not with 3.
      return this.CardsDict[this.Tray[selected]].Model.Cost <= mana;
    }

    /// <summary>
    /// Only the first tray slot with a matching ID is emptied; the ID goes to the back of the deck
    /// queue, so it comes round again after the cards already queued.
    /// </summary>
    public void UseCard(string cardID)
    {
      bool found = false;
      for (int i = 0; i < this.Tray.Length; ++i)
      {
        var tray = this.Tray[i];
        if (tray == null)
        {
          continue;
        }

        if (tray != cardID)
        {
          continue;
        }

        found = true;
        this.EnqueueDeck(Tray[i]);
        this.Tray[i] = null;
        break;
      }

      if (!found)
      {
        this.LogCards("!!" + cardID + " TRAYERR!!");
      }
    }

    /// <summary>
    /// Returns null for an index outside the tray or an empty slot; otherwise the card's data from
    /// CardsDict.
    /// </summary>
    public AICardData GetCardFromTray(int index)
    {
      if (index < 0 || index >= this.Tray.Length)
      {
        LogCards("INDEX ERR");
        return null;
      }

      if (string.IsNullOrEmpty(this.Tray[index]))
      {
        return null;
      }

      return this.CardsDict[this.Tray[index]];
    }

    // If loadout has a blank on a card, load a new card, and only load 1
    public void Reset()
    {
      for (int i = 0; i < MAX_TRAY_COUNT; ++i)
      {
        if (this.Tray[i] == null)
        {
          this.LoadCard();
          break;
        }
      }
    }
  }
}
