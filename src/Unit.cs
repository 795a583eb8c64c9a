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
    public UnitStatusType status { get; set; }
    public UnitCategoryType Category { get; protected set; }
    public UnitRoleType Role { get; protected set; }
    public int StepsMax { get; protected set; }
    public int StepsCurrent { get; set; }
    public bool HasMoved { get; set; }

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
        status = UnitStatusType.On_Map;
        Category = UnitCategoryType.Combat;
        StepsMax = StepsCurrent = 1;
    }

    public bool IsDead
    {
        get { return status == UnitStatusType.Dead || StepsCurrent <= 0; }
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
        dict["status"] = status.ToString();
        dict["region"] = region == null ? null : region.id.ToString();
        dict["stepsCurrent"] = StepsCurrent;
        dict["hasMoved"] = HasMoved;
        return dict;
    }

    /// <summary>
    /// The nation and region are placeholders holding their ids until updateIdModels.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        status = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "status"), status);
        if (parser.ContainsKey("region"))
        {
            Guid regionId = ParserUtil.GetGuid(parser, "region", Guid.Empty);
            region = regionId == Guid.Empty ? null : new Region(regionId);
        }
        HasMoved = ParserUtil.GetBoolean(parser, "hasMoved", HasMoved);

        if (!fromSave)
        {
            ShortName = ParserUtil.GetString(parser, "shortName", ShortName);
            Guid nationId = ParserUtil.GetGuid(parser, "nation", Guid.Empty);
            if (nationId != Guid.Empty)
                Nation = new Nation(nationId);
            Category = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "category"), Category);
            Role = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "role"), Role);
            StepsMax = StepsCurrent = ParserUtil.GetInt32(parser, "steps", StepsMax);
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
        return true;
    }

    public void updateIdModels(ScenarioController sc)
    {
        if (Nation != null)
            Nation = sc.NationSides.nation(Nation.id);
        if (region != null)
            region = sc.Regions[region.id];
    }
}
