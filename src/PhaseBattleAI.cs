/// <summary>
/// The computer's decisions in a battle fought on the battle screen.
/// </summary>
public static class PhaseBattleAI
{
    /// <summary>
    /// The computer's side leaves the battle when its battle morale has fallen under half of the
    /// enemy's. The decision goes to the log file when there is one.
    /// </summary>
    public static bool decideRetreat(BattleController bc, Player player, FileLogger logFile)
    {
        BattleRole role = player == null ? BattleRole.None : player == bc.attacker ? BattleRole.Attacker : player == bc.defender ? BattleRole.Defender : BattleRole.None;
        if (role == BattleRole.None)
            return false;
        int own = bc.battleMorale(role);
        int enemy = bc.battleMorale(LocalTypes.oppositeBattleRole(role));
        bool retreat = 2 * own < enemy;
        if (logFile != null)
            logFile.write(string.Format("AI {0} retreats: {1} (battle morale {2} against {3})", L.str(player.DisplayName), retreat, own, enemy));
        return retreat;
    }
}
