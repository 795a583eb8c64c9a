using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A region on the map: its name, the views of its units at their anchors, and the marks of the
/// units that left it this phase.
/// </summary>
public class RegionView : MonoBehaviour
{
    public Text label;
    public Text anchorsOut;

    /// <summary>
    /// The region's extent on the map, in world units.
    /// </summary>
    public Vector2 size = new Vector2(10, 8);

    /// <summary>
    /// World distance between two anchors.
    /// </summary>
    public float anchorSpacing = 2.5f;

    public Region region { get; private set; }
    public Map map { get; private set; }

    internal readonly List<RegionAnchorUnitView> unitViews = new List<RegionAnchorUnitView>();

    public void init(Region region, Map map)
    {
        this.region = region;
        this.map = map;
        name = region.name;
        transform.position = region.position;
        if (label != null)
            label.text = L.str(region.name);
        hideAnchorsOut();
    }

    public bool isInBattle
    {
        get { return region.isInBattle; }
    }

    public Bounds bounds
    {
        get { return new Bounds(transform.position, new Vector3(size.x, size.y, 0)); }
    }

    /// <summary>
    /// Drops the selection of this region's units.
    /// </summary>
    public void clearState()
    {
        if (map.selected != null && unitViews.Contains(map.selected))
            map.select(null);
    }

    public void showAnchorOut(UnitStack units, Region to)
    {
        if (anchorsOut == null)
            return;
        anchorsOut.gameObject.SetActive(true);
        string line = string.Format("{0} -> {1}", string.Join(", ", units.Select(u => u.ShortName)), L.str(to.name));
        anchorsOut.text = string.IsNullOrEmpty(anchorsOut.text) ? line : anchorsOut.text + "\n" + line;
    }

    public void hideAnchorsOut()
    {
        if (anchorsOut == null)
            return;
        anchorsOut.text = string.Empty;
        anchorsOut.gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes the unit views anew from the region's anchors, one a side, domain and host.
    /// </summary>
    public void updateUnitAnchorsView()
    {
        foreach (RegionAnchorUnitView v in unitViews.ToList())
            v.destroyView();
        unitViews.Clear();
        foreach (RegionAnchorUnit anchor in region.anchors.all)
            addUnitView(anchor.toStack, anchor.domain, anchor.side);
    }

    internal RegionAnchorUnitView addUnitView(UnitStack units, DomainType domain, NationSide side, Vector3? position = null)
    {
        RegionAnchorUnitView view = Instantiate(map.unitViewPrefab, transform);
        view.init(this, units, domain, side);
        view.transform.position = position ?? slotPosition(unitViews.Count);
        unitViews.Add(view);
        return view;
    }

    internal Vector3 slotPosition(int index)
    {
        return transform.position + new Vector3(-size.x / 2 + anchorSpacing * (index + 0.5f), 0, 0);
    }
}
