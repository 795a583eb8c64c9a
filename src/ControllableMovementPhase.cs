using System.Linq;

/// <summary>
/// A movement phase of one domain: a human drags the current side's units along region
/// connections; the computer gives one plain order per unit.
/// </summary>
public class ControllableMovementPhase : MovementPhase
{
    private readonly GamePhaseType movementType;

    public ControllableMovementPhase(GamePhaseType movementType)
    {
        this.movementType = movementType;
        reset();
    }

    public override void resetImpl(bool loading = false)
    {
        type = movementType;
        base.resetImpl(loading);
    }

    public override DomainType ControllableMoveDomain
    {
        get
        {
            switch (type)
            {
                case GamePhaseType.LandMovement: return DomainType.Land;
                case GamePhaseType.NavalMovement: return DomainType.Sea;
                case GamePhaseType.AerialMovement:
                case GamePhaseType.AerialDefenseMovement: return DomainType.Air;
                default: return DomainType.None;
            }
        }
    }

    /// <summary>
    /// The domains of the stacks the player may select: in the air phases also launchers on land and
    /// at sea, as in the return to base.
    /// </summary>
    protected DomainType[] selectionDomains
    {
        get { return ControllableMoveDomain == DomainType.Air ? new[] { DomainType.Air, DomainType.Land, DomainType.Sea } : new[] { ControllableMoveDomain }; }
    }

    public override bool initialize(ScenarioController sController)
    {
        if (sController == null)
            return false;

        errorCodesStats.Clear();
        succeededOrdersCount = 0;
        moveableUnits = computeMoveableUnits(new UnitStack(sController.Units.ToStack.Where(u => u.MainMoveDomain == ControllableMoveDomain)), sController);
        foreach (Unit u in moveableUnits)
            u.ResetMove(true);
        return base.initialize(sController);
    }

    public override bool applyMapModification(Map map)
    {
        if (!base.applyMapModification(map))
            return false;

        map.setExclusiveAllowedMovingDomain(ControllableMoveDomain);
        foreach (DomainType domain in selectionDomains)
            map.setAllowedSelectionDomain(true, domain);
        map.setShowActionButtonsDomain(DomainType.All);
        map.onUnitDragEnded = onManualMoveEnded;
        return true;
    }

    /// <summary>
    /// Each moveable unit moves to a connected region it can enter, one held by another side if
    /// there is one; a unit that can enter none is ordered to its first connection and fails.
    /// </summary>
    public override bool executeAI(ScenarioController sController, Map map)
    {
        if (!base.executeAI(sController, map))
            return false;

        pMap = map;
        foreach (Unit unit in moveableUnits.ToList())
        {
            Region from = unit.region;
            if (from == null || from.connections.Count == 0)
                continue;
            Region to = from.connections.FirstOrDefault(r => UnitController.canEnter(unit, r) && r.nationSide != unit.Side())
                ?? from.connections.FirstOrDefault(r => UnitController.canEnter(unit, r))
                ?? from.connections[0];

            StackPath order = new StackPath(new UnitStack(unit), from, to);
            showAIOrderArrow(order);
            string errorCode = sController.Units.moveStack(order.stack, to);
            if (errorCode == UnitController.moveSucceeded)
                onMoveSucceeded();
            else
                onErrorCodeEncountered(errorCode);

            if (map.viewFor(from) != null)
                map.viewFor(from).updateUnitAnchorsView();
            if (map.viewFor(to) != null)
                map.viewFor(to).updateUnitAnchorsView();
        }
        return true;
    }

    public override bool endExecute(Map map)
    {
        if (!base.endExecute(map))
            return false;

        hideAIOrderArrow();
        map.onUnitDragEnded = null;
        map.clearAllowedMovingDomain();
        foreach (DomainType domain in selectionDomains)
            map.setAllowedSelectionDomain(false, domain);
        map.setShowActionButtonsDomain(DomainType.None);
        CheckOverstacking();
        displayErrorCodeStats();
        return true;
    }
}
