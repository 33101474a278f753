/*
 * Drives the title screen as a StateKitLite state machine: assigning currentState runs the
 * matching _Enter method, and the matching _Tick method runs each frame. Start blacks the screen,
 * enables the save-dependent buttons and enters Initialize, which moves on to a fade-in and then
 * to ShowMenu. Each button handler records a finishAction and enters WaitForFadeOut. Once the
 * screen is black, Finish_Enter turns that action into a Game state change or quits, then parks
 * the machine in None. The singleton Instance lets other code reach this menu.
 */
using Prime31.StateKitLite;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class MainMenu : StateKitLite<MainMenuStates>
{
    //singleton
    private static MainMenu _instance;
    private enum FinishActions { NewGame, ContinueGame, RewindDay, LoadGame, Credits, Quit }
    /// <summary>
    /// Set by the button handlers and read only by Finish_Enter after the fade-out.
    /// </summary>
    private FinishActions finishAction;

    //components
    //buttons
    public Button optionsBtn;
    public Button creditsBtn;
    public Button continueBtn;
    public Button newGameBtn;
    public Button quitGameBtn;
    public Button loadGameBtn;
    public Button mainMenuBtn;

    //menus
    public GameObject mainMenu;

    public GameObject loadGameMenu;
    public Transform daysContainer; //contains day buttons
    public int chosenDay;

    //save/load menu
    private Button[] dayBtns; //load menu

    //fader
    private ScreenFader fader;

    //mouse wiggle
    private Vector3 _lastMousePosition;

    /// <summary>
    /// True only when NewGame itself turned the blocker on, so the confirmation handlers switch off
    /// only a blocker this menu enabled.
    /// </summary>
    private bool disableBlocker;

    public static MainMenu Instance
    {
        get { return _instance; }
        private set
        {
            // A second instance logs an error but still replaces the stored one.
            if (_instance != null)
            {
                Debug.LogError("[MainMenu] Singleton already set");
            }
            _instance = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        // Stays None until Start sets Initialize, so EnableButtons does nothing before then.
        initialState = MainMenuStates.None;
    }

    // Use this for initialization
    void Start()
    {
        //init fader
        fader = Game.Instance.screenFader;

        fader.Black();

        //init save
        int num = Globals.UpdateSaveGameList();

        // Continue and Load are enabled here only when a save exists; ColorFix then fades their
        // labels to white.
        if (Globals.AnySaveGameExist())
        {
            continueBtn.interactable = true;
            loadGameBtn.interactable = true;

            ColorFix(continueBtn.gameObject);
            ColorFix(loadGameBtn.gameObject);
        }

        //init save/load menu
        int childCount = daysContainer.transform.childCount;

        dayBtns = new Button[childCount];

        for (int i = 0; i < childCount; i++)
        {
            dayBtns[i] = daysContainer.GetChild(i).GetComponent<Button>();
            // The first num day buttons, in child order, become clickable. For example, num 3 with
            // seven children enables buttons 0 to 2 and disables buttons 3 to 6.
            if (i < num)
            {
                dayBtns[i].interactable = true;
            }
            else
            {
                dayBtns[i].interactable = false;
            }
        }

        //initialize game
        currentState = MainMenuStates.Initialize;
    }

    public MainMenuStates GetCurrentState()
    {
        return currentState;
    }

    private void Initialize_Enter()
    {
        Debug.Log("[Main Menu] Initialization");

        //start fading in
        currentState = MainMenuStates.WaitForFadeIn;

        //expo disables
        if (GameSettings.ExpoMode)
        {
            // Initialize is entered at the end of Start, after Start enabled these buttons, so in
            // expo mode they stay off even when saves exist.
            continueBtn.interactable = false;
            loadGameBtn.interactable = false;
        }

        if (GameSettings.CustomLaunchSettings)
        {
            continueBtn.interactable = false;
            loadGameBtn.interactable = false;
        }

        Analytics.CustomEvent("Menu Started");
        Menus.EnableInGameMenu(false);
    }

    private void ColorFix(GameObject obj)
    {
        // Rebuilds the TextMeshPro labels, then fades them to white over 0.1 seconds, ignoring
        // time scale and including alpha.
        var texts = obj.GetComponentsInChildren<TMPro.TextMeshProUGUI>();

        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].ForceMeshUpdate();
            texts[i].CrossFadeColor(Color.white, 0.1f, true, true);
        }
    }

    private void WaitForFadeIn_Enter()
    {
        Debug.Log("[Main Menu] Fade in started");
        //fade in
        fader.FadeIn();
    }

    /// <summary>
    /// Polled every frame until the fader reports clear, then shows the menu.
    /// </summary>
    private void WaitForFadeIn_Tick()
    {
        //when screen is clear
        if (fader.IsClear())
        {
            //show menu
            currentState = MainMenuStates.ShowMenu;
        }
    }

    //Button Handlers -------------------------------
    public void CreditsBtn()
    {
        Debug.Log("[Main Menu] Credits");

        finishAction = FinishActions.Credits;

        //start fading
        currentState = MainMenuStates.WaitForFadeOut;
    }

    //options
    public void ShowOptions()
    {
        Menus.Instance.OptionsBtnHandler();

        // The main buttons are disabled while the options panel is open; HideOptions re-enables
        // them.
        EnableButtons(false);
    }

    public void HideOptions()
    {
        EnableButtons(true);
    }

    //rewind time
    public void ShowRewindTime()
    {
        Menus.Instance.RewindTimeBtnHandler();

        EnableButtons(false);
    }

    public void HideRewindTime()
    {
        EnableButtons(true);
    }

    //main menu

    public void MainMenuBtn()
    {
        Debug.Log("[Main Menu] Main Menu");
        HideMenus();

        mainMenu.SetActive(true);
    }

    /// <summary>
    /// The day is handed to Game at once and the load flag is set now; Finish_Enter later only
    /// switches to Briefing.
    /// </summary>
    public void DayBtnHandler(int day)
    {
        //set day to load
        Game.Instance.dayToLoad = day;
        //set load game flag
        Game.IsLoadGame = true;
        finishAction = FinishActions.LoadGame;
        //start loading game
        currentState = MainMenuStates.WaitForFadeOut;
    }

    public void Continue()
    {
        Debug.Log("[Main Menu] Continue");
        finishAction = FinishActions.ContinueGame;

        //start fading
        currentState = MainMenuStates.WaitForFadeOut;
    }

    //rewind
    public void RewindTime(int day)
    {
        Debug.Log("[Main Menu] Rewind day");

        // The rewind index is stored now, but IsRewindDay is only set in Finish_Enter after the
        // fade-out.
        Game.RewindTimeIndex = day;

        finishAction = FinishActions.RewindDay;

        //start fading
        currentState = MainMenuStates.WaitForFadeOut;
    }

    /// <summary>
    /// Hides both panels; MainMenuBtn then re-shows only the main one.
    /// </summary>
    private void HideMenus()
    {
        mainMenu.SetActive(false);
        loadGameMenu.SetActive(false);
    }

    #region NewGame
    /// <summary>
    /// With a save present, the fade-out waits on the confirmation window; with none, the new game
    /// starts fading out straight away.
    /// </summary>
    public void NewGame()
    {
        Debug.Log("[Main Menu] New Game");

        //display warning if save game exists
        if (Globals.AnySaveGameExist())
        {
            // Takes over the blocker only if nothing else had it enabled.
            if (!Menus.Instance.blocker.enabled)
            {
                //enable blocker
                Menus.Instance.blocker.enabled = true;

                //remember to disable blocker
                disableBlocker = true;
            }

            //hide ingame menu
            Menus.Instance.ChangeState(InGameMenuState.NewGame);

            // Accept proceeds to the new-game fade; cancel only closes the window and leaves the
            // menu state unchanged.
            Menus.Instance.confirmationWindow.Show("M_CONFIRMATION_NEWGAME");

            //add calbacks
            Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationAcceptHandler);
            Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationDenyHandler);
        }
        else
        {
            //call new game
            finishAction = FinishActions.NewGame;

            //start fading
            currentState = MainMenuStates.WaitForFadeOut;
        }
    }

    private void ConfirmationAcceptHandler()
    {
        // Releases the blocker only if NewGame enabled it.
        if (Menus.Instance.blocker.enabled && disableBlocker)
        {
            Menus.Instance.blocker.enabled = false;

            disableBlocker = false;
        }

        Menus.Instance.confirmationWindow.Hide();
        //Hide ingame menu
        Menus.Instance.ChangeState(InGameMenuState.Hidden);

        //start new game
        finishAction = FinishActions.NewGame;
        //start fading
        currentState = MainMenuStates.WaitForFadeOut;
    }

    private void ConfirmationDenyHandler()
    {
        // Same blocker release as the accept path, but with no state change, so the menu stays
        // open.
        if (Menus.Instance.blocker.enabled && disableBlocker)
        {
            Menus.Instance.blocker.enabled = false;

            disableBlocker = false;
        }

        Menus.Instance.confirmationWindow.Hide();
    }
    #endregion

    public void Quit()
    {
        Debug.Log("[Main Menu] Quit");

        finishAction = FinishActions.Quit;

        //start fading
        currentState = MainMenuStates.WaitForFadeOut;
    }

    private void EnableButtons(bool enabled)
    {
        // Skipped before Start enters Initialize and after Finish, when the machine sits in None.
        if (currentState == MainMenuStates.None)
            return;

        if (!enabled)
        {
            // Only these five buttons toggle, through the component's enabled flag rather than
            // interactable; Load and Main Menu are left as they are.
            continueBtn.enabled = false;
            newGameBtn.enabled = false;
            optionsBtn.enabled = false;
            quitGameBtn.enabled = false;
            creditsBtn.enabled = false;
        }
        else
        {
            continueBtn.enabled = true;
            newGameBtn.enabled = true;
            optionsBtn.enabled = true;
            quitGameBtn.enabled = true;
            creditsBtn.enabled = true;
        }
    }

    private void WaitForFadeOut_Enter()
    {
        fader.FadeOut();
    }

    /// <summary>
    /// Finish is entered only once the fader reports fully black.
    /// </summary>
    private void WaitForFadeOut_Tick()
    {
        if (fader.IsBlack())
        {
            currentState = MainMenuStates.Finish;
        }
    }

    private void Finish_Enter()
    {
        // Maps the recorded action to a Game state and sets the matching static flag for new,
        // continue and rewind; load set its flag earlier, in DayBtnHandler.
        switch (finishAction)
        {
            case FinishActions.Credits:
                //change game state to credits
                Game.Instance.CurrentState = GameState.Credits;
                break;
            case FinishActions.NewGame:
                //set statics
                Game.IsNewGame = true;
                //change game state to intro
                Game.Instance.CurrentState = GameState.Intro;
                break;
            case FinishActions.ContinueGame:
                Game.IsContinueGame = true;
                //change game state to briefing
                Game.Instance.CurrentState = GameState.Briefing;
                break;
            case FinishActions.RewindDay:
                Game.IsRewindDay = true;
                Game.Instance.CurrentState = GameState.Briefing;
                break;
            case FinishActions.LoadGame:
                Game.Instance.CurrentState = GameState.Briefing;
                break;
            case FinishActions.Quit:
                Application.Quit();
                Analytics.CustomEvent("App Exit");
                break;
        }

        // Returning to None makes EnableButtons a no-op.
        currentState = MainMenuStates.None;
    }
}
