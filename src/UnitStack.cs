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
