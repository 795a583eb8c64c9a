/// <summary>
/// A side's resources: the victory points it holds or gains.
/// </summary>
public class SideResources
{
    public int victoryPoints;
}

/// <summary>
/// What a side gets from eliminating units (see UnitStack.getEliminationGains).
/// </summary>
public class UnitEliminationGains
{
    public SideResources resources { get; } = new SideResources();

    public void Add(UnitEliminationGains other)
    {
        if (other != null)
            resources.victoryPoints += other.resources.victoryPoints;
    }
}

public enum SideResourcesTensionType
{
    Region,
    Structure
}

/// <summary>
/// The victory points a side would win (or lose, below 0) by a change of a region or a structure.
/// </summary>
public class SideResourcesTension
{
    public NationSide side;
    public SideResourcesTensionType type;
    public int vpChange;
}
