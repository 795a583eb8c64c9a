/*
 * Keeps every card of the running scenario in one deck and answers queries over it: lookup by
 * index, id or effect, per-side slices, the starting hand, a deck ordered by stored positions, and
 * which cards were played when. init hooks the scenario's phase and turn events so each card is
 * notified in turn. updateActiveCards and updateActiveCardsForNextPhase deactivate expiring cards
 * through their owners and pass the collected effects to GameEventActivator. updatePlayableCards
 * refreshes the playable flags that hasForcedPlayCards reads. On load, cards already held are
 * updated in place, and the play-order counter is kept above any loaded activation order.
 */
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Manages cards for a given scenario when they are in play.
/// </summary>
public class CardController : CoreController
{
    //INITIALIZATION FUNCTIONS
    public CardController() 
    {
        // recentlyActiveCards is kept apart from the main deck and is only emptied by
        // clearRecentlyActive, not by reset.
        this.cards = new CardDeck(); 
        this.recentlyActiveCards = new CardDeck();
    }

    public override void init(ScenarioController sc)
    {
        base.init(sc);
        // With a null scenario the base is still initialised, but no phase or turn notifications
        // reach the cards.
        if (sc != null) {
            sc.OnCurrentPhaseChangedEvent += this.onPhaseChanged;
            sc.OnTurnChangedEvent += this.onTurnChanged;
        }
    }
    //MEMBER VARIABLES
    protected CardDeck cards { get; set; }
    
    public CardDeck recentlyActiveCards { get; protected set; }
    
    /// <summary>
    /// Last value handed out by nextPlayOrder; fromDictionary raises it to the highest activation
    /// order loaded.
    /// </summary>
    private int playOrder = 0;
    
    //INDEXING
    public int count { get { return this.cards.count; } }
    public List<Card> toList { get { return this.cards.ToList(); } }
    
    public CardDeck toDeck { get { return new CardDeck(this.cards); } }
    public Card[] toArray { get { return this.cards.ToArray(); } }
    public bool contains(Card card) { return this.cards.contains(card); }
    public Card this[int index] 
    {
        get 
        {
            // Out-of-range indexes yield null instead of throwing, which the effect lookups below
            // rely on when they null-check each card.
            if(index < 0 || index >= this.count) return null;
            return cards[index];
        } 
    }
    public Card this[Guid cardId] 
    { 
        get
        {
            // Linear scan that returns the first card with the id, or null.
            for (int i = this.count, j = 0; j < i; j++)
            {
                if (cards[j].id == cardId) return cards[j];
            }
            return null;
        }
    }
    
    public Card cardWithEffect(GameEventEffect effect)
    {
        // Matches the effect object itself by list membership, testing alternative effects before
        // main ones; the first card in controller order wins.
        if (effect == null) return null;
        for (int i = this.count, j = 0; j < i; j++)
        {
            if (this.cards[j].altEffects.Contains(effect) || this.cards[j].mainEffects.Contains(effect))
            {
                return this.cards[j];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches by effect id rather than object, with main effects before alternative ones; when
    /// nothing matches, both the result and effect are null.
    /// </summary>
    public Card cardWithEffectId(Guid id, out GameEventEffect effect)
    {
        for (int i = 0; i < this.cards.count; i++)
        {
            Card card = this[i];
            if (card != null) {
                if (card.mainEffects != null) {
                    for (int j = 0; j < card.mainEffects.Count; j++) {
                        GameEventEffect gee = card.mainEffects[j];
                        if (gee != null && gee.id == id) {
                            effect = gee;
                            return card;
                        }
                    }
                }
                if (card.altEffects != null) {
                    for (int j = 0; j < card.altEffects.Count; j++) {
                        GameEventEffect gee = card.altEffects[j];
                        if (gee != null && gee.id == id) {
                            effect = gee;
                            return card;
                        }
                    }
                }
            }
        }
        effect = null;
        return null;
    }
    
    /// <summary>
    /// Same search order as cardWithEffectId, but returns only the effect.
    /// </summary>
    public GameEventEffect cardEffectWithId(Guid id)
    {
        for (int i = 0; i < this.cards.count; i++)
        {
            Card card = this[i];
            if (card != null) {
                if (card.mainEffects != null) {
                    for (int j = 0; j < card.mainEffects.Count; j++) {
                        GameEventEffect gee = card.mainEffects[j];
                        if (gee != null && gee.id == id) {
                            return gee;
                        }
                    }
                }
                if (card.altEffects != null) {
                    for (int j = 0; j < card.altEffects.Count; j++) {
                        GameEventEffect gee = card.altEffects[j];
                        if (gee != null && gee.id == id) {
                            return gee;
                        }
                    }
                }
            }
        }
        return null;
    }
    
    public CardDeck activeCards 
    { 
        get {
            // A new deck is built on every access, sorted ascending by lastActivationOrder so the
            // earliest activated card comes first; List.Sort is not stable, so cards with equal
            // order may come in any order.
            List<Card> array = new List<Card>();
            if (this.cards != null) {
                for (int i = 0; i < this.cards.count; i++) {
                    Card card = this.cards[i];
                    if(card != null && card.isActive) 
                        array.Add(card);
                }
            }
            
            //sort by lastActivationOrder
            array.Sort(delegate (Card c1, Card c2) {
                    return c1.lastActivationOrder.CompareTo(c2.lastActivationOrder);
            });
            
            return new CardDeck(array);
            
        } 
    }
    
    public bool allCardsPlayedForSide(NationSide side, int numberOfTimes)
    {
        CardDeck cards = cardsFor(side);
        // A side with no cards reports false rather than a vacuous true.
        if(Util.isNullOrEmpty(cards))
            return false;
        
        for (int i = 0; i < cards.count; i++)
        {
            Card card = cards[i];
            // Every card must reach the count. For example, with numberOfTimes 2, one card at
            // playCounter 1 makes the result false; null entries are skipped.
            if (card != null && card.playCounter < numberOfTimes)
                return false;
        }
        
        return true;
    }
    
    //FUNCTIONS
    public void updateActiveCards(ScenarioController sc, BattleController bc, out CardDeck cardsWithNewEffects, 
                                  out CardDeck deactivatedCards)
    {
        // Both output decks are created up front, so callers get empty decks rather than null when
        // nothing changes.
        cardsWithNewEffects = new CardDeck();
        deactivatedCards = new CardDeck();
        int turn = GM.currentScenario.currentTurn;
        GamePhaseType gp = sc.Phases.currentPhaseType;
        // Both effect lists start null and are passed by ref, so each staysActive call can add to
        // them; they go to GameEventActivator once, after the loop.
        List<GameEventEffect> effectsToDeactivate = null;
        List<GameEventEffect> effectsToTest = null;
        // Walks from the most recently activated card back to the earliest, since activeCards is
        // sorted by activation order.
        for (int i =  this.activeCards.count - 1; 
                 i >= 0; 
                 i--)
        {
            Card c = this.activeCards[i];
            if (c != null && c.isActive)
            {
                if (!c.staysActive(sc, bc, ref effectsToDeactivate, ref effectsToTest))
                {
                    deactivatedCards.addCard(c);
                    Player p = sc.Players.with(c.side);
                    // A card leaves the game for good if it is already marked removed or if its
                    // discard mode is one-shot; otherwise the owner's deactivateCard receives
                    // false.
                    bool shouldBeRemovedFromGame = c.isRemovedFromGame || c.discardMode == CardDiscardMode.DiscOneShot;
                    // Without an owning player the card is still reported as deactivated, but
                    // neither a player nor GameEventActivator is told.
                    if (p != null) 
                    {
                        p.deactivateCard(c, shouldBeRemovedFromGame);
                        GameEventActivator.Instance.DeactivateEvent(c);
                    }
                } else if (c.hasEffectsToApply(sc, bc)) //apply endCondition effects
                {
                    // Cards that stay active but have end-condition effects pending are returned
                    // for the caller to apply.
                    cardsWithNewEffects.addCard(c);
                }
                
            }
        }
        GameEventActivator.Instance.AddEffectsToDeactivate(effectsToDeactivate);
        GameEventActivator.Instance.AddEffectsToTest(effectsToTest);
    }

    public CardDeck updateActiveCardsForNextPhase(CardDeck inCards, ScenarioController sc, BattleController bc)
    {
        CardDeck deactivatedCards = new CardDeck();
        // Null input yields an empty deck; only the given cards are checked, in their given order,
        // against the next-phase rule.
        if (inCards == null) return deactivatedCards;
        int turn = sc.Current.currentTurn;
        List<GameEventEffect> effectsToDeactivate = null;
        for (int i = 0; 
                 i < inCards.count; 
                 i++)
        {
            Card c = inCards[i];
            if (c != null && c.isActive && !c.staysActiveOnNextPhase(sc, bc, ref effectsToDeactivate))
            {
                deactivatedCards.addCard(c);
                Player p = sc.Players.with(c.side);
                bool shouldBeRemovedFromGame = c.isRemovedFromGame || c.discardMode == CardDiscardMode.DiscOneShot;
                if (p != null) 
                {
                    p.deactivateCard(c, shouldBeRemovedFromGame);
                    GameEventActivator.Instance.DeactivateEvent(c);
                }
            }
        }
        // Effects gathered across all cards are handed over in one call after the loop.
        GameEventActivator.Instance.AddEffectsToDeactivate(effectsToDeactivate);
        return deactivatedCards;
    }

    public void addCard(Card card) 
    { 
        // Null and already-held cards are ignored, so the deck never holds a card twice.
        if (card == null || cards.contains(card)) return;
        cards.addCard(card);
    }
    
    public void removeCard(Card card) { if(this.cards != null) this.cards.removeCard(card); }
    
    /// <summary>
    /// Only the main deck is cleared; recentlyActiveCards and playOrder keep their values.
    /// </summary>
    public override void reset() { this.cards.clear(); }
    
    public void clearRecentlyActive() { this.recentlyActiveCards.clear(); }
    
    public  void addToRecentlyActive(Card c) { 
        // Duplicates are ignored, so each card appears once however often it is reported.
        if (c != null && !this.recentlyActiveCards.contains(c))
            this.recentlyActiveCards.addCard(c); 
    }
    //FUNCTIONS

    public CardDeck cardsPlayed(NationSide side, int turn, GamePhaseType phaseType, bool active, bool justPlayed)
    {
        // A null side or missing deck gives null, which differs from the empty deck returned when
        // nothing matches.
        if (side == null || this.cards == null) return null;
        CardDeck deck = new CardDeck();
        // Asking for inactive just-played cards can never match, because the justPlayed filter
        // below also requires isActive, so the empty deck is returned at once.
        if (!active && justPlayed) return deck;
        
        for (int i = 0; i < this.cards.count; i++)
        {
            Card c = this.cards[i];
            if(c.side == side && c.lastPlayTurn == turn && c.phaseLastPlayed == phaseType && c.isActive == active)
            {
                // With justPlayed false, every card matching side, turn, phase and active flag is
                // added; with it true, the card must also report justPlayed.
                if (!justPlayed || (c.isActive && c.justPlayed)) deck.addCard(c);
            }
        }
        return deck;
    }
    
    public CardDeck cardsPlayed(int turn, Player currentPlayer)
    {
        if (currentPlayer == null) return null;
        CardDeck ret = new CardDeck();
        
        for(int i = 0; i < this.cards.count; i++)
        {
            Card c = this.cards[i];
            // playTurns and playTurnsCurrentPlayer are read as parallel lists, where entry j pairs
            // a turn with the player current then. Only the shorter length is walked, and break
            // adds each card at most once even if it matched several entries.
            if (c != null && c.playTurns != null && c.playTurnsCurrentPlayer != null) {
                for (int j = 0; j < c.playTurns.Count && j < c.playTurnsCurrentPlayer.Count; j++) {
                    if (c.playTurns[j] == turn && c.playTurnsCurrentPlayer[j] == currentPlayer) {
                        ret.addCard(c);
                        break;
                    }
                }
            }
        }
        return ret;
    }
    
    protected void onPhaseChanged()
    {
        // The count is taken once before the loop, and each card gets the notification in
        // controller order.
        for (int i = this.count, j = 0; j < i; j++)
        {
            this[j].onPhaseChanged();
        }
    }

    protected void onTurnChanged()
    {
        for (int i = this.count, j = 0; j < i; j++)
        {
            this[j].onTurnChanged();
        }
    }
    
    public CardDeck cardsFor(NationSide nationSide)
    {
        if (this.cards == null) return null;
        CardDeck deck = new CardDeck();
        // Keeps controller order; a new deck is returned even when no card matches.
        for (int i = this.count, j = 0; j < i; j++)
            if (this.cards[j].side == nationSide) 
                deck.addCard(this.cards[j]);
        return deck;
        
    }

    public int nextPlayOrder()
    {
        // Pre-increment, so the first value handed out is 1 and each call returns more than the
        // last.
        this.playOrder++;
        return this.playOrder;
    }
    
    public CardDeck initialCardsFor(NationSide nationSide)
    {
        if (this.cards == null) return null;
        CardDeck deck = new CardDeck();
        for (int i = 0; i < this.count; i++) 
        {
            Card c = this.cards[i];
            // Starting hand: cards of the side flagged in hand that are neither removed nor
            // active.
            if (c.side == nationSide && c.inHand && !c.isRemovedFromGame && !c.isActive)
            {
                deck.addCard(c);
            }
        }
        return deck;   
    }
    
    public CardDeck initialDeckFor(NationSide nationSide)
    {
        if (this.cards == null) return null;
        CardDeck deck = new CardDeck();
        for (int i = 0; i < this.count; i++) 
        {
            Card c = this.cards[i];
            if (c.side == nationSide && c.inDeck)
            {
                deck.addCard(c);
            }
        }
        
        // A card with a stored position from 1 to deckSize goes to index deckSize minus position,
        // matching the end-counted positions toDictionary writes; in a deck of 5, position 2 lands
        // at index 3. Position 0, an out-of-range value or an already taken slot sends the card to
        // the random pool instead.
        int deckSize = deck.count;
        Card[] randomizedDeck = new Card[deckSize];
        CardDeck unrandomized = new CardDeck();
        for (int i = 0; i < deckSize; i++) 
        {
            Card c = deck[i];
            int pos = c.initialDeckPosition;
            if (pos > 0 && pos <= deckSize && randomizedDeck[deckSize - pos] == null) {
                randomizedDeck[deckSize - pos] = c;
            } else {
                unrandomized.addCard(c);
            }
        }
        // Each card either fills a slot or joins the pool, so the empty slots equal the pool size,
        // and each empty slot takes a random card from what remains.
        for (int i = 0; i < deckSize; i++)
        {
            if (randomizedDeck[i] == null)
            {
                int ix = SystemUtil.randomRange(0, unrandomized.count - 1);
                Card replacementCard = unrandomized[ix];
                randomizedDeck[i] = replacementCard;
                unrandomized.removeCard(replacementCard);
            }
        }
        return new CardDeck(randomizedDeck.ToList());
    }
    
    public bool updatePlayableCards(Player player, ScenarioController sc, BattleController bc, GamePhaseType phaseType)
    {
        // A missing scenario, player or phase type gives false without touching any card.
        if (sc == null || player == null || phaseType == GamePhaseType.None) return false;
        bool hasPlayable = false;
        BattleController usedBC = null;
        // Only the battle phase needs a battle controller. If none is passed, creation is tried
        // for the last battle region, the current side and the last assaulted fortress; other
        // phases evaluate with null.
        if (phaseType == GamePhaseType.Battle) {
            if (bc == null) {
                BattleController.TryCreateBattleController(sc.Regions.lastBattleRegion, GM.currentSide, out usedBC, sc.Regions.lastAssaultedFortress);
            } else {
                usedBC = bc;
            }
        }
        bool ignoreCards = false;
        // While ForbidCardPlay is on the player's side, only cards with playedUponDrawRule are
        // still evaluated, and all others are marked unplayable.
        if (player.nationSide.GetModifiers().hasEffect(ModificatorEffectType.ForbidCardPlay))
        {
            ignoreCards = true;
        }
        CardDeck hand = player.cardsInHand;
        if (hand == null) return false;
        for (int i = 0; i < hand.count; i++)
        {
            Card c = hand[i];
            
            if (ignoreCards && !c.playedUponDrawRule)
            {
                c.setPlayableState(false);
                continue;
            }

            if (c.updatePlayableState(sc, usedBC, phaseType, true))
            {
                hasPlayable = true;
            }
        }
        // The result is also stored on the phase object as hasPlayableCards.
        Phase ph = sc.Phases.getPhase(phaseType);
        if (ph != null) ph.hasPlayableCards = hasPlayable;
        return hasPlayable;
    }
    
    public bool hasForcedPlayCards(ScenarioController sc)
    {
        if (sc == null) return false;
        // Reads isPlayable as last set, so updatePlayableCards must have run for the current
        // player for the answer to be current.
        Player curPlayer = sc.Players.current;
        CardDeck hand = curPlayer.cardsInHand;
        if (hand == null) return false;
        for (int i = 0; i < hand.count; i++)
        {
            Card c = hand[i];
            if (c.isPlayable && c.playedUponDrawRule)
            {
                return true;
            }
        }
        return false;
    }
    
    public Card getCancellingCard(Player player, Card card, BattleController battleController)
    {
        PlayerController pc = GM.players;
        ScenarioController sc = GM.sc;
        // Searches every other player's hand for a card that is playable now and holds a
        // CancelCardsEffect that lists card and can be applied. One candidate is picked at random,
        // or null is returned if there is none.
        if (card == null || player == null) return null;
        List<Card> cancellingCards = new List<Card>();
        for (int i = 0; i < pc.count; i++)
        {
            Player p = pc[i];
            if (p == player) continue;
            CardDeck hand = p.cardsInHand;
            for (int j = 0; j < hand.count; j++)
            {
                Card c = hand[j];
                if (c.updatePlayableState(GM.sc, battleController, true))
                {
                    List<GameEventEffect> effects = c.EffectsToApply;
                    if (effects != null) {
                        for (int k = 0; k < effects.Count; k++) {
                            CancelCardsEffect cancelEffect = effects[k] as CancelCardsEffect;
                            if (cancelEffect != null && cancelEffect.canceledCards != null) 
                            {
                                if (cancelEffect.canceledCards.Contains(card) && cancelEffect.canBeApplied(sc, battleController, GameEventEffectTargetType.None))
                                {
                                    cancellingCards.Add(c);
                                }
                            }
                        }
                    }
                }
            }
        }
        if (cancellingCards.Count == 0) return null;
        int rnd = SystemUtil.randomRange(0, cancellingCards.Count - 1);
        return cancellingCards[rnd];
        
    }

    //PERSISTENCE FUNCTIONS
    public override Dictionary<string, object> toDictionary()
    {
        // Each card writes its own dictionary, and the list under the cards key keeps controller
        // order.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        List< object > cardsToSave = new List<object>();
        for (int i = this.count, j = 0; j < i; j++)
        {
            cardsToSave.Add(cards[j].toDictionary());
        }
        dict["cards"] = cardsToSave;
        cardsToSave = null;
        return dict;
    } 
    
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        // Missing input or a missing cards key gives false and changes nothing.
        if (parser == null) return false;
        List<object> cardsJSON;
        if (parser.ContainsKey("cards"))
        {
            cardsJSON = parser["cards"] as List<object>;
        } else return false;
        Card lastCard = null;
        foreach (Dictionary<string, object> cardJSON in cardsJSON)
        {
            // Entries without an id are skipped.
            Guid cardId = CoreModel.idFromDictionary(cardJSON);
            if (cardId == Guid.Empty) continue;
            // Known cards are updated in place by id, so a save load lays runtime state over the
            // scenario's existing cards.
            lastCard = this[cardId];
            bool cardNotFound = (lastCard == null);
            if (lastCard == null) lastCard = new Card(cardId);
            lastCard.fromDictionary(cardJSON, fromSave);
            // A card the controller does not hold is added only on a scenario load; from a save it
            // is parsed and then dropped.
            if (cardNotFound) {
                if (fromSave) continue;
                else addCard(lastCard);
            }
            //make sure that loaded objects don't start at play Order 0
            if (lastCard.lastActivationOrder > this.playOrder) this.playOrder = lastCard.lastActivationOrder;
        }
        cardsJSON = null;
        lastCard = null;
        return true;
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        // Run after loading so each card's needed-card and needed-event references resolve to the
        // scenario's instances; fromSave is not used here.
        for (int i = this.count, j = 0; j < i; j++)
        {
            this[j].updateIdModels(sc);
        }
    }

}
