using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A building in a region (a fortress, a port, an airfield) and the victory points it is worth.
/// </summary>
public class Structure : CoreModel
{
    public Region region { get; protected set; }
    public int victoryPoints { get; protected set; }
    public bool isFortress { get; protected set; }

    /// <summary>
    /// Places taken by aircraft on their way here.
    /// </summary>
    public int virtualStackingValue { get; set; }

    public Structure(Guid id) : base(id)
    {
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        if (fromSave)
            return true;
        Guid regionId = ParserUtil.GetGuid(parser, "region", Guid.Empty);
        if (regionId != Guid.Empty)
            region = new Region(regionId);
        victoryPoints = ParserUtil.GetInt32(parser, "victoryPoints", victoryPoints);
        isFortress = ParserUtil.GetBoolean(parser, "fortress", isFortress);
        return true;
    }

    public void updateIdModels(ScenarioController sc)
    {
        if (region != null)
            region = sc.Regions[region.id];
    }
}

public class StructureController : CoreModelController<Structure>
{
    protected override string dataKey
    {
        get { return "structures"; }
    }

    protected override Structure create(Guid id)
    {
        return new Structure(id);
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        foreach (Structure s in models)
            s.updateIdModels(sc);
    }

    /// <summary>
    /// Aircraft on their way take places at the first structure of the region.
    /// </summary>
    public void addVirtualStacking(Region region, int count)
    {
        Structure s = models.FirstOrDefault(m => m.region == region);
        if (s != null)
            s.virtualStackingValue += count;
    }

    public void resetVirtualStackingValue()
    {
        foreach (Structure s in models)
            s.virtualStackingValue = 0;
    }
}
