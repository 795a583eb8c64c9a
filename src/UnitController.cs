using System;
using System.Linq;

/// <summary>
/// Every unit of the scenario, wherever it is.
/// </summary>
public class UnitController : CoreModelController<Unit>
{
    protected override string dataKey
    {
        get { return "units"; }
    }

    protected override Unit create(Guid id)
    {
        return new Unit(id);
    }

    public UnitStack ToStack
    {
        get { return new UnitStack(models); }
    }

    /// <summary>
    /// Error code of a move that succeeded.
    /// </summary>
    public const string moveSucceeded = "0000";

    public void SetUnitStatus(Unit unit, UnitStatusType status)
    {
        if (unit == null)
            return;
        unit.PoolStatus = status;
        if (status == UnitStatusType.Dead)
            unit.host = null;
    }

    /// <summary>
    /// A leader of the side gives one extra move this phase to the side's units of the domain in
    /// its region.
    /// </summary>
    public void UpdateMpBoosts(NationSide side, DomainType domain)
    {
        UnitStack onMap = ToStack.withStatus(UnitStatusType.On_Map).withSide(side).withoutDead();
        foreach (Unit u in onMap)
        {
            if (u.MainMoveDomain == domain)
                u.mpBoost = onMap.Any(l => l.Category == UnitCategoryType.Leader && l.region == u.region) ? 1 : 0;
        }
    }

    /// <summary>
    /// Drops the boardings that moves scheduled and that did not happen.
    /// </summary>
    public void ClearScheduledLoads()
    {
        foreach (Unit u in models)
            u.scheduledHost = null;
    }

    /// <summary>
    /// Moves the stack along one region connection; gives an error code, moveSucceeded when done.
    /// Units caught in a battle stay, but for hidden ones.
    /// The units aboard a moving unit go with it, a helicopter ending over a region with a warship
    /// of its side is scheduled to board it, and a strategic bomber ending over an enemy region is
    /// on a raid.
    /// </summary>
    public string moveStack(UnitStack stack, Region to)
    {
        if (Util.isNullOrEmpty(stack) || to == null)
            return "0101";
        Region from = GM.regions.withStack(stack);
        if (from == null || from == to)
            return "0101";
        if (!from.isConnectedTo(to))
            return "0102";
        if (stack.Any(u => u.isFixed))
            return "0105";
        if (stack.Any(u => u.movesLeft <= 0))
            return "0103";
        if (from.isInBattle && stack.Any(u => !u.Hidden))
            return "0106";
        if (stack.Any(u => !canEnter(u, to)))
            return "0104";

        foreach (Unit u in stack)
        {
            u.region = to;
            u.movesLeft--;
            u.HasMoved = true;
            u.host = null;
            // A strategic bomber over an enemy region is on a raid.
            u.isBombing = u.Role == UnitRoleType.StrategicBomber && to.nationSide != null && to.nationSide != u.Side();
            u.scheduledHost = u.Role != UnitRoleType.Helicopter ? null
                : to.units.withSide(u.Side()).FirstOrDefault(h => h.Role == UnitRoleType.Warship);
            foreach (Unit aboard in models.Where(a => a.host == u))
                aboard.region = to;
        }
        return moveSucceeded;
    }

    /// <summary>
    /// Aircraft fly over any region; other units enter only regions of their domain.
    /// </summary>
    public static bool canEnter(Unit unit, Region region)
    {
        DomainType d = unit.MainMoveDomain;
        return d == DomainType.Air || d == region.domain;
    }

    /// <summary>
    /// Takes the steps off the unit, as many as it has left, and returns the hits it could not
    /// take. A unit without steps left is dead. Unless declined, a surviving unit loses as much
    /// morale for the rest of the battle.
    /// </summary>
    public int HitUnit(Unit unit, UnitDamageCause cause, Guid regionId, int steps, bool declineMoraleMalus = false)
    {
        if (unit == null || steps <= 0)
            return Math.Max(steps, 0);
        int taken = unit.IsDead ? 0 : Math.Min(steps, unit.StepsCurrent);
        unit.StepsCurrent -= taken;
        if (unit.StepsCurrent <= 0)
            unit.PoolStatus = UnitStatusType.Dead;
        else if (taken > 0 && !declineMoraleMalus)
            unit.AddModifier(new Modificator(ModificatorEffectType.MoraleModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Modificator_Hit"), -taken, GamePhaseType.Battle));
        return steps - taken;
    }

    /// <summary>
    /// A hit on the stack as a whole: each of its living units loses a step.
    /// </summary>
    public void HitStack(UnitStack stack, UnitDamageCause cause, Guid regionId)
    {
        if (stack == null)
            return;
        foreach (Unit u in stack.withoutDead())
            HitUnit(u, cause, regionId, 1);
    }

    /// <summary>
    /// Takes all the unit's steps.
    /// </summary>
    public void KillUnit(Unit unit, UnitDamageCause cause, Guid regionId, bool declineMoraleMalus = false)
    {
        if (unit != null)
            HitUnit(unit, cause, regionId, Math.Max(unit.StepsCurrent, 1), declineMoraleMalus);
    }

    /// <summary>
    /// A living unit on the map of the side, of the category, moving in the domain; null when
    /// there is none.
    /// </summary>
    public Unit RandomUnit(UnitCategoryType category, DomainType domain, NationSide side)
    {
        UnitStack us = ToStack.withStatus(UnitStatusType.On_Map).withoutDead().withSide(side).withCategory(category).withMoveDomain(domain);
        return us.count == 0 ? null : us[SystemUtil.randomRange(0, us.count - 1)];
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        foreach (Unit u in models)
            u.updateIdModels(sc);
    }
}
