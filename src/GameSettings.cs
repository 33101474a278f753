/*
 * Loads start-up settings from GameSettings.json, preferring the StreamingAssets copy and falling
 * back to the Resources asset, and parses them into SettingsData entries keyed by platform name.
 * Awake copies each public property of the "standalone" entry onto the static property of the same
 * name by reflection. It then applies the console switch, sound logging, vsync and custom-launch
 * defaults. The static properties are what the rest of the game reads. OnSceneLoaded grants the
 * initial rewards on the first scene load after the settings are in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using System.Reflection;

public class GameSettings : MonoBehaviour
{
    /// <summary>
    /// Each property here needs a public static property of the same name on GameSettings, because
    /// Awake looks each one up by name to set it; Json.NET fills them from matching JSON keys.
    /// </summary>
    private class SettingsData {
        public string Comment { get; set; }
        public string LocaleID { get; set; }
        public Dictionary<string, string> Languages { get; set; }
        public List<int> Days { get; set; }
        public bool ExpoMode { get; set; }
        public int DemoDays { get; set; }
        public bool EnableDebugKeys { get; set; }
        public bool EmitFlags { get; set; }
        public bool DisableCrowd { get; set; }
        public bool DisablePassingTraffic { get; set; }
        public bool IgnoreDay0 { get; set; }
        public bool MuteSounds { get; set; }
        public bool LogSounds { get; set; }
        public bool RecordingMode { get; set; }
        public bool SkipSplash { get; set; }
        public bool SkipIntro { get; set; }
        public bool ForceLocale { get; set; }
        public bool VSync { get; set; }
        public bool Console { get; set; }
        public bool Shadows { get; set; }
        public List<string> InitialRewards { get; set; }
        public int InitialMoney { get; set; }
        public int Paycheck { get; set; }
        public float MoneyPenalty { get; set; }
        public float MoneyBonus { get; set; }
        public float InvalidTicketReportChance { get; set; }
        public int InvalidTicketPolicePenalty { get; set; }
        public int NoTicketQuotaPolicePenalty { get; set; }
        public int TicketQuotaPoliceBonus { get; set; }
        public int PeopleTicketModifierThreshold { get; set; }
        public float PeopleBadStandingsTicketChanceModifier { get; set; }
        public float PeopleGoodStandingsTicketChanceModifier { get; set; }
        public List<int> NoTicketCheckDays { get; set; }
        public List<int> ConversationSpeed { get; set; }
        public bool SkipBriefing { get; set; }
        public bool FastBriefing { get; set; }
        public bool CustomLaunchSettings { get; set; }
        public int CustomStartDay { get; set; }
        public int CustomStartTime { get; set; }
        public List<string> CustomInitialRewards { get; set; }
    }

    public static string Comment { get; set; }
    public static string LocaleID { get; set; }
    public static Dictionary<string, string> Languages { get; set; }
    public static bool MuteSounds { get; set; }
    public static bool LogSounds { get; set; }
    public static bool ExpoMode { get; set; }
    public static int DemoDays { get; set; }
    public static bool RecordingMode { get; set; }
    public static int InitialMoney { get; set; }
    public static List<int> Days { get; set; }
    public static int Paycheck { get; set; }
    public static float MoneyPenalty { get; set; }
    public static bool EnableDebugKeys { get; set; }
    public static bool EmitFlags { get; set; }
    public static bool DisableCrowd { get; set; }
    public static bool DisablePassingTraffic { get; set; }
    public static List<string> InitialRewards { get; set; }
    public static bool IgnoreDay0 { get; set; }
    public static bool SkipSplash { get; set; }
    public static bool SkipIntro { get; set; }
    public static bool ForceLocale { get; set; }
    public static bool VSync { get; set; }
    public static bool Console { get; set; }
    public static bool Shadows { get; set; }
    public static bool SkipBriefing { get; set; }
    public static bool FastBriefing { get; set; }

    public static bool CustomLaunchSettings { get; set; }
    public static int CustomStartDay { get; set; }
    public static int CustomStartTime { get; set; }
    public static List<string> CustomInitialRewards { get; set; }

    public static float MoneyBonus { get; set; }
    public static float InvalidTicketReportChance { get; set; }
    public static int InvalidTicketPolicePenalty { get; set; }
    public static int NoTicketQuotaPolicePenalty { get; set; }
    public static int TicketQuotaPoliceBonus { get; set; }
    public static List<int> NoTicketCheckDays { get; set; }
    public static List<int> ConversationSpeed { get; set; }
    public static int PeopleTicketModifierThreshold { get; set; }
    public static float PeopleBadStandingsTicketChanceModifier { get; set; }
    public static float PeopleGoodStandingsTicketChanceModifier { get; set; }

    /// <summary>
    /// Returns a copy of Days with day 0 put in front, e.g. Days [1, 2, 3] gives [0, 1, 2, 3]; Days
    /// itself is left unchanged.
    /// </summary>
    public static List<int> GetDaysList() {
        List<int> days = new List<int>(Days);
        days.Insert(0, 0);
        return days;
    }




    /// <summary>
    /// Parsed settings per platform name; only the "standalone" entry is read.
    /// </summary>
    private static Dictionary<string, SettingsData> settings;
    /// <summary>
    /// Stays false if no JSON was found, and then OnSceneLoaded never grants rewards;
    /// rewardsProcessed limits the grant to once per instance.
    /// </summary>
    private bool settingsLoaded = false;
    private bool rewardsProcessed = false;

    void Awake()
    {
        // Subscribed before loading, so scene loads after Awake reach OnSceneLoaded even when
        // loading stops early below.
        SceneManager.sceneLoaded += OnSceneLoaded;
        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "GameSettings.json");
        string jsonStr = null;

        if (File.Exists(path)) {
            Debug.Log("[Game Settings] Loading game settings from Streaming Assets");
            jsonStr = File.ReadAllText(path);
        } else {
            Debug.Log("[Game Settings] Loading game settings from Resources");
            TextAsset dataSet = Resources.Load("GameSettings") as TextAsset;
            // A missing Resources asset gives null, which the check below logs before returning.
            jsonStr = (dataSet == null) ? null : dataSet.text;
        }
        
        if (jsonStr == null) {
            Debug.LogError("[Game Settings] Settings could not be loaded"); return;
        }

        settings = JsonConvert.DeserializeObject<Dictionary<string, SettingsData>>(jsonStr);
        if(settings != null) {
            Debug.Log("[Game Settings] Game settings loaded successfully");
        }

        string platform = "standalone";
        Debug.Log("[Game Settings] Using standalone settings");

        // Reads every public instance property of the standalone entry so each value can be
        // written to the matching static below.
        PropertyInfo[] properties = settings[platform].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        // Type.GetType with a plain name searches the calling assembly, which resolves to
        // GameSettings itself.
        Type settingsType = Type.GetType("GameSettings");

        foreach (PropertyInfo p in properties) {
            var val = p.GetValue(settings[platform], null);
            PropertyInfo currentProperty = settingsType.GetProperty(p.Name);
            // Null is passed as the target because the destination properties are static.
            currentProperty.SetValue(null, val, null);
        }

        // The -console command-line option turns the console on even when the JSON leaves it off.
        if (Game.IsCommandLineOptionPresent("-console")) {
            Console = true;
        }


        if (Console)
        {
            Debug.Log("[Game Settings] Console active");
            SRDebug.Init();
        }
        else
        {
            Debug.Log("[Game Settings] Console deactivated");
        }

        Sounds.logEvents = LogSounds;

        // A vSyncCount of 1 waits for every vertical blank; 0 turns the wait off so frame rate is
        // not tied to the display.
        if(VSync) {
            Debug.Log("[Game Settings] VSync enabled");
            QualitySettings.vSyncCount = 1;
        }
        else {
            Debug.Log("[Game Settings] VSync disabled");
            QualitySettings.vSyncCount = 0;
        }

        // With custom launch on, the custom rewards are precompiled now and granted on the first
        // scene load. Otherwise the custom start is reset to day 1 at 800 with an empty reward
        // list, replacing whatever the JSON held.
        if(CustomLaunchSettings) {
            Globals.PrecompileRewards(CustomInitialRewards);
        }
        else {
            CustomStartDay = 1;
            CustomStartTime = 800;
            CustomInitialRewards = new List<string>();
        }

        settingsLoaded = true;



        if (DemoDays > 0)
            Debug.Log("[Game Settings] Number of demo days limited to: " + DemoDays);

        if (ExpoMode)
            Debug.Log("[Game Settings] Expo mode active");

    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        // Runs on every scene load but grants only once: the initial rewards first, then the
        // custom ones when custom launch is on.
        if(settingsLoaded && !rewardsProcessed) {
            Debug.Log("[Game Settings] Processing initial rewards");
            Globals.Rewards(GameSettings.InitialRewards);

            if (CustomLaunchSettings) {
                Debug.Log("[Game Settings] Processing custom rewards");
                Globals.Rewards(GameSettings.CustomInitialRewards);
            }

            rewardsProcessed = true;
        }



    }
}
