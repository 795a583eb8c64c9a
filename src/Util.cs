using System.Collections;

/// <summary>
/// Null-safe checks on any collection, string or stack.
/// </summary>
public static class Util
{
    public static bool isNullOrEmpty(IEnumerable collection)
    {
        if (collection == null)
            return true;
        ICollection c = collection as ICollection;
        if (c != null)
            return c.Count == 0;
        return !collection.GetEnumerator().MoveNext();
    }

    public static bool isNotEmpty(IEnumerable collection)
    {
        return !isNullOrEmpty(collection);
    }
}
