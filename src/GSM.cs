/// <summary>
/// Shortcuts to the game scene's parts; null while the scene is not open.
/// </summary>
public static class GSM
{
    public static HUD hud
    {
        get { return GM.gameScene == null ? null : GM.gameScene.hud; }
    }

    public static GUICards guiCards
    {
        get { return GM.gameScene == null ? null : GM.gameScene.guiCards; }
    }

    public static Map map
    {
        get { return GM.gameScene == null ? null : GM.gameScene.map; }
    }
}
