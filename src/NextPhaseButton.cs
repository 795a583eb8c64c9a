using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A glowing button that calls whatever handler is set on it now.
/// </summary>
[RequireComponent(typeof(Button))]
public class NextPhaseButton : GlowButton
{
    public CommonDelegates.VoidDelegate onClick;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            if (onClick != null)
                onClick();
        });
    }

    public void setGlowColor(Color color)
    {
        setGlowColors(glowFromColor, color);
    }

    public void enable(bool enabled)
    {
        GetComponent<Button>().interactable = enabled;
    }
}
