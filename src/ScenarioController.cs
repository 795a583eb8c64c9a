using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Loads and runs a scenario, and knows the scenarios shipped with the game.
/// </summary>
public class ScenarioController
{
    /// <summary>
    /// Names of the shipped scenarios: each folder under the scenarios path holding a scenario file.
    /// </summary>
    public List<string> availableScenarios { get; private set; } = new List<string>();

    public void updateAvailableScenarios()
    {
        availableScenarios.Clear();
        if (!Directory.Exists(PathGameData.PathToScenarios))
            return;

        availableScenarios.AddRange(Directory.GetDirectories(PathGameData.PathToScenarios)
            .Where(d => File.Exists(Path.Combine(d, PathGameData.scenarioFileName)))
            .Select(d => Path.GetFileName(d))
            .OrderBy(n => n));
    }
}
