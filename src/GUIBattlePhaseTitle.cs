using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title announcing a battle phase or result: it fades in over the battlefield, stays a
/// moment, goes, and then calls onComplete.
/// </summary>
public class GUIBattlePhaseTitle : MonoBehaviour
{
    public Text title;
    public Text subtitle;
    public CanvasGroup canvasGroup;
    public float fadeDuration = 0.3f;
    public float showDuration = 1.2f;

    public CommonDelegates.VoidDelegate onComplete;

    public void show(string text, string subtext)
    {
        show(text, subtext, Color.white);
    }

    public void show(string text, string subtext, Color color)
    {
        title.text = text;
        title.color = color;
        subtitle.text = subtext;
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, fadeDuration);
        CancelInvoke("hide");
        Invoke("hide", fadeDuration + showDuration);
    }

    private void hide()
    {
        canvasGroup.alpha = 0f;
        if (onComplete != null)
            onComplete();
    }
}
