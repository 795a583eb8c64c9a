using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Null-safe list checks, also callable as extensions.
/// </summary>
public static class ListUtil
{
    public static bool isNullOrEmpty<T>(this ICollection<T> list)
    {
        return list == null || list.Count == 0;
    }

    public static bool isNotEmpty<T>(this ICollection<T> list)
    {
        return list != null && list.Count > 0;
    }

    public static bool haveCommonElements<T>(List<T> a, List<T> b)
    {
        return a != null && b != null && a.Intersect(b).Any();
    }

    /// <summary>
    /// The same items as a list of a base type.
    /// </summary>
    public static List<TOut> CastList<TIn, TOut>(List<TIn> list) where TIn : TOut
    {
        return list == null ? null : list.Select(i => (TOut)i).ToList();
    }
}
