using UnityEngine;

namespace SGSEngine
{
    /// <summary>
    /// The engine's log, written to Unity's console.
    /// </summary>
    public static class Debugger
    {
        public static void LogError(object message)
        {
            Debug.LogError(message);
        }
    }
}
