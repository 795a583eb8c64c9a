/// <summary>
/// An order to move a stack from one region to another.
/// </summary>
public class StackPath
{
    public UnitStack stack { get; private set; }
    public Region from { get; private set; }
    public Region to { get; private set; }

    public StackPath(UnitStack stack, Region from, Region to)
    {
        this.stack = stack;
        this.from = from;
        this.to = to;
    }
}
