using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The units of a region at one anchor: one side's units of one main move domain, hidden or not,
/// aboard the same host or not.
/// </summary>
public class RegionAnchorUnit
{
    public Region region { get; private set; }
    public NationSide side { get; private set; }
    public DomainType domain { get; private set; }
    public Unit host { get; private set; }
    public bool hidden { get; private set; }

    public RegionAnchorUnit(Region region, NationSide side, DomainType domain, Unit host, bool hidden)
    {
        this.region = region;
        this.side = side;
        this.domain = domain;
        this.host = host;
        this.hidden = hidden;
    }

    public UnitStack toStack
    {
        get { return new UnitStack(region.units.Where(u => u.Side() == side && u.MainMoveDomain == domain && u.host == host && u.Hidden == hidden)); }
    }
}

/// <summary>
/// A region's anchors, made from the units in it.
/// </summary>
public class RegionAnchors
{
    private readonly Region region;

    public RegionAnchors(Region region)
    {
        this.region = region;
    }

    public List<RegionAnchorUnit> all
    {
        get
        {
            return region.units.GroupBy(u => new { side = u.Side(), domain = u.MainMoveDomain, u.host, u.Hidden })
                .Select(g => new RegionAnchorUnit(region, g.Key.side, g.Key.domain, g.Key.host, g.Key.Hidden)).ToList();
        }
    }

    public List<RegionAnchorUnit> anchorsForMainMoveDomain(DomainType domain, NationSide side)
    {
        return all.Where(a => a.domain == domain && a.side == side).ToList();
    }
}
