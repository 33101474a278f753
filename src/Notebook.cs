/*
 * Runs the in-game notebook with four tabs, APB, Notes, Stats and Story. The entry lists are
 * static and keyed by tab; Stats has no list and is drawn from Globals instead. AddEntry,
 * DoneEntry and AutoDone take entries from Notes.GetEntry, mark them unseen, recount unseen
 * entries and set the per-tab markers, blink the belt and redraw the open tab. Show activates the
 * panel on the most recently changed tab or the last open one, and slows time to 0.1. Hide
 * restores time to 1 and returns pooled rows. Drawing a tab spawns pooled rows into contents and
 * marks the shown entries seen.
 */
using PathologicalGames;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Notebook : MonoBehaviour {

    private static Notebook _instance;
    public Button[] buttons;
    public GameObject[] tabs;
    public GameObject[] unseen;
    public TextMeshProUGUI title;
    public TextMeshProUGUI statsText;
    public Slider[] sliders;
    public TextMeshProUGUI[] standingsTexts;
    public TextMeshProUGUI[] factionAndValue;
    /// <summary>
    /// Picked by value / 30 + 3, with C# integer division truncating toward zero. For example, 45
    /// gives index 4 (M_STANDING_GOOD), -45 gives index 2, and -29..29 gives index 3. The index
    /// stays within these seven names only for values from -119 to 119.
    /// </summary>
    private string[] standingTexts = new string[]{"M_STANDING_VERY_BAD", "M_STANDING_BAD","M_STANDING_TROUBLING", "M_STANDING_NEUTRAL", "M_STANDING_GOOD", "M_STANDING_VERY_GOOD", "M_STANDING_EXCELLENT"};
    public GameObject scrollPanel;
    public Transform contents;
    public Scrollbar scrollbar;

    /// <summary>
    /// Indexed by (int)Tabs. The Stats slot is never set true because Stats has no entry list.
    /// </summary>
    private static bool[] unseenTabs = new bool[4];

    /// <summary>
    /// Total unseen entries across APB, Notes and Story. Open uses it to decide which tab to show.
    /// </summary>
    public static int unseenCount;

    public enum Tabs { APB, Notes, Stats, Story }


    /// <summary>
    /// Entry does not override Equals, so the Contains checks compare references. Finding
    /// duplicates therefore relies on Notes.GetEntry returning the same instance for a name.
    /// </summary>
    public class Entry
    {
        public string name;
        public Tabs target;
        public bool unseen;
        public bool done;
        public bool keep;
        public string text;
        public List<string> conditions;
        public string stringID;
    }

    /// <summary>
    /// There is no Stats key, so entries[Tabs.Stats] would throw. Callers loop over allTabs or use
    /// openTab != (int) Tabs.Stats.
    /// </summary>
    public static Dictionary<Tabs, List<Entry>> entries = new Dictionary<Tabs, List<Entry>>
    {
        { Tabs.APB, new List<Entry>() },
        { Tabs.Notes, new List<Entry>() },
        { Tabs.Story, new List<Entry>() }
    };

    /// <summary>
    /// Invoked with each newly added entry after it is stored and before the unseen count is
    /// recomputed.
    /// </summary>
    public static Action<Entry> OnAdd;

    /// <summary>
    /// Indexed by the same tab number that Switch uses for tabs and buttons.
    /// </summary>
    private static string[] titles = new string[] { "M_TAB_APB", "M_TAB_NOTES", "M_TAB_STATS", "M_TAB_STORY"};

    private static Tabs lastUpdated;
    private static Tabs lastOpen;

    /// <summary>
    /// Index of the shown tab, or tabs.Length while the notebook is closed. No real tab equals that
    /// value, so Switch never returns early when the notebook reopens.
    /// </summary>
    private static int openTab;
    /// <summary>
    /// The tabs that own entry lists; Stats is left out because entries has no key for it.
    /// </summary>
    private static Tabs[] allTabs = new[] { Tabs.APB, Tabs.Notes, Tabs.Story };


    public static Notebook Instance
    {
        get { return _instance; }
        private set
        {
            if (_instance != null)
            {
                Debug.LogError("[Notebook] Singleton already set");
            }

            _instance = value;
        }
    }

    /// <summary>
    /// Starts hidden, with APB as both remembered tabs. The static entries and unseenTabs keep
    /// whatever they already held.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        lastUpdated = Tabs.APB;
        lastOpen = Tabs.APB;
        openTab = Instance.tabs.Length;
        gameObject.SetActive(false);
        unseenCount = 0;
    }

    /// <summary>
    /// Shows the tab with the newest change while anything is unseen, otherwise the tab that was
    /// open when the notebook last closed.
    /// </summary>
    public void Open()
    {
        if (unseenCount > 0)
        {
            Show(lastUpdated);
        }
        else
        {
            Show(lastOpen);
        }
    }

    public void Close()
    {
        Hide();
    }

    /// <summary>
    /// Assumes buttons has at least as many elements as tabs, since both are indexed by i.
    /// </summary>
    public void Switch(int tab)
    {
        if (tab == openTab) { return; }
        
        Instance.title.text = Strings.GetCodeString(titles[tab]);

        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].SetActive(i == tab);
            buttons[i].interactable = i != tab;
            if (i == tab)
            {
                openTab = i;
            }
        }
        // Refresh runs after openTab is updated so it draws the new tab. The scrollbar is then
        // reset to 1 and the canvases rebuilt so the new rows are laid out at once.
        Refresh();
        scrollbar.value = 1f;
        Canvas.ForceUpdateCanvases();
    }

    public static void Show(Tabs tab)
    {
        if (Instance == null) { return; }

        if (!Instance.gameObject.activeInHierarchy)
        {
            Debug.Log("[Notebook] Show notebook");
            Instance.gameObject.SetActive(true);
            // The panel is activated before Switch because Refresh draws nothing while the
            // notebook is inactive.
            Instance.Switch((int) tab);
            Game.Instance.TimeScale = 0.1f;
        }
    }

    public static void Hide()
    {
        if (Instance == null) { return; }

        if (Instance.gameObject.activeInHierarchy)
        {
            Game.Instance.TimeScale = 1f;
            Debug.Log("[Notebook] Hide notebook");
            // Pooled rows are returned before the object is disabled. The open tab is remembered
            // as lastOpen, and openTab goes back to the closed value.
            Instance.ClearContents();
            Instance.gameObject.SetActive(false);
            lastOpen = (Tabs) openTab;
            openTab = Instance.tabs.Length;
        }
    }

    /// <summary>
    /// Unknown names and entries already in their tab are ignored. A new entry starts unseen and
    /// not done, and its tab becomes the one Open goes to. Refresh and Belt.Instance are used
    /// without null checks, so both must exist.
    /// </summary>
    public static void AddEntry(string name)
    {
        Entry entry = Notes.GetEntry(name);
        if (entry == null) { return; }

        if (!entries[entry.target].Contains(entry))
        {
            Debug.LogFormat("[Notebook] Adding entry: {0} to tab: {1}", name, entry.target);
            entry.unseen = true;
            entry.done = false;
            entries[entry.target].Add(entry);
            lastUpdated = entry.target;
            if (OnAdd != null) { OnAdd(entry); }
            UpdateUnseenCount();
            Belt.Instance.Blink(Belt.BeltElement.Notebook);
            Refresh();
        }
    }

    /// <summary>
    /// Acts only on entries already added. Marking one done also makes it unseen again, so it is
    /// drawn once more, struck through, before DisplayNotes drops it.
    /// </summary>
    public static void DoneEntry(string name)
    {
        Entry entry = Notes.GetEntry(name);
        if (entry == null) { return; }

        if (entries[entry.target].Contains(entry))
        {
            Debug.LogFormat("[Notebook] Marking entry: {0} done in tab: {1}", name, entry.target);
            entry.unseen = true;
            entry.done = true;
            lastUpdated = entry.target;
            UpdateUnseenCount();
            Belt.Instance.Blink(Belt.BeltElement.Notebook);
            Refresh();
        }
    }

    /// <summary>
    /// Recounts from the flags instead of adjusting the running count. The marker loop reuses the
    /// tab number as the index into unseenTabs, so unseen must hold no more than four objects.
    /// </summary>
    private static void UpdateUnseenCount()
    {
        int count = 0;
        for (int i = 0; i < allTabs.Length; i++)
        {
            Tabs tab = allTabs[i];
            unseenTabs[(int) tab] = false;
            foreach (Entry entry in entries[tab])
            {
                if (entry.unseen)
                {
                    count++;
                    unseenTabs[(int) tab] = true;
                }
            }
        }
        unseenCount = count;
        for (int i = 0; i < Instance.unseen.Length; i++)
        {
            Instance.unseen[i].SetActive(unseenTabs[i]);
        }
    }

    /// <summary>
    /// Redraws only while the Stats tab is on screen.
    /// </summary>
    public static void StatsUpdated()
    {
        if (Instance.gameObject.activeInHierarchy && openTab == (int) Tabs.Stats)
        {
            Instance.DisplayStats();
        }
    }

    private void DisplayStats()
    {
        // Stats use their own texts, so any list rows are returned and the scroll panel is hidden.
        if (scrollPanel.gameObject.activeInHierarchy)
        {
            ClearContents();
            scrollPanel.gameObject.SetActive(false);
        }

        statsText.text = string.Empty;
        statsText.text += string.Format(Strings.GetCodeString("M_STATS_DAY"), Globals.CurrentDay) + Environment.NewLine;
        statsText.text += string.Format(Strings.GetCodeString("M_STATS_MONEY"), Globals.Money) + Environment.NewLine;
        statsText.text += string.Format(Strings.GetCodeString("M_STATS_STAMINA"), Globals.Stamina) + Environment.NewLine;

        // People gets only a text; its thresholds are in GetPeopleStandingsText.
        standingsTexts[1].text = GetPeopleStandingsText();
        // Each faction has two sliders: the positive one gets the value and the negative one its
        // magnitude, with the other set to 0. For example, Police 20 gives sliders[0] 20 and
        // sliders[4] 0, while -20 gives 0 and 20.
        sliders[0].value = Globals.Police >= 0 ? Globals.Police : 0;
        sliders[4].value = Globals.Police < 0 ? Mathf.Abs(Globals.Police) : 0;
        // The custom format adds the sign, so 12 shows as +12, -7 as -7 and 0 as 0, each after a
        // space.
        factionAndValue[0].text = Strings.GetCodeString("M_STATS_POLICE") + string.Format(" {0:+#;-#;0}", Globals.Police);
        standingsTexts[0].text = Strings.GetCodeString(standingTexts[Globals.Police / 30 + 3]);
        sliders[2].value = Globals.Mafia >= 0 ? Globals.Mafia : 0;
        sliders[6].value = Globals.Mafia < 0 ? Mathf.Abs(Globals.Mafia) : 0;
        factionAndValue[2].text = Strings.GetCodeString("M_STATS_MAFIA") + string.Format(" {0:+#;-#;0}", Globals.Mafia);
        standingsTexts[2].text = Strings.GetCodeString(standingTexts[Globals.Mafia / 30 + 3]);
        sliders[3].value = Globals.Gang >= 0 ? Globals.Gang : 0;
        sliders[7].value = Globals.Gang < 0 ? Mathf.Abs(Globals.Gang) : 0;
        factionAndValue[3].text = Strings.GetCodeString("M_STATS_GANG") + string.Format(" {0:+#;-#;0}", Globals.Gang);
        standingsTexts[3].text = Strings.GetCodeString(standingTexts[Globals.Gang / 30 + 3]);
    }

    string GetPeopleStandingsText()
    {
        string standing = Strings.GetCodeString("M_PEOPLE_NEUTRAL");

        // Both limits are inclusive: 25 reads as liked, -25 as disliked, and anything between as
        // neutral.
        if (Globals.People >= 25)
        {
            standing = Strings.GetCodeString("M_PEOPLE_LIKE");
        }
        else if (Globals.People <= -25)
        {
            standing = Strings.GetCodeString("M_PEOPLE_DISLIKE");
        }

        return standing;
    }

    /// <summary>
    /// Does nothing while the notebook is hidden. Instance is used without a null check.
    /// </summary>
    public static void Refresh()
    {
        if (Instance.gameObject.activeInHierarchy)
        {
            if (openTab == (int) Tabs.Stats)
            {
                Instance.DisplayStats();
            }
            else
            {
                Instance.DisplayNotes((Tabs) openTab);
            }
        }
    }

    private void ClearContents()
    {
        Transform entriesSpawnPool = PoolManager.Pools["Entries"].group;
        // The spawned rows are copied into a list first because each Despawn changes the pool
        // being read. Each row is moved back under the pool group before it is despawned.
        List<Transform> spawned = new List<Transform>(PoolManager.Pools["Entries"]);
        for (int i = 0; i < spawned.Count; i++)
        {
            spawned[i].SetParent(entriesSpawnPool, false);
            PoolManager.Pools["Entries"].Despawn(spawned[i]);
        }
    }

    private void DisplayNotes(Tabs tab)
    {
        if (scrollPanel.gameObject.activeInHierarchy)
        {
            ClearContents();
        }
        else
        {
            scrollPanel.gameObject.SetActive(true);
        }
        // True while nothing has been placed yet or the last item placed is a separator, so
        // separators only fall between rows.
        bool separator = true;
        // APB starts with one row per ticket goal above zero. While under the goal, the row shows
        // how many are left: goal 5 with 3 issued shows 2. Once the goal is reached, the row shows
        // the full goal struck through. Each goal row is followed by a separator. Globals.Goals
        // must contain every key read here.
        if (tab == Tabs.APB)
        {
            if (Globals.Goals["any"] > 0)
            {
                var spawnedEntry = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                var text = spawnedEntry.gameObject.GetComponent<TextMeshProUGUI>();
                if (Globals.TicketsIssued < Globals.Goals["any"])
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_ANY"),
                        Globals.Goals["any"] - Globals.TicketsIssued);
                    text.fontStyle = FontStyles.Normal;
                }
                else
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_ANY"),
                        Globals.Goals["any"]);
                    text.fontStyle = FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if (Globals.Goals["parking"] > 0)
            {
                var spawnedEntry = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                var text = spawnedEntry.gameObject.GetComponent<TextMeshProUGUI>();
                if (Globals.Tickets["parking"] < Globals.Goals["parking"])
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_PARKING"),
                        Globals.Goals["parking"] - Globals.Tickets["parking"]);
                    text.fontStyle = FontStyles.Normal;
                }
                else
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_PARKING"),
                        Globals.Goals["parking"]);
                    text.fontStyle = FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if (Globals.Goals["tires"] > 0)
            {
                var spawnedEntry = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                var text = spawnedEntry.gameObject.GetComponent<TextMeshProUGUI>();
                if (Globals.Tickets["tires"] < Globals.Goals["tires"])
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_TIRES"),
                        Globals.Goals["tires"] - Globals.Tickets["tires"]);
                    text.fontStyle = FontStyles.Normal;
                }
                else
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_TIRES"),
                        Globals.Goals["tires"]);
                    text.fontStyle = FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if (Globals.Goals["lights"] > 0)
            {
                var spawnedEntry = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                var text = spawnedEntry.gameObject.GetComponent<TextMeshProUGUI>();
                if (Globals.Tickets["lights"] < Globals.Goals["lights"])
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_LIGHTS"),
                        Globals.Goals["lights"] - Globals.Tickets["lights"]);
                    text.fontStyle = FontStyles.Normal;
                }
                else
                {
                    text.text = string.Format(Strings.GetCodeString("M_TICKETS_LIGHTS"),
                        Globals.Goals["lights"]);
                    text.fontStyle = FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if (Globals.Goals["tow"] > 0)
            {
                var spawnedEntry = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                var text = spawnedEntry.gameObject.GetComponent<TextMeshProUGUI>();
                if (Globals.Towed < Globals.Goals["tow"])
                {
                    text.text = string.Format(Strings.GetCodeString("M_TOWED_CARS"),
                        Globals.Goals["tow"] - Globals.Towed);
                    text.fontStyle = FontStyles.Normal;
                }
                else
                {
                    text.text = string.Format(Strings.GetCodeString("M_TOWED_CARS"),
                        Globals.Goals["tow"]);
                    text.fontStyle = FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if (Globals.Suspect > 0)
            {
                if (!separator)
                {
                    PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
                }
                // The prefab name is NotebookSuspect followed by the suspect number.
                PoolManager.Pools["Entries"].Spawn("NotebookSuspect" + Globals.Suspect, contents);
                separator = true;
            }
        }
        for (int i = 0; i < entries[tab].Count; i++)
        {
            Entry entry = entries[tab][i];
            // Done entries already seen are skipped, so a finished entry appears once, struck
            // through, and is gone from the next redraw.
            if (entry.done && !entry.unseen)
            {
                continue;
            }

            if (!separator)
            {
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }
            var spawned = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
            TextMeshProUGUI text = spawned.gameObject.GetComponent<TextMeshProUGUI>();
            // Drawing an entry marks it seen. The count and tab markers catch up in the
            // UpdateUnseenCount call at the end.
            entry.unseen = false;
            text.text = Strings.GetString(entry.stringID, entry.text);
            text.fontStyle = (entry.done ? FontStyles.Strikethrough : FontStyles.Normal);
            separator = false;
        }

        // APB ends with the NotebookTires row when tickets are required and the any, tires or
        // lights goal is set.
        if (tab == Tabs.APB && Globals.TicketsRequired > 0)
        {
            if (Globals.Goals["any"] > 0 || Globals.Goals["tires"] > 0 || Globals.Goals["lights"] > 0)
            {
                if (!separator) { PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents); }
                PoolManager.Pools["Entries"].Spawn("NotebookTires", contents);
            }
        }

        UpdateUnseenCount();
    }

    /// <summary>
    /// Empties the list without touching the unseen count or tab markers, and does nothing while
    /// there is no notebook instance.
    /// </summary>
    public static void ForceClearTab(Tabs tab)
    {
        if (Instance == null) { return; }
        if (entries.Count == 0) { return; }
        entries[tab].Clear();
    }

    /// <summary>
    /// Resets APB and Notes, keeps Story entries but marks them seen, and sets unseenCount to 0
    /// without redrawing or updating the tab markers.
    /// </summary>
    public static void Clear()
    {
        if (Instance == null) { return; }

        ForceClearTab(Tabs.APB);
        ForceClearTab(Tabs.Notes);

        for (int i = 0; i < entries[Tabs.Story].Count; i++)
        {
            entries[Tabs.Story][i].unseen = false;
        }

        unseenCount = 0;
    }

    /// <summary>
    /// Marks every unfinished entry whose conditions are met as done and unseen. However many
    /// change, one floating note, one recount, one redraw and one blink follow. Entries with an
    /// empty condition list are never completed here, and conditions must not be null.
    /// </summary>
    public static void AutoDone()
    {
        bool updated = false;
        for (int i = 0; i < allTabs.Length; i++)
        {
            Tabs tab = allTabs[i];
            for (int j = 0; j < entries[tab].Count; j++)
            {
                Entry entry = entries[tab][j];
                if (!entry.done && entry.conditions.Count > 0 && Globals.CheckConditions(entry.conditions))
                {
                    entry.done = true;
                    entry.unseen = true;
                    updated = true;
                    lastUpdated = entry.target;
                }
            }
        }
        if (updated)
        {
            TextEmitter.QueueEmit(Strings.GetCodeString("M_FLOAT_NOTE"), Globals.NOTE_COLOR, true);
            UpdateUnseenCount();
            Refresh();
            Belt.Instance.Blink(Belt.BeltElement.Notebook);
        }
    }

    private void Update()
    {
        // A scrollbar size of 1 means the contents fit, so the bar is hidden. This is checked
        // every frame.
        if (scrollbar.size == 1f)
        {
            scrollbar.gameObject.SetActive(false);
        }
        else
        {
            scrollbar.gameObject.SetActive(true);
        }

        // Each debug key moves all four standings by 5 at once.
        if (GameSettings.EnableDebugKeys)
        {
            if (GlobalInput.GetKeyDown(KeyCode.KeypadPlus))
            {
                Globals.Police += 5;
                Globals.People += 5;
                Globals.Mafia += 5;
                Globals.Gang += 5;
            }
            if (GlobalInput.GetKeyDown(KeyCode.KeypadMinus))
            {
                Globals.Police -= 5;
                Globals.People -= 5;
                Globals.Mafia -= 5;
                Globals.Gang -= 5;
            }
        }
    }
}
