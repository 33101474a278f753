// The builders of the scenes the game loads (GameScenesManager.scenes): each makes the objects its
// code finds, wires the fields it reads and the buttons' handlers, and no more. Art is blank.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Registers one builder for each scene name and defines the splash, main menu and credits
/// builders, while the other names map to builders in GameScene and DayScenes. Each builder shown
/// makes an inactive root through Make, fills its script's fields and hooks buttons straight to
/// that script's methods. Only then does it activate the root with keep false, so the root is not
/// marked DontDestroyOnLoad.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        SceneManager.RegisterScene("splash", BuildSplash);
        SceneManager.RegisterScene("menu", BuildMenu);
        SceneManager.RegisterScene("credits", BuildCredits);
        GameScene.Register();
        // The day's scenes come here: intro, precinct, game, debrief and gameover.
        SceneManager.RegisterScene("intro", DayScenes.BuildIntro);
        SceneManager.RegisterScene("precinct", DayScenes.BuildPrecinct);
        SceneManager.RegisterScene("debrief", DayScenes.BuildDebrief);
        SceneManager.RegisterScene("gameover", DayScenes.BuildGameOver);
    }

    static void BuildSplash()
    {
        var root = Make.Root("Splash", typeof(Canvas), typeof(VideoPlayer));
        // SplashScreens gets the Video image and three clips, and the VideoPlayer sits beside it
        // on the same root.
        var splash = root.AddComponent<SplashScreens>();
        splash.playerImage = Make.Child<RawImage>("Video", root.transform);
        splash.alienwareVideo = new VideoClip("alienware", 3.0);
        splash.lanleNoVideo = new VideoClip("lanleno", 5.0);
        splash.prineFenVideo = new VideoClip("prinefen", 5.0);
        Make.Activate(false, root);
    }

    // Continue and Load start off; MainMenu turns them on when a save exists.
    static void BuildMenu()
    {
        // Every main button calls a MainMenu method directly, and the load window is a hidden
        // sibling of Main under the same root.
        var root = Make.Root("MainMenu", typeof(Canvas));
        var menu = root.AddComponent<MainMenu>();
        menu.mainMenu = Make.Child("Main", root.transform);
        var t = menu.mainMenu.transform;
        menu.continueBtn = Make.Button("Continue", t, "Continue", menu.Continue);
        menu.newGameBtn = Make.Button("NewGame", t, "New Game", menu.NewGame);
        menu.loadGameBtn = Make.Button("Load", t, "Load Game", menu.ShowRewindTime);
        menu.optionsBtn = Make.Button("Options", t, "Options", menu.ShowOptions);
        menu.creditsBtn = Make.Button("Credits", t, "Credits", menu.CreditsBtn);
        menu.quitGameBtn = Make.Button("Quit", t, "Quit", menu.Quit);
        menu.continueBtn.interactable = false;
        menu.loadGameBtn.interactable = false;

        menu.loadGameMenu = Make.Child("LoadGame", root.transform, false);
        menu.daysContainer = Make.Child("Days", menu.loadGameMenu.transform).transform;
        // There is one button for each entry of GameSettings.Days. i counts from 0 while names and
        // labels count from 1, so i = 0 gives Day1, labelled Day 1, with entry.index 0.
        // Make.Button gets null because the handler belongs to RewindTimeDay, which exists only
        // once it is added to the button.
        for (int i = 0; i < GameSettings.Days.Count; i++)
        {
            var day = Make.Button("Day" + (i + 1), menu.daysContainer, "Day " + (i + 1), null);
            var entry = day.gameObject.AddComponent<RewindTimeDay>();
            entry.index = i;
            day.onClick.AddListener(entry.OnMouseDownHandler);
        }
        menu.mainMenuBtn = Make.Button("BackToMenu", menu.loadGameMenu.transform, "Back", menu.MainMenuBtn);

        // DisplayVersion gets a UI child of its own under the menu root.
        Make.Child<DisplayVersion>("Version", root.transform);
        Make.Activate(false, root);
    }

    static void BuildCredits()
    {
        var root = Make.Root("Credits", typeof(Canvas));
        var credits = root.AddComponent<Credits>();
        // The cast holds because Make.Text builds a UI child, which always has a RectTransform.
        credits.roll = (RectTransform)Make.Text("Roll", root.transform,
            "Credits\n\nDesign\nProgramming\nArt\nMusic and sound\n\nThank you for playing!").transform;
        Make.Activate(false, root);
    }
}
