/// <summary>
/// Delegate types shared by the game's callbacks.
/// </summary>
public static class CommonDelegates
{
    public delegate void VoidDelegate();
}
