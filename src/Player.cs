using System;
using System.Collections.Generic;

/// <summary>
/// One who plays a side, in person or by the computer.
/// </summary>
public class Player : CoreModel
{
    public PlayerType playerType { get; set; }
    public NationSide nationSide { get; set; }

    public Player(Guid id) : base(id)
    {
    }

    public bool isHuman
    {
        get { return playerType == PlayerType.Human; }
    }

    public bool isComputer
    {
        get { return playerType == PlayerType.Computer; }
    }

    public string DisplayName
    {
        get { return name; }
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["type"] = playerType.ToString();
        return dict;
    }

    /// <summary>
    /// The side is a placeholder holding its id until updateIdModels.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        playerType = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "type"), playerType);
        Guid sideId = ParserUtil.GetGuid(parser, "sideId", Guid.Empty);
        if (sideId != Guid.Empty)
            nationSide = new NationSide(sideId);
        return true;
    }

    public void updateIdModels(ScenarioController sc)
    {
        if (nationSide != null)
            nationSide = sc.NationSides[nationSide.id];
    }
}
