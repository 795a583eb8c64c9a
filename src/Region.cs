using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An area of the map: its domain, terrain, owner and the regions it connects to.
/// </summary>
public class Region : CoreModel
{
    public DomainType domain { get; protected set; }
    public Terrain terrain { get; protected set; }
    public Nation nation { get; set; }
    public List<Region> connections { get; protected set; }
    public int victoryPoints { get; protected set; }

    /// <summary>
    /// Where the region lies on the map, in world units.
    /// </summary>
    public Vector2 position { get; protected set; }

    /// <summary>
    /// The region's own air stacking limit, or -1 for the scenario's.
    /// </summary>
    public int airStackingLimit { get; protected set; }

    protected int stackingLimit;

    public Region(Guid id) : base(id)
    {
        domain = DomainType.Land;
        connections = new List<Region>();
        stackingLimit = 6;
        airStackingLimit = -1;
    }

    public NationSide nationSide
    {
        get { return nation == null ? null : nation.side; }
    }

    /// <summary>
    /// How many land units a side may stack here.
    /// </summary>
    public int GetStackingLimit
    {
        get { return stackingLimit; }
    }

    /// <summary>
    /// The living units on the map in this region.
    /// </summary>
    public UnitStack units
    {
        get { return GM.units == null ? new UnitStack() : new UnitStack(GM.units.toArray.Where(u => u.region == this && u.PoolStatus == UnitStatusType.On_Map && !u.IsDead)); }
    }

    /// <summary>
    /// Units of two sides, not hidden, meet here.
    /// </summary>
    public bool isInBattle
    {
        get { return units.Where(u => !u.Hidden).Select(u => u.Side()).Where(s => s != null).Distinct().Count() > 1; }
    }

    public RegionAnchors anchors
    {
        get { return new RegionAnchors(this); }
    }

    /// <summary>
    /// How much the side stacks here in the domain: its units, and for aircraft the places taken
    /// by those on their way to the region's structures.
    /// </summary>
    public int stackingValueFor(NationSide side, DomainType domain)
    {
        int value = units.withSide(side).Count(u => u.MainMoveDomain == domain);
        if (domain == DomainType.Air && GM.sc.Structures != null)
            value += GM.sc.Structures.toArray.Where(s => s.region == this).Sum(s => s.virtualStackingValue);
        return value;
    }

    /// <summary>
    /// The region's structure, null when it has none.
    /// </summary>
    public Structure structure
    {
        get { return GM.sc.Structures == null ? null : GM.sc.Structures.toArray.FirstOrDefault(s => s.region == this); }
    }

    /// <summary>
    /// What the region going to the side would change, without changing it: the side would gain
    /// the victory points of the region and of each of its structures, and the side holding it
    /// would lose them.
    /// </summary>
    public List<SideResourcesTension> simulateChangeNationality(NationSideController sides, NationSide newSide)
    {
        List<SideResourcesTension> changes = new List<SideResourcesTension>();
        NationSide old = nationSide;
        if (newSide == null || newSide == old)
            return changes;
        foreach (NationSide s in sides.toArray.Where(s => s == newSide || s == old))
        {
            int sign = s == newSide ? 1 : -1;
            changes.Add(new SideResourcesTension { side = s, type = SideResourcesTensionType.Region, vpChange = sign * victoryPoints });
            foreach (Structure st in GM.sc.Structures.toArray.Where(x => x.region == this))
                changes.Add(new SideResourcesTension { side = s, type = SideResourcesTensionType.Structure, vpChange = sign * st.victoryPoints });
        }
        return changes;
    }

    public bool isConnectedTo(Region region)
    {
        return region != null && connections.Contains(region);
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["nation"] = nation == null ? null : nation.id.ToString();
        return dict;
    }

    /// <summary>
    /// The terrain, nation and connections are placeholders holding their ids until updateIdModels.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        if (parser.ContainsKey("nation"))
        {
            Guid nationId = ParserUtil.GetGuid(parser, "nation", Guid.Empty);
            nation = nationId == Guid.Empty ? null : new Nation(nationId);
        }
        if (fromSave)
            return true;

        domain = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "domain"), domain);
        Guid terrainId = ParserUtil.GetGuid(parser, "terrain", Guid.Empty);
        if (terrainId != Guid.Empty)
            terrain = new Terrain(terrainId);
        stackingLimit = ParserUtil.GetInt32(parser, "stackingLimit", stackingLimit);
        airStackingLimit = ParserUtil.GetInt32(parser, "airStackingLimit", airStackingLimit);
        victoryPoints = ParserUtil.GetInt32(parser, "victoryPoints", victoryPoints);
        List<object> xy = ParserUtil.GetGeneric<List<object>>(parser, "position");
        if (xy != null && xy.Count == 2)
            position = new Vector2(System.Convert.ToSingle(xy[0]), System.Convert.ToSingle(xy[1]));
        List<Guid> ids = ParserUtil.GetGuidList(parser, "connections");
        if (ids != null)
            connections = ids.Select(id => new Region(id)).ToList();
        return true;
    }

    public void updateIdModels(ScenarioController sc)
    {
        if (terrain != null)
            terrain = sc.Terrains[terrain.id];
        if (nation != null)
            nation = sc.NationSides.nation(nation.id);
        connections = connections.Select(r => sc.Regions[r.id]).Where(r => r != null).ToList();
    }
}
