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

    /// <summary>
    /// The current player's flag: it reads the player when it starts, so a new one starts for each
    /// player.
    /// </summary>
    public GUIWawNationFlag nationFlag;
    private Player flagPlayer;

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
        if (nationFlag != null && flagPlayer != GM.currentPlayer)
        {
            flagPlayer = GM.currentPlayer;
            GUIWawNationFlag flag = Instantiate(nationFlag, nationFlag.transform.parent);
            flag.name = nationFlag.name;
            flag.transform.SetSiblingIndex(nationFlag.transform.GetSiblingIndex());
            Destroy(nationFlag.gameObject);
            nationFlag = flag;
        }
    }
}
