/*
 * Turns JSON text into plain dictionaries, lists and scalars, then reads typed values out of them.
 * parseJson walks the parsed document recursively through toData, so the returned tree does not
 * depend on the JsonDocument disposed at the end of the using block. Each Get method looks a key
 * up and returns the caller's default on a null parser, a missing key or a null value. Conversions
 * use the invariant culture, so the decimal separator never follows the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

/// <summary>
/// Reads typed values from the dictionaries that the game's data is parsed into. A missing key, or
/// a value that cannot be read as the wanted type, gives the default value.
/// </summary>
public static class ParserUtil
{
    public static string GetString(Dictionary<string, object> parser, string key, string defaultValue = null)
    {
        object value;
        if (parser == null || !parser.TryGetValue(key, out value) || value == null)
            return defaultValue;
        // Any value becomes text. A long 5 gives "5" and a bool true gives "True".
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static int GetInt32(Dictionary<string, object> parser, string key, int defaultValue = 0)
    {
        object value;
        if (parser == null || !parser.TryGetValue(key, out value) || value == null)
            return defaultValue;
        try
        {
            // Handles long, double and numeric text. 3.0 gives 3, 2.5 rounds to even and gives 2,
            // and "12" gives 12. Overflow or non-numeric text throws and falls back to the
            // default.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static bool GetBoolean(Dictionary<string, object> parser, string key, bool defaultValue = false)
    {
        object value;
        if (parser == null || !parser.TryGetValue(key, out value) || value == null)
            return defaultValue;
        if (value is bool)
            return (bool)value;
        bool b;
        // Text goes through bool.TryParse, which accepts "true" or "False" in any case. A number
        // such as 1 becomes "1", fails, and gives the default.
        return bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out b) ? b : defaultValue;
    }

    public static Guid GetGuid(Dictionary<string, object> parser, string key, Guid defaultValue)
    {
        Guid id;
        // A missing key gives null text, which TryParse rejects, so defaultValue comes back.
        return Guid.TryParse(GetString(parser, key), out id) ? id : defaultValue;
    }

    /// <summary>
    /// Entries that are not ids are skipped.
    /// </summary>
    public static List<Guid> GetGuidList(Dictionary<string, object> parser, string key, List<Guid> defaultValue = null)
    {
        List<object> values = GetGeneric<List<object>>(parser, key, null);
        if (values == null)
            return defaultValue;
        List<Guid> ret = new List<Guid>();
        Guid id;
        foreach (object value in values)
        {
            // A bad entry is dropped on its own. One valid id among bad entries still gives a
            // one-item list.
            if (value != null && Guid.TryParse(value.ToString(), out id))
                ret.Add(id);
        }
        return ret;
    }

    public static List<string> GetStringList(Dictionary<string, object> parser, string key, List<string> defaultValue = null)
    {
        List<object> values = GetGeneric<List<object>>(parser, key, null);
        if (values == null)
            return defaultValue;
        // Every entry is kept. A null entry becomes an empty string through Convert.ToString.
        return values.ConvertAll(v => Convert.ToString(v, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Numbers listed under the key, or null when there is no list or an entry is no number.
    /// </summary>
    public static float[] GetFloatList(Dictionary<string, object> parser, string key)
    {
        List<object> values = GetGeneric<List<object>>(parser, key, null);
        if (values == null)
            return null;
        try
        {
            // One entry that is not a number throws inside ConvertAll and makes the whole result
            // null. A null entry converts to 0.
            return values.ConvertAll(v => Convert.ToSingle(v, CultureInfo.InvariantCulture)).ToArray();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static T GetGeneric<T>(Dictionary<string, object> parser, string key, T defaultValue = default(T))
    {
        object value;
        // Only the exact runtime type counts. Parsed JSON numbers are long or double, so
        // GetGeneric<int> on them gives the default; GetInt32 converts instead.
        if (parser == null || !parser.TryGetValue(key, out value) || !(value is T))
            return defaultValue;
        return (T)value;
    }

    /// <summary>
    /// Parses JSON text into the data form: objects as Dictionary&lt;string, object&gt;, arrays as
    /// List&lt;object&gt;, numbers as long or double, and strings, booleans and null.
    /// </summary>
    public static Dictionary<string, object> parseJson(string json)
    {
        using (JsonDocument doc = JsonDocument.Parse(json))
        {
            // A root that is an array or a scalar fails the cast and gives null. Malformed JSON
            // throws from JsonDocument.Parse.
            return toData(doc.RootElement) as Dictionary<string, object>;
        }
    }

    private static object toData(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject())
                    dict[p.Name] = toData(p.Value);
                return dict;
            case JsonValueKind.Array:
                List<object> list = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(toData(item));
                return list;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                long l;
                // Whole numbers within the long range stay long. Anything else, such as 2.5 or an
                // integer beyond the long range, becomes double.
                return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
