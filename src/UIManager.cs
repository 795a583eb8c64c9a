/// <summary>
/// Holds the UI theme.
/// </summary>
public class UIManager : MonoSingleton<UIManager>
{
    public Theme Theme;
}
