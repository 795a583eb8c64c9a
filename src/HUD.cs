using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game scene's heads-up display: turn, player and phase, the next phase button and the
/// camera controls.
/// </summary>
public class HUD : MonoBehaviour
{
    public Text turnText;
    public Text playerText;
    public Text phaseText;
    public NextPhaseButton nextPhaseButton;
    public CameraControls cameraControls;

    public void showNextPhaseButton(bool show)
    {
        nextPhaseButton.gameObject.SetActive(show);
    }

    private void LateUpdate()
    {
        if (GM.currentScenario == null)
            return;
        turnText.text = string.Format(L.str("HUD_Turn"), GM.currentScenario.currentTurn);
        playerText.text = GM.currentPlayer == null ? string.Empty : GM.currentPlayer.DisplayName;
        phaseText.text = GM.currentPhase == null ? string.Empty : L.str(GM.currentPhase.name);
    }
}
