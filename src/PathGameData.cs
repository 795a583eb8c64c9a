using System.IO;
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
    /// Makes the named scenario the current one, whose files the game reads from now on.
    /// </summary>
    public static void Init(string scenarioName)
    {
        currentScenarioName = scenarioName;
    }
}
