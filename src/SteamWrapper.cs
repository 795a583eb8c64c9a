using Steamworks;

/// <summary>
/// Starts Steam when a client runs; the game goes on without it otherwise.
/// </summary>
public static class SteamWrapper
{
    private static bool pInitialized;

    /// <summary>
    /// Tries to start Steam until it succeeds; false again once the client has stopped.
    /// </summary>
    public static bool IsSteamInitialized
    {
        get
        {
            if (!pInitialized)
                pInitialized = SteamAPI.Init();
            return pInitialized && SteamAPI.IsSteamRunning();
        }
    }
}
