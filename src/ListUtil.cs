using System.Collections.Generic;

/// <summary>
/// Null-safe list checks, also callable as extensions.
/// </summary>
public static class ListUtil
{
    public static bool isNullOrEmpty<T>(this List<T> list)
    {
        return list == null || list.Count == 0;
    }

    public static bool isNotEmpty<T>(this List<T> list)
    {
        return list != null && list.Count > 0;
    }
}
