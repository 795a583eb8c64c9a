using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The scenario's phases in their order. Each player plays every active phase in turn; after the
/// last player the turn count goes up.
/// </summary>
public class PhaseController : CoreController
{
    protected readonly List<Phase> phases = new List<Phase>();
    protected ScenarioController sc;
    protected bool scenePushed;

    public Phase current { get; protected set; }

    public GamePhaseType currentPhaseType
    {
        get { return current == null ? GamePhaseType.None : current.type; }
    }

    public int count
    {
        get { return phases.Count; }
    }

    public Phase this[int index]
    {
        get { return index < 0 || index >= phases.Count ? null : phases[index]; }
    }

    public Phase getPhase(GamePhaseType type)
    {
        return phases.FirstOrDefault(p => p.type == type);
    }

    /// <summary>
    /// The phase class of each type; null for a type this game has no phase for.
    /// </summary>
    public static Phase create(GamePhaseType type)
    {
        switch (type)
        {
            case GamePhaseType.LandMovement:
            case GamePhaseType.NavalMovement:
            case GamePhaseType.AerialMovement:
            case GamePhaseType.AerialDefenseMovement:
                return new ControllableMovementPhase(type);
            case GamePhaseType.AerialBackMovement:
                return new PhaseAerialBackMovement();
            case GamePhaseType.AerialBombing:
                return new PhaseAerialBombing();
            case GamePhaseType.Battle:
                return new PhaseBattle();
            case GamePhaseType.BattleAerialDetails:
                return new PhaseAerialBattleDetails();
            default:
                return null;
        }
    }

    public override void init(ScenarioController sc)
    {
        this.sc = sc;
    }

    /// <summary>
    /// Starts the first active phase of the current player, from the current phase on.
    /// </summary>
    public void startFirstPhase()
    {
        Phase from = current;
        current = null;
        startNextActive(from == null ? 0 : phases.IndexOf(from));
    }

    /// <summary>
    /// Ends the current phase and starts the next active one.
    /// </summary>
    public void startNextPhase()
    {
        Phase ended = current;
        if (ended != null)
        {
            // The cards played in the phase that ends may end with it.
            foreach (Player p in sc.Players.toArray)
                sc.Cards.updateActiveCardsForNextPhase(sc.Cards.cardsPlayed(p.nationSide, sc.CurrentTurn, ended.type, true, true), sc, null);
            ended.endExecute(sc);
            ended.endExecute(GSM.map);
            if (scenePushed)
            {
                scenePushed = false;
                MonoSingleton<GlobalManager>.Instance.sceneLoader.popScene();
            }
        }
        startNextActive(ended == null ? 0 : phases.IndexOf(ended) + 1);
    }

    protected void startNextActive(int index)
    {
        // Past the last phase the next player plays, past the last player the next turn starts.
        // A whole round of every player and phase without an active one stops the search.
        for (int tries = (phases.Count + 1) * (sc.Players.count + 1); tries > 0; tries--)
        {
            if (index >= phases.Count)
            {
                index = 0;
                Player next = sc.nextPlayer(false);
                if (next == null)
                {
                    sc.Current.currentTurn++;
                    sc.Players.setCurrent(sc.Players[0]);
                    sc.raiseTurnChanged();
                }
                else
                {
                    sc.Players.setCurrent(next);
                }
                continue;
            }
            if (phases[index].isActive(sc))
            {
                start(phases[index]);
                return;
            }
            index++;
        }
        current = null;
    }

    protected void start(Phase phase)
    {
        current = phase;
        phase.onAutoPass = () =>
        {
            // A late call from a phase that has already ended passes nothing.
            if (current == phase)
                startNextPhase();
        };
        sc.raiseCurrentPhaseChanged();

        // The active cards are kept or ended and the scenario events processed before the phase
        // itself goes on.
        CardDeck cardsWithNewEffects, deactivatedCards;
        sc.Cards.updateActiveCards(sc, null, out cardsWithNewEffects, out deactivatedCards);
        foreach (Card c in cardsWithNewEffects)
            sc.Cards.addToRecentlyActive(c);
        MonoSingleton<GameEventActivator>.Instance.SetEventsWithNewEffects(ListUtil.CastList<Card, AbstractGameEvent>(cardsWithNewEffects.ToList()));
        sc.Events.OnNewPhaseStarted(() =>
        {
            if (current == phase)
                execute(phase);
        }, null);
    }

    protected void execute(Phase phase)
    {
        sc.Cards.updatePlayableCards(sc.Players.current, sc, null, phase.type);
        if (GSM.guiCards != null)
            GSM.guiCards.showPlayerCards();
        phase.earlyInit(sc);
        phase.initialize(sc);
        if (!string.IsNullOrEmpty(phase.initSceneName) && !phase.cancelInitScene && MonoSingleton<GlobalManager>.Instance != null)
        {
            scenePushed = true;
            MonoSingleton<GlobalManager>.Instance.sceneLoader.pushScene(phase.initSceneName);
        }

        Map map = GSM.map;
        phase.applyMapModification(map);
        if (current != phase)
            return;

        if (sc.Players.current.isComputer)
        {
            phase.executeAI(sc, map);
            if (current == phase && GM.gameScene != null)
                GM.gameScene.passComputerPhase(phase);
        }
        else
        {
            phase.execute(sc);
        }
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["phases"] = phases.Select(p => (object)p.toDictionary()).ToList();
        dict["currentPhase"] = phases.IndexOf(current);
        return dict;
    }

    /// <summary>
    /// Scenario data makes the phases by their type; a save updates them in their order.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        List<object> data = ParserUtil.GetGeneric<List<object>>(parser, "phases");
        if (data == null)
            return false;

        List<Dictionary<string, object>> dicts = data.OfType<Dictionary<string, object>>().ToList();
        for (int i = 0; i < dicts.Count; i++)
        {
            Phase phase;
            if (fromSave)
            {
                phase = this[i];
            }
            else
            {
                phase = create(EnumTypes.str2EnumType(ParserUtil.GetString(dicts[i], "type"), GamePhaseType.None));
                if (phase != null)
                    phases.Add(phase);
            }
            if (phase != null)
                phase.fromDictionary(dicts[i], fromSave);
        }
        if (fromSave)
            current = this[ParserUtil.GetInt32(parser, "currentPhase", phases.IndexOf(current))];
        return true;
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        foreach (Phase p in phases)
            p.updateIdModels(sc);
    }
}
