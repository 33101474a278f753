/*
 * Pairs one rank with one suit; the deck creates these.
 */
using UnityEngine;

public class MGPokerCard
{
    public MGPokerDeck.Rank rank;
    public MGPokerDeck.Suit suit;

    public MGPokerCard(MGPokerDeck.Rank rank, MGPokerDeck.Suit suit)
    {
        this.rank = rank;
        this.suit = suit;
    }

}
