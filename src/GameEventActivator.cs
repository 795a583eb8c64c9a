using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Applies the effects of cards and events, one after another, and ends them. At a phase start it
/// gathers the effects to end, to test and the events with effects now due, then runs them.
/// </summary>
public class GameEventActivator : MonoSingleton<GameEventActivator>
{
    private readonly List<GameEventEffect> effectsToDeactivate = new List<GameEventEffect>();
    private readonly List<GameEventEffect> effectsToTest = new List<GameEventEffect>();
    private readonly List<AbstractGameEvent> eventsWithNewEffects = new List<AbstractGameEvent>();

    public bool hasEffectsToDeactivate
    {
        get { return effectsToDeactivate.Count > 0; }
    }

    public bool hasEffectsToTest
    {
        get { return effectsToTest.Count > 0; }
    }

    public bool hasNewEffectForActiveEvents
    {
        get { return eventsWithNewEffects.Count > 0; }
    }

    /// <summary>
    /// Applies the event's due effects one after another (getNextEffect), then calls back with it.
    /// The event must have been played (init) first.
    /// </summary>
    public void ActivateEvent(AbstractGameEvent evt, BattleController bc, Action<AbstractGameEvent> callback)
    {
        GameEventEffect effect = evt.getNextEffect(GM.sc, bc);
        if (effect == null)
        {
            if (callback != null)
                callback(evt);
            return;
        }
        effect.apply(GM.sc, bc, () => ActivateEvent(evt, bc, callback));
    }

    /// <summary>
    /// Ends the event: its effects in force are taken back.
    /// </summary>
    public void DeactivateEvent(AbstractGameEvent evt)
    {
        foreach (GameEventEffect effect in evt.deactivate())
            effect.deactivate(GM.sc, null);
    }

    public void AddEffectsToDeactivate(List<GameEventEffect> effects)
    {
        if (effects != null)
            effectsToDeactivate.AddRange(effects.Where(e => !effectsToDeactivate.Contains(e)));
    }

    /// <summary>
    /// Ends the effects gathered, and gives them for feedback.
    /// </summary>
    public List<GameEventEffect> DeactivateEffects(ScenarioController sc, BattleController bc)
    {
        List<GameEventEffect> ended = new List<GameEventEffect>(effectsToDeactivate);
        effectsToDeactivate.Clear();
        foreach (GameEventEffect effect in ended)
            effect.deactivate(sc, bc);
        return ended;
    }

    public void AddEffectsToTest(List<GameEventEffect> effects)
    {
        if (effects != null)
            effectsToTest.AddRange(effects.Where(e => !effectsToTest.Contains(e)));
    }

    /// <summary>
    /// Rolls the dice for each effect to test: above its continuation roll, it is to end.
    /// </summary>
    public void TestEffectsContinuation(CommonDelegates.VoidDelegate callback)
    {
        foreach (GameEventEffect effect in effectsToTest)
        {
            if (SystemUtil.randomRange(0, GM.sc.DiceMaxValue) > effect.continuationRoll)
                AddEffectsToDeactivate(new List<GameEventEffect> { effect });
        }
        effectsToTest.Clear();
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Adds the active events whose delayed effects are now due.
    /// </summary>
    public void SetEventsWithNewEffects(List<AbstractGameEvent> events)
    {
        if (events != null)
            eventsWithNewEffects.AddRange(events.Where(e => !eventsWithNewEffects.Contains(e)));
    }

    /// <summary>
    /// Applies the due effects of those events, one event after another, then calls back.
    /// </summary>
    public void ApplyNewEffectsForActiveEvents(Action<bool> callback)
    {
        if (eventsWithNewEffects.Count == 0)
        {
            callback(true);
            return;
        }
        AbstractGameEvent evt = eventsWithNewEffects[0];
        eventsWithNewEffects.RemoveAt(0);
        evt.init(false, GM.sc.CurrentTurn, evt.lastActivationOrder, GM.phases.currentPhaseType, GM.currentPlayer);
        ActivateEvent(evt, null, e => ApplyNewEffectsForActiveEvents(callback));
    }
}
