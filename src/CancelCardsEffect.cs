/*
 * Cancels cards as an event effect. Once parsed, the card list is relinked to the scenario's own
 * cards. Applying the effect deactivates each active card through its side's player and the
 * GameEventActivator, then calls the callback once.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Ends other cards in play: each canceled card that is active is deactivated by its owner.
/// </summary>
public class CancelCardsEffect : GameEventEffect
{
    public List<Card> canceledCards { get; protected set; }

    public CancelCardsEffect()
    {
        targetType = GameEventEffectTargetType.Card;
    }

    /// <summary>
    /// Only while one of the canceled cards is in play.
    /// </summary>
    public override bool canBeApplied(ScenarioController sc, BattleController bc, GameEventEffectTargetType previousTargetType, bool laterTurn = false, bool forced = false)
    {
        // False while the list is null, as it is before fromDictionary has run.
        return base.canBeApplied(sc, bc, previousTargetType, laterTurn, forced) && canceledCards != null && canceledCards.Any(c => c.isActive);
    }

    protected override void applyImpl(ScenarioController sc, BattleController bc, CommonDelegates.VoidDelegate callback)
    {
        // The active cards are collected first, so the set handled is fixed before any
        // deactivation runs. A side with no player skips the player step, but the event is still
        // deactivated.
        foreach (Card c in canceledCards.Where(c => c.isActive).ToList())
        {
            Player p = sc.Players.with(c.side);
            if (p != null)
                p.deactivateCard(c, c.discardMode == CardDiscardMode.DiscOneShot);
            MonoSingleton<GameEventActivator>.Instance.DeactivateEvent(c);
        }
        callback();
    }

    public override bool fromDictionary(Dictionary<string, object> parser)
    {
        if (!base.fromDictionary(parser))
            return false;
        // A missing key gives an empty list.
        canceledCards = Util.createModelListFromDict<Card>(parser, "canceledCards", new List<Card>());
        return true;
    }

    public override void updateIdModels(ScenarioController sc)
    {
        // Replaces each parsed card with the scenario's card of the same id and drops any whose
        // lookup yields null.
        canceledCards = canceledCards.Select(c => sc.Cards[c.id]).Where(c => c != null).ToList();
    }
}
