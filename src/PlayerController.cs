using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The players, in their order of play, and the one whose turn it is.
/// </summary>
public class PlayerController : CoreModelController<Player>
{
    protected int currentIndex;

    protected override string dataKey
    {
        get { return "players"; }
    }

    protected override Player create(Guid id)
    {
        return new Player(id);
    }

    public Player current
    {
        get { return this[currentIndex]; }
    }

    public void setCurrent(Player player)
    {
        int index = models.IndexOf(player);
        if (index >= 0)
            currentIndex = index;
    }

    /// <summary>
    /// The first player of the side.
    /// </summary>
    public Player with(NationSide side)
    {
        return side == null ? null : models.FirstOrDefault(p => p.nationSide == side);
    }

    /// <summary>
    /// The player after the given one; after the last, the first when wrapping, else null.
    /// </summary>
    public Player next(Player player, bool wrap)
    {
        int index = models.IndexOf(player);
        if (index < 0)
            return null;
        if (index + 1 < models.Count)
            return models[index + 1];
        return wrap ? models[0] : null;
    }

    public int orderOf(Player player)
    {
        return models.IndexOf(player);
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["currentPlayer"] = current == null ? null : current.id.ToString();
        return dict;
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        Player p = this[ParserUtil.GetGuid(parser, "currentPlayer", Guid.Empty)];
        if (p != null)
            setCurrent(p);
        return true;
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        foreach (Player p in models)
            p.updateIdModels(sc);
    }

    /// <summary>
    /// Each player takes the cards of its side in hand, and the rest of them as its deck.
    /// </summary>
    public override void finalizeLoading(ScenarioController sc)
    {
        foreach (Player p in models)
        {
            p.cardsInHand = sc.Cards.initialCardsFor(p.nationSide);
            p.deck = sc.Cards.initialDeckFor(p.nationSide);
        }
    }
}
