using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the statistics of the battles as they end, for the results screens.
/// </summary>
public class StatisticManager : MonoSingleton<StatisticManager>
{
    protected readonly List<StatisticBattle> battles = new List<StatisticBattle>();

    public void add(StatisticBattle battle)
    {
        if (battle != null)
            battles.Add(battle);
    }

    /// <summary>
    /// The battles of the turn in the domain where the player attacked or defended, in the order
    /// they ended.
    /// </summary>
    public List<StatisticBattle> statisticBattle(int turn, Player player, DomainType domain)
    {
        return battles.Where(b => b.turn == turn && b.domain == domain && player != null && (b.attacker == player || b.defender == player)).ToList();
    }
}
