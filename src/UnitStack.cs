using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A group of units, and the filters that pick units out of it. Filters give new stacks.
/// </summary>
public class UnitStack : IEnumerable<Unit>
{
    protected readonly List<Unit> units = new List<Unit>();

    public UnitStack()
    {
    }

    public UnitStack(Unit unit)
    {
        addUnit(unit);
    }

    public UnitStack(IEnumerable<Unit> units)
    {
        if (units != null)
            this.units.AddRange(units.Where(u => u != null));
    }

    public int count
    {
        get { return units.Count; }
    }

    public Unit this[int index]
    {
        get { return units[index]; }
    }

    public void addUnit(Unit unit)
    {
        if (unit != null && !units.Contains(unit))
            units.Add(unit);
    }

    public void AddStack(UnitStack stack)
    {
        if (stack != null)
        {
            foreach (Unit u in stack)
                addUnit(u);
        }
    }

    public bool remove(Unit unit)
    {
        return units.Remove(unit);
    }

    public int removeAll(Predicate<Unit> match)
    {
        return units.RemoveAll(match);
    }

    public bool contains(Unit unit)
    {
        return units.Contains(unit);
    }

    /// <summary>
    /// True when every unit is dead (an empty stack too).
    /// </summary>
    public bool isDead()
    {
        return units.All(u => u.IsDead);
    }

    public UnitStack withStatus(UnitStatusType status)
    {
        return new UnitStack(units.Where(u => u.PoolStatus == status));
    }

    public UnitStack withSide(NationSide side)
    {
        return new UnitStack(units.Where(u => side != null && side.owns(u)));
    }

    public UnitStack withoutDead()
    {
        return new UnitStack(units.Where(u => !u.IsDead));
    }

    public UnitStack withoutFixed()
    {
        return new UnitStack(units.Where(u => !u.isFixed));
    }

    public UnitStack helicopters()
    {
        return new UnitStack(units.Where(u => u.Role == UnitRoleType.Helicopter));
    }

    public UnitStack withoutHelicopters()
    {
        return new UnitStack(units.Where(u => u.Role != UnitRoleType.Helicopter));
    }

    /// <summary>
    /// Aircraft that must go back to base: flagged to return, or away from a land region of their
    /// side.
    /// </summary>
    public UnitStack unitsReturningToBase
    {
        get
        {
            return new UnitStack(units.Where(u => u.MainMoveDomain == DomainType.Air && (u.GetModifiers().hasEffect(ModificatorEffectType.ForceReturnToBase)
                || u.region == null || u.region.domain != DomainType.Land || u.region.nationSide == null || !u.region.nationSide.owns(u))));
        }
    }

    public void setBombing(bool bombing)
    {
        foreach (Unit u in units)
            u.isBombing = bombing;
    }

    /// <summary>
    /// The units may move again, without their boosts.
    /// </summary>
    public void resetMove()
    {
        foreach (Unit u in units)
            u.ResetMove(false);
    }

    public void RemoveModifiers(ModificatorEffectType effect, bool force = false)
    {
        foreach (Unit u in units)
            u.RemoveModifiers(effect, force);
    }

    public UnitStack withoutPanicked()
    {
        return new UnitStack(units.Where(u => !u.IsPanicked));
    }

    public UnitStack withoutIgnoredForBattle()
    {
        return new UnitStack(units.Where(u => !u.IgnoredForBattle));
    }

    public UnitStack withCategory(UnitCategoryType category)
    {
        return new UnitStack(units.Where(u => u.IsCategory(category)));
    }

    public UnitStack withoutCategory(UnitCategoryType category)
    {
        return new UnitStack(units.Where(u => !u.IsCategory(category)));
    }

    public UnitStack panicked()
    {
        return new UnitStack(units.Where(u => u.IsPanicked));
    }

    /// <summary>
    /// Without the fixed units, which never move.
    /// </summary>
    public UnitStack withoutImmobile()
    {
        return withoutFixed();
    }

    /// <summary>
    /// Without the units that move in that domain alone.
    /// </summary>
    public UnitStack withoutSingleMoveDomain(DomainType domain)
    {
        return new UnitStack(units.Where(u => !(u.MoveDomains().Count == 1 && u.HasMoveDomain(domain))));
    }

    /// <summary>
    /// The leader of highest rank, null when there is none; only a living one with withoutDead.
    /// </summary>
    public Unit leader(bool withoutDead)
    {
        return units.Where(u => u.IsLeader && !(withoutDead && u.IsDead)).OrderByDescending(u => u.LeaderRank).FirstOrDefault();
    }

    /// <summary>
    /// What the side gets from the stack's units of other sides that are dead: a victory point
    /// each.
    /// </summary>
    public UnitEliminationGains getEliminationGains(NationSide side)
    {
        UnitEliminationGains gains = new UnitEliminationGains();
        gains.resources.victoryPoints = units.Count(u => u.IsDead && (side == null || !side.owns(u)));
        return gains;
    }

    /// <summary>
    /// The units with a combat factor in the domain; with canFight, only those whose factor is
    /// above 0.
    /// </summary>
    public UnitStack withCombatDomain(DomainType domain, bool canFight)
    {
        return new UnitStack(units.Where(u => canFight ? u.CanFightInDomain(domain) : u.HasCombatDomain(domain)));
    }

    public UnitStack withMoveDomain(DomainType domain)
    {
        return new UnitStack(units.Where(u => u.HasMoveDomain(domain)));
    }

    public UnitStack withElectronicWarfare()
    {
        return new UnitStack(units.Where(u => u.HasElectronicWarfare));
    }

    /// <summary>
    /// The units that can still take hits: alive and in the battle.
    /// </summary>
    public UnitStack canBeHitUnits()
    {
        return new UnitStack(units.Where(u => !u.IsDead && !u.IgnoredForBattle));
    }

    /// <summary>
    /// The units of the other stack that are in this one too, as the other stack holds them. Units
    /// match by id, or only as the same object with sameInstance (this stack may hold units that
    /// only carry an id).
    /// </summary>
    public UnitStack commonUnits(UnitStack other, bool sameInstance)
    {
        if (other == null)
            return new UnitStack();
        return new UnitStack(other.units.Where(o => sameInstance ? units.Contains(o) : units.Any(u => u.id == o.id)));
    }

    public bool hasRadar
    {
        get { return units.Any(u => u.HasRadar); }
    }

    /// <summary>
    /// True when the stack has units and all of them are stealthy.
    /// </summary>
    public bool isStealth()
    {
        return units.Count > 0 && units.All(u => u.IsStealth);
    }

    /// <summary>
    /// Lets every unit fire again: an elite unit gets its roll again after a miss.
    /// </summary>
    public void resetShoots()
    {
        foreach (Unit u in units)
        {
            u.HasShot = false;
            u.TrialsCurrentShot = u.IsElite ? 1 : 0;
        }
    }

    /// <summary>
    /// Removes the units' modifiers of the phase; those that are not removable go only when forced.
    /// </summary>
    public void removeModificators(GamePhaseType phase, bool force)
    {
        foreach (Unit u in units)
        {
            foreach (Modificator m in u.GetModifiers().Where(m => m.phase == phase))
                u.RemoveModifier(m, force);
        }
    }

    /// <summary>
    /// Swaps units holding only an id for the scenario's units; ids it doesn't know are dropped.
    /// </summary>
    public void updateIdModels(ScenarioController sc)
    {
        for (int i = units.Count - 1; i >= 0; i--)
        {
            Unit u = sc.Units[units[i].id];
            if (u == null)
                units.RemoveAt(i);
            else
                units[i] = u;
        }
    }

    public IEnumerator<Unit> GetEnumerator()
    {
        return units.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
