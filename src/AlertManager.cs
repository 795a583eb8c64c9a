using UnityEngine;
using UnityEngine.UI;

public delegate void SimpleMsBoxEvent();

/// <summary>
/// Asks the player to confirm or cancel, in a message box over the game.
/// </summary>
public class AlertManager : MonoSingleton<AlertManager>
{
    public GameObject window;
    public Text message;
    public Button confirmButton;
    public Button cancelButton;

    private SimpleMsBoxEvent onConfirm;
    private SimpleMsBoxEvent onCancel;

    private void Awake()
    {
        confirmButton.onClick.AddListener(() => close(onConfirm));
        cancelButton.onClick.AddListener(() => close(onCancel));
        window.SetActive(false);
    }

    /// <summary>
    /// The player ends a movement phase without having moved anything.
    /// </summary>
    public void alertNoMove(SimpleMsBoxEvent confirm, SimpleMsBoxEvent cancel)
    {
        show(L.str("Alert_NoMove"), confirm, cancel);
    }

    public void show(string text, SimpleMsBoxEvent confirm, SimpleMsBoxEvent cancel)
    {
        message.text = text;
        onConfirm = confirm;
        onCancel = cancel;
        window.SetActive(true);
    }

    private void close(SimpleMsBoxEvent then)
    {
        window.SetActive(false);
        onConfirm = onCancel = null;
        if (then != null)
            then();
    }
}
