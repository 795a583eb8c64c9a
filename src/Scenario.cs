using System.Collections.Generic;
using System.IO;

/// <summary>
/// The scenario being played: its name, turn, rules and where its pictures are.
/// </summary>
public class Scenario : CoreModel
{
    public int currentTurn { get; set; }
    public bool tutorial { get; protected set; }
    public int diceMaxValue { get; protected set; }
    public int airStackingLimit { get; protected set; }

    /// <summary>
    /// Scenario rule: battles skip their leader loss phase.
    /// </summary>
    public bool sRule_noLeaderLossPhase { get; protected set; }

    /// <summary>
    /// Scenario rule: the sides don't see each other's moves.
    /// </summary>
    public bool sRule_fogOfWar { get; protected set; }

    /// <summary>
    /// Folder of the scenario's pictures, under the scenario's own folder.
    /// </summary>
    public string graphicsPath { get; protected set; }

    /// <summary>
    /// Sounds played under a battle of each domain, one at random (see
    /// PathGameData.LocateAudioFiles).
    /// </summary>
    public List<string> ambientAirBattleSounds { get; protected set; } = new List<string>();
    public List<string> ambientLandBattleSounds { get; protected set; } = new List<string>();
    public List<string> ambientNavalBattleSounds { get; protected set; } = new List<string>();

    public Scenario()
    {
        currentTurn = 1;
        diceMaxValue = 9;
        airStackingLimit = 4;
        graphicsPath = "Graphics";
    }

    public string pathToScenarioGraphx(string file)
    {
        if (string.IsNullOrEmpty(file) || PathGameData.PathToCurrentScenario == null)
            return null;
        return Path.Combine(PathGameData.PathToCurrentScenario, graphicsPath, file);
    }

    public string pathToCardsGraphx(string file)
    {
        return pathToScenarioGraphx(file == null ? null : Path.Combine("Cards", file));
    }

    public string pathToEventsGraphx(string file)
    {
        return pathToScenarioGraphx(file == null ? null : Path.Combine("Events", file));
    }

    /// <summary>
    /// How many aircraft a side may stack in the region: the scenario's limit, or the region's own
    /// when it sets one.
    /// </summary>
    public int RegionAirStackingLimit(Region region)
    {
        if (region != null && region.airStackingLimit >= 0)
            return region.airStackingLimit;
        return airStackingLimit;
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["name"] = name;
        dict["currentTurn"] = currentTurn;
        return dict;
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        currentTurn = ParserUtil.GetInt32(parser, "currentTurn", currentTurn);
        if (fromSave)
            return true;

        tutorial = ParserUtil.GetBoolean(parser, "tutorial", tutorial);
        diceMaxValue = ParserUtil.GetInt32(parser, "diceMaxValue", diceMaxValue);
        airStackingLimit = ParserUtil.GetInt32(parser, "airStackingLimit", airStackingLimit);
        graphicsPath = ParserUtil.GetString(parser, "graphicsPath", graphicsPath);
        ambientAirBattleSounds = ParserUtil.GetStringList(parser, "ambientAirBattleSounds", ambientAirBattleSounds);
        ambientLandBattleSounds = ParserUtil.GetStringList(parser, "ambientLandBattleSounds", ambientLandBattleSounds);
        ambientNavalBattleSounds = ParserUtil.GetStringList(parser, "ambientNavalBattleSounds", ambientNavalBattleSounds);
        Dictionary<string, object> rules = ParserUtil.GetGeneric<Dictionary<string, object>>(parser, "rules");
        sRule_noLeaderLossPhase = ParserUtil.GetBoolean(rules, "noLeaderLossPhase", sRule_noLeaderLossPhase);
        sRule_fogOfWar = ParserUtil.GetBoolean(rules, "fogOfWar", sRule_fogOfWar);
        return true;
    }
}
