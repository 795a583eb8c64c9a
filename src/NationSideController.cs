using System;
using System.Linq;

/// <summary>
/// The sides of the war and their nations.
/// </summary>
public class NationSideController : CoreModelController<NationSide>
{
    protected override string dataKey
    {
        get { return "nationSides"; }
    }

    protected override NationSide create(Guid id)
    {
        return new NationSide(id);
    }

    public Nation nation(Guid id)
    {
        return models.SelectMany(s => s.nations).FirstOrDefault(n => n.id == id);
    }

    /// <summary>
    /// The side of the unit's nation.
    /// </summary>
    public NationSide sideFor(Unit unit)
    {
        Nation n = unit == null || unit.Nation == null ? null : nation(unit.Nation.id);
        return n == null ? null : n.side;
    }

    /// <summary>
    /// The side of the stack's units, or null when it is empty or its units are of several sides.
    /// </summary>
    public NationSide sideFor(UnitStack stack)
    {
        if (Util.isNullOrEmpty(stack))
            return null;
        NationSide side = sideFor(stack[0]);
        return stack.All(u => sideFor(u) == side) ? side : null;
    }
}
