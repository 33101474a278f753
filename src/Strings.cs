/*
 * Loads two JSON string tables into static per-language dictionaries at Start, then serves lookups
 * by lowercased ID in the current language. Each row is spread into one dictionary per language,
 * and font and size markup is added for Russian, Korean, Japanese and Simplified Chinese. Until
 * Start finishes, lookups fall back to the caller's development text or to an empty string.
 * ChangeLanguage switches the language and notifies subscribers. The code maps convert between
 * strings such as "en-us" and the enum, falling back to English.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Strings : MonoBehaviour
{
	/// <summary>
	/// One row of either JSON table: an ID plus one text column per language, mapped by column
	/// name.
	/// </summary>
	public class StringsRow
	{
		public string ID { get; set; }
		public string DEV { get; set; }
		public string PL { get; set; }
		public string EN_US { get; set; }
		public string FR_FR { get; set; }
		public string IT { get; set; }
		public string DE_DE { get; set; }
		public string ES_ES { get; set; }
		public string RU { get; set; }
		public string JA { get; set; }
		public string KO { get; set; }
		public string PT_BR { get; set; }
		public string TR { get; set; }
		public string ZH_CN { get; set; }
		public string ZH_TW { get; set; }
	}
	
	/// <summary>
	/// Undefined is the starting value and has no entry in the string tables or the code maps.
	/// </summary>
	public enum Languages
	{
		Development,
		Polish,
		English,
		French,
		Italian,
		German,
		Spanish,
		Russian,
		Japanese,
		Korean,
		BrazilianPortugese,
		Turkish,
		SimplfiedChinese,
		TraditionalChinese,
        Undefined,
	}

    /// <summary>
    /// Invoked by ChangeLanguage after CurrentLanguage is updated, so handlers read the new
    /// language.
    /// </summary>
    public static System.Action OnLanguageChange;

	private static Languages language = Languages.Undefined;
    /// <summary>
    /// Set only at the end of a Start that loaded both assets; until then GetString and
    /// GetCodeString return fallbacks.
    /// </summary>
    private static bool loaded = false;
    
    public static Languages CurrentLanguage
    {
        get { return language; }

        private set { language = value; }
    }

    /// <summary>
    /// Codes are matched after lowercasing, so "EN-US" maps to English.
    /// </summary>
    private static Dictionary<string, Languages> c2l = new Dictionary<string, Languages>()
    {
        { "dev", Languages.Development },
        { "pl", Languages.Polish },
        { "en-us", Languages.English },
        { "fr-fr", Languages.French },
        { "it", Languages.Italian },
        { "de-de", Languages.German },
        { "es-es", Languages.Spanish },
        { "pt-br", Languages.BrazilianPortugese },
        { "ru", Languages.Russian },
        { "ja", Languages.Japanese },
        { "ko", Languages.Korean },
        { "tr", Languages.Turkish },
        { "zh-cn", Languages.SimplfiedChinese },
        { "zh-tw", Languages.TraditionalChinese }
    };
    
    private static Dictionary<Languages, string> l2c = new Dictionary<Languages, string>()
    {
        { Languages.Development, "dev" },
        { Languages.Polish, "pl" },
        { Languages.English, "en-us" },
        { Languages.French, "fr-fr" },
        { Languages.Italian, "it" },
        { Languages.German, "de-de" },
        { Languages.Spanish, "es-es" },
        { Languages.BrazilianPortugese, "pt-br" },
        { Languages.Russian, "ru" },
        { Languages.Japanese, "ja" },
        { Languages.Korean, "ko" },
        { Languages.Turkish, "tr" },
        { Languages.SimplfiedChinese, "zh-cn" },
        { Languages.TraditionalChinese, "zh-tw" },
    };
    
    /// <summary>
    /// Static, so every Strings instance writes into the same tables; a later row with the same
    /// lowercased ID overwrites an earlier one.
    /// </summary>
    private static Dictionary<Languages, Dictionary<string, string>> strings = new Dictionary<Languages, Dictionary<string, string>>()
    {
        { Languages.Development, new Dictionary<string, string>() },
        { Languages.Polish, new Dictionary<string, string>() },
        { Languages.English, new Dictionary<string, string>() },
        { Languages.French, new Dictionary<string, string>() },
        { Languages.Italian, new Dictionary<string, string>() },
        { Languages.German, new Dictionary<string, string>() },
        { Languages.Spanish, new Dictionary<string, string>() },
        { Languages.BrazilianPortugese, new Dictionary<string, string>() },
        { Languages.Russian, new Dictionary<string, string>() },
        { Languages.Japanese, new Dictionary<string, string>() },
        { Languages.Korean, new Dictionary<string, string>() },
        { Languages.Turkish, new Dictionary<string, string>() },
        { Languages.SimplfiedChinese, new Dictionary<string, string>() },
        { Languages.TraditionalChinese, new Dictionary<string, string>() }
    };

    List<StringsRow> stringData = new List<StringsRow>();
    
    /// <summary>
    /// Only the language changes here; the tables stay as loaded.
    /// </summary>
    public static void ChangeLanguage(Languages language)
    {
        CurrentLanguage = language;
        if (OnLanguageChange != null)
            OnLanguageChange();

        Debug.Log("[Localization] Language changes to: " + language);
    }
    
    /// <summary>
    /// Unlike GetString, this returns an empty string both before loading and for a missing key. It
    /// also reads the current language's table even in Development, where the stored values are the
    /// DEV column.
    /// </summary>
    public static string GetCodeString(string id)
    {
        var lang = CurrentLanguage;

        string key = id.ToLower();

        if (!loaded)
            return string.Empty;
        
        if (strings[lang].ContainsKey(key))
        {
            return strings[lang][key];
        }
        
        Debug.LogWarning("[Localization] Missing code string: " + id);
        return string.Empty;
    }

    /// <summary>
    /// Replaces the text of an existing key in the current language only. Unknown IDs, an empty ID
    /// or a call before loading change nothing.
    /// </summary>
    public static void UpdateDatabase(string id, string value)
    {
        string key = id?.ToLower();

        if(!loaded || string.IsNullOrEmpty(id))
            return;
        
        if (strings[CurrentLanguage].ContainsKey(key))
        {
            strings[CurrentLanguage][key] = value;
        }
    }
    
    /// <summary>
    /// Example: GetString("hello", "Hi") returns "Hi" before loading or in Development. With a
    /// loaded language it returns the stored text, or Hi wrapped in a red color tag when the key is
    /// missing or its text is empty. A null development text becomes "MISSING" first.
    /// </summary>
    public static string GetString(string id, string development = "")
    {
        if (development == null)
            development = "MISSING";

        if(!loaded || CurrentLanguage == Languages.Development)
            return development;
        
        string key = id?.ToLower();

        if (string.IsNullOrEmpty(id))
        {
            return string.Format("<color=\"red\">{0}</color>", development);
        }

        if (strings[CurrentLanguage].ContainsKey(key))
        {
            string value = strings[CurrentLanguage][key];

            if (string.IsNullOrEmpty(value))
            {
                value = string.Format("<color=\"red\">{0}</color>", development);
            }

            return value;
        }

        Debug.LogWarning("[Localization] Missing string: " + id);
        return string.Format("<color=\"red\">{0}</color>", development);
    }

    /// <summary>
    /// Pairs each ID with the development text at the same index; mismatched counts return an empty
    /// list rather than a partial one.
    /// </summary>
    public static List<string> GetStrings(List<string> ids, List<string> development)
    {
        List<string> localizedStrings = new List<string>();

        if (ids.Count != development.Count)
        {
            Debug.LogWarning("[Localization] ids and development list counts differ");
            return localizedStrings;
        }

        for (int i = 0; i < ids.Count; ++i)
        {
            localizedStrings.Add(GetString(ids[i], development[i]));
        }

        return localizedStrings;
    }

    /// <summary>
    /// Unknown codes log an error and give English.
    /// </summary>
    public static Languages CodeToLanguage(string code)
    {
        if (c2l.ContainsKey(code.ToLower()))
        {
            return c2l[code.ToLower()];
        }

        Debug.LogError("[Localizaton] Invalid language code: " + code);
        return Languages.English;
    }

    /// <summary>
    /// Undefined is not in l2c, so it logs an error and gives "en-us".
    /// </summary>
    public static string LanguageToCode(Languages language)
    {
        if (l2c.ContainsKey(language))
        {
            return l2c[language];
        }
        
        Debug.LogError("[Localizaton] Invalid language: " + language);
        return l2c[Languages.English];
    }

    /// <summary>
    /// Returns English in every case.
    /// </summary>
    public static Languages GetSteamLanguage()
    {
        return Languages.English;
    }
    
    private void UpdateStringDatabase(List<StringsRow> stringData)
    {
        foreach (var str in stringData)
        {
            var key = str.ID.ToLower();
            
            strings[Languages.Development][key] = str.DEV;
            strings[Languages.Polish][key] = str.PL;
            strings[Languages.English][key] = str.EN_US;
            strings[Languages.French][key] = str.FR_FR;
            strings[Languages.Italian][key] = str.IT;
            strings[Languages.German][key] = str.DE_DE;
            strings[Languages.Spanish][key] = str.ES_ES;
            // Font and size tags are prepended only for these scripts; an empty cell is kept empty
            // below, so GetString treats it as missing.
            strings[Languages.Russian][key] = "<font=russian>" + str.RU;

            strings[Languages.Korean][key] = "<font=ko><size=12>" + str.KO;
            strings[Languages.Turkish][key] = str.TR;
            strings[Languages.BrazilianPortugese][key] = str.PT_BR;
            
            // The first matching test wins. Keys containing _co_, _br_ or _de_, or starting with
            // m_, get size 12, and keys containing _no_ get size 10. So "m_no_x" gets 10, because
            // _no_ is tested before the m_ prefix, while "a_co_no" gets 12.
            if (key.Contains("_co_"))
            {
                strings[Languages.SimplfiedChinese][key] = "<font=cn><size=12>" + str.ZH_CN;
            }
            else if (key.Contains("_br_"))
            {
                strings[Languages.SimplfiedChinese][key] = "<font=cn><size=12>" + str.ZH_CN;
            }
            else if (key.Contains("_de_"))
            {
                strings[Languages.SimplfiedChinese][key] = "<font=cn><size=12>" + str.ZH_CN;
            }
            else if (key.Contains("_no_"))
            {
                strings[Languages.SimplfiedChinese][key] = "<font=cn><size=10>" + str.ZH_CN;
            }
            else if(key.StartsWith("m_"))
            {
                strings[Languages.SimplfiedChinese][key] = "<font=cn><size=12>" + str.ZH_CN;
            }
            else
            {
                strings[Languages.SimplfiedChinese][key] = "<font=cn>" + str.ZH_CN;
            }

             // The same pattern rules as above, with the Japanese font.
             if (key.Contains("_co_"))
             {
                 strings[Languages.Japanese][key] = "<font=ja><size=12>" + str.JA;
             }
             else if (key.Contains("_br_"))
             {
                 strings[Languages.Japanese][key] = "<font=ja><size=12>" + str.JA;
             }
             else if (key.Contains("_de_"))
             {
                 strings[Languages.Japanese][key] = "<font=ja><size=12>" + str.JA;
             }
             else if (key.Contains("_no_"))
             {
                 strings[Languages.Japanese][key] = "<font=ja><size=10>" + str.JA;
             }
             else if(key.StartsWith("m_"))
             {
                 strings[Languages.Japanese][key] = "<font=ja><size=12>" + str.JA;
             }
             else
             {
                 strings[Languages.Japanese][key] = "<font=ja>" + str.JA;
             }

            // These run after the prefixed writes above so they can overwrite them. Without them,
            // an empty cell would be stored as a bare tag, and GetString would show that instead
            // of the red fallback.
            if (string.IsNullOrEmpty(str.RU)) strings[Languages.Russian][key] = str.RU;
            if (string.IsNullOrEmpty(str.KO)) strings[Languages.Korean][key] = str.KO;
            if (string.IsNullOrEmpty(str.ZH_CN)) strings[Languages.SimplfiedChinese][key] = str.ZH_CN;
            if (string.IsNullOrEmpty(str.JA)) strings[Languages.Japanese][key] = str.JA;
             
            strings[Languages.TraditionalChinese][key] = str.ZH_TW;

        }
    }

    /// <summary>
    /// Code strings load first and data strings second, so a data row overrides a code row with the
    /// same ID. A missing asset returns early, and loaded stays false.
    /// </summary>
    void Start()
    {
        var jsonData = Resources.Load("Beat Cop Code Strings/Strings") as TextAsset;
        if (jsonData == null)
        {
            Debug.LogError("[Localization] Error loading localization JSON data");
            return;
        }
        stringData = JsonConvert.DeserializeObject<List<StringsRow>>(jsonData.text);
        UpdateStringDatabase(stringData);

        jsonData = Resources.Load("Beat Cop Data Strings/Strings") as TextAsset;
        if (jsonData == null)
        {
            Debug.LogError("[Localization] Error loading localization JSON data");
            return;
        }
        stringData = JsonConvert.DeserializeObject<List<StringsRow>>(jsonData.text);
        UpdateStringDatabase(stringData);

        // A language already chosen through ChangeLanguage is kept. Development makes GetString
        // return the caller's development text rather than table values.
        if (CurrentLanguage == Languages.Undefined)
        {
            CurrentLanguage = Languages.Development;
        }

        loaded = true;
        Debug.Log("[Localization] Strings database loaded");
    }
}
