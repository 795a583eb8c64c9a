/*
 * Connects pointer events on a UI element to the shared TooltipManager singleton. Entering shows
 * the tooltip at the pointer. Leaving, pressing or clicking a child button hides it, and on mobile
 * devices so does releasing. Text comes from the content provider when one is set, otherwise from
 * the serialized strings, and passes through L.str before display. isEnabled gates showing and
 * hiding but not the forwarding of pointer-down events to a parent handler.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TooltipComponent : SerializedMonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler,
    IPointerUpHandler {

	/// <summary>
	/// Runs in show before the text is read, so any changes it makes to the content are what gets
	/// displayed.
	/// </summary>
	public CommonDelegates.VoidDelegate onTooltip { get; set; }

    [SerializeField]
    protected string text = string.Empty;
    [SerializeField]
    protected string advancedText = string.Empty;

    [SerializeField]
    protected bool isEnabled = true;

    [SerializeField]
    protected bool passPointerUpDownToParent = false;

    [SerializeField]
    protected ITooltipContentProvider contentProvider;

    /// <summary>
    /// Set on enter only when the tooltip was shown, and cleared on exit and on mobile release.
    /// SetText uses it to decide whether to push changed text to the manager.
    /// </summary>
    public bool pointerIsInside { get; protected set; }

    protected string finalText
    {
        get
        {
            if (contentProvider != null)
            {
                return contentProvider.GetTooltipText(gameObject);
            }
            else
            {
                return text;
            }
        }
    }

    protected string finalAdvancedText
    {
        get
        {
            if (contentProvider != null)
            {
                return contentProvider.GetAdvancedTooltipText(gameObject);
            }
            else
            {
                return advancedText;
            }
        }
    }

    private void OnEnable() {
        Button button = GetComponentInChildren<Button>();
        if (button != null) {
            // Clicking a child button hides the tooltip. Removing the listener first keeps one
            // listener through repeated enables.
            button.onClick.RemoveListener(hide);
            button.onClick.AddListener(hide);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (!isEnabled) {
            return;
        }

        // No tooltip opens while the left or right mouse button is held, or when there is no text.
        // In that case pointerIsInside stays unchanged.
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || TextUtil.isNullOrEmpty(finalText)) {
            return;
        }

        show(eventData.position);
        pointerIsInside = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (!isEnabled) {
            return;
        }

        hide();
        pointerIsInside = false;
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (isEnabled) {
            hide();
        }

        if (passPointerUpDownToParent) {
            // The search starts at the parent, so this component's own handler is not found again.
            // SendMessage then calls OnPointerDown on the components of the handler's object.
            IPointerDownHandler handler = transform.parent.GetComponentInParent<IPointerDownHandler>();
            if (handler != null) {
                ((MonoBehaviour)handler).gameObject.SendMessage("OnPointerDown", eventData);
            }              
        }        
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (!isEnabled) {
            return;
        }

        if (SystemUtil.isOnMobileDevice) {
            hide();
            pointerIsInside = false;
        }

        if (passPointerUpDownToParent) {
            IPointerUpHandler handler = transform.parent.GetComponentInParent<IPointerUpHandler>();
            if (handler != null) {
                ((MonoBehaviour)handler).gameObject.SendMessage("OnPointerUp", eventData);
            }
        }
    }

    public void show(Vector3 pos) {
        if (!isEnabled) {
            return;
        }

        if (onTooltip != null) {
            onTooltip();
        }

        if (!TextUtil.isNullOrEmpty(finalText)) {
            // The manager's texts are set before it is shown. The advanced text is cleared when
            // empty, so text from a previous tooltip does not remain.
            MonoSingleton<TooltipManager>.Instance.text = L.str(finalText);
        } else {
            hide();
            return;
        }

        if (!TextUtil.isNullOrEmpty(finalAdvancedText)) {
            MonoSingleton<TooltipManager>.Instance.advancedtext = L.str(finalAdvancedText);
        } else {
            MonoSingleton<TooltipManager>.Instance.advancedtext = "";
        }

        MonoSingleton<TooltipManager>.Instance.show(pos);
    }

    public void show() {
        if (!isEnabled) {
            return;
        }
        show(InputManager.mousePosition);
    }

    public void hide() {
        if (!isEnabled) {
            return;
        }
        if (MonoSingleton<TooltipManager>.Instance != null) {
            MonoSingleton<TooltipManager>.Instance.hide();
        }
    }

    /// <summary>
    /// Null arguments keep the current values. While the pointer is inside, the manager receives
    /// the serialized strings, even when a content provider is set.
    /// </summary>
    public void SetText(string text, string advancedText = null) {
        if (text != null) {
            this.text = text;
        }

        if (advancedText != null) {
            this.advancedText = advancedText;
        }

        if (pointerIsInside) {
            MonoSingleton<TooltipManager>.Instance.onTextChanged(L.str(this.text), L.str(this.advancedText));
        }
    }
}
