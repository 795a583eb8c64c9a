/*
 * A tooltip panel that places itself near the mouse and fades in and out through its CanvasGroup.
 * show sets the text, drops alpha to zero and marks the panel dirty. The next LateUpdate places it
 * at the mouse plus a fixed delta, clamped to the canvas, and starts the fade-in. hide stops
 * pending placement and fades out, and the finished fade deactivates the object.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class TooltipWindow : InScreenRectTransform {

    public TextMeshProUGUI text;
    public CanvasGroup canvasGroup;

    public float showTimeDelay = 0.25f;
    public float advancedShowTimeDelay = 1.5f;

    public float fadeTime = 0.1f;
    public int POSITION_DELTA_X = 10;
    public int POSITION_DELTA_Y = 10;

    private Tweener fader;
    private bool isDirty;

    /// <summary>
    /// Starts hidden. disable deactivates the object at once and drops the fader reference, and
    /// clearing isDirty cancels any pending placement.
    /// </summary>
    private void Awake() {
        hide();
        isDirty = false;
        disable();
    }

    /// <summary>
    /// Placement waits for LateUpdate, so show calls made earlier in the frame are placed together.
    /// setPosition then waits a further frame for layout.
    /// </summary>
    private void LateUpdate() {
        if (isDirty) {
            startSetPosition();
            isDirty = false;
        }
    }

    public void show(string text) {
        if (string.IsNullOrEmpty(text)) {
            // NOTE: empty tooltip might mean something if there are outer components with tooltips 
            disable();
            return;
        }

        if (this.text != null) {
            this.text.text = text;
        }

        isDirty = true;

        if (canvasGroup != null) {
            canvasGroup.alpha = 0;
        }

        enable();
    }

    public void hide() {
        StopAllCoroutines();
        fadeOut();
    }

    protected void disable() {
        gameObject.SetActive(false);
        fader = null;
    }

    protected void enable() {
        gameObject.SetActive(true);
    }

    protected void fadeIn() {
        if (canvasGroup == null) {
            return;
        }

        // A running fade is killed before a new one starts, so two tweens never drive alpha at
        // once.
        if (fader != null && fader.IsPlaying()) {
            fader.Kill();
        }

        fader = canvasGroup.DOFade(1, fadeTime).OnComplete(() => {
            fader = null;
        });

    }

    protected void fadeOut() {
        if (canvasGroup == null) {
            return;
        }

        if (fader != null && fader.IsPlaying()) {
            fader.Kill();
        }

        fader = canvasGroup
            .DOFade(0, fadeTime)
            .OnComplete(disable);
    }

    protected void startSetPosition() {
        if (string.IsNullOrEmpty(text.text)) {
            disable();            
        }

        float x = Input.mousePosition.x + POSITION_DELTA_X;
        float y = Input.mousePosition.y + POSITION_DELTA_Y;

        StartCoroutine(setPosition(x, y, PositionType.BottomLeft));
        fadeIn();        
    }
}
