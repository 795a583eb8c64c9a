using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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

    /// <summary>
    /// Models holding only the ids listed under the key, or the default value when there is no list.
    /// </summary>
    public static List<T> createModelListFromDict<T>(Dictionary<string, object> parser, string key, List<T> defaultValue) where T : CoreModel
    {
        List<Guid> ids = ParserUtil.GetGuidList(parser, key, null);
        if (ids == null)
            return defaultValue;
        return ids.Select(id => (T)Activator.CreateInstance(typeof(T), id)).ToList();
    }

    /// <summary>
    /// A model holding only the id under the key, or null when there is none.
    /// </summary>
    public static T createModelFromDict<T>(Dictionary<string, object> parser, string key) where T : CoreModel
    {
        Guid id = ParserUtil.GetGuid(parser, key, Guid.Empty);
        return id == Guid.Empty ? null : (T)Activator.CreateInstance(typeof(T), id);
    }

    public static List<string> coreModelsToGuidList<T>(List<T> models) where T : CoreModel
    {
        return models == null ? new List<string>() : models.Select(m => m.id.ToString()).ToList();
    }
}
