/// <summary>
/// States of a preacher (PreacherNPC). Initialized comes first: the preacher waits in it until
/// Init.
/// </summary>
public enum PreacherNPCStates
{
	Initialized,
	Walk,
	Stay,
	Leave,
	Done
}
