/*
 * Base for every game phase: it holds the phase's configuration and schedule, its modifier list,
 * and the lifecycle hooks a phase controller calls. Subclasses override the hooks and call base
 * first, so these null checks and canExecute act as gates. Those hooks are earlyInit, initialize,
 * applyMapModification, execute or executeAI, and the two endExecute overloads. The constructor
 * runs reset, which restores shared defaults and then calls resetImpl for subclass defaults.
 * isActive combines the turn schedule with canExecute, and toDictionary and fromDictionary move
 * the configuration to and from key-value data.
 */
using System;
using System.Collections.Generic;

public abstract class Phase : IModifiable
{
    /// <summary>
    /// Callback a phase uses to pass itself; reset sets it to null, so the owner must assign it
    /// again after every reset.
    /// </summary>
    public CommonDelegates.VoidDelegate onAutoPass;

    public string name { get; set; }

    public string description { get; set; }

    public string initSceneName { get; set; }

    public bool cancelInitScene { get; protected set; }

    public bool enabled { get; set; }

    public bool showTutorial { get; set; }

    public bool showNextPhaseButton { get; set; }

    public bool hideHUD { get; set; }

    public int beginTurn { get; set; }

    public bool isAIPlayable { get; set; }

    public bool hasPlayableCards { get; set; }

    public bool debugPausePhase { get; set; }

    protected ModificatorList modificators { get; set; }

    public bool showTitle { get; set; }

    public GamePhaseType type { get; protected set; }

    protected List<int> inactiveTurns { get; set; }

    protected bool executionSuccess { get; set; }

    protected Phase() 
    {
        // Set before reset and never touched by reset, so this default survives every later reset.
        isAIPlayable = true;//Default value

        // Virtual call: the derived resetImpl runs before the derived constructor's body.
        reset();
    }

    public bool isControllableMovementPhase
    {
        get
        {
            return type == GamePhaseType.AerialDefenseMovement ||
                    type == GamePhaseType.AerialMovement ||
                    type == GamePhaseType.LandMovement ||
                    type == GamePhaseType.NavalMovement;
        }
    }

    /// <summary>
    /// None here; movement phases override it to name the domain their units move in.
    /// </summary>
    public virtual DomainType ControllableMoveDomain { get { return DomainType.None; } }

    public virtual bool canExecute(ScenarioController sController)
    {
        return true;
    }

    public virtual void earlyInit(ScenarioController sController)
    {
    }

    public virtual bool initialize(ScenarioController sController)
    {
        if (sController == null)
            return false;

        if (!canExecute(sController))
            return false;

        return true;
    }

    /// <summary>
    /// A null map returns false and leaves the HUD untouched. Otherwise the next-phase button
    /// follows showNextPhaseButton and recently active cards shake.
    /// </summary>
    public virtual bool applyMapModification(Map map)
    {
        if (map != null)
        {
            GSM.hud.showNextPhaseButton(showNextPhaseButton);

            GSM.guiCards.shakeRecentlyActiveCards();

            return true;
        }
        return false;
    }

    public virtual bool execute(ScenarioController sController)
    {
        if (sController == null)
            return false;

        return true;
    }

    /// <summary>
    /// Refuses unless the current player is computer-controlled.
    /// </summary>
    public virtual bool executeAI(ScenarioController sController, Map map)
    {
        if (sController == null || map == null || sController.Players.current.playerType != PlayerType.Computer)
            return false;

        return true;
    }

    public virtual bool endExecute(ScenarioController sController)
    {
        if (sController == null)
            return false;

        return true;
    }

    public virtual bool endExecute(Map map)
    {
        if (map == null)
            return false;

        return true;
    }

    public virtual bool isActive(ScenarioController sController)
    { 
        if (!isActiveForScenario(sController))
            return false;

        if(!canExecute(sController))
            return false;

        return true;
    }

    /// <summary>
    /// Dereferences sController, so it must not be null. Example: beginTurn 3 on turn 2 gives
    /// false; turn 5 listed in inactiveTurns gives false on turn 5 only.
    /// </summary>
    public virtual bool isActiveForScenario(ScenarioController sController)
    {
        int currentTurn = sController.CurrentTurn;
        if (this.beginTurn > currentTurn)
            return false;

        if (!this.enabled)
            return false;

        if (inactiveTurns != null && inactiveTurns.Contains(currentTurn))
            return false;

        return true;
    }

    /// <summary>
    /// Leaves description, showTutorial, inactiveTurns, isAIPlayable and hasPlayableCards
    /// unchanged. Modifiers are cleared in place, not replaced.
    /// </summary>
    public void reset(bool loading = false)
    {
        name = string.Empty;
        initSceneName = string.Empty;
        enabled = true;
        hideHUD = false;
        showTitle = true;
        type = GamePhaseType.None;
        beginTurn = 0;
        if (modificators != null)
            modificators.clear();
        debugPausePhase = false;
        executionSuccess = false;

        onAutoPass = null;

        resetImpl(loading);
    }

    public virtual void resetImpl(bool loading = false)
    {

    }

    #region IModifiable
    /// <summary>
    /// The list is created on first use, so a phase without modifiers keeps it null.
    /// </summary>
    public void AddModifier(Modificator mod)
    {
        if (modificators == null)
            modificators = new ModificatorList();

        modificators.add(mod);
    }

    public void AddModifiers(ModificatorList modList)
    {
        if (modList == null)
            return;

        if (modificators == null)
            modificators = new ModificatorList();

        modificators.add(modList);
    }

    public void RemoveModifier(Modificator mod, bool force = false)
    {
        if (modificators != null)
            modificators.remove(mod, force);
    }

    public void RemoveModifiers(CoreModel origin, bool force = false)
    {
        if (modificators != null)
            modificators.remove(origin, force);
    }

    public void RemoveModifiers(ModificatorEffectType modType, bool force = false)
    {
        if (modificators != null)
            modificators.remove(modType, force);
    }

    public void removeModificatorsFromEffects(List<DisplayMessageEffect> effects, bool force = false)
    {
        // Does nothing when there is no list or it is empty.
        if (effects == null || Util.isNullOrEmpty(modificators))
            return;

        for (int i = 0; i < effects.Count; i++)
        {
            modificators.remove(effects[i], force);
        }
    }

    /// <summary>
    /// Callers always receive a new list object, even when the phase has no modifiers.
    /// </summary>
    public ModificatorList GetModifiers()
    {
        if (modificators == null)
            return new ModificatorList();

        return new ModificatorList(modificators);
    }

    #endregion

    public virtual void onExecutionSuccess()
    {
        executionSuccess = true;
    }

    /// <summary>
    /// inactiveTurns is stored as the phase's own list, not a copy.
    /// </summary>
    public virtual Dictionary<string, object> toDictionary()
    {
        var def = new Dictionary<string, object>();
        def["description"] = this.description;
        def["enabled"] = this.enabled;
        def["beginTurn"] = this.beginTurn;
        def["type"] = this.type;
        def["showTutorial"] = this.showTutorial;
        def["inactiveTurns"] = this.inactiveTurns;
        if (modificators != null)
            def["modificators"] = this.modificators.toDictionary();

        return def;
    }

    /// <summary>
    /// Every missing key keeps the current value as its default, so partial data only overrides
    /// what it names.
    /// </summary>
    public virtual bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (parser == null)
            return false;

        description = ParserUtil.GetString(parser, "description", description);
        enabled = ParserUtil.GetBoolean(parser, "enabled", enabled);
        showTutorial = ParserUtil.GetBoolean(parser, "showTutorial", showTutorial);
        beginTurn = ParserUtil.GetInt32(parser, "beginTurn", beginTurn);
        type = EnumTypes.str2EnumType<GamePhaseType>(ParserUtil.GetString(parser, "type", this.type.ToString()));

        if (parser.ContainsKey("inactiveTurns"))
        {
            // A value that is not a list counts as zero turns and leaves inactiveTurns empty.
            var turns = parser["inactiveTurns"] as List<object>;
            int count = turns == null ? 0 : turns.Count;
            if (inactiveTurns == null)
                inactiveTurns = new List<int>();
            else
                inactiveTurns.Clear();

            int turn = 0;
            for (int i = 0; i < count; i++)
            {
                // Entries that cannot be converted are skipped, e.g. [2, "x", 5] becomes [2, 5].
                try { turn = Convert.ToInt32(turns[i]); }
                catch { continue; }
                inactiveTurns.Add(turn);
            }
        }

        if (parser.ContainsKey("modificators"))
        {
            // Replaces any existing modifiers rather than merging them.
            modificators = new ModificatorList();
            modificators.fromDictionary(ParserUtil.GetGeneric<Dictionary<string, object>>(parser, "modificators"));
        }


        return true;
    }

    public virtual void updateIdModels(ScenarioController sc)
    {
        if (modificators != null)
            modificators.updateIdModels(sc);
    }

    public override string ToString()
    {
        return string.Format("[Phase: name={0}, type={1}]", this.name, this.type);
    }
}
