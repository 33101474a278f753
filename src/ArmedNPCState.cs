/// <summary>
/// States of an armed person in a shootout (ArmedNPC). Initialize comes first: the person waits in
/// it until Init.
/// </summary>
public enum ArmedNPCState
{
	Initialize,
	Prepare,
	DrawGun,
	Aim,
	Shoot,
	Reload,
	Dead
}
