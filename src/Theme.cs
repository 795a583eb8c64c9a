using UnityEngine;

/// <summary>
/// The UI theme asset: the look of the game and the scenario it opens with.
/// </summary>
public class Theme : ScriptableObject
{
    public string defaultScenario = "Coastal Front";
}
