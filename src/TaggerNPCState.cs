/// <summary>
/// States a tagger passes through (TaggerNPC). None comes first: the tagger waits in it until Init.
/// </summary>
public enum TaggerNPCState
{
    None,
    FindWall,
    Paint,
    Leave,
    Flee,
    WaitForPoliceman,
    GoToPoliceCar,
    Done
}
