using System;

/// <summary>
/// The sides of a battle, as a set: Both is the attacker and the defender together.
/// </summary>
[Flags]
public enum BattleRole
{
    None = 0,
    Attacker = 1,
    Defender = 2,
    Both = Attacker | Defender
}

/// <summary>
/// The phases of a battle, in the order BattleController.updateBattlePhase goes through them.
/// </summary>
public enum BattlePhaseType
{
    Start,
    NextRound,
    PlayCards,
    AsyncRound,
    SyncRound,
    CancelDamages,
    Losses,
    Panics,
    Elimination,
    Rout,
    PlayPursuitCards,
    Pursuit,
    LeaderLoss,
    Retreat,
    NoValidTarget
}

public enum AttackResultType
{
    None,
    Fail,
    Hit,
    CriticalHit
}

/// <summary>
/// The step of a round split in two, where one side fires before the other.
/// </summary>
public enum AsyncRoundStep
{
    None,
    First,
    Second
}

public enum UnitDamageCause
{
    Combat
}

/// <summary>
/// Where a side stands on the battle screen.
/// </summary>
public enum Direction
{
    Undefined,
    Left,
    Right
}

public static class LocalTypes
{
    /// <summary>
    /// The attacker for the defender and the defender for the attacker; None and Both stay as they
    /// are.
    /// </summary>
    public static BattleRole oppositeBattleRole(BattleRole role)
    {
        if (role == BattleRole.Attacker)
            return BattleRole.Defender;
        if (role == BattleRole.Defender)
            return BattleRole.Attacker;
        return role;
    }

    /// <summary>
    /// The localization key of a domain's name.
    /// </summary>
    public static string domainTypeLocaString(DomainType domain)
    {
        return "Domain_" + domain;
    }
}
