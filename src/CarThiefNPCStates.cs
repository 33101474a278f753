/// <summary>
/// States a car thief passes through (CarThiefNPC). Initialized comes first: the thief waits in it
/// until Init.
/// </summary>
public enum CarThiefNPCStates
{
	Initialized,
	Appear,
	Hunt,
	Attack,
	StealCar,
	PrepareToLeave,
	PrepareToFlee,
	Leave,
	Flee,
	WaitForPoliceman,
	GoToPoliceCar,
	Done
}
