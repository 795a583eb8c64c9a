using System;
using System.Collections.Generic;
using System.Linq;
using CardsAnim;
using UnityEngine;

/// <summary>
/// The cards on the game scene's screen: the human player's hand over its background, and its side's
/// cards in play in a row by the play zone.
/// </summary>
public class GUICards : MonoBehaviour
{
    public CardsHand hand;
    public GameObject handBackground;

    /// <summary>
    /// Screen distance between two cards in play, and their scale.
    /// </summary>
    public float activeCardsSpacing = 120f;
    public float activeCardsScale = 0.6f;

    protected readonly Dictionary<Card, CardView> views = new Dictionary<Card, CardView>();
    protected Action<Card> onCardChosen;

    /// <summary>
    /// Shows the cards as they stand: the human player's hand in play mode, its playable cards
    /// lit, and its side's active cards in their row; the views of the other cards go.
    /// </summary>
    public void showPlayerCards()
    {
        Player p = humanPlayer;
        List<Card> inHand = p == null ? new List<Card>() : p.cardsInHand.ToList();
        List<Card> active = p == null ? new List<Card>() : GM.cards.activeCards.Where(c => c.side == p.nationSide).ToList();
        Vector3 pos, scale;
        Quaternion rot;
        hand.Placer.getPlayZonePosition(out pos, out scale, out rot);
        foreach (Card c in views.Keys.Where(c => !inHand.Contains(c) && !active.Contains(c)).ToList())
        {
            views[c].moveAndDestroy(pos, Vector3.zero, rot);
            views.Remove(c);
        }

        onCardChosen = null;
        hand.play(inHand.Select(viewFor).ToList(), view => playCard(p, cardOf(view)));
        for (int i = 0; i < active.Count; i++)
        {
            CardView view = viewFor(active[i]);
            hand.removeCard(view);
            view.setDestination(pos + new Vector3((i + 1) * activeCardsSpacing, 0, 0), Vector3.one * activeCardsScale, rot, true);
        }
    }

    /// <summary>
    /// The only human player; the hand is not shown during a computer player's turn, but in its
    /// battles.
    /// </summary>
    protected Player humanPlayer
    {
        get
        {
            Player p = GM.currentPlayer;
            if (battle != null)
                p = GM.sc.isLocalHuman(battle.attacker) ? battle.attacker : battle.defender;
            return p != null && GM.sc.isLocalHuman(p) ? p : null;
        }
    }

    protected CardView viewFor(Card card)
    {
        CardView view;
        if (!views.TryGetValue(card, out view))
        {
            view = hand.createCard(card.name);
            views[card] = view;
        }
        view.setNotifier(!card.isPlayable ? (card.side != null && card.side.GetModifiers().hasEffect(ModificatorEffectType.ForbidCardPlay) ? CardNotifierState.FORBIDDEN : CardNotifierState.DEFAULT)
            : card.playedUponDrawRule ? CardNotifierState.PLAYABLE_FORCED : CardNotifierState.HIGHLIGHTED);
        return view;
    }

    protected Card cardOf(CardView view)
    {
        return views.FirstOrDefault(kv => kv.Value == view).Key;
    }

    /// <summary>
    /// A card played from the hand: in a battle it is the choice offered, otherwise it is played
    /// at once, and the hand is shown again with the player's cards now playable.
    /// </summary>
    protected void playCard(Player p, Card card)
    {
        if (onCardChosen != null)
        {
            Action<Card> chosen = onCardChosen;
            onCardChosen = null;
            chosen(card);
            return;
        }
        if (!p.playCard(card, battle, e =>
        {
            GM.cards.updatePlayableCards(p, GM.sc, battle, GM.phases.currentPhaseType);
            showPlayerCards();
        }))
            showPlayerCards();
    }

    /// <summary>
    /// The human passes the battle cards offered.
    /// </summary>
    public void passBattleCards()
    {
        if (onCardChosen != null)
            playCard(null, null);
    }

    public void showPlayerHandBackground(bool show)
    {
        handBackground.SetActive(show);
    }

    public void foldPlayerHand()
    {
        hand.hideHand();
    }

    public void shakeRecentlyActiveCards()
    {
        shakeRecentlyActiveCards(null);
    }

    /// <summary>
    /// Shakes the cards that the game holds as recently active when it is called, which then are
    /// no longer; the callback runs once, when the last shake ends, or at once when there is none.
    /// </summary>
    public void shakeRecentlyActiveCards(CommonDelegates.VoidDelegate callback)
    {
        List<CardView> shaken = GM.cards.recentlyActiveCards.Where(views.ContainsKey).Select(c => views[c]).ToList();
        GM.cards.clearRecentlyActive();
        int shaking = shaken.Count;
        if (shaking == 0)
        {
            if (callback != null)
                callback();
            return;
        }

        foreach (CardView card in shaken)
        {
            card.shake(() =>
            {
                shaking--;
                if (shaking == 0 && callback != null)
                    callback();
            });
        }
    }

    #region BATTLE

    /// <summary>
    /// Where the battle's cards are played, and where each side's are shown.
    /// </summary>
    public RectTransform battlePlayAnchor { get; private set; }
    public RectTransform battleAttackerAnchor { get; private set; }
    public RectTransform battleDefenderAnchor { get; private set; }

    private BattleController battle;
    private Action<Card> onBattleCardPlayed;

    /// <summary>
    /// The cards serve the battle until onBattleOver: played at the play anchor, each side's by
    /// its anchor, and onCardPlayed runs once a card's effects are applied.
    /// </summary>
    public void configureForBattle(BattleController bc, RectTransform playAnchor, RectTransform attackerAnchor, RectTransform defenderAnchor, Action<Card> onCardPlayed)
    {
        battle = bc;
        battlePlayAnchor = playAnchor;
        battleAttackerAnchor = attackerAnchor;
        battleDefenderAnchor = defenderAnchor;
        onBattleCardPlayed = onCardPlayed;
    }

    /// <summary>
    /// The side's player plays a card of its hand in the round, then onDone: the computer the card
    /// it chose (cardAI), a human the one it picks among its playable cards.
    /// </summary>
    public void playBattleCards(BattleRole role, CommonDelegates.VoidDelegate onDone, Card cardAI)
    {
        Player p = battlePlayer(role);
        if (p != null && GM.sc.isLocalHuman(p))
            offerCards(p, onDone);
        else
            playBattleCard(p, cardAI, onDone);
    }

    /// <summary>
    /// The side's player plays a pursuit card, then onDone: the computer its choice, a human the one
    /// it picks.
    /// </summary>
    public void playPursuitCards(BattleRole role, CommonDelegates.VoidDelegate onDone)
    {
        Player p = battlePlayer(role);
        if (p != null && GM.sc.isLocalHuman(p))
            offerCards(p, onDone);
        else
            playBattleCard(p, battle == null ? null : battle.getNextPlayedCardAI(this, role), onDone);
    }

    /// <summary>
    /// The battle is over: the cards leave it, then onDone.
    /// </summary>
    public void onBattleOver(CommonDelegates.VoidDelegate onDone)
    {
        configureForBattle(null, null, null, null, null);
        showPlayerCards();
        if (onDone != null)
            onDone();
    }

    /// <summary>
    /// The cards in play are checked against the battle as it is now: those whose effects end are
    /// deactivated and those with new effects become recently active; then onDone, when given.
    /// </summary>
    public void updateActiveCards(CommonDelegates.VoidDelegate onDone)
    {
        CardDeck withNewEffects, deactivated;
        GM.cards.updateActiveCards(GM.sc, battle, out withNewEffects, out deactivated);
        foreach (Card c in withNewEffects)
            GM.cards.addToRecentlyActive(c);
        if (onDone != null)
            onDone();
    }

    private Player battlePlayer(BattleRole role)
    {
        return battle == null ? null : role == BattleRole.Attacker ? battle.attacker : role == BattleRole.Defender ? battle.defender : null;
    }

    /// <summary>
    /// The hand shows only the playable cards; the one played, or none when the human passes, is
    /// played in the battle.
    /// </summary>
    private void offerCards(Player p, CommonDelegates.VoidDelegate onDone)
    {
        List<Card> playable = p.cardsInHand.Where(c => c.isPlayable).ToList();
        if (playable.Count == 0)
        {
            onDone();
            return;
        }
        hand.play(playable.Select(viewFor).ToList(), view => playCard(p, cardOf(view)));
        onCardChosen = c => playBattleCard(p, c, () =>
        {
            showPlayerCards();
            onDone();
        });
    }

    /// <summary>
    /// The player plays the card in the battle; once its effects are applied onBattleCardPlayed
    /// runs, then onDone. Without a card, or when it cannot be played, only onDone.
    /// </summary>
    private void playBattleCard(Player p, Card card, CommonDelegates.VoidDelegate onDone)
    {
        Action<Card> played = onBattleCardPlayed;
        if (p == null || card == null || !p.playCard(card, battle, e =>
        {
            if (played != null)
                played(card);
            onDone();
        }))
            onDone();
    }

    #endregion
}
