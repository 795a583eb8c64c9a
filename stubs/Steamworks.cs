// Stand-in for Steamworks.NET (Steamworks): there is no Steam client on this machine, so
// SteamAPI.Init fails and nothing is initialized; only a test's own call to SteamAPI.startClient
// sets up a client with a persona name.
namespace Steamworks
{
    public static class SteamAPI
    {
        static string personaName;

        /// <summary>Test only: a Steam client runs, signed in under this persona name.</summary>
        public static void startClient(string persona) { personaName = persona; }

        /// <summary>Test only: the client stops.</summary>
        public static void stopClient() { personaName = null; }

        /// <summary>True only when a client runs.</summary>
        public static bool Init() => personaName != null;

        public static bool IsSteamRunning() => personaName != null;


        internal static string persona => personaName;
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamAPI.persona ?? string.Empty;
    }
}
