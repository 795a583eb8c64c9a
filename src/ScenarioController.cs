using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Loads and runs a scenario, and knows the scenarios shipped with the game. A scenario's data is
/// one dictionary: "scenario" holds the scenario itself, and each part reads its own key.
/// </summary>
public class ScenarioController
{
    /// <summary>
    /// Names of the shipped scenarios: each folder under the scenarios path holding a scenario file.
    /// </summary>
    public List<string> availableScenarios { get; private set; } = new List<string>();

    public Scenario Current { get; private set; }
    public NationSideController NationSides { get; private set; }
    public TerrainController Terrains { get; private set; }
    public UnitSetController UnitSets { get; private set; }
    public RegionController Regions { get; private set; }
    public UnitController Units { get; private set; }
    public StructureController Structures { get; private set; }
    public PlayerController Players { get; private set; }
    public PhaseController Phases { get; private set; }
    public CardController Cards { get; private set; }
    public ScenarioEventController Events { get; private set; }

    public event CommonDelegates.VoidDelegate OnCurrentPhaseChangedEvent;
    public event CommonDelegates.VoidDelegate OnTurnChangedEvent;

    public int CurrentTurn
    {
        get { return Current.currentTurn; }
    }

    public int DiceMaxValue
    {
        get { return Current.diceMaxValue; }
    }

    /// <summary>
    /// The parts, in the order they load.
    /// </summary>
    protected IEnumerable<CoreController> parts
    {
        get { return new CoreController[] { NationSides, Terrains, UnitSets, Regions, Units, Structures, Players, Phases, Cards, Events }; }
    }

    public void updateAvailableScenarios()
    {
        availableScenarios.Clear();
        if (!Directory.Exists(PathGameData.PathToScenarios))
            return;

        availableScenarios.AddRange(Directory.GetDirectories(PathGameData.PathToScenarios)
            .Where(d => File.Exists(Path.Combine(d, PathGameData.scenarioFileName)))
            .Select(d => Path.GetFileName(d))
            .OrderBy(n => n));
    }

    /// <summary>
    /// Loads the current scenario (the one PathGameData.Init named) from its file.
    /// </summary>
    public bool loadScenario()
    {
        string path = PathGameData.PathToCurrentScenarioFile;
        if (!SystemUtil.fileExists(path))
            return false;
        return fromDictionary(ParserUtil.parseJson(File.ReadAllText(path)), false);
    }

    /// <summary>
    /// Scenario data builds a new scenario; a save (fromSave) puts its state onto the loaded one.
    /// Both end with finalizeLoading, which deals the players' hands and decks.
    /// </summary>
    public bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (parser == null || (fromSave && Current == null))
            return false;

        if (!fromSave)
        {
            Current = new Scenario();
            NationSides = new NationSideController();
            Terrains = new TerrainController();
            UnitSets = new UnitSetController();
            Regions = new RegionController();
            Units = new UnitController();
            Structures = new StructureController();
            Players = new PlayerController();
            Phases = new PhaseController();
            Cards = new CardController();
            Events = new ScenarioEventController();
            // The parts of a scenario loaded before have stopped listening.
            OnCurrentPhaseChangedEvent = null;
            OnTurnChangedEvent = null;
        }

        Current.fromDictionary(ParserUtil.GetGeneric<Dictionary<string, object>>(parser, "scenario"), fromSave);
        foreach (CoreController part in parts)
            part.fromDictionary(parser, fromSave);
        foreach (CoreController part in parts)
            part.updateIdModels(this, fromSave);
        foreach (CoreController part in parts)
            part.finalizeLoading(this);
        if (!fromSave)
        {
            foreach (CoreController part in parts)
                part.init(this);
        }
        return true;
    }

    public Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["scenario"] = Current.toDictionary();
        foreach (CoreController part in parts)
        {
            foreach (KeyValuePair<string, object> kvp in part.toDictionary())
                dict[kvp.Key] = kvp.Value;
        }
        return dict;
    }

    public void raiseCurrentPhaseChanged()
    {
        if (OnCurrentPhaseChangedEvent != null)
            OnCurrentPhaseChangedEvent();
    }

    public void raiseTurnChanged()
    {
        if (OnTurnChangedEvent != null)
            OnTurnChangedEvent();
    }

    /// <summary>
    /// The player after the current one; see PlayerController.next.
    /// </summary>
    public Player nextPlayer(bool wrap)
    {
        return Players.next(Players.current, wrap);
    }

    /// <summary>
    /// True when the first player plays before the second in a turn.
    /// </summary>
    public bool playsBefore(Player first, Player second)
    {
        int a = Players.orderOf(first);
        int b = Players.orderOf(second);
        return a >= 0 && b >= 0 && a < b;
    }

    /// <summary>
    /// Every human player plays on this machine.
    /// </summary>
    public bool isLocalHuman(Player player)
    {
        return player != null && player.isHuman;
    }
}
