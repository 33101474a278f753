/// <summary>
/// The opponent's side of the poker table.
/// </summary>
public class MGPokerOpponent : MGPokerCompetitor
{
    public MGPokerOpponent()
    {
        competitorType = CompetitorType.Opponent;
    }
}
