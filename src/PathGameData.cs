using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Paths to the shipped game data and to the current scenario's files. The shipped data sits in
/// StreamingAssets: one folder a scenario under Scenarios, holding its scenario.json.
/// </summary>
public static class PathGameData
{
    public const string scenarioFileName = "scenario.json";

    public static string currentScenarioName { get; private set; }

    public static string PathToData
    {
        get { return Application.streamingAssetsPath; }
    }

    public static string PathToScenarios
    {
        get { return Path.Combine(PathToData, "Scenarios"); }
    }

    public static string PathToCurrentScenario
    {
        get { return currentScenarioName == null ? null : Path.Combine(PathToScenarios, currentScenarioName); }
    }

    public static string PathToCurrentScenarioFile
    {
        get { return currentScenarioName == null ? null : Path.Combine(PathToCurrentScenario, scenarioFileName); }
    }

    public static string PathToLogDir
    {
        get { return Path.Combine(Application.persistentDataPath, "Logs"); }
    }

    /// <summary>
    /// Where the named sounds are, without their extension: in the scenario's Sounds folder when
    /// one of its files has the name, else in the game's Sounds folder.
    /// </summary>
    public static List<string> LocateAudioFiles(Scenario scenario, List<string> files)
    {
        List<string> paths = new List<string>();
        string own = scenario == null ? null : Path.Combine(PathToScenarios, scenario.name, "Sounds");
        foreach (string f in files ?? new List<string>())
        {
            bool inScenario = own != null && Directory.Exists(own) && Directory.EnumerateFiles(own, f + ".*").Any();
            paths.Add(Path.Combine(inScenario ? own : Path.Combine(PathToData, "Sounds"), f));
        }
        return paths;
    }

    /// <summary>
    /// Makes the named scenario the current one, whose files the game reads from now on.
    /// </summary>
    public static void Init(string scenarioName)
    {
        currentScenarioName = scenarioName;
    }
}
