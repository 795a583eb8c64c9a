using System;
using System.Collections.Generic;
using System.Linq;
using CardsAnim;
using UnityEngine;

/// <summary>
/// The cards on the game scene's screen: the current player's hand over its background.
/// </summary>
public class GUICards : MonoBehaviour
{
    public CardsHand hand;
    public GameObject handBackground;

    /// <summary>
    /// Views of the cards that have just become active.
    /// </summary>
    public List<CardView> recentlyActiveCards = new List<CardView>();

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
    /// Shakes the cards that have just become active; the callback runs once, when the last
    /// shake ends, or at once when there is none.
    /// </summary>
    public void shakeRecentlyActiveCards(CommonDelegates.VoidDelegate callback)
    {
        int shaking = recentlyActiveCards.Count;
        if (shaking == 0)
        {
            if (callback != null)
                callback();
            return;
        }

        foreach (CardView card in recentlyActiveCards)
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
    /// Offers a human player the cards it may play now, and calls back with the one chosen, null
    /// when the player passes. The card hand plugs itself in here; without it a human passes.
    /// </summary>
    public Action<Player, List<Card>, Action<Card>> offerBattleCards;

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

    private void offerCards(Player p, CommonDelegates.VoidDelegate onDone)
    {
        List<Card> playable = p.cardsInHand.Where(c => c.isPlayable).ToList();
        if (playable.Count == 0 || offerBattleCards == null)
            onDone();
        else
            offerBattleCards(p, playable, c => playBattleCard(p, c, onDone));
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
