using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The days of the game: each day's length, title and description come from DaysDB, one row per
/// day file number (the number that GameSettings.GetDaysList() gives for a day, as for the day's
/// notes and story files), and SetupDay readies the day's counters at each briefing.
/// </summary>
public static class DaysHandler
{
    public class DaysDBRow
    {
        public int DAY { get; set; }
        public int TIME { get; set; }
        public string MOTD { get; set; }
        public string DESCRIPTION { get; set; }
        public string MOTD_STRING_ID { get; set; }
        public string DESCRIPTION_STRING_ID { get; set; }
    }

    /// <summary>
    /// The keys of Globals.Goals and Globals.Tickets: the ticket kinds and towing.
    /// </summary>
    private static readonly string[] counterKeys = { "any", "parking", "tires", "lights", "tow" };

    /// <summary>
    /// Rows by day file number, read once.
    /// </summary>
    private static Dictionary<int, DaysDBRow> days = null;

    /// <summary>
    /// The row of a day as Globals.CurrentDay counts it (1 is the first day of the Days list).
    /// </summary>
    private static DaysDBRow GetDay(int day)
    {
        if (days == null)
        {
            days = new Dictionary<int, DaysDBRow>();
            TextAsset dataSet = Resources.Load("Beat Cop Data/DaysDB") as TextAsset;
            if (dataSet == null)
            {
                Debug.LogError("[Days Handler] Error loading DaysDB JSON data");
            }
            else
            {
                foreach (DaysDBRow row in JsonConvert.DeserializeObject<List<DaysDBRow>>(dataSet.text))
                {
                    days[row.DAY] = row;
                }
            }
        }
        return days[GameSettings.GetDaysList()[day]];
    }

    /// <summary>
    /// Length of the current day in real seconds: the ten game hours from 800 to 1800 last this
    /// long.
    /// </summary>
    public static int GetDayTime()
    {
        return GetDay(Globals.CurrentDay).TIME;
    }

    /// <summary>
    /// Number of playable days: the entries of GameSettings.Days.
    /// </summary>
    public static int GetTotalDays()
    {
        return GameSettings.Days.Count;
    }

    /// <summary>
    /// Title of a day, in the current language.
    /// </summary>
    public static string GetMOTD(int day)
    {
        DaysDBRow row = GetDay(day);
        return Strings.GetString(row.MOTD_STRING_ID, row.MOTD);
    }

    /// <summary>
    /// Description of a day, in the current language.
    /// </summary>
    public static string GetDescription(int day)
    {
        DaysDBRow row = GetDay(day);
        return Strings.GetString(row.DESCRIPTION_STRING_ID, row.DESCRIPTION);
    }

    /// <summary>
    /// Readies the day at its briefing: the day's goals and ticket counts start at zero (the day's
    /// data then sets its goals through SetGoals). A demo never opens a day past its last one
    /// (GameSettings.DemoDays), whatever the start: a later day is played as the last demo day.
    /// </summary>
    public static void SetupDay()
    {
        if (GameSettings.DemoDays > 0 && Globals.CurrentDay > GameSettings.DemoDays)
        {
            Globals.CurrentDay = GameSettings.DemoDays;
        }

        foreach (string key in counterKeys)
        {
            Globals.Goals[key] = 0;
            Globals.Tickets[key] = 0;
        }
        Debug.LogFormat("[Days Handler] Day {0} set up", Globals.CurrentDay);
    }
}
