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

    public virtual void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }
}
