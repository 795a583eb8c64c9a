/*
 * Shared groundwork for the movement phases: it tracks which units may move, drives the next-phase
 * button and its glow, and tallies order outcomes for a debug log. Phase state is cleared in
 * resetImpl, and earlyInit refreshes movement boosts for the phase's domain. applyMapModification
 * stores the map and points the button's click at a check that warns when no unit has moved.
 * endExecute restores the normal click handler. Order results flow from onErrorCodeEncountered and
 * onMoveSucceeded into the counters that displayErrorCodeStats prints.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class MovementPhase : Phase
{
    /// <summary>
    /// Count per error code; its Sum is the failed-order total, so each recorded non-success code
    /// adds one failure.
    /// </summary>
    protected readonly CountDictionary<string> errorCodesStats = new CountDictionary<string>();

    protected Player pCurrentPlayer;
    protected bool allOrdersExecuted = false;
    protected Map pMap;
    protected int succeededOrdersCount = 0;

    protected UnitStack moveableUnits;

    protected int failedOrdersCount => errorCodesStats.Sum;

    public override void resetImpl(bool loading = false)
    {
        // Looks up the display name by type, so type must already hold the derived phase's value
        // when this runs.
        name = SharedData.phaseNames[type];
        showNextPhaseButton = false;
        allOrdersExecuted = false;
        pCurrentPlayer = null;
        moveableUnits = null;
    }

    public override void earlyInit(ScenarioController sController)
    {
        sController.Units.UpdateMpBoosts(GM.currentSide, ControllableMoveDomain);
    }

    public override bool initialize(ScenarioController sController)
    {
        if (!base.initialize(sController)) return false;

        //If tutorial and all desired units has already moved, show immedate next phase button
        this.showNextPhaseButton = !sController.Current.tutorial || Util.isNullOrEmpty(moveableUnits) || moveableUnits.All(u => u.HasMoved);

        return true;
    }

    public override bool applyMapModification(Map map)
    {
        if (!base.applyMapModification(map)) return false;

        pMap = map;

        // Full glow needs a non-empty stack with every unit moved. An empty stack gets the partial
        // glow and the no-move alert, because All on an empty stack is true.
        if (Util.isNotEmpty(moveableUnits) && moveableUnits.All(u => u.HasMoved))
            GSM.hud.nextPhaseButton.setGlowColor(SharedData.nextPhaseButtonFullColor);
        else
        {
            GSM.hud.nextPhaseButton.setGlowColor(SharedData.nextPhaseButtonPartialColor);
            // The redirect stays in place until endExecute restores startNextPhase.
            GSM.hud.nextPhaseButton.onClick = onNextPhaseAlertNoMove;
        }

        return true;
    }

    protected void onNextPhaseAlertNoMove()
    {
        // Alerts only when not a single unit has moved; if at least one moved, the phase passes
        // without asking.
        if (moveableUnits.All(u => u.HasMoved == false))
            MonoSingleton<AlertManager>.Instance.alertNoMove(new SimpleMsBoxEvent(onContinueWithoutMovingConfirm), new SimpleMsBoxEvent(onContinueWithoutMovingCancel));
        else onAutoPass();
    }

    protected void onContinueWithoutMovingConfirm()
    {
        onAutoPass();
    }

    /// <summary>
    /// Cancelling does nothing, so the player stays in the phase and keeps the redirected button.
    /// </summary>
    protected void onContinueWithoutMovingCancel()
    {
    }

    protected void onManualMoveEnded(RegionAnchorView view, PointerEventData data)
    {
        if (view == null) return;

        var anchorUnitView = view as RegionAnchorUnitView;

        // Drops on anchors that are not unit anchors, or that hold no units, do not count as
        // moves.
        if (anchorUnitView == null || anchorUnitView.unitCount == 0) return;

        // The last moveable unit to move triggers the scene's all-moved notice, and in tutorials
        // reveals the button that initialize kept hidden.
        if (moveableUnits.All(u => u.HasMoved))
        {
            GM.gameScene.onAllUnitsMoved();

            if (GM.currentScenario.tutorial)
                GSM.hud.showNextPhaseButton(true);
        }
    }

    public override bool endExecute(Map map)
    {
        // Restored before the base check, so the normal handler is back even when the map is null
        // and false is returned.
        GSM.hud.nextPhaseButton.onClick = GM.phases.startNextPhase;
        if (!base.endExecute(map)) return false;
        return true;
    }

    protected void CheckOverstacking()
    {
        int limit, value;
        // Land stacking is checked against the region's own limit and air stacking against the
        // scenario's per-region air limit. Breaches are only logged; no unit is changed.
        foreach (var region in GM.regions.toArray)
        {
            limit = region.GetStackingLimit;
            value = region.stackingValueFor(GM.currentSide, DomainType.Land);
            if (value > limit)
            {
                Debug.LogError(string.Format("Stacking limit exceeded in region {0} ({1}/{2})", region.name, value, limit));
            }
            limit = GM.currentScenario.RegionAirStackingLimit(region);
            value = region.stackingValueFor(GM.currentSide, DomainType.Air);
            if (value > limit)
            {
                Debug.LogError(string.Format("Air Stacking limit exceeded in region {0} ({1}/{2})", region.name, value, limit));
            }

        }
    }

    protected UnitStack computeMoveableUnits(UnitStack units, ScenarioController sc)
    {
        var ret = new UnitStack();
        // A null or empty input or a null controller yields an empty stack, never null.
        if (!Util.isNullOrEmpty(units) && sc != null)
        {
            // Keeps on-map units of the current player's side that are not fixed, then drops those
            // in battle.
            ret = units.withStatus(UnitStatusType.On_Map).withSide(sc.Players.current.nationSide).withoutFixed();

            ret = withoutEngagedUnits(ret, sc);
        }
        return ret;
    }

    protected UnitStack withoutEngagedUnits(UnitStack units, ScenarioController sc)
    {
        if (units == null || sc == null)
            return new UnitStack();

        int count = units.count;
        Unit unit;
        RegionView rv;
        // Removals go to a copy while the loop reads the original stack, so indexes stay valid.
        var ret = new UnitStack(units);
        for (int i = 0; i < count; i++)
        {
            unit = units[i];
            // Hidden units are kept even when their region is in battle.
            if (unit != null && !unit.Hidden)
            {
                rv = sc.Regions.viewForRegion(sc.Regions.withStack(new UnitStack(unit)));
                if (rv != null && rv.isInBattle)
                    ret.remove(unit);
            }
        }

        return ret;
    }

    public void LaunchProjectile(Unit launcher, Unit projectile)
    {
        // Only the launcher's next projectile for this phase's domain may be launched; any other
        // pair is ignored.
        if (launcher == null || projectile == null || launcher.NextProjectile(this.ControllableMoveDomain) != projectile)
            return;

        projectile.ResetMove(true);

        RegionAnchorUnitView launcherView = GM.gameScene.map.viewFor(launcher);
        if (launcherView == null)
            return;

        // If the spawn fails, the camera cycle and the launcher's status are left untouched.
        if (launcherView.Spawn(new UnitStack(projectile), true, new Vector3(10f, 10f, 0f)) == null)
            return;

        GM.gameScene.hud.cameraControls.stackCycleInsert(launcher, projectile);
        GM.units.SetUnitStatus(launcher, UnitStatusType.On_Map);
    }

    protected void showAIOrderArrow(StackPath order)
    {
        // No arrow is shown before applyMapModification has stored a map, or when the map has fog
        // of war.
        if (pMap == null || order == null || pMap.hasFOW)
            return;

        pMap.showAIArrow(order);
    }

    protected void hideAIOrderArrow()
    {
        if (pMap != null)
            pMap.hideAIArrow();
    }

    protected void onErrorCodeEncountered(string errorCode)
    {
        // The success code is never counted as an error; successes arrive through onMoveSucceeded
        // instead.
        if (errorCode == UnitController.moveSucceeded) return;

        errorCodesStats.Increment(errorCode, 1);
    }

    protected void onMoveSucceeded()
    {
        succeededOrdersCount++;
    }

    protected void displayErrorCodeStats()
    {
        if(errorCodesStats.Count == 0)
        {
            Debug.Log(string.Format("MovePhase {0}: {1} moves succeeded. 0 error.", this.ControllableMoveDomain, succeededOrdersCount));
        }
        else
        {
            StringBuilder szError = new StringBuilder();
            foreach (var entry in errorCodesStats)
            {
                szError.AppendLine(string.Format("{0}: {1}", entry.Key, entry.Value));
            }

            // Percentage truncated toward zero, e.g. 2 succeeded and 1 failed gives 2/3 = 0.666…,
            // shown as 66.
            int successRatio = (int)(((float)succeededOrdersCount / (float)(succeededOrdersCount + failedOrdersCount))*100);
            Debug.Log(string.Format("MovePhase {0}: {1} moves succeeded ({2})%. {3} errors.\n{4}", this.ControllableMoveDomain, succeededOrdersCount, successRatio, failedOrdersCount, szError.ToString()));
        }
    }
}
