using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Constants and switches shared by the whole game.
/// </summary>
public static class SharedData
{
    public const string gameVersion = "1.0.0";

    /// <summary>
    /// Debug switches: debugMode turns on the debug logs and, unless debugCardPlay is set, stops
    /// cards and events from being played; debugNoForcedCards drops the play-upon-draw rule.
    /// </summary>
    public static bool debugMode = false;
    public static bool debugCardPlay = false;
    public static bool debugNoForcedCards = false;

    /// <summary>
    /// Scenes that phases open are named by this prefix and the phase's class.
    /// </summary>
    public const string guiPhaseScenePrefix = "GUI_";

    /// <summary>
    /// Localization keys of the phases' names: "Phase_" and the phase type.
    /// </summary>
    public static readonly Dictionary<GamePhaseType, string> phaseNames =
        System.Enum.GetValues(typeof(GamePhaseType)).Cast<GamePhaseType>().ToDictionary(t => t, t => "Phase_" + t);

    /// <summary>
    /// Colour of the hit counts in the battle screen's texts.
    /// </summary>
    public static readonly Color battleHUDDeathColor = new Color(0.9f, 0.15f, 0.1f);

    public static readonly Color nextPhaseButtonFullColor = new Color(0.2f, 1f, 0.3f);
    public static readonly Color nextPhaseButtonPartialColor = new Color(1f, 0.6f, 0.1f);
}
