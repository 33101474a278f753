/*
 * Holds the game's shared state in static dictionaries: core stats and day counters,
 * script-defined global and per-day variables, permanent and daily flags, active events, and
 * ticket goals. Dialogue and story data arrive as short strings. CheckConditions tests condition
 * strings and ProcessRewards applies reward strings, and both read and write these same
 * dictionaries. Lua snippets in either list are first turned into named MoonSharp functions by
 * PrecompileConditions or PrecompileRewards. The Lua tables set up in the static constructor reach
 * the same data through C# callbacks. SaveGame and the Load methods write these dictionaries to
 * one JSON file per day and read them back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System;
using System.Text;
using Newtonsoft.Json;
using System.Reflection;
using MoonSharp.Interpreter;

/// <summary>
/// Global Game data and common routines.  
/// Contains all flags, counters and game variables.
/// Also handles loading and saving to disk.
/// </summary>
public static class Globals
{

    /// <summary>
    /// Part of the save folder name, padded to two digits. Changing it points saving and loading at
    /// a different folder, so saves written under another value are no longer listed.
    /// </summary>
    private const int SAVE_GAME_VERSION = 18;

    /// <summary>
    /// Backs the stat and counter properties below. Their getters use the indexer, so each key must
    /// already exist. InitializeGameVariables and ResetDailyVariables create the keys, and a loaded
    /// save replaces the whole dictionary.
    /// </summary>
    public static Dictionary<string, int> GameVariables = new Dictionary<string, int>();
    /// <summary>
    /// Script variables written as "$name" in conditions and rewards. Reading a missing name
    /// through GetGlobals, or on the left side of an expression, adds it with value 0.
    /// </summary>
    public static Dictionary<string, int> GlobalVariables = new Dictionary<string, int>();
    /// <summary>
    /// Script variables written as "#name". The Lua "daily" table reads and writes them through
    /// GetDaily and SetDaily.
    /// </summary>
    public static Dictionary<string, int> LocalVariables = new Dictionary<string, int>();
    /// <summary>
    /// Permanent flags. Only the presence of a key matters: FlagIsSet ignores the stored bool, and
    /// ClearFlag removes the key.
    /// </summary>
    public static Dictionary<string, bool> Flags = new Dictionary<string, bool>();
    /// <summary>
    /// Daily flags, saved as SavedData.Volatile. FlagIsSet checks this dictionary as well as Flags,
    /// so a condition cannot tell the two kinds apart.
    /// </summary>
    public static Dictionary<string, bool> Daily = new Dictionary<string, bool>();

    /// <summary>
    /// Sample counters for TrackPosition. They are zeroed by ResetTracking, and percentages are
    /// computed from them.
    /// </summary>
    private static int posSamples, lSamples, cSamples, rSamples;
    /// <summary>
    /// X thresholds splitting the camera range into thirds. ResetTracking sets them, so it must run
    /// before TrackPosition gives meaningful results.
    /// </summary>
    private static float _l, _r;

    /// <summary>
    /// These strings are looked up by reflection as property names on this class. Each must match a
    /// property's exact spelling, or SaveStats and RestoreStats skip it.
    /// </summary>
    private static List<string> statsNames = new List<string>() {
        "Money",
        "Police",
        "People",
        "Mafia",
        "Gang"
    };

    /// <summary>
    /// Two snapshot slots, index 0 and 1, filled by SaveStats and read by RestoreStats and
    /// GetSavedStats. Any other index is out of range.
    /// </summary>
    private static Dictionary<string, int>[] prevStats = new Dictionary<string, int>[] {
        new Dictionary<string, int>(), new Dictionary<string, int>()
    };

    /// <summary>
    /// Ticket goals written by the Lua "goals" and "tickets" tables. GetGoals and SetTickets index
    /// the keys any, parking, tires, lights and tow directly, so those keys must be present before
    /// either runs.
    /// </summary>
    public static Dictionary<string, int> Goals = new Dictionary<string, int>();
    /// <summary>
    /// Per-type ticket counts. GetTickets reads parking, tires and lights from here, and the Towed
    /// setter mirrors its value into "tow".
    /// </summary>
    public static Dictionary<string, int> Tickets = new Dictionary<string, int>();

    /// <summary>
    /// Each channel is a byte value divided by 255 to get the 0..1 range of a Unity Color, with
    /// full alpha.
    /// </summary>
    public static Color POLICE_COLOR = new Color(0x16 / 255.0f, 0x64 / 255.0f, 0x8B / 255.0f, 1);
    public static Color PEOPLE_COLOR = new Color(0x29 / 255.0f, 0x70 / 255.0f, 0x2A / 255.0f, 1);
    public static Color MAFIA_COLOR = new Color(0xAC / 255.0f, 0x0A / 255.0f, 0x0A / 255.0f, 1);
    public static Color GANG_COLOR = new Color(0xD6 / 255.0f, 0x73 / 255.0f, 0x09 / 255.0f, 1);
    /// <summary>
    /// Uses the same channel values as POLICE_COLOR.
    /// </summary>
    public static Color STORY_COLOR = new Color(0x16 / 255.0f, 0x64 / 255.0f, 0x8B / 255.0f, 1);
    public static Color TICKET_COLOR = new Color(0x18 / 255.0f, 0x18 / 255.0f, 0x18 / 255.0f, 1);
    public static Color STAMINA_COLOR = new Color(0xA7 / 255.0f, 0xCB / 255.0f, 0xF3 / 255.0f, 1);
    public static Color MONEY_COLOR = new Color(0x1A / 255.0f, 0xB1 / 255.0f, 0x4B / 255.0f, 1);
    public static Color NOTE_COLOR = new Color(0x00 / 255.0f, 0x00 / 255.0f, 0x00 / 255.0f, 1);

    /// <summary>
    /// Event names currently marked active. As with Flags, only the presence of a key is tested.
    /// </summary>
    public static Dictionary<string, bool> Active = new Dictionary<string, bool>();

    /// <summary>
    /// Money has no clamp. Any change is logged and reported to the notebook, and assigning the
    /// same value does neither.
    /// </summary>
    public static int Money
    {
        get { return GameVariables["money"]; }
        set 
        {
            if(GameVariables["money"] != value)
            {
                // The format "+#;-#" gives a signed change. Going from 50 to 80 logs "MONEY: 80
                // (+30)", and going from 80 to 60 logs "(-20)".
                Debug.LogFormat("[Globals] MONEY: {0} ({1:+#;-#})", value, value - GameVariables["money"]);
                Notebook.StatsUpdated();
            }
            GameVariables["money"] = value;
        }
    }

    /// <summary>
    /// Assigning a value that clamps to the current one, for example 15 when stamina is already 10,
    /// counts as no change.
    /// </summary>
    public static int Stamina
    {
        get { return GameVariables["stamina"]; }
        set 
        { 
            // Stamina is stored clamped to -10..10; a change that only pushes past it does not log
            // or notify.
            value = Mathf.Clamp(value, -10, 10);
            if(GameVariables["stamina"] != value)
            {
                Debug.LogFormat("[Globals] STAMINA: {0} ({1:+#;-#})", value, value - GameVariables["stamina"]);
                Notebook.StatsUpdated();
            }
            GameVariables["stamina"] = value; 
        }
    }

    /// <summary>
    /// Police, People, Mafia and Gang all clamp to -100..100 before comparing. A change is logged
    /// and reported to the notebook. Setting +150 when the value is 90 stores 100 and logs "+10".
    /// </summary>
    public static int Police
    {
        get { return GameVariables["police"]; }
        set 
        { 
            value = Mathf.Clamp(value, -100, 100);
            if(GameVariables["police"] != value)
            {
                Debug.LogFormat("[Globals] POLICE: {0} ({1:+#;-#})", value, value - GameVariables["police"]);
                Notebook.StatsUpdated();
            }
            GameVariables["police"] = value;
        }
    }

    public static int People
    {
        get { return GameVariables["people"]; }
        set 
        { 
            value = Mathf.Clamp(value, -100, 100);
            if(GameVariables["people"] != value)
            {
                Debug.LogFormat("[Globals] PEOPLE: {0} ({1:+#;-#})", value, value - GameVariables["people"]);
                Notebook.StatsUpdated();
            }
            GameVariables["people"] = value;
        }
    }

    public static int Mafia
    {
        get { return GameVariables["mafia"]; }
        set 
        {
            value = Mathf.Clamp(value, -100, 100);
            if(GameVariables["mafia"] != value)
            {
                Debug.LogFormat("[Globals] MAFIA: {0} ({1:+#;-#})", value, value - GameVariables["mafia"]);
                Notebook.StatsUpdated();
            }
            GameVariables["mafia"] = value;
        }
    }

    public static int Gang
    {
        get { return GameVariables["gang"]; }
        set 
        { 
            value = Mathf.Clamp(value, -100, 100);
            if(GameVariables["gang"] != value)
            {
                Debug.LogFormat("[Globals] GANG: {0} ({1:+#;-#})", value, value - GameVariables["gang"]);
                Notebook.StatsUpdated();       
            }
            GameVariables["gang"] = value;
        }
    }

    /// <summary>
    /// Has no clamp, log or notify. ProcessRewards adds to it from "bribes:" rewards.
    /// </summary>
    public static int Bribes
    {
        get { return GameVariables["bribes"]; }
        set { GameVariables["bribes"] = value; }
    }

    /// <summary>
    /// Clear current scene (stop playing cut scenes, talks or interiors, clean notebook, etc.)
    /// </summary>
    public static void ClearCurrentScene()
    {
        // Closes notebook tabs, menus, the camera view, cutscenes and interiors, then puts the
        // player back in Idle with time running. The cutscene and story managers are null-checked
        // because they may be missing.
        Debug.Log("[Globals] ClearCurrentScene");
        Notebook.ForceClearTab(Notebook.Tabs.APB);
        Notebook.Clear();
        Notebook.Hide();
        BriefingNotebook.Hide();
        Game.Instance.gameCamera.ResetCamera(GameCamera.Scenes.Last);
        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        if (Game.Instance.cutsceneManager) Game.Instance.cutsceneManager.ForceQuit();
        // Must come before ChangeState(Idle) below, because this check reads the player's current
        // state.
        if (Game.Instance.PC.CurrentState == PlayerState.Interior) Game.Instance.PC.ForceInteriorQuit();
        Game.Instance.PauseTime(false);
        Game.Instance.PC.ChangeState(PlayerState.Idle);
        if (Game.Instance.storyManager != null) Game.Instance.storyManager.DisableUpdate();
        Game.Instance.PC.IntercomAbort();
        Game.Instance.PC.HideAllLights();
        Game.Instance.PC.HideAllPlates();
        Game.Instance.PC.HideAllTires();
        // Clearing the target together with turning auto-approach off leaves the player with no
        // pending approach.
        Game.Instance.PC.ApproachTarget = null;
        Game.Instance.PC.IsAutoApproachEnabled = false;
    }

    /// <summary>
    /// Counts every ticket issued today, valid or not. "invalid" in conditions is this minus
    /// TicketsValid.
    /// </summary>
    public static int TicketsIssued
    {
        get { return GameVariables["tickets"]; }
        set 
        {
            if(GameVariables["tickets"] != value)
            {
                Debug.LogFormat("[Globals] TICKETS: {0}", value);
                Notebook.StatsUpdated();
            }
            GameVariables["tickets"] = value; 
        }
    }

    /// <summary>
    /// Stored with no clamp.
    /// </summary>
    public static int CurrentDay
    {
        get
        {
            return GameVariables["day"];
        }
        set
        {
            // Frame 1 is the caller of this setter, so the log names the class and method that
            // changed the day.
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1);
            MethodBase method = sf.GetMethod();
            string callingClass = method.ReflectedType.Name;
            Debug.Log(string.Format("[Game] {0}.{1} -> CurrentDay = {2}", callingClass, method.Name, value));
            GameVariables["day"] = value;
        }
    }

    public static int TicketsValid
    { 
        get { return GameVariables["ticketsValid"]; }
        set { GameVariables["ticketsValid"] = value; }
    }

    public static int TicketsRequired
    { 
        get { return GameVariables["ticketsRequired"]; }
        set { GameVariables["ticketsRequired"] = value; }
    }

    /// <summary>
    /// Setting this writes the same count into Tickets["tow"], so GetTickets("tow") and the Tickets
    /// dictionary agree.
    /// </summary>
    public static int Towed
    { 
        get { return GameVariables["towed"]; }
        set 
        { 
            GameVariables["towed"] = value;
            Tickets["tow"] = value;
        }
    }

    public static int ThievesSpawned
    { 
        get { return GameVariables["thievesSpawned"]; }
        set { GameVariables["thievesSpawned"] = value; }
    }

    public static int ThievesMissed
    { 
        get { return GameVariables["thievesMissed"]; }
        set { GameVariables["thievesMissed"] = value; }
    }

    /// <summary>
    /// Left, Center and Right hold whole-number percentages written by TrackPosition.
    /// </summary>
    public static int Left
    {
        get { return GameVariables["left"]; }
        set { GameVariables["left"] = value; }
    }

    public static int Center
    {
        get { return GameVariables["center"]; }
        set { GameVariables["center"] = value; }
    }

    public static int Right
    {
        get { return GameVariables["right"]; }
        set { GameVariables["right"] = value; }
    }

    public static int Suspect
    {
        get { return GameVariables["suspect"]; }
        set { GameVariables["suspect"] = value; }
    }

    /// <summary>
    /// Initializes the game variables with defaults.
    /// </summary>
    private static void InitializeGameVariables()
    {
        // Stats, money and stamina start at 0, and the day starts at 1. Flags and script variables
        // are left alone; only the game variables are set here.
        GameVariables["gang"] = 0;
        GameVariables["mafia"] = 0; 
        GameVariables["people"] = 0;
        GameVariables["police"] = 0; 
        GameVariables["stamina"] = 0; 
        GameVariables["money"] = 0; 
        GameVariables["day"] = 1; 
        // Creates the per-day keys as well, so every property getter above works after
        // initialization.
        ResetDailyVariables();
    }

    public static void ResetDailyVariables()
    {
        // Resets only the per-day counters. Stats, money, stamina and the day number are kept.
        GameVariables["ticketsValid"] = 0; 
        GameVariables["ticketsRequired"] = 0; 
        GameVariables["towed"] = 0;
        GameVariables["thievesSpawned"] = 0; 
        GameVariables["thievesMissed"] = 0; 
        GameVariables["left"] = 0; 
        GameVariables["center"] = 0; 
        GameVariables["right"] = 0; 
        GameVariables["tickets"] = 0; 
        GameVariables["suspect"] = 0; 
        GameVariables["bribes"] = 0; 
    }

    /// <summary>
    /// Within this class, EndDay, GameOverReason, Sleep, GoTo, ActorToHide and ActorToShow are
    /// written only by ProcessRewards and are not read back here.
    /// </summary>
    public static Game.EndDayReasons EndDay { get; set; }
    public static string GameOverReason { get; set; }
    public static bool TeleportationEnabled { get; set; }
    public static int Sleep { get; set; }
    public static string GoTo { get; set; }
    public static string ActorToHide { get; set; }
    public static string ActorToShow { get; set; }
    public static bool ActualGame { get; set; }
    public static bool ProcessingEnabled { get; set; }


    public static bool WwiseShown { get; set; }

    public static void ResetTracking()
    {
        posSamples = 0;
        lSamples = cSamples = rSamples = 0;
        Left = Center = Right = 0;
        // With borders 0 and 300, delta is 100, so _l is 100 and _r is 200. X below 100 counts as
        // left, above 200 as right, and anything else as center.
        float delta = (Game.Instance.gameCamera.rightBorder - Game.Instance.gameCamera.leftBorder) / 3.0f;
        _l = Game.Instance.gameCamera.leftBorder + delta;
        _r = Game.Instance.gameCamera.leftBorder + 2 * delta;
    }

    public static void TrackPosition(Vector3 position)
    {
        // The counter is incremented before dividing, so posSamples is at least 1 and the division
        // below cannot be by zero.
        posSamples++;
        if(position.x < _l)
        {
            lSamples++;
        }
        else if(position.x > _r)
        {
            rSamples++;
        }
        else
        {
            cSamples++;
        }
        // Integer division truncates. With 2 left and 1 right out of 3 samples, Left = 66, Right =
        // 33 and Center = 0, so the three can add up to less than 100.
        Left = 100 * lSamples / posSamples;
        Right = 100 * rSamples / posSamples;
        Center = 100 * cSamples / posSamples;
    }

    public static T RandomElement<T>(IList<T> coll)
    {
        // The upper bound of the int overload of Random.Range is excluded, giving an index from 0
        // to Count-1. The list must therefore be non-empty.
        return coll[UnityEngine.Random.Range(0, coll.Count)];
    }

    public static void SaveStats(int index = 1)
    {
        // Copies the current value of each property named in statsNames into the chosen slot,
        // reading it by reflection.
        foreach(string name in statsNames)
        {
            // Globals is declared outside any namespace, so its plain name resolves through
            // Type.GetType.
            Type thisType = Type.GetType("Globals");
            PropertyInfo pi = thisType.GetProperty(name);
            if (pi != null)
            {
                int value = (int)pi.GetValue(null, null);
                prevStats[index][name] = value;
            }
        }
    }

    public static void RestoreStats(int index = 1)
    {
        // Iterates the keys stored in the slot. A slot that was never saved is empty and restores
        // nothing.
        Dictionary<string, int> prevStats = GetSavedStats(index);
        foreach(string name in prevStats.Keys)
        {
            Type thisType = Type.GetType("Globals");
            PropertyInfo pi = thisType.GetProperty(name);
            if (pi != null)
            {
                // Writes through the property setters, so clamping, logging and the notebook
                // update apply to restored values too.
                pi.SetValue(null, prevStats[name], null);
            }            
        }
    }

    public static Dictionary<string, int> GetSavedStats(int index = 1)
    {
        // Returns the live dictionary, not a copy, so changing it changes what RestoreStats will
        // apply.
        return prevStats[index];
    }

    public static object GetPropValue(object src, string propName)
    {
        // src must not be null and must have a public property with this name.
        return src.GetType().GetProperty(propName).GetValue(src, null);
    }

    /// <summary>
    /// Sets the flag.
    /// </summary>
    /// <param name='flag'>
    /// Flag.
    /// </param>
    public static void SetFlag(string flag)
    {
        // Writes only to Flags. A daily flag with the same name stays in Daily.
        Debug.Log("[Globals] Flag set: " + flag);
        Flags[flag] = true;
        if(GameSettings.EmitFlags)
        {
            TextEmitter.QueueEmit(string.Format("FLAG: {0}", flag), NOTE_COLOR, false);
        }
    }

    /// <summary>
    /// Clears the flag.
    /// </summary>
    /// <param name='flag'>
    /// Flag.
    /// </param>
    public static void ClearFlag(string flag)
    {
        // Removes the name from both Flags and Daily, so either kind of flag is cleared by one
        // call. A name in neither is ignored without a log.
        if (Flags.ContainsKey(flag))
        {
            Flags.Remove(flag);
            Debug.Log("[Globals] Flag cleared: " + flag);
        }
        if (Daily.ContainsKey(flag))
        {
            Daily.Remove(flag);
            Debug.Log("[Globals] Daily cleared: " + flag);
        }
    }

    /// <summary>
    /// Sets the daily flag.
    /// </summary>
    /// <param name="flag"></param>
    public static void SetDailyFlag(string flag)
    {
        // Written to Daily, which ClearDailyFlags empties. FlagIsSet still reports it as set until
        // then.
        Debug.Log("[Globals] Daily flag set: " + flag);
        Daily[flag] = true;
        if(GameSettings.EmitFlags)
        {
            TextEmitter.QueueEmit(string.Format("DAILY: {0}", flag), NOTE_COLOR, false);
        }
    }

    /// <summary>
    /// Clears the daily flags.
    /// </summary>
    public static void ClearDailyFlags()
    {
        // Removes only daily flags. Permanent Flags and Active are untouched.
        if (Daily.Count > 0) Daily.Clear();
    }

    /// <summary>
    /// Dumps the flags.
    /// </summary>
    public static void DumpFlags()
    {
        // Logs only the keys. Stored bool values are not shown, because presence alone defines a
        // flag.
        string flags = "[Globals] Flags: ";
        foreach(KeyValuePair<string, bool> pair in Flags)
        {
            flags += pair.Key + " ";
        }
        Debug.Log(flags);
        flags = "[Globals] Daily: ";
        foreach (KeyValuePair<string, bool> pair in Daily)
        {
            flags += pair.Key + " ";
        }
        Debug.Log(flags);
        flags = "[Globals] Active: ";
        foreach (KeyValuePair<string, bool> pair in Active)
        {
            flags += pair.Key + " ";
        }
        Debug.Log(flags);
    }

    public static void DumpGameVariables()
    {
        Debug.Log("[Globals] Game variables dump:");
        // Calls every predefined getter to get its value. That includes "random", which draws a
        // new number, and "parked", which logs and queries the traffic manager, so dumping has
        // those side effects.
        foreach(KeyValuePair<string, Func<int>> pair in predefinedVariables)
        {
            Debug.Log("[Globals] " + pair.Key + ": " + pair.Value());
        }
        Debug.Log("[Globals] Globals variables dump:");
        foreach(KeyValuePair<string, int> pair in GlobalVariables)
        {
            Debug.Log("[Globals] " + pair.Key + ": " + pair.Value);
        }
        // LocalVariables are the per-day variables, hence this heading.
        Debug.Log("[Globals] Daily variables dump:");
        foreach (KeyValuePair<string, int> pair in LocalVariables)
        {
            Debug.Log("[Globals] " + pair.Key + ": " + pair.Value);
        }
    }

    /// <summary>
    /// Checks if the flag is set.
    /// </summary>
    /// <returns>
    /// <c>true</c>, if is set was flaged, <c>false</c> otherwise.
    /// </returns>
    /// <param name='flag'>
    /// Flag.
    /// </param>
    public static bool FlagIsSet(string flag)
    {
        // True if the name is in either dictionary. The "flag:", "auto:" and "daily:" condition
        // forms all end up here.
        return Flags.ContainsKey(flag) || Daily.ContainsKey(flag);
    }

    public static void SetActive(string _event)
    {
        Debug.Log("[Globals] Event active: " + _event);
        // Re-activating an event only logs again. The key is stored once.
        Active[_event] = true;
    }

    public static void ClearActive(string _event)
    {
        if (Active.ContainsKey(_event))
        {
            Debug.Log("[Globals] Event no longer active: " + _event);
            Active.Remove(_event);
        }
    }

    public static void ClearAllFlags()
    {
        // Clears flags and active events but not script variables or game variables.
        Active.Clear();
        Flags.Clear();
        Daily.Clear();
    }

    /// <summary>
    /// Check if string list has 'auto' flag set as true
    /// </summary>
    /// <param name="flags"></param>
    /// <returns></returns>
    public static bool AutoSet(List<string> flags)
    {
        // Returns true if any entry starts with "auto:". A null list gives false. Null or empty
        // entries are skipped.
        if (flags == null)
        {
            return false;
        }

        bool result = false;

        for (int i = 0; i < flags.Count; i++)
        {
            string flag = flags[i];
            // The loop does not stop at the first hit. OR-ing into result gives the same answer
            // whichever entry matches.
            result |= !string.IsNullOrEmpty(flag) && flag.StartsWith("auto:");
        }

        return result;
    }

    private static byte[] GetBytes(string str)
    {
        // Copies the string's UTF-16 code units as raw memory, two bytes per char, rather than
        // encoding it as text.
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    private static string GetString(byte[] bytes)
    {
        // The reverse of GetBytes. An odd trailing byte falls outside the char count and is
        // ignored by the copy.
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }


    #region Saving and Loading

    public static string Rot39(string input)
    {
        // Replaces each character found in the source alphabet with the character 39 positions
        // further on, wrapping around at the end. Characters not in the alphabet pass through
        // unchanged, and null input gives an empty string.
        var rotate = 39;
        var source = "QDXkW<_(V?cqK.lJ>-*y&zv9prf8biYCFeMxBm6ZnG3H4OuS1UaI5TwtoA#Rs!,7d2@L^gNhj)EP$0";
        var chars = (input ?? string.Empty).ToCharArray();

        for (int i = 0; i < chars.Length; i++)
        {
            var c = chars[i];
            var index = source.IndexOf(c);
            chars[i] = index < 0 ? c : source[(index + rotate) % source.Length];
        }
        return new string(chars);
    }

    public static void SaveGame()
    {
        // In custom-launch or expo mode nothing is written, so those sessions leave existing saves
        // untouched.
        if(GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Custom Launch - game save skipped");
            return;
        }

        if(GameSettings.ExpoMode)
        {
            Debug.Log("[Globals] Expo Mode - game save skipped");
            return;
        }

        // The fields refer to the live dictionaries. This is safe here because they are serialized
        // right away below.
        SavedData save = new SavedData();
        save.GameVariables = GameVariables;
        save.GlobalVariables = GlobalVariables;
        save.LocalVariables = LocalVariables;
        save.Flags = Flags;
        save.Volatile = Daily;
        save.StoryNotes = Notebook.entries[Notebook.Tabs.Story];

        // Create save games folder if it doesn't exist
        string savesFolder = Application.persistentDataPath
            + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION);
        // One file per day, with the day padded to two digits. Saving twice on the same day
        // overwrites that day's file. The padding keeps sorted file names in day order for days 1
        // to 99.
        string path = savesFolder
            + Path.DirectorySeparatorChar + "BeatCopSave" + string.Format("{0:D2}", CurrentDay) + ".json";

        Debug.Log("[Globals] Saving game to: " + path);

        // CreateDirectory makes the folder on the first save, so later saves find it.
        if (!Directory.Exists(savesFolder))
        {
            Directory.CreateDirectory(savesFolder);
        }

        // FileMode.Create truncates an existing file, so shorter JSON leaves no old bytes behind.
        using (Stream stream = File.Open(path, FileMode.Create))
        {
            string json = JsonConvert.SerializeObject(save, Formatting.Indented);
            Encoding encoding = new UTF8Encoding();
            byte[] data = encoding.GetBytes(json);
            stream.Write(data, 0, data.Length);
            Debug.Log("[Globals] Game saved " + path);
        }
    }

    /// <summary>
    /// Loads all save games.
    /// </summary>
    /// <returns>
    /// The save games.
    /// </returns>
    public static List<SavedData> LoadAllSaveGames()
    {
        // Unlike the other load methods, this one only returns the parsed saves. It does not copy
        // them into the game dictionaries.
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Saved game ignored");
            return null;
        }

        List<SavedData> result = new List<SavedData>();
        // Refreshes SaveGameList. The loop below walks it in sorted order, so the result is
        // ordered by day.
        int savedGamesCount = UpdateSaveGameList();
        // Get the save games folder
        string savesFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION);

        for (int i = 0; i < savedGamesCount; i++)
        {
            string path = string.Empty;

            if (!string.IsNullOrEmpty(SaveGameList[i]))
            {
                path = SaveGameList[i];
            }

            // When there are no files the loop body never runs, and the method returns an empty
            // list rather than null.
            Debug.Log("[Globals] Loading game from: " + path);

            // Make sure we have saves to load
            if (!Directory.Exists(savesFolder) || !AnySaveGameExist())
            {
                return null;
            }

            using (Stream stream = File.Open(path, FileMode.Open))
            {
                // Read may return fewer bytes than requested, so the loop keeps reading into the
                // buffer until it returns 0.
                int nRead, length = (int)stream.Length;
                byte[] data = new byte[length];
                int totalRead = 0;
                while ((nRead = stream.Read(data, totalRead, length - totalRead)) > 0)
                {
                    totalRead += nRead;
                }
                Encoding encoding = new UTF8Encoding();
                string json = encoding.GetString(data);
                // An empty file returns null for the whole call, discarding the saves already
                // parsed.
                if (json.Length > 0)
                {
                    SavedData save = JsonConvert.DeserializeObject<SavedData>(json);
                    result.Add(save);
                }
                else
                {
                    Debug.LogWarning("[Globals] Saved game could not be loaded");
                    return null;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Loads the last save game.
    /// </summary>
    /// <returns>
    /// The last save game.
    /// </returns>
    public static SavedData LoadLastSaveGame()
    {
        // Loads the highest-sorted file, which is the latest day, and replaces the live
        // dictionaries and story notes with its contents.
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Saved game ignored");
            return null;
        }

        UpdateSaveGameList();
        // Get the save games folder
        string savesFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION);
        string path = string.Empty;

        // SaveGameList was refreshed just above, so this path reflects the folder as it is now.
        if (!string.IsNullOrEmpty(GetLastSaveGamePath()))
        {
            path = GetLastSaveGamePath();
        }

        Debug.Log("[Globals] Loading game from: " + path);

        // Make sure we have saves to load
        if (!Directory.Exists(savesFolder) || !AnySaveGameExist())
        {
            return null;
        }

        using (Stream stream = File.Open(path, FileMode.Open))
        {
            int nRead, length = (int)stream.Length;
            byte[] data = new byte[length];
            int totalRead = 0;
            while ((nRead = stream.Read(data, totalRead, length - totalRead)) > 0)
            {
                totalRead += nRead;
            }
            Encoding encoding = new UTF8Encoding();
            string json = encoding.GetString(data);
            if (json.Length > 0)
            {
                SavedData save = JsonConvert.DeserializeObject<SavedData>(json);
                // Assignment replaces the dictionaries, so they now hold the deserialized objects.
                // Active, Goals and Tickets are not in the save and keep their current contents.
                GameVariables = save.GameVariables;
                GlobalVariables = save.GlobalVariables;
                LocalVariables = save.LocalVariables;
                Flags = save.Flags;
                Daily = save.Volatile;
                Notebook.entries[Notebook.Tabs.Story] = save.StoryNotes;
                Debug.Log("[Globals] Saved game loaded");
                return save;
            }
            else
            {
                Debug.LogWarning("[Globals] Saved game could not be loaded");
                return null;
            }
        }
    }

    /// <summary>
    /// Loads the specific save game.
    /// </summary>
    /// <returns>
    /// The last save game.
    /// </returns>
    public static SavedData LoadSpecificSaveGame(int day)
    {
        // day is used as an index into the sorted save list, not as a day number.
        // GetSpecificSaveGame also deletes every later save before the file is read.
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Saved game ingnored");
            return null;
        }

        UpdateSaveGameList();
        // Get the save games folder
        string savesFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION);
        // Runs before the existence checks, so later save files are already deleted even if this
        // method then returns null.
        string path = GetSpecificSaveGame(day);

        Debug.Log("[Globals] Loading specific save game from: " + path);

        // Make sure we have saves to load
        if (!Directory.Exists(savesFolder) || !AnySaveGameExist() || path == null)
        {
            return null;
        }

        using (Stream stream = File.Open(path, FileMode.Open))
        {
            int nRead, length = (int)stream.Length;
            byte[] data = new byte[length];
            int totalRead = 0;
            while ((nRead = stream.Read(data, totalRead, length - totalRead)) > 0)
            {
                totalRead += nRead;
            }
            Encoding encoding = new UTF8Encoding();
            string json = encoding.GetString(data);
            if (json.Length > 0)
            {
                SavedData save = JsonConvert.DeserializeObject<SavedData>(json);
                GameVariables = save.GameVariables;
                GlobalVariables = save.GlobalVariables;
                LocalVariables = save.LocalVariables;
                Flags = save.Flags;
                Daily = save.Volatile;
                Notebook.entries[Notebook.Tabs.Story] = save.StoryNotes;
                Debug.Log("[Globals] Saved game loaded");
                return save;
            }
            else
            {
                Debug.LogWarning("[Globals] Saved game could not be loaded");
                return null;
            }
        }
    }

    /// <summary>
    /// Stays null until UpdateSaveGameList first runs. GetSpecificSaveGame, GetLastSaveGamePath and
    /// AnySaveGameExist all read it, so the list must be refreshed first.
    /// </summary>
    public static string[] SaveGameList { get; private set; }

    /// <summary>
    /// Updates the list of save games
    /// </summary>
    public static int UpdateSaveGameList()
    {
        string savesFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION);

        if (Directory.Exists(savesFolder))
        {
            // Takes every file in the folder, whatever its extension.
            SaveGameList = Directory.GetFiles(savesFolder);
        }
        else
        {
            SaveGameList = new string[] { };
        }

        // Sorts by file name. Because day numbers are zero-padded, this puts days 1 to 99 in day
        // order.
        Array.Sort(SaveGameList);
        return SaveGameList.Length;
    }

    /// <summary>
    /// Gets the path to specific save game
    /// </summary>
    /// <returns>The last save game path.</returns>
    public static string GetSpecificSaveGame(int value)
    {
        // Returns null and logs an error for an index outside the list.
        if (value < 0 || value >= SaveGameList.Length)
        {
            Debug.LogError("[Globals] No such save game file");
            return null;
        }
        // Example: with saves for days 1, 2 and 3 at indices 0, 1 and 2, a value of 1 deletes
        // index 2 and returns the day 2 path. SaveGameList is not refreshed afterwards.
        ClearSavedGamesUntillDay(value);
        return SaveGameList[value];
    }

    /// <summary>
    /// Clears the saved games
    /// </summary>
    public static void ClearSavedGames()
    {
        // Ensure we have most up to date info
        UpdateSaveGameList();

        // Deletes every file in the saves folder, going backwards through the refreshed list.
        int savesCount = SaveGameList.Length;
        for (int i = savesCount - 1; i >= 0; i--)
        {
            File.Delete(SaveGameList[i]);
        }
    }

    /// <summary>
    /// Clears the saved games until day. Eg. on day 5th game shows all data up to 4th day (not for 5th)
    /// </summary>
    public static void ClearSavedGamesUntillDay(int value)
    {
        // Deletes entries whose index is greater than value. With a list of five and a value of 2,
        // indices 4 and 3 are removed and 0 to 2 are kept.
        int specificSaveDayClossed = value;
        int savesCount = SaveGameList.Length;
        for (int i = savesCount - 1; i > 0; i--)
        {
            if (i > specificSaveDayClossed)
            {
                File.Delete(SaveGameList[i]);
            }
        }
    }
    public static void ClearLastSavedGame()
    {
        // Ensure we have most up to date info
        UpdateSaveGameList();
        // This deletes the highest-sorted file, which is the latest day, if there is one.
        if (AnySaveGameExist()) File.Delete(SaveGameList[SaveGameList.Length-1]);
    }

    /// <summary>
    /// Gets the path of the last save game.
    /// </summary>
    /// <returns>The last save game path.</returns>
    public static string GetLastSaveGamePath()
    {
        // Returns null when the list is empty. The load methods then skip opening a file because
        // AnySaveGameExist is false.
        if (SaveGameList.Length == 0)
        {
            return null;
        }
        // Return the most recent save (last in array)
        return SaveGameList[SaveGameList.Length - 1];
    }

    /// <summary>
    /// Check if any save games exist
    /// </summary>
    /// <returns><c>true</c>, if any save game exist, <c>false</c> otherwise.</returns>
    public static bool AnySaveGameExist()
    {
        if (SaveGameList.Length > 0)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Parsed form of a comparison such as "$heat&gt;=3". The first operand is always a name. The
    /// second is either a name or, when secondType is Number, the literal in secondValue.
    /// </summary>
    class BoolExpression
    {
        public ArgumentType firstType;
        public string firstName;
        public string comparison;
        public ArgumentType secondType;
        public string secondName;
        public int secondValue;
    }

    /// <summary>
    /// Tells GetLeftValue and GetRightValue which dictionary or getter to read a name from.
    /// </summary>
    enum ArgumentType { Number, LocalVariable, GlobalVariable, Predefined };

    /// <summary>
    /// Compares with the same six operators as the comparisons dictionary. An unknown operator
    /// returns false.
    /// </summary>
    private static bool CheckSingle(int parameter, string condition, int value)
    { 
        switch (condition)
        {
            case ">":
                return parameter > value;
            case ">=":
                return parameter >= value;
            case "==":
                return parameter == value;
            case "!=":
                return parameter != value;
            case "<=":
                return parameter <= value;
            case "<":
                return parameter < value;
            default:
                return false;
        }
    }

    /// <summary>
    /// Checks the fail conditions.
    /// </summary>
    /// <returns>
    /// True means that fail conditions are met.
    /// </returns>
    public static bool CheckFailConditions(List<string> conditions)
    {
        // Null or empty lists mean "no fail condition" and give false, whereas CheckConditions
        // treats the same input as satisfied.
        if (conditions == null || conditions.Count == 0) return false;
        return CheckConditions(conditions);
    }

    /// <summary>
    /// Shared scratch field. ParseExpression overwrites it on every call and returns it.
    /// </summary>
    static BoolExpression expr = null;

    /// <summary>
    /// Checks the conditions.
    /// </summary>
    /// <returns>
    /// True means that all conditions are met.
    /// </returns>
    public static bool CheckConditions(List<string> conditions)
    {
        // ANDs every entry. A null list is true, and so is a list of only empty strings. Example:
        // for ["flag:met", "money>=100"] with the flag set and money at 50, the result is false.
        bool result = true;
        if (conditions == null) return result;
        // There is no early exit. Every entry is evaluated even after one fails, so Lua side
        // effects and "random" draws always happen.
        for (int i = 0; i < conditions.Count; i++)
        {
            string condition = conditions[i];
            if (string.IsNullOrEmpty(condition)) 
            {
                continue;    
            }
            else if(condition.StartsWith("lua_condition_"))
            {
                // PrecompileConditions stored this name, unless its Lua failed to compile or to run:
                // such a condition does not hold.
                luaResult = luaConditions.TryGetValue(condition, out DynValue function) ? lua.Call(function, emptyArgs) : DynValue.False;
                result &= luaResult.Boolean;
            }
            else if (condition.StartsWith("trigger:"))
            {
                condition = condition.Substring(8);
                // Tests membership in the player's activeTriggers array using the name after
                // "trigger:".
                result &= Array.IndexOf(Game.Instance.PC.activeTriggers, condition) >= 0;
            }
            else if (condition.StartsWith("flag:") || condition.StartsWith("auto:"))
            {
                // "auto:" is checked exactly like "flag:". Both prefixes are five characters long,
                // so one Substring handles them.
                condition = condition.Substring(5);
                result &= FlagIsSet(condition);
            }
            else if(condition.StartsWith("daily:"))
            {
                // Goes through FlagIsSet, so "daily:x" is also satisfied by a permanent flag named
                // x.
                condition = condition.Substring(6);
                result &= FlagIsSet(condition);
            }
            else if(condition.StartsWith("not:"))
            {
                condition = condition.Substring(4);
                result &= !FlagIsSet(condition);
            }
            else if (condition.StartsWith("active:"))
            {
                // "active:" and "inactive:" test the Active dictionary, not the flags.
                condition = condition.Substring(7);
                result &= Active.ContainsKey(condition);
            }
            else if (condition.StartsWith("inactive:"))
            {
                condition = condition.Substring(9);
                result &= !Active.ContainsKey(condition);
            }
            else {
                // Any other text must be a comparison. Text that fails to parse is logged and
                // leaves result unchanged, so it does not block the other conditions.
                BoolExpression expression = ParseExpression(condition);
                if(expression != null)
                {
                    result &= comparisons[expression.comparison](GetLeftValue(expression), GetRightValue(expression));
                }
                else
                {
                    Debug.LogError("[Globals] Invalid condition: " + condition);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Group 1 is the left name with an optional $ or # prefix, group 3 the operator, and group 5 a
    /// signed number or a name. Groups 2 and 4 take any spaces. The two-character operators come
    /// first in the alternation, so "&gt;=" is not read as "&gt;". The pattern is not anchored, so
    /// it matches the first comparison found anywhere in the text.
    /// </summary>
    private static Regex expressionRegEx = new Regex(@"([#\$]?[a-z_]+)(\s*)(==|!=|>=|<=|>|<)(\s*)([\+\-\d]+|[#\$]?[a-z_]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// Caches the Match per distinct expression string so the regex runs once per string. The
    /// operand checks below still run on every call.
    /// </summary>
    private static Dictionary<string, Match> matchDict = new Dictionary<string, Match>();
    private static Match match;
    private static BoolExpression ParseExpression(string expression)
    {
        if (!matchDict.ContainsKey(expression))
        {
            match = expressionRegEx.Match(expression);
            matchDict.Add(expression, match);
        }
        else
        {
            match = matchDict[expression];
        }
    
        expr = null;
        // This pattern always has six groups (the whole match plus five), so in practice the test
        // rests on Success.
        if (match.Success && match.Groups.Count == 6)
        {
            expr = new BoolExpression();
            string name = match.Groups[1].Value;
            // An unknown "$" or "#" name on the left is created with value 0 and logged, and the
            // expression still parses.
            if (name.StartsWith("$"))
            {
                expr.firstName = name.Substring(1);
                expr.firstType = ArgumentType.GlobalVariable;
                if (!GlobalVariables.ContainsKey(expr.firstName))
                {
                    GlobalVariables[expr.firstName] = 0;
                    InvalidGlobal(name, expression);
                }
            }
            else if (name.StartsWith("#"))
            {
                expr.firstName = name.Substring(1);
                expr.firstType = ArgumentType.LocalVariable;            
                if (!LocalVariables.ContainsKey(expr.firstName))
                {
                    LocalVariables[expr.firstName] = 0;
                    InvalidLocal(name, expression);
                }
            }
            else
            {
                // An unknown predefined name cannot be created, so the expression is rejected.
                if (!predefinedVariables.ContainsKey(name))
                {
                    InvalidPredefined(name, expression);
                    return null;
                }
                expr.firstName = name;
                expr.firstType = ArgumentType.Predefined;            
            }
            expr.comparison = match.Groups[3].Value;
            string value = match.Groups[5].Value;
            // A number is tried first, so "+5" and "-3" become literals. Text such as "5-3"
            // matches group 5 but fails to parse, and then fails the name lookups too.
            if(int.TryParse(value, out expr.secondValue))
            {
                expr.secondType = ArgumentType.Number;
            }
            else if (value.StartsWith("$"))
            {
                expr.secondName = value.Substring(1);
                expr.secondType = ArgumentType.GlobalVariable;
                // Unlike the left side, an unknown right-side variable is not created and the
                // whole expression is rejected.
                if (!GlobalVariables.ContainsKey(expr.secondName))
                {
                    InvalidGlobal(value, expression);
                    return null;
                }
            }
            else if (value.StartsWith("#"))
            {
                expr.secondName = value.Substring(1);
                expr.secondType = ArgumentType.LocalVariable;
                if (!LocalVariables.ContainsKey(expr.secondName))
                {                
                    InvalidLocal(value, expression);
                    return null;
                }
            }
            else
            {
                if (!predefinedVariables.ContainsKey(value))
                {
                    InvalidPredefined(value, expression);
                    return null;
                }
                expr.secondName = value;
                expr.secondType = ArgumentType.Predefined;
            }
        }
        return expr;
    }

    /// <summary>
    /// Read-only names usable in comparisons and through the Lua "game" table. "invalid" is issued
    /// minus valid, and "caught" is spawned minus missed. "random" draws a new value from 1 to 100
    /// each time it is read.
    /// </summary>
    private static Dictionary<string, Func<int>> predefinedVariables = new Dictionary<string, Func<int>>() {
        { "police", delegate() { return Police; } },
        { "people", delegate() { return People; } },
        { "mafia", delegate() { return Mafia; } },
        { "gang", delegate() { return Gang; } },
        { "stamina", delegate() { return Stamina; } },
        { "money", delegate() { return Money; } },
        { "day", delegate() { return CurrentDay; } },
        { "time", delegate() { return Game.CurrentGameTime(); } },
        { "left", delegate() { return Left; } },
        { "center", delegate() { return Center; } },
        { "right", delegate() { return Right; } },
        { "tickets", delegate() { return TicketsIssued; } },
        { "quota", delegate() { return TicketsRequired; } },
        { "valid", delegate() { return TicketsValid; } },
        { "invalid", delegate() { return TicketsIssued - TicketsValid; } },
        { "random", delegate() { return Random(); } },
        { "thieves", delegate() { return ThievesSpawned; } },
        { "caught", delegate() { return ThievesSpawned - ThievesMissed; } },
        { "poker", delegate() { return GetPokerResult(); } },
        { "suspect", delegate() { return Suspect; } },
        { "towed", delegate() { return Towed; } },
        { "bribes", delegate() { return Bribes; } },
        { "parked", delegate() { return GetParkedCars(); } }
    };

    /// <summary>
    /// Looked up by the operator text captured in group 3, so the keys must match the regex
    /// alternatives exactly.
    /// </summary>
    private static Dictionary<string, Func<int, int, bool>> comparisons = new Dictionary<string, Func<int, int, bool>>() {
        { ">", delegate(int l, int r) { return l > r; } },
        { "<", delegate(int l, int r) { return l < r; } },
        { ">=", delegate(int l, int r) { return l >= r; } },
        { "<=", delegate(int l, int r) { return l <= r; } },
        { "==", delegate(int l, int r) { return l == r; } },
        { "!=", delegate(int l, int r) { return l != r; } }
    };

    /// <summary>
    /// None of these patterns is anchored, so each can match anywhere in a reward string, and the
    /// greedy group takes everything after the first occurrence of the prefix and colon.
    /// </summary>
    public static Regex flagRegEx = new Regex(@"flag:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex clearRegEx = new Regex(@"clear:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex volatileRegEx = new Regex(@"volatile:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex dailyRegEx = new Regex(@"daily:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex policeRegEx = new Regex(@"police:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex peopleRegEx = new Regex(@"people:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex mafiaRegEx = new Regex(@"mafia:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex gangRegEx = new Regex(@"gang:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex storyRegEx = new Regex(@"story:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex staminaRegEx = new Regex(@"stamina:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex moneyRegEx = new Regex(@"money:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex bribesRegEx = new Regex(@"bribes:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex sleepRegEx = new Regex(@"sleep:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex showactorRegEx = new Regex(@"showactor:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex hideactorRegEx = new Regex(@"hideactor:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex disableNewcomersRegEx = new Regex(@"disablenewcomers:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex enableNewcomersRegEx = new Regex(@"enablenewcomers:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex disablePatronsRegEx = new Regex(@"disablepatrons:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex enablePatronsRegEx = new Regex(@"enablepatrons:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex noteRegEx = new Regex(@"note:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex doneRegEx = new Regex(@"done:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex cutsceneRegEx = new Regex(@"cutscene:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex garbageRegEx = new Regex(@"garbage:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex parkingRegEx = new Regex(@"parking:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex gameoverRegEx = new Regex(@"gameover:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex timeRegEx = new Regex(@"time:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex skipRegEx = new Regex(@"skip:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex gotoRegEx = new Regex(@"goto:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex arrestRegEx = new Regex(@"arrest:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex parkRegEx = new Regex(@"park:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// Would also match inside "unreserveslot:..." strings. ProcessRewards guards against this by
    /// requiring the match to cover the whole reward.
    /// </summary>
    public static Regex reserveslotRegEx = new Regex(@"reserveslot:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex unreserveslotRegEx = new Regex(@"unreserveslot:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex enableticketsRegEx = new Regex(@"enabletickets:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex disableticketsRegEx = new Regex(@"disabletickets:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex towingRegEx = new Regex(@"towing:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex teleportRegEx = new Regex(@"teleport:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    public static Regex wwiseRegEx = new Regex(@"wwise:(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// The greedy first group takes everything up to the last colon. "heat:+2" gives key "heat" and
    /// value "+2", and "a:b:3" gives key "a:b".
    /// </summary>
    public static Regex varRegEx = new Regex(@"(.+):(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    public static int Random()
    {
        // Range(0, 100) gives 0 to 99, so the result is 1 to 100.
        return UnityEngine.Random.Range(0, 100) + 1;
    }

    private static int GetLeftValue(BoolExpression expression)
    {
        // The left operand is always a name, so the Number case is not handled here and the final
        // 0 is a fallback.
        if(expression.firstType == ArgumentType.Predefined)
        {
            return predefinedVariables[expression.firstName]();
        }
        if(expression.firstType == ArgumentType.LocalVariable)
        {
            return LocalVariables[expression.firstName];
        }
        if(expression.firstType == ArgumentType.GlobalVariable)
        {
            return GlobalVariables[expression.firstName];
        }
        return 0;
    }

    private static int GetRightValue(BoolExpression expression)
    {
        // Variable operands are read at evaluation time, not parse time, so the comparison sees
        // current values.
        if (expression.secondType == ArgumentType.Predefined)
        {
            return predefinedVariables[expression.secondName]();
        }
        if (expression.secondType == ArgumentType.LocalVariable)
        {
            return LocalVariables[expression.secondName];
        }
        if(expression.secondType == ArgumentType.GlobalVariable)
        {
            return GlobalVariables[expression.secondName];
        }
        if (expression.secondType == ArgumentType.Number)
        {
            return expression.secondValue;
        }
        return 0;
    }

    private static int GetParkedCars()
    {
        // Queries the traffic manager twice, once for the log and once for the result.
        Debug.Log("[Globals] Parked Cars: " + Game.Instance.trafficManager.GetUsedSlots());
        return Game.Instance.trafficManager.GetUsedSlots();
    }

    private static int GetPokerResult()
    {
        return MGPoker.GetFinalResult();
    }

    /// <summary>
    /// Invalids the predefined.
    /// </summary>
    /// <param name='name'>
    /// Name.
    /// </param>
    /// <param name='expression'>
    /// Expression.
    /// </param>
    private static void InvalidPredefined(string name, string expression)
    {
        // These three only log. The caller decides whether the expression is rejected.
        Debug.LogWarningFormat("[Globals] Invalid predefined variable: {0} in expression: {1}", name, expression);
    }

    /// <summary>
    /// Invalids the local.
    /// </summary>
    /// <param name='name'>
    /// Name.
    /// </param>
    /// <param name='expression'>
    /// Expression.
    /// </param>
    private static void InvalidLocal(string name, string expression)
    {
        Debug.LogWarningFormat("[Globals] Undefined local variable: {0} in expression: {1}", name, expression);
    }

    /// <summary>
    /// Invalids the global.
    /// </summary>
    /// <param name='name'>
    /// Name.
    /// </param>
    /// <param name='expression'>
    /// Expression.
    /// </param>
    private static void InvalidGlobal(string name, string expression)
    {
        Debug.LogWarningFormat("[Globals] Undefined global variable: {0} in expression: {1}", name, expression);
    }

    /// <summary>
    /// Cleans the single data string.
    /// </summary>
    public static string CleanSingle(string data)
    {
        // Lua text is kept as it is, because removing spaces would join keywords such as "return"
        // and "and" to their operands. Other strings lose all spaces and tabs: "money >= 100"
        // becomes "money>=100".
        if(data.StartsWith("lua"))
        {
            return data;
        }

        return data.Replace(" ", string.Empty).Replace("\t", string.Empty);
    }
    
    /// <summary>
	/// Cleans the data.
	/// </summary>
	public static List<string> CleanData(List<string> data)
	{
        // Returns a new list and leaves the input unchanged.
        List<string> result = new List<string>();
        foreach(string next in data)
        {
            result.Add(CleanSingle(next));
        }
        return result;
	}

    /// <summary>
    /// Displays the notifiers.
    /// </summary>
    /// <returns>
    /// The notification.
    /// </returns>
    /// <param name='match'>
    /// Match.
    /// </param>
    /// <param name='info'>
    /// Info.
    /// </param>
    public static int ProcessSingleMatch(Match match, string info)
    {
        // Returns the parsed amount for a "stat:value" match and queues floating text for it. It
        // returns 0 when there is no match or the value is not an integer. Callers add the result
        // to a stat, so the 0 is harmless.
        if (match.Success && match.Groups.Count == 2)
        { //value		
            int value;
            bool plus = false;
            if (int.TryParse(match.Groups[1].Value, out value))
            {
                Color color = Color.cyan;
                string text = string.Empty;
                switch (info)
                {
                    case "POLICE":
                        color = POLICE_COLOR;
                        text = "M_FLOAT_POLICE";
                        break;
                    case "PEOPLE":
                        color = PEOPLE_COLOR;
                        // People changes show only "+" or "-" in the text, while the other stats
                        // show the number itself.
                        plus = true;
                        text = "M_FLOAT_PEOPLE";
                        break;
                    case "MAFIA":
                        color = MAFIA_COLOR;
                        text = "M_FLOAT_MAFIA";
                        break;
                    case "GANG":
                        color = GANG_COLOR;
                        text = "M_FLOAT_GANG";
                        break;
                    case "STAMINA":
                        color = STAMINA_COLOR;
                        text = "M_FLOAT_STAMINA";
                        break;
                    case "MONEY":
                        color = MONEY_COLOR;
                        text = "M_FLOAT_MONEY";
                        break;
                }
                // Bribes pass an empty info string, so their amount is applied without any
                // floating text.
                if(info != string.Empty)
                {
                    if(plus)
                    {
                        string sign = "+";
                        // An amount of 0 takes the "+" sign.
                        if(value < 0)
                        {
                            sign = "-";
                        }
                        TextEmitter.QueueEmit(string.Format(Strings.GetCodeString(text), sign, info), color, false);
                    }
                    else
                    {
                        TextEmitter.QueueEmit(string.Format(Strings.GetCodeString(text), value, info), color, false);
                    }
                }
                return value;
            }
            else
            {                
                Debug.LogWarning(string.Format("[Rewards Processor] Invalid value for {1}: {0}", match.Groups[1].Value, info));
            }
        }
        return 0;
    }

    private static void OtherEmitters(string reward)
    {
        // Any reward beginning with "note" or "done" shows one generic note message. What it
        // carries is handled separately by the note and done patterns.
        if (reward.StartsWith("note") || reward.StartsWith("done"))
        {
            TextEmitter.QueueEmit(Strings.GetCodeString("M_FLOAT_NOTE"), NOTE_COLOR, true);
        }
    }

    /// <summary>
    /// Processes the rewards.
    /// </summary>
    /// <param name='rewards'>
    /// Rewards.
    /// </param>
    private static void ProcessRewards(List<string> rewards)
    {
        // Each non-Lua reward is tested against every pattern below in turn, so a single string
        // can trigger more than one handler if it contains several prefixes.
        for (int i = 0; i < rewards.Count; i++)
        {
            string reward = rewards[i];
            // Names made by PrecompileRewards refer to Lua functions defined in the shared script
            // and are called directly.
            if(reward.StartsWith("lua_reward_"))
            {
                lua.Call(lua.Globals[reward]);
            }
            else
            {
                // "die", "alleydie" and "end" must match the whole string exactly.
                if (reward == "die")
                {
                    Game.Instance.PC.ChangeState(PlayerState.Die);
                }
                if (reward == "alleydie")
                {
                    Game.Instance.PC.ChangeState(PlayerState.AlleyDead);
                }
                // All six stat lines run for every reward. A non-matching one adds 0, and the
                // setters' change check turns that into no log and no notebook update.
                Police += ProcessSingleMatch(policeRegEx.Match(reward), "POLICE");
                People += ProcessSingleMatch(peopleRegEx.Match(reward), "PEOPLE");
                Mafia += ProcessSingleMatch(mafiaRegEx.Match(reward), "MAFIA");
                Gang += ProcessSingleMatch(gangRegEx.Match(reward), "GANG");
                Stamina += ProcessSingleMatch(staminaRegEx.Match(reward), "STAMINA");
                Money += ProcessSingleMatch(moneyRegEx.Match(reward), "MONEY");
                Bribes += ProcessSingleMatch(bribesRegEx.Match(reward), string.Empty);
                OtherEmitters(reward);

                Match match = flagRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    SetFlag(flagval);
                }

                match = volatileRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    SetDailyFlag(flagval);
                }

                // "volatile:" and "daily:" both set a daily flag.
                match = dailyRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    SetDailyFlag(flagval);
                }

                // Clears the name from both Flags and Daily through ClearFlag.
                match = clearRegEx.Match(reward);
                if(match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    ClearFlag(flagval);
                }

                match = noteRegEx.Match(reward);
                if(match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    Notebook.AddEntry(flagval);
                }

                match = doneRegEx.Match(reward);
                if(match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    Notebook.DoneEntry(flagval);
                }

                match = cutsceneRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    Game.Instance.CreateCutscene(flagval);
                    Debug.Log("[Globals] Cut scene: " + match.Groups[1].Value);
                }

                match = garbageRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    // Only "enable" and "disable" change the state. Any other argument is only
                    // logged.
                    if (match.Groups[1].Value == "enable")
                    {
                        GarbageManager.IsActive = true;
                    }
                    else if (match.Groups[1].Value == "disable")
                    {
                        GarbageManager.IsActive = false;
                    }
                    Debug.Log("[Globals] Garbage: " + match.Groups[1].Value);
                }

                match = parkingRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    // The wording is inverted: "enable" sets IsParkingDisallowed to false.
                    if (match.Groups[1].Value == "enable")
                    {
                        TrafficManager.Instance.IsParkingDisallowed = false;
                    }
                    else if (match.Groups[1].Value == "disable")
                    {
                        TrafficManager.Instance.IsParkingDisallowed = true;
                    }
                    Debug.Log("[Globals] Parking allowed: " + match.Groups[1].Value);
                }

                // Only records the reason and the end-of-day value, and does not stop anything
                // here.
                match = gameoverRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    EndDay = Game.EndDayReasons.GameOver;
                    GameOverReason = match.Groups[1].Value;
                    Debug.Log("[Globals] Game over: " + GameOverReason);
                }

                match = sleepRegEx.Match(reward);
                int sleepval;
                // Non-numeric or non-positive values leave Sleep unchanged.
                if (match.Success && match.Groups.Count == 2 && int.TryParse(match.Groups[1].Value, out sleepval))
                {
                    if (sleepval > 0)
                    {
                        Sleep = sleepval;
                    }
                }

                match = disableNewcomersRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    InteriorsManager.Instance.EnableInteriorNewcomers(false, match.Groups[1].Value);
                }

                match = enableNewcomersRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    InteriorsManager.Instance.EnableInteriorNewcomers(true, match.Groups[1].Value);
                }

                match = enablePatronsRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    InteriorsManager.Instance.EnableInteriorPatrons(true, match.Groups[1].Value);
                }

                match = disablePatronsRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    InteriorsManager.Instance.EnableInteriorPatrons(false, match.Groups[1].Value);
                }

                // Only one actor name of each kind is kept. A later reward replaces an earlier
                // one.
                match = showactorRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    ActorToShow = match.Groups[1].Value;
                }

                match = hideactorRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    ActorToHide = match.Groups[1].Value;
                }

                match = skipRegEx.Match(reward);
                int skipval;
                // Only 1 to 799 is accepted. Other numbers are ignored without a log.
                if (match.Success && match.Groups.Count == 2 && int.TryParse(match.Groups[1].Value, out skipval))
                {
                    if (skipval > 0 && skipval < 800)
                    {
                        Game.Instance.storyManager.SkipTime(skipval);
                    }
                }

                match = gotoRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    GoTo = match.Groups[1].Value;
                    Debug.Log("[Globals] Go to conversation: " + GoTo);
                }

                match = arrestRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string flagval = match.Groups[1].Value;
                    // In a talk the NPC is also removed from the story manager. In an interior
                    // only the arrestee is recorded. In any other state nothing happens apart from
                    // a warning.
                    if (Game.Instance.PC.CurrentState == PlayerState.Talk)
                    {
                        Debug.Log("[Globals] Arresting NPC: " + flagval);
                        Game.Instance.PC.Arrestee = flagval;
                        Game.Instance.storyManager.RemoveNPC(flagval);
                    }
                    else if (Game.Instance.PC.CurrentState == PlayerState.Interior)
                    {
                        Debug.Log("[Globals] Arresting Interior NPC: " + flagval);
                        Game.Instance.PC.Arrestee = flagval;
                    }
                    else
                    {
                        Debug.LogWarning("[Globals] Arrest reward only works with NPC conversations or interiors");
                    }
                }

                match = unreserveslotRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    int slot;
                    // If the argument is not a number, TryParse leaves slot at 0, and 0 is passed
                    // on.
                    int.TryParse(match.Groups[1].Value, out slot);
                    if (Game.Instance.trafficManager != null)
                    {
                        if (Game.Instance.trafficManager.UnReserveSlotForEventCars(slot))
                        {
                            Debug.LogFormat("[Globals] Unreserve slot {0} for event car", slot);
                        }
                        else
                        {
                            Debug.LogFormat("[Globals] Cannot unreserve slot {0} for event car", slot);
                        }
                    }
                }

                match = reserveslotRegEx.Match(reward);
                // Requiring the match to span the whole string keeps "unreserveslot:3" from also
                // reserving slot 3.
                if (match.Success && match.Value.Length == reward.Length && match.Groups.Count == 2)
                {
                    int slot;
                    int.TryParse(match.Groups[1].Value, out slot);
                    if (Game.Instance.trafficManager != null)
                    {
                        Game.Instance.trafficManager.ReserveSlotForEventCars(slot);                        
                        Debug.LogFormat("[Globals] Try Reserve slot {0} for event car", slot);
                    }
                }

                match = enableticketsRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    int slot;
                    // Enabling and disabling tickets report whether the traffic manager accepted
                    // the slot. The outcome is only logged.
                    int.TryParse(match.Groups[1].Value, out slot);
                    if (Game.Instance.trafficManager != null)
                    {
                        if (Game.Instance.trafficManager.EnableTicketsForSlot(slot))
                        {
                            Debug.LogFormat("[Globals] Enable tickets for slot: {0}", slot);
                        }
                        else
                        {
                            Debug.LogFormat("[Globals] Cannot enable tickets for slot: {0}", slot);
                        }
                    }
                }

                match = disableticketsRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    int slot;
                    int.TryParse(match.Groups[1].Value, out slot);
                    if (Game.Instance.trafficManager != null)
                    {
                        if (Game.Instance.trafficManager.DisableTicketsForSlot(slot))
                        {
                            Debug.LogFormat("[Globals] Disable tickets for slot: {0}", slot);
                        }
                        else
                        {
                            Debug.LogFormat("[Globals] Cannot disable tickets for slot: {0}", slot);
                        }
                    }
                }

                match = towingRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    // Unlike the slot rewards, this uses the traffic manager without a null check.
                    if (match.Groups[1].Value == "enable")
                    {
                        Game.Instance.trafficManager.IsTowingAllowed = true;
                    }
                    else if (match.Groups[1].Value == "disable")
                    {
                        Game.Instance.trafficManager.IsTowingAllowed = false;
                    }
                    Debug.Log("[Globals] Towing: " + match.Groups[1].Value);
                }

                // The argument is passed to the traffic manager as text, with no parsing here.
                match = parkRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string arg = match.Groups[1].Value;
                    if (Game.Instance.trafficManager != null)
                    {
                        Game.Instance.trafficManager.AddSpecificEventCar(arg);
                    }
                }

                match = timeRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string arg = match.Groups[1].Value;
                    // Only "stop" and "start" are recognized. Other arguments do nothing.
                    if (arg == "stop")
                    {
                        Game.Instance.PauseTime(true);
                        Debug.Log("[Globals] Time stopped");
                    }
                    else if (arg == "start")
                    {
                        Game.Instance.PauseTime(false);
                        Debug.Log("[Globals] Time started");
                    }
                }

                match = teleportRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string arg = match.Groups[1].Value;
                    Game.Instance.PC.PrepareTeleport(arg);                    
                }

                // Posts the argument as a global sound event, with no object attached.
                match = wwiseRegEx.Match(reward);
                if (match.Success && match.Groups.Count == 2)
                {
                    string arg = match.Groups[1].Value;
                    Debug.Log("[Globals] Wwise global event: " + arg);
                    Sounds.PostEvent(arg, null);
                }

                if (reward == "end")
                {
                    EndDay = Game.EndDayReasons.AbortNoFadeOut;
                }

                // The prefix is stripped before UpdateVariables, so "$heat:+2" adds 2 to
                // GlobalVariables["heat"]. The "#" check follows on the stripped string.
                if (reward.StartsWith("$"))
                {
                    reward = reward.Substring(1);
                    UpdateVariables(GlobalVariables, reward);
                }
                if (reward.StartsWith("#"))
                {
                    reward = reward.Substring(1);
                    UpdateVariables(LocalVariables, reward);
                }
            }
        }
    }

    /// <summary>
    /// Sets the local variable.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public static void SetLocalVariable(string name, int value)
    {
        // Creates the key if needed and overwrites any existing value.
        LocalVariables[name] = value;
    }

    /// <summary>
    /// Clears the local variables.
    /// </summary>
    public static void ClearLocalVariables()
    {
        LocalVariables.Clear();
    }

    /// <summary>
    /// Clears the globals variables.
    /// </summary>
    public static void ClearGlobalVariables()
    {
        GlobalVariables.Clear();
    }

    /// <summary>
    /// Resets the game variables to defaults.
    /// </summary>
    public static void ClearGameVariables()
    {
        // Resets only GameVariables, through the same defaults the static constructor uses.
        InitializeGameVariables();
    }

    /// <summary>
    /// Sets the global variable.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public static void SetGlobalVariable(string name, int value)
    {
        GlobalVariables[name] = value;
    }

    /// <summary>
    /// Gets the global variable.
    /// </summary>
    /// <param name="variable">Variable.</param>
    public static int GetGlobalVariable(string variable)
    {
        // Goes through GetGlobals, so reading an unknown name creates it with value 0.
        return GetGlobals(variable);
    }

    /// <summary>
    /// Updates the variables.
    /// </summary>
    /// <param name="variables"></param>
    /// <param name="reward"></param>
    private static void UpdateVariables(Dictionary<string, int> variables, string reward)
    {
        // A missing key is created at 0 first, so a relative change starts from zero. "coins:+5"
        // on a new key gives 5.
        Match match = varRegEx.Match(reward);
        if (match.Success && match.Groups.Count == 3)
        {
            // A leading sign makes the change relative. "heat:+2" adds 2, "heat:-1" subtracts 1,
            // and "heat:4" sets 4.
            bool relative = match.Groups[2].Value.StartsWith("+") || match.Groups[2].Value.StartsWith("-");
            string key = match.Groups[1].Value;
            int value;
            if (int.TryParse(match.Groups[2].Value, out value))
            {
                if(!variables.ContainsKey(key))
                {
                    variables[key] = 0;
                }
                if (relative)
                {
                    variables[key] += value;
                }
                else
                {
                    variables[key] = value;
                }
            }
            else
            {
                Debug.LogWarningFormat("[Globals] Invalid value for variable: {0}", reward);
            }
        }
        else
        {
            Debug.LogWarningFormat("[Globals] Invalid format for variable : {0}", reward);
        }
    }

    /// <summary>
    /// A multicast delegate. The static constructor subscribes HandleGlobalRewards, and Rewards and
    /// Penalties call every subscriber in turn.
    /// </summary>
    [HideInInspector]
    public static Action<List<string>> RewardsHandlers;

    private static void HandleGlobalRewards(List<string> arguments)
    {
        // An empty list is ignored, so ProcessRewards never sees one from this path.
        if (arguments.Count == 0) return;

        ProcessRewards(arguments);
    }

    /// <summary>
    /// Rewards the specified arguments.
    /// </summary>
    /// <param name='arguments'>
    /// Arguments.
    /// </param>
    public static void Rewards(List<string> arguments)
    {
        // Rewards and Penalties do the same thing: both pass the list to every subscribed handler.
        RewardsHandlers(arguments);
    }

    /// <summary>
    /// Rewards for NPC
    /// </summary>
    /// <param name='arguments'>
    /// Arguments.
    /// </param>
    public static void Penalties(List<string> arguments)
    {
        RewardsHandlers(arguments);
    }

    #endregion

    #region LUA

    /// <summary>
    /// Runs once in the static constructor. It defines proxy tables whose metatables send every
    /// read and write to the C# callbacks registered there. Writes to "triggers" and "active" are
    /// ignored. Writes to "goals" and "tickets" both end up in SetTickets.
    /// </summary>
    static string initLua = @"

flags = {}
flagsmt = {}
setmetatable(flags, flagsmt)
flagsmt.__index = function (table, key)
  return GetFlag(key)
end
flagsmt.__newindex = function (table, key, value)
  SetFlag(key, value)
end

daily = {}
dailymt = {}
setmetatable(daily, dailymt)
dailymt.__index = function (table, key)
  return GetDaily(key)
end
dailymt.__newindex = function (table, key, value)
  SetDaily(key, value)
end

globals = {}
globalsmt = {}
setmetatable(globals, globalsmt)
globalsmt.__index = function (table, key)
  return GetGlobals(key)
end
globalsmt.__newindex = function (table, key, value)
  SetGlobals(key, value)
end

game = {}
gamemt = {}
setmetatable(game, gamemt)
gamemt.__index = function (table, key)
  return GetGame(key)
end
gamemt.__newindex = function (table, key, value)
  SetGame(key, value)
end

triggers = {}
triggersmt = {}
setmetatable(triggers, triggersmt)
triggersmt.__index = function (table, key)
  return IsTrigger(key)
end
triggersmt.__newindex = function (table, key, value)
end

active = {}
activemt = {}
setmetatable(active, activemt)
activemt.__index = function (table, key)
  return GetActive(key)
end
activemt.__newindex = function (table, key, value)
end

tickets = {}
ticketsmt = {}
setmetatable(tickets, ticketsmt)
ticketsmt.__index = function (table, key)
  return GetTickets(key)
end
ticketsmt.__newindex = function (table, key, value)
  SetTickets(key, value)
end

goals = {}
goalsmt = {}
setmetatable(goals, goalsmt)
goalsmt.__index = function (table, key)
  return GetGoals(key)
end
goalsmt.__newindex = function (table, key, value)
  SetGoals(key, value)
end
";

    /// <summary>
    /// A single interpreter shared by all conditions and rewards. Every precompiled function is a
    /// global in this script.
    /// </summary>
    private static MoonSharp.Interpreter.Script lua = new MoonSharp.Interpreter.Script();
    /// <summary>
    /// Maps each generated "lua_condition_" name to its compiled function so CheckConditions can
    /// call it without a global lookup.
    /// </summary>
    private static Dictionary<string, DynValue> luaConditions = new Dictionary<string, DynValue>();
    /// <summary>
    /// Reused for every condition call, because condition functions take no arguments.
    /// </summary>
    private static DynValue[] emptyArgs = new DynValue[] { };
    /// <summary>
    /// Shared holder for the latest condition result, read right after each call.
    /// </summary>
    private static DynValue luaResult = null;

    /// <summary>
    /// Static field initializers, including lua and the dictionaries, run before this body, so they
    /// are ready when it uses them.
    /// </summary>
    static Globals()
    {
        InitializeGameVariables();
        RewardsHandlers += HandleGlobalRewards;
        TeleportationEnabled = false;
        
        // Exposes C# methods under the names that initLua's metamethods call. The metamethods look
        // these names up when a table is accessed.
        lua.Globals["GetFlag"] = (Func<string, bool>)GetFlag;
        lua.Globals["GetGame"] = (Func<string, int>)GetGame;
        lua.Globals["GetDaily"] = (Func<string, int>)GetDaily;
        lua.Globals["GetGlobals"] = (Func<string, int>)GetGlobals;
        lua.Globals["IsTrigger"] = (Func<string, bool>)IsTrigger;
        lua.Globals["GetActive"] = (Func<string, bool>)GetActive;
        lua.Globals["GetTickets"] = (Func<string, int>)GetTickets;
        lua.Globals["GetGoals"] = (Func<string, int>)GetGoals;
        lua.Globals["SetFlag"] = (Action<string, bool>)SetFlag;
        lua.Globals["SetGame"] = (Action<string, int>)SetGame;
        lua.Globals["SetDaily"] = (Action<string, int>)SetDaily;
        lua.Globals["SetGlobals"] = (Action<string, int>)SetGlobals;
        lua.Globals["SetTickets"] = (Action<string, int>)SetTickets;
        lua.Globals["SetGoals"] = (Action<string, int>)SetGoals;
        lua.Globals["random"] = (Func<int, int>)LuaRandom;
        lua.Globals["slot"] = (Func<int, int>)SlotState;
        lua.Globals["radio_start"] = (Func<bool>)StartRadioAnim;
        lua.Globals["radio_end"] = (Func<bool>)StopRadioAnim;
        lua.Globals["repeat_event"] = (Func<bool>)RepeatEvent;

        // Runs last, after the callbacks are in place.
        lua.DoString(initLua);
    }

    public static int LuaRandom(int max)
    {
        // Returns 1 to max. For example, random(6) in Lua gives 1 to 6.
        return UnityEngine.Random.Range(0, max) + 1;
    }

    public static bool RepeatEvent()
    {
        // Always returns true so it can sit inside a Lua condition joined by "and" without
        // changing the result.
        if(Game.Instance != null && Game.Instance.storyManager != null)
        {
            Game.Instance.storyManager.repeatEvent = true;
        }
        return true;
    }

    public static bool StartRadioAnim()
    {
        // The RadioStarted check means repeated calls play the start animation only once until
        // radio_end runs. The method always returns true for use inside conditions.
        if(!Conversations.Instance.RadioStarted)
        {
            Conversations.Instance.RadioStarted = true;
            Game.Instance.PC.PlayAnimation(Player.Animations.RadioStart, 1f);
        }
        return true;
    }

    public static bool StopRadioAnim()
    {
        if (Conversations.Instance.RadioStarted)
        {
            Game.Instance.PC.PlayAnimation(Player.Animations.RadioStop, 1f);
            Conversations.Instance.RadioStarted = false;
        }
        return true;
    }

    private static bool GetFlag(string flag)
    {
        // Same test as FlagIsSet, so the Lua "flags" table sees daily flags too.
        return Flags.ContainsKey(flag) || Daily.ContainsKey(flag);
    }

    private static bool GetActive(string flag)
    {
        return Active.ContainsKey(flag);
    }

    private static int GetGame(string variable)
    {
        // Uses the dictionary indexer, so a name not in predefinedVariables throws instead of
        // returning a default.
        return predefinedVariables[variable]();
    }

    private static int GetDaily(string variable)
    {
        // Reading an unknown daily variable from Lua creates it with value 0, so later comparisons
        // find the key.
        if(!LocalVariables.ContainsKey(variable))
        {
            LocalVariables[variable] = 0;
        }
        return LocalVariables[variable];
    }

    public static int GetGlobals(string variable)
    {
        // Public, and also used by GetGlobalVariable. Reading creates missing names with 0, the
        // same as GetDaily.
        if(!GlobalVariables.ContainsKey(variable))
        {
            GlobalVariables[variable] = 0;
        }
        return GlobalVariables[variable];
    }

    private static int GetGoals(string variable)
    {
        // Only the five known goal names are read, and any other name gives 0. Those five keys
        // must already be in Goals.
        switch (variable)
        {
            case "any":
                return Goals["any"];
            case "parking":
                return Goals["parking"];
            case "tires":
                return Goals["tires"];
            case "lights":
                return Goals["lights"];
            case "tow":
                return Goals["tow"];
        }
        return 0;
    }

    private static void SetGoals(string variable, int value)
    {
        // Goals and tickets share one write path, so "goals.parking = 3" and "tickets.parking = 3"
        // have the same effect.
        SetTickets(variable, value);
    }

    private static int GetTickets(string variable)
    {
        // "issued" and "any" both give TicketsIssued, and "tow" reads Towed. Unknown names give 0.
        switch (variable)
        {
            case "issued":
                return TicketsIssued;
            case "quota":
                return TicketsRequired;
            case "valid":
                return TicketsValid;
            case "invalid":
                return TicketsIssued - TicketsValid;
            case "any":
                return TicketsIssued;
            case "parking":
                return Tickets["parking"];
            case "tires":
                return Tickets["tires"];
            case "lights":
                return Tickets["lights"];
            case "tow":
                return Towed;
        }
        return 0;
    }

    private static void SetTickets(string variable, int value)
    {
        // An unknown name writes no goal but still recomputes TicketsRequired and notifies the
        // notebook.
        switch (variable)
        {
            case "any":
                Goals["any"] = value;
                break;
            case "parking":
                Goals["parking"] = value;
                break;
            case "tires":
                Goals["tires"] = value;
                break;
            case "lights":
                Goals["lights"] = value;
                break;
            case "tow":
                Goals["tow"] = value;
                break;
        }
        // A positive "any" goal sets the quota on its own. Otherwise the quota is parking + tires
        // + lights: with 0, 3, 2 and 1 the quota is 6. Tow goals never count toward it.
        if(Goals["any"] > 0)
        {
            TicketsRequired = Goals["any"];
        }
        else
        {
            TicketsRequired = Goals["parking"] + Goals["tires"] + Goals["lights"];
        }

        // Called with null to tell the notebook that the goals changed, without adding an entry.
        if (Notebook.OnAdd != null) Notebook.OnAdd(null);
        Debug.LogFormat("[Globals] Goals any: {0}, parking: {1}, tires: {2}, lights: {3}, required: {4}", Goals["any"], Goals["parking"], Goals["tires"], Goals["lights"], TicketsRequired);
        Debug.LogFormat("[Globals] Cars to tow: {0}", Goals["tow"]);
        // When "any" is positive the specific goals are ignored for the quota, so setting both
        // only produces this warning.
        if (Goals["any"] > 0)
        {
            if (Goals["parking"] > 0 || Goals["tires"] > 0 || Goals["lights"] > 0)
            {
                Debug.LogWarning("[Globals] Do not combine 'any' with specific ticket type goals");
            }
        }
    }

    private static void SetFlag(string key, bool value)
    {
        // Lets Lua write "flags.x = false" to clear a flag. Clearing removes the name from both
        // Flags and Daily.
        if(value)
        {
            SetFlag(key);
        }
        else
        {
            ClearFlag(key);
        }
    }

    private static void SetGame(string key, int value)
    {
        // Only these seven names are writable from Lua, and assignments go through the clamping
        // setters. Any other key, such as "day", is ignored without a log.
        switch(key)
        {
            case "police":
                Police = value;
                break;
            case "people":
                People = value;
                break;
            case "mafia":
                Mafia = value;
                break;
            case "gang":
                Gang = value;
                break;
            case "stamina":
                Stamina = value;
                break;
            case "money":
                Money = value;
                break;
            case "suspect":
                Suspect = value;
                break;
        }
    }

    private static void SetGlobals(string key, int value)
    {
        // The Lua globals and daily tables write straight into the dictionaries, with no logging.
        SetGlobalVariable(key, value);
    }

    private static void SetDaily(string key, int value)
    {
        SetLocalVariable(key, value);
    }

    private static bool IsTrigger(string key)
    {
        // Same check as the "trigger:" condition prefix.
        return Array.IndexOf(Game.Instance.PC.activeTriggers, key) >= 0;
    }

    private static int SlotState(int slot)
    {
        // Lua slots are 1-based. An out-of-range slot gives 1, the same as a full slot, plus a
        // warning. slot(1) reads slots[0].
        if(slot <= 0 || slot > TrafficManager.Instance.slots.Count)
        {
            Debug.LogWarning("[Globals] Getting state of invalid slot");
            return 1;
        }
        slot--;
        return TrafficManager.Instance.slots[slot].IsFull?1:0;
    }

    private static string HashLua(string code)
    {
        // A 64-bit multiply-add hash over the UTF-16 chars. In C#'s default unchecked context the
        // arithmetic wraps, and the hex string forms the function name. The same source text
        // always gives the same name, so identical snippets share one function.
        UInt64 hash = 3074457345618258791u;
        for (int i = 0; i < code.Length; i++)
        {
            hash += code[i];
            hash *= 3074457345618258799u;
        }

        return string.Format("{0:X}", hash);
    }

    public static List<string> PrecompileConditions(List<string> conditions)
    {
        // Changes the list in place and returns the same list. Only entries starting with "lua:"
        // are replaced, by a "lua_condition_" name.
        for (int i = 0; i < conditions.Count; i++)
        {
            if (conditions[i].StartsWith("lua:"))
            {
                conditions[i] = PrecompileCondition(conditions[i].Substring(4));
            }
        }
        return conditions;
    }

    public static List<string> PrecompileRewards(List<string> rewards)
    {
        // Works like PrecompileConditions but makes "lua_reward_" names. The body is wrapped as
        // statements, not as a returned expression.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].StartsWith("lua:"))
            {
                rewards[i] = PrecompileReward(rewards[i].Substring(4));
            }
        }
        return rewards;
    }

    private static string PrecompileCondition(string condition)
    {
        // "globals.heat > 2" becomes "function lua_condition_<hash> () return globals.heat > 2
        // end" and is defined in the shared script.
        StringBuilder sb = new StringBuilder("lua_condition_");
        sb.Append(HashLua(condition));
        StringBuilder luaCode = new StringBuilder("function ");
        luaCode.Append(sb);
        luaCode.Append(" ()");
        luaCode.Append("\nreturn ");
        luaCode.Append(condition);
        luaCode.Append("\nend");
        string result = sb.ToString();
        try
        {
            lua.DoString(luaCode.ToString());
            // The expression is called once here to check that it gives a boolean, so any
            // callbacks with side effects, such as radio_start, also run now.
            DynValue val = lua.Call(lua.Globals[result]);
            if (val.Type != DataType.Boolean)
            {
                Debug.LogError("[Globals] Not boolean expression: " + condition);
            }
            // A non-boolean result is still stored after the error log, so the condition remains
            // callable.
            luaConditions[result] = lua.Globals.Get(result);
        }
        catch (InterpreterException)
        {
            Debug.LogError("[Globals] Condition Lua error in: " + condition);
        }
        // On a Lua error the generated name is still returned, but nothing is stored in
        // luaConditions under it, so CheckConditions takes it as false.
        return result;
    }

    private static string PrecompileReward(string reward)
    {
        // The reward body is only defined here, not run. It runs when ProcessRewards calls the
        // name. A compile error still returns the name, but no function is defined for it.
        StringBuilder sb = new StringBuilder("lua_reward_");
        sb.Append(HashLua(reward));
        StringBuilder luaCode = new StringBuilder("function ");
        luaCode.Append(sb);
        luaCode.Append(" ()");
        luaCode.Append("\n");
        luaCode.Append(reward);
        luaCode.Append("\nend");
        try
        {
            lua.DoString(luaCode.ToString());
        }
        catch (InterpreterException)
        {
            Debug.LogError("[Globals] Reward Lua error in: " + reward);
        }
        return sb.ToString();
    }

    #endregion

    /// <summary>
    /// The shape of one JSON save. Newtonsoft.Json serializes these public fields by name. Volatile
    /// holds the Daily flags, and StoryNotes the notebook's Story tab entries.
    /// </summary>
    public class SavedData
    {
        // Game variables
        // Dictionary: stat => value
        // Example:
        // "stamina" => 5
        // "day" => 1
        // "tickets" => 13
        public Dictionary<string, int> GameVariables;

        // Global variables
        public Dictionary<string, int> GlobalVariables;

        // Local variables
        public Dictionary<string, int> LocalVariables;
        // Flags
        public Dictionary<string, bool> Flags;
        // Volatile
        public Dictionary<string, bool> Volatile;
        // Story Notes
        public List<Notebook.Entry> StoryNotes;
    }

    /// <summary>
    /// Stats used to measure car metrics
    /// </summary>
    public static class CarStats
    {
        /// <summary>
        /// Plain public counters updated from outside this class. They are not saved, and only
        /// Reset sets them back to zero.
        /// </summary>
        public static int spawned;
        public static int badTires;
        public static int badLights;
        /// <summary>
        /// Example: with 40 spawned, 6 bad tires and 2 bad lights, the log shows 15% and 5%.
        /// </summary>
        public static void Dump()
        {
            // The bad counts are shown as integer percentages of spawned cars (0% when none spawned).
            Debug.LogFormat("[Car Stats] Spawned: {0} {1}% bad tires {2}% bad lights", spawned, badTires * 100 / Math.Max(1, spawned), badLights * 100 / Math.Max(1, spawned));
        }

        public static void Reset()
        {
            spawned = 0;
            badTires = 0;
            badLights = 0;
        }
    }
}
