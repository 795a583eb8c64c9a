/*
 * Models a playable event or card that is checked for playability, activated and then applies its
 * effects over later turns. updatePlayableState runs the side, phase, round and condition checks,
 * then points effectsToApply at either mainEffects or altEffects and sets isPlayable. init with
 * justPlayed marks the event active and appends the turn, current player and play order to three
 * parallel history lists. getNextEffect then walks effectsToApply, handing out effects whose delay
 * matches the turns elapsed since the last play. staysActive, staysActiveOnNextPhase and
 * deactivate decide when the event ends, while toDictionary, fromDictionary and updateIdModels
 * persist and relink it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class AbstractGameEvent : CoreModel
{
	/// <summary>
	/// Marks a tutorial event; it is only loaded from data and persisted, and nothing in this class
	/// reads it.
	/// </summary>
	public bool tutorial { get; protected set; }
	public string description { get; protected set; }
	public string mainEffectDescription { get; protected set; }
	/// <summary>
	/// Decides how evaluateConditions combines the results: AllConditions stops at the first
	/// failure, AnyCondition stops at the first success.
	/// </summary>
	public CardConditionsOperator conditionsOp { get; protected set; }
    public NationSide side { get; protected set; }
	/// <summary>
	/// Phases in which the event may be played; when the phase is Battle, the matching Pre- battle
	/// phase entry also counts, so a card listing PreAerialBattle can be played during an air
	/// battle.
	/// </summary>
	public List<GamePhaseType> playablePhases { get; protected set; }
	/// <summary>
	/// Battle round types the event may be played in; null blocks play whenever a battle round is
	/// running.
	/// </summary>
	public List<BattleRoundType> playableRounds { get; protected set; }
	public List<GameEventEffect> mainEffects { get; protected set; }
	public List<GameEventEffect> altEffects { get; protected set; }
	public List<GameEventCondition> conditions { get; protected set; }

	/// <summary>
	/// True from a successful init(justPlayed: true) until deactivate; most queries below return
	/// false or null while it is false.
	/// </summary>
	public bool isActive;
	/// <summary>
	/// Set by init on a fresh play and cleared by onPhaseChanged and deactivate, so it only stays
	/// true until the next phase change.
	/// </summary>
	public bool justPlayed;
    /// <summary>
    /// Holds the message from the latest failed updatePlayableState check and is not cleared on
    /// success, so read it only after a false return.
    /// </summary>
    public string reasonNotPlayable;

	/// <summary>
	/// Position in effectsToApply of the last effect returned by getNextEffect; init sets it to -1
	/// so the next call starts at index 0.
	/// </summary>
	protected int currentEffectIndex;
	/// <summary>
	/// Always refers to mainEffects, altEffects or null, never to a copy, because staysActive and
	/// toDictionary use reference identity to tell which list was chosen.
	/// </summary>
	protected List<GameEventEffect> effectsToApply;
	/// <summary>
	/// Returns a new list each time, so callers can reorder or trim it without changing the chosen
	/// list; the effect objects themselves are shared.
	/// </summary>
	public List<GameEventEffect> EffectsToApply
	{
		get
		{
			if (effectsToApply != null)
			{
				return new List<GameEventEffect>(effectsToApply);
			}
			return null;
		}
	}

	public int aiPriority { get; protected set; }

	/// <summary>
	/// When true, updatePlayableState refuses play, and getNextEffect and the staysActive checks
	/// return null or false, which silences an already active event.
	/// </summary>
	public bool hasNoEffect { get; set; }
	public GamePhaseType phaseLastPlayed { get; protected set; }
	/// <summary>
	/// Target type of the effect last returned by getNextEffect; it is passed to the next effect's
	/// canBeApplied and reset to None when a candidate fails.
	/// </summary>
	protected GameEventEffectTargetType previousTargetType;
	public bool isPlayable { get; protected set; }

	/// <summary>
	/// playOrders, playTurns and playTurnsCurrentPlayer each gain one entry per play in init, so
	/// the same index describes the same play in all three lists.
	/// </summary>
	public List<int> playOrders { get; protected set; }

	public List<int> playTurns { get; protected set; }

	public List<Player> playTurnsCurrentPlayer { get; protected set; }

	/// <summary>
	/// Number of times the event has been played, counted from playOrders; it is 0 before the first
	/// play.
	/// </summary>
	public int playCounter
	{
		get
		{
			if (playOrders == null)
			{
				return 0;
			}
			return playOrders.Count;
		}
	}

	/// <summary>
	/// Returns -1 when the event is inactive or has never been played; otherwise returns the turns
	/// since the last play, so a play on turn 3 gives 2 on turn 5.
	/// </summary>
	private int turnsSincePlayed(int currentTurn)
    {
        if (!isActive || lastPlayTurn == -1)
        {
            return -1;
        }

        return currentTurn - lastPlayTurn;
    }

	/// <summary>
	/// Starts with no effects, no conditions, no side and no play history; fromDictionary fills
	/// these from data.
	/// </summary>
	public AbstractGameEvent(Guid id) : base(id)
	{
        altEffects = null;
        conditions = null;
        conditionsOp = CardConditionsOperator.AllConditions;
        description = "";
        mainEffects = null;
        mainEffectDescription = "";
        playablePhases = null;
        playableRounds = null;
        tutorial = false;
		side = null;

        isActive = false;
        justPlayed = false;
        hasNoEffect = false;
        phaseLastPlayed = GamePhaseType.None;

        currentEffectIndex = 0;
		effectsToApply = null;
		isPlayable = false;
        playTurns = null;
        playTurnsCurrentPlayer = null;
        playOrders = null;

        aiPriority = 0;
	}

	public AbstractGameEvent() : this(Guid.NewGuid())
	{
	}

	/// <summary>
	/// Play order recorded for the most recent play, or -1 when the event has never been played.
	/// </summary>
	public int lastActivationOrder
	{
		get
		{
			if (playOrders == null)
			{
				return -1;
			}
			return playOrders.Last<int>();
		}
	}

	/// <summary>
	/// Turn of the most recent play, or -1 when none is recorded; many methods treat -1 as the
	/// event never having been played.
	/// </summary>
	public int lastPlayTurn
    {
        get
        {
            if (!ListUtil.isNullOrEmpty(playTurns))
            {
				return playTurns.Last();
            }
            return -1;
        }
    }

	public Player lastPlayCurrentPlayer
	{
		get
		{
			if (!ListUtil.isNullOrEmpty(playTurnsCurrentPlayer))
			{
				return playTurnsCurrentPlayer.Last();
			}
			return null;
		}
	}
                
	public void onPhaseChanged()
    {
        justPlayed = false;
    }

	/// <summary>
	/// Forwards the turn change to each active effect, but only while the event is active;
	/// conditions are forwarded even when it is inactive.
	/// </summary>
	public void onTurnChanged()
    {
        if (isActive && effectsToApply != null)
        {
            for (int i = 0; i < effectsToApply.Count; i++)
            {
                GameEventEffect item = effectsToApply[i];
                if (item != null && item.active)
                {
                    item.OnTurnChanged();
                }
            }
        }

        if (ListUtil.isNotEmpty(conditions))
        {
	        for (int i = 0; i < conditions.Count; i++)
	        {
		        conditions[i]?.OnTurnChanged();
	        }
        }
    }

	/// <summary>
	/// With active set, only effects that are currently active in the chosen list count, and an
	/// inactive event always answers false. Otherwise every defined main and alt effect is
	/// searched; CE_None never matches.
	/// </summary>
	public bool hasEffect(GameEventEffectType type, bool active)
    {
        if (type == GameEventEffectType.CE_None)
        {
            return false;
        }
        if (active)
        {
            if (!isActive)
            {
                return false;
            }
            return hasActiveEffect(type);
        }
        return this.hasEffect(type);
    }

	/// <summary>
	/// When onlyActive is set and a list has been chosen, only active effects in that list are
	/// checked. In every other case, including onlyActive with no list chosen, all defined main and
	/// alt effects are checked.
	/// </summary>
	public bool hasNoEffectOfType(GameEventEffectType effectType, bool onlyActive)
	{
		if (onlyActive && effectsToApply != null)
		{
			for(int i = 0; i < effectsToApply.Count; i++)
			{
				GameEventEffect effect = effectsToApply[i];
				if(effect.type == effectType && effect.active)
				{
					return false;
				}
			}
		}
		else
		{
			if(mainEffects != null)
			{
				for(int i = 0; i < mainEffects.Count; i++)
				{
					if(mainEffects[i].type == effectType)
					{
						return false;
					}
				}
			}
			if(altEffects != null)
			{
				for(int i = 0; i < altEffects.Count; i++)
				{
					if(altEffects[i].type == effectType)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True if the event is active and at least one effect in the chosen list reports active.
	/// </summary>
	public bool hasActiveEffect()
    {
        if (!isActive)
        {
            return false;
        }
		if(effectsToApply != null)
		{
			for(int i =0; i < effectsToApply.Count; i++)
			{
				if(effectsToApply[i].active)
				{
					return true;
				}
			}
		}
		return false;
    }

	private bool hasActiveEffect(GameEventEffectType type)
    {
        if (!isActive)
        {
            return false;
        }
		if(effectsToApply != null)
		{
			for(int i = 0; i < effectsToApply.Count; i++)
			{
				GameEventEffect effect = effectsToApply[i];
				if(effect.type == type && effect.active)
				{
					return true;
				}
			}
		}
		return false;
    }
    
	private bool hasEffect(GameEventEffectType type)
    {
		if(mainEffects != null)
		{
			for(int i = 0; i < mainEffects.Count; i++)
			{
				if(mainEffects[i].type == type)
				{
					return true;
				}
			}
		}
		if(altEffects != null)
		{
			for(int i = 0; i < altEffects.Count; i++)
			{
				if(altEffects[i].type == type)
				{
					return true;
				}
			}
		}
        return false;
    }
    
	/// <summary>
	/// Uses the scenario's current phase type for the check.
	/// </summary>
	public bool updatePlayableState(ScenarioController sc, BattleController bc, bool ignoreCurrentPlayer)
    {
        return updatePlayableState(sc, bc, sc.Phases.currentPhaseType, ignoreCurrentPlayer);
    }

	/// <summary>
	/// Checks run in a fixed order and the first failure returns false; reasonNotPlayable is set on
	/// every path except a Battle phase with no battle controller.
	/// </summary>
	public virtual bool updatePlayableState(ScenarioController sc, BattleController bc, GamePhaseType phaseType, bool ignoreCurrentPlayer)
	{
		if (isActive)
		{
            this.reasonNotPlayable = "Already active";
			return false;
		}

		// Cleared before any check so that every false return leaves the event unplayable with no
		// effect list chosen.
		effectsToApply = null;
		isPlayable = false;

		if (SharedData.debugMode && !SharedData.debugCardPlay)
		{
            this.reasonNotPlayable = "DebugMode";
            return false;
		}
		if (sc == null)
		{
            this.reasonNotPlayable = "Internal";
            return false;
		}
        if (side == null)
        {
            this.reasonNotPlayable = "No Side";
            return false;
        }
        if (mainEffects == null)
        {
            this.reasonNotPlayable = "No main effects";
            return false;
        }
		if (hasNoEffect)
		{
            this.reasonNotPlayable = "Effects disabled by another effect";
            return false;
		}

		// no events or cards are allowed during the pre-battle phase
		if (phaseType == GamePhaseType.PreNavalBattle 
            || phaseType == GamePhaseType.PreAerialBattle 
			|| phaseType == GamePhaseType.PreGroundBattle 
            || phaseType == GamePhaseType.PreSiege)
		{
            this.reasonNotPlayable = "No event or card during Pre- phases";
			return false;
		}
        
		// The current player's side must match the event's side unless the caller sets
		// ignoreCurrentPlayer, for example to evaluate the event for another player.
		Player currentPlayer = sc.Players.current;
		if (!ignoreCurrentPlayer && currentPlayer.nationSide != side)
		{
            this.reasonNotPlayable = "Side different from current one";
			return false;
		}

		// main conditions
		if (!playablePhases.Contains(phaseType))
		{
			// Outside the listed phases, a Battle phase can still pass when the listed Pre- phase
			// matches the battle's domain; a domain other than air, land or sea is not rejected
			// here.
			if (phaseType == GamePhaseType.Battle && bc != null)
			{
				if (bc.domain == DomainType.Air)
				{
					if (!playablePhases.Contains(GamePhaseType.PreAerialBattle))
                    {
                        this.reasonNotPlayable = "Wrong battle domain";
                        return false;
					}
				}
				else if (bc.domain == DomainType.Land)
				{
					if (!playablePhases.Contains(GamePhaseType.PreGroundBattle))
					{
                        this.reasonNotPlayable = "Wrong battle domain";
                        return false;
					}
				}
				else if (bc.domain == DomainType.Sea)
				{
					if (!playablePhases.Contains(GamePhaseType.PreNavalBattle))
					{
                        this.reasonNotPlayable = "Wrong battle domain";
						return false;
					}
				}
			}
			else
			{
                this.reasonNotPlayable = "Wrong phase";
				return false;
			}
		}

		if (phaseType == GamePhaseType.Battle)
		{
			if (bc == null)
			{
				return false;
			}

			// The round check applies only while a round is in progress; with no current round the
			// event passes this step.
			if (bc.currentRound != null)
			{
				if (playableRounds == null || !playableRounds.Contains(bc.currentRound.type))
				{
                    this.reasonNotPlayable = "Wrong battle round";
                    return false;
				}
			}
		}

		int failedConditionNumber;
		// When the conditions hold, only the main effects are tried, and their failure does not
		// fall back to the alternative effects.
		if (this.evaluateConditions(sc, bc, out failedConditionNumber))
		{
			if (hasEffectsToApply(this.mainEffects, sc, bc, 0))
			{
				this.effectsToApply = this.mainEffects;
				isPlayable = true;
				return true;
			}
            this.reasonNotPlayable = "No effect can be applied";
            return false;
		}
		if (ListUtil.isNullOrEmpty(this.altEffects))
		{
            this.reasonNotPlayable = string.Format("Condition {0} failed and there is no alternative effect", failedConditionNumber);
            return false;
		}

		// The applicability test runs on a copy without ChangeAI effects, so an alternative list
		// holding only AI changes cannot make the event playable. The full altEffects list is
		// still the one chosen.
		List<GameEventEffect> effects = new List<GameEventEffect>(altEffects);
		effects.RemoveAll(e => e.type == GameEventEffectType.CE_ChangeAIEffect);

		if (hasEffectsToApply(effects, sc, bc, 0))
		{
			// Assigns the list itself rather than the filtered copy, keeping the reference
			// identity that toDictionary and staysActive rely on.
			this.effectsToApply = this.altEffects;
			isPlayable = true;
			return true;
		}

        this.reasonNotPlayable = string.Format("Condition {0} failed and no alternative effect can be applied", failedConditionNumber);
        return false;
	}

	public void setPlayableState(bool playable)
	{
		isPlayable = playable;
	}

	/// <summary>
	/// With AllConditions the loop stops at the first failure; with AnyCondition it stops at the
	/// first success, so if every condition fails, failedConditionNumber holds the last index. With
	/// checkAgain only whileCardIsActive conditions are evaluated. A null list, or no condition
	/// left to evaluate, yields true.
	/// </summary>
	private bool evaluateConditions(ScenarioController sc, BattleController bc, out int failedConditionNumber, bool checkAgain = false)
	{
		failedConditionNumber = -1;
		if (sc == null)
		{
			return false;
		}
		bool result = true;
		if (conditions != null)
		{
			for (int i = 0; i < conditions.Count; i++)
			{
				GameEventCondition gameEventCondition = conditions[i];
				if (gameEventCondition != null)
				{
					if(!checkAgain || gameEventCondition.whileCardIsActive)
					{   
						if (gameEventCondition.evaluate(side, sc, bc))
						{
							result = true;
							if (conditionsOp == CardConditionsOperator.AnyCondition)
							{
								break;
							}
							continue;
						}
						result = false;
						failedConditionNumber = i;
						if (conditionsOp == CardConditionsOperator.AllConditions)
						{
							break;
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Public form for an event that has already been played: it needs a chosen list, a recorded
	/// play turn and the current player on the event's side, and it tests effects due at the turns
	/// elapsed since that play.
	/// </summary>
	public bool hasEffectsToApply(ScenarioController sc, BattleController bc)
	{
		if (effectsToApply == null || effectsToApply.Count == 0 || sc == null || lastPlayTurn == -1)
		{
			return false;
		}
		if (sc.Players.current.nationSide != this.side)
		{
			return false;
		}
		return this.hasEffectsToApply(this.effectsToApply, sc, bc, turnsSincePlayed(sc.Current.currentTurn));
	}

	/// <summary>
	/// Answers whether any effect in the list could be applied at currentDelay turns after play.
	/// Callers pass 0 when testing a fresh play.
	/// </summary>
	private bool hasEffectsToApply(List<GameEventEffect> effectList, ScenarioController sc, BattleController bc, int currentDelay)
	{
		if (effectList == null || effectList.Count == 0 || sc == null)
		{
			return false;
		}
		// An event that is already active cannot apply its turn-0 effects a second time.
		if (isActive && currentDelay == 0)
        {
			return false;
        }

		// When every effect is still waiting for a later turn, the event is treated as having
		// something to apply.
		if (effectList.All(e => e.delay > currentDelay))
		{
			return true;
		}

		// ChangeAI effects are skipped in the check below unless the list holds nothing else. For
		// a list with ChangeAI and Damage effects both at delay 0, only the Damage effect is
		// tested.
		bool checkAIEffect = !effectList.All(e => e.type == GameEventEffectType.CE_ChangeAIEffect);

		for (int i = 0; i < effectList.Count; i++)
		{
			GameEventEffect gameEventEffect = effectList[i];
			if (gameEventEffect != null && gameEventEffect.delay == currentDelay && !gameEventEffect.applied)
			{
				if (!checkAIEffect || gameEventEffect.type != GameEventEffectType.CE_ChangeAIEffect)
				{
					// The fourth argument tells canBeApplied whether this is a delayed application
					// rather than the turn of play.
					if (gameEventEffect.canBeApplied(sc, bc, GameEventEffectTargetType.None, currentDelay != 0, false))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Does nothing unless updatePlayableState has chosen a list first. A fresh play of an inactive
	/// event records it in the history lists; a call without justPlayed only rewinds the effect
	/// cursor.
	/// </summary>
	public virtual void init(bool justPlayed, int curTurnNumber, int playOrder, GamePhaseType phase, Player currentPlayer)
	{
		if (this.effectsToApply == null)
		{
			return;
		}
		previousTargetType = GameEventEffectTargetType.None;

		if (justPlayed)
		{
			// A second play of an already active event returns here without touching the cursor or
			// the play history.
			if (isActive)
			{
				return;
			}
			phaseLastPlayed = phase;
            isActive = true;
            this.justPlayed = true;

			if (playTurns == null)
            {
                playTurns = new List<int>();
			}
			playTurns.Add(curTurnNumber);

			if (playTurnsCurrentPlayer == null)
			{
				playTurnsCurrentPlayer = new List<Player>();
			}
			playTurnsCurrentPlayer.Add(currentPlayer);

			if (playOrders == null)
			{
				playOrders = new List<int>();
			}
			playOrders.Add(playOrder);
		}

		currentEffectIndex = -1;
	}

	/// <summary>
	/// Advances the cursor and returns the first later effect whose delay equals the turns since
	/// the last play and that canBeApplied accepts. Played on turn 4 and asked on turn 5, only
	/// delay-1 effects qualify. It recurses past the others and returns null once the cursor
	/// reaches the last index.
	/// </summary>
	public GameEventEffect getNextEffect(ScenarioController sc, BattleController bc)
	{
		if (hasNoEffect)
		{
			return null;
		}
		if (effectsToApply == null || !isActive || lastPlayTurn == -1)
		{
			return null;
		}
		if (currentEffectIndex + 1 == effectsToApply.Count)
		{
			return null;
		}

		currentEffectIndex++;
		GameEventEffect gameEventEffect = effectsToApply[currentEffectIndex];
		int turnsSincePlayed = this.turnsSincePlayed(sc.Current.currentTurn);

		if (gameEventEffect != null && gameEventEffect.delay == turnsSincePlayed)
		{
			if (gameEventEffect.canBeApplied(sc, bc, previousTargetType, turnsSincePlayed != 0, false))
			{
				previousTargetType = gameEventEffect.targetType;
				return gameEventEffect;
			}
			// A rejected effect does not pass its target type on, so the next candidate is checked
			// with no previous target.
			previousTargetType = GameEventEffectTargetType.None;
			return this.getNextEffect(sc, bc);
		}
		return this.getNextEffect(sc, bc);
	}

	/// <summary>
	/// Resets every effect in both lists and returns those that were active, so the caller can undo
	/// them. In both lists, active is read before reset().
	/// </summary>
	public List<GameEventEffect> deactivate()
    {
		List<GameEventEffect> effectsToRemove = new List<GameEventEffect>();

		if (ListUtil.isNotEmpty(mainEffects))
		{
			var count = mainEffects.Count;
			for (int i = 0; i < count; i++)
			{
				GameEventEffect effect = mainEffects[i];
				if (effect != null)
				{
					if (effect.active)
					{
						effectsToRemove.Add(effect);
					}
					effect.reset();
				}
			}
		}
		if (ListUtil.isNotEmpty(altEffects))
		{
			var count = altEffects.Count;
			for (int i = 0; i < count; i++)
			{
				GameEventEffect effect = altEffects[i];
				if (effect != null)
				{
					if (effect.active)
					{
						effectsToRemove.Add(effect);
					}
					effect.reset();
				}
			}
		}

		// Clearing the chosen list makes updatePlayableState pick a list again before the event
		// can be replayed; the play history is kept.
		isActive = false;
		justPlayed = false;
		effectsToApply = null;

		return effectsToRemove;
	}

	// checks if the current event still has active effects to execute or upcoming effects that have
	// not been played but could be played in coming turns
	// active effects with values that can be rolled on the current scenario's dice are returned
	// in effectsToTest for AI evaluation
	public bool staysActive(ScenarioController sc, BattleController bc, ref List<GameEventEffect> effectsToDeactivate, ref List<GameEventEffect> effectsToTest)
    {
		// hasNoEffect ends the event at once, as does a phase of type None.
		if (sc == null || !isActive || hasNoEffect)
		{
			return false;
		}
		if (sc.Phases.current.type == GamePhaseType.None)
        {
			return false;
        }
		
		// Only the main-effect branch depends on conditions: conditions marked whileCardIsActive
		// are evaluated again, and a failure ends the event. An event running its alternative
		// effects skips this step.
		if(ReferenceEquals(effectsToApply, mainEffects) && ! this.evaluateConditions(sc, bc, out _, true))
        {
			return false;
        }

		return this.hasActiveEffects(sc, bc, ref effectsToDeactivate, ref effectsToTest) 
			|| this.hasUpcomingEffects(sc.Current.currentTurn);
    }

	// checks if the current event still has active effects to execute or upcoming effects that have
	// not been played but could be played in coming turns
	public bool staysActiveOnNextPhase(ScenarioController sc, BattleController bc, ref List<GameEventEffect> effectsToDeactivate)
	{
		if (sc == null || !isActive || hasNoEffect)
		{
			return false;
		}
		if (sc.Phases.current.type == GamePhaseType.None)
		{
			return false;
		}

		// Same rules as staysActive, but the conditions are evaluated without a battle controller.
		if (ReferenceEquals(effectsToApply, mainEffects) && !this.evaluateConditions(sc, null, out _, true))
		{
			return false;
		}

		return this.hasActiveEffectsOnNextPhase(sc, bc, ref effectsToDeactivate)
			|| this.hasUpcomingEffects(sc.Current.currentTurn);
	}

	/// <summary>
	/// Creates the output lists when they are null. Each active effect that reports it will not
	/// stay active goes into effectsToDeactivate. An active effect whose reported value is a
	/// possible die result goes into effectsToTest.
	/// </summary>
	private bool hasActiveEffects(ScenarioController sc, BattleController bc, 
									ref List<GameEventEffect> effectsToDeactivate, 
									ref List<GameEventEffect> effectsToTest)
    {
        if (sc == null || !isActive || effectsToApply == null || hasNoEffect)
        {
            return false;
        }

		if(effectsToDeactivate == null)
        {
			effectsToDeactivate = new List<GameEventEffect>();
        }

		if (effectsToTest == null)
		{
			effectsToTest = new List<GameEventEffect>();
		}

		bool hasActiveEffect = false;
        for (int i = 0; i < effectsToApply.Count; i++)
        {
            int value = -1;
			GameEventEffect effect = effectsToApply[i];
			if(effect != null && effect.active)
            {
				if (effect.staysActive(sc, bc, out value))
				{
					hasActiveEffect = true;
				}
				else
				{
					effectsToDeactivate.Add(effect);
				}
				// A value between -1 and DiceMaxValue excluding -1, such as 4 with a six-sided
				// maximum of 6, is a possible roll; -1 means no value was reported.
				if(value > -1 && value <= sc.DiceMaxValue)
                {
					effectsToTest.Add(effect);
                }
            }
        }

        return hasActiveEffect;
    }

	/// <summary>
	/// Like hasActiveEffects but asks each effect about the next phase, and collects no dice
	/// values.
	/// </summary>
	private bool hasActiveEffectsOnNextPhase(ScenarioController sc, BattleController bc,
		ref List<GameEventEffect> effectsToDeactivate)
	{
		if (!isActive || effectsToApply == null || hasNoEffect)
		{
			return false;
		}

		if (effectsToDeactivate == null)
		{
			effectsToDeactivate = new List<GameEventEffect>();
		}

		bool hasActiveEffect = false;
		for (int i = 0; i < effectsToApply.Count; i++)
		{
			GameEventEffect effect = effectsToApply[i];
			if (effect != null && effect.active)
			{
				if (effect.staysActiveOnNextPhase(sc, bc))
				{
					hasActiveEffect = true;
				}
				else
				{
					effectsToDeactivate.Add(effect);
				}
			}
		}

		return hasActiveEffect;
	}
    
	/// <summary>
	/// True while some effect has not been applied, has not failed its activation roll and has a
	/// delay still ahead or due now. Played on turn 2 and checked on turn 3, an unapplied delay-2
	/// effect counts.
	/// </summary>
	private bool hasUpcomingEffects(int turnCount)
    {
		if (!isActive || effectsToApply == null || lastPlayTurn == -1 || hasNoEffect)
		{
			return false;
		}
		for (int i = 0; i < effectsToApply.Count; i++)
        {
			GameEventEffect effect = effectsToApply[i];
			if (effect != null && !effect.activationDiceRollFailed && !effect.applied && effect.delay >= turnsSincePlayed(turnCount))
			{
				return true;
			}
		}
		return false;
    }
    


	/// <summary>
	/// Play history lists are written only when non-empty, and the cursor and chosen list only
	/// while active. The chosen list is saved as an enum by reference identity, and both effect
	/// lists are saved in order so fromDictionary can match them back by index.
	/// </summary>
	public override Dictionary<string, object> toDictionary()
	{
		Dictionary<string, object> dictionary = base.toDictionary();
        dictionary["hasNoEffect"] = hasNoEffect;
		dictionary["phaseLastPlayed"] = phaseLastPlayed;
        dictionary["isActive"] = isActive;
        dictionary["justPlayed"] = justPlayed;

        if(ListUtil.isNotEmpty(playTurns))
		{
			dictionary["playTurns"] = playTurns;
		}

		if(ListUtil.isNotEmpty(playTurnsCurrentPlayer))
		{
			dictionary["playTurnsCurPlayers"] = Util.coreModelsToGuidList(playTurnsCurrentPlayer);
		}

		if (ListUtil.isNotEmpty(playOrders))
		{
			dictionary["playOrders"] = playOrders;
		}

        if (this.isActive)
        {
            dictionary["currentEffectIndex"] = currentEffectIndex;

            CardAppliedEffects affectsToApply;
            // A list that is neither mainEffects nor altEffects by reference is saved as None and
            // reloads as null.
            if(ReferenceEquals(this.effectsToApply, mainEffects))
            {
                affectsToApply = CardAppliedEffects.Main;
            }
            else if(ReferenceEquals(this.effectsToApply, altEffects))
            {
                affectsToApply = CardAppliedEffects.Alternative;
            }
            else
            {
                affectsToApply = CardAppliedEffects.None;
            }
            dictionary["effectsToApply"] = affectsToApply;
        }

		List<object> altEffectList = new List<object>();
		for (int i = 0; i < altEffects.Count; i++)
		{
			altEffectList.Add(altEffects[i].toDictionary());
		}
		dictionary["altEffects"] = altEffectList;
		List<object> mainEffectList = new List<object>();
		for (int j = 0; j < mainEffects.Count; j++)
		{
			mainEffectList.Add(mainEffects[j].toDictionary());
		}
		dictionary["effects"] = mainEffectList;
		return dictionary;
	}


	/// <summary>
	/// With fromSave false the definition is built from data: side, effect instances, conditions,
	/// operator, texts and playable phases and rounds. With fromSave true, saved state is copied
	/// onto objects that must already exist. isActive and justPlayed are read in both modes.
	/// </summary>
	public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (parser == null)
        {
            return false;
        }

		base.fromDictionary(parser, fromSave);

		isActive = ParserUtil.GetBoolean(parser, "isActive", isActive);
		justPlayed = ParserUtil.GetBoolean(parser, "justPlayed", justPlayed);

		if (!fromSave)
        {
            // The side is built from its id only; updateIdModels later replaces it with the
            // scenario's NationSide that has this id.
            side = new NationSide(ParserUtil.GetGuid(parser, "sideId", Guid.Empty));

            altEffects = new List<GameEventEffect>();
            if (parser.ContainsKey("altEffects"))
            {
                List<object> altEffectList = ParserUtil.GetGeneric<List<object>>(parser, "altEffects", null);
                if (altEffectList != null)
                {
                    // get effect by effect
                    for (int i = 0; i < altEffectList.Count; i++)
                    {
                        Dictionary<string, object> effectFileData = altEffectList[i] as Dictionary<string, object>;
						if (effectFileData != null)
                        {
							// load the type
							GameEventEffectType effectType = ParserUtil.GetString(effectFileData, "type").str2EnumType(GameEventEffectType.CE_None);
							if (effectType != GameEventEffectType.CE_None)
							{
								//create the effect and set the type and pass the params
								Type instanciatorType = GameEventEffect.effectTypesClassMapping[effectType];
								GameEventEffect gameEventEffect = Activator.CreateInstance(instanciatorType) as GameEventEffect;
								// The owning event is set before the effect parses its data; the
								// type is set only after a successful parse, and an effect that
								// fails to parse is dropped.
								gameEventEffect.evt = this;
								if (gameEventEffect.fromDictionary(effectFileData))
								{
									gameEventEffect.type = effectType;
									// add the effect to alt effects
									altEffects.Add(gameEventEffect);
								}
							}
						}
                    }
                }
            }
            mainEffects = new List<GameEventEffect>();
            if (parser.ContainsKey("effects"))
			{
                List<object> mainEffectList = ParserUtil.GetGeneric<List<object>>(parser, "effects", null);
				if (mainEffectList != null)
                {
					// get effect by effect
					for (int i = 0; i < mainEffectList.Count; i++)
					{
						Dictionary<string, object> effectFileData = mainEffectList[i] as Dictionary<string, object>;
                        if (effectFileData != null)
                        {
							// load the type
							GameEventEffectType effectType = ParserUtil.GetString(effectFileData, "type").str2EnumType(GameEventEffectType.CE_None);
							if (effectType != GameEventEffectType.CE_None)
							{
								//create the effect and set the type and pass the params
								Type instanciatorType = GameEventEffect.effectTypesClassMapping[effectType];
								GameEventEffect gameEventEffect = Activator.CreateInstance(instanciatorType) as GameEventEffect;
                                gameEventEffect.evt = this;
                                if (gameEventEffect.fromDictionary(effectFileData))
								{
									gameEventEffect.type = effectType;
									// add the effect
									mainEffects.Add(gameEventEffect);
								}
							}
						}
					}
				}
			}
            if (parser.ContainsKey("conditions"))
            {
                List<object> conditionsList = ParserUtil.GetGeneric<List<object>>(parser, "conditions", null);
                if (conditionsList != null)
                {
                    this.conditions = new List<GameEventCondition>();
                    for (int i = 0; i < conditionsList.Count; i++)
                    {
                        Dictionary<string, object> convertedCondition = conditionsList[i] as Dictionary<string, object>;
                        if (convertedCondition != null)
                        {
                            // A leading "CC_" is removed before the type name is parsed.
                            GameEventConditionType conditionType = ParserUtil.GetString(convertedCondition, "type").Replace("CC_", "").str2EnumType<GameEventConditionType>();
                            if (conditionType != GameEventConditionType.None)
                            {
                                GameEventCondition cardCondition = Activator.CreateInstance(GameEventCondition.cardConditionsTypeMapping[conditionType]) as GameEventCondition;
                                cardCondition.whileCardIsActive = ParserUtil.GetBoolean(convertedCondition, "whileCardActive");

                                Dictionary<string, object> convertedParameters = ParserUtil.GetGeneric<Dictionary<string, object>>(convertedCondition, "conditionParameters", null);

                                // A condition without a conditionParameters object, or one that
                                // fails to parse, is left out of the list.
                                if (convertedParameters != null && cardCondition.fromDictionary(convertedParameters))
                                {
                                    this.conditions.Add(cardCondition);
                                }
                            }
                        }
                    }
                }
            }


            conditionsOp = ParserUtil.GetString(parser, "conditionsOp").str2EnumType<CardConditionsOperator>();
            description = ParserUtil.GetString(parser, "description");
			mainEffectDescription = ParserUtil.GetString(parser, "mainEffectDescription");
			tutorial = ParserUtil.GetBoolean(parser, "tutorial", false);
			aiPriority = ParserUtil.GetInt32(parser, "aiPriority", aiPriority);
            playablePhases = new List<GamePhaseType>();
			if (parser.ContainsKey("playablePhases"))
			{
				var phases = ParserUtil.GetGeneric<List<object>>(parser, "playablePhases", new List<object>());
                for (int i = 0; i < phases.Count; i++)
				{
                    playablePhases.Add(((string) phases[i]).str2EnumType<GamePhaseType>());
				}
			}

			if (parser.ContainsKey("playableRounds"))
			{
				// Rounds are stored as ids and turned into BattleRoundType objects carrying only
				// the id until updateIdModels resolves them.
				var rounds = ParserUtil.GetGuidList(parser, "playableRounds");
				if (rounds != null)
				{
					playableRounds = new List<BattleRoundType>();
					for (int i = 0; i < rounds.Count; i++)
					{
						playableRounds.Add(new BattleRoundType(rounds[i]));
					}
				}
			}
        }

        else
        {
            hasNoEffect = ParserUtil.GetBoolean(parser, "hasNoEffect", hasNoEffect);

			if(parser.ContainsKey("phaseLastPlayed"))
            {
				phaseLastPlayed = ParserUtil.GetString(parser, "phaseLastPlayed").str2EnumType(GamePhaseType.None);
            }
			
            // isActive has already been read above, so the chosen list is restored only for an
            // event saved as active.
            if(isActive)
            {
                currentEffectIndex = ParserUtil.GetInt32(parser, "currentEffectIndex", currentEffectIndex);
				CardAppliedEffects affectsToApply = ParserUtil.GetString(parser, "effectsToApply").str2EnumType(CardAppliedEffects.None);
				switch (affectsToApply)
				{
				    case CardAppliedEffects.None:
				        this.effectsToApply = null;
				        break;
				    case CardAppliedEffects.Alternative:
				        this.effectsToApply = this.altEffects;
				        break;
				    case CardAppliedEffects.Main:
				        this.effectsToApply = this.mainEffects;
				        break;
				}
            }

			if (parser.ContainsKey("altEffects")) // there could be no alt effects value
			{
				var effectsData = ParserUtil.GetGeneric<List<object>>(parser, "altEffects", null);

				if (effectsData != null)
				{
					//check each data value
					for (int i = 0; i < effectsData.Count; i++)
					{
						Dictionary<string, object> effectFileData = effectsData[i] as Dictionary<string, object>;

						if (effectFileData != null)
						{
							//pass the params to the associated effect
							GameEventEffect effect = i < this.altEffects.Count ? this.altEffects[i] : null;
							if (effect != null)
							{
								effect.fromDictionary(effectFileData, true);
							}
						}
					}
				}
			}

			if (parser.ContainsKey("effects")) // there could be no main effects value
			{
				var effectsData = ParserUtil.GetGeneric<List<object>>(parser, "effects", null);

				if (effectsData != null)
				{
					//check each data value
					for (int i = 0; i < effectsData.Count; i++)
					{
						Dictionary<string, object> effectFileData = effectsData[i] as Dictionary<string, object>;

						if (effectFileData != null)
						{
							//pass the params to the associated effect
							GameEventEffect effect = i < this.mainEffects.Count ? this.mainEffects[i] : null;
							if (effect != null)
							{
								effect.fromDictionary(effectFileData, true);
							}
						}
					}
				}
			}


			// An event saved as inactive has its effects reset after their state is loaded, so
			// none of them starts out active or applied.
			if (!isActive)
            {
				if (ListUtil.isNotEmpty(mainEffects))
                {
					var count = mainEffects.Count;
					for (int i = 0; i < count; i++)
					{
						mainEffects[i].reset();
					}
				}
				if (ListUtil.isNotEmpty(altEffects))
				{
					var count = altEffects.Count;
					for (int i = 0; i < count; i++)
					{
						altEffects[i].reset();
					}
				}
            }

            if (parser.ContainsKey("playOrders"))
			{
				List<object> converted = parser["playOrders"] as List<object>;
				if (converted != null)
                {
					playOrders = new List<int>();
					for (int i = 0; i < converted.Count; i++)
					{
						// Convert.ToInt32 accepts any parsed numeric type, so whole numbers read
						// back as a wider integer or floating-point type still load.
						playOrders.Add(Convert.ToInt32(converted[i]));
					}
				}
			}
			if (parser.ContainsKey("playTurns"))
            {
				List<object> converted = parser["playTurns"] as List<object>;
                if (converted != null)
                {
					playTurns = new List<int>();
					for (int i = 0; i < converted.Count; i++)
					{
						playTurns.Add(Convert.ToInt32(converted[i]));
					}
				}
            }

			if (parser.ContainsKey("playTurnsCurPlayers"))
			{
				var playersTurn = ParserUtil.GetGuidList(parser, "playTurnsCurPlayers");
				if (playersTurn != null)
				{
					playTurnsCurrentPlayer = new List<Player>();
					for (int i = 0; i < playersTurn.Count; i++)
					{
						playTurnsCurrentPlayer.Add(new Player(playersTurn[i]));
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Must run after loading and before use, since side, conditions, effects, play history players
	/// and playable rounds hold objects built from ids. Entries the scenario lookups leave null are
	/// removed from the player history and round lists.
	/// </summary>
	public virtual void updateIdModels(ScenarioController sc)
	{
		if(this.side != null)
		{
			this.side = sc.NationSides[this.side.id];
		}

		if(this.conditions != null)
        {
			for (int i = 0; i < this.conditions.Count; i++)
			{
				this.conditions[i].updateIdModels(sc);
			}
        }

		if(this.altEffects != null)
		{
			for (int i = 0; i < this.altEffects.Count; i++)
			{
				this.altEffects[i].updateIdModels(sc);
			}
		}

		if (this.mainEffects != null)
		{
			for (int i = 0; i < this.mainEffects.Count; i++)
			{
				this.mainEffects[i].updateIdModels(sc);
			}
		}

		if (playTurnsCurrentPlayer != null)
		{
			for (int i = 0; i < playTurnsCurrentPlayer.Count; i++)
			{
				playTurnsCurrentPlayer[i] = sc.Players[playTurnsCurrentPlayer[i].id];
			}
			playTurnsCurrentPlayer.RemoveAll(p => p == null);
		}

		if (playableRounds != null)
		{
			// Round types are resolved through the scenario's Battle phase.
			PhaseBattle phaseBattle = sc.Phases.getPhase(GamePhaseType.Battle) as PhaseBattle;
			for (int i = 0; i < playableRounds.Count; i++)
			{
				playableRounds[i] = phaseBattle.getRoundType(playableRounds[i].id);
			}
			playableRounds.RemoveAll(e => e == null);
		}
	}

	/// <summary>
	/// Main effects are searched before alternative effects; null is returned when no effect has
	/// the id.
	/// </summary>
	public GameEventEffect getEffect(Guid effectId)
	{
		if (ListUtil.isNotEmpty(this.mainEffects))
		{
			for (int i = 0; i < mainEffects.Count; i++)
			{
				if (mainEffects[i] != null && mainEffects[i].id == effectId)
				{
					return mainEffects[i];
				}
			}
		}
		if (ListUtil.isNotEmpty(altEffects))
		{
			for (int i = 0; i < altEffects.Count; i++)
			{
				if (altEffects[i] != null && altEffects[i].id == effectId)
				{
					return altEffects[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// By default only the chosen list is searched, and the result is empty when no list is chosen.
	/// With onlyToApply false, the search covers main effects and then alternative effects, in that
	/// order.
	/// </summary>
	public List<T> getEffects<T>(bool onlyToApply = true) where T : GameEventEffect
	{
		List<GameEventEffect> list = new List<GameEventEffect>();
		List<T> effects = new List<T>();

		if (onlyToApply)
		{
			if(effectsToApply == null)
            {
				return effects;
            }
			list.AddRange(effectsToApply);
		}
		else
        {
			if(ListUtil.isNotEmpty(mainEffects))
            {
				list.AddRange(mainEffects);
			}
			if(ListUtil.isNotEmpty(altEffects))
            {
				list.AddRange(altEffects);
            }
		}

		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] is T)
			{
				effects.Add(list[i] as T);
			}
		}
		return effects;
	}
}
