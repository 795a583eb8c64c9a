/*
 * Wraps the Modificator objects of a unit, side, phase or battle. Adds skip null. Removals skip
 * modifiers whose removable flag is false unless force is set. Queries filter by effect type or
 * sum the values. toDictionary writes each modifier's dictionary into a list under a single
 * "modificators" key, and fromDictionary reads that form back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The modifiers of a unit, side, phase or battle.
/// </summary>
public class ModificatorList : IEnumerable<Modificator>
{
    protected readonly List<Modificator> list = new List<Modificator>();

    public ModificatorList()
    {
    }

    /// <summary>
    /// Copies the references, not the modifiers. Null gives an empty list.
    /// </summary>
    public ModificatorList(IEnumerable<Modificator> mods)
    {
        if (mods != null)
            list.AddRange(mods);
    }

    public int count
    {
        get { return list.Count; }
    }

    public Modificator this[int index]
    {
        get { return list[index]; }
    }

    public void add(Modificator mod)
    {
        if (mod != null)
            list.Add(mod);
    }

    public void add(ModificatorList mods)
    {
        if (mods != null)
            list.AddRange(mods.list);
    }

    public void remove(Modificator mod, bool force = false)
    {
        // List.Remove takes only the first matching entry, so a modifier added twice needs two
        // calls.
        if (mod != null && (mod.removable || force))
            list.Remove(mod);
    }

    /// <summary>
    /// Removes the modifiers that the given model gave.
    /// </summary>
    public void remove(CoreModel origin, bool force = false)
    {
        if (origin != null)
            list.RemoveAll(m => m.originObjectId == origin.id && (m.removable || force));
    }

    public void remove(ModificatorEffectType effect, bool force = false)
    {
        list.RemoveAll(m => m.effect == effect && (m.removable || force));
    }

    public void clear()
    {
        list.Clear();
    }

    public bool hasEffect(ModificatorEffectType effect)
    {
        return list.Any(m => m.effect == effect);
    }

    public ModificatorList withEffect(ModificatorEffectType effect)
    {
        return new ModificatorList(list.Where(m => m.effect == effect));
    }

    /// <summary>
    /// The sum of the values.
    /// </summary>
    public int total
    {
        // Sums each modifier's valueAsInt. An empty list gives 0, and values 2, -1 and 3 give 4.
        get { return list.Sum(m => m.valueAsInt()); }
    }

    public Dictionary<string, object> toDictionary()
    {
        return new Dictionary<string, object>()
        {
            { "modificators", list.Select(m => (object)m.toDictionary()).ToList() }
        };
    }

    public bool fromDictionary(Dictionary<string, object> parser)
    {
        List<object> mods = ParserUtil.GetGeneric<List<object>>(parser, "modificators");
        if (mods == null)
            return false;
        // Cleared only once a list was found, so input without one keeps the existing modifiers.
        // Entries that are not dictionaries are skipped by OfType.
        list.Clear();
        foreach (Dictionary<string, object> d in mods.OfType<Dictionary<string, object>>())
        {
            Modificator m = new Modificator();
            m.fromDictionary(d);
            list.Add(m);
        }
        return true;
    }

    /// <summary>
    /// Modifiers refer to their origin by id only, so there is nothing to resolve.
    /// </summary>
    public void updateIdModels(ScenarioController sc)
    {
    }

    public IEnumerator<Modificator> GetEnumerator()
    {
        return list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
