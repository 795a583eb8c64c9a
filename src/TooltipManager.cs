using UnityEngine;

/// <summary>
/// Shows the one tooltip window: its text after a short delay, the advanced text added after a
/// longer one while the pointer stays.
/// </summary>
public class TooltipManager : MonoSingleton<TooltipManager>
{
    public TooltipWindow window;

    public string text { get; set; }
    public string advancedtext { get; set; }

    public bool isShown { get; private set; }

    public void show(Vector3 pos)
    {
        CancelInvoke();
        isShown = true;
        Invoke("showText", window.showTimeDelay);
        if (!TextUtil.isNullOrEmpty(advancedtext))
            Invoke("showAdvancedText", window.advancedShowTimeDelay);
    }

    public void hide()
    {
        CancelInvoke();
        if (isShown)
            window.hide();
        isShown = false;
    }

    /// <summary>
    /// New texts for the tooltip shown now; the advanced one shows if it was already showing.
    /// </summary>
    public void onTextChanged(string text, string advancedText)
    {
        this.text = text;
        advancedtext = advancedText;
        if (!isShown || IsInvoking("showText"))
            return;
        if (IsInvoking("showAdvancedText") || TextUtil.isNullOrEmpty(advancedText))
            showText();
        else
            showAdvancedText();
    }

    protected void showText()
    {
        window.show(text);
    }

    protected void showAdvancedText()
    {
        window.show(string.Format("{0}\n{1}", text, advancedtext));
    }
}
