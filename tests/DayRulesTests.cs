using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules the day rests on: the clock's HHMM and seconds, the list of saved days, the
// debrief's counting of the day's stat changes, and the achievements the counters make ready.
public class DayRulesTests : HostTest
{
    // A new engine world on the test's folder, with the game's two days and no launch settings.
    protected override void Reset()
    {
        // Runs the base reset first, then overrides the static settings so that no launch or expo
        // settings carry over from an earlier test.
        base.Reset();
        GameSettings.Days = new List<int> { 1, 2 };
        GameSettings.CustomLaunchSettings = GameSettings.ExpoMode = false;
        // Clears leftover variables so that a save holds only what the test puts in it.
        Globals.ClearGameVariables();
    }

    // The start scene as the program builds it, one frame on (its objects awake and started).
    void StartGame()
    {
        Start();
        Engine.Step();
    }

    // The day's save as the debrief writes it, with the day's money.
    void Save(int day, int money)
    {
        // The day and money go into GameVariables before SaveGame; the save file is named by the
        // day, and the tests read that day from the name's last two characters.
        Globals.GameVariables["day"] = day;
        Globals.GameVariables["money"] = money;
        Globals.SaveGame();
    }

    string[] Files()
    {
        // File names only, sorted, so that snapshots taken before and after a load compare in a
        // stable order.
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(f => f).ToArray();
    }

    [Fact]
    public void TheClockMapsTheTenHoursFromEightOntoTheDaysSeconds()
    {
        Reset();
        Globals.CurrentDay = 1;
        // The game's day spans 600 clock minutes, 8:00 to 18:00, so minute is the game seconds per
        // clock minute.
        float minute = DaysHandler.GetDayTime() / 600f;

        // Minute overflow is carried into the hour: 875 is 8:75, which becomes 9:15, and 960
        // becomes 10:00, while 1230 is already correct.
        Assert.Equal((915, 1000, 1230), (Game.CorrectMilitaryTime(875), Game.CorrectMilitaryTime(960), Game.CorrectMilitaryTime(1230)));
        // 9:15 is 9 × 60 + 15 = 555 minutes since midnight.
        Assert.Equal(555, Game.TimetoMinutes(915));
        // Only 8:00 through 18:00 inclusive are valid; one minute outside either end is not.
        Assert.Equal((true, true, false, false), (Game.ValidateTime(800), Game.ValidateTime(1800), Game.ValidateTime(759), Game.ValidateTime(1801)));

        // Seconds are counted from 8:00: 9:30 is 90 minutes in, 18:00 the whole 600, and 7:45,
        // before the day, gives 0.
        Assert.Equal(90 * minute, Game.MilitaryTimeToSeconds(930));
        Assert.Equal(600 * minute, Game.MilitaryTimeToSeconds(1800));
        Assert.Equal(0f, Game.MilitaryTimeToSeconds(745));
        Assert.Equal(75 * minute, Game.MilitaryMinutesToSeconds(75));

        // Back to HHMM; part-minutes are dropped.
        Assert.Equal(930, Game.SecondsToMilitaryTime(90.5f * minute));
        // 239.9 minutes after 8:00 is 3 h 59.9 min, so the clock reads 11:59.
        Assert.Equal(1159, Game.SecondsToMilitaryTime(239.9f * minute));
        Assert.Equal(1800, Game.SecondsToMilitaryTime(600 * minute));
    }

    [Fact]
    public void TimeIsAddedToAndCountedDownFromTheClocksNow()
    {
        StartGame();
        Globals.CurrentDay = 1;
        // The timer has to be reset to a full day before SkipToTime has a start to skip from.
        Game.Instance.ResetTimer(DaysHandler.GetDayTime());
        // The extra half minute checks that CurrentGameTime drops part-minutes and still reads
        // 10:30.
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1030) + 0.5f * Game.MilitaryMinuteInSeconds());
        Assert.Equal(1030, Game.CurrentGameTime());

        // From 10:30, 45 minutes gives 11:15 and 90 gives 12:00; 830 gives 1900, so AddTime does
        // not stop at the day's end.
        Assert.Equal(1115, Game.AddTime(45));
        Assert.Equal(1200, Game.AddTime(90));
        Assert.Equal(1900, Game.AddTime(830));
        // SubtractTime gives the minutes from now until the given time: 30 until 11:00, and 0 for
        // 10:00, which is already past.
        Assert.Equal(30, Game.SubtractTime(1100));
        Assert.Equal(0, Game.SubtractTime(1000));

        // The clock stops at the day's end.
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(2000));
        // Past the day's end no time is left and the clock holds at 18:00.
        Assert.Equal(0f, Game.Instance.GetTime());
        Assert.Equal(1800, Game.CurrentGameTime());
    }

    [Fact]
    public void WithoutSavesNothingLoadsAndNothingIsDeleted()
    {
        Reset();
        // With no save files, the count is 0 and each lookup gives null; the two clear calls must
        // run without failing.
        Assert.Equal(0, Globals.UpdateSaveGameList());
        Assert.False(Globals.AnySaveGameExist());
        Assert.Null(Globals.GetLastSaveGamePath());
        Assert.Null(Globals.LoadLastSaveGame());
        Assert.Null(Globals.LoadSpecificSaveGame(0));
        Globals.ClearLastSavedGame();
        Globals.ClearSavedGames();
    }

    [Fact]
    public void SavesAreListedByDayAndTheLastOneLoadsAsTheLatest()
    {
        Reset();
        // Saves are written out of day order and day 2 twice; the second day-2 save takes the
        // place of the first.
        Save(3, 30);
        Save(1, 10);
        Save(2, 20);
        Save(2, 25);

        // Three files remain, one per day, whatever order they were written in.
        Assert.Equal(3, Globals.UpdateSaveGameList());
        Assert.Equal(new[] { "01", "02", "03" }, Globals.SaveGameList.Select(p => Path.GetFileNameWithoutExtension(p)[^2..]));
        Assert.Equal(Globals.SaveGameList[2], Globals.GetLastSaveGamePath());

        Globals.ClearGameVariables();
        Assert.NotNull(Globals.LoadLastSaveGame());
        // The latest is the highest day, 3 with $30, not the save written last.
        Assert.Equal((3, 30), (Globals.CurrentDay, Globals.Money));

        // Removing the last save leaves day 2, which loads with $25, the money of its second
        // write.
        Globals.ClearLastSavedGame();
        Assert.Equal(2, Globals.UpdateSaveGameList());
        Globals.LoadLastSaveGame();
        Assert.Equal((2, 25), (Globals.CurrentDay, Globals.Money));

        Globals.ClearSavedGames();
        // Clearing all saves leaves no file anywhere under the folder.
        Assert.Empty(Files());
    }

    [Fact]
    public void RewindingLoadsTheChosenSaveAndDeletesTheLaterOnes()
    {
        Reset();
        Save(1, 10);
        Save(2, 20);
        Save(3, 30);
        string[] all = Files();

        // Index 3 lies past the three saves: nothing loads and no file is deleted.
        Assert.Null(Globals.LoadSpecificSaveGame(3));
        Assert.Equal(all, Files());

        // Index 1 is day 2's save; loading it deletes only the later day 3.
        Assert.NotNull(Globals.LoadSpecificSaveGame(1));
        Assert.Equal((2, 20), (Globals.CurrentDay, Globals.Money));
        Assert.Equal(all.Take(2), Files());

        // Index 0 is day 1; loading it deletes day 2 as well.
        Assert.NotNull(Globals.LoadSpecificSaveGame(0));
        Assert.Equal((1, 10), (Globals.CurrentDay, Globals.Money));
        Assert.Equal(all.Take(1), Files());
    }

    [Fact]
    public void TheDebriefCountsEachStatFromItsDayStartValueThenAddsTheComments()
    {
        StartGame();
        Globals.Money = 100;
        Globals.Police = 10;
        Globals.People = 20;
        // The values before this call are the day's start values the debrief counts from; the ones
        // after it are the day's end.
        Globals.SaveStats(1);
        Globals.Money = 130;
        Globals.Police = 4;
        Globals.People = 30;

        // One frame in the debriefing state builds the debrief, so Debrief.Instance exists before
        // the comment is added.
        Game.Instance.CurrentState = GameState.Debriefing;
        Engine.Step();
        // The comment's changes are shown after the count: money 130 − 50 = 80, police 4 + 6 = 10,
        // people 30 − 55 = −25.
        var comment = new DebriefComment { text = "Quiet day." };
        comment.statChanges[StatsChange.StatChangeType.Money] = -50;
        comment.statChanges[StatsChange.StatChangeType.Police] = 6;
        comment.statChanges[StatsChange.StatChangeType.People] = -55;
        Debrief.Instance.debriefComments.Add(comment);
        Engine.Step();

        var animated = UnityEngine.Object.FindObjectOfType<DebriefAnimated>();
        string Stat(StatsChange.StatChangeType type) => animated.statsUI[type].statText.text;
        // The count opens at the day-start values; 20 people reads as "don't mind", and the police
        // slider starts at 10.
        Assert.Equal("Money: $100", Stat(StatsChange.StatChangeType.Money));
        Assert.Equal("Police: 10", Stat(StatsChange.StatChangeType.Police));
        Assert.Equal("People don't mind you", Stat(StatsChange.StatChangeType.People));
        Assert.Equal(10f, animated.statsUI[StatsChange.StatChangeType.Police].statPositiveSlider.value);

        // After 9 s the count has reached the day's end values, and resume still can't be pressed.
        Engine.Run(9f);
        Assert.Equal("Money: $130", Stat(StatsChange.StatChangeType.Money));
        Assert.Equal("Police: 4", Stat(StatsChange.StatChangeType.Police));
        Assert.Equal("People like you", Stat(StatsChange.StatChangeType.People));
        Assert.False(animated.resumeButton.interactable);

        Engine.Run(5f);
        // EndsWith allows for text ahead of the final value.
        Assert.EndsWith("Money: $80", Stat(StatsChange.StatChangeType.Money));
        Assert.EndsWith("Police: 10", Stat(StatsChange.StatChangeType.Police));
        Assert.Equal("Mafia: 0", Stat(StatsChange.StatChangeType.Mafia));
        Assert.Equal("People dislike you", Stat(StatsChange.StatChangeType.People));
        Assert.Equal("Quiet day.", animated.panelStats.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.True(animated.resumeButton.interactable);
        // The game's stats are left as the day made them.
        Assert.Equal((130, 4), (Globals.Money, Globals.Police));
    }

    // Whether the achievement of that name is marked ready (to be sent to the sign-in service).
    static bool Ready(string name)
    {
        // Reads the private static achievements array by reflection, finds the entry whose name
        // field matches, and returns its isReadyToAchieve field; First throws if no entry has that
        // name.
        var all = (System.Array)typeof(BCAchievements).GetField("achievements", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        object achievement = all.Cast<object>().First(a => (string)a.GetType().GetField("name").GetValue(a) == name);
        return (bool)achievement.GetType().GetField("isReadyToAchieve").GetValue(achievement);
    }

    [Fact]
    public void AnAchievementIsReadyOnceItsCounterReachesItsThreshold()
    {
        // The start scene's achievements look at the arrests counted so far, each frame.
        StartGame();
        // Nine arrests is one short of robber_1's threshold; the frame after the tenth, it is
        // ready, while robber_2 needs more.
        Globals.SetGlobalVariable("achv_arrest", 9);
        Engine.Step();
        Assert.False(Ready("achievement_robber_1"));
        Globals.GlobalVariables["achv_arrest"]++;
        Engine.Step();
        Assert.True(Ready("achievement_robber_1"));
        Assert.False(Ready("achievement_robber_2"));
    }
}
