using System;
using System.Collections.Generic;
using System.Linq;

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
    /// True when living units of two sides stand on the map here.
    /// </summary>
    public bool isInBattle
    {
        get { return GM.units.onMapIn(this).Select(u => u.Side()).Distinct().Count() > 1; }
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
