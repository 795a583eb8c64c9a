/// <summary>
/// Constants and switches shared by the whole game.
/// </summary>
public static class SharedData
{
    public const string gameVersion = "1.0.0";

    /// <summary>
    /// Debug mode: battles write their logs under PathGameData.PathToLogDir.
    /// </summary>
    public static bool debugMode = false;
}
