/*
 * Keeps a scenario's events in one array, reachable by position or Guid, plus per-side arrays that
 * updateIdModels builds. OnNewPhaseStarted stores a callback and battle and starts an asynchronous
 * chain through the GameEventActivator singleton. The chain checks active events, tests and
 * deactivates pending effects and applies new ones. It then activates the current player's
 * activable events one at a time, and the stored callback fires once when none remain. Phase and
 * turn change notifications reset each event and clear the stored battle. The event array is saved
 * and loaded under the "events" key.
 */
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

public class ScenarioEventController : CoreController
{
    /// <summary>
    /// Stays null until fromDictionary adds events, and reset puts it back to null; Count then
    /// reports 0, so the loops below do nothing.
    /// </summary>
    ScenarioEvent[] pEvents = null;
    CommonDelegates.VoidDelegate onNewPhaseProcessed = null;

    /// <summary>
    /// Built by updateIdModels from pEvents, keyed by each event's side; events with no side are
    /// left out.
    /// </summary>
    Dictionary<NationSide, ScenarioEvent[]> playerEvents = null;
    /// <summary>
    /// Front-first queue consumed by ProcessActivableEvents and rebuilt from scratch after every
    /// activation.
    /// </summary>
    List<ScenarioEvent> activableEvents = null;
    List<ScenarioEvent> eventsWithNewEffects = null;
    List<ScenarioEvent> deactivatedEvents = null;
    BattleController currentBattle = null;

    /// <summary>
    /// Counter behind NextEventNumber; fromDictionary raises it to the highest lastActivationOrder
    /// loaded, so new numbers continue after saved ones.
    /// </summary>
    int pNumberActivatedEvents = 0;

    public int Count
    {
        get
        {
            return (pEvents != null) ? pEvents.Length : 0;
        }
    }

    /// <summary>
    /// Phase and turn notifications are only subscribed when a controller is given; with null,
    /// OnPhaseChanged and OnTurnChanged are never wired up.
    /// </summary>
    public override void init(ScenarioController sc)
    {
        base.init(sc);

        if(sc != null)
        {
            sc.OnCurrentPhaseChangedEvent += OnPhaseChanged;
            sc.OnTurnChangedEvent += OnTurnChanged;
        }
    }

    public override void reset()
    {
        pEvents = null;
    }

    protected bool Contains(ScenarioEvent evt)
    {
        if (evt == null || Count == 0)
            return false;

        int n = Count;
        for (int i = 0; i < n; i++)
        {
            if (pEvents[i] == evt)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Positional access that throws ArgumentOutOfRangeException outside 0..Count-1; unlike the
    /// Guid lookup it can return a null entry.
    /// </summary>
    public ScenarioEvent this[int index]
    {
        get
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException("index");

            return pEvents[index];
        }
    }

    /// <summary>
    /// Linear search that skips null entries and returns null when nothing matches or the array is
    /// empty.
    /// </summary>
    public ScenarioEvent this[Guid id]
    {
        get
        {
            ScenarioEvent evt;
            int n = Count;

            for (int i = 0; i < n; i++)
            {
                evt = pEvents[i];
                if (evt == null)
                    continue;

                if (evt.id == id)
                    return evt;
            }

            return null;
        }
    }

    public ScenarioEvent[] toArray
    {
        get
        {
            return pEvents.ToArray();
        }
    }

    /// <summary>
    /// Returns the first event whose getEffect finds the id, passing that effect out; both the
    /// result and effect are null when no event has it.
    /// </summary>
    public ScenarioEvent EventWithEffectId(Guid effectId, out GameEventEffect effect)
    {
        ScenarioEvent evt;
        int n = Count;

        for (int i = 0; i < n; i++)
        {
            evt = pEvents[i];
            if (evt == null)
                continue;

            GameEventEffect eft = evt.getEffect(effectId);
            if(eft != null)
            {
                effect = eft;
                return evt;
            }
        }

        effect = null;
        return null;
    }

    public ScenarioEvent EventWithEffect(GameEventEffect effect)
    {
        if (effect == null)
            return null;

        return EventWithEffectId(effect.id, out _);
    }

    /// <summary>
    /// Returns a new list on every call, empty when no event has an effect of that type.
    /// </summary>
    public List<ScenarioEvent> EventsWithEffect(GameEventEffectType type, bool onlyActive)
    {
        List<ScenarioEvent> returned = new List<ScenarioEvent>();

        ScenarioEvent evt;
        int n = Count;
        for (int i = 0; i < n; i++)
        {
            evt = pEvents[i];
            if (evt == null)
                continue;

            if (evt.hasEffect(type, onlyActive))
                returned.Add(evt);
        }

        return returned;
    }

    /// <summary>
    /// Increments before returning, so with the counter at 0 the first number handed out is 1.
    /// </summary>
    public int NextEventNumber()
    {
        pNumberActivatedEvents++;
        return pNumberActivatedEvents;
    }

    /// <summary>
    /// Only BeginTurn, DrawCard and Summary phases count; every other phase returns 0. An event
    /// counts when it is listed, has a side other than the current one and has play turns. Its
    /// first play must be in the previous or current turn. Example with current turn 5: a first
    /// play in turn 3 is skipped, and one in turn 5 counts. One in turn 4 counts unless playsBefore
    /// reports that its player plays before the current player.
    /// </summary>
    public int CountMissedEvents()
    {
        int n = Count;
        int returned = 0;

        ScenarioEvent evt;
        int i;

        GamePhaseType phaseType = GM.currentPhase.type;

        switch(phaseType)
        {
            case GamePhaseType.BeginTurn:
            case GamePhaseType.DrawCard:
            case GamePhaseType.Summary:
                {
                    for (i = 0; i < n; i++)
                    {
                        evt = this[i];

                        if (evt.notListed || evt.side == null || evt.side == GM.currentSide || ListUtil.isNullOrEmpty(evt.playTurns))
                            continue;

                        int eventTurn = evt.playTurns[0];
                        if (eventTurn < GM.currentScenario.currentTurn - 1)
                            continue;

                        Player eventPlayer = evt.playTurnsCurrentPlayer[0];
                        if (eventTurn == GM.currentScenario.currentTurn - 1 && GM.sc.playsBefore(eventPlayer, GM.currentPlayer))
                            continue;

                        returned++;
                    }

                    return returned;
                }
        }

        return 0;
    }

    //Restart events activation process
    protected void OnPhaseChanged()
    {
        for (int i = 0, n = Count; i < n; i++)
            this[i].onPhaseChanged();

        currentBattle = null;
    }


    //Restart events activation process
    protected void OnTurnChanged()
    {
        for (int i = 0, n = Count; i < n; i++)
            this[i].onTurnChanged();

        currentBattle = null;
    }

    /// <summary>
    /// Overwrites any callback still pending. It is invoked once, from OnNewPhaseProcessed, when
    /// the whole chain finishes.
    /// </summary>
    public void OnNewPhaseStarted(CommonDelegates.VoidDelegate callback, BattleController bc)
    {
        onNewPhaseProcessed = callback;
        currentBattle = bc;
        ProcessActiveEvents();
    }

    /// <summary>
    /// First step of the chain. GetActiveEvents returns a new list, so DeactivateEvent inside the
    /// loop does not alter the list being walked. staysActive fills the two effect lists by ref,
    /// and they stay null if nothing is added. The activator then receives them.
    /// </summary>
    public void ProcessActiveEvents()
    {
        eventsWithNewEffects = new List<ScenarioEvent>();

        int turn = GM.currentScenario.currentTurn;

        List<ScenarioEvent> activeEvents = GetActiveEvents();

        List<GameEventEffect> deactivatedEffects = null;
        List<GameEventEffect> testEffects = null;

        GamePhaseType pType = GM.phases.currentPhaseType;

        //Check active events
        ScenarioEvent evt;
        for (int i = activeEvents.Count-1; i >= 0; i--)
        {
            evt = activeEvents[i];
            if (evt == null || !evt.isActive)
                continue;

            // Events already played this turn during the current phase type are not re-checked.
            if (evt.lastPlayTurn == turn && evt.phaseLastPlayed == pType)
                continue;

            if(!evt.staysActive(GM.sc, currentBattle, ref deactivatedEffects, ref testEffects))
            {
                MonoSingleton<GameEventActivator>.Instance.DeactivateEvent(evt);
                continue;
            }

            if (evt.hasEffectsToApply(GM.sc, currentBattle))
                eventsWithNewEffects.Add(evt);
        }

        MonoSingleton<GameEventActivator>.Instance.AddEffectsToDeactivate(deactivatedEffects);
        MonoSingleton<GameEventActivator>.Instance.AddEffectsToTest(testEffects);
        MonoSingleton<GameEventActivator>.Instance.SetEventsWithNewEffects(ListUtil.CastList<ScenarioEvent, AbstractGameEvent>(eventsWithNewEffects));

        //Test effects with requirement related to effects
        if (MonoSingleton<GameEventActivator>.Instance.hasEffectsToTest)
        {
            // The continuation resumes at OnAllEffectsTested once testing completes; the return
            // keeps the chain from running twice.
            MonoSingleton<GameEventActivator>.Instance.TestEffectsContinuation(OnAllEffectsTested);
            return;
        }
        else
            OnAllEffectsTested();

    }

    /// <summary>
    /// Second step: deactivation results go to the feedback manager, which continues at
    /// OnAllEffectsDeactivated; with nothing to deactivate it continues directly.
    /// </summary>
    protected void OnAllEffectsTested()
    {
        if (MonoSingleton<GameEventActivator>.Instance.hasEffectsToDeactivate)
        {
            MonoSingleton<GEEFeedbackManager>.Instance.ApplyFeedbackList(
                MonoSingleton<GameEventActivator>.Instance.DeactivateEffects(GM.sc, currentBattle),
                OnAllEffectsDeactivated);
        }
        else
            OnAllEffectsDeactivated();
    }

    /// <summary>
    /// Third step: the activator calls back with whether new effects were applied; when there are
    /// none, false is passed directly.
    /// </summary>
    protected void OnAllEffectsDeactivated()
    {
        if (MonoSingleton<GameEventActivator>.Instance.hasNewEffectForActiveEvents)
        {
            MonoSingleton<GameEventActivator>.Instance.ApplyNewEffectsForActiveEvents(OnActiveEventsProcessed);
        }
        else
        {
            OnActiveEventsProcessed(false);
        }
    }

    /// <summary>
    /// The applied flag is not used here; the next step always rebuilds the activable queue for the
    /// current player and phase and starts consuming it.
    /// </summary>
    protected void OnActiveEventsProcessed(bool newEffectsApplied)
    {
        UpdateActivableEvents(GM.currentPlayer, currentBattle, GM.currentPhase.type);

        ProcessActivableEvents();
    }

    /// <summary>
    /// Takes the highest-priority event from the front and stamps it with the turn, a fresh
    /// activation number, the phase and the player before activation. OnEventActivated then
    /// continues the loop. An empty queue ends the chain.
    /// </summary>
    protected void ProcessActivableEvents()
    {
        if (ListUtil.isNotEmpty(activableEvents))
        {
            ScenarioEvent evt = activableEvents[0];
            activableEvents.RemoveAt(0);

            evt.init(true, GM.currentScenario.currentTurn, NextEventNumber(), GM.currentPhase.type, GM.currentPlayer);
            MonoSingleton<GameEventActivator>.Instance.ActivateEvent(evt, currentBattle, OnEventActivated);
        }
        else
        {
            OnNewPhaseProcessed();
        }
    }

    protected void OnEventActivated(AbstractGameEvent evt)
    {
        // A null or non-scenario event returns here without rebuilding the queue, so the chain
        // stops and the stored callback does not fire from this path.
        if (evt == null || (!(evt is ScenarioEvent)))
            return;

        UpdateActivableEvents(GM.currentPlayer, currentBattle, GM.currentPhase.type);

        ProcessActivableEvents();
    }

    /// <summary>
    /// Always replaces activableEvents, leaving it empty on the early returns for a missing
    /// controller, a missing player, phase None or a side with no events. Events that are already
    /// active are skipped. Non-recurrent events that already have play orders are skipped too. The
    /// rest must pass updatePlayableState. It returns true when at least one event was queued.
    /// </summary>
    public bool UpdateActivableEvents(Player player, BattleController bc, GamePhaseType phaseType)
    {
        ScenarioController sc = GM.sc;

        activableEvents = new List<ScenarioEvent>();

        if (sc == null || player == null || phaseType == GamePhaseType.None)
            return false;

        bool activableFound = false;

        BattleController usedBC = null;
        // In a battle phase without a given controller, one is built from the last battle region
        // and assaulted fortress. In other phases usedBC stays null.
        if (phaseType == GamePhaseType.Battle)
        {
            if (bc == null)
            {
                BattleController.TryCreateBattleController(sc.Regions.lastBattleRegion, GM.currentSide, out usedBC, sc.Regions.lastAssaultedFortress);
            }
            else
            {
                usedBC = bc;
            }
        }

        ScenarioEvent[] events = EventsForPlayer(player);

        if (ListUtil.isNullOrEmpty(events))
            return false;

        ScenarioEvent e;
        for (int i = 0; i < events.Length; i++)
        {
            e = events[i];

            if (e.isActive)
                continue;

            if (!e.recurrent && ListUtil.isNotEmpty(e.playOrders))
                continue;

            if (!e.updatePlayableState(sc, usedBC, phaseType, true))
                continue;

            activableFound = true;

            activableEvents.Add(e);
        }

        // OrderByDescending is a stable sort, so priorities 2, 5, 2 become 5, 2, 2 with the two 2s
        // kept in side-array order.
        activableEvents = activableEvents.OrderByDescending(ev => ev.aiPriority).ToList();
        return activableFound;
    }

    protected void OnNewPhaseProcessed()
    {
        if(onNewPhaseProcessed != null)
        {
            // The field is cleared before the call, so a callback that starts a new phase keeps
            // its own new callback, and the old one fires only once.
            CommonDelegates.VoidDelegate callback = onNewPhaseProcessed;
            onNewPhaseProcessed = null;
            callback();
        }
    }

    /// <summary>
    /// Returns null for a null player, an unbuilt or empty map, or a side with no events; it
    /// returns the stored array itself, not a copy.
    /// </summary>
    public ScenarioEvent[] EventsForPlayer(Player p)
    {
        if (p == null)
            return null;

        if (DictionaryUtil.isNullOrEmpty(playerEvents))
            return null;

        if (!playerEvents.ContainsKey(p.nationSide))
            return null;

        return playerEvents[p.nationSide];
    }

    public List<ScenarioEvent> GetActiveEvents()
    {
        List<ScenarioEvent> returned = new List<ScenarioEvent>();

        ScenarioEvent evt;
        int n = Count;
        for (int i = 0; i < n; i++)
        {
            evt = this[i];
            if (evt.isActive)
                returned.Add(evt);
        }

        return returned;
    }

    /// <summary>
    /// Includes events that are active now or have been played in some turn, since lastPlayTurn
    /// above 0 marks a past play.
    /// </summary>
    public List<ScenarioEvent> GetActivatedEvents()
    {
        List<ScenarioEvent> returned = new List<ScenarioEvent>();

        ScenarioEvent evt;
        int n = Count;
        for (int i = 0; i < n; i++)
        {
            evt = this[i];
            if (evt.isActive || evt.lastPlayTurn > 0)
                returned.Add(evt);
        }

        return returned;
    }

    #region saving

    /// <summary>
    /// Each event writes its own dictionary, in array order, into a list under "events".
    /// </summary>
    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> returned = new Dictionary<string, object>();

        List<object> lst = new List<object>();
        for (int i = 0, n = Count; i < n; i++)
            lst.Add(pEvents[i].toDictionary());

        returned["events"] = lst;

        lst = null;

        return returned;
    }

    /// <summary>
    /// Returns false for a null parser or a missing "events" key. Entries with an empty or repeated
    /// Guid are skipped. Known events are updated in place. Unknown ids are ignored when loading a
    /// save; otherwise a new event is created and appended after the existing ones.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (parser == null)
            return false;

        List<object> data = null;
        if(parser.ContainsKey("events"))
        {
            data = parser["events"] as List<object>;
        }
        else
        {
            return false;
        }

        ScenarioEvent evt = null;

        Guid id;
        List<Guid> idList = new List<Guid>();

        List<ScenarioEvent> eventsToAdd = new List<ScenarioEvent>();

        bool isNew;
        foreach (Dictionary<string, object> d in data)
        {
            isNew = false;
            id = CoreModel.idFromDictionary(d);
            if (id == Guid.Empty || idList.Contains(id))
                continue;
            idList.Add(id);

            evt = this[id];
            if (evt == null)
            {
                if (fromSave)
                    continue;

                isNew = true;
                evt = new ScenarioEvent(id);
            }

            evt.fromDictionary(d, fromSave);

            if (isNew)
            {
                eventsToAdd.Add(evt);
            }

            // Keeps the activation counter at least as high as any loaded event's order, so
            // NextEventNumber cannot hand out a number already used.
            if (evt.lastActivationOrder > pNumberActivatedEvents)
                pNumberActivatedEvents = evt.lastActivationOrder;
        }

        if(eventsToAdd.Count > 0)
        {
            if (pEvents.IsNullOrEmpty())
                pEvents = eventsToAdd.ToArray();
            else
                pEvents = pEvents.Concat(eventsToAdd).ToArray();
        }

        data = null;
        evt = null;

        return true;
    }

    #endregion

    /// <summary>
    /// Called when loading a scenario, to replace the id-models by the actual models in the models
    /// </summary>
    /// <param name="sc"></param>
    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        // Rebuilds playerEvents from scratch on each call. Every event resolves its own id
        // references, even one with no side that is then left out of the grouping. Each side's
        // array keeps pEvents order.
        int n = Count;

        playerEvents = new Dictionary<NationSide, ScenarioEvent[]>();

        Dictionary<NationSide, List<ScenarioEvent>> lists = new Dictionary<NationSide, List<ScenarioEvent>>();

        ScenarioEvent e;
        for (int i=0; i<n;i++)
        {
            e = pEvents[i];
            e.updateIdModels(sc);

            if (e.side == null)
                continue;

            if (!lists.ContainsKey(e.side))
                lists[e.side] = new List<ScenarioEvent>();

            lists[e.side].Add(e);
        }


        foreach (var kvp in lists)
            playerEvents[kvp.Key] = kvp.Value.ToArray();
    }
}
