/*
 * Shows the end-of-game screen through a state machine whose methods named after a state with
 * _Enter, _Tick or _Exit run as that state is entered, updated and left. On first use it reads the
 * game-over table from a JSON resource into a static dictionary keyed by lower-cased name.
 * Initialize fills the title, headlines, excerpt and newspaper background for
 * Globals.GameOverReason. The screen then fades in, shows the title and, two seconds later, spins
 * the newspaper in; a demo end shows the continue button instead. EndScene starts the fade out,
 * after which control goes back to the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.Analytics;
using Prime31.StateKitLite;
using Newtonsoft.Json;

public enum GameOverStates { None, Initialize, WaitForFadeIn, ShowGameOver, ShowNewspaper, WaitForFadeOut, Finish }

public class GameOver : StateKitLite<GameOverStates> {
    /// <summary>
    /// Runtime form of one table row; each StringId field is passed to Strings.GetString together
    /// with the matching plain text field.
    /// </summary>
    private class GameOverEntry {
        public string headline1, headline2;
        public bool gameOver;
        public string text;

        public string h1StringId;
        public string h2StringId;
        public string stringId;
    }
    /// <summary>
    /// Property names match the JSON keys, which Json.NET binds by name; NAME, lower-cased, becomes
    /// the dictionary key.
    /// </summary>
    public class GameOverDBRow {
        public string NAME { get; set; }
        public bool GAMEOVER { get; set; }
        public string HEADLINE1 { get; set; }
        public string HEADLINE2 { get; set; }
        public string TEXT { get; set; }
        public string H1_STRING_ID { get; set; }
        public string H2_STRING_ID { get; set; }
        public string STRING_ID { get; set; }
    }

    /// <summary>
    /// Shared by all instances and filled only while it is still null, so a later GameOver reuses
    /// it without reading the resource again.
    /// </summary>
    private static Dictionary<string, GameOverEntry> entries = null;
    /// <summary>
    /// Maps lower-cased background child names to their objects; Initialize_Enter overwrites each
    /// name it finds, so those entries point at the current scene's backgrounds.
    /// </summary>
    private static Dictionary<string, GameObject> papers = new Dictionary<string, GameObject>();

    public TextMeshProUGUI reason;
    public GameObject DemoGroup;
    public TextMeshProUGUI gameOver;
    public Transform newspaper;
    public TextMeshProUGUI headline1;
    public TextMeshProUGUI headline2;
    public TextMeshProUGUI excerpt;
    public GameObject backgrounds;
    public GameObject contButton;
    private ScreenFader fader;

    List<GameOverDBRow> loadedEntries;

    protected override void Awake() {
        base.Awake();
        this.fader = Game.Instance.screenFader;
        this.initialState = GameOverStates.None;
    }

    void Start() {
        // The empty dictionary is assigned before the resource is read, so if the asset is missing
        // the method returns with entries empty and later instances do not load again.
        if (entries == null) {
            entries = new Dictionary<string, GameOverEntry>();
            TextAsset dataSet = Resources.Load("Beat Cop Data/GameOverDB") as TextAsset;
            if (dataSet == null) {
                Debug.LogError("[Debrief] Error loading GameOverDB JSON data"); return;
            }
            loadedEntries = JsonConvert.DeserializeObject<List<GameOverDBRow>>(dataSet.text);
            foreach (var e in loadedEntries) {
                GameOverEntry entry = new GameOverEntry();
                entry.gameOver = e.GAMEOVER;
                entry.headline1 = e.HEADLINE1;
                entry.headline2 = e.HEADLINE2;
                entry.text = e.TEXT;
                entry.stringId = e.STRING_ID;
                entry.h1StringId = e.H1_STRING_ID;
                entry.h2StringId = e.H2_STRING_ID;
                // A NAME repeated in another case overwrites the earlier row, so the last one in
                // the file wins.
                entries[e.NAME.ToLower()] = entry;
            }
        }

        // The newspaper and continue button are hidden here and stay off until ShowNewspaper_Enter
        // and EnableContinue turn them on.
        currentState = GameOverStates.Initialize;
        newspaper.gameObject.SetActive(false);
        contButton.SetActive(false);
    }

    void Initialize_Enter() {
        // Every child of backgrounds is registered by lower-cased name and hidden, so afterwards
        // at most the one picked for the reason is visible.
        foreach (Transform background in this.backgrounds.transform) {
            string name = background.name.ToLower();
            papers[name] = background.gameObject;
            papers[name].SetActive(false);
        }

        // On a demo end no text is filled and no background shown; a reason with no table entry
        // likewise leaves the texts as they were and every background hidden.
        if (Globals.EndDay != Game.EndDayReasons.DemoEnd) {
            // Entries are keyed by lower-cased name, so a reason is found in any case.
            if (entries.ContainsKey(Globals.GameOverReason.ToLower())) {
                string reason = Globals.GameOverReason.ToLower();
                Analytics.CustomEvent("Game Over", new Dictionary<string, object>() {{"Reason", reason}});
                
                // The entry's gameOver flag picks the title: true gives the M_GAME_OVER string,
                // false M_THE_END. Each text is then set and its layout marked for rebuild so the
                // new text is laid out again.
                this.gameOver.text = entries[reason].gameOver ? Strings.GetCodeString("M_GAME_OVER") : Strings.GetCodeString("M_THE_END");
                this.headline1.text = Strings.GetString(entries[reason].h1StringId, entries[reason].headline1);
                LayoutRebuilder.MarkLayoutForRebuild(headline1.rectTransform);
                this.headline2.text = Strings.GetString(entries[reason].h2StringId, entries[reason].headline2);
                LayoutRebuilder.MarkLayoutForRebuild(headline2.rectTransform);
                this.excerpt.text = Strings.GetString(entries[reason].stringId, entries[reason].text);
                LayoutRebuilder.MarkLayoutForRebuild(excerpt.rectTransform);

                // A reason in the table with no background child of that name is logged and shows
                // the go_bomb background.
                if (papers.ContainsKey(reason)) {
                    papers[reason].SetActive(true);
                }
                else {
                    Debug.LogError("[Game Over] Unknown reason: " + reason);
                    papers["go_bomb"].SetActive(true);
                }
            }
        }

        DemoGroup.SetActive(Globals.EndDay == Game.EndDayReasons.DemoEnd);

        // Leaving Initialize runs Initialize_Exit, so the fade in starts only after the texts and
        // background are set.
        this.currentState = GameOverStates.WaitForFadeIn;
    }

    void Initialize_Exit() {
        fader.FadeIn();
    }

    /// <summary>
    /// Polled every update until the fader reports fully clear.
    /// </summary>
    void WaitForFadeIn_Tick() {
        if (this.fader.IsClear())
            this.currentState = GameOverStates.ShowGameOver;
    }

    void ShowGameOver_Enter() {
        if(Globals.EndDay == Game.EndDayReasons.DemoEnd) {
            Analytics.CustomEvent("Demo End");
            contButton.SetActive(true);
        } else {
            // Invoke calls ShowNewspaper by name after two seconds; that method only switches
            // state, so the newspaper appears through ShowNewspaper_Enter.
            Invoke("ShowNewspaper", 2f);
        }
    }

    void ShowNewspaper() {
        this.currentState = GameOverStates.ShowNewspaper;
    }

    void ShowNewspaper_Enter() {
        // Hides the title's parent so the title panel and the newspaper are never shown together.
        this.gameOver.transform.parent.gameObject.SetActive(false);
        newspaper.gameObject.SetActive(true);

        // Starts at 1% scale and tweens to full size over half a second while adding 720 degrees
        // about z, two full turns, so the paper spins in.
        newspaper.localScale = new Vector3(0.01f, 0.01f, 1);
        newspaper.DOScale(new Vector3(1, 1, 1), 0.5f);
        newspaper.DORotate(new Vector3(0, 0, 720), 0.5f, RotateMode.LocalAxisAdd);

        // The button appears two seconds after the spin starts, which is 1.5 seconds after the
        // tweens end.
        Invoke("EnableContinue", 2f);

        Sounds.PostEvent("Play_Newspaper", gameObject);
    }

    void EnableContinue() {
        this.contButton.SetActive(true);
    }

    /// <summary>
    /// Stops the newspaper sound started in ShowNewspaper_Enter before fading to black.
    /// </summary>
    void WaitForFadeOut_Enter() {
        Sounds.PostEvent("Stop_Newspaper", gameObject);
        this.fader.FadeOut();
    }

    void WaitForFadeOut_Tick() {
        if (this.fader.IsBlack())
            this.currentState = GameOverStates.Finish;
    }

    /// <summary>
    /// Reached once the fader is black; switching to None leaves no state method here to run.
    /// </summary>
    void Finish_Enter() {
        Game.IsGameOver = true;
        Menus.Instance.ForceQuitToMenu();
        this.currentState = GameOverStates.None;
    }

    /// <summary>
    /// Cancels pending Invoke calls so neither ShowNewspaper nor EnableContinue can fire once the
    /// fade out has begun; calling it before the newspaper appears goes straight to the fade.
    /// </summary>
    public void EndScene() {
        CancelInvoke();
        this.currentState = GameOverStates.WaitForFadeOut;
    }
}
