/*
 * Pulses an Image between glowFromColor and glowToColor with an endless yoyo tween, one leg per
 * glowDuration seconds. glow kills any running tween, resets the image to the from colour and,
 * when switched on, starts a fresh tween. isGlowing simply reports whether a tween is held, which
 * restartGlow uses to apply new colours only to a button already glowing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose glow pulses between two colours to draw the eye.
/// </summary>
public class GlowButton : MonoBehaviour
{
    public Image glowImage;
    public Color glowFromColor = new Color(1, 1, 1, 0);
    public Color glowToColor = Color.white;

    /// <summary>
    /// Seconds from one colour to the other.
    /// </summary>
    public float glowDuration = 0.7f;

    private Tweener glowTween;

    public bool isGlowing
    {
        get { return glowTween != null; }
    }

    public void setGlowColors(Color from, Color to)
    {
        glowFromColor = from;
        glowToColor = to;
        restartGlow();
    }

    public void glow(bool on)
    {
        glow(on, glowDuration);
    }

    public void glow(bool on, float duration)
    {
        glowDuration = duration;
        if (glowTween != null)
            glowTween.Kill();
        // Cleared before the glowImage check, so a button with no image always reports isGlowing
        // false.
        glowTween = null;
        if (glowImage == null)
            return;
        glowImage.color = glowFromColor;
        if (on)
            glowTween = DOTween.To(() => glowImage.color, c => glowImage.color = c, glowToColor, duration).SetLoops(-1, LoopType.Yoyo);
    }

    protected void restartGlow()
    {
        if (isGlowing)
            glow(true, glowDuration);
    }
}
