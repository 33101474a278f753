/*
 * Loads interior definitions and timed interior events from JSON resources, then on a repeating
 * timer decides which event each interior carries. Awake registers every child InteriorNPC under
 * its object name and gives it a trigger spawn point when a matching scene object exists. Start
 * fills interiorDefaults, then the per-interior event lists for day 0 and the current day, and
 * only then starts the UpdateInteriors timer. UpdateInteriors detaches events that have ended,
 * attaches the best current event to each interior, and publishes that event's intercom
 * conversation lists into the static intConversations read by Intercom.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InteriorsManager : MonoBehaviour {

    public const float INTERIOR_SCALE_MOD = 2f;
    /// <summary>
    /// Prefix for the scene path of an interior's spawn point; Awake appends the interior object's
    /// name.
    /// </summary>
    public const string RANDOM_SPAWNS_PATH = "SpawnPoints/RandomSpawns/";

    public static InteriorsManager Instance;

    /// <summary>
    /// Keyed by lowercased NAME; Start replaces the whole dictionary.
    /// </summary>
    public static Dictionary<string, InteriorDefaults> interiorDefaults = new Dictionary<string, InteriorDefaults>();
    public class InteriorDefaults {
        /// <summary>
        /// Ten tenant names, filled from INTERCOM_1 to INTERCOM_10 only when intercom is true;
        /// otherwise every slot stays null.
        /// </summary>
        public string[] tenants = new string[10];
        // Properties
        public string actor { get; set; }
        public bool darken { get; set; }
        public List<string> enterRewards { get; set; }
        public List<string> exitRewards { get; set; }
        public bool intercom { get; set; }
    }
    // NAME ACTOR DARKEN ENTER_REWARDS EXIT_REWARDS INTERCOM INTERCOM_1 INTERCOM_2 INTERCOM_3 INTERCOM_4 INTERCOM_5 INTERCOM_6 INTERCOM_7 INTERCOM_8 INTERCOM_9 INTERCOM_10
    // 1      2     3      4             5            6       7          8          9          10         11         12         13         14         15         16
    private class InteriorsDBRow {
        // Properties
        public string NAME { get; set; }
        public string ACTOR { get; set; }
        public bool DARKEN { get; set; }
        public List<string> ENTER_REWARDS { get; set; }
        public List<string> EXIT_REWARDS { get; set; }
        public bool INTERCOM { get; set; }
        /// <summary>
        /// In the defaults table the INTERCOM columns hold single tenant names, while in the event
        /// table they hold conversation lists.
        /// </summary>
        public string INTERCOM_1 { get; set; }
        public string INTERCOM_2 { get; set; }
        public string INTERCOM_3 { get; set; }
        public string INTERCOM_4 { get; set; }
        public string INTERCOM_5 { get; set; }
        public string INTERCOM_6 { get; set; }
        public string INTERCOM_7 { get; set; }
        public string INTERCOM_8 { get; set; }
        public string INTERCOM_9 { get; set; }
        public string INTERCOM_10 { get; set; }
    }
    private List<InteriorsDBRow> loadedDefaults = null;

    public class InteriorEvent {
        public string name;
        public string interior;
        public int startTime;
        public int endTime;
        /// <summary>
        /// Higher values win in UpdateInteriors; for intercoms only zero versus non-zero matters.
        /// </summary>
        public int priority;
        public List<string> conditions;
        public List<string> conversations;
        public bool multiple;
        public int level;
        public List<string> rewards; 
        public string actor;
        public string middle;
        /// <summary>
        /// Ten conversation lists, one per intercom button; set only for interiors whose defaults
        /// have intercom enabled, null otherwise.
        /// </summary>
        public List<string>[] intConversations;
    }
    // NAME INTERIOR   START_TIME END_TIME PRIORITY LEVEL MULTIPLE CONDITIONS CONVERSATIONS REWARDS ACTOR MIDDLE INTERCOM_1 INTERCOM_2 INTERCOM_3 INTERCOM_4 INTERCOM_5 INTERCOM_6 INTERCOM_7 INTERCOM_8 INTERCOM_9 INTERCOM_10
    // 1    2          3          4        5        6        7     8          9             10      11    12     13       14       15       16       17       18       19       20       21       22
    private class InteriorsRow {
        // Properties
        public string NAME { get; set; }
        public string INTERIOR { get; set; }
        public int START_TIME { get; set; }
        public int END_TIME { get; set; }
        public int PRIORITY { get; set; }
        public int LEVEL { get; set; }
        public bool MULTIPLE { get; set; }
        public List<string> CONDITIONS { get; set; }
        public List<string> CONVERSATIONS { get; set; }
        public List<string> REWARDS { get; set; }
        public string ACTOR { get; set; }
        public string MIDDLE { get; set; }
        /// <summary>
        /// Per-button conversation names, copied into InteriorEvent.intConversations by property
        /// name.
        /// </summary>
        public List<string> INTERCOM_1 { get; set; }
        public List<string> INTERCOM_2 { get; set; }
        public List<string> INTERCOM_3 { get; set; }
        public List<string> INTERCOM_4 { get; set; }
        public List<string> INTERCOM_5 { get; set; }
        public List<string> INTERCOM_6 { get; set; }
        public List<string> INTERCOM_7 { get; set; }
        public List<string> INTERCOM_8 { get; set; }
        public List<string> INTERCOM_9 { get; set; }
        public List<string> INTERCOM_10 { get; set; }
    }
    private List<InteriorsRow> loadedEvents = null;
    /// <summary>
    /// Keyed by lowercased interior name; accumulates events from every day file Start loads.
    /// </summary>
    private Dictionary<string, List<InteriorEvent>> events = new Dictionary<string, List<InteriorEvent>>();

    /// <summary>
    /// Keyed by the child object's name as it stands, while event keys are lowercased, so only
    /// lowercase object names match events.
    /// </summary>
    public static Dictionary<string, InteriorNPC> interiors = new Dictionary<string, InteriorNPC>();
    public List<FireBuilding> fireBuildings;

    /// <summary>
    /// Interior name, then priority bucket 0 or 1, then button 0 to 9, giving a conversation list;
    /// rows are filled only as events activate.
    /// </summary>
    public static Dictionary<string, List<string>[][]> intConversations = new Dictionary<string, List<string>[][]>();

    /// <summary>
    /// Each direct child must carry an InteriorNPC, since the result of GetComponent is used
    /// without a null check.
    /// </summary>
    void Awake() {
        Instance = this;
        foreach (Transform t in this.transform) {
            GameObject go = t.gameObject;
            InteriorNPC interior = go.GetComponent<InteriorNPC>();
            interior.attachedEvent = null;
            interiors[go.name] = interior;
            GameObject spawnPoint = GameObject.Find(RANDOM_SPAWNS_PATH + interior.gameObject.name);
            if (spawnPoint != null) {
                spawnPoint.isStatic = true;
                spawnPoint.AddComponent<InteriorSpawnPoint>().interior = interior;
                // The spawn point gets a radius 1 trigger collider plus an InteriorSpawnPoint that
                // links back to the interior.
                CircleCollider2D col = spawnPoint.AddComponent<CircleCollider2D>();
                col.radius = 1;
                col.isTrigger = true;
                interior.spawn = spawnPoint.transform;
            }
        }
    }


    void Start() {
        string path = "Beat Cop Data/InteriorsDB";
        TextAsset textAsset = Resources.Load(path) as TextAsset;
        if (textAsset == null) {
            Debug.LogError("[Interiors Manager] Error loading InteriorsDB JSON data");
            return;
        }

        // Without this file Start returns early, so no events load and UpdateInteriors is never
        // scheduled.
        loadedDefaults = JsonConvert.DeserializeObject<List<InteriorsDBRow>>(textAsset.text);
        interiorDefaults = new Dictionary<string, InteriorDefaults>();
        foreach (InteriorsDBRow def in loadedDefaults) {
            InteriorDefaults id = new InteriorDefaults();
            id.actor = def.ACTOR.ToLower();
            id.darken = def.DARKEN;
            id.enterRewards = Globals.CleanData(def.ENTER_REWARDS);
            Globals.PrecompileRewards(id.enterRewards);
            id.exitRewards = Globals.CleanData(def.EXIT_REWARDS);
            Globals.PrecompileRewards(id.exitRewards);
            id.intercom = def.INTERCOM;
            string interior = def.NAME.ToLower();
            if (id.intercom) {
                for (int i = 0; i < 10; ++i) {
                    string pn = string.Format("INTERCOM_{0:d}", i + 1);
                    // Reads INTERCOM_1 to INTERCOM_10 by reflection; "{0:d}" yields plain numbers
                    // such as "INTERCOM_10".
                    string val = (string)Globals.GetPropValue(def, pn);
                    id.tenants[i] = val;
                }
            }
            interiorDefaults[interior] = id;
        }
        Debug.LogFormat("[Interiors Manager] Loaded defaults for {0} interiors", interiorDefaults.Count);

        int count = 0;
        List<int> dayIndices = GameSettings.GetDaysList();
        for (int i = 0; i < dayIndices.Count; ++i) {
            // Only list index 0 (unless IgnoreDay0) and the index equal to CurrentDay load; with
            // CurrentDay 3 that is indices 0 and 3, and with CurrentDay 0 index 0 loads once.
            if ((!GameSettings.IgnoreDay0 && i == 0) || i == Globals.CurrentDay) {
                string dataPath;
                // Index 0 always uses the literal 0, "Beat Cop Data Day 000/Interiors000", while
                // other indices use the mapped day, e.g. dayIndices[3] = 7 gives "Beat Cop Data
                // Day 007/Interiors007".
                if (i == 0) {
                    dataPath = string.Format("Beat Cop Data Day {0:D3}/Interiors{0:D3}", i);
                } else {
                    dataPath = string.Format("Beat Cop Data Day {0:D3}/Interiors{0:D3}", dayIndices[i]);
                }
                textAsset = Resources.Load(dataPath) as TextAsset;
                if (textAsset == null) {
                    // A missing file ends the whole loop, so a missing day 0 file also skips the
                    // current day's file.
                    break;
                }
                Debug.Log("[Interiors Manager] Loaded data from: " + dataPath);

                loadedEvents = JsonConvert.DeserializeObject<List<InteriorsRow>>(textAsset.text);

                foreach (InteriorsRow evt in loadedEvents) {
                    string interior = evt.INTERIOR.ToLower();
                    InteriorEvent e = new InteriorEvent();
                    if (string.IsNullOrEmpty(evt.NAME)) {
                        // Unnamed events get "interior:firstconversation", e.g. "bar:talk_01".
                        e.name = evt.INTERIOR.ToLower() + ":" + evt.CONVERSATIONS.FirstOrDefault()?.ToLower();
                    }
                    else {
                        e.name = evt.NAME.ToLower();
                    }
                    e.startTime = evt.START_TIME;
                    // Invalid start or end times are only logged; the event is still kept.
                    if (!Game.ValidateTime(e.startTime)) {
                        Debug.LogError("[Interiors Manager] Invalid start time for event " + e.name);
                    }
                    e.endTime = evt.END_TIME;
                    if (!Game.ValidateTime(e.endTime)) {
                        Debug.LogError("[Interiors Manager] Invalid end time for event " + e.name);
                    }
                    e.conversations = evt.CONVERSATIONS;
                    // An event with no conversations is dropped and not counted.
                    if (e.conversations.Count == 0) {
                        Debug.LogError("[Interiors Manager] Conversation missing for event: " + e.name);
                        continue;
                    }
                    e.priority = evt.PRIORITY;
                    e.conditions = Globals.CleanData(evt.CONDITIONS);
                    Globals.PrecompileConditions(e.conditions);
                    Globals.CheckConditions(e.conditions);
                    e.multiple = evt.MULTIPLE;
                    e.level = evt.LEVEL;
                    e.actor = evt.ACTOR;
                    e.middle = evt.MIDDLE;
                    e.rewards = Globals.CleanData(evt.REWARDS);
                    Globals.PrecompileRewards(e.rewards);
                    e.interior = interior;

                    // An event naming an unknown interior is logged and not stored, though it is
                    // still counted below.
                    if (!interiorDefaults.ContainsKey(interior)) {
                        Debug.LogError("[Interiors Manager] Invalid interior name: " + interior);
                    }
                    else {
                        if (interiorDefaults[interior].intercom) {
                            e.intConversations = new List<string>[10];
                            for (int r = 0; r < 10; ++r) {
                                string pn = string.Format("INTERCOM_{0:d}", r + 1);
                                e.intConversations[r] = (List<string>)Globals.GetPropValue(evt, pn);
                            }
                        }

                        if (!events.ContainsKey(interior)) {
                            events[interior] = new List<InteriorEvent>();
                        }
                        events[interior].Add(e);
                    }
                    ++count;
                }
            }
        }
        Debug.LogFormat("[Interiors Manager] {0} interior events loaded", count);
        // Runs UpdateInteriors immediately and then every Game.UPDATE_FREQ seconds.
        this.InvokeRepeating("UpdateInteriors", 0, Game.UPDATE_FREQ);
    }

    /// <summary>
    /// The flag is stored inverted as a lock; an unknown name only logs a warning.
    /// </summary>
    public void EnableInteriorNewcomers(bool isEnabled, string interiorName)
    {
        if (interiors.ContainsKey(interiorName))
        {
            InteriorNPC npc;
            if (interiors.TryGetValue(interiorName, out npc))
                npc.isLockedForNewcomers = !isEnabled;
        }
        else
            Debug.LogWarning("[InteriorsManager] There is no interior such as " + interiorName);
    }
    
    public void EnableInteriorPatrons(bool isEnabled, string interiorName)
    {
        if (interiors.ContainsKey(interiorName))
        {
            InteriorNPC npc;
            if (interiors.TryGetValue(interiorName, out npc))
                npc.isLockedForPatrons = !isEnabled;
        }
        else
            Debug.LogWarning("[InteriorsManager] There is no interior such as " + interiorName);
    }

    /// <summary>
    /// Returns null when no interior has that name.
    /// </summary>
    public InteriorNPC GetInterior(string interiorName)
    {
        InteriorNPC inter;
        if (interiors.ContainsKey(interiorName) && interiors.TryGetValue(interiorName, out inter)) 
            return inter;
        return null;
    }

    void UpdateInteriors() {
        // While processing is disabled, attachments stay exactly as they are.
        if (!Globals.ProcessingEnabled) {
            return;
        }
        int curGameTime = Game.CurrentGameTime();
        // Deactivate/check current events
        foreach (KeyValuePair<string, InteriorNPC> kvp in interiors) {
            InteriorNPC interior = kvp.Value;
            InteriorEvent curEvent = interior.attachedEvent;
            // An interior that is interacting keeps its event even after the event ends or its
            // conditions fail.
            if (curEvent != null && !interior.interacting) {
                // endTime is exclusive: with endTime 720, an event attached at 719 is detached at
                // 720.
                if (curGameTime >= curEvent.endTime || !Globals.CheckConditions(curEvent.conditions)) {
                    Debug.LogFormat("[Interiors Manager] Deativated interior: {0} - {1}", interior.gameObject.name, curEvent.name);
                    interior.attachedEvent = null;
                    interior.SetCollider(false);
                    interior.SetOptionalInteriorScript(false);
                }
            }
        }
        foreach (KeyValuePair<string, List<InteriorEvent>> kvp in events) {
            string interiorName = kvp.Key;
            List<InteriorEvent> interiorEvents = kvp.Value;
            if (!interiors.ContainsKey(interiorName)) {
                Debug.LogError("[Interiors Manager] Wrong interior name: " + interiorName);
                continue;
            }
            InteriorNPC interior = interiors[interiorName];
            // Check times/conditions/current priorities
            for (int i = 0; i < interiorEvents.Count; ++i) {
                InteriorEvent interiorEvent = interiorEvents[i];
                // An event is current while startTime <= time < endTime and its conditions hold.
                if (curGameTime >= interiorEvent.startTime && curGameTime < interiorEvent.endTime && Globals.CheckConditions(interiorEvent.conditions)) {
                    if (interior.attachedEvent != null) {
                        // A current candidate is skipped while the interior is interacting, when
                        // it is the event already attached, or when its priority is lower.
                        if (interior.interacting || (interior.attachedEvent == interiorEvent) || (interiorEvent.priority < interior.attachedEvent.priority)) {
                            continue;
                        }
                        // On equal priority the candidate replaces the attached event only if it
                        // starts strictly later: attached at 600 and candidate at 720 switches,
                        // candidate at 600 does not. Later events in the list are still compared
                        // against the new attachment.
                        if ((interiorEvent.priority == interior.attachedEvent.priority) && (interiorEvent.startTime <= interior.attachedEvent.startTime)) {
                            continue;
                        }
                    }
                    interior.attachedEvent = interiorEvent;
                    interior.SetCollider(true);
                    interior.SetOptionalInteriorScript(true);
                    // Events are stored only for interiors found in interiorDefaults, so this
                    // lookup has a key.
                    if (interiorDefaults[interiorEvent.interior].intercom) {
                        int prio = (interiorEvent.priority == 0) ? 0 : 1;
                        if (!intConversations.ContainsKey(interiorEvent.interior)) {
                            // Creates the two-bucket array on first activation; both rows start
                            // null.
                            intConversations[interiorEvent.interior] = new List<string>[2][];
                        }
                        // The bucket takes the lists of the event just attached; nothing in this
                        // class clears a bucket when its event is detached.
                        intConversations[interiorEvent.interior][prio] = interiorEvent.intConversations;
                        Debug.LogFormat("[Interiors Manager] Activated interior with intercom: {0} - {1}", interiorName, interiorEvent.name);
                    }
                    else {
                        Debug.LogFormat("[Interiors Manager] Activated interior: {0} - {1}", interiorName, interiorEvent.name);
                    }
                }
            }
        }
    }
}
