/*
 * Builds a standard 52-card deck and deals random cards from it without replacement. Reset
 * restores a full deck of new card objects between rounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MGPokerDeck
{
    public enum Rank { Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King, Ace }
    public enum Suit { Clubs = 1, Diamonds = 2, Hearts = 3, Spades = 4 }

    public MGPokerDeck()
    {
        initialDeck = CreateDeck();
        currentDeck = new List<MGPokerCard>(initialDeck);
        dirty = true;
    }

    public bool dirty
    {
        get;
        private set;
    }

    public List<MGPokerCard> initialDeck 
    { 
      get; 
      private set;
    }

    public List<MGPokerCard> currentDeck
    {
        get;
        private set;
    }

    public List<MGPokerCard> CreateDeck()
    {
        List<MGPokerCard> initialDeck = new List<MGPokerCard>();
        int count = 1;

        // Thirteen ranks times four suits gives 52 cards, ordered Two of Clubs, Two of Diamonds,
        // and so on up to Ace of Spades.
        foreach (MGPokerDeck.Rank rank in System.Enum.GetValues(typeof(MGPokerDeck.Rank)))
        {
            foreach (MGPokerDeck.Suit suit in System.Enum.GetValues(typeof(MGPokerDeck.Suit)))
            {
                initialDeck.Add(new MGPokerCard(rank, suit));
                count++;
            }
        }

        return initialDeck;
    }

    public MGPokerCard DrawCard()
    {
        MGPokerCard card = null;

        if (currentDeck != null && currentDeck.Count > 0)
        {
            // The integer Range excludes its max, so every remaining card is equally likely;
            // removing it keeps a card from being drawn twice.
            int index = UnityEngine.Random.Range(0, currentDeck.Count);
            card = currentDeck[index];
            currentDeck.RemoveAt(index);
        }

        // Returns null when the deck is empty or missing.
        return card;
    }

    public void Reset()
    {
        initialDeck = CreateDeck();
        currentDeck = new List<MGPokerCard>(initialDeck);
    }
}
