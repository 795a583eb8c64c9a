using System.Collections.Generic;
using System.Linq;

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

    public static bool haveCommonElements<T>(List<T> a, List<T> b)
    {
        return a != null && b != null && a.Intersect(b).Any();
    }

    /// <summary>
    /// The list's items as another type; those that are not of it are left out.
    /// </summary>
    public static List<TTo> CastList<TFrom, TTo>(List<TFrom> list)
    {
        return list == null ? null : list.OfType<TTo>().ToList();
    }
}
