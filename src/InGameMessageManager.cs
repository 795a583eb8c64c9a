public enum UIMessageType
{
    Static,
    Dynamic
}

/// <summary>
/// The game scene's message windows: the framed message canvas and the message at a map point.
/// </summary>
public class InGameMessageManager : MonoSingleton<InGameMessageManager>
{
    public InGameStaticMessageCanvas staticCanvas;
    public InGameDynamicMessageWindow dynamicWindow;

    public void hide(UIMessageType type)
    {
        if (type == UIMessageType.Static)
            staticCanvas.hide();
        else
            dynamicWindow.hide();
    }
}
