/*
 * Holds a competitor's card list and whether it is the player or the opponent.
 */
using System.Collections.Generic;
using UnityEngine;

public class MGPokerCompetitor
{
    public enum CompetitorType { Player, Opponent }
    public List<MGPokerCard> cards;
    public CompetitorType competitorType;
}
