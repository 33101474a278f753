/*
 * Drives the top-level flow of the game as a state machine: each GameState has Enter, Tick or Exit
 * methods that load its scene, set the camera mode and in-game menu, and reset or load game data.
 * Initialization runs on its first tick and moves to Briefing, Splash or MainMenu, and other code
 * moves between states through ChangeState. Briefing_Enter prepares a day's data, choosing
 * continue, rewind, new, load or restart from flags on Game and Globals before every path sets up
 * the day.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Prime31.StateKitLite;
using UnityEngine.Analytics;

public enum GameState { None, Initialization, Intro, Splash, MainMenu, Briefing, Game, Debriefing, GameOver, Credits }

public class GameScenesManager : StateKitLite<GameState> {
    /// <summary>
    /// Maps the ids used by LoadScene to scene names; here every value equals its key, and an id
    /// not listed is logged with nothing loaded.
    /// </summary>
    public Dictionary<string, string> scenes = new Dictionary<string, string> {
        { "intro", "intro" },
        { "splash", "splash" },
        { "menu", "menu" },
        { "precinct", "precinct" },
        { "game", "game" },
        { "debrief", "debrief" },
        { "gameover", "gameover" },
        { "credits", "credits" }
    };

    protected override void Awake() {
        base.Awake();
        initialState = GameState.None;
    }

    #region Aux methods   
    private void LoadScene(string sceneid) {
        if (scenes.ContainsKey(sceneid)) {
            Debug.Log("[Scene Manager] Loading scene: " + sceneid + " [" + scenes[sceneid] + "]");
            SceneManager.LoadScene(scenes[sceneid]);
        }
        else {
            Debug.LogError("[Scene Manager] Scene: " + sceneid + "not defined in scene set");
        }
    }

    public GameState GetCurrentState() {
        return this.currentState;
    }

    /// <summary>
    /// Assigning currentState makes the state machine run the old state's Exit method and the new
    /// state's Enter method.
    /// </summary>
    public void ChangeState(GameState state) {
        Debug.Log(string.Format("[Scene Manager] State: {0}", state));
        this.currentState = state;
    }
    #endregion

    #region States Handling

    /// <summary>
    /// Changes state on its first call, so the start-up analytics event and the mute are sent once.
    /// </summary>
    void Initialization_Tick() {
        Analytics.CustomEvent("App Started", new Dictionary<string, object>() {
            { "Version", Build.Version.VersionString }, {"ExpoMode", GameSettings.ExpoMode }, {"DemoDays", GameSettings.DemoDays } });

        if (GameSettings.MuteSounds) {
            Sounds.PostEvent("Mute_All", null);
            Debug.Log("[Scene Manager] Sounds muted");
        }


        // Custom launch settings go straight to Briefing, skipping the save list update, the
        // splash and the menu.
        if (GameSettings.CustomLaunchSettings) {
            ChangeState(GameState.Briefing);
        }
        else {
            // Update save game info
            Globals.UpdateSaveGameList();

            // ExpoMode skips the splash the same way SkipSplash does.
            if (GameSettings.SkipSplash || GameSettings.ExpoMode)
                ChangeState(GameState.MainMenu);
            else
                ChangeState(GameState.Splash);
        }
    }

    #region Splash
    void Splash_Enter() {
        Debug.Log("[Scene Manager] " + "Splash_Enter");
        this.LoadScene("splash");

        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Normal);
        Menus.EnableInGameMenu(false);
    }

    /// <summary>
    /// Polled every update until the splash screens report done.
    /// </summary>
    void Splash_Tick() {
        if (SplashScreens.Done)
            ChangeState(GameState.MainMenu);
    }
    #endregion

    #region Main Menu
    void MainMenu_Enter() {
        Debug.Log("[Scene Manager] " + "MainMenu_Enter");

        LoadScene("menu");

        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Menu);

        // Clears every flag and variable set so a game started from the menu carries nothing over
        // from an earlier run.
        Globals.ClearAllFlags();
        Globals.ClearLocalVariables();
        Globals.ClearGlobalVariables();
        Globals.ClearGameVariables();
    }
    #endregion

    #region Intro
    void Intro_Enter() {
        Debug.Log("[Scene Manager] " + "Intro_Enter");
        Analytics.CustomEvent("New Game");

        this.LoadScene("intro");

        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Normal);
        Menus.EnableInGameMenu(false);
    }
    #endregion

    #region Credits
    void Credits_Enter() {
        Debug.Log("[Scene Manager] " + "Credits_Enter");
        this.LoadScene("credits");

        Sounds.PostEvent("Stop_All", null);
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Normal);
        Menus.EnableInGameMenu(false);
    }
    #endregion

    #region Briefing
    void Briefing_Enter() {
        // Only the first set flag among continue, rewind, new and load is handled, and that flag
        // is cleared; with none set, a Restart end of day reloads, and otherwise the current data
        // is kept as it is.
        Debug.Log("[Scene Manager] " + "Briefing_Enter");

        // Continue game
        if (Game.IsContinueGame) {
            RestoreDefaultData();
            // With no save to load, play starts at day 1.
            if (Globals.LoadLastSaveGame() == null) {
                Globals.CurrentDay = 1;
            }
            Analytics.CustomEvent("Continue Game", new Dictionary<string, object>() { { "Day", Globals.CurrentDay } });
            Game.IsContinueGame = false;
        }
        // Rewind to a specific day
        else if (Game.IsRewindDay) {
            RestoreDefaultData();

            // Logged before loading, so Day From is the day being left and Day To the rewind
            // target.
            Analytics.CustomEvent("Rewind Time", new Dictionary<string, object>() { { "Day From", Globals.CurrentDay }, { "Day To", Game.RewindTimeIndex } });

            if (Globals.LoadSpecificSaveGame(Game.RewindTimeIndex) == null) {
                Globals.CurrentDay = 1;
            }
            Game.IsRewindDay = false;
        }
        // New game
        else if (Game.IsNewGame) {
            RestoreDefaultData();

            Globals.ClearSavedGames();
            Globals.CurrentDay = 1;
            Game.IsNewGame = false;
        }
        // Load game
        else if (Game.IsLoadGame) {
            // Loads over the current data without calling RestoreDefaultData first, unlike the
            // continue, rewind and new branches.
            Globals.LoadSpecificSaveGame(Game.Instance.dayToLoad);
            Game.IsLoadGame = false;
        }
        // Restore game
        else if (Globals.EndDay == Game.EndDayReasons.Restart) {
            // Restarting day 1 wipes the saves and the notebook's story tab. A later day keeps its
            // number across RestoreDefaultData and puts it back if no save loads, e.g. a restart
            // on day 4 with no save stays on day 4.
            if (Globals.CurrentDay == 1) {
                Notebook.ForceClearTab(Notebook.Tabs.Story);
                RestoreDefaultData();

                Globals.ClearSavedGames();
                Globals.CurrentDay = 1;
            }
            else {
                int day = Globals.CurrentDay;
                RestoreDefaultData();
                if (Globals.LoadLastSaveGame() == null) {
                    Globals.CurrentDay = day;
                }
            }
        }

        // Clear daily variables, set daily variables, set unlocks, etc...
        Globals.ResetDailyVariables();
        // Runs for every branch, including when no flag was set.
        DaysHandler.SetupDay();
        Notes.LoadNotes();
        Notebook.Clear();
        Sounds.PostEvent("Stop_All", null);

        // Skipping enters Game at once, so the precinct scene is never loaded and Game_Enter loads
        // the game scene instead.
        if (GameSettings.SkipBriefing) {
            Debug.Log("[Scene Manager] Skipping briefing");
            ChangeState(GameState.Game);
        }
        else {
            LoadScene("precinct");
            Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Precinct);
        }
    }

    /// <summary>
    /// Runs on any exit from Briefing, including the skip path.
    /// </summary>
    void Briefing_Exit() {
        BriefingNotebook.Hide();
    }

    /// <summary>
    /// Used by every Briefing branch except load before save data is read.
    /// </summary>
    private void RestoreDefaultData() {
        Globals.ClearAllFlags();
        Globals.ClearLocalVariables();
        Globals.ClearGlobalVariables();
        Globals.ClearGameVariables();
    }
    #endregion

    #region Game
    void Game_Enter() {
        Debug.Log("[Scene Manager] " + "Game_Enter");

        LoadScene("game");
        Sounds.PostEvent("Set_State_Exterior", null);

        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Game, GameCamera.Scenes.Game);

        // Daily flags and local variables are cleared on every entry to Game, on any day.
        Globals.ClearDailyFlags();
        Globals.ClearLocalVariables();

        // Day 1 resets the bribe count and the three achievement counters to 0 before play.
        if (Globals.CurrentDay == 1) {
            Globals.SetGlobalVariable("bribes", 0);
            Globals.SetGlobalVariable("achv_bribe", 0);
            Globals.SetGlobalVariable("achv_ticket", 0);
            Globals.SetGlobalVariable("achv_arrest", 0);
        }
    }

    void Game_Exit() {
        Debug.Log("[Scene Manager] " + "Game_Exit");

        HardwareFX.CarLightsOff();
        Globals.ActualGame = false;
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
    }
    #endregion

    #region Debriefing
    void Debriefing_Enter() {
        Debug.Log("[Scene Manager] " + "Debriefing_Enter");

        LoadScene("debrief");

        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Debriefing);
        // The only state here that enables the in-game menu; Splash, Intro and Credits disable it,
        // and the rest leave it unchanged.
        Menus.EnableInGameMenu(true);
    }
    #endregion

    #region GameOver
    void GameOver_Enter() {
        Debug.Log("[Scene Manager] " + "GameOver_Enter");

        LoadScene("gameover");

        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.GameOver);
    }
    #endregion

    #endregion
}
