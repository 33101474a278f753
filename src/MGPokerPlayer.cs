/// <summary>
/// The player's side of the poker table.
/// </summary>
public class MGPokerPlayer : MGPokerCompetitor
{
    public MGPokerPlayer()
    {
        competitorType = CompetitorType.Player;
    }
}
