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
    /// The living units on the map in the region.
    /// </summary>
    public UnitStack onMapIn(Region region)
    {
        return new UnitStack(models.Where(u => u.region == region && u.status == UnitStatusType.On_Map && !u.IsDead));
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
            unit.status = UnitStatusType.Dead;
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
