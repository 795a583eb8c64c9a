using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene of the air battle results phase: a line for each of the current player's air battles
/// of this turn, and Continue, which passes the phase.
/// </summary>
public class GUIPhaseAerialBattleDetails : MonoBehaviour
{
    public Text battlesText;

    private void Start()
    {
        PhaseAerialBattleDetails phase = GM.currentPhase as PhaseAerialBattleDetails;
        if (phase == null || phase.battles == null)
            return;
        battlesText.text = string.Join("\n", phase.battles.Select(b => string.Format(L.str("AerialBattleDetails_Battle"), L.str(b.region.name),
            L.str(b.attacker.DisplayName), L.str(b.defender.DisplayName), winnerText(b), b.attackerStepsLost, b.attackerUnitsLost.count, b.defenderStepsLost, b.defenderUnitsLost.count)));
    }

    protected string winnerText(StatisticBattle battle)
    {
        if (battle.winner == BattleRole.Attacker || battle.winner == BattleRole.Defender)
            return string.Format(L.str("AerialBattleDetails_Winner"), L.str((battle.winner == BattleRole.Attacker ? battle.attacker : battle.defender).DisplayName));
        return L.str("Battle_Result_Draw");
    }

    public void onContinueClicked()
    {
        GM.currentPhase.onAutoPass();
    }
}
