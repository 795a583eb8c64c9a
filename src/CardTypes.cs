public enum CardMainUsage
{
    None
}

public enum CardDiscardMode
{
    None,
    /// <summary>Back to the deck when it ends.</summary>
    DiscNormal,
    /// <summary>Out of the game when it ends.</summary>
    DiscOneShot
}

public enum CardDeckPosition
{
    None
}

public enum CardAIDiscardMode
{
    Neutral
}

public enum ConditionOptionsOperator
{
    AllOptions,
    InRange
}

public enum CardConditionsOperator
{
    AllConditions,
    AnyCondition
}

/// <summary>
/// Which effect list a played card or event applies.
/// </summary>
public enum CardAppliedEffects
{
    None,
    Main,
    Alternative
}
