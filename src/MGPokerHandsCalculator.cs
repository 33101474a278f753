using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Ranks five-card poker hands: CalculateHand names the hand and the ranks that decide a tie,
/// CompareSimilarHands settles two hands of the same kind.
/// </summary>
public class MGPokerHandsCalculator
{
    /// <summary>
    /// Declaration order runs from the weakest hand to the strongest, so hands compare by value.
    /// </summary>
    public enum Hands { HighCard, OnePair, TwoPairs, ThreeOfAKind, Straight, Flush, FullHouse, FourOfAKind, StraightFlush }

    public class Result
    {
        public Hands hands;
        /// <summary>
        /// The ranks that decide between two hands of the same kind, most significant first: the
        /// ranks of the groups, bigger groups first (the higher of two pairs first), then the
        /// kickers high to low; for a straight only its top card, Five for the ace-low wheel.
        /// </summary>
        public List<MGPokerDeck.Rank> ranks;
    }

    public Result CalculateHand(List<MGPokerCard> cards)
    {
        // Groups of equal rank, the biggest group first and equal sizes by the higher rank.
        List<IGrouping<MGPokerDeck.Rank, MGPokerCard>> groups = cards.GroupBy(c => c.rank)
            .OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key).ToList();

        Result result = new Result();
        result.ranks = groups.Select(g => g.Key).ToList();

        bool flush = cards.All(c => c.suit == cards[0].suit);
        bool straight = false;

        if (groups.Count == 5)
        {
            if (result.ranks[0] - result.ranks[4] == 4)
            {
                straight = true;
                result.ranks = new List<MGPokerDeck.Rank>() { result.ranks[0] };
            }
            else if (result.ranks[0] == MGPokerDeck.Rank.Ace && result.ranks[1] == MGPokerDeck.Rank.Five)
            {
                // A, 5, 4, 3, 2: the ace counts low and the straight is five-high.
                straight = true;
                result.ranks = new List<MGPokerDeck.Rank>() { MGPokerDeck.Rank.Five };
            }
        }

        if (straight && flush)
        {
            result.hands = Hands.StraightFlush;
        }
        else if (groups[0].Count() == 4)
        {
            result.hands = Hands.FourOfAKind;
        }
        else if (groups[0].Count() == 3 && groups[1].Count() == 2)
        {
            result.hands = Hands.FullHouse;
        }
        else if (flush)
        {
            result.hands = Hands.Flush;
        }
        else if (straight)
        {
            result.hands = Hands.Straight;
        }
        else if (groups[0].Count() == 3)
        {
            result.hands = Hands.ThreeOfAKind;
        }
        else if (groups[0].Count() == 2 && groups[1].Count() == 2)
        {
            result.hands = Hands.TwoPairs;
        }
        else if (groups[0].Count() == 2)
        {
            result.hands = Hands.OnePair;
        }
        else
        {
            result.hands = Hands.HighCard;
        }

        return result;
    }

    /// <summary>
    /// For two hands of the same kind: the first deciding rank that differs names the winner, seen
    /// from the first hand's side; with no difference the game is a draw.
    /// </summary>
    public MGPoker.FinalGameResult CompareSimilarHands(Result pResult, Result oResult)
    {
        for (int i = 0; i < pResult.ranks.Count; i++)
        {
            if (pResult.ranks[i] > oResult.ranks[i])
            {
                return MGPoker.FinalGameResult.Win;
            }
            if (pResult.ranks[i] < oResult.ranks[i])
            {
                return MGPoker.FinalGameResult.Loss;
            }
        }

        return MGPoker.FinalGameResult.Draw;
    }
}
