/*
 * Runs one round of five-card poker against a computer hand. Init creates the deck, both hands and
 * the calculator. DealOutCards draws five cards per side from one shared reset deck and sorts
 * them. CalculateFinalResult scores both hands and stores the outcome. The calls must come in that
 * order, since each step reads objects the one before it made. The outcome is kept in the static
 * finalResult, so other code can read it through GetFinalResult without this instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MGPoker : MonoBehaviour
{
    public enum FinalGameResult { Win, Loss, Draw }

    MGPokerDeck deck;
    MGPokerPlayer player;
    MGPokerOpponent opponent;

    MGPokerHandsCalculator calculator;
    MGPokerHandsCalculator.Result playerResult;
    MGPokerHandsCalculator.Result opponentResult;

    /// <summary>
    /// Because it is static, it outlives the instance. Before any round it holds Win, the enum's
    /// zero value, so GetFinalResult returns 1.
    /// </summary>
    public static FinalGameResult finalResult;

    public static int GetFinalResult()
    {
        // A draw counts as success: Win or Draw gives 1, and Loss gives 0.
        if (finalResult == FinalGameResult.Win || finalResult == FinalGameResult.Draw)
            return 1;
        else
            return 0;
    }

    public void Init()
    {
        deck = new MGPokerDeck();
        player = new MGPokerPlayer();
        opponent = new MGPokerOpponent();
        calculator = new MGPokerHandsCalculator();
    }

    public List<MGPokerCard> GetPlayerCards()
    {
        return player.cards;
    }

    public List<MGPokerCard> GetOpponentCards()
    {
        return opponent.cards;
    }

    public void DealOutCards()
    {
        // Both hands come from the one reset deck, so no card appears in both.
        deck.Reset();

        //draw hands
        player.cards = new List<MGPokerCard>(DrawHand());
        opponent.cards = new List<MGPokerCard>(DrawHand());

        //order cards
        player.cards = player.cards.OrderBy(s => (int)s.rank).ToList();
        opponent.cards = opponent.cards.OrderBy(s => (int)s.rank).ToList();

        print(string.Format("[Poker] Player's Hand: {0} {1} {2} {3} {4}", player.cards[0].rank + "-" + player.cards[0].suit, player.cards[1].rank + "-" + player.cards[1].suit, player.cards[2].rank + "-" + player.cards[2].suit, player.cards[3].rank + "-" + player.cards[3].suit, player.cards[4].rank + "-" + player.cards[4].suit));
        print(string.Format("[Poker] Opponent's Hand: {0} {1} {2} {3} {4}", opponent.cards[0].rank + "-" + opponent.cards[0].suit, opponent.cards[1].rank + "-" + opponent.cards[1].suit, opponent.cards[2].rank + "-" + opponent.cards[2].suit, opponent.cards[3].rank + "-" + opponent.cards[3].suit, opponent.cards[4].rank + "-" + opponent.cards[4].suit));
    }

    public void CalculateFinalResult()
    {
        playerResult = calculator.CalculateHand(player.cards);
        opponentResult = calculator.CalculateHand(opponent.cards);

        CompareResults(playerResult, opponentResult);
    }

    private void CompareResults(MGPokerHandsCalculator.Result pResult, MGPokerHandsCalculator.Result oResult)
    {
        // Equal hand categories go to the calculator's tie-break; otherwise the larger hands value
        // wins.
        if (pResult.hands == oResult.hands)
        {
            finalResult = calculator.CompareSimilarHands(pResult, oResult);
        }

        else
        {
            if (pResult.hands > oResult.hands)
            {
                finalResult = FinalGameResult.Win;
            }

            else
            {
                finalResult = FinalGameResult.Loss;
            }
        }

        print("[Poker] FinalResult: " +  finalResult.ToString() + " Player: " + pResult.hands + " Opponent: " + oResult.hands);

    }

    private List<MGPokerCard> DrawHand()
    {
        List<MGPokerCard> hand = new List<MGPokerCard>();

        for (int i = 0; i < 5; i++)
        {
            hand.Add(deck.DrawCard());
        }

        return hand;
    }
}
