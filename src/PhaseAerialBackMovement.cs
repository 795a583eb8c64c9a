/*
 * Returning aircraft are sent home in this phase. canExecute reports whether any region holds
 * current-side air anchors needing a return. applyMapModification limits the map to air movement
 * and splits two groups off each owned, non-battling anchor: returning helicopters and the other
 * aircraft marked to return to base. Both groups go home, pending moves are counted in
 * pBackMoveCount, and their destinations are merged into movementSummary. Each arrival callback
 * lowers the count, and reaching zero passes the phase. endExecute lifts the movement restrictions
 * and refreshes every region view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends aircraft that finished their moves back to base and passes automatically once every return
/// has ended.
/// </summary>
public class PhaseAerialBackMovement : Phase
{
    /// <summary>
    /// Units sent back, keyed by destination region view; built only by addToSummary.
    /// </summary>
    public Dictionary<RegionView, UnitStack> movementSummary { get; protected set; }

    protected int pBackMoveCount { get; set; }

    public CommonDelegates.VoidDelegate onAllBackMoveDone { get; set; }

    public PhaseAerialBackMovement()
    {
    }

    public override void resetImpl(bool loading = false)
    {
        // A fixed scene name, not derived from the type name.
        initSceneName = SharedData.guiPhaseScenePrefix + "PhaseAerialBackMovement";
        type = GamePhaseType.AerialBackMovement;
        name = SharedData.phaseNames[type];
        showNextPhaseButton = false;
        movementSummary = null;
        pBackMoveCount = 0;
        onAllBackMoveDone = null;
        cancelInitScene = true;
    }

    public override bool canExecute(ScenarioController sController)
    {
        if(!base.canExecute(sController))
            return false;

        List<RegionAnchorUnit> anchors = null;
        for (int i = 0, count = sController.Regions.count; i < count; i++)
        {
            // Checks region by region and returns true at the first one with a qualifying anchor.
            anchors = sController.Regions[i].anchors.anchorsForMainMoveDomain(DomainType.Air, sController.Players.current.nationSide);
            if (!ListUtil.isNullOrEmpty(anchorsWithReturningUnits(sController, anchors)))
                return true;
        }
        return false;
    }

    protected List<RegionAnchorUnit> anchorsWithReturningUnits(ScenarioController sc, List<RegionAnchorUnit> inAnchors)
    {
        var ret = new List<RegionAnchorUnit>();

        if (ListUtil.isNullOrEmpty(inAnchors))
            return ret;

        int count = inAnchors.Count;
        Region r;
        RegionAnchorUnit anchorUnit;
        for (int i = 0; i < count; i++)
        {
            anchorUnit = inAnchors[i];
            if (anchorUnit != null)
            {
                r = sc.Regions.withStack(anchorUnit.toStack);
                if (r != null && !r.isInBattle)
                {
                    // An anchor qualifies in a sea or foreign region; in the current side's own
                    // land region it needs units returning to base.
                    if (r.domain != DomainType.Land || r.nationSide != sc.Players.current.nationSide || anchorUnit.toStack.unitsReturningToBase.count > 0)
                        ret.Add(anchorUnit);
                }
            }
        }

        return ret;
    }

    public override bool initialize(ScenarioController sController)
    {
        if (!base.initialize(sController))
            return false;

        pBackMoveCount = 0;
        return true;
    }

    public override bool applyMapModification(Map map)
    {
        if (!base.applyMapModification(map))
            return false;

        map.setExclusiveAllowedMovingDomain(DomainType.Air);
        map.setAllowedSelectionDomain(true, DomainType.Air);
        map.setAllowedSelectionDomain(true, DomainType.Land);
        map.setAllowedSelectionDomain(true, DomainType.Sea);
        map.setDragDomainUnitStackViewer(DomainType.Air);
        map.setShowActionButtonsDomain(DomainType.Air);

        NationSide currentSide = GM.currentPlayer.nationSide;

        // Hosted anchors are left out; only free-standing air anchors are processed.
        var anchors = new List<RegionAnchorUnitView>(map.anchorsUnitViewWithMainMoveDomain(DomainType.Air).Where(a => !a.isHosted));
        // With no aircraft on the map to send back, the phase passes at once, and only once.
        if (ListUtil.isNullOrEmpty(anchors))
        {
            onAutoPass();
            return false;
        }

        // Anchors whose host accepts an air stack come first, the rest after.
        List<RegionAnchorUnitView> aircraftAnchors = new List<RegionAnchorUnitView>(anchors.Where(a => a.HostAcceptsStack(DomainType.Air)));
        aircraftAnchors.AddRange(anchors.Where(a => !a.HostAcceptsStack(DomainType.Air)));

        Dictionary<RegionView, UnitStack> moveOrigin = null;
        int count = aircraftAnchors.Count;
        UnitStack units = null;
        Region r;
        UnitStack returningHelicopters;

        for (int i = 0; i < count; i++)
        {
            units = aircraftAnchors[i].units;
            // Skips empty, dead or foreign stacks.
            if (Util.isNullOrEmpty(units) || units.isDead() || !currentSide.owns(units))
                continue;

            r = GM.regions.withStack(units);
            // A stack spread over several regions has no region; it is not in a battle.
            if (r != null && r.isInBattle)
                continue;

            // Bombing is switched off for the whole stack before anything is split off.
            units.setBombing(false);

            // On the current side's land region only helicopters marked for return go back;
            // anywhere else every helicopter does.
            if (r != null && r.domain == DomainType.Land && r.nationSide == currentSide)
                returningHelicopters = units.helicopters().unitsReturningToBase;
            else returningHelicopters = units.helicopters();

            if (!Util.isNullOrEmpty(returningHelicopters))
            {
                // The force-return modifier is removed with force before the helicopters set off.
                returningHelicopters.RemoveModifiers(ModificatorEffectType.ForceReturnToBase, true);
                moveOrigin = aircraftAnchors[i].Split(returningHelicopters).MoveToOriginHelicopter(onReachOriginHelicopter);
                if (!DictionaryUtil.isNullOrEmpty(moveOrigin))
                {
                    // pBackMoveCount counts the pending returns; each return's callback lowers it
                    // and the last one passes the phase.
                    pBackMoveCount += moveOrigin.Count();
                    addToSummary(moveOrigin);
                }
            }
            // Other aircraft go back only if marked as returning to base, wherever they are.
            units = units.withoutHelicopters().unitsReturningToBase;
            if (units.count > 0)
            {
                moveOrigin = aircraftAnchors[i].Split(units).MoveToOrigin(false, onReachOrigin);
                if (!DictionaryUtil.isNullOrEmpty(moveOrigin))
                {
                    pBackMoveCount += moveOrigin.Count();
                    addToSummary(moveOrigin);
                }
            }
            aircraftAnchors[i].RemoveDeadUnits();
        }

        GM.sc.Units.ClearScheduledLoads();
        GM.sc.Structures.resetVirtualStackingValue();
        // If no move was started, no callback will ever lower the count, so the phase passes here.
        if (pBackMoveCount == 0)
        {
            onAutoPass();
            return false;
        }

        return true;
    }

    public override bool endExecute(Map map)
    {
        if (!base.endExecute(map))
            return false;

        // Undoes the movement limits set in applyMapModification.
        map.clearAllowedMovingDomain();
        map.setDragDomainUnitStackViewer(DomainType.None);
        map.setShowActionButtonsDomain(DomainType.None);

        List<RegionView> views = map.regionViews;
        int count = views == null ? 0 : views.Count;
        RegionView rView = null;

        for (int i = 0; i < count; i++)
        {
            rView = views[i];
            if (rView == null)
                continue;

            rView.clearState();
            rView.hideAnchorsOut();
            rView.updateUnitAnchorsView();
        }

        return true;
    }

    public override bool endExecute(ScenarioController sController)
    {
        if (!base.endExecute(sController))
            return false;

        return true;
    }

    protected void addToSummary(Dictionary<RegionView, UnitStack> moveOrigin)
    {
        if (moveOrigin == null) return;

        // The first dictionary is kept as is; later ones are merged. A known view gets the units
        // added to its stack, a new view gets a new stack.
        if (movementSummary == null) movementSummary = moveOrigin;
        else
        {
            List<RegionView> rViews = new List<RegionView>(moveOrigin.Keys);
            for (int i = 0, count = rViews.Count; i < count; i++)
            {
                if (movementSummary.ContainsKey(rViews[i]))
                    movementSummary[rViews[i]].AddStack(moveOrigin[rViews[i]]);
                else movementSummary[rViews[i]] = new UnitStack(moveOrigin[rViews[i]]);
            }
        }
    }

    protected void onReachOrigin(RegionAnchorUnitView unitView, bool noMoveError)
    {
        // Movement points are reset whether or not the move succeeded.
        unitView.units.resetMove();

        if (noMoveError)
        {
            // A failed move does not destroy the view; it still lowers the count, so the phase
            // passes once every return has ended.
            unitView.destroyView();
        }

        if (--pBackMoveCount == 0)
            onAutoPass();
    }

    protected void onReachOriginHelicopter(RegionAnchorUnitView unitView, bool noMoveError)
    {
        unitView.units.resetMove();

        if (noMoveError)
        {
            // A helicopter view is destroyed only when hosted; a non-hosted one stays on the map.
            if (unitView.isHosted)
                unitView.destroyView();
        }

        if (--pBackMoveCount == 0)
            onAutoPass();
    }
}
