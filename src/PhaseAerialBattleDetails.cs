/*
 * Presents the current player's air battles of this turn in a dedicated scene. canExecute loads
 * the battle list and skips the phase when it is empty. applyMapModification blocks user
 * interaction while the details are shown, and the endExecute overloads clear the list and restore
 * interaction.
 */
using UnityEngine;

public class PhaseAerialBattleDetails : Phase
{
    protected System.Collections.Generic.List<StatisticBattle> pBattles { get; set; }

    /// <summary>
    /// The current player's air battles of this turn, for the phase's scene.
    /// </summary>
    public System.Collections.Generic.List<StatisticBattle> battles { get { return pBattles; } }

    public PhaseAerialBattleDetails()
    {
    }

    public override void resetImpl(bool loading = false)
    {
        initSceneName = SharedData.guiPhaseScenePrefix + GetType().ToString();
        showNextPhaseButton = false;
        type = GamePhaseType.BattleAerialDetails;
        name = SharedData.phaseNames[type];
        showTitle = false;
    }

    public override bool canExecute(ScenarioController sController)
    {
        if (!base.canExecute(sController))
            return false;

        // Fetched in canExecute, so every activity check refreshes the list the scene reads.
        pBattles = MonoSingleton<StatisticManager>.Instance.statisticBattle(GM.sc.CurrentTurn, GM.currentPlayer, DomainType.Air);
        if (ListUtil.isNullOrEmpty(pBattles))
            return false;

        return true;
    }

    public override bool applyMapModification(Map map)
    {
        if (!base.applyMapModification(map))
            return false;

        // Interaction stays blocked until endExecute calls the same method with true.
        map.setUserInteractions(false, true);

        return true;
    }

    public override bool endExecute(ScenarioController sController)
    {
        if (!base.endExecute(sController))
            return false;

        if (pBattles != null)
            pBattles.Clear();

        return true;
    }

    public override bool endExecute(Map map)
    {
        if (!base.endExecute(map))
            return false;

        map.setUserInteractions(true, true);
        // The camera is reset only for a computer player.
        if(GM.currentPlayer.isComputer)
            map.resetCamera();

        return true;
    }
}
