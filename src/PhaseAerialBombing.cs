/*
 * Runs the aerial bombing phase. raidsOf collects the current side's living, on-map strategic
 * bombers flagged as bombing over a region the side does not hold, grouped one group per region.
 * canExecute needs at least one such raid. execute and executeAI both run bomb after the base
 * check passes. bomb creates a BombingController per raid against that region's enemy units, keeps
 * each raid's statistics in raids, refreshes the region's map view and then auto-passes the phase.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The current side's strategic bombers on a raid over an enemy region bomb it, one raid a region.
/// </summary>
public class PhaseAerialBombing : Phase
{
    public List<StatisticBattle> raids { get; protected set; }

    public override void resetImpl(bool loading = false)
    {
        type = GamePhaseType.AerialBombing;
        name = SharedData.phaseNames[type];
        showNextPhaseButton = false;
    }

    protected static IEnumerable<IGrouping<Region, Unit>> raidsOf(ScenarioController sc)
    {
        NationSide side = sc.Players.current.nationSide;
        return sc.Units.ToStack.withStatus(UnitStatusType.On_Map).withSide(side).withoutDead()
            .Where(u => u.isBombing && u.Role == UnitRoleType.StrategicBomber && u.region != null && u.region.nationSide != side)
            .GroupBy(u => u.region);
    }

    public override bool canExecute(ScenarioController sController)
    {
        return base.canExecute(sController) && raidsOf(sController).Any();
    }

    public override bool execute(ScenarioController sController)
    {
        if (!base.execute(sController))
            return false;
        bomb(sController);
        return true;
    }

    public override bool executeAI(ScenarioController sController, Map map)
    {
        if (!base.executeAI(sController, map))
            return false;
        bomb(sController);
        return true;
    }

    /// <summary>
    /// Each raid hits the enemy units of its region, then the phase passes.
    /// </summary>
    protected void bomb(ScenarioController sc)
    {
        raids = new List<StatisticBattle>();
        // raidsOf is a lazy query, so ToList fixes the groups before any bombing runs. Changes the
        // bombings make to units cannot then alter the groups mid-loop.
        foreach (IGrouping<Region, Unit> raid in raidsOf(sc).ToList())
        {
            NationSide side = sc.Players.current.nationSide;
            // The targets are every unit in the region that the current side does not own.
            UnitStack targets = new UnitStack(raid.Key.units.Where(u => !side.owns(u)));
            BombingController bc;
            // A raid whose controller cannot be created adds no statistic, but its map view is
            // still refreshed below.
            if (BombingController.TryCreateBombingController(new UnitStack(raid), targets, raid.Key, raid.Key.domain, out bc))
                raids.Add(bc.bombing());
            // The refresh is skipped when there is no open game scene or no view for the region.
            GM.gameScene?.map.viewFor(raid.Key)?.updateUnitAnchorsView();
        }
        // raids is replaced on every bomb call, so it holds only the latest bombing's results.
        onAutoPass();
    }
}
