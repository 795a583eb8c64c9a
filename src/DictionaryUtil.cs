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
}
