using System;
using System.IO;
using UnityEngine;

// What the tests of the program share: a user's folder of the test's own, the engine reset onto it,
// the host and its commands, and the folder deleted at the end.
public abstract class HostTest : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
    protected GameHost host;

    // A new engine world, whose user's folder is the test's.
    protected virtual void Reset()
    {
        Engine.Reset();
        Application.persistentDataPath = folder;
    }

    // Starts the program (again, on the same folder of the user's).
    protected void Start()
    {
        Reset();
        host = new GameHost();
        host.Start();
    }

    protected void Run(params string[] commands)
    {
        foreach (string command in commands) host.Execute(command);
    }

    // A new game straight onto the street of day 1 at eight (or of a later day, as its save goes
    // on): no splash, intro or briefing.
    protected void StartOnTheStreet(string settle = "wait 4", int day = 1)
    {
        Start();
        GameSettings.SkipSplash = true;
        Run("wait 1");
        GameSettings.SkipBriefing = true;
        if (day == 1) Game.IsNewGame = true;
        else Globals.CurrentDay = day;
        Game.Instance.CurrentState = GameState.Briefing;
        Run(settle);
    }

    // The same, with the clock moved to the time (HHMM).
    protected void StartOnTheStreetAt(int time)
    {
        StartOnTheStreet();
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(time));
        Run("wait 0.3");
    }

    // Runs the command once a second until the condition holds (at most the given seconds).
    protected bool Until(Func<bool> condition, int seconds, string command = "wait 1")
    {
        for (int i = 0; i < seconds && !condition(); i++) Run(command, "wait 1");
        return condition();
    }

    // Runs the test with a data file of the build's Resources (its path there) holding the rows
    // given, then puts the file's own rows back.
    protected void WithDataFile(string path, string rows, Action test)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
        string data = File.ReadAllText(file);
        File.WriteAllText(file, rows);
        try
        {
            test();
        }
        finally
        {
            File.WriteAllText(file, data);
        }
    }

    public virtual void Dispose()
    {
        GameSettings.SkipSplash = GameSettings.SkipBriefing = false;
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }
}
