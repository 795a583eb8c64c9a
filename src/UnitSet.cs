using System;
using System.Collections.Generic;

/// <summary>
/// A named group of units, which data can name instead of listing the units. Its members are unit
/// ids or other sets' ids.
/// </summary>
public class UnitSet : CoreModel
{
    public List<Guid> members { get; protected set; }

    public UnitSet(Guid id) : base(id)
    {
        members = new List<Guid>();
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        members = ParserUtil.GetGuidList(parser, "units", members);
        return true;
    }
}

public class UnitSetController : CoreModelController<UnitSet>
{
    protected override string dataKey
    {
        get { return "unitSets"; }
    }

    protected override UnitSet create(Guid id)
    {
        return new UnitSet(id);
    }

    /// <summary>
    /// The unit ids that the ids name: a set's id gives its members, sets within sets included,
    /// and any other id stays as it is. Null gives null.
    /// </summary>
    public List<Guid> expand(List<Guid> ids)
    {
        if (ids == null)
            return null;
        List<Guid> ret = new List<Guid>();
        foreach (Guid id in ids)
            expand(id, ret, new HashSet<Guid>());
        return ret;
    }

    private void expand(Guid id, List<Guid> into, HashSet<Guid> seen)
    {
        UnitSet set = this[id];
        if (set == null)
        {
            if (!into.Contains(id))
                into.Add(id);
            return;
        }
        // A set met twice on the way down is a loop, and is expanded once.
        if (!seen.Add(id))
            return;
        foreach (Guid member in set.members)
            expand(member, into, seen);
    }
}
