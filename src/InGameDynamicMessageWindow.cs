/*
 * Shows a short colored message centered over a world position, fades it in, and hides it by
 * itself after hideTimeDelay seconds. Text is set through setText or appendText, then show
 * positions and reveals it. hide fades it out, and disable, run when that fade completes,
 * deactivates the object and then calls the callback given to show.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class InGameDynamicMessageWindow : InScreenRectTransform
{
	public Text text;
    public float fadeInTime = 0.1f; //how long should the dialog take to reach its full opacity when shown
    public float fadeOutTime = 1f; //how long should the dialog take to fade out when hidden
    public float hideTimeDelay = 3f; //amount of time after which the object will automatically hide

    protected Color textColor;

    protected CommonDelegates.VoidDelegate onHide;
    protected object pSender;
    public object sender
    {
        get { return pSender; }
    }

    //hide the dialog on Awake
    private void Awake()
	{
        // If the object starts active this fades it out and then deactivates it.
        hide();
    }

    public void setColor(Color color)
    {
        textColor = color;
    }

    public void setText(string text, bool localize = true)
	{
        if (localize)
            text = L.str(text);

        if (this.text != null)
		{
			if (TextUtil.isNullOrEmpty(text))
				this.text.text = string.Empty;
			else
            {
				// The color from setColor is applied as the text is set, so a later setColor
				// leaves lines already shown unchanged.
				this.text.text = text.toColor(textColor);
			}

		}
    }

	public void appendText(string text, bool localize = true)
	{
		if (TextUtil.isNullOrEmpty(text)) return;

		if(localize)
		text = L.str(text);

		if (this.text != null)
		{
			if (TextUtil.isNullOrEmpty(this.text.text))
				this.text.text = text.toColor(textColor);
			else
				this.text.text = string.Format("{0}\n{1}", this.text.text, text.toColor(textColor));
		}
	}

    public void show(string text, Vector3 position, bool localize = true, CommonDelegates.VoidDelegate callback = null, object sender = null)
    {
        if (localize)
            text = L.str(text);

        setText(text);
        show(position, callback, sender);
    }

    public void show(Vector3 position, CommonDelegates.VoidDelegate callback = null, object sender = null)
    {
        // Empty text returns before anything is shown, so the callback is neither stored nor
        // called.
        if (string.IsNullOrEmpty(text.text))
            return;

        gameObject.SetActive(true);

        // The world point is mapped to screen coordinates and the window is centered on that
        // point.
        Vector3 screenPosition = MonoSingleton<CameraManager>.Instance.worldToScreenPoint(position);

        StartCoroutine(setPosition(screenPosition.x, screenPosition.y, InScreenRectTransform.PositionType.Center));
        GetComponent<RectTransform>().ForceUpdateRectTransforms();

        GetComponent<CanvasGroup>().DOFade(1f, fadeInTime);

        // Restarting the timer gives each show the full hideTimeDelay, counted from this call.
        CancelInvoke("autoHide");
        Invoke("autoHide", hideTimeDelay);

        // A callback from an earlier show that has not run yet is replaced here.
        onHide = callback;
        pSender = sender;

        // A fade-out still running would otherwise call disable and deactivate the window just
        // shown.
        if (hideTween != null)
        {
            hideTween.Kill();
            hideTween = null;
        }
    }

	protected Tweener hideTween;

	public void hide()
    {
        pSender = null;

        CancelInvoke("autoHide");

        if (gameObject.activeSelf)
        {
			if (hideTween != null) hideTween.Kill();

            hideTween = GetComponent<CanvasGroup>().DOFade(0f, fadeOutTime).OnComplete(disable);
		}
    }

    public void clear()
    {
        if(text != null)
            text.text = string.Empty;
    }

    protected void disable()
    {
        gameObject.SetActive(false);
        
        if (onHide != null)
        {
            onHide();
            onHide = null;
        }
    }

  protected void autoHide()
    {
        hide();
    }
}
