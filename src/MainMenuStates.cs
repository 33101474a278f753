/// <summary>
/// States of the title menu (MainMenu). None comes first: the menu is in it before Start and after
/// Finish.
/// </summary>
public enum MainMenuStates
{
    None,
    Initialize,
    WaitForFadeIn,
    ShowMenu,
    WaitForFadeOut,
    Finish
}
