/// <summary>
/// States of the policeman who fetches an arrestee (PolicemanNPC). None comes first: he waits in it
/// until the squad car sends him out.
/// </summary>
public enum PolicemanNPCState
{
	None,
	Approach,
	Return,
	Hide
}
