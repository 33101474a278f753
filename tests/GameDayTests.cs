using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// A day on the street: a new game goes through the briefing to the street at eight, the clock runs
// and the day ends at six with the debrief. Then the rules the day rests on: when the day's story
// events start, what reward strings do, how conditions read, which shop doors the crowd walks to
// and what the clock shows.
public class GameDayTests : HostTest
{
    // A new game straight onto the street of day 1 at eight, in play.
    void StartOnTheStreet()
    {
        base.StartOnTheStreet();
        Assert.Equal(GameLevelControllerState.PlayGame, GameLevelController.Instance.GetCurrentState());
    }

    // Moves the day's clock to the time (HHMM) and lets the street see it.
    void Skip(int time)
    {
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(time));
        Run("wait 0.3");
    }

    // The HUD clock as the player reads it.
    static string Clock()
    {
        GameTimer timer = UnityEngine.Object.FindObjectOfType<GameTimer>();
        return timer.hoursL.text + timer.hoursR.text + ":" + timer.minutesL.text + timer.minutesR.text + " " + timer.am.text + timer.pm.text;
    }

    [Fact]
    public void ANewGameLeadsThroughTheBriefingToADayOnTheStreetFromEightToSix()
    {
        // The log, where the engine reports what the game's code throws.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            PlayTheFirstDay();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain(log.ToString().Split('\n'), line => line.StartsWith("Exception:"));
    }

    void PlayTheFirstDay()
    {
        Start();
        Run("wait 14", "click NewGame", "wait 23", "click sergeant", "wait 25", "click door", "wait 3");
        Assert.StartsWith("scene game", host.ScreenText());
        Assert.Equal("8:00 AM", Clock());

        // The day's radio call at ten past eight; people walk and cars are parked.
        Run("wait 12");
        Assert.Contains("\"Dispatch to the beat officer. Good morning, and welcome to the street.\"", host.ScreenText());
        Assert.True(Game.Instance.crowdGenerator.peopleNow > 0);
        Assert.True(TrafficManager.Instance.GetUsedSlots() > 0);

        // Ten hours of the clock last the day's length of DaysDB, from about a second ago.
        float day = DaysHandler.GetDayTime();
        Run("wait " + (day / 2 - 12));
        Assert.Equal("1:00 PM", Clock());
        Run("wait " + (day / 2 - 8));
        Assert.Equal("5:50 PM", Clock());
        Assert.Equal(GameState.Game, Game.Instance.CurrentState);

        Run("wait 15");
        Assert.Equal(GameState.Debriefing, Game.Instance.CurrentState);
        Assert.StartsWith("scene debrief", host.ScreenText());
    }

    // Day 1: the radio call at 8:10, the lunch money at 10:00 once the call is heard, the check of
    // the tickets at noon.
    [Fact]
    public void AStoryEventStartsOnceAtItsTimeWhenItsConditionsHold()
    {
        StartOnTheStreet();
        Skip(959);
        Assert.True(Globals.FlagIsSet("radio_welcome"));
        Assert.Equal(0, Globals.Money);

        Globals.ClearFlag("radio_welcome");
        Skip(1000);
        Assert.Equal(0, Globals.Money);

        Globals.SetDailyFlag("radio_welcome");
        Skip(1001);
        Assert.Equal(20, Globals.Money);
        Skip(1002);
        Assert.Equal(20, Globals.Money);
    }

    // A day's story file read as the street reads it (here day 99's, the third of the days list).
    List<Story.Event> LoadStory(string rows)
    {
        string dir = Directory.GetDirectories(Path.Combine(AppContext.BaseDirectory, "Resources"), "* Day 001")[0];
        dir = dir.Substring(0, dir.Length - 3) + "099";
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "StoryEvents099.json"), rows);
        (List<int> days, int day) = (GameSettings.Days, Globals.CurrentDay);
        try
        {
            GameSettings.Days = new List<int> { 1, 2, 99 };
            Globals.CurrentDay = 3;
            return new GameObject("Story").AddComponent<Story>().GetStories();
        }
        finally
        {
            Directory.Delete(dir, true);
            (GameSettings.Days, Globals.CurrentDay) = (days, day);
        }
    }

    [Fact]
    public void AnIdleNPCRowWithoutConversationsLoadsWithTheRowsAfterIt()
    {
        Start();
        Engine.Step();
        const string lists = "\"SPAWNS\":[],\"GOALS\":[],\"DESPAWNS\":[],\"AUX\":[],\"CONDITIONS_START\":[],\"CONDITIONS_ACTIVATE\":[],"
            + "\"CONDITIONS_LEAVE\":[],\"CONDITIONS_FAIL\":[],\"REWARDS\":[],\"PENALTIES\":[],\"DONE\":[]";
        List<Story.Event> events = LoadStory("[{\"TYPE\":\"npc\",\"TIME\":900,\"NAME\":\"idler\",\"ACTOR\":\"baker\",\"ACTION\":\"npc_goto_idle_leave\",\"MARKER\":\"\","
            + lists + "},{\"TYPE\":\"rewards\",\"TIME\":900,\"NAME\":\"paid\",\"ACTOR\":\"\",\"ACTION\":\"\",\"MARKER\":\"\",\"CONVERSATIONS\":[]," + lists + "}]");
        Assert.Equal(new[] { "idler", "paid" }, events.Select(e => e.name));
    }

    [Theory]
    [InlineData(0, -5)]
    [InlineData(1, 5)]
    public void ACheckEventPaysItsRewardsOrItsPenaltiesAtItsTime(int tickets, int police)
    {
        StartOnTheStreet();
        Globals.TicketsIssued = tickets;
        Skip(1159);
        Assert.Equal(0, Globals.Police);
        Skip(1200);
        Assert.Equal(police, Globals.Police);
        Skip(1201);
        Assert.Equal(police, Globals.Police);
    }

    static void ClearGlobals()
    {
        Globals.ClearAllFlags();
        Globals.ClearGameVariables();
        Globals.ClearGlobalVariables();
        Globals.ClearLocalVariables();
        Globals.EndDay = Game.EndDayReasons.None;
    }

    static void Rewards(params string[] rewards)
    {
        Globals.Rewards(Globals.PrecompileRewards(Globals.CleanData(rewards.ToList())));
    }

    static bool Conditions(params string[] conditions)
    {
        return Globals.CheckConditions(Globals.PrecompileConditions(Globals.CleanData(conditions.ToList())));
    }

    [Fact]
    public void RewardStringsChangeTheStatsFlagsAndVariables()
    {
        Start();
        Engine.Step();
        ClearGlobals();

        Rewards("money:20", "money: -5", "police:-5", "people:+3", "mafia:150", "stamina:-12");
        Assert.Equal((15, -5, 3, 100, -10), (Globals.Money, Globals.Police, Globals.People, Globals.Mafia, Globals.Stamina));

        Rewards("flag:met_baker", "daily:coffee", "volatile:queue");
        Assert.True(Globals.Flags.ContainsKey("met_baker"));
        Assert.True(Globals.Daily.ContainsKey("coffee") && Globals.Daily.ContainsKey("queue"));
        Rewards("clear:met_baker", "clear:coffee");
        Assert.False(Globals.FlagIsSet("met_baker") || Globals.FlagIsSet("coffee"));

        Rewards("$debt:5", "$debt:+3", "#calls:-2", "#calls:-1", "$debt:-10");
        Assert.Equal((-2, -3), (Globals.GlobalVariables["debt"], Globals.LocalVariables["calls"]));
        Rewards("lua:globals.debt = globals.debt * 3");
        Assert.Equal(-6, Globals.GlobalVariables["debt"]);

        Rewards("time:stop");
        Assert.True(Game.Instance.TimePaused);
        Rewards("time:start");
        Assert.False(Game.Instance.TimePaused);

        Rewards("gameover:go_killed");
        Assert.Equal((Game.EndDayReasons.GameOver, "go_killed"), (Globals.EndDay, Globals.GameOverReason));
        Rewards("end");
        Assert.Equal(Game.EndDayReasons.AbortNoFadeOut, Globals.EndDay);
        ClearGlobals();
    }

    // A game-over reward's reason finds its newspaper whatever its case.
    [Fact]
    public void AGameOverRewardNamesItsNewspaperInAnyCase()
    {
        StartOnTheStreet();
        Rewards("gameover:Go_Killed");
        Run("wait 8");
        Assert.StartsWith("scene gameover", host.ScreenText());
        Assert.Contains("\"Officer shot dead\"", host.ScreenText());
    }

    // The notebook's stats page: a standing's bar shows its size, from 0 to 100.
    [Fact]
    public void TheNotebooksStatsPageShowsEachStandingOnItsBar()
    {
        StartOnTheStreet();
        Globals.Police = -17;
        Run("click NotebookButton", "click TabStats");
        string screen = host.ScreenText();
        Assert.Contains("\"Police -17\"", screen);
        Assert.Contains("[Standing4] 17", screen);
    }

    [Fact]
    public void ConditionsHoldOnlyWhenAllOfThemHold()
    {
        Start();
        Engine.Step();
        ClearGlobals();
        Assert.True(Conditions());
        Assert.False(Globals.CheckFailConditions(new List<string>()));

        // Flags: persistent and daily alike; not: neither.
        Globals.SetFlag("met_baker");
        Globals.SetDailyFlag("coffee");
        Assert.True(Conditions("flag:met_baker", "daily:coffee", "flag:coffee", "auto:met_baker", "not:robbery"));
        Assert.False(Conditions("flag:met_baker", "not:coffee"));
        Assert.False(Conditions("flag:robbery"));

        // Events running now.
        Globals.SetActive("baker_hi");
        Assert.True(Conditions("active:baker_hi", "inactive:tagger"));
        Globals.ClearActive("baker_hi");
        Assert.False(Conditions("active:baker_hi"));

        // Comparisons of stats, globals ($) and locals (#) with numbers or one another.
        Rewards("money:20", "police:-5", "$debt:3", "#calls:3");
        Assert.True(Conditions("money>=20", "police<0", "$debt==#calls", "money > $debt", "day==1", "tickets<1"));
        Assert.False(Conditions("money>20"));
        Assert.False(Conditions("$debt!=3"));
        Assert.False(Conditions("police>=-4"));
        Assert.True(Conditions("lua:globals.debt == 3 and flags.met_baker"));
        Assert.False(Conditions("lua:globals.debt > 3"));
        Assert.False(Conditions("lua:globals.debt >"));
        Assert.True(Globals.CheckFailConditions(new List<string> { "money>=20" }));
        ClearGlobals();
    }

    // SpawnsDB weighs the shop doors diner 2, pizza 1 and laundry 1.
    [Fact]
    public void TheCrowdGoesToEachShopDoorAsOftenAsItsWeight()
    {
        StartOnTheStreet();
        UnityEngine.Random.InitState(7);
        var picks = Enumerable.Range(0, 4000).Select(_ => SpawnPointsPool.GetRandomSpawn().name).GroupBy(n => n).ToDictionary(g => g.Key, g => g.Count());
        Assert.InRange(picks["diner"], 1800, 2200);
        Assert.InRange(picks.GetValueOrDefault("pizza"), 900, 1100);
        Assert.InRange(picks.GetValueOrDefault("laundry"), 900, 1100);
    }

    // A SpawnsDB row without a door in the street gives no door when drawn; the others give theirs.
    [Fact]
    public void AShopWithoutADoorInTheStreetGivesNoDoorWhenDrawn()
    {
        WithDataFile(Path.Combine("Beat Cop Data", "SpawnsDB.json"), """[{"NAME":"diner","RANDOM":1},{"NAME":"donut","RANDOM":1}]""", () =>
        {
            StartOnTheStreet();
            var picks = Enumerable.Range(0, 100).Select(_ => SpawnPointsPool.GetRandomSpawn()?.name).ToList();
            Assert.Contains(null, picks);
            Assert.Contains("diner", picks);
        });
    }

    [Fact]
    public void TheClockShowsTheTimeInFiveMinuteStepsAndTheTimeLeftWhileHeld()
    {
        StartOnTheStreet();
        GameTimer timer = UnityEngine.Object.FindObjectOfType<GameTimer>();
        Skip(1107);
        Assert.Equal("11:05 AM", Clock());
        Skip(1304);
        Assert.Equal("1:00 PM", Clock());
        Assert.Equal(Color.black, timer.hoursR.color);
        Skip(1752);
        Assert.Equal("5:50 PM", Clock());
        Assert.Equal(Color.red, timer.hoursR.color);

        var trigger = timer.GetComponent<EventTrigger>();
        trigger.OnPointerDown(null);
        Skip(1400);
        Assert.Equal("4:00 ", Clock());
        Skip(1420);
        Assert.Equal("3:40 ", Clock());
        Skip(1759);
        Assert.Equal("0:01 ", Clock());
        trigger.OnPointerUp(null);
        Run("wait 0.1");
        Assert.Equal("5:55 PM", Clock());
    }

    // The bags put out at nine fill the bins and call the garbage truck, which empties them, one
    // bin switched off meanwhile.
    [Fact]
    public void TheGarbageTruckEmptiesTheBinsEvenOneSwitchedOff()
    {
        StartOnTheStreetAt(901);
        GarbageContainer bin = GarbageManager.Instance.containers[0];
        Assert.True(Until(() => bin.shownBagsAmount == 1, 5));
        bin.gameObject.SetActive(false);
        Assert.True(Until(() => GarbageManager.Instance.dumptruckCalled, 5));
        Assert.True(Until(() => !GarbageManager.Instance.dumptruckCalled, 60));
        bin.gameObject.SetActive(true);
        Assert.DoesNotContain(bin.GetComponentsInChildren<SpriteRenderer>(), bag => bag.gameObject.activeSelf);
    }

    // The events without a body, as the player meets them. Day 1 from 12:29: the dispatcher's
    // comment shuts the diner to patrons and notes it, a wait opens it again half an hour later, a
    // coin toss gives the mafia or the gang a point, the ticket timer runs out, a quarter of an
    // hour later the street closes (no garbage, parking or towing) and slot 1 is cleared, and
    // half an hour later it opens again. Day 2 from 13:59: a coffee break skips half an hour, the
    // dispatcher's call stops the clock and sends the player to the diner's door, another skip
    // follows and a cut scene plays.
    [Fact]
    public void EventsWithoutABodyStartEndAndPayWhatThePlayerSees()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            StartOnTheStreetAt(1229);
            var diner = InteriorsManager.Instance.GetInterior("diner");
            Assert.True(Until(() => diner.isLockedForPatrons, 15));
            Assert.True(Until(() => Globals.FlagIsSet("inspection_called"), 15));
            Assert.Contains(Notebook.entries[Notebook.Tabs.Story], e => e.name == "n_01_inspection");
            Run("wait 2");
            Skip(1302);
            Assert.True(Until(() => host.ScreenText().Contains("Write a ticket before the inspector leaves"), 5));
            Assert.Equal(1, Globals.Mafia + Globals.Gang);
            int stamina = Globals.Stamina;
            Skip(1335);
            Assert.False(diner.isLockedForPatrons);
            Assert.Equal(stamina - 10, Globals.Stamina);
            Assert.True(Until(() => !GarbageManager.IsActive, 20));
            Assert.True(TrafficManager.Instance.IsParkingDisallowed);
            Assert.False(TrafficManager.Instance.IsTowingAllowed);
            Assert.True(TrafficManager.Instance.GetSlot(1).forceTicketsActivation);
            Run("wait 2");
            Skip(1430);
            Assert.True(Until(() => GarbageManager.IsActive, 5));
            Assert.False(TrafficManager.Instance.IsParkingDisallowed);

            StartOnTheStreet(day: 2);
            Skip(1359);
            Assert.True(Until(() => host.ScreenText().Contains("Half an hour for a coffee."), 5));
            Assert.True(Until(() => Game.CurrentGameTime() >= 1430, 10));
            Assert.True(Until(() => Game.Instance.TimePaused, 10));
            Assert.True(Until(() => !Game.Instance.TimePaused, 15));
            Assert.Contains(Notebook.entries[Notebook.Tabs.Notes], e => e.name == "n_02_coffee");
            Assert.True(Until(() => Game.Instance.PC.transform.position == SpawnPointsPool.GetSpawn("diner").position, 15));
            Skip(1445);
            Assert.True(Until(() => CutsceneManager.IsActive, 20));
            Assert.True(Game.CurrentGameTime() >= 1505);
            Assert.True(Until(() => !CutsceneManager.IsActive, 10));
        }
        finally
        {
            Console.SetOut(console);
        }
        string[] lines = log.ToString().Split('\n');
        Assert.DoesNotContain(lines, line => line.StartsWith("Exception:"));
        foreach (string line in new[] {
            "Starting story radio event: comment_01_inspection", "Removing NPC: radio npc for event: comment_01_inspection",
            "Starting Wwise event: play_diner_bell", "Starting wait event: wait_01_inspection", "Random event: random_01_tip",
            "Starting timer event: timer_01_ticket_rush", "[Timer NPC] Time out", "Starting RTC event: rtc_01_street_closed",
            "RTC event failed: rtc_01_street_closed", "Starting clear parking event: clearparking_01_slot1",
            "Starting skip time event: skip_02_coffee_break", "Event no longer active: skip_02_coffee_break",
            "Starting Wwise event: play_radio_music", "Starting Wwise event: play_door_bell", "Starting skip time event: conversation_skip_time" })
            Assert.Contains(lines, l => l.Contains(line));
        Assert.Equal(3, lines.Count(l => l.Contains("[Wait NPC] Waiting is over")));
    }
}
