using System;
using System.Collections.Generic;

public enum GameEventConditionType
{
    None,
    /// <summary>The current turn is within a range.</summary>
    TurnRange,
    /// <summary>The card's side holds a region.</summary>
    RegionOwned
}

/// <summary>
/// A condition a card or event needs to be played with its main effects.
/// </summary>
public abstract class GameEventCondition
{
    /// <summary>
    /// The class of each condition type that data may name.
    /// </summary>
    public static readonly Dictionary<GameEventConditionType, Type> cardConditionsTypeMapping = new Dictionary<GameEventConditionType, Type>()
    {
        { GameEventConditionType.TurnRange, typeof(TurnRangeCondition) },
        { GameEventConditionType.RegionOwned, typeof(RegionOwnedCondition) }
    };

    /// <summary>
    /// Tested again while the card is active: the card ends when it fails.
    /// </summary>
    public bool whileCardIsActive { get; set; }

    public abstract bool evaluate(NationSide side, ScenarioController sc, BattleController bc);

    /// <summary>
    /// Reads the condition's parameters; false when they are not usable.
    /// </summary>
    public abstract bool fromDictionary(Dictionary<string, object> parameters);

    public virtual void updateIdModels(ScenarioController sc)
    {
    }

    public virtual void OnTurnChanged()
    {
    }
}

/// <summary>
/// The current turn is from minTurn to maxTurn, both included.
/// </summary>
public class TurnRangeCondition : GameEventCondition
{
    public int minTurn { get; protected set; }
    public int maxTurn { get; protected set; }

    public override bool evaluate(NationSide side, ScenarioController sc, BattleController bc)
    {
        return sc.CurrentTurn >= minTurn && sc.CurrentTurn <= maxTurn;
    }

    public override bool fromDictionary(Dictionary<string, object> parameters)
    {
        minTurn = ParserUtil.GetInt32(parameters, "minTurn", 1);
        maxTurn = ParserUtil.GetInt32(parameters, "maxTurn", int.MaxValue);
        return minTurn <= maxTurn;
    }
}

/// <summary>
/// The region belongs to the side of the card or event.
/// </summary>
public class RegionOwnedCondition : GameEventCondition
{
    public Region region { get; protected set; }

    public override bool evaluate(NationSide side, ScenarioController sc, BattleController bc)
    {
        return region != null && side != null && region.nationSide == side;
    }

    public override bool fromDictionary(Dictionary<string, object> parameters)
    {
        Guid id = ParserUtil.GetGuid(parameters, "region", Guid.Empty);
        if (id == Guid.Empty)
            return false;
        region = new Region(id);
        return true;
    }

    public override void updateIdModels(ScenarioController sc)
    {
        region = sc.Regions[region.id];
    }
}
