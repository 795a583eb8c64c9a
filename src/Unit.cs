using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A unit of a nation: where it is, its steps (strength), what it is, where it moves and how well
/// it fights in each domain.
/// </summary>
public class Unit : ModifiableModel
{
    public string ShortName { get; protected set; }
    public Nation Nation { get; set; }
    public Region region { get; set; }
    public UnitStatusType PoolStatus { get; set; }
    public UnitCategoryType Category { get; protected set; }
    public UnitRoleType Role { get; protected set; }
    public int StepsMax { get; protected set; }
    public int StepsCurrent { get; set; }
    public bool HasMoved { get; set; }

    /// <summary>
    /// The region the unit returns to (an aircraft's base).
    /// </summary>
    public Region origin { get; set; }

    /// <summary>
    /// The unit carrying this one, if it is aboard another.
    /// </summary>
    public Unit host { get; set; }

    /// <summary>
    /// A host the unit boards when that host moves, scheduled during movement.
    /// </summary>
    public Unit scheduledHost { get; set; }

    /// <summary>
    /// Fixed units (fortress guns) never move.
    /// </summary>
    public bool isFixed { get; protected set; }

    /// <summary>
    /// Hidden units are not shown to the other side and are never caught in battles.
    /// </summary>
    public bool Hidden { get; protected set; }

    public bool isBombing { get; set; }

    /// <summary>
    /// Region connections the unit may follow in one movement phase, before boosts.
    /// </summary>
    public int movementPoints { get; protected set; }

    /// <summary>
    /// Extra movement for this phase (a leader of its side in its region gives one).
    /// </summary>
    public int mpBoost { get; set; }

    public int movesLeft { get; set; }

    /// <summary>
    /// Domains the unit moves in; the first is its main one.
    /// </summary>
    protected List<DomainType> moveDomains = new List<DomainType>();

    /// <summary>
    /// Combat factor in each domain the unit can fight in.
    /// </summary>
    protected Dictionary<DomainType, int> combatFactors = new Dictionary<DomainType, int>();

    /// <summary>
    /// A unit holding only its id, as data refers to it before the scenario's units are resolved.
    /// </summary>
    public Unit(Guid id) : base(id)
    {
        ShortName = string.Empty;
        PoolStatus = UnitStatusType.On_Map;
        Category = UnitCategoryType.Combat;
        StepsMax = StepsCurrent = 1;
        movementPoints = movesLeft = 1;
    }

    /// <summary>
    /// The unit may move again: all its movement points, with its boost or not.
    /// </summary>
    public void ResetMove(bool withBoost)
    {
        HasMoved = false;
        movesLeft = movementPoints + (withBoost ? mpBoost : 0);
    }

    /// <summary>
    /// The first projectile still aboard this launcher that moves in the domain, or null.
    /// </summary>
    public Unit NextProjectile(DomainType domain)
    {
        if (GM.units == null)
            return null;
        foreach (Unit u in GM.units.toArray)
        {
            if (u.host == this && u.Role == UnitRoleType.Missile && u.MainMoveDomain == domain && !u.IsDead)
                return u;
        }
        return null;
    }

    public bool IsDead
    {
        get { return PoolStatus == UnitStatusType.Dead || StepsCurrent <= 0; }
    }

    public DomainType MainMoveDomain
    {
        get { return moveDomains.Count > 0 ? moveDomains[0] : DomainType.None; }
    }

    public List<DomainType> MoveDomains()
    {
        return new List<DomainType>(moveDomains);
    }

    public bool HasMoveDomain(DomainType domain)
    {
        return moveDomains.Contains(domain);
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["status"] = PoolStatus.ToString();
        dict["region"] = region == null ? null : region.id.ToString();
        dict["stepsCurrent"] = StepsCurrent;
        dict["hasMoved"] = HasMoved;
        dict["movesLeft"] = movesLeft;
        dict["origin"] = origin == null ? null : origin.id.ToString();
        dict["host"] = host == null ? null : host.id.ToString();
        dict["bombing"] = isBombing;
        return dict;
    }

    /// <summary>
    /// The nation and region are placeholders holding their ids until updateIdModels.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        PoolStatus = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "status"), PoolStatus);
        if (parser.ContainsKey("region"))
            region = placeholder(parser, "region", id => new Region(id));
        HasMoved = ParserUtil.GetBoolean(parser, "hasMoved", HasMoved);
        isBombing = ParserUtil.GetBoolean(parser, "bombing", isBombing);
        if (parser.ContainsKey("origin"))
            origin = placeholder(parser, "origin", id => new Region(id));
        if (parser.ContainsKey("host"))
            host = placeholder(parser, "host", id => new Unit(id));

        if (!fromSave)
        {
            ShortName = ParserUtil.GetString(parser, "shortName", ShortName);
            Guid nationId = ParserUtil.GetGuid(parser, "nation", Guid.Empty);
            if (nationId != Guid.Empty)
                Nation = new Nation(nationId);
            Category = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "category"), Category);
            Role = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "role"), Role);
            StepsMax = StepsCurrent = ParserUtil.GetInt32(parser, "steps", StepsMax);
            movementPoints = movesLeft = ParserUtil.GetInt32(parser, "moves", movementPoints);
            isFixed = ParserUtil.GetBoolean(parser, "fixed", isFixed);
            Hidden = ParserUtil.GetBoolean(parser, "hidden", Hidden);
            List<string> domains = ParserUtil.GetStringList(parser, "moveDomains");
            if (domains != null)
                moveDomains = domains.Select(d => EnumTypes.str2EnumType(d, DomainType.None)).Where(d => d != DomainType.None).ToList();
            Dictionary<string, object> factors = ParserUtil.GetGeneric<Dictionary<string, object>>(parser, "combat");
            if (factors != null)
            {
                combatFactors.Clear();
                foreach (KeyValuePair<string, object> f in factors)
                    combatFactors[EnumTypes.str2EnumType(f.Key, DomainType.None)] = ParserUtil.GetInt32(factors, f.Key);
            }
        }
        StepsCurrent = ParserUtil.GetInt32(parser, "stepsCurrent", StepsCurrent);
        movesLeft = ParserUtil.GetInt32(parser, "movesLeft", movesLeft);
        return true;
    }

    private static T placeholder<T>(Dictionary<string, object> parser, string key, Func<Guid, T> make) where T : class
    {
        Guid id = ParserUtil.GetGuid(parser, key, Guid.Empty);
        return id == Guid.Empty ? null : make(id);
    }

    public void updateIdModels(ScenarioController sc)
    {
        if (Nation != null)
            Nation = sc.NationSides.nation(Nation.id);
        if (region != null)
            region = sc.Regions[region.id];
        // A unit without a base returns to where it starts.
        origin = origin == null ? region : sc.Regions[origin.id];
        if (host != null)
            host = sc.Units[host.id];
    }
}
