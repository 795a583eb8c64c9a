using UnityEngine;

/// <summary>
/// Component base with one live instance, reached through Instance. Instance is null while no
/// instance is alive, e.g. once the one it gave has been destroyed.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T pInstance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so the next live one is looked up.
            if (pInstance == null)
                pInstance = FindObjectOfType<T>();
            return pInstance;
        }
    }
}
