/// <summary>
/// States of the game scene's level controller (GameLevelController). None comes first: the
/// controller is in it until its Start, and Game reads the state for the pause key meanwhile.
/// </summary>
public enum GameLevelControllerState
{
	None,
	Initialize,
	WaitForFadeIn,
	PlayGame,
	WaitForFadeOut,
	Finish
}
