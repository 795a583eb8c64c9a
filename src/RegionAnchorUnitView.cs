using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A stack of units at an anchor of a region: pressed it is selected, dragged it follows the
/// pointer and dropped it moves. It can also fly its units back to their bases.
/// </summary>
public class RegionAnchorUnitView : RegionAnchorView, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public Text label;

    /// <summary>
    /// Seconds a flight back to base lasts.
    /// </summary>
    public float moveDuration = 1f;

    public UnitStack units { get; private set; }
    public NationSide side { get; private set; }

    private bool dragging;

    public void init(RegionView regionView, UnitStack units, DomainType domain, NationSide side)
    {
        this.regionView = regionView;
        this.units = units;
        this.domain = domain;
        this.side = side;
        name = string.Format("{0} {1}{2}{3}", side == null ? "Neutral" : side.name, domain, units.Any(u => u.Hidden) ? " hidden" : string.Empty,
            isHosted ? " aboard " + units[0].host.ShortName : string.Empty);
        refreshLabel();
    }

    protected void refreshLabel()
    {
        if (label != null)
            label.text = string.Join(" ", units.Select(u => u.ShortName));
    }

    public int unitCount
    {
        get { return units == null ? 0 : units.count; }
    }

    /// <summary>
    /// The units are aboard another unit.
    /// </summary>
    public bool isHosted
    {
        get { return units != null && units.Any(u => u.host != null); }
    }

    /// <summary>
    /// Where the view stands, a stack of the domain may stay: aircraft stay over land of their
    /// side; others stay in regions of their domain.
    /// </summary>
    public bool HostAcceptsStack(DomainType stackDomain)
    {
        Region r = regionView.region;
        if (stackDomain == DomainType.Air)
            return r.domain == DomainType.Land && r.nationSide != null && r.nationSide == side;
        return r.domain == stackDomain;
    }

    /// <summary>
    /// The given units leave this view for a new one beside it; all of them keep this view.
    /// </summary>
    public RegionAnchorUnitView Split(UnitStack part)
    {
        if (Util.isNullOrEmpty(part) || part.All(u => units.contains(u)) && part.count == units.count)
            return this;
        foreach (Unit u in part)
            units.remove(u);
        refreshLabel();
        return regionView.addUnitView(new UnitStack(part), domain, side, transform.position);
    }

    /// <summary>
    /// Flies the units back to their bases, one view a base. The units are there at once; each
    /// view calls back when it lands, false when its base is no longer its side's and it stays.
    /// Gives the views of the bases with the units sent there.
    /// </summary>
    public Dictionary<RegionView, UnitStack> MoveToOrigin(bool instant, Action<RegionAnchorUnitView, bool> onReach)
    {
        return flyBack(u => u.origin, instant, onReach);
    }

    /// <summary>
    /// Helicopters scheduled to board a warship where they are board it; the others fly back to
    /// their bases.
    /// </summary>
    public Dictionary<RegionView, UnitStack> MoveToOriginHelicopter(Action<RegionAnchorUnitView, bool> onReach)
    {
        return flyBack(u => u.scheduledHost != null && u.scheduledHost.region == u.region ? u.region : u.origin, false, onReach);
    }

    protected Dictionary<RegionView, UnitStack> flyBack(Func<Unit, Region> destinationOf, bool instant, Action<RegionAnchorUnitView, bool> onReach)
    {
        var ret = new Dictionary<RegionView, UnitStack>();
        Region here = regionView.region;
        foreach (var group in units.GroupBy(destinationOf).ToList())
        {
            RegionView to = regionView.map.viewFor(group.Key);
            if (to == null || (group.Key == here && group.All(u => u.scheduledHost == null)))
                continue;
            UnitStack groupUnits = new UnitStack(group);
            ret[to] = groupUnits;
            RegionAnchorUnitView view = Split(groupUnits);
            regionView.unitViews.Remove(view);

            bool landed = group.Key.nationSide == side || group.Key == here;
            if (landed)
            {
                foreach (Unit u in groupUnits)
                {
                    u.region = group.Key;
                    if (u.scheduledHost != null && u.scheduledHost.region == group.Key)
                        u.host = u.scheduledHost;
                    u.scheduledHost = null;
                }
                GM.sc.Structures.addVirtualStacking(group.Key, groupUnits.count);
            }
            Vector3 target = landed ? to.transform.position : view.transform.position;
            view.transform.DOMove(target, instant ? 0f : moveDuration).OnComplete(() => view.onFlightEnded(to, landed, onReach));
        }
        return ret;
    }

    protected void onFlightEnded(RegionView to, bool landed, Action<RegionAnchorUnitView, bool> onReach)
    {
        if (landed)
        {
            regionView = to;
            to.unitViews.Add(this);
        }
        else
        {
            regionView.unitViews.Add(this);
        }
        onReach(this, landed);
        regionView.updateUnitAnchorsView();
    }

    /// <summary>
    /// Puts the units on the map in this view's region, in a new view at the offset from this one.
    /// </summary>
    public RegionAnchorUnitView Spawn(UnitStack spawned, bool select, Vector3 offset)
    {
        if (Util.isNullOrEmpty(spawned))
            return null;
        foreach (Unit u in spawned)
        {
            u.region = regionView.region;
            u.host = null;
            u.PoolStatus = UnitStatusType.On_Map;
        }
        RegionAnchorUnitView view = regionView.addUnitView(spawned, spawned[0].MainMoveDomain, spawned[0].Side(), transform.position + offset);
        if (select)
            regionView.map.select(view);
        return view;
    }

    public void RemoveDeadUnits()
    {
        units.removeAll(u => u.IsDead);
        refreshLabel();
        if (units.count == 0)
            destroyView();
    }

    public void destroyView()
    {
        regionView.unitViews.Remove(this);
        Destroy(gameObject);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        regionView.map.select(this);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!regionView.map.canDrag(this) || Camera.main == null)
            return;
        dragging = true;
        Vector3 world = Camera.main.ScreenToWorldPoint(eventData.position);
        transform.position = new Vector3(world.x, world.y, transform.position.z);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!dragging)
            return;
        dragging = false;
        regionView.map.drop(this, eventData);
    }
}
