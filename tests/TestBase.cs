using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh engine, with its own persistent data folder.
/// </summary>
public abstract class TestBase : IDisposable
{
    protected readonly Host host = new Host(new StringWriter());
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected TestBase()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
        PlayerPrefs.Reload();
        Debug.quiet = true;
        Engine.reset();
    }

    /// <summary>Runs frames for the given seconds of game time.</summary>
    protected void run(float seconds) => host.run(seconds);

    protected static GameObject find(string path) => GameObject.Find(path);

    public virtual void Dispose()
    {
        Engine.reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(dataDir))
            Directory.Delete(dataDir, true);
    }
}
