using UnityEngine;

/// <summary>
/// The UI theme asset: the look of the game and the scenario it opens with.
/// </summary>
public class Theme : ScriptableObject
{
    public string defaultScenario = "Coastal Front";

    public Color InGameMessageTitleColor = new Color(0.95f, 0.85f, 0.55f);
    public Color InGameMessageContentColor = Color.white;
}
