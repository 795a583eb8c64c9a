using System;
using System.Collections.Generic;

public enum GameEventEffectType
{
    CE_None,
    CE_ChangeAIEffect,
    CE_DisplayMessage,
    CE_CancelCards,
    CE_FriendlyFire
}

/// <summary>
/// What an effect acts on.
/// </summary>
public enum GameEventEffectTargetType
{
    None,
    Side,
    Card,
    Unit,
    Region
}

/// <summary>
/// One effect of a card or event: applied a number of turns (its delay) after the play, then in
/// force for its duration, while the dice let it go on, or until its card or event ends.
/// </summary>
public abstract class GameEventEffect : CoreModel
{
    /// <summary>
    /// The class of each effect type that data may name.
    /// </summary>
    public static readonly Dictionary<GameEventEffectType, Type> effectTypesClassMapping = new Dictionary<GameEventEffectType, Type>()
    {
        { GameEventEffectType.CE_DisplayMessage, typeof(DisplayMessageEffect) },
        { GameEventEffectType.CE_CancelCards, typeof(CancelCardsEffect) },
        { GameEventEffectType.CE_FriendlyFire, typeof(FriendlyFireEffect) }
    };

    public GameEventEffectType type { get; set; }
    public AbstractGameEvent evt { get; set; }
    public GameEventEffectTargetType targetType { get; protected set; }

    /// <summary>
    /// Turns after the play when the effect applies.
    /// </summary>
    public int delay { get; protected set; }

    /// <summary>
    /// Turns the effect stays in force once applied; -1 while its card or event lasts.
    /// </summary>
    public int duration { get; protected set; }

    /// <summary>
    /// In force only during the phase it was applied in.
    /// </summary>
    public bool phaseOnly { get; protected set; }

    /// <summary>
    /// A delayed effect applies only when the dice give this or less; -1 needs no roll.
    /// </summary>
    public int activationRoll { get; protected set; }

    /// <summary>
    /// An effect in force goes on at a phase start only when the dice give this or less; -1 needs
    /// no roll.
    /// </summary>
    public int continuationRoll { get; protected set; }

    /// <summary>
    /// Applies only right after an effect with the same target.
    /// </summary>
    public bool afterSameTarget { get; protected set; }

    public bool active { get; protected set; }
    public bool applied { get; protected set; }
    public bool activationDiceRollFailed { get; set; }
    protected int turnsActive;

    protected GameEventEffect() : base(Guid.NewGuid())
    {
        duration = -1;
        activationRoll = -1;
        continuationRoll = -1;
    }

    public virtual bool canBeApplied(ScenarioController sc, BattleController bc, GameEventEffectTargetType previousTargetType, bool laterTurn = false, bool forced = false)
    {
        if (applied || activationDiceRollFailed)
            return false;
        return !afterSameTarget || forced || previousTargetType == targetType;
    }

    /// <summary>
    /// value gives the continuation roll to test, -1 when there is none.
    /// </summary>
    public virtual bool staysActive(ScenarioController sc, BattleController bc, out int value)
    {
        value = continuationRoll;
        return active && (duration < 0 || turnsActive < duration);
    }

    public virtual bool staysActiveOnNextPhase(ScenarioController sc, BattleController bc)
    {
        return active && !phaseOnly && (duration < 0 || turnsActive < duration);
    }

    public void OnTurnChanged()
    {
        if (active)
            turnsActive++;
    }

    public virtual void reset()
    {
        active = false;
        applied = false;
        activationDiceRollFailed = false;
        turnsActive = 0;
    }

    /// <summary>
    /// Applies the effect, then calls back. A delayed effect with an activation roll may fail it:
    /// it is then never applied.
    /// </summary>
    public void apply(ScenarioController sc, BattleController bc, CommonDelegates.VoidDelegate callback)
    {
        if (delay > 0 && activationRoll >= 0 && SystemUtil.randomRange(0, sc.DiceMaxValue) > activationRoll)
        {
            activationDiceRollFailed = true;
            callback();
            return;
        }
        applied = true;
        active = true;
        turnsActive = 0;
        applyImpl(sc, bc, callback);
    }

    protected virtual void applyImpl(ScenarioController sc, BattleController bc, CommonDelegates.VoidDelegate callback)
    {
        callback();
    }

    /// <summary>
    /// The effect is no longer in force.
    /// </summary>
    public virtual void deactivate(ScenarioController sc, BattleController bc)
    {
        active = false;
    }

    /// <summary>
    /// Reads the effect's definition from scenario data.
    /// </summary>
    public virtual bool fromDictionary(Dictionary<string, object> parser)
    {
        if (!base.fromDictionary(parser, false))
            return false;
        delay = ParserUtil.GetInt32(parser, "delay", delay);
        duration = ParserUtil.GetInt32(parser, "duration", duration);
        phaseOnly = ParserUtil.GetBoolean(parser, "phaseOnly", phaseOnly);
        activationRoll = ParserUtil.GetInt32(parser, "activationRoll", activationRoll);
        continuationRoll = ParserUtil.GetInt32(parser, "continuationRoll", continuationRoll);
        afterSameTarget = ParserUtil.GetBoolean(parser, "afterSameTarget", afterSameTarget);
        targetType = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "target"), targetType);
        return true;
    }

    /// <summary>
    /// Reads the effect's state from a save.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!fromSave)
            return fromDictionary(parser);
        if (parser == null)
            return false;
        active = ParserUtil.GetBoolean(parser, "active", active);
        applied = ParserUtil.GetBoolean(parser, "applied", applied);
        activationDiceRollFailed = ParserUtil.GetBoolean(parser, "rollFailed", activationDiceRollFailed);
        turnsActive = ParserUtil.GetInt32(parser, "turnsActive", turnsActive);
        return true;
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["type"] = type.ToString();
        dict["active"] = active;
        dict["applied"] = applied;
        dict["rollFailed"] = activationDiceRollFailed;
        dict["turnsActive"] = turnsActive;
        return dict;
    }

    /// <summary>
    /// Swaps the models the effect names by id for the scenario's.
    /// </summary>
    public virtual void updateIdModels(ScenarioController sc)
    {
    }
}
