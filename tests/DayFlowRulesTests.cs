using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The rules of the day's flow: the day's seeding, the debrief's end of the day with its save, and a
// conversation's lines.
public class DayFlowRulesTests : HostTest
{
    /// <summary>
    /// The counter keys the test sets to 3 in both Goals and Tickets and then expects SetupDay to
    /// zero.
    /// </summary>
    static readonly string[] counters = { "any", "parking", "tires", "lights", "tow" };

    // The start scene as the program builds it, one frame on: the splash is up, and what a test
    // makes now stays until the splash ends.
    void StartGame()
    {
        Start();
        Engine.Step();
    }

    string[] Saves() { return Directory.GetFiles(folder, "*Save*.json", SearchOption.AllDirectories); }

    public override void Dispose()
    {
        GameSettings.DemoDays = 0;
        base.Dispose();
    }

    [Fact]
    public void SetupDayZeroesTheDaysCountersAndKeepsADemoWithinItsDays()
    {
        Reset();
        GameSettings.DemoDays = 0;
        Globals.CurrentDay = 5;
        // The chained assignment gives each key's goal and ticket count the same value, 3.
        foreach (string key in counters) Globals.Goals[key] = Globals.Tickets[key] = 3;

        DaysHandler.SetupDay();
        Assert.Equal(5, Globals.CurrentDay);
        Assert.All(counters, key => Assert.Equal((0, 0), (Globals.Goals[key], Globals.Tickets[key])));

        // Day 5 lies past a two-day demo, so SetupDay pulls the day back to 2, the demo's last
        // day.
        GameSettings.DemoDays = 2;
        DaysHandler.SetupDay();
        Assert.Equal(2, Globals.CurrentDay);
    }

    [Fact]
    public void EndingTheDebriefRaisesTheDaySavesItAndOpensTheNextBriefingOnce()
    {
        StartGame();
        // With no end reason set, the debrief takes the ordinary path to the next day rather than
        // an ending.
        Globals.EndDay = Game.EndDayReasons.None;
        Globals.CurrentDay = 1;
        var debrief = new GameObject("Debrief").AddComponent<Debrief>();

        // The resume button and EndDebrief can both take one click.
        debrief.EndScene();
        // The second call must change nothing: the day goes only from 1 to 2 and a single save is
        // written.
        debrief.EndScene();

        Assert.Equal(2, Globals.CurrentDay);
        Assert.Equal(GameState.Briefing, Game.Instance.CurrentState);
        // The file name ends in the new day, "02", and the JSON holds day 2, so the save is
        // written after the day is raised.
        string save = Assert.Single(Saves());
        Assert.EndsWith("02.json", save);
        Assert.Equal(2, (int)JObject.Parse(File.ReadAllText(save))["GameVariables"]["day"]);
    }

    [Fact]
    public void TheLastDemoDaysDebriefShowsTheDemoEndWithoutASave()
    {
        StartGame();
        // Day 1 of a one-day demo is the demo's last day.
        GameSettings.DemoDays = 1;
        Globals.CurrentDay = 1;

        new GameObject("Debrief").AddComponent<Debrief>().EndScene();

        Assert.Equal(GameState.GameOver, Game.Instance.CurrentState);
        Assert.Equal(Game.EndDayReasons.DemoEnd, Globals.EndDay);
        Assert.Empty(Saves());
    }

    [Fact]
    public void ATalkShowsEachLineForItsReadingTimeThenCallsItsEnd()
    {
        StartGame();
        const string id = "m_call_towtrack";
        Conversations talk = Game.Instance.conversations;
        talk.LoadConversations();
        Assert.Equal(3, talk.GetNumberOfLines(id));
        // The line is replaced in memory, so the lines read back below include the new text at
        // index 1.
        talk.UpdateLine(id, 1, "Plate KJX 482, 5th Street.");
        string[] lines = Enumerable.Range(0, 3).Select(i => talk.GetLine(id, i)).ToArray();
        Assert.Equal("Plate KJX 482, 5th Street.", lines[1]);

        bool ended = false;
        var driver = new GameObject("Driver");
        talk.Talk(Game.Instance.PC.AvatarTransform.gameObject, driver, id, null, () => ended = true);
        // Each line is shown for TextVisibleTime of its length; all is the sum over the three
        // lines.
        float first = Game.TextVisibleTime(lines[0].Length), second = Game.TextVisibleTime(lines[1].Length);
        float all = first + second + Game.TextVisibleTime(lines[2].Length);

        // Halfway through the second line, exactly one open bubble should show it.
        Engine.Run(first + second / 2);
        Bubble shown = Assert.Single(UnityEngine.Object.FindObjectsOfType<Bubble>(), b => b.Open);
        Assert.Equal(lines[1], shown.text.text);

        // This runs up to 0.1 s before the talk's total time, so the end callback must not have
        // fired yet.
        Engine.Run(all - 0.1f - (first + second / 2));
        Assert.False(ended);
        Assert.True(talk.TalkInProgress);
        // The extra 0.25 s goes 0.15 s past the total, so the talk is over and the callback has
        // fired.
        Engine.Run(0.25f);
        Assert.True(ended);
        Assert.False(talk.TalkInProgress);
    }
}
