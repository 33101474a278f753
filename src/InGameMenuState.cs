/// <summary>
/// States of the pause menu (Menus). Initialized comes first: the menu starts in it and moves on to
/// Hidden at once.
/// </summary>
public enum InGameMenuState
{
    Initialized,
    Hidden,
    TopMenu,
    Options,
    Restart,
    NewGame,
    RewindTime,
    LoadDay,
    ExitToMainMenu
}
