/// <summary>
/// What a battle came to, for the results screens: where, when and between whom, the winner, and
/// each side's steps and units lost.
/// </summary>
public class StatisticBattle
{
    public int turn { get; protected set; }
    public Region region { get; protected set; }
    public DomainType domain { get; protected set; }
    public Player attacker { get; protected set; }
    public Player defender { get; protected set; }
    public BattleRole winner { get; protected set; }
    public int victoryPoints { get; protected set; }
    public int attackerStepsLost { get; protected set; }
    public int defenderStepsLost { get; protected set; }
    public UnitStack attackerUnitsLost { get; protected set; }
    public UnitStack defenderUnitsLost { get; protected set; }

    /// <summary>
    /// The combat factor modifiers the battle screen saved (see
    /// BattleController.statsSaveCFModificators).
    /// </summary>
    public ModificatorList cfModificators { get; protected set; }

    /// <summary>
    /// The statistics of the battle as it ended; the StatisticManager, when there is one, keeps
    /// them.
    /// </summary>
    public static StatisticBattle getBattleStatistics(BattleController bc)
    {
        BattleRole winner = bc.winner();
        StatisticBattle st = new StatisticBattle()
        {
            turn = GM.sc.CurrentTurn,
            region = bc.region,
            domain = bc.domain,
            attacker = bc.attacker,
            defender = bc.defender,
            winner = winner,
            victoryPoints = bc.victoryPoints(winner),
            attackerStepsLost = bc.stepsLost(BattleRole.Attacker),
            defenderStepsLost = bc.stepsLost(BattleRole.Defender),
            attackerUnitsLost = bc.unitsLost(BattleRole.Attacker),
            defenderUnitsLost = bc.unitsLost(BattleRole.Defender),
            cfModificators = new ModificatorList(bc.statsCFModificators)
        };
        StatisticManager sm = MonoSingleton<StatisticManager>.Instance;
        if (sm != null)
            sm.add(st);
        return st;
    }
}
