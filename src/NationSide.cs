using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A nation, which belongs to one side.
/// </summary>
public class Nation : CoreModel
{
    public Color nationColor { get; protected set; }
    public NationSide side { get; set; }

    public Nation(Guid id) : base(id)
    {
        nationColor = Color.white;
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        nationColor = NationSide.colorFrom(parser, "color", nationColor);
        return true;
    }
}

/// <summary>
/// A side of the war: its nations, flag, colour and modifiers.
/// </summary>
public class NationSide : ModifiableModel
{
    public string nounPhrase { get; protected set; }
    public string flag { get; protected set; }
    public Color sideColor { get; protected set; }
    public List<Nation> nations { get; protected set; }

    /// <summary>
    /// The side rules the air: it fires first in air battles where the other side does not.
    /// </summary>
    public bool airSupremacy { get; set; }

    public NationSide(Guid id) : base(id)
    {
        nations = new List<Nation>();
        sideColor = Color.white;
    }

    public string DisplayName
    {
        get { return name; }
    }

    public bool owns(Nation nation)
    {
        return nation != null && nations.Contains(nation);
    }

    public bool owns(Unit unit)
    {
        return unit != null && owns(unit.Nation);
    }

    /// <summary>
    /// True when every unit of the stack is of this side.
    /// </summary>
    public bool owns(UnitStack units)
    {
        return units != null && units.All(u => owns(u));
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["airSupremacy"] = airSupremacy;
        return dict;
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        airSupremacy = ParserUtil.GetBoolean(parser, "airSupremacy", airSupremacy);
        if (fromSave)
            return true;

        nounPhrase = ParserUtil.GetString(parser, "nounPhrase", nounPhrase);
        flag = ParserUtil.GetString(parser, "flag", flag);
        sideColor = colorFrom(parser, "color", sideColor);
        foreach (Dictionary<string, object> n in ParserUtil.GetGeneric(parser, "nations", new List<object>()).OfType<Dictionary<string, object>>())
        {
            Nation nation = new Nation(CoreModel.idFromDictionary(n));
            nation.fromDictionary(n, false);
            nation.side = this;
            nations.Add(nation);
        }
        return true;
    }

    /// <summary>
    /// A colour written as [r, g, b] or [r, g, b, a], each from 0 to 1.
    /// </summary>
    public static Color colorFrom(Dictionary<string, object> parser, string key, Color defaultValue)
    {
        float[] v = ParserUtil.GetFloatList(parser, key);
        if (v == null || v.Length < 3)
            return defaultValue;
        return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
    }
}
