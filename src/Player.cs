using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One who plays a side, in person or by the computer.
/// </summary>
public class Player : CoreModel
{
    public PlayerType playerType { get; set; }
    public NationSide nationSide { get; set; }

    public CardDeck cardsInHand { get; set; } = new CardDeck();
    public CardDeck deck { get; set; } = new CardDeck();

    public bool hasPlayableCards
    {
        get { return cardsInHand.Any(c => c.isPlayable); }
    }

    /// <summary>
    /// A card of the player's that ends goes back to the deck, or out of the game.
    /// </summary>
    public void deactivateCard(Card card, bool removeFromGame)
    {
        if (card == null)
            return;
        cardsInHand.removeCard(card);
        card.inHand = false;
        if (removeFromGame)
        {
            card.isRemovedFromGame = true;
            deck.removeCard(card);
        }
        else if (!deck.contains(card))
        {
            deck.addCard(card);
        }
    }

    /// <summary>
    /// Plays a playable card of the hand: it leaves the hand, no longer playable, is activated and
    /// its effects are applied one after another; a computer player's card that cancels it is
    /// played at once, then the callback runs. False when the card can't be played.
    /// </summary>
    public bool playCard(Card card, BattleController bc, Action<AbstractGameEvent> callback)
    {
        if (card == null || !cardsInHand.contains(card) || !card.isPlayable)
            return false;
        cardsInHand.removeCard(card);
        card.init(true, GM.sc.CurrentTurn, GM.cards.nextPlayOrder(), GM.phases.currentPhaseType, this);
        card.setPlayableState(false);
        GM.cards.addToRecentlyActive(card);
        MonoSingleton<GameEventActivator>.Instance.ActivateEvent(card, bc, e =>
        {
            Card cancelling = GM.cards.getCancellingCard(this, card, bc);
            Player canceller = cancelling == null ? null : GM.sc.Players.with(cancelling.side);
            if (canceller == null || !canceller.isComputer || !canceller.playCard(cancelling, bc, c => callback?.Invoke(e)))
                callback?.Invoke(e);
        });
        return true;
    }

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
