/*
 * Holds one card's definition and its in-game state on top of the shared game-event base. The
 * constructor gives the definition fields defaults: draw rules, turn and TI windows, needed cards
 * and events, layout boxes and AI hints. fromDictionary overwrites those defaults when scenario
 * data is loaded with fromSave false. A save load only restores canBeDrawn, isRemovedFromGame,
 * hand membership and deck position. toDictionary writes the deck position counted from the end of
 * the owner's deck list, the same form fromDictionary reads back. updateIdModels must run after
 * all cards and events exist, so that parsed references become the scenario's own instances.
 */
using System;
using System.Collections.Generic;

public class Card : AbstractGameEvent
{
    
    /// <summary>
    /// When set before fromDictionary runs, every loaded card starts in hand and the stored
    /// inHandAtStart value is ignored.
    /// </summary>
    public bool allCardsInHand = false;
    /**
     * Title box coordinates, as a percent of the card width and height
     */
    public int titleXMin { get; protected set; }
    public int titleXMax { get; protected set; }
    public int titleYMin { get; protected set; }
    public int titleYMax { get; protected set; }
    
    /**
     * Description box coordinates, as a percent of the card width and height
     */
    public int descXMin { get; protected set; }
    public int descXMax { get; protected set; }
    public int descYMin { get; protected set; }
    public int descYMax { get; protected set; }
    
    public bool redTitle { get; protected set; }
    
    public string stamp { get; protected set; }
    
    public string conditionDescription { get; protected set; }
    
    public string alternativeEffectDescription { get; protected set; }
    
    /// <summary>
    /// When parsed as true, fromDictionary also reads forcedDrawTurn, clears neverDrawRule and
    /// inDeckDuringTurnRange, and makes the card unbuyable.
    /// </summary>
    public bool forceDrawOnTurn { get; protected set; }
    public bool neverDrawRule { get; protected set; }
    
    public bool playedUponDrawRule { get; protected set; }
    
    public bool revealedDrawRule { get; protected set; }
    
    public bool cannotBeBought { get; protected set; }
    
    public int forcedDrawTurn { get; protected set; }
    
    public bool autoCancellable { get; protected set; }
    //-------------------------------------------------------------------------
    public bool inDeckDuringTurnRange { get; protected set; }
    public int firstTurn { get; protected set; }
    
    public int lastTurn { get; protected set; }
    
    /// <summary>
    /// minTI and maxTI are only parsed when this is set; otherwise they stay at -999 and 999.
    /// </summary>
    public bool inDeckIfTIInRange { get; protected set; }
    
    public int minTI { get; protected set; }
    
    public int maxTI { get; protected set; }
    
    public bool drawIfOtherCards { get; protected set; }
    
    /// <summary>
    /// Filled only when drawIfOtherCards is set. neededCardsOp falls back to AllOptions, and the
    /// min and max counts are parsed only for InRange, otherwise keeping 0 and 999.
    /// </summary>
    public List<Card> neededCards { get; protected set; }
    public ConditionOptionsOperator neededCardsOp { get; protected set; }
    public int minCardsNeeded { get; protected set; }
    public int maxCardsNeeded { get; protected set; }
    
    public bool drawIfEventsOccurred { get; protected set; }
    
    /// <summary>
    /// Same scheme as the needed cards, driven by drawIfEventsOccurred and neededEventsOp.
    /// </summary>
    public List<ScenarioEvent> neededEvents { get; protected set; }
    public ConditionOptionsOperator neededEventsOp { get; protected set; }
    public int minEventsNeeded { get; protected set; }
    public int maxEventsNeeded { get; protected set; }
    //---------------------------------------------------------------------------
    public CardMainUsage mainUsage { get; protected set; }
    
    public CardDiscardMode discardMode { get; protected set; }
    
    public int initialDeckPosition { get; protected set; }
    
    public CardDeckPosition entersDeckAt { get; protected set; }
    
    public int aiLatestPlayTurn { get; protected set; }
    
    public CardAIDiscardMode aiDiscardMode { get; protected set; }
    
    /// <summary>
    /// The anonymized title, description and stamp stay empty unless anonymizedCard is true in the
    /// scenario data.
    /// </summary>
    public string anonTitle { get; private set; } = String.Empty;
    public string anonDesc { get; private set; } = String.Empty;
    public string anonStamp { get; protected set; } = String.Empty;
    public bool anonCard { get; private set; } = false;
    
    //NO EXPLICIT BOOLEAN DATA MODEL STATE
    public bool inHand { get; set; } = false; // state
    /// <summary>
    /// Derived, not stored: a card that is neither removed, active nor in hand counts as in the
    /// deck, so deck saving and initial deck building depend on these three flags staying
    /// consistent.
    /// </summary>
    public bool inDeck => !isRemovedFromGame && !isActive && !inHand; // state
    // hasn't been played - choice of cards
    
    //BOOLEAN DATA MODEL STATE
    public bool canBeDrawn { get; set; } = false;
    
    /// <summary>
    /// Buying needs the card to be drawable, and cannotBeBought vetoes it; force-draw cards get
    /// cannotBeBought set on load.
    /// </summary>
    public bool canBePurchased => this.canBeDrawn && !this.cannotBeBought;
    
    public bool isRemovedFromGame  { get; set; } = false; // state
    
    //CONSTRUCTOR
    public Card(Guid id) : base(id) 
    {
        // The 999 and -999 defaults act as open bounds, so the turn, TI and count windows admit
        // everything until data narrows them; neededCards stays null, which updateIdModels treats
        // as nothing to resolve.
        alternativeEffectDescription = "";
        cannotBeBought = false;
        conditionDescription = "";
        discardMode = CardDiscardMode.None;
        drawIfOtherCards = false;
        drawIfEventsOccurred = false;
        firstTurn = 1;
        inDeckDuringTurnRange = false;
        inDeckIfTIInRange = false;
        inHand = false;
        initialDeckPosition = 0;
        lastTurn = 999;
        mainUsage = CardMainUsage.None;
        maxCardsNeeded = 999;
        maxEventsNeeded = 999;
        maxTI = 999;
        minCardsNeeded = 0;
        minEventsNeeded = 0;
        minTI = -999;
        neededCards = null;
        neededCardsOp = ConditionOptionsOperator.AllOptions;
        neededEvents = null;
        neededEventsOp = ConditionOptionsOperator.AllOptions;
        neverDrawRule = false;
        playedUponDrawRule = false;
        redTitle = false;
        revealedDrawRule = false;
        stamp = "";
        isRemovedFromGame = false; 
        canBeDrawn = false; 
        aiDiscardMode = CardAIDiscardMode.Neutral;
        aiLatestPlayTurn = 0;
        forceDrawOnTurn = false;
        forcedDrawTurn = 0;
        
        // The default title box spans 10 to 90 percent of the width and 70 to 85 percent of the
        // height; the description box uses 10 to 90 and 15 to 50.
        this.titleXMin = 10;
        this.titleXMax = 90;
        this.titleYMin = 70;
        this.titleYMax = 85;
        
        this.descXMin = 10;
        this.descXMax = 90;
        this.descYMin = 15;
        this.descYMax = 50;
    }
    /// <summary>
    /// Gives the card a fresh random id.
    /// </summary>
    public Card() : this(Guid.NewGuid()) { }
    
    //FUNCTIONS
    public override bool updatePlayableState(ScenarioController sc, BattleController bc, GamePhaseType phaseType, bool ignoreCurrentPlayer)
    {
        // Clears cached effects and the playable flag first, so a card outside the hand reports
        // false with no stale effects left from an earlier evaluation.
        effectsToApply = null;
        isPlayable = false;
        if (!inHand) return false;
        return base.updatePlayableState(sc, bc, phaseType, ignoreCurrentPlayer);
    }
    
    public override void init(bool justPlayed, int curTurnNumber, int playOrder, GamePhaseType phase, Player currentPlayer)
    {
        base.init(justPlayed, curTurnNumber, playOrder, phase, currentPlayer);
        // Playing a card takes it out of the hand; other init calls leave hand membership alone.
        if(justPlayed) inHand = false;// state
        
    }
    
    //PERSISTENCE FUNCTIONS
    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict =  base.toDictionary();
        // These keys mirror what a save load reads back; inHandAtStart stores the current hand
        // flag.
        dict["canBeDrawn"] = this.canBeDrawn;
        dict["removedFromGame"] = this.isRemovedFromGame;
        dict["inHandAtStart"] = this.inHand;
        // A position is only recorded for cards in the deck, counted from the end of the deck list
        // so the last card is 1. Example: in a deck of 4, the card at index 1 matches when s is 3
        // and is saved as 3; a card not found keeps 0.
        if (this.inDeck) {
            Player p = GM.players.with(this.side);
            if (p != null) {
                CardDeck d = p.deck;
                if (d != null) {
                    int ix = 0;
                    for (int s = 1; s <= d.count; s++) {
                        if (d[d.count - s] == this) { 
                            ix = s;
                            // Pushing s past d.count ends the loop at the first match.
                            s = d.count + 1;
                        }
                    }
                    dict["deckPosition"] = ix;
                }
            }
        }
        return dict;
    }
    
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        // Returns false only for null input; the base parse result is not checked.
        if(parser == null) return false;
        base.fromDictionary(parser, fromSave);
        // Read in both load modes; initialDeckFor places the card by this value, and 0 leaves its
        // place to chance.
        this.initialDeckPosition = ParserUtil.GetInt32(parser, "deckPosition", 0);
        // allCardsInHand overrides the data; otherwise a missing key keeps the current hand flag.
        if (this.allCardsInHand)
        {
            this.inHand = true;
        } else {
            this.inHand = ParserUtil.GetBoolean(parser, "inHandAtStart", this.inHand);
        }
        // Definition load: everything in this branch comes from scenario data only and is left
        // untouched when a save is restored.
        if(!fromSave)
        {
            // A CMU_ prefix is stripped before parsing, so prefixed and bare names map to the same
            // value; None is passed as the fallback.
            this.mainUsage = EnumTypes.str2EnumType<CardMainUsage>(ParserUtil.GetString(parser, "mainUsage", "").Replace("CMU_", ""), CardMainUsage.None);
            this.entersDeckAt = EnumTypes.str2EnumType<CardDeckPosition>(ParserUtil.GetString(parser, "arrivesAt", ""), CardDeckPosition.None);
            // On a definition load, an absent discardMode falls back to DiscNormal, not the
            // constructor's None.
            this.discardMode = EnumTypes.str2EnumType<CardDiscardMode>(ParserUtil.GetString(parser, "discardMode", ""), CardDiscardMode.DiscNormal);
            this.alternativeEffectDescription = ParserUtil.GetString(parser, "alternativeEffectDescription", "");
            this.conditionDescription  = ParserUtil.GetString(parser, "conditionDescription", "");
            this.stamp = ParserUtil.GetString(parser, "stampImage", "");
            
            this.drawIfOtherCards = ParserUtil.GetBoolean(parser, "drawIfOtherCards", this.drawIfOtherCards);
            this.drawIfEventsOccurred = ParserUtil.GetBoolean(parser, "drawIfEventsHappened", this.drawIfEventsOccurred);
            
            
            this.inDeckDuringTurnRange = ParserUtil.GetBoolean(parser, "inDeckDuringTurnRange", false);
            this.inDeckIfTIInRange = ParserUtil.GetBoolean(parser, "inDeckIfTIInRange", false);
            this.neverDrawRule = ParserUtil.GetBoolean(parser, "neverDrawRule", false);
            this.cannotBeBought = ParserUtil.GetBoolean(parser, "notBuyable", false);
            // With debug mode and debugNoForcedCards both on, the rule is dropped even if the data
            // sets it.
            if (SharedData.debugMode && SharedData.debugNoForcedCards)
            {
                this.playedUponDrawRule = false;
            } else {
                this.playedUponDrawRule = ParserUtil.GetBoolean(parser, "playedUponDrawRule", false);
            }
            this.redTitle = ParserUtil.GetBoolean(parser, "redTitle", false);
            this.revealedDrawRule = ParserUtil.GetBoolean(parser, "revealedDrawRule", false);
            this.autoCancellable = ParserUtil.GetBoolean(parser, "autoCancellable", false);
            this.forceDrawOnTurn = ParserUtil.GetBoolean(parser, "forceDrawOnTurn", false);
            // This runs before the turn-range block below, so a force-draw card never reads
            // firstTurn or lastTurn.
            if (this.forceDrawOnTurn)
            {
                this.forcedDrawTurn = ParserUtil.GetInt32(parser, "forcedDrawTurn", 0);
                this.neverDrawRule = false;
                this.cannotBeBought = true;
                this.inDeckDuringTurnRange = false;
            }
            this.aiLatestPlayTurn = ParserUtil.GetInt32(parser, "aiLatestPlayTurn", 0);
            this.aiDiscardMode = EnumTypes.str2EnumType<CardAIDiscardMode>(ParserUtil.GetString(parser, "aiDiscardMode", ""), CardAIDiscardMode.Neutral);
            
            
            // If a window flag is set but a bound key is missing, that bound becomes 0 rather than
            // the open default.
            if (this.inDeckIfTIInRange)
            {
                this.minTI = ParserUtil.GetInt32(parser, "minTI", 0);
                this.maxTI = ParserUtil.GetInt32(parser, "maxTI", 0);
            }
            if (this.inDeckDuringTurnRange)
            {
                this.firstTurn = ParserUtil.GetInt32(parser, "firstTurn", 0);
                this.lastTurn = ParserUtil.GetInt32(parser, "lastTurn", 0);
            }
            if (this.drawIfOtherCards)
            {
                // The current list is passed as fallback; updateIdModels later replaces each entry
                // by id with the scenario's instance.
                this.neededCards = Util.createModelListFromDict<Card>(parser, "neededCards", this.neededCards);
                this.neededCardsOp = EnumTypes.str2EnumType<ConditionOptionsOperator>(ParserUtil.GetString(parser, "neededCardsOp", ""), ConditionOptionsOperator.AllOptions);
                if (this.neededCardsOp == ConditionOptionsOperator.InRange)
                {
                    this.minCardsNeeded = ParserUtil.GetInt32(parser, "minCardsNeeded", 0);
                    this.maxCardsNeeded = ParserUtil.GetInt32(parser, "maxCardsNeeded", 0);
                }
            }
            if (this.drawIfEventsOccurred)
            {
                this.neededEvents = Util.createModelListFromDict<ScenarioEvent>(parser, "neededEvents", this.neededEvents);
                this.neededEventsOp = EnumTypes.str2EnumType<ConditionOptionsOperator>(ParserUtil.GetString(parser, "neededEventsOp", ""), ConditionOptionsOperator.AllOptions);
                if (this.neededEventsOp == ConditionOptionsOperator.InRange)
                {
                    this.minEventsNeeded = ParserUtil.GetInt32(parser, "minEventsNeeded", 0);
                    this.maxEventsNeeded = ParserUtil.GetInt32(parser, "maxEventsNeeded", 0);
                }
            }
            // Each layout bound falls back to its current value, so a missing key keeps the
            // constructor default.
            this.titleXMax = ParserUtil.GetInt32(parser, "titleXMax", this.titleXMax);
            this.titleXMin = ParserUtil.GetInt32(parser, "titleXMin", this.titleXMin);
            this.titleYMax = ParserUtil.GetInt32(parser, "titleYMax", this.titleYMax);
            this.titleYMin = ParserUtil.GetInt32(parser, "titleYMin", this.titleYMin);
            this.descXMax = ParserUtil.GetInt32(parser, "descXMax", this.descXMax);
            this.descXMin = ParserUtil.GetInt32(parser, "descXMin", this.descXMin);
            this.descYMax = ParserUtil.GetInt32(parser, "descYMax", this.descYMax);
            this.descYMin = ParserUtil.GetInt32(parser, "descYMin", this.descYMin);
            this.anonCard = ParserUtil.GetBoolean(parser, "anonymizedCard", this.anonCard);
            // The anonymized texts are only read when the card is flagged as anonymized.
            if (this.anonCard) 
            {
                this.anonDesc = ParserUtil.GetString(parser, "anonymizedDescription", this.anonDesc);
                this.anonTitle = ParserUtil.GetString(parser, "anonymizedTitle", this.anonTitle);
                this.anonStamp = ParserUtil.GetString(parser, "anonymizedPicture", this.anonStamp);
            }
            
        } else {
            // A save load restores only the runtime flags; definition fields keep what the
            // scenario load set.
            this.canBeDrawn = ParserUtil.GetBoolean(parser, "canBeDrawn", this.canBeDrawn);
            this.isRemovedFromGame = ParserUtil.GetBoolean(parser, "removedFromGame", this.isRemovedFromGame);
        }
        return true;
    }
    
    public override void updateIdModels(ScenarioController sc)
    {
        base.updateIdModels(sc);
        // Must run after all cards and events are loaded. Each referenced entry is swapped for the
        // scenario's object with the same id, so later checks see one shared instance per id.
        if (this.neededCards != null)
        {
            for (int i = 0; i < this.neededCards.Count; i++)
            {
                this.neededCards[i] = sc.Cards[this.neededCards[i].id];
            }
        }
        if (this.neededEvents != null)
        {
            for (int i = 0; i < this.neededEvents.Count; i++)
            {
                this.neededEvents[i] = sc.Events[this.neededEvents[i].id];
            }
        }
    }
}
