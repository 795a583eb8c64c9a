using System.Collections.Generic;
using System.Linq;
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

    /// <summary>
    /// The part of the screen a message points to, None when there is none.
    /// </summary>
    public UIHighlightableElement highlighted { get; private set; }

    /// <summary>
    /// Points to a part of the HUD.
    /// </summary>
    public void sendHighlightRequest(UIHighlightableElement element)
    {
        sendHighlightRequest(element, null, null, null, null);
    }

    /// <summary>
    /// Points to a unit in a region.
    /// </summary>
    public void sendHighlightRequest(UIHighlightableElement element, Unit unit, Region region)
    {
        sendHighlightRequest(element, unit, region == null ? null : new List<Region> { region }, null, null);
    }

    /// <summary>
    /// Points to a unit and the way it should go, to a region or to another unit.
    /// </summary>
    public void sendHighlightRequest(UIHighlightableElement element, Unit unit, List<Region> path, Region endpoint, Unit endpointUnit)
    {
        highlighted = element;
        List<string> marks = new List<string>();
        if (unit != null)
            marks.Add(L.str(unit.name));
        if (path != null)
            marks.AddRange(path.Where(r => r != null).Select(r => L.str(r.name)));
        if (endpoint != null)
            marks.Add(L.str(endpoint.name));
        if (endpointUnit != null)
            marks.Add(L.str(endpointUnit.name));
        Vector3 at = unit != null ? map.getUnitMapPosition(unit) : path != null && path.Count > 0 && path[0] != null ? (Vector3)path[0].position : Vector3.zero;
        map.showHighlight(element, string.Join(" -> ", marks), at);
    }

    public void cancelHighlight()
    {
        highlighted = UIHighlightableElement.None;
        map.hideHighlight();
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
        // The human is not offered the next phase button in the computer's phase.
        hud.showNextPhaseButton(false);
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
