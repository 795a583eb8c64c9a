/// <summary>
/// Where units move and fight, and the domain of a region.
/// </summary>
public enum DomainType
{
    None,
    Land,
    Sea,
    Air,
    All
}

public enum UnitStatusType
{
    On_Map,
    In_Pool,
    Reinforcement,
    Dead
}

public enum PlayerType
{
    Human,
    Computer
}

public enum UnitCategoryType
{
    Combat,
    Support,
    Leader
}

public enum UnitRoleType
{
    None,
    Infantry,
    Armor,
    Artillery,
    Fighter,
    StrategicBomber,
    Helicopter,
    Warship,
    Missile,
    Headquarters
}

/// <summary>
/// A leader's rank: the stars on its counter.
/// </summary>
public enum LeaderRankType
{
    None,
    Star_1,
    Star_2,
    Star_3,
    Monarch
}

public enum GamePhaseType
{
    None,
    BeginTurn,
    DrawCard,
    LandMovement,
    NavalMovement,
    AerialMovement,
    AerialDefenseMovement,
    AerialBackMovement,
    AerialBombing,
    PreAerialBattle,
    PreNavalBattle,
    PreGroundBattle,
    PreSiege,
    Battle,
    BattleAerialDetails,
    Summary
}
