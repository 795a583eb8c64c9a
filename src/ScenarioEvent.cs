using System;
using System.Collections.Generic;

/// <summary>
/// An event of the scenario: it fires by itself at a phase start when it becomes playable for its
/// side.
/// </summary>
public class ScenarioEvent : AbstractGameEvent
{
    /// <summary>
    /// Not counted among the other side's events of the last round.
    /// </summary>
    public bool notListed { get; protected set; }

    /// <summary>
    /// May fire again after it has ended; otherwise it fires once.
    /// </summary>
    public bool recurrent { get; protected set; }

    public ScenarioEvent(Guid id) : base(id)
    {
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        if (!fromSave)
        {
            notListed = ParserUtil.GetBoolean(parser, "notListed", notListed);
            recurrent = ParserUtil.GetBoolean(parser, "recurrent", recurrent);
        }
        return true;
    }
}
