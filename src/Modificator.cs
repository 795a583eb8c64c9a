using System;
using System.Collections.Generic;

public enum ModificatorType
{
    Bonus,
    Malus
}

public enum ModificatorDurationType
{
    /// <summary>Lasts the phase it is given in: a battle or raid takes its modifiers off as it ends.</summary>
    NextPhase,
    Permanent
}

public enum ModificatorEffectType
{
    None,
    /// <summary>Combat factor against aircraft, for anti-aircraft fire.</summary>
    AACFModifier,
    /// <summary>Combat factor of aircraft against aircraft.</summary>
    DogfightCFModifier,
    /// <summary>Combat factor of strategic bombers in a raid.</summary>
    BombingCFModifier,
    /// <summary>Combat factor in a battle, whatever the domain (pursuers get one).</summary>
    BattleCFModifier,
    /// <summary>Morale of a unit (hit units lose some for the battle).</summary>
    MoraleModifier,
    BattleCancelPursuit,
    BattleExtraStepLosses,
    BattleExtraStepLossesConditional,
    ForbidCardPlay,
    ForceReturnToBase,
    ForceTargets,
    JustWounded
}

/// <summary>
/// A bonus or malus with an effect, a value and a duration, applied to a unit, a side, a phase or
/// a battle. originObjectId names the card, effect or other model that gave it, so that its
/// modifiers can be removed with it. Only removable modifiers go unless the removal is forced.
/// </summary>
public class Modificator
{
    public ModificatorEffectType effect { get; protected set; }
    public ModificatorType type { get; protected set; }
    public ModificatorDurationType duration { get; protected set; }
    public string description { get; protected set; }
    public int value { get; protected set; }
    public GamePhaseType phase { get; protected set; }
    public bool removable { get; set; }
    public Guid originObjectId { get; set; }

    public int valueAsInt()
    {
        return value;
    }

    public Modificator()
    {
        removable = true;
    }

    public Modificator(ModificatorEffectType effect, ModificatorType type, ModificatorDurationType duration, string description, int value = 0, bool removable = true)
        : this(effect, type, duration, description, value, GamePhaseType.None, removable)
    {
    }

    public Modificator(ModificatorEffectType effect, ModificatorType type, ModificatorDurationType duration, string description, int value, GamePhaseType phase, bool removable = true)
    {
        this.effect = effect;
        this.type = type;
        this.duration = duration;
        this.description = description;
        this.value = value;
        this.phase = phase;
        this.removable = removable;
    }

    public Dictionary<string, object> toDictionary()
    {
        return new Dictionary<string, object>()
        {
            { "effect", effect.ToString() },
            { "type", type.ToString() },
            { "duration", duration.ToString() },
            { "description", description },
            { "value", value },
            { "phase", phase.ToString() },
            { "removable", removable },
            { "origin", originObjectId.ToString() }
        };
    }

    public void fromDictionary(Dictionary<string, object> parser)
    {
        effect = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "effect"), effect);
        type = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "type"), type);
        duration = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "duration"), duration);
        description = ParserUtil.GetString(parser, "description", description);
        value = ParserUtil.GetInt32(parser, "value", value);
        phase = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "phase"), phase);
        removable = ParserUtil.GetBoolean(parser, "removable", removable);
        originObjectId = ParserUtil.GetGuid(parser, "origin", originObjectId);
    }

    /// <summary>
    /// "+1 Radar" or "-3 Stealth": the signed value and the description.
    /// </summary>
    public string toString()
    {
        return string.Format("{0}{1} {2}", value > 0 ? "+" : string.Empty, value, description);
    }

    public override string ToString()
    {
        return toString();
    }
}
