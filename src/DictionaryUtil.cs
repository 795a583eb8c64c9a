/*
 * Treats null and no keys alike; a CountDictionary whose keys all count zero still counts as not
 * empty.
 */
using System.Collections;

/// <summary>
/// Null-safe dictionary checks.
/// </summary>
public static class DictionaryUtil
{
    public static bool isNullOrEmpty(IDictionary dictionary)
    {
        return dictionary == null || dictionary.Count == 0;
    }

    public static bool isNullOrEmpty<T>(CountDictionary<T> dictionary)
    {
        return dictionary == null || dictionary.Count == 0;
    }
}
