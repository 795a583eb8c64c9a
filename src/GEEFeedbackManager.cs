using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tells the player which cards and events have stopped acting, one message after another.
/// </summary>
public class GEEFeedbackManager : MonoSingleton<GEEFeedbackManager>
{
    public InGameDynamicMessageWindow window;

    public Color endedColor = new Color(1f, 0.8f, 0.3f);

    /// <summary>
    /// Shows, in one message, the cards and events whose effects ended and that have ended, none
    /// of their effects going on, then calls back at once: the message goes away by itself.
    /// </summary>
    public void ApplyFeedbackList(List<GameEventEffect> effects, CommonDelegates.VoidDelegate callback)
    {
        List<string> ended = effects == null ? new List<string>() : effects.Select(e => e.evt).Where(e => e != null && !e.isActive).Distinct()
            .Select(e => string.Format(L.str("Feedback_EffectEnded"), L.str(e.name))).ToList();
        if (ended.Count > 0 && window != null)
        {
            window.setColor(endedColor);
            window.show(string.Join("\n", ended), Vector3.zero, false);
        }
        if (callback != null)
            callback();
    }
}
