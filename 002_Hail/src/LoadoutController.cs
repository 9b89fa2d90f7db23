/*
 * Builds a player's battle loadout. Ability cards are added first at their own level, then deck
 * cards at a rarity override level, or at level 1 for special cards. Matching simulation card data
 * is registered with the AI system for the player's slot, which returns the AICardLoadout that
 * tracks the tray and next card by card ID. The tray, next-card and lookup members map those IDs
 * back to CardData by searching Cards in order. UseCard and LoadCard pass straight through to the
 * loadout.
 */
using System;
using System.Collections.Generic;
using static GameplayCommon;
using BELNEZA.Simulation;
using BELNEZA.Client.Model;


public class LoadoutController
{
    public LoadoutController(HailPlayer player, List<UserCard> cards, List<UserCard> abilityCards, bool randomize = true)
    {
        Player = player;
        Cards = new List<CardData>();

        List<AICardData> ability_cards = new List<AICardData>();
        // A null ability list is treated as empty.
        if (abilityCards == null)
            abilityCards = new List<UserCard>();

        for (int i = 0; i < abilityCards.Count; i++)
        {
            AICardModel cdata = AISystem.Instance.GameDataProvider.GetCardModel(abilityCards[i].Model.ID);
            ability_cards.Add(new AICardData(cdata, abilityCards[i].Level, 0));
            Cards.Add(new CardData(abilityCards[i].Model, level: abilityCards[i].Level));
        }

        List<AICardData> deck_cards = new List<AICardData>();
        for (int i = 0; i < cards.Count; i++)
        {

            int level = cards[i].Level;
            CardModel card = BELNEZA.Client.GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(cards[i].ID);

            // Non-special cards get HailGame's override level for their rarity; special cards are
            // always registered at level 1.
            if (card.CardType != CardTypes.SPECIAL) {
                level = HailGame.Instance.GetOverrideLevelForRarity(level, (int) cards[i].Model.Rarity);
            }else{
                level = 1;
            }

            // The CardData and the simulation copy share the adjusted level.
            Cards.Add(new CardData(card, level));

            AICardModel cdata = AISystem.Instance.GameDataProvider.GetCardModel(cards[i].Model.ID);
            deck_cards.Add(new AICardData(cdata, level, 0));
        }
        CardLoadout = AISystem.Instance.AddCardsForSlot(player.Slot, deck_cards, ability_cards, randomize);
    }

    public HailPlayer Player { get; private set; }
    public List<CardData> Cards { get; private set; }
    public BELNEZA.Simulation.AICardLoadout CardLoadout;

    /// <summary>
    /// Refilled in place on each Tray read, so an array returned earlier shows the latest tray.
    /// </summary>
    private CardData[] _tray = new CardData[4];

    public CardData[] Tray
    {
        get
        {
            for (int tray_index = 0; tray_index < CardLoadout.Tray.Length; tray_index++)
            {
                for (int card_index = 0; card_index < Cards.Count; card_index++)
                {

                    // An empty loadout slot clears the matching entry.
                    if (CardLoadout.Tray[tray_index] == null)
                    {
                        _tray[tray_index] = null;
                        continue;
                    }

                    // The loop keeps going after a match, so if Cards holds the same ID twice, the
                    // later entry is used, e.g. a deck card listed after an ability card.
                    if (CardLoadout.Tray[tray_index] == Cards[card_index].Model.ID)
                    {
                        _tray[tray_index] = Cards[card_index];
                    }                        
                }
            }
            return _tray;
        }
        // Assignments through these private setters are ignored.
        private set { }
    }

    public CardData NextCard
    {
        get
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                // Returns the first card whose ID equals the loadout's next card, or null when
                // there is no next card or no card matches.
                if (CardLoadout.NextCard != null && Cards[i].Model.ID == CardLoadout.NextCard)
                    return Cards[i];
            }
            return null;
        }
        private set { }
    }

    public CardData SpecialCard
    {
        get
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                // The first card of SPECIAL type in Cards order, or null if there is none.
                if (Cards[i].Model.CardType == CardTypes.SPECIAL)
                    return Cards[i];
            }
            return null;
        }
        private set { }
    }

    public void UseCard(CardData card)
    {
        CardLoadout.UseCard( card.Model.ID );
    }

    public void LoadCard()
    {
        CardLoadout.LoadCard();
    }

    /// <summary>
    /// Out-of-range indices give null. Otherwise a new CardData is built from the gamedata model
    /// and the loadout's level for that slot, unlike Tray, which returns stored instances.
    /// </summary>
    public CardData GetCardFromTray(int index)
    {
        if ( index < 0 || index >= CardLoadout.Tray.Length ) 
            return null;
        CardModel card_model = BELNEZA.Client.GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(CardLoadout.Tray[index]);
        CardData card_data = new CardData(card_model, CardLoadout.GetCardFromTray(index).Level);
        return card_data;
    }

    public List<CardData> GetCardsEquipped()
    {
        // Returns the live list, not a copy.
        return Cards;
    }

    public CardData GetCardById(string id)
    {
        // Returns null without searching when the loadout has no player.
        if (Player == null)
            return null;

        for (int i = 0; i < Cards.Count; i++)
        {
            if (Cards[i].Model.ID.Equals(id))
                return Cards[i];
        }
        return null;
    }
}
