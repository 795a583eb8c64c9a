/// <summary>
/// The player's settings.
/// </summary>
public class UserProfile
{
    public bool showCardMessages { get; set; } = true;
    public bool displayBattleLog { get; set; } = true;
    public bool autoCloseBattleWindow { get; set; } = false;
}
