using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one world per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh engine, with its own persistent data folder.
/// </summary>
public abstract class TestBase : IDisposable
{
    protected readonly Host host = new Host(new StringWriter());
    Transform pCanvas;
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>The exceptions that scripts threw, which the engine logs and goes on; a test fails
    /// on any that it does not take out of this list.</summary>
    protected readonly List<string> exceptions = new List<string>();

    protected TestBase()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
        PlayerPrefs.reload();
        Debug.quiet = true;
        Engine.reset();
        Application.logMessageReceived += onLog;
    }

    void onLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
            exceptions.Add(message);
    }

    /// <summary>Runs frames for the given seconds of game time.</summary>
    protected void run(float seconds) => host.run(seconds);

    /// <summary>Runs frames, with real time between them, until done holds (10 s at most).</summary>
    protected void runUntil(Func<bool> done)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 10)
        {
            run(Host.frameTime);
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    /// <summary>The save as JSON text, read back as the game reads its data.</summary>
    protected static Dictionary<string, object> throughJson(Dictionary<string, object> save) =>
        ParserUtil.parseJson(System.Text.Json.JsonSerializer.Serialize(save));

    protected static GameObject find(string path) => GameObject.Find(path);

    protected static string text(string path) => find(path).GetComponent<Text>().text;

    /// <summary>Starts the game scene on the shipped scenario, past the messages of its first phase.</summary>
    protected void startGame()
    {
        PathGameData.Init("Coastal Front");
        host.start(Scenes.gameScene);
        // The events of the first phase show their messages first.
        run(1f);
        host.execute("click MessageCanvas/StaticMessage/Continue");
        run(0.5f);
    }

    /// <summary>A screen-space canvas for the test's UI, made on first use.</summary>
    protected Transform canvas => pCanvas ?? (pCanvas = Make.canvas("Canvas").transform);

    /// <summary>Adds the component with its serialized fields set before Awake, as a scene file would.</summary>
    protected static T add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T c = null;
        Engine.build(() =>
        {
            c = go.AddComponent<T>();
            foreach (var (field, value) in fields)
                Make.set(c, field, value);
        });
        return c;
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= onLog;
        Engine.reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(dataDir))
            Directory.Delete(dataDir, true);
        Assert.Empty(exceptions);
    }
}
