/*
 * Plays whole days through GameHost's text commands and reads the results from its screen text,
 * the static game state and the save files left in the folder. The tests build on a chain of
 * helpers: Start writes the chosen saves and launches the host, StartAtMenu waits out the splash,
 * BriefAndGoOut and NewGameOnTheStreet click through to the street, and DebriefOfTheLastDay
 * reaches a hurried debrief of day 2. The helpers' waits are sized to the scenes' fades and clip
 * lengths, so a change in those timings needs a change here. Saves reads the day numbers from the
 * save files' last two name characters.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// A day from the main menu to its debrief, and the saved days, played as a player does through the
// host's commands: new game, intro, briefing, the street, the debrief, continue, rewind, the pause
// menu and the pause key.
public class DayTests : HostTest
{
    // Starts the program on the user's folder, with the saved days a player left there.
    void Start(params (int day, int money)[] saves)
    {
        Reset();
        // Each save starts from cleared variables, so it holds only its day and money.
        foreach (var (day, money) in saves)
        {
            Globals.ClearGameVariables();
            Globals.GameVariables["day"] = day;
            Globals.GameVariables["money"] = money;
            Globals.SaveGame();
        }
        // The host is created only after the saves exist, so the menu finds them when it starts.
        host = new GameHost();
        host.Start();
    }

    /// <summary>
    /// Carriage returns are removed so that the asserts can match on "\n" alone.
    /// </summary>
    string Screen() { return host.ScreenText().Replace("\r", ""); }

    // The days saved, by the files' numbers.
    int[] Saves()
    {
        // When the folder is missing there are no saves, and no Directory call is made on it.
        if (!Directory.Exists(folder)) return new int[0];
        return Directory.GetFiles(folder, "*Save*.json", SearchOption.AllDirectories).Select(f => int.Parse(Path.GetFileNameWithoutExtension(f)[^2..])).OrderBy(d => d).ToArray();
    }

    // The splash clips last 13 s, the menu's fade-in 1 s.
    void StartAtMenu(params (int day, int money)[] saves)
    {
        Start(saves);
        // 13 s of splash plus the 1 s fade-in, with no margin to spare.
        Run("wait 14");
    }

    // The sergeant says the day's three lines, a click moving on each, then the door leads out; the
    // street's speed-up lasts 2 s and its fade-in 1 s.
    void BriefAndGoOut()
    {
        // Each tap moves on one of the sergeant's three lines, and the door is clicked only after
        // the last; the final 4 s covers the 2 s speed-up, the 1 s fade and a second more.
        Run("click sergeant", "wait 0.5", "tap 10 10", "wait 0.5", "tap 10 10", "wait 0.5", "tap 10 10", "wait 0.5", "click door", "wait 4");
    }

    // A new game from the menu, the intro skipped, the briefing, and out on the street.
    void NewGameOnTheStreet()
    {
        StartAtMenu();
        // The tap skips the intro; each 1.5 s wait covers a scene change.
        Run("click NewGame", "wait 1.5", "tap 10 10", "wait 1.5");
        BriefAndGoOut();
    }

    public override void Dispose()
    {
        // SkipIntro is static, so it is cleared for the tests that come after.
        GameSettings.SkipIntro = false;
        base.Dispose();
    }

    [Fact]
    public void NewGameOverSavesAsksFirstThenClearsThemAndTheSkippedIntroLeadsToTheBriefing()
    {
        StartAtMenu((2, 20));
        Run("click NewGame");
        // With a save present, NewGame asks first rather than starting.
        Assert.Contains("\"A new game deletes your saved days. Are you sure?\"", Screen());

        Run("click Yes", "wait 1.5");
        Assert.StartsWith("scene intro", Screen());
        Run("tap 10 10", "wait 1.5");
        Assert.StartsWith("scene precinct", Screen());
        // Confirming deletes the saves, and the new game starts at day 1.
        Assert.Empty(Saves());
        Assert.Equal(1, Globals.CurrentDay);

        // One more second lets the precinct's fade-in finish before the sergeant is looked for.
        Run("wait 1");
        Assert.True(Game.Instance.screenFader.IsClear());
        Assert.Contains("\"sergeant\"", Screen());
    }

    [Fact]
    public void WithSkipIntroSetANewGameGoesStraightToTheBriefing()
    {
        StartAtMenu();
        // Set after the menu is up, it still applies to the NewGame click that follows.
        GameSettings.SkipIntro = true;
        Run("click NewGame", "wait 1.5");
        Assert.StartsWith("scene precinct", Screen());
    }

    [Fact]
    public void TheIntroPlaysThenTheSergeantBriefsTheDayIntoTheNotebookAndTheDoorLeadsToTheStreet()
    {
        StartAtMenu();
        // 20 s in, the intro is still playing; by 23 s it has given way to the precinct.
        Run("click NewGame", "wait 20");
        Assert.StartsWith("scene intro", Screen());
        Run("wait 3");
        Assert.StartsWith("scene precinct", Screen());

        Run("click sergeant", "wait 0.5");
        string screen = Screen();
        // The line is said in a bubble and written on the briefing page.
        Assert.Contains("\"APB\"", screen);
        // Split yields one more part than there are matches, so 2 means the line appears twice: in
        // the bubble and on the page.
        Assert.Equal(2, screen.Split("Your beat is one street, from eight to six.").Length - 1);
        // The door is not offered until the briefing has ended.
        Assert.DoesNotContain("\"door\"", screen);

        // A line stays for its reading time unless a click moves on.
        Run("wait 7");
        Assert.Contains("Check the parked cars", Screen());
        Run("tap 10 10", "wait 0.5");
        screen = Screen();
        Assert.Contains("\"Keep the street quiet and be back here for the debrief at six.\"", screen);
        Assert.Contains("\"Welcome to the precinct, officer. Your beat is one street, from eight to six.\"", screen);

        Run("tap 10 10", "wait 0.5");
        Assert.Contains("\"door\"", Screen());
        Run("click door", "wait 4");
        Assert.StartsWith("scene game", Screen());
        Assert.Equal(GameState.Game, Game.Instance.CurrentState);
        // The street starts at 8:00; up to two minutes are allowed for the seconds spent getting
        // there.
        Assert.InRange(Game.CurrentGameTime(), 800, 802);
    }

    [Fact]
    public void AtSixTheDebriefCountsTheDaysStatsAndAClickSavesTheDayAndBriefsTheNext()
    {
        NewGameOnTheStreet();
        Globals.Money += 30;
        Globals.Police -= 5;
        // 17:59 plus 3 s of waiting passes 18:00, which ends the day into the debrief.
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1759));
        Run("wait 3");
        string screen = Screen();
        Assert.StartsWith("scene debrief", screen);
        Assert.Contains("\"Day 1 is over\"", screen);
        // The count starts from zero while Continue is disabled.
        Assert.Contains("\"Money: $0\"", screen);
        Assert.Contains("\"Police: 0\"", screen);
        Assert.Contains("[NextDay] \"Continue\" (can't be pressed)", screen);

        // Any key hurries the count up to the day's end values.
        Run("key Space", "wait 2");
        screen = Screen();
        // Bounds rather than exact values, since the street may change the stats during the day as
        // well.
        Assert.True(Globals.Money >= 30 && Globals.Police <= -5);
        Assert.Contains("\"Money: $" + Globals.Money + "\"", screen);
        Assert.Contains("\"Police: " + Globals.Police + "\"", screen);
        Assert.Contains("\"Mafia: " + Globals.Mafia + "\"", screen);
        Assert.Contains("[NextDay] \"Continue\"\n", screen);
        // Nothing is saved until the debrief is ended.
        Assert.Empty(Saves());

        int money = Globals.Money;
        // The tap ends the debrief: the day is raised, saved as day 2 with its money, and the next
        // briefing opens.
        Run("tap 10 10", "wait 1.5");
        Assert.StartsWith("scene precinct", Screen());
        Assert.Equal(new[] { 2 }, Saves());
        Assert.Equal((2, money), (Globals.CurrentDay, Globals.Money));
        Run("click sergeant", "wait 0.5");
        Assert.Contains("\"Day two, officer. Same street, same hours.\"", Screen());
    }

    [Fact]
    public void ContinueLoadsTheLastSavedDay()
    {
        StartAtMenu((2, 20));
        // The trailing newline shows the button can be pressed.
        Assert.Contains("[Continue] \"Continue\"\n", Screen());

        Run("click Continue", "wait 1.5");
        Assert.StartsWith("scene precinct", Screen());
        Assert.Equal((2, 20), (Globals.CurrentDay, Globals.Money));
        Run("click sergeant", "wait 0.5");
        Assert.Contains("\"Day two, officer. Same street, same hours.\"", Screen());
    }

    [Fact]
    public void RewindListsTheSavedDaysAndPlaysTheChosenOneWithoutTheLaterOnes()
    {
        StartAtMenu((1, 10), (2, 20));
        Run("click Load", "wait 1");
        string screen = Screen();
        // The load menu opens on the latest save, day 2, with its title and stats.
        Assert.Contains("\"002\"", screen);
        Assert.Contains("\"Day two / More tickets, and car thieves about.\"", screen);
        Assert.Contains("\"Money: $20 Police: 0 Mafia: 0 Gang: 0\"", screen);

        // PrevDay steps back to day 1; PlayDay asks before discarding later days.
        Run("click PrevDay", "click PlayDay");
        screen = Screen();
        Assert.Contains("\"001\"", screen);
        Assert.Contains("\"Go back to this day? The days after it will be lost.\"", screen);

        Run("click Yes", "wait 1.5");
        Assert.StartsWith("scene precinct", Screen());
        Assert.Equal((1, 10), (Globals.CurrentDay, Globals.Money));
        // Day 2's save is gone, and day 1's remains.
        Assert.Equal(new[] { 1 }, Saves());
    }

    // The main menu's load menu: a day's button (by its index) loads that day.
    [Fact]
    public void ADayPickedInTheLoadMenuIsLoaded()
    {
        StartAtMenu((1, 10), (2, 20));
        // Index 0 is the earliest save, day 1.
        MainMenu.Instance.DayBtnHandler(0);
        Run("wait 1.5");
        Assert.StartsWith("scene precinct", Screen());
        Assert.Equal((1, 10), (Globals.CurrentDay, Globals.Money));
    }

    [Fact]
    public void EscapePausesTheDayItsMenuResumesOpensTheOptionsAndQuitsToTheMainMenu()
    {
        NewGameOnTheStreet();
        Run("key Escape", "wait 0.5");
        // Measured after the pause has settled, so the 2 s that follow must leave the clock
        // unchanged.
        int time = Game.CurrentGameTime();
        Run("wait 2");
        string screen = Screen();
        Assert.Contains("[Resume] \"Resume\"\n", screen);
        Assert.True(Game.IsPaused);
        Assert.Equal(time, Game.CurrentGameTime());

        Run("click Resume", "wait 2");
        Assert.DoesNotContain("[Resume]", Screen());
        Assert.False(Game.IsPaused);
        // After resuming, the clock runs on from where it was paused.
        Assert.True(Game.CurrentGameTime() > time);

        Run("key Escape", "click Options");
        // The options panel shows full volume, then Back returns to the pause menu, where MainMenu
        // asks for confirmation.
        Assert.Contains("[Volume] 100", Screen());
        Run("click Back", "key Escape", "click MainMenu");
        Assert.Contains("\"Are you sure?\"", Screen());
        Run("click Yes", "wait 2");
        Assert.StartsWith("scene menu", Screen());
        Assert.Equal(GameState.MainMenu, Game.Instance.CurrentState);
    }

    [Fact]
    public void RestartingTheDayGoesBackToItsBriefingFromItsSave()
    {
        StartAtMenu((2, 20));
        Run("click Continue", "wait 1.5");
        BriefAndGoOut();
        Assert.StartsWith("scene game", Screen());
        // Money earned on the street, which the restart must discard.
        Globals.Money += 30;

        Run("key Escape", "click RestartDay");
        Assert.Contains("\"Are you sure?\"", Screen());
        Run("click Yes", "wait 2");
        Assert.StartsWith("scene precinct", Screen());
        // The day restarts from its save with $20, and that save is kept.
        Assert.Equal((2, 20), (Globals.CurrentDay, Globals.Money));
        Assert.Equal(new[] { 2 }, Saves());
    }

    // The saved day 2, the last of the game's days, played from the menu to its debrief with $30
    // earned, the count hurried up.
    void DebriefOfTheLastDay()
    {
        StartAtMenu((2, 20));
        Run("click Continue", "wait 1.5");
        BriefAndGoOut();
        Globals.Money += 30;
        // 17:59 plus the 3 s wait reaches the debrief; Space and 2 s finish the count.
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1759));
        Run("wait 3", "key Space", "wait 2");
        Assert.StartsWith("scene debrief", Screen());
    }

    [Fact]
    public void AfterTheLastDaysDebriefTheEndingsNewspaperShowsAndContinueReturnsToTheMenu()
    {
        DebriefOfTheLastDay();
        // Past the last day, ending the debrief leads to the game-over scene rather than a
        // briefing.
        Run("tap 10 10", "wait 1.5");
        string screen = Screen();
        Assert.StartsWith("scene gameover", screen);
        Assert.Contains("\"The end\"", screen);

        Run("wait 5");
        screen = Screen();
        Assert.Contains("\"The beat goes on\"", screen);
        Assert.Contains("\"Officer ends his days on the street\"", screen);
        // No save is written for a day past the last one.
        Assert.Equal(new[] { 2 }, Saves());

        Run("click Continue", "wait 3");
        Assert.StartsWith("scene menu", Screen());
        Assert.Equal(new[] { 2 }, Saves());
    }

    [Fact]
    public void RestartingTheDayFromItsDebriefReplaysItFromItsStart()
    {
        DebriefOfTheLastDay();
        // RestartDay works from the debrief too and restores the day's saved $20.
        Run("key Escape", "click RestartDay", "click Yes", "wait 2");
        Assert.StartsWith("scene precinct", Screen());
        Assert.Equal((2, 20), (Globals.CurrentDay, Globals.Money));
        Assert.Equal(new[] { 2 }, Saves());
    }

    [Fact]
    public void ThePauseKeyStopsTheDayBehindThePauseScreenUntilPressedAgain()
    {
        NewGameOnTheStreet();
        // The pause key shows the player image over a black fader, and the clock stops.
        Run("key P", "wait 0.5");
        int time = Game.CurrentGameTime();
        Run("wait 2");
        Assert.True(Game.IsPaused);
        Assert.True(Game.Instance.playerImage.gameObject.activeInHierarchy);
        Assert.True(Game.Instance.screenFader.IsBlack());
        Assert.Equal(time, Game.CurrentGameTime());

        // Pressing P again hides the image, and the clock runs on.
        Run("key P", "wait 2");
        Assert.False(Game.IsPaused);
        Assert.False(Game.Instance.playerImage.gameObject.activeInHierarchy);
        Assert.True(Game.CurrentGameTime() > time);
    }
}
