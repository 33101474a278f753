/*
 * Runs the in-game pause menu as a StateKitLite state machine over InGameMenuState. Button
 * handlers, the pause and play buttons and keys read in Update set currentState through
 * ChangeState. The methods named after each state with _Enter or _Exit then show or hide panels,
 * pause or unpause the game, and start game-level moves such as leaving to the main menu,
 * restarting the day or loading a day. Leaving and restarting first open the confirmation window
 * with accept and cancel listeners. A full-screen blocker image is raised while menus are open.
 */
using System.Collections.Generic;
using Prime31.StateKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class Menus : StateKitLite<InGameMenuState>
{
    /// <summary>
    /// Set only through EnableInGameMenu. While it is false, Escape does nothing and the pause
    /// button cannot open the top menu.
    /// </summary>
    private static bool inGameEnabled = false;
    public GameObject menuContainer;
    public GameObject topMenu;
    public GameObject optionsMenu;
    public GameObject rewindTime;
    public GameObject mobileOptionsMenu;
    public RewindTimeMenu rewindTimeMenu;

    public TextMeshProUGUI confirmationText;
    public ConfirmationWindow confirmationWindow;

    public Button pauseButton;
    public Button playButton;
    public Image blocker;

    /// <summary>
    /// True only when Options or RewindTime raised the blocker themselves. The confirmation
    /// handlers and RewindTime_Exit lower the blocker only in that case, so a blocker raised by
    /// TopMenu stays up.
    /// </summary>
    private bool disableBlocker = false;

    private static Menus _instance;

    public static void EnableInGameMenu(bool enabled)
    {
        inGameEnabled = enabled;
    }

    public InGameMenuState GetCurrentState()
    {
        return currentState;
    }

    public static Menus Instance
    {
        get { return _instance; }
        // A second assignment logs an error but still replaces the stored instance.
        private set
        {
            if (_instance != null)
            {
                Debug.LogError("[Menus] Singleton already set");
            }

            _instance = value;
        }
    }

    /// <summary>
    /// Instance is assigned before base.Awake runs. The pause and play buttons start hidden, and
    /// Initialized is made the starting state.
    /// </summary>
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        blocker.enabled = false;
        pauseButton.gameObject.SetActive(false);
        playButton.gameObject.SetActive(false);

        initialState = InGameMenuState.Initialized;
    }

    /// <summary>
    /// Writes currentState directly, and the StateKitLite base then runs the matching _Exit and
    /// _Enter methods. This is why those private methods have no callers here.
    /// </summary>
    public void ChangeState(InGameMenuState state)
    {
        currentState = state;
    }

    /// <summary>
    /// The options menu is initialised, then every panel is hidden. The container is turned off
    /// again, because HideAllMenus turns it on, before the menu settles in Hidden.
    /// </summary>
    private void Initialized_Enter()
    {
        optionsMenu.GetComponent<OptionsMenu>().Init();
        HideAllMenus();
        menuContainer.gameObject.SetActive(false);
        ChangeState(InGameMenuState.Hidden);
    }

    /// <summary>
    /// Hidden is entered before the scene is cleared, so the game is already unpaused and the
    /// container closed. Only the Notes and Story tabs are emptied, and APB is left as it is.
    /// </summary>
    private void ExitToMainMenu_Enter()
    {
        Globals.EndDay = Game.EndDayReasons.MainMenu;
        ChangeState(InGameMenuState.Hidden);
        Notebook.ForceClearTab(Notebook.Tabs.Notes);
        Notebook.ForceClearTab(Notebook.Tabs.Story);
        Globals.ClearCurrentScene();
        Analytics.CustomEvent("Exit To Main Menu");
        Game.Instance.CurrentState = GameState.MainMenu;
    }

    private void Hidden_Enter()
    {
        Game.Instance.SetPause(false, false);
        menuContainer.gameObject.SetActive(false);
        blocker.enabled = false;
    }

    /// <summary>
    /// Pauses the game and raises the blocker without setting disableBlocker, so the confirmation
    /// handlers leave this blocker up.
    /// </summary>
    private void TopMenu_Enter()
    {
        Game.Instance.SetPause(true, false);
        HideAllMenus();
        topMenu.gameObject.SetActive(true);
        blocker.enabled = true;
    }


    private void Restart_Enter()
    {

        // Each scene restarts differently. In Game the day is only flagged to end. In Briefing the
        // briefing scene is re-entered. In Debriefing the debrief scene is closed for a restart.
        if (Game.Instance.sceneManager.GetCurrentState() == GameState.Game)
        {
            Globals.EndDay = Game.EndDayReasons.Restart;
            ChangeState(InGameMenuState.Hidden);
        }
        else if (Game.Instance.sceneManager.GetCurrentState() == GameState.Briefing)
        {
            Notebook.Clear();
            BriefingNotebook.Hide();
            Globals.EndDay = Game.EndDayReasons.Restart;
            Game.Instance.sceneManager.ChangeState(GameState.None);
            Game.Instance.sceneManager.ChangeState(GameState.Briefing);
        }
        
        else if (Game.Instance.sceneManager.GetCurrentState() == GameState.Debriefing)
        {
            // The day is counted and saved when the debrief ends; ending it for a restart does
            // neither, so the briefing replays the day from its own save.
            Globals.EndDay = Game.EndDayReasons.Restart;
            Debrief.Instance.EndScene();
        }
        // This runs for every scene state, including the ones not handled above.
        Analytics.CustomEvent("Restart Day", new Dictionary<string, object>{
      { "Day", Globals.CurrentDay}
    });

        ChangeState(InGameMenuState.Hidden);
    }

    public void ContinueBtnHandler()
    {
        ChangeState(InGameMenuState.Hidden);
    }

    public void BackToMainMenu()
    {
        confirmationWindow.Show("M_CONFIRMATION_WINDOW");
        confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationBackToMainMenu);
        confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationCancel);
    }

    public void ConfirmationBackToMainMenu()
    {
        if (blocker.enabled && disableBlocker)
        {
            blocker.enabled = false;
            disableBlocker = false;
        }
        Belt.Instance.IsActive = false;
        confirmationWindow.Hide();
        ChangeState(InGameMenuState.ExitToMainMenu);
    }

    void ConfirmationCancel()
    {
        if (blocker.enabled && disableBlocker)
        {
            blocker.enabled = false;
            disableBlocker = false;
        }
        confirmationWindow.Hide();
    }

    /// <summary>
    /// Leaves the container active with every sub-panel off, so each caller switches on only the
    /// panel it needs afterwards.
    /// </summary>
    public void HideAllMenus()
    {
        menuContainer.gameObject.SetActive(true);
        topMenu.gameObject.SetActive(false);
        optionsMenu.gameObject.SetActive(false);
        rewindTime.SetActive(false);
        confirmationWindow.Hide();
    }


    public void ExitBtnHandler()
    {
        ChangeState(InGameMenuState.ExitToMainMenu);
    }

    public void OptionsBtnHandler()
    {
        ChangeState(InGameMenuState.Options);
    }

    public void RewindTimeBtnHandler()
    {
        ChangeState(InGameMenuState.RewindTime);
    }

    public void RestartDayBtnHandler()
    {
        confirmationWindow.Show("M_CONFIRMATION_WINDOW");
        confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationRestartDay);
        confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationCancel);
    }

    void ConfirmationRestartDay()
    {
        Belt.Instance.IsActive = false;
        // Hides the window by deactivating its GameObject rather than calling Hide.
        confirmationWindow.gameObject.SetActive(false);
        ChangeState(InGameMenuState.Restart);
    }

    private void Options_Enter()
    {
        HideAllMenus();
        if (!blocker.enabled)
        {
            blocker.enabled = true;
            disableBlocker = true;
        }
        optionsMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike RewindTime_Exit, this lowers the blocker whenever it is up, without checking
    /// disableBlocker, so a blocker raised by TopMenu is removed too.
    /// </summary>
    private void Options_Exit()
    {
        if (blocker.enabled)
        {
            blocker.enabled = false;
            disableBlocker = false;
        }
    }

    private void NewGame_Enter()
    {
        HideAllMenus();
    }

    private void RewindTime_Enter()
    {
        HideAllMenus();
        if (!blocker.enabled)
        {
            blocker.enabled = true;
            disableBlocker = true;
        }
        rewindTime.gameObject.SetActive(true);
        rewindTimeMenu.Init();
    }

    private void RewindTime_Exit()
    {
        if (blocker.enabled && disableBlocker)
        {
            blocker.enabled = false;
            disableBlocker = false;
        }
    }

    /// <summary>
    /// The day number and load flag are stored on Game before the state change, so they are in
    /// place when LoadDay_Enter switches the game to Briefing.
    /// </summary>
    public void LoadDay(int num)
    {
        Game.Instance.dayToLoad = num;
        Game.IsLoadGame = true;
        ChangeState(InGameMenuState.LoadDay);
    }

    private void LoadDay_Enter()
    {
        Game.Instance.CurrentState = GameState.Briefing;
        ChangeState(InGameMenuState.Hidden);
    }

    /// <summary>
    /// Leaves without confirmation. The scene is cleared only from the Game state, and in expo mode
    /// all saves are wiped and the day is reset to 1.
    /// </summary>
    public void ForceQuitToMenu()
    {
        if (Game.Instance.CurrentState == GameState.Game)
        {
            Globals.ClearCurrentScene();
        }
        if (GameSettings.ExpoMode)
        {
            Globals.ClearSavedGames();
            Globals.CurrentDay = 1;
        }

        Globals.EndDay = Game.EndDayReasons.MainMenu;
        ChangeState(InGameMenuState.Hidden);
        Game.Instance.CurrentState = GameState.MainMenu;
    }


    public void PauseButtonClicked()
    {
        // Opens only when no menu is showing (Initialized or Hidden), in-game menus are enabled,
        // the game isn't already paused, SkipTime is inactive and beatCat is false.
        if ((GetCurrentState() == InGameMenuState.Initialized
             || GetCurrentState() == InGameMenuState.Hidden)
            && inGameEnabled && !Game.IsPaused && !SkipTime.IsActive && !Game.Instance.beatCat)
        {
            ChangeState(InGameMenuState.TopMenu);
        }
    }

    public void PlayButtonClicked()
    {
        ChangeState(InGameMenuState.Hidden);
    }

    protected override void Update()
    {
        base.Update();
        // Shift+R quits to the main menu in any menu state.
        if (GlobalInput.GetKey(KeyCode.LeftShift) && GlobalInput.GetKeyDown(KeyCode.R))
        {
            ForceQuitToMenu();
        }

        // Escape toggles the menu. It opens the top menu from Initialized or Hidden while
        // unpaused; in every other case, including Options and RewindTime, it goes straight to
        // Hidden.
        if (GlobalInput.GetKeyDown(KeyCode.Escape) && inGameEnabled && !SkipTime.IsActive && !Game.Instance.beatCat)
        {
            if ((GetCurrentState() == InGameMenuState.Initialized
                 || GetCurrentState() == InGameMenuState.Hidden)
                && !Game.IsPaused)
            {
                ChangeState(InGameMenuState.TopMenu);
            }
            else
            {
                ChangeState(InGameMenuState.Hidden);
            }
        }
        // Checked every frame: the arrow cursor is shown while the menu container is active, and
        // the default cursor is restored otherwise.
        if (menuContainer.activeInHierarchy)
        {
            CustomCursor.Instance.SetLocalCursor(CustomCursor.Cursors.Arrow);
        }
        else
        {
            CustomCursor.Instance.RestoreDefaultCursor();
        }
    }
}
