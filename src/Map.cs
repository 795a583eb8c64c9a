using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The map of the game scene: a view for each region holding the views of its units, the camera's
/// framing, and what the phase lets the player select and drag.
/// </summary>
public class Map : MonoBehaviour
{
    public RegionView regionViewPrefab;
    public RegionAnchorUnitView unitViewPrefab;

    /// <summary>
    /// The arrow of the computer's last order.
    /// </summary>
    public Text aiArrow;

    /// <summary>
    /// Marks what a message points to.
    /// </summary>
    public Text highlightMark;

    /// <summary>
    /// Lists the units of the selected stack.
    /// </summary>
    public Text unitStackViewer;

    public GameObject actionButtons;
    public Button launchButton;

    /// <summary>
    /// Tells why a move failed, at the units.
    /// </summary>
    public InGameDynamicMessageWindow messageWindow;

    /// <summary>
    /// Called when a dragged stack is dropped, with the anchor it landed on.
    /// </summary>
    public Action<RegionAnchorView, PointerEventData> onUnitDragEnded;

    public List<RegionView> regionViews { get; private set; } = new List<RegionView>();

    public RegionAnchorUnitView selected { get; private set; }

    protected bool unitsInteractable = true;
    protected bool cameraInteractable = true;
    protected DomainType allowedMovingDomain = DomainType.None;
    protected readonly HashSet<DomainType> allowedSelectionDomains = new HashSet<DomainType>();
    protected DomainType stackViewerDomain = DomainType.None;
    protected DomainType actionButtonsDomain = DomainType.None;

    public bool hasFOW
    {
        get { return GM.currentScenario != null && GM.currentScenario.sRule_fogOfWar; }
    }

    private void Awake()
    {
        if (launchButton != null)
            launchButton.onClick.AddListener(launchFromSelected);
    }

    /// <summary>
    /// Makes a view for each region of the scenario.
    /// </summary>
    public void init(ScenarioController sc)
    {
        foreach (RegionView rv in regionViews)
            Destroy(rv.gameObject);
        regionViews.Clear();
        foreach (Region region in sc.Regions.toArray)
        {
            RegionView rv = Instantiate(regionViewPrefab, transform);
            rv.init(region, this);
            regionViews.Add(rv);
        }
        foreach (RegionView rv in regionViews)
            rv.updateUnitAnchorsView();
        resetCamera();
    }

    public RegionView viewFor(Region region)
    {
        return regionViews.FirstOrDefault(v => v.region == region);
    }

    public RegionAnchorUnitView viewFor(Unit unit)
    {
        return allUnitViews.FirstOrDefault(v => v.units.contains(unit));
    }

    protected IEnumerable<RegionAnchorUnitView> allUnitViews
    {
        get { return regionViews.SelectMany(v => v.unitViews).Where(v => v != null); }
    }

    public IEnumerable<RegionAnchorUnitView> anchorsUnitViewWithMainMoveDomain(DomainType domain)
    {
        return allUnitViews.Where(v => v.domain == domain).ToList();
    }

    public Vector3 getUnitMapPosition(Unit unit)
    {
        RegionAnchorUnitView view = viewFor(unit);
        if (view != null)
            return view.transform.position;
        RegionView rv = viewFor(unit.region);
        return rv == null ? Vector3.zero : rv.transform.position;
    }

    /// <summary>
    /// The region view under a world point, or null.
    /// </summary>
    public RegionView regionAt(Vector3 world)
    {
        world.z = 0;
        return regionViews.FirstOrDefault(v => v.bounds.Contains(world));
    }

    public void setUserInteractions(bool units, bool camera)
    {
        unitsInteractable = units;
        cameraInteractable = camera;
        if (!units)
            select(null);
    }

    public void setExclusiveAllowedMovingDomain(DomainType domain)
    {
        allowedMovingDomain = domain;
    }

    public void clearAllowedMovingDomain()
    {
        allowedMovingDomain = DomainType.None;
    }

    public void setAllowedSelectionDomain(bool allowed, DomainType domain)
    {
        if (allowed)
            allowedSelectionDomains.Add(domain);
        else
            allowedSelectionDomains.Remove(domain);
    }

    public void setDragDomainUnitStackViewer(DomainType domain)
    {
        stackViewerDomain = domain;
    }

    public void setShowActionButtonsDomain(DomainType domain)
    {
        actionButtonsDomain = domain;
    }

    #region camera

    /// <summary>
    /// Frames the whole map.
    /// </summary>
    public void resetCamera()
    {
        if (regionViews.Count == 0)
            return;
        Bounds b = regionViews[0].bounds;
        foreach (RegionView rv in regionViews)
            b.Encapsulate(rv.bounds);
        fitCamera(b.min.x, b.max.x, b.min.y, b.max.y, 0.1f);
    }

    /// <summary>
    /// Centres the camera on the area and zooms to show all of it, with a margin (0.2 adds a
    /// fifth around it).
    /// </summary>
    public void fitCamera(float minX, float maxX, float minY, float maxY, float margin)
    {
        CameraManager cm = MonoSingleton<CameraManager>.Instance;
        if (cm == null || !cameraInteractable)
            return;
        cm.transform.position = new Vector3((minX + maxX) / 2, (minY + maxY) / 2, cm.transform.position.z);
        float aspect = (float)Screen.width / Screen.height;
        cm.orthographicSize = Mathf.Max((maxY - minY) / 2, (maxX - minX) / 2 / aspect) * (1 + margin);
    }

    #endregion

    #region orders

    public void showAIArrow(StackPath order)
    {
        if (aiArrow == null)
            return;
        aiArrow.gameObject.SetActive(true);
        aiArrow.text = string.Format("{0} -> {1}", order.from.name, order.to.name);
        aiArrow.transform.position = (order.from.position + order.to.position) / 2;
    }

    public void hideAIArrow()
    {
        if (aiArrow != null)
            aiArrow.gameObject.SetActive(false);
    }

    public void showHighlight(UIHighlightableElement element, string text, Vector3 at)
    {
        if (highlightMark == null)
            return;
        highlightMark.gameObject.SetActive(true);
        highlightMark.text = string.IsNullOrEmpty(text) ? element.ToString() : string.Format("{0}: {1}", element, text);
        highlightMark.transform.position = at;
    }

    public void hideHighlight()
    {
        if (highlightMark != null)
            highlightMark.gameObject.SetActive(false);
    }

    #endregion

    #region selection and drag

    protected bool isPlayersTurn(RegionAnchorUnitView view)
    {
        return unitsInteractable && GM.currentPlayer != null && GM.currentPlayer.isHuman && view.side == GM.currentSide;
    }

    public bool canDrag(RegionAnchorUnitView view)
    {
        return isPlayersTurn(view) && view.domain == allowedMovingDomain && !view.isHosted;
    }

    /// <summary>
    /// Selects the view if the phase allows its domain; null clears the selection. The stack viewer
    /// and the action buttons show for their domains.
    /// </summary>
    public void select(RegionAnchorUnitView view)
    {
        if (view != null && !(isPlayersTurn(view) && allowedSelectionDomains.Contains(view.domain)))
            view = null;
        selected = view;

        bool showStack = view != null && view.domain == stackViewerDomain;
        if (unitStackViewer != null)
        {
            unitStackViewer.gameObject.SetActive(showStack);
            unitStackViewer.text = showStack ? string.Join("\n", view.units.Select(u => L.str(u.name))) : string.Empty;
        }
        if (actionButtons != null)
        {
            bool showActions = view != null && (actionButtonsDomain == DomainType.All || view.domain == actionButtonsDomain);
            actionButtons.SetActive(showActions);
            if (showActions)
                launchButton.interactable = launcherOf(view) != null;
        }
    }

    /// <summary>
    /// The unit of the view that holds a projectile for the movement phase's domain.
    /// </summary>
    protected Unit launcherOf(RegionAnchorUnitView view)
    {
        MovementPhase phase = GM.currentPhase as MovementPhase;
        if (phase == null || view == null)
            return null;
        return view.units.FirstOrDefault(u => u.NextProjectile(phase.ControllableMoveDomain) != null);
    }

    protected void launchFromSelected()
    {
        Unit launcher = launcherOf(selected);
        if (launcher == null)
            return;
        MovementPhase phase = (MovementPhase)GM.currentPhase;
        phase.LaunchProjectile(launcher, launcher.NextProjectile(phase.ControllableMoveDomain));
        select(selected);
    }

    /// <summary>
    /// A stack dropped at the pointer moves to the region there, along a connection; otherwise it
    /// goes back and the reason shows at it.
    /// </summary>
    public void drop(RegionAnchorUnitView view, PointerEventData data)
    {
        RegionView fromView = view.regionView;
        Camera cam = Camera.main;
        RegionView target = cam == null ? null : regionAt(cam.ScreenToWorldPoint(data.position));
        UnitStack units = new UnitStack(view.units);
        string errorCode = target == null ? "0101" : GM.units.moveStack(units, target.region);

        RegionAnchorView landed = view;
        if (errorCode == UnitController.moveSucceeded)
        {
            fromView.showAnchorOut(units, target.region);
            fromView.updateUnitAnchorsView();
            target.updateUnitAnchorsView();
            landed = viewFor(units[0]);
            select(null);
        }
        else
        {
            fromView.updateUnitAnchorsView();
            if (messageWindow != null)
            {
                messageWindow.setColor(Color.red);
                messageWindow.show("Move_Error_" + errorCode, fromView.transform.position);
            }
        }
        if (onUnitDragEnded != null)
            onUnitDragEnded(landed, data);
    }

    #endregion
}
