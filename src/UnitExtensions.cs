/// <summary>
/// Useful accessors for NationSide from any UnitController <br/>
/// (requires <see cref="GameManager.nationSides"/>)
///
/// Returns null if the argument is null or GM.nationSides unavailable.
/// </summary>
public static class UnitExtensions
{
    /// <summary>
    /// Accessor for the NationSide to which the unit belongs.
    ///
    /// Does not throw on unit without controller.
    /// </summary>
    public static NationSide Side(this Unit unit)
    {
        // Returns null instead of throwing when the unit is null or the side registry is not
        // loaded yet, so callers must handle a null side.
        if (unit == null || GM.nationSides == null)
            return null;

        // The lookup is left to nationSides.sideFor; this method only guards against null inputs.
        return GM.nationSides.sideFor(unit);
    }

    /// <summary>
    /// Accessor for the NationSide to which the units in the stack belongs.
    ///
    /// Does not throw on unit without controller.
    /// </summary>
    public static NationSide Side(this UnitStack stack)
    {
        // Uses the same null guard as the unit overload, so a null stack gives a null side.
        if (stack == null || GM.nationSides == null)
            return null;

        return GM.nationSides.sideFor(stack);
    }
}
