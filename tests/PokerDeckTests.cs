/*
 * Checks that MGPokerDeck holds 52 distinct cards, that drawing all 52 empties it, that one more
 * draw gives null, and that Reset fills it again.
 */
using System.Linq;
using Xunit;

public class PokerDeckTests
{
    [Fact]
    public void DeckHolds52DistinctCardsAndDrawingRemovesThem()
    {
        var deck = new MGPokerDeck();
        Assert.Equal(52, deck.currentDeck.Select(c => (c.rank, c.suit)).Distinct().Count());

        var drawn = Enumerable.Range(0, 52).Select(_ => deck.DrawCard()).ToList();

        Assert.Equal(52, drawn.Select(c => (c.rank, c.suit)).Distinct().Count());
        Assert.Empty(deck.currentDeck);
        Assert.Null(deck.DrawCard());
        deck.Reset();
        Assert.Equal(52, deck.currentDeck.Count);
    }
}
