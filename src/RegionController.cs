using System;
using System.Linq;

/// <summary>
/// The map's regions.
/// </summary>
public class RegionController : CoreModelController<Region>
{
    protected override string dataKey
    {
        get { return "regions"; }
    }

    protected override Region create(Guid id)
    {
        return new Region(id);
    }

    /// <summary>
    /// Where the last battle was fought, and the fortress assaulted there if any.
    /// </summary>
    public Region lastBattleRegion { get; set; }
    public Structure lastAssaultedFortress { get; set; }

    /// <summary>
    /// The region that holds the stack's units, or null when they are not all in one region.
    /// </summary>
    public Region withStack(UnitStack stack)
    {
        if (Util.isNullOrEmpty(stack))
            return null;
        Region region = stack[0].region;
        return stack.All(u => u.region == region) ? region : null;
    }

    /// <summary>
    /// The region's view on the game scene's map, if the scene is open.
    /// </summary>
    public RegionView viewForRegion(Region region)
    {
        Map map = GM.gameScene == null ? null : GM.gameScene.map;
        return map == null || region == null ? null : map.viewFor(region);
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        foreach (Region r in models)
            r.updateIdModels(sc);
    }

    /// <summary>
    /// Connections go both ways, whichever region of a pair lists the other.
    /// </summary>
    public override void finalizeLoading(ScenarioController sc)
    {
        foreach (Region r in models)
        {
            foreach (Region c in r.connections.ToList())
            {
                if (!c.connections.Contains(r))
                    c.connections.Add(r);
            }
        }
    }
}
