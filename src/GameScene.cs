using UnityEngine;

/// <summary>
/// The game scene: it loads the current scenario, shows it on the map and plays its phases.
/// </summary>
public class GameScene : MonoSingleton<GameScene>
{
    public Map map;
    public HUD hud;
    public GUICards guiCards;

    /// <summary>
    /// Seconds a computer player's phase stays on screen when it does not pass by itself.
    /// </summary>
    public float computerPhaseDelay = 1.5f;

    private Phase pendingComputerPhase;

    private void Awake()
    {
        if (PathGameData.currentScenarioName == null)
            PathGameData.Init(UIM.theme.defaultScenario);
        GM.sc.loadScenario();
        map.init(GM.sc);
    }

    private void Start()
    {
        hud.nextPhaseButton.onClick = GM.phases.startNextPhase;
        GM.phases.startFirstPhase();
    }

    public void onAllUnitsMoved()
    {
        hud.nextPhaseButton.setGlowColor(SharedData.nextPhaseButtonFullColor);
        hud.nextPhaseButton.glow(true);
    }

    /// <summary>
    /// Passes the computer's phase after a while, unless it has passed by then.
    /// </summary>
    public void passComputerPhase(Phase phase)
    {
        pendingComputerPhase = phase;
        CancelInvoke("passPendingComputerPhase");
        Invoke("passPendingComputerPhase", computerPhaseDelay);
    }

    private void passPendingComputerPhase()
    {
        Phase phase = pendingComputerPhase;
        pendingComputerPhase = null;
        if (phase != null && phase == GM.currentPhase)
            phase.onAutoPass();
    }
}
