/*
 * Counts by key. A missing key reads as zero and is not stored, while Increment stores its key
 * even when the result is zero or negative, so Count can include keys that count zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Counts occurrences by key.
/// </summary>
public class CountDictionary<T> : IEnumerable<KeyValuePair<T, int>>
{
    private readonly Dictionary<T, int> counts = new Dictionary<T, int>();

    /// <summary>
    /// The number of keys counted.
    /// </summary>
    public int Count
    {
        get { return counts.Count; }
    }

    public IEnumerable<T> Keys
    {
        get { return counts.Keys; }
    }

    /// <summary>
    /// The sum of all counts.
    /// </summary>
    public int Sum
    {
        // Enumerable.Sum on ints is checked, so a total past int.MaxValue throws
        // OverflowException.
        get { return counts.Values.Sum(); }
    }

    public int this[T key]
    {
        get
        {
            int count;
            return counts.TryGetValue(key, out count) ? count : 0;
        }
    }

    public void Clear()
    {
        counts.Clear();
    }

    public void Increment(T key, int by)
    {
        // For example, Increment(k, 2) followed by Increment(k, -2) leaves this[k] at 0 but Count
        // at 1.
        counts[key] = this[key] + by;
    }

    public IEnumerator<KeyValuePair<T, int>> GetEnumerator()
    {
        return counts.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
