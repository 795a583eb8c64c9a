/*
 * Runs the on-screen resolution of one battle held by the current battle phase's controller. Start
 * builds counters for both sides. Each phase change then goes through nextBattlePhase, which asks
 * the controller to advance and calls updateOnNewPhase to run the init method for the new phase.
 * Most init methods either skip straight to the next phase or call updateRoundInfos, which logs
 * the phase and then either begins it at once or shows a phase title whose completion runs the
 * action stored in onBeginNewRound. Dice are rolled by the fight button or by a timed Invoke of
 * launchDice, and each shot's dice box calls back into the class to fire the next unit or end the
 * phase. Panic and death animations share the animToWait counter, and a phase is closed only when
 * every animation it started has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

#pragma warning disable CS0649

/** 
 * \brief Graphical class to handle the battle resolution
 * 
 * It relies on the classes present in the battle folder
 * 
 **/
public class GUIBattle : MonoBehaviour
{
    #region ATTRIBUTES
    public GUIBattleAudioClips audioClips = new GUIBattleAudioClips();

    public string forcedDices = "";

    public CanvasGroup canvasGroup;

    public Transform window;

    public RectTransform unitLeftCombatARoot;

    public RectTransform unitLeftCombatBRoot;

    public RectTransform unitLeftHQRoot;

    public RectTransform unitLeftLeaderRoot;

    public RectTransform unitLeftPlaneRoot;

    public RectTransform unitLeftPanicRoot;

    public RectTransform unitLeftDeadRoot;

    public RectTransform unitLeftShotPos;

    public RectTransform unitRightCombatARoot;

    public RectTransform unitRightCombatBRoot;

    public RectTransform unitRightHQRoot;

    public RectTransform unitRightLeaderRoot;

    public RectTransform unitRightPlaneRoot;

    public RectTransform unitRightPanicRoot;

    public RectTransform unitRightDeadRoot;

    public RectTransform unitRightShotPos;

    public RectTransform cardsAttackerAnchor;

    public RectTransform cardsDefenderAnchor;

    public RectTransform cardsPlayAnchor;

    public GUIBattleSettings settings;

    public GUIBattleBattlefield guiBattlefield;

    public GUIBattleHUD battleHUD;

    public GUIBattlePhaseTitle phaseTitle;

    public UnitStackViewer stackViewer;

    public GUIBattleLogViewer logView;

    public GameObject chooseRangeDialog;

    public VirtualSupportUnitView leftVirtualSupport;
    public VirtualSupportUnitView rightVirtualSupport;

    /// <summary>
    /// Width and height given by addUnit to every counter that is not a leader; leaders get
    /// leaderCounterSize instead, so they stand out in their own root.
    /// </summary>
    public int counterSize = 80;

    public int leaderCounterSize = 90;

	public AudioClip onDiceLaunchClip;

    /// <summary>
    /// Delay in seconds before the timed launchDice set up by launchDiceForAI fires.
    /// SetPauseDuration changes it, and the value float.MaxValue turns the automatic roll off so
    /// the player must click.
    /// </summary>
    protected float pauseBetweenRoundsDuration = 5.0f;

    /// <summary>
    /// View of the unit whose shot is being resolved. launchDice removes the highlight from the
    /// previous one before it picks the next, and the shot callbacks read it when the dice box
    /// finishes.
    /// </summary>
    protected BattleUnitView currentAttackingUnitView;

    /// <summary>
    /// Every counter created through addUnit. viewForCombatUnit searches it by unit id,
    /// updateBattleUnitViews refreshes it, and updatePanicDeathRoot removes entries whose game
    /// objects it destroys.
    /// </summary>
    protected List<BattleUnitView> battleUnitViews = new List<BattleUnitView>();

    /// <summary>
    /// Set by SetPauseDuration when the pause equals float.MaxValue; while true, launchDiceForAI
    /// schedules nothing and rolls wait for the fight button.
    /// </summary>
    private bool pauseBetweenRoundsInfinite = false;

    /// <summary>
    /// Result of the most recent shot, computed when the dice roll is over and read again later by
    /// onUnitFired and updatePanicDeath, once the dice box animation calls back.
    /// </summary>
    protected AttackResultType lastAttackResult;

    /// <summary>
    /// Leader counters for each side, created in Start and replaced or updated when a played card
    /// changes a leader. Either can be null when that side has no leader, because addUnit returns
    /// null for a null unit.
    /// </summary>
    protected BattleUnitView atkLeaderView = null;
    protected BattleUnitView defLeaderView = null;

    /// <summary>
    /// Battle phase that owns the controller; battleCtrl reads through it, so it must be assigned
    /// (in Awake) before any other member is used.
    /// </summary>
    protected PhaseBattle pPhase = null;

    /// <summary>
    /// Number of panic, wound and death tweens started but not yet completed. Their completion
    /// handlers decrement it and only the one that brings it back to zero closes the phase;
    /// updatePanicDeathRoots does nothing while it is above zero.
    /// </summary>
    protected int animToWait = 0;

    /// <summary>
    /// Running totals of panicked and dead counters per side, shown by the HUD;
    /// increasePanicDeathCount is the only place that raises them.
    /// </summary>
    protected int atkPanicDeathCount = 0;
    protected int defPanicDeathCount = 0;

    /// <summary>
    /// Action run by onRoundTitleComplete once a phase title has finished showing. Each phase that
    /// needs a deferred start overwrites it; when it is null that handler simply advances the
    /// battle phase.
    /// </summary>
    protected CommonDelegates.VoidDelegate onBeginNewRound;

    /// <summary>
    /// Hot-seat status lines per side. They are emptied at the start of the panic and loss steps
    /// and rebuilt by updateHotSeatDeathStatusDesc.
    /// </summary>
    protected string hotSeatAtkStatus;
    protected string hotSeatDefStatus;

    protected readonly float postRoundDelay = 0.75f;

    /// <summary>List of all the unit root to update </summary>
    protected List<RectTransform> rootListsToUpdate = null;

    /// <summary>
    /// Phase in force before the last change. It is written just before the controller advances, so
    /// updateOnNewPhase can stop shot sounds after a shooting phase and initPursuitPhase can tell
    /// whether the pursuit views were already rebuilt.
    /// </summary>
    protected BattlePhaseType previousPhase;

    protected readonly Color failedShotColor = new Color(0.3f, 0.3f, 0.3f);
    protected readonly Color successShotColor = Color.yellow;

    // Card chosen by the AI to be played
    protected Card cardToPlayAI = null;

    /// <summary>
    /// Becomes true once the end-of-battle step has run; from then on the fight button closes the
    /// scene instead of rolling dice.
    /// </summary>
    protected bool isOver = false;

    // for debugging, save the calculations in 2 separate logfiles.
    protected FileLogger logFile;

    #endregion // ATTRIBUTES

    #region ACCESSORS

    /// <summary>Getter of currently displayed BattleController
    /// </summary>
    protected BattleController battleCtrl
    {
        // Read through pPhase on every access, so the class always shows whatever controller the
        // phase holds at that moment.
        get { return pPhase.battleCtlr; }
    }

    /// <summary>Getter of current round of current BattleController
    /// </summary>
    protected BattleRound currentRound
    {
        // Null-conditional access, so this yields null when there is no controller or no round in
        // progress.
        get { return battleCtrl?.currentRound; }
    }

    /// <summary>Current battle phase of current BattleController
    /// </summary>
    protected BattlePhaseType currentBattlePhase
    {
        get
        {
            // Falls back to Start when there is no controller. updateOnNewPhase handles Start in
            // its default branch, which opens a sync round.
            return (battleCtrl != null) ? battleCtrl.currentBattlePhase : BattlePhaseType.Start;
        }
    }

    #endregion // ACCESSORS

    #region UNITY METHODS

    /// <summary>Initializes the attributes at the creation </summary>
    private void Awake()
    {
        // The cast fails if the global current phase is not a battle phase, and every later
        // battleCtrl access depends on this assignment.
        pPhase = (PhaseBattle)GM.currentPhase;
        settings.Init(this);

        if (SharedData.debugMode)
        {
            // each battle gets a separate logfile
            var now = System.DateTime.Now;
            // The date and time fields are joined in year, month, day, hour, minute, second order,
            // with no separators and no zero padding.
            string time = now.Year + "" + now.Month + "" + now.Day +
                      "" + now.Hour + "" + now.Minute + "" + now.Second;
            // The log file name combines scenario name, current turn, current player, region name
            // and the time stamp built above.
            string logfilename= string.Format("{0}_BattleLog_T{1}_{2}_{3}_{4}.log", GM.currentScenario.name, GM.currentScenario.currentTurn, GM.currentPlayer.DisplayName, battleCtrl.region.name, time);
            this.logFile = new FileLogger(PathGameData.PathToLogDir, logfilename);
        }
    }

    protected void Start()
    {
        // We configure the main scene
        if (window != null)
        {
            // The window starts at zero scale and tweens up to full size over 0.4 seconds with a
            // cubic ease-in, while the canvas group fades in over 1.5 seconds.
            window.localScale = Vector3.zero;
            window.DOScale(Vector3.one, 0.4f)
                .SetEase(Ease.InCubic);
        }

        if (canvasGroup != null)
        {
            // Fade in
            canvasGroup.alpha = 0.0f;
            canvasGroup.DOFade(1.0f, 1.5f);
        }

        // Launches the battle sound
        MonoSingleton<SoundManager>.Instance.loopAmbientSnd = true;

        // Ambient music is chosen by battle domain: air and land have their own lists, and any
        // other domain falls through to the naval list.
        List<string> backgroundMusic = battleCtrl.domain == DomainType.Air ? GM.currentScenario.ambientAirBattleSounds
            : battleCtrl.domain == DomainType.Land ? GM.currentScenario.ambientLandBattleSounds
            : GM.currentScenario.ambientNavalBattleSounds;

        backgroundMusic = PathGameData.LocateAudioFiles(GM.currentScenario, backgroundMusic);

        MonoSingleton<SoundManager>.Instance.playRandomAmbientSnd(backgroundMusic, string.Empty, ".ogg");

        // Leader counters are created first and go to their dedicated roots. A missing leader
        // yields a null view, which later leader code checks for.
        Unit atkLeader = battleCtrl.combatLeader(BattleRole.Attacker);
        Unit defLeader = battleCtrl.combatLeader(BattleRole.Defender);

        atkLeaderView = addUnit(unitLeftLeaderRoot, atkLeader, BattleRole.Attacker, false);
        defLeaderView = addUnit(unitRightLeaderRoot, defLeader, BattleRole.Defender, false);

        // Creates the battle GUI from model
        if (battleHUD != null)
        {
            battleHUD.init(battleCtrl);

            // The morale boxes are filled before any unit counter exists; updateBonus is called
            // again further down, after the counters are built.
            battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battlePosition(BattleRole.Attacker));
            battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battlePosition(BattleRole.Defender));

            updateBonus();
        }

        // Attacker units are placed in the left roots and defender units in the right roots, with
        // the layout applied once per side at the end of setPlayerUnits.
        setPlayerUnits(battleCtrl.attackerUnits, BattleRole.Attacker);
        setPlayerUnits(battleCtrl.defenderUnits, BattleRole.Defender);

        if (battleHUD != null)
        {

            battleHUD.setGeoInfo(battleCtrl.getMainAttackerConnection(), battleCtrl.terrain);


            // set sides now after the potential Attacker change in BattleController (when an attacker joins the battle after the first attacker)
            battleHUD.setSides(battleCtrl.nationSide(BattleRole.Attacker), battleCtrl.nationSide(BattleRole.Defender));

            string title = battleCtrl.isFortressAssault ? string.Format(L.str("Battle_HUD_Assault_Title"), L.str(battleCtrl.region.structure.name)) : string.Format(L.str("Battle_HUD_Title"), L.str(battleCtrl.region.name));
            battleHUD.setTitle(title);
        }

        // Sets the training trials remaining
        updateVirtualSupportUnits();

        // Step-loss and panic boxes for both sides start at zero.
        battleHUD.setPlayerStepLost(0, battleCtrl.battlePosAtk());
        battleHUD.setPlayerStepLost(0, battleCtrl.battlePosDef());

        battleHUD.setPlayerPanic(0, battleCtrl.battlePosAtk());
        battleHUD.setPlayerPanic(0, battleCtrl.battlePosDef());

        ScenarioController sc = GM.sc;
        // Both sides' playable cards are refreshed for the battle game phase before the card GUI
        // is configured, so each hand reflects this battle.
        sc.Cards.updatePlayableCards(battleCtrl.attacker, sc, battleCtrl, GamePhaseType.Battle);
        sc.Cards.updatePlayableCards(battleCtrl.defender, sc, battleCtrl, GamePhaseType.Battle);

        GSM.guiCards.showPlayerHandBackground(false);

        PhaseMessageManager pmm = MonoSingleton<PhaseMessageManager>.Instance;

        // The start messages receive nextBattlePhase as their continuation, so the first real
        // phase begins only after those messages have been handled.
        pmm.displayMessagesOnBattlePhaseStart(BattlePhaseType.Start, battleCtrl.domain, nextBattlePhase);

        GUICards guiCards = GM.gameScene.guiCards;
        // onCardPlayed is registered as the card GUI's callback, so every card dropped during the
        // battle passes through it to apply effects and refresh the display.
        if (guiCards != null)
            guiCards.configureForBattle(battleCtrl, cardsPlayAnchor, cardsAttackerAnchor, cardsDefenderAnchor, onCardPlayed);

        if (stackViewer != null)
        {
            stackViewer.show(false);
        }

        // The first updateBonus call ran before setPlayerUnits, when only leader counters existed;
        // this second call refreshes the unit counters created since.
        updateBonus();

        // Display battle log wiith a 1 frame delay to make sure the battle log's Awake() is called.
        StartCoroutine(displayLog());
    }

    protected IEnumerator displayLog()
    {
        // Yielding once delays the show call by one frame.
        yield return 0;
        logView.show(GM.userProfile.displayBattleLog);
    }

    #endregion

    #region NEXT PHASE ON GUI

    protected void nextBattlePhase()
    {
        nextBattlePhase(false);
    }

    /// <summary>Changes battle phase accordingly to current battle phase to this of next battle ohase in BattleController
    /// </summary>
    /// <remarks>Refreshes battle display afterwards</remarks>
    protected void nextBattlePhase(bool currentRoundWasSkipped)
    {
        // The current phase is stored before the controller advances, so the phase left behind can
        // still be checked afterwards.
        previousPhase = currentBattlePhase;
        // The skip flag tells the controller that the current round was passed over because no
        // unit had a valid target.
        battleCtrl.updateBattlePhase(currentRoundWasSkipped);
        updateOnNewPhase();
    }

    /// <summary>Refreshes battle display depending on current battle phase
    /// </summary>
    /// <remarks>Eventually starts a new round phase or a card droping phase</remarks>
    protected void updateOnNewPhase()
    {
        // Clear all dice results from previous rounds
        clearDiceResults();

        updateBattleUnitViews();
        battleHUD.onPhaseStarted(battleCtrl, logFile);

        // Leaving a round or pursuit stops any shot sound effect that is still playing, before the
        // next phase starts.
        if (previousPhase == BattlePhaseType.AsyncRound || previousPhase == BattlePhaseType.SyncRound || previousPhase == BattlePhaseType.Pursuit)
        {
            // Stop the shooting sound if it is still on
            SM.stop(AudioType.SOUND_FX);
        }

        switch (currentBattlePhase)
        {
            case BattlePhaseType.NextRound:
                initNextRoundPhase();
                break;
            case BattlePhaseType.PlayCards:
                initPlayCardsPhase();
                break;
            case BattlePhaseType.AsyncRound:
                initAsyncRound();
                break;
            case BattlePhaseType.SyncRound:
                initSyncRound();
                break;
            case BattlePhaseType.CancelDamages:
                initCancelDamagesPhase();
                break;
            case BattlePhaseType.Panics:
                initPanicPhase();
                break;
            case BattlePhaseType.Losses:
                initDeathPhase();
                break;
            case BattlePhaseType.Elimination:
                initEliminationPhase();
                break;
            case BattlePhaseType.LeaderLoss:
                initLeaderLossPhase();
                break;
            case BattlePhaseType.Rout:
                initRoutPhase();
                break;
            case BattlePhaseType.PlayPursuitCards:
                initPlayPursuitCardsPhase();
                break;
            case BattlePhaseType.Pursuit:
                initPursuitPhase();
                break;
            case BattlePhaseType.Retreat:
                initRetreat();
                break;
            case BattlePhaseType.NoValidTarget:
                initNoValidTargetPhase();
                break;
            default:
                // We start the battle with the first round
                initSyncRound();
                break;
        }
    }

    #endregion // NEXT PHASE ON ENGINE

    #region ROUNDS

    /// <summary>Moves the battle to its next round</summary>
    protected void initNextRoundPhase()
    {
        // The controller moves to its next round, bonuses and playable cards are refreshed, and
        // the phase is advanced at once, so NextRound has no on-screen step of its own.
        battleCtrl.goToNextRound();
        updateBonus();

        ScenarioController sc = GM.sc;
        sc.Cards.updatePlayableCards(battleCtrl.attacker, sc, battleCtrl, GamePhaseType.Battle);
        sc.Cards.updatePlayableCards(battleCtrl.defender, sc, battleCtrl, GamePhaseType.Battle);

        nextBattlePhase();
    }

    /// <summary>Prepares a round where both sides shoot</summary>
    protected void initSyncRound()
    {
        battleCtrl.updateIgnoredUnits();
        GSM.guiCards.updateActiveCards(null);
        updateBonus();

        // Combat factor modifiers are saved for statistics only during the first round of the
        // battle.
        if (battleCtrl.currentRoundIsFirst)
            battleCtrl.statsSaveCFModificators(BattleRole.Both);

        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battleCtrl.battlePosAtk());
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battleCtrl.battlePosDef());

        // In a sync round both sides shoot, so shooters and targets are both gathered for Both.
        UnitStack shootingUnits = battleCtrl.getCurrentShootingUnits(BattleRole.Both);
        UnitStack targetUnits = battleCtrl.getCurrentTargetUnits(BattleRole.Both);

        // Skip the round if nobody can shoot at anybody
        if (!battleCtrl.unitsHaveValidTargets(shootingUnits, targetUnits))
        {
            // Passing true marks the round as skipped when no shooter has a valid target, so the
            // controller can move on without a dice roll.
            nextBattlePhase(true);
            return;
        }

        // The shooters are stored before the views are refreshed, because updateBattleUnitViews
        // highlights the units in the current shooting stack. updateRoundInfos then logs the round
        // and begins it.
        battleCtrl.setShootingUnits(shootingUnits);
        updateBattleUnitViews();
        battleCtrl.updateFriendlyFires();
        updateRoundInfos();
    }

    /// <summary>Prepares a round where only one side shoots</summary>
    protected void initAsyncRound()
    {
        battleCtrl.onAsyncStepStarts();
        battleCtrl.updateIgnoredUnits();
        GSM.guiCards.updateActiveCards(null);

        // When the controller reports no single shooting role (None or Both), the step is handled
        // as a sync round instead.
        BattleRole shootingRole = battleCtrl.getCurrentAsyncRoundShootingRole();
        if (shootingRole == BattleRole.None || shootingRole == BattleRole.Both)
        {
            initSyncRound();
            return;
        }

        // Bonuses and first-round statistics are refreshed only on the first step of an async
        // round; later steps reuse them.
        if (battleCtrl.asyncRoundStep == AsyncRoundStep.First)
        {
            updateBonus();
            if (battleCtrl.currentRoundIsFirst)
                battleCtrl.statsSaveCFModificators(BattleRole.Both);
        }

        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battleCtrl.battlePosAtk());
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battleCtrl.battlePosDef());

        UnitStack shootingUnits = battleCtrl.getCurrentShootingUnits(shootingRole);
        // Only the shooting role fires, and its targets are taken from the opposite role.
        UnitStack targetUnits = battleCtrl.getCurrentTargetUnits(LocalTypes.oppositeBattleRole(shootingRole));

        // Skip the step if nobody can shoot at anybody
        if (!battleCtrl.unitsHaveValidTargets(shootingUnits, targetUnits))
        {
            nextBattlePhase(true);
            return;
        }

        battleCtrl.setShootingUnits(shootingUnits);
        updateBattleUnitViews();
        battleCtrl.updateFriendlyFires();
        updateRoundInfos();
    }

    /// <summary>Starts the shooting of a round, after letting the sides decide whether they retreat</summary>
    protected void beginRoundPhase()
    {
        // Each side is passed as the victim in turn (the opposite of Attacker is Defender, and
        // then the reverse), so card extra losses on both sides are booked before any dice are
        // rolled.
        updateExtraBattleLosses(LocalTypes.oppositeBattleRole(BattleRole.Attacker));
        updateExtraBattleLosses(LocalTypes.oppositeBattleRole(BattleRole.Defender));

        bool attackerRetreats = false;
        bool defenderRetreats = false;
        bool attackerCanRetreat = false;
        bool defenderCanRetreat = false;

        // A side that may retreat gets a retreat button when it is a local human outside the
        // tutorial; otherwise the AI decides at once and its choice is applied immediately.
        if (battleCtrl.allowVoluntaryRetreat(BattleRole.Attacker))
        {
            if (GM.sc.isLocalHuman(battleCtrl.attacker) && !GM.currentScenario.tutorial)
            {
                attackerRetreats = false;
                attackerCanRetreat = true;
            }
            else
            {
                attackerRetreats = PhaseBattleAI.decideRetreat(battleCtrl, battleCtrl.attacker, logFile);
                attackerCanRetreat = false;
            }
        }

        if (battleCtrl.allowVoluntaryRetreat(BattleRole.Defender))
        {
            if (GM.sc.isLocalHuman(battleCtrl.defender) && !GM.currentScenario.tutorial)
            {
                defenderRetreats = false;
                defenderCanRetreat = true;
            }
            else
            {
                defenderRetreats = PhaseBattleAI.decideRetreat(battleCtrl, battleCtrl.defender, logFile);
                defenderCanRetreat = false;
            }
        }

        // An AI retreat ends the round before any roll. When both AIs choose to retreat, the
        // attacker's retreat is handled and the defender's is ignored.
        if (attackerRetreats || defenderRetreats)
        {
            battleHUD.activateRetreatButton(BattleRole.Attacker, false);
            battleHUD.activateRetreatButton(BattleRole.Defender, false);
            battleHUD.activateFightButton(false, null);

            if (attackerRetreats)
            {
                onAttackerClickedRetreat();
                return;
            }

            onDefenderClickedRetreat();
            return;
        }

        // Without a retreat, the buttons are shown, the fight button takes the round type's action
        // label, and the automatic roll is scheduled as well. A human click runs first only if it
        // comes within the pause.
        battleHUD.activateRetreatButton(BattleRole.Attacker, attackerCanRetreat);
        battleHUD.activateRetreatButton(BattleRole.Defender, defenderCanRetreat);
        battleHUD.activateFightButton(true, currentRound?.type?.actionLabel);

        launchDiceForAI();
    }

    #endregion // ROUNDS

    #region RETREAT FROM BUTTONS

    /// <summary>Launches new dice results if not asked to stop
    /// </summary>
    public void SetPauseDuration(float dur)
    {
        // Changing the pause only matters while a launch is pending: it is cancelled and scheduled
        // again with the new delay counted from now. For example, with 3 of 5 seconds elapsed, a
        // new value of 2 fires 2 seconds later, not at once.
        pauseBetweenRoundsDuration = dur;
        // float.MaxValue is compared exactly and serves as the marker for an infinite pause.
        pauseBetweenRoundsInfinite = (pauseBetweenRoundsDuration == float.MaxValue);
        if (IsInvoking("launchDice"))
        {
            CancelInvoke("launchDice");
            if (!pauseBetweenRoundsInfinite)
                Invoke("launchDice", pauseBetweenRoundsDuration);
        }
    }

    /// <summary>Updates battle display after attacker decided to retreat
    /// </summary>
    public void onAttackerClickedRetreat()
    {
        // Same sequence as onDefenderClickedRetreat: remember the phase, hide the buttons and drop
        // the automatic roll, let the controller apply the retreat, then redraw.
        previousPhase = currentBattlePhase;
        battleHUD.activateRetreatButton(BattleRole.Attacker, false);
        battleHUD.activateRetreatButton(BattleRole.Defender, false);
        battleHUD.activateFightButton(false, null);
        CancelInvoke("launchDice");
        battleCtrl.onVoluntaryRetreat(BattleRole.Attacker);
        updateOnNewPhase();
    }

    /// <summary>Updates battle display after defender decided to retreat
    /// </summary>
    public void onDefenderClickedRetreat()
    {
        previousPhase = currentBattlePhase;
        battleHUD.activateRetreatButton(BattleRole.Attacker, false);
        battleHUD.activateRetreatButton(BattleRole.Defender, false);
        battleHUD.activateFightButton(false, null);
        CancelInvoke("launchDice");
        battleCtrl.onVoluntaryRetreat(BattleRole.Defender);
        updateOnNewPhase();
    }
    #endregion //RETREAT FROM BUTTONS

    public void launchDice()
    {
        // Any pending timed launch is cancelled first, so a click and the scheduled Invoke cannot
        // both roll the same shot.
        CancelInvoke("launchDice");
        launchDice(true);
    }

    #region FIGHT BUTTON

    /// <summary>Launches new dice result in battle
    /// </summary>
    public void onFightButtonClicked()
    {
        // After the battle is over the same button closes the scene.
        if (isOver)
        {
            CloseBattleScene();
        }
        else
        {
            launchDice();
        }
    }

    /// <summary>
    /// Called whenever the fight button is enabled. The timer starts for human and AI sides alike,
    /// so the roll happens by itself unless the pause is infinite.
    /// </summary>
    public void launchDiceForAI()
    {
        if (!pauseBetweenRoundsInfinite)
            Invoke("launchDice", pauseBetweenRoundsDuration);
    }

    /// <summary>Launches new dice in battle depending on the current battle phase
    /// </summary>
    /// <param name="withSound">Indicates if a sound is played while launching a dice</param>
    public void launchDice(bool withSound)
    {
        // Retreat and fight buttons stay disabled while a shot resolves; they are enabled again
        // only by the next beginRoundPhase or beginPursuitPhase.
        battleHUD.activateRetreatButton(BattleRole.Attacker, false);
        battleHUD.activateRetreatButton(BattleRole.Defender, false);
        battleHUD.activateFightButton(false, null);
        // The highlight moves from the previous shooter to the unit the controller names as the
        // current shooter. If that unit has no counter, the view is null and no highlight is
        // drawn.
        if (currentAttackingUnitView != null)
            currentAttackingUnitView.setHighlight(false, null);

        currentAttackingUnitView = viewForCombatUnit(battleCtrl.currentShootingUnit());
        if (currentAttackingUnitView != null)
            currentAttackingUnitView.setHighlight(true, Color.yellow);

        if (currentAttackingUnitView != null)
        {
            currentAttackingUnitView.showDomain(battleCtrl.currentCombatDomain);
        }

        // The controller rolls and stores diceResult, which the roll-over handlers read right
        // after.
        battleCtrl.launchDice();

        // The same roll serves a fight round or a pursuit, and each has its own roll-over handler;
        // any other phase only logs a warning.
        if (currentBattlePhase == BattlePhaseType.AsyncRound || currentBattlePhase == BattlePhaseType.SyncRound)
        {
            onFightDiceRollOver();
        }
        else if (currentBattlePhase == BattlePhaseType.Pursuit)
        {
            onPursuitDiceRollOver();
        }
        else { 
            Debug.LogWarning(string.Format("Launching battle dice during a wrong phase ({0})", currentBattlePhase));
        }

        // Chained shots call launchDice(false), so the launch sound plays only for the roll that
        // started the sequence.
        if (withSound)
        {
			MonoSingleton<SoundManager>.Instance.play(onDiceLaunchClip, AudioType.SOUND_UI);
        }
    }

    #endregion // FIGHT BUTTON

    /// <summary>Go to nextgame phase after battle is over
    /// </summary>
    /// See also startNextPhaseAfterBattle
    public void onNextPhase()
    {
        // The battle scene is removed before the phase's auto-pass callback runs, so the next game
        // phase starts with the battle scene already closed.
        MonoSingleton<GlobalManager>.Instance.sceneLoader.popScene();

        if (pPhase != null && pPhase.onAutoPass != null)
            pPhase.onAutoPass();
    }

    #region SET BATTLE UNITS

    /// <summary>Creates U.I unit from model accordingly to its domain
    /// </summary>
    public void setPlayerUnits(UnitStack units, BattleRole battleRole)
    {
        // A null stack is ignored. Null entries in a stack are skipped one by one.
        if (units == null)
            return;

        int count = units.count;
        Unit unit = null;

        for (int i = 0; i < count; i++)
        {
            unit = units[i];

            if (unit != null)
            {
                // Units are sorted in priority order: support units go to the HQ root, units that
                // both fight and move in the air go to the plane root, and combat-category units
                // able to fight in this battle's domain go to the combat columns. Any other unit
                // gets no counter, for example a land-only unit in a naval battle.
                if (unit.IsCategory(UnitCategoryType.Support))
                    addHQUnit(unit, battleRole, false);
                else if (unit.HasCombatDomain(DomainType.Air) && unit.HasMoveDomain(DomainType.Air))
                    // Air planes go on top in both sides
                    addPlaneUnit(unit, battleRole, false);
                else if (unit.HasCombatDomain(battleCtrl.domain) && unit.IsCategory(UnitCategoryType.Combat))
                    addCombatUnit(unit, battleRole, false);
            }
        }

        // Counters were added without layout, so the side's roots are laid out once here instead
        // of once per unit.
        updateRootListLayoutFor(battleRole);
    }

    #region ADDING A COMBAT UNIT

    /// <summary>Creates U.I unit from model located in combat unit lists
    /// </summary>
    public void addCombatUnit(Unit unit, BattleRole battleRole, bool updateLayout)
    {
        addUnit(getBattlefieldRootForNewUnit(battleRole), unit, battleRole, updateLayout);
    }

    /// <summary>Gets transform corresponding to unit location
    /// </summary>
    protected RectTransform getBattlefieldRootForNewUnit(BattleRole battleRole)
    {
        // Each column holds five counters before overflowing. Column A fills first, then column B,
        // and after that the counter goes to A when both hold the same number and to B otherwise.
        // For example, A=5 and B=5 gives A, then A=6 and B=5 gives B, which keeps the two columns
        // balanced.
        int maxCountForRootA = 5;

        RectTransform root = null;
        if (battleRole == BattleRole.Attacker)
        {
            // Put in root A if less than five units, or B if full
            if (unitLeftCombatARoot.transform.childCount < maxCountForRootA)
                root = unitLeftCombatARoot;
            else if (unitLeftCombatBRoot.transform.childCount < maxCountForRootA)
                root = unitLeftCombatBRoot;
            // Else, root B, or if they have the same number of units, the root A    
            else if (unitLeftCombatARoot.transform.childCount == unitLeftCombatBRoot.transform.childCount)
                root = unitLeftCombatARoot;
            else
                root = unitLeftCombatBRoot;
        }
        else if (battleRole == BattleRole.Defender)
        {
            // Put in root A if less than five units, or B if full
            if (unitRightCombatARoot.transform.childCount < maxCountForRootA)
                root = unitRightCombatARoot;
            else if (unitRightCombatBRoot.transform.childCount < maxCountForRootA)
                root = unitRightCombatBRoot;
            // Else, root B, or if they have the same number of units, the root A    
            else if (unitRightCombatARoot.transform.childCount == unitRightCombatBRoot.transform.childCount)
                root = unitRightCombatARoot;
            else
                root = unitRightCombatBRoot;
        }

        // Null when the role is neither Attacker nor Defender; addUnit then refuses to create the
        // counter.
        return root;
    }

    #endregion // ADDING A COMBAT UNIT

    #region ADDING A SUPPORT UNIT

    /// <summary>Creates U.I unit from model located in support unit lists
    /// </summary>
    public void addHQUnit(Unit unit, BattleRole battleRole, bool updateLayout)
    {
        // Any role other than Attacker goes to the right-hand HQ root.
        if (battleRole == BattleRole.Attacker)
            addUnit(unitLeftHQRoot, unit, battleRole, updateLayout);
        else
            addUnit(unitRightHQRoot, unit, battleRole, updateLayout);
    }

    #endregion // ADDING A SUPPORT UNIT

    #region ADDING AIR UNITS

    /// <summary>Creates U.I unit from model located in support unit lists
    /// </summary>
    public void addPlaneUnit(Unit unit, BattleRole battleRole, bool updateLayout)
    {
        // Any role other than Attacker goes to the right-hand plane root.
        if (battleRole == BattleRole.Attacker)
            addUnit(unitLeftPlaneRoot, unit, battleRole, updateLayout);
        else
            addUnit(unitRightPlaneRoot, unit, battleRole, updateLayout);
    }

    #endregion // ADDING AIR UNITS

    #region ADDING A PANIC UNIT

    /// <summary>Load units from panic list into U.I
    /// </summary>
    protected void recreatePanickedBattleUnitView(BattleRole battleRole, Unit u)
    {
        // Gives a panicked unit its counter back on the battlefield: air movers go to the plane
        // root and all others to a combat column chosen by the five-per-column rule.
        if (u == null || battleRole == BattleRole.None || battleRole == BattleRole.Both)
            return;

        RectTransform t = null;

        if (u.MainMoveDomain == DomainType.Air)
        {
            if (battleRole == BattleRole.Attacker)
                t = unitLeftPlaneRoot;
            else
                t = unitRightPlaneRoot;
        }
        else
            t = getBattlefieldRootForNewUnit(battleRole);

        if (t == null)
            return;

        Vector3 pos;

        if (battleRole == BattleRole.Attacker)
            pos = unitLeftPanicRoot.position;
        else
            pos = unitRightPanicRoot.position;

        // The counter is created with layout applied, then moved to the panic pile's position and
        // flagged as panicked, with false as the second argument of setOnPanic.
        BattleUnitView bat_unit = addUnit(t, u, battleRole, true);

        if (bat_unit != null)
        {
            bat_unit.transform.position = pos;
            bat_unit.setOnPanic(true, false);
        }
    }

    #endregion // ADDING A PANIC UNIT

    #region ADDING A DEAD UNIT

    /// <summary>Displays a dead unit at specified battle role
    /// </summary>
    public void shot(Unit unit, BattleRole battleRole)
    {
        // Adds the unit to the dead stack of the side but, unlike addDeadUnit, does not raise the
        // panic and death count.
        if (battleRole == BattleRole.Attacker)
            addUnitToDeathPanic(unitLeftDeadRoot, unit);
        else
            addUnitToDeathPanic(unitRightDeadRoot, unit);
    }

    #endregion // ADDING A DEAD UNIT

    /// <summary>Creates U.I unit from model at the specified location in battle display</summary>
    /// <returns>New U.I unit created at the specified location in battle display</returns>
    protected BattleUnitView addUnit(RectTransform root, Unit unit, BattleRole battleRole, bool updateLayout)
    {
        // A null root, a null unit, or a role of None or Both creates nothing and returns null.
        if (root == null || unit == null || battleRole == BattleRole.None || battleRole == BattleRole.Both)
            return null;

        // Leaders use leaderCounterSize and every other counter uses counterSize; the scale is
        // reset to one in both cases.
        BattleUnitView batUnit = BattleUnitView.create(battleRole, unit, root);
        batUnit.setBattleRole(battleRole);
        if (unit.IsLeader)
        {
            batUnit.setSize(new Vector2(leaderCounterSize, leaderCounterSize));
        }
        else
        {
            batUnit.setSize(new Vector2(counterSize, counterSize));
        }
        batUnit.setScale(Vector3.one);

        // The domain icon is chosen from what the unit can hit in the opposing combat stack. The
        // battle's own domain is preferred, then the first valid domain, then None. For example,
        // in a naval battle a unit able to hit air and naval targets shows naval, while one able
        // to hit only air shows air.
        UnitStack opposingStack = battleCtrl.combatUnits(LocalTypes.oppositeBattleRole(battleRole), false, false);

        List<DomainType> targetDomains = battleCtrl.unitValidTargetDomains(unit, opposingStack);

        if (!ListUtil.isNullOrEmpty(targetDomains))
        {
            if (targetDomains.Contains(battleCtrl.domain))
                batUnit.showDomain(battleCtrl.domain);
            else
                batUnit.showDomain(targetDomains[0]);
        }
        else
        {
            batUnit.showDomain(DomainType.None);
        }

        // Only counters registered here can be found by viewForCombatUnit, highlighted, or
        // refreshed.
        battleUnitViews.Add(batUnit);

        if (updateLayout)
            updateRootListLayout(root);

        return batUnit;
    }

    /// <summary>Updates layout of units on both sides</summary>
    public void updateRootListLayoutFor(BattleRole role)
    {
        // Lays out both combat columns, the plane root and the HQ root of one side; any other role
        // does nothing.
        if (role == BattleRole.Attacker)
        {
            updateRootListLayout(unitLeftCombatARoot);
            updateRootListLayout(unitLeftCombatBRoot);
            updateRootListLayout(unitLeftPlaneRoot);
            updateRootListLayout(unitLeftHQRoot);
        }
        else if (role == BattleRole.Defender)
        {
            updateRootListLayout(unitRightCombatARoot);
            updateRootListLayout(unitRightCombatBRoot);
            updateRootListLayout(unitRightPlaneRoot);
            updateRootListLayout(unitRightHQRoot);
        }
    }

    /// <summary>Updates layout of units on transform of U.I unit</summary>
    public void updateRootListLayoutFor(BattleUnitView unit)
    {
        if (unit == null)
            return;

        // The root is picked from the view's unit. Air movers are checked first, so an air unit is
        // laid out in the plane root even when it is also a combat unit; combat units relayout
        // both columns.
        if (unit.unit.HasMoveDomain(DomainType.Air))
        {
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftPlaneRoot : unitRightPlaneRoot);
        }
        else if (unit.unit.IsCategory(UnitCategoryType.Combat))
        {
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftCombatARoot : unitRightCombatARoot);
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftCombatBRoot : unitRightCombatBRoot);
        }
        else if (unit.unit.IsCategory(UnitCategoryType.Support))
        {
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftHQRoot : unitRightHQRoot);
        }
    }

    /// <summary>Updates the roots layout next time the U.I will be refreshed</summary>
    /// <remarks>It allows the new layout to be based on remaining and new units</remarks>
    public void scheduleRootListLayoutUpdateFor(BattleUnitView unit)
    {
        // Works like updateRootListLayoutFor, except that the roots are queued instead of laid out
        // now. Deaths that happen during one step are gathered, and the layout runs once in
        // terminateSetUnitOnDeath, based on the counters left and the counters added.
        List<RectTransform> roots = new List<RectTransform>();

        if (unit == null)
            return;

        if (unit.unit.HasMoveDomain(DomainType.Air))
        {
            roots.Add(unit.battleRole == BattleRole.Attacker ? unitLeftPlaneRoot : unitRightPlaneRoot);
        }
        else if (unit.unit.IsCategory(UnitCategoryType.Combat))
        {
            roots.Add(unit.battleRole == BattleRole.Attacker ? unitLeftCombatARoot : unitRightCombatARoot);
            roots.Add(unit.battleRole == BattleRole.Attacker ? unitLeftCombatBRoot : unitRightCombatBRoot);
        }
        else if (unit.unit.IsCategory(UnitCategoryType.Support))
        {
            roots.Add(unit.battleRole == BattleRole.Attacker ? unitLeftHQRoot : unitRightHQRoot);
        }

        // The queue is created on first use and never holds the same root twice, so a root hit by
        // several deaths is laid out once.
        for (int i = 0; i < roots.Count; i++)
        {
            if (rootListsToUpdate == null)
                rootListsToUpdate = new List<RectTransform>();

            if (!rootListsToUpdate.Contains(roots[i]))
                rootListsToUpdate.Add(roots[i]);
        }
    }

    /// <summary>Launches U.I units layout update that were not updated yet</summary>
    public void updateRootListLayout()
    {
        // Nothing happens when no root is queued.
        if (ListUtil.isNullOrEmpty(rootListsToUpdate))
            return;

        for (int i = 0; i < rootListsToUpdate.Count; i++)
        {
            updateRootListLayout(rootListsToUpdate[i]);
        }

        // The queue is cleared after use, so the next scheduling starts empty.
        rootListsToUpdate = null;
    }

    /// <summary>Updates U.I units layout on transform of U.I unit
    /// </summary>
    /// <remarks>Sort active U.I units aligning them vertically</remarks>
    public void updateRootListLayout(RectTransform rootList)
    {
        if (rootList == null)
            return;

        // Active counters are spaced evenly with one gap of margin at the top and bottom. For
        // example, with 3 active counters fact is 1 - 3/4 = 0.25, and a height of 400 places them
        // at y = 200 - 100, 200 - 200 and 200 - 300, that is 100, 0 and -100.
        int childCount = rootList.transform.childCount;
        int childActiveCount = RectTransformUtil.ChildCountActive(rootList);
        // One more, in case...
        float fact = (1.0f - (childActiveCount / (childActiveCount + 1.0f)));

        float height = rootList.rect.height;

        int count = 0;
        BattleUnitView unit;

        for (int i = 0; i < childCount; i++)
        {
            // Children without a BattleUnitView, such as a stack widget, and inactive counters are
            // skipped and take no slot.
            unit = rootList.transform.GetChild(i).transform.GetComponent<BattleUnitView>();

            if (unit != null && unit.gameObject.activeSelf)
            {
                // A move still running is killed with completion, so the counter snaps to that
                // target before the new 0.5 second move starts from there.
                if (unit.moveTweener != null && unit.moveTweener.IsPlaying())
                {
                    unit.moveTweener.Kill(true);
                }

                unit.localMove((new Vector3(0, -height * (fact * (count + 1)) + (height / 2)))
                , 0.5f);

                count++;
            }
        }
    }

    #endregion // SET BATTLE UNITS

    #region ADDING TEST UNITS

    /// <summary>Adds a random land combat unit to the current player's side</summary>
    public void addCombatUnitsPlayer()
    {
        // These helpers add random units for testing. Units from the current player's side go to
        // the attacker roots, and units of the player returned by nextPlayer(true) go to the
        // defender roots.
        Player p = GM.currentPlayer;
        if (p == null)
            return;

        addCombatUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Land, p.nationSide), BattleRole.Attacker, true);
    }

    /// <summary>Adds a random land support unit to the current player's side</summary>
    public void addSupportUnitsPlayer()
    {
        Player p = GM.currentPlayer;
        if (p == null)
            return;

        addHQUnit(GM.units.RandomUnit(UnitCategoryType.Support, DomainType.Land, p.nationSide), BattleRole.Attacker, true);
    }

    /// <summary>Adds a random air unit of the current player's side</summary>
    public void addPlaneUnitsPlayer()
    {
        Player p = GM.currentPlayer;
        if (p == null)
            return;

        addPlaneUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Air, p.nationSide), BattleRole.Attacker, true);
    }

    /// <summary>Adds a random panicked unit to the current player's side</summary>
    public void addPanicUnitsPlayer()
    {
        Player p = GM.currentPlayer;
        if (p == null)
            return;

        addPanicUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Land, p.nationSide), BattleRole.Attacker);
    }

    /// <summary>Adds a random dead unit to the current player's side</summary>
    public void addDeadUnitsPlayer()
    {
        Player p = GM.currentPlayer;
        if (p == null)
            return;

        addDeadUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Land, p.nationSide), BattleRole.Attacker);
    }

    /// <summary>Adds a random land combat unit to the enemy side</summary>
    public void addCombatUnitsEnemy()
    {
        Player p = GM.sc.nextPlayer(true);
        if (p == null)
            return;

        addCombatUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Land, p.nationSide), BattleRole.Defender, true);
    }

    /// <summary>Adds a random air unit of the enemy side</summary>
    public void addPlaneUnitsEnemy()
    {
        Player p = GM.sc.nextPlayer(true);
        if (p == null)
            return;

        addPlaneUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Air, p.nationSide), BattleRole.Defender, true);
    }

    /// <summary>Adds a random land support unit to the enemy side</summary>
    public void addSupportUnitsEnemy()
    {
        Player p = GM.sc.nextPlayer(true);
        if (p == null)
            return;

        addHQUnit(GM.units.RandomUnit(UnitCategoryType.Support, DomainType.Land, p.nationSide), BattleRole.Defender, true);
    }

    /// <summary>Adds a random panicked unit to the enemy side</summary>
    public void addPanicUnitsEnemy()
    {
        Player p = GM.sc.nextPlayer(true);
        if (p == null)
            return;

        addPanicUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Land, p.nationSide), BattleRole.Defender);
    }

    /// <summary>Adds a random dead unit to the enemy side</summary>
    public void addDeadUnitsEnemy()
    {
        Player p = GM.sc.nextPlayer(true);
        if (p == null)
            return;

        addDeadUnit(GM.units.RandomUnit(UnitCategoryType.Combat, DomainType.Land, p.nationSide), BattleRole.Defender);
    }

    /// <summary>Puts a unit in the panic stack of the given side</summary>
    public void addPanicUnit(Unit unit, BattleRole battleRole)
    {
        // Raises the count before the unit joins the stack. A role other than Attacker or Defender
        // changes neither the count nor any stack.
        increasePanicDeathCount(battleRole);

        if (battleRole == BattleRole.Attacker)
            addUnitToDeathPanic(unitLeftPanicRoot, unit);
        else if (battleRole == BattleRole.Defender)
            addUnitToDeathPanic(unitRightPanicRoot, unit);
    }

    /// <summary>Puts a unit in the dead stack of the given side</summary>
    public void addDeadUnit(Unit unit, BattleRole battleRole)
    {
        // Same sequence as addPanicUnit, but the unit joins the side's dead stack.
        increasePanicDeathCount(battleRole);

        if (battleRole == BattleRole.Attacker)
            addUnitToDeathPanic(unitLeftDeadRoot, unit);
        else if (battleRole == BattleRole.Defender)
            addUnitToDeathPanic(unitRightDeadRoot, unit);
    }

    #endregion // ADDING TEST UNITS

    /// <summary>Returns the displayed view of a unit, or null if it has none</summary>
    protected BattleUnitView viewForCombatUnit(Unit unit)
    {
        // With a null unit the loop runs zero times, so the method returns null without reading
        // unit.id. Views are matched by unit id, not by object reference.
        int count = unit == null ? 0 : battleUnitViews.Count;
        for (int i = 0; i < count; i++)
        {
            if (battleUnitViews[i].unit.id == unit.id)
                return battleUnitViews[i];
        }

        return null;
    }

    #region TERMINATE COMMON

    // Do cut/copy/paste in a perfect place...
    protected void terminateCommon()
    {
        // By default, hide the statis message prior moving to next phase (Mandatory in PhaseBattle.nextInput and 
        // in initTryArtillery
        MonoSingleton<InGameMessageManager>.Instance.hide(UIMessageType.Static);

        // Every phase ends through here: the static message is hidden, and then the controller
        // advances and the next phase is initialised.
        nextBattlePhase();
    }

    #endregion // TERMINATE COMMON

    #region CARD EFFECTS AND MODIFICATORS

    /// <summary>
    /// Turns the victim side's BattleExtraStepLosses modifiers into step losses before a round.
    /// Each positive value becomes a dummy step loss, recorded with the side opposite the victim as
    /// its first argument and named after the card that caused it. For example, modifiers of 1 and
    /// 2 add losses of 1 and 2. The HUD then shows the victim's hits to distribute and the cards
    /// involved are shaken.
    /// </summary>
    protected void updateExtraBattleLosses(BattleRole victim)
    {
        ScenarioController sc = GM.sc;

        ModificatorList mds = battleCtrl.getModificators(victim).withEffect(ModificatorEffectType.BattleExtraStepLosses);

        Modificator m;

        BattleRole attacker = LocalTypes.oppositeBattleRole(victim);

        int totalExtraLosses = 0;

        if (!Util.isNullOrEmpty(mds))
        {
            for (int i = 0; i < mds.count; i++)
            {
                m = mds[i];

                int extraLosses = m.valueAsInt();

                if (extraLosses > 0)
                {
                    Card causeCard;
                    string sourceName;
                    GameEventEffect eff;
                    // The card is found through the modifier's origin id; the effect returned
                    // alongside it is not needed here.
                    causeCard = sc.Cards.cardWithEffectId(m.originObjectId, out eff);

                    if (causeCard != null)
                    {
                        sourceName = causeCard.name;
                        sc.Cards.addToRecentlyActive(causeCard);
                    }
                    else
                        sourceName = "Card";

                    battleCtrl.addDummyStepLoss(attacker, battleCtrl.domain, sourceName, extraLosses);
                    totalExtraLosses += extraLosses;
                }


                // Every matching modifier is removed, whether or not its value was positive, so
                // each one is applied at most once.
                this.battleCtrl.RemoveModifier(m, true);
            }

            // we did not update battlefield HUD, so let's do that now...
            battleHUD.setPlayerStepLost(battleCtrl.hitsToDistributeCount(victim), battlePosition(victim), true);

            // Better to signal the loss is caused by a card
            GM.gameScene.guiCards.shakeRecentlyActiveCards();
        }
    }

    /// <summary>
    /// Same flow as updateExtraBattleLosses but for BattleExtraStepLossesConditional modifiers. It
    /// is called from updatePanicDeath only when a shot hits, so these losses apply only after a
    /// successful shot against the victim.
    /// </summary>
    protected void updateExtraBattleLossesConditional(BattleRole victim)
    {
        ScenarioController sc = GM.sc;

        ModificatorList mds = battleCtrl.getModificators(victim).withEffect(ModificatorEffectType.BattleExtraStepLossesConditional);

        Modificator m;

        BattleRole attacker = LocalTypes.oppositeBattleRole(victim);

        int totalExtraLosses = 0;

        if (!Util.isNullOrEmpty(mds))
        {
            for (int i = 0; i < mds.count; i++)
            {
                m = mds[i];

                int extraLosses = m.valueAsInt();

                if (extraLosses > 0)
                {
                    Card causeCard;
                    string sourceName;
                    GameEventEffect eff;
                    causeCard = sc.Cards.cardWithEffectId(m.originObjectId, out eff);

                    if (causeCard != null)
                    {
                        sourceName = causeCard.name;
                        sc.Cards.addToRecentlyActive(causeCard);
                    }
                    else
                        sourceName = "Card";

                    battleCtrl.addDummyStepLoss(attacker, battleCtrl.domain, sourceName, extraLosses);
                    totalExtraLosses += extraLosses;
                }


                this.battleCtrl.RemoveModifier(m, true);
            }

            // we did not update battlefield HUD, so let's do that now...
            battleHUD.setPlayerStepLost(battleCtrl.hitsToDistributeCount(victim), battlePosition(victim), true);

            // Better to signal the loss is caused by a card
            GM.gameScene.guiCards.shakeRecentlyActiveCards();
        }
    }
    #endregion // CARD EFFECTS AND MODIFICATORS

    #region CANCEL DAMAGES PHASE

    protected void initCancelDamagesPhase()
    {
        // The phase is skipped when neither side has deaths or panics, and also when nothing on
        // either side can be cancelled.
        if (!battleCtrl.hasDeathPanic(BattleRole.Attacker) && !battleCtrl.hasDeathPanic(BattleRole.Defender))
        {
            nextBattlePhase();
            return;
        }

        if (!battleCtrl.hasPanicToCancel(BattleRole.Attacker) && !battleCtrl.hasStepLossesToCancel(BattleRole.Attacker) && !battleCtrl.hasPanicToCancel(BattleRole.Defender) && !battleCtrl.hasStepLossesToCancel(BattleRole.Defender))
        {
            nextBattlePhase();
            return;
        }

        cancelNextDamages();
    }

    /// <summary>
    /// The attacker is checked before the defender, and a side is handled only when it has both
    /// deaths and cancellable step losses. cancelStepLosses hands this method back as the shake
    /// callback, so it runs again after each cancellation until neither side qualifies, and then
    /// the phase ends.
    /// </summary>
    protected void cancelNextDamages()
    {
        if (battleCtrl.hasDeath(BattleRole.Attacker) && battleCtrl.hasStepLossesToCancel(BattleRole.Attacker))
            cancelStepLosses(BattleRole.Attacker);
        else if (battleCtrl.hasDeath(BattleRole.Defender) && battleCtrl.hasStepLossesToCancel(BattleRole.Defender))
            cancelStepLosses(BattleRole.Defender);
        else
            terminateCancelDamagesPhase();
    }

    protected void cancelStepLosses(BattleRole battleRole)
    {
        if (battleRole == BattleRole.Both || battleRole == BattleRole.None)
            cancelNextDamages();

        // The controller cancels losses using the global card set, and the number it returns is
        // written to that side's step-loss box.
        int cancelledHits = battleCtrl.cancelStepLosses(battleRole, GM.cards);
        battleHUD.setPlayerStepLost(cancelledHits, battlePosition(battleRole), true);

        // Better to signal the person the combat is reload by a card
        GM.gameScene.guiCards.shakeRecentlyActiveCards(cancelNextDamages);
    }

    protected void terminateCancelDamagesPhase()
    {
        terminateCommon();
    }

    #endregion // CANCEL DAMAGES PHASE

    #region PANIC PHASE

    protected void initPanicPhase()
    {
        // Panics are computed before the check, so the phase is skipped when the computation finds
        // none for either side.
        battleCtrl.computePanics();

        if (!battleCtrl.hasPanic(BattleRole.Attacker) && !battleCtrl.hasPanic(BattleRole.Defender))
        {
            nextBattlePhase();
            return;
        }

        // updateRoundInfos begins the panic step directly, without a phase title.
        updateRoundInfos();
    }
    #endregion // PANIC PHASE

    #region BEGIN DEATH PANIC PHASE
    
    /// <summary>
    /// Applies every computed panic for both sides. When no animation was started, the step ends at
    /// once; otherwise it ends from newUnitSetOnPanic once the last animation has finished.
    /// </summary>
    protected void beginPanicPhase()
    {
        hotSeatAtkStatus = string.Empty;
        hotSeatDefStatus = string.Empty;

        if (battleCtrl.hasPanic(BattleRole.Attacker))
        {
            applyAutoUnitPanics(BattleRole.Attacker);
        }

        if (battleCtrl.hasPanic(BattleRole.Defender))
        {
            applyAutoUnitPanics(BattleRole.Defender);
        }

        // If we didn't apply unit panic, we leave the phase
        if (animToWait == 0)
        {
            terminateSetUnitOnPanic();
        }
    }

    /// <summary>
    /// Panicked units without a counter are skipped, but the whole list is still cleared from the
    /// controller, so those panics are not applied a second time.
    /// </summary>
    protected void applyAutoUnitPanics(BattleRole battleRole)
    {
        UnitStack panics = battleCtrl.getPanicsToDistribute(battleRole);

        if (panics == null)
            return;

        {
            int count = panics.count;
            BattleUnitView view;
            for (int i = 0; i < count; ++i)
            {
                view = viewForCombatUnit(panics[i]);

                if (view != null)
                {
                    setUnitOnPanic(view);
                }
            }
        }

        battleCtrl.clearPanicsToDistribute(battleRole);
    }

    protected void setUnitOnPanic(BattleUnitView unit)
    {
        // The morale malus is declined only when a current round exists and its type does not
        // affect morale. With no round, null == false is false, so the malus is applied.
        RectTransform panicRoot = unit.battleRole == BattleRole.Attacker ? unitLeftPanicRoot : unitRightPanicRoot;

        bool declineMoraleMalus = currentRound?.type.affectBattleMorale == false;
        unit.setOnPanic(true, declineMoraleMalus);
        
        unit.setParent(panicRoot);
        // The counter is counted before its animation starts, so the completion handler can never
        // see zero early.
        animToWait++;

        unit.panicAnimation(panicRoot.position, 0.5f).OnComplete(newUnitSetOnPanic);

        increasePanicDeathCount(unit.battleRole);

        // The counters left in the unit's former root close the gap it leaves, using the same root
        // choice as updateRootListLayoutFor.
        if (unit.unit.HasMoveDomain(DomainType.Air))
        {
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftPlaneRoot : unitRightPlaneRoot);
        }
        else if (unit.unit.IsCategory(UnitCategoryType.Combat))
        {
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftCombatARoot : unitRightCombatARoot);
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftCombatBRoot : unitRightCombatBRoot);
        }
        else if (unit.unit.IsCategory(UnitCategoryType.Support))
        {
            updateRootListLayout(unit.battleRole == BattleRole.Attacker ? unitLeftHQRoot : unitRightHQRoot);
        }

        NationSide ns = battleCtrl.nationSide(unit.battleRole);
        log(string.Format(L.str("Battle_Log_On_Panic"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor), L.str(unit.unit.ShortName)), BattleLogViewType.Panic);
    }
    #endregion // BEGIN DEATH PANIC PHASE

    #region SETTING A UNIT ON PANIC

    protected void newUnitSetOnPanic()
    {
        // The last panic animation to finish collapses the piles into stack widgets and tries to
        // end the step.
        animToWait--;

        // Once all animations have ebeen played, we can jump to next phase
        if (animToWait == 0)
        {
            updatePanicDeathRoots();

            terminateSetUnitOnPanic();
        }
    }
    #endregion // SETTING A UNIT ON PANIC

    #region TERMINATING A SET UNIT ON PANIC

    protected void terminateSetUnitOnPanic()
    {
        // Morale boxes are refreshed after the panics. The phase advances only if the controller
        // then reports no panic for either side.
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battleCtrl.battlePosAtk());
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battleCtrl.battlePosDef());

        if (!battleCtrl.hasPanic(BattleRole.Attacker) && !battleCtrl.hasPanic(BattleRole.Defender))
            terminateCommon();
    }
    #endregion // TERMINATING A SET UNIT ON PANIC

    #region BEGIN DEATH PHASE

    /// <summary>Entry point for the Death handling (hit and disorganized)
    /// </summary>
    /// <remarks>If no defending  unit could be killed, we skip the phase</remarks>
    protected void initDeathPhase()
    {
        // && binds tighter than ||, so this reads: no controller, or neither side has deaths. In
        // both cases the phase is skipped.
        if (battleCtrl == null || !battleCtrl.hasDeath(BattleRole.Attacker) && !battleCtrl.hasDeath(BattleRole.Defender))
        {
            nextBattlePhase();
            return;
        }
        updateRoundInfos();
    }

    /// <summary>The player may have to choose between units
    /// </summary>
    protected void beginDeathPhase()
    {
        hotSeatAtkStatus = string.Empty;
        hotSeatDefStatus = string.Empty;

        // Losses are computed when the step begins, not in initDeathPhase, which checked only that
        // deaths exist.
        battleCtrl.computeLosses();

        
        if (battleCtrl.hasStepLossesToDistribute(BattleRole.Attacker))
        {
            applyAutoUnitDeath(BattleRole.Attacker);
        }

        if (battleCtrl.hasStepLossesToDistribute(BattleRole.Defender))
        {
            applyAutoUnitDeath(BattleRole.Defender);
        }

        // If we didn't apply unit panic, we leave the phase
        if (animToWait == 0)
        {
            // With no animation started, nothing will call terminateSetUnitOnDeath later, so hits
            // and distributions are cleared for both sides, the boxes are reset, and the step ends
            // here.
            battleCtrl.clearHitsToDistribute(BattleRole.Attacker);
            battleCtrl.clearHitsToDistribute(BattleRole.Defender);

            battleCtrl.clearStepLossDistribution(BattleRole.Attacker);
            battleCtrl.clearStepLossDistribution(BattleRole.Defender);

            battleHUD.setPlayerStepLost(0, Direction.Left, true);
            battleHUD.setPlayerStepLost(0, Direction.Right, true);

            terminateSetUnitOnDeath();
        }
    }

    protected void applyAutoUnitDeath(BattleRole battleRole)
    {
        // Applies the controller's hits-per-unit map for one side and then clears that side's hits
        // and distribution.
        bool forceRandomDistrib = false;
        Direction battleRolePos = battlePosition(battleRole);

        CountDictionary<Unit> distrib = battleCtrl.stepLossDistribution(battleRole);

        // Nothing to distrib. Probably one of the cards' effect
        if (DictionaryUtil.isNullOrEmpty(distrib))
        {
            // An empty distribution clears the hot-seat status line for the side before its hits
            // are discarded.
            if(battleCtrl.hotSeatBattle)
                updateHotSeatDeathStatusDesc(battleRole, 0, DomainType.None);
            
            // It was impossible to allow all the hits on the preferential targets
            // so we clear them
            battleCtrl.clearHitsToDistribute(battleRole);

            // Same for step losses distribution
            battleCtrl.clearStepLossDistribution(battleRole);
            battleHUD.setPlayerStepLost(0, battleRolePos, true);
            return;
        }


        // Only the first ForceTargets modifier is consumed per call; its card is shaken as the
        // cause of how the hits were spread.
        ModificatorList mds = battleCtrl.getModificators(battleRole).withEffect(ModificatorEffectType.ForceTargets);

        Modificator m = default(Modificator);

        if (!Util.isNullOrEmpty(mds))
        {
            forceRandomDistrib = true;

            // Only one modificator per round
            m = mds[0];
            battleCtrl.RemoveModifier(m, true);
        }

        if (forceRandomDistrib)
        {
            Card causeCard = GM.cards.cardWithEffectId(m.originObjectId, out GameEventEffect eff);
            if (causeCard != null)
            {
                GM.cards.addToRecentlyActive(causeCard);
                GM.gameScene.guiCards.shakeRecentlyActiveCards();
            }
        }

        // Morale is lowered unless the current round's type says otherwise; with no round it is
        // lowered. HitUnit receives the inverse flag.
        bool applyDecreasedMorale = currentRound?.type.affectBattleMorale ?? true;

        // HitUnit returns the hits it could not apply. The counter shows only the applied part, so
        // 3 allotted hits with 1 avoided give a loss of 2, and the avoided hit is logged
        // separately.
        foreach (Unit u in distrib.Keys)
        {
            // Hits are no longer used after death phase...
            int missingHits = GM.units.HitUnit(u, UnitDamageCause.Combat, battleCtrl.region.id, distrib[u], !applyDecreasedMorale);
            if (missingHits > 0)
            {
                logAvoidedHits(u, missingHits);
            }

            BattleUnitView view = viewForCombatUnit(u);
            if (view != null)
                setUnitLosses(view, distrib[u] - missingHits);

        }

        // Cleared only after every unit has been hit, so the distribution map read in the loop
        // stays intact.
        battleCtrl.clearHitsToDistribute(battleRole);

        battleCtrl.clearStepLossDistribution(battleRole);

        battleHUD.setPlayerStepLost(0, battleRolePos, true);
    }

    protected void setUnitLosses(BattleUnitView unit, int loss = 0)
    {
        // A unit still alive gets a wound animation and a loss label. A dead unit is sent to its
        // side's dead pile once, guarded by sentToDeath. Every animation started here is counted
        // in animToWait and ends through the matching completion handler.
        RectTransform deadRoot = unit.battleRole == BattleRole.Attacker ? unitLeftDeadRoot : unitRightDeadRoot;
        NationSide ns = battleCtrl.nationSide(unit.battleRole);

        if (!unit.unit.IsDead)
        {
            // The wound animation is counted even for a loss of zero, so elimination and death
            // steps still end through the callback.
            animToWait++;
            unit.woundAnimation().OnComplete(newUnitSetOnDeathHit);
            if (loss > 0)
            {
                unit.displayLoss(loss);
            }

            unit.update(false);
            battleCtrl.onUnitWounded(unit.unit);

            // A zero loss produces no log line. One loss uses the singular text and more use the
            // plural text with the number.
            if (loss < 1) return; // No need to log "Unit wounded 0 times"

            string logText;
            if (loss == 1)
                logText = string.Format(L.str("Battle_Log_On_Hit_Singular"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor), L.str(unit.unit.ShortName));
            else
                logText = string.Format(L.str("Battle_Log_On_Hit_Plural"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor), L.str(unit.unit.ShortName), loss);

            log(logText, BattleLogViewType.Simple);
        }
        else
        {
            // sentToDeath keeps a counter that has already been moved to the dead pile from being
            // reparented, animated and counted again.
            if (!unit.sentToDeath)
            {
                unit.update(false);
                unit.setParent(deadRoot);

                animToWait++;
                unit.dieAnimation(deadRoot.position, 0.5f).OnComplete(newUnitSetOnDeathKill);

                increasePanicDeathCount(unit.battleRole);

                // The layout is only queued here, so after several deaths the columns are
                // rearranged once, when terminateSetUnitOnDeath runs after the last animation.
                scheduleRootListLayoutUpdateFor(unit);

                unit.sentToDeath = true;

                log(string.Format(L.str("Battle_Log_On_Destroy"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor), L.str(unit.unit.ShortName)), BattleLogViewType.Simple);
            }
            // The controller hears about the kill even when the counter had already been sent to
            // the dead pile.
            battleCtrl.onUnitKilled(unit.unit);
        }
    }

    /// <summary>
    /// Kill and hit animations share animToWait, so whichever finishes last closes the step,
    /// whether it was a kill or a wound.
    /// </summary>
    protected void newUnitSetOnDeathKill()
    {
        animToWait--;
        // Once all animations have been played, we can jump to next phase
        if (animToWait == 0)
        {
            terminateSetUnitOnDeath();
        }
    }

    protected void newUnitSetOnDeathHit()
    {
        animToWait--;
        // Once all animations have been played, we can jump to next phase
        if (animToWait == 0)
        {
            terminateSetUnitOnDeath();
        }
    }

    #endregion // BEGIN DEATH PHASE

    #region HOT SEAT ON DEATHS OR PANIC STATUS

    /// <summary>
    /// Builds a line such as "Side : 2 hits (Air)". The domain suffix appears only when the domain
    /// differs from the battle's domain, and a count of zero clears the line instead.
    /// </summary>
    protected void updateHotSeatDeathStatusDesc(BattleRole battleRole, int count, DomainType domain)
    {
        if (battleRole != BattleRole.Attacker && battleRole != BattleRole.Defender)
            return;

        // Adds indication of domain during naval combat
        string domain_indication;
        if (domain != battleCtrl.domain)
            domain_indication = string.Format(" ({0})", L.str(LocalTypes.domainTypeLocaString(domain)));
        else
            domain_indication = string.Empty;

        if (battleRole == BattleRole.Attacker)
        {
            if (count == 0)
            {
                hotSeatAtkStatus = string.Empty;
                return;
            }

            hotSeatAtkStatus = string.Format("{0} : {1} {2}{3}",
                TextUtil.toColor(L.str(battleCtrl.attacker.nationSide.DisplayName), battleCtrl.attacker.nationSide.sideColor),
                TextUtil.toColor(count.ToString(), SharedData.battleHUDDeathColor),
                (count > 1 ? L.str("General_Hit_Plural") : L.str("General_Hit")),
                domain_indication);
        }
        else
        {
            if (count == 0)
            {
                hotSeatDefStatus = string.Empty;
                return;
            }

            hotSeatDefStatus = string.Format("{0} : {1} {2}{3}",
                TextUtil.toColor(L.str(battleCtrl.defender.nationSide.DisplayName), battleCtrl.defender.nationSide.sideColor),
                TextUtil.toColor(count.ToString(), SharedData.battleHUDDeathColor),
                (count > 1 ? L.str("General_Hit_Plural") : L.str("General_Hit")),
                domain_indication);
        }
    }

    #endregion

    #region TERMINATING A SET UNIT ON DEATH

    protected void terminateSetUnitOnDeath()
    {
        // Runs after the last death animation: the piles are collapsed into stacks, queued layouts
        // are applied, morale is refreshed and the step-loss highlights are removed. The phase
        // advances only when neither side has step losses left to distribute.
        updatePanicDeathRoots();

        // We update the unit roots
        updateRootListLayout();

        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battleCtrl.battlePosAtk());
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battleCtrl.battlePosDef());

        battleHUD.setPlayerStepLostHighlight(false, battlePosition(BattleRole.Attacker));
        battleHUD.setPlayerStepLostHighlight(false, battlePosition(BattleRole.Defender));

        // Same check than battleCtrl.computeLosses
		if (!battleCtrl.hasStepLossesToDistribute(BattleRole.Attacker) && !battleCtrl.hasStepLossesToDistribute(BattleRole.Defender))
        {
            terminateCommon();
        }
        else
        {
            // With losses still pending, the phase is not advanced from here.
            Debug.Log("There are still hits to distribute");
        }
    }
    #endregion // TERMINATING A SET UNIT ON DEATH

    #region UPDATE PANIC and DEATHS ROOTS

    protected void updatePanicDeathRoots()
    {
        // Counters still moving into a pile are left alone; the last completion handler calls this
        // again once animToWait is zero.
        if (animToWait > 0)
        {
            return;
        }

        updatePanicDeathRoot(unitLeftDeadRoot);
        updatePanicDeathRoot(unitLeftPanicRoot);
        updatePanicDeathRoot(unitRightDeadRoot);
        updatePanicDeathRoot(unitRightPanicRoot);
    }

    /// <summary>
    /// Each loose BattleUnitView in a dead or panic root is folded into that root's stack widget,
    /// removed from battleUnitViews and destroyed. The stack widget has no BattleUnitView, so it is
    /// skipped. The one-child and many-child branches do the same work.
    /// </summary>
    protected void updatePanicDeathRoot(RectTransform root)
    {
        BattleUnitView battleUnit = null;
        Transform rootTransform = root.transform;

        if (rootTransform != null && rootTransform.childCount != 0)
        {
            if (rootTransform.childCount == 1)
            {
                battleUnit = rootTransform.transform.GetChild(0).GetComponent<BattleUnitView>();

                if (battleUnit == null)
                    return;

                addUnitToDeathPanic(root, battleUnit.unit);
                battleUnitViews.Remove(battleUnit);
                Destroy(battleUnit.gameObject);
            }
            else if (rootTransform.childCount > 1)
            {
                // Children are walked from the last index down to the first.
                for (int i = rootTransform.childCount - 1; i >= 0; i--)
                {
                    battleUnit = rootTransform.transform.GetChild(i).GetComponent<BattleUnitView>();

                    if (battleUnit == null)
                        continue;

                    addUnitToDeathPanic(root, battleUnit.unit);
                    battleUnitViews.Remove(battleUnit);
                    Destroy(battleUnit.gameObject);
                }
            }
        }
    }
    #endregion // UPDATE PANIC and DEATHS ROOTS

    #region UNITS IN WATING / IN TRAINING UNITS

    /// <summary>Updates the mercenaries and Hindenburg training trial displayed next to the troops</summary>
    protected void updateVirtualSupportUnits()
    {
        if (leftVirtualSupport == null || rightVirtualSupport == null)
            return;

        // The counts come from the controller's virtual artillery figure for each role; a count
        // below one hides the badge, otherwise the badge shows the count in that side's colour.
        int numTrainingLeft = battleCtrl.numVirtualArtilleryUnits(BattleRole.Attacker);
        int numTrainingRight = battleCtrl.numVirtualArtilleryUnits(BattleRole.Defender);

        Color colLeft = battleCtrl.attacker.nationSide.sideColor;
        Color colRight = battleCtrl.defender.nationSide.sideColor;

        Direction atkpos = battlePosition(BattleRole.Attacker);
        if (atkpos == Direction.Left)
        {
            if (numTrainingLeft < 1)
                leftVirtualSupport.gameObject.SetActive(false);
            else
            {
                leftVirtualSupport.gameObject.SetActive(true);
                leftVirtualSupport.setBonus(numTrainingLeft);
                leftVirtualSupport.setColor(colLeft);
            }

            if (numTrainingRight < 1)
                rightVirtualSupport.gameObject.SetActive(false);
            else
            {
                rightVirtualSupport.gameObject.SetActive(true);
                rightVirtualSupport.setBonus(numTrainingRight);
                rightVirtualSupport.setColor(colRight);
            }
        }
        else if (atkpos == Direction.Right)
        {
            if (numTrainingLeft < 1)
                rightVirtualSupport.gameObject.SetActive(false);
            else
            {
                rightVirtualSupport.gameObject.SetActive(true);
                rightVirtualSupport.setBonus(numTrainingLeft);
            }

            if (numTrainingRight < 1)
                leftVirtualSupport.gameObject.SetActive(false);
            else
            {
                leftVirtualSupport.gameObject.SetActive(true);
                leftVirtualSupport.setBonus(numTrainingRight);
                leftVirtualSupport.setColor(colRight);
            }
        }

        // Recalculates the layout as the support display has been changed
        updateRootListLayout(unitLeftHQRoot);
        updateRootListLayout(unitRightHQRoot);
    }

    #endregion //UNITS IN WAITING/ IN TRAINING UNITS

    #region ELIMINATION PHASE

    protected void initEliminationPhase()
    {
        // The attacker is tested first, so when both sides have lost every combat unit, the
        // attacker is treated as the eliminated side; None means neither side was wiped out.
        BattleRole eliminatedSide = battleCtrl.allCombatUnitDead(BattleRole.Attacker) ? BattleRole.Attacker :
            (battleCtrl.allCombatUnitDead(BattleRole.Defender) ? BattleRole.Defender : BattleRole.None);

        UnitStack support = battleCtrl.supportUnits(eliminatedSide, false);
        int count = Util.isNullOrEmpty(support) ? 0 : support.count;

        // The phase ends at once when no side was eliminated or the eliminated side has no support
        // units left.
        if (eliminatedSide == BattleRole.None || count == 0)
        {
            terminateEliminationPhase();
            return;
        }

        // updateRoundInfos shows the elimination title, and its completion runs
        // beginEliminationPhase.
        updateRoundInfos();
    }

    protected void beginEliminationPhase()
    {
        if (guiBattlefield != null)
        {
            battleHUD.setStatusTitle(L.str("Battle_Elimination_Phase"));
            battleHUD.setStatusDesc(string.Empty);
        }

        // Remove of the battlefield all the support units
        BattleRole eliminatedSide = battleCtrl.allCombatUnitDead(BattleRole.Attacker) ? BattleRole.Attacker : BattleRole.Defender;

        // This assumes one side is eliminated, as initEliminationPhase checked, and falls back to
        // the defender when the attacker still has combat units.
        UnitStack support = battleCtrl.supportUnits(eliminatedSide, false);

        BattleUnitView view = null;

        int count = Util.isNullOrEmpty(support) ? 0 : support.count;
        // Each support unit is killed and sent through setUnitLosses, whose death animation
        // completion ends the phase by way of terminateSetUnitOnDeath and terminateCommon.
        for (int i = 0; i < count; i++)
        {
            GM.units.KillUnit(support[i], UnitDamageCause.Combat, battleCtrl.region.id);
            log(string.Format(L.str("Battle_Log_Eliminated"), L.str(support[i].ShortName), TextUtil.toColor(L.str("General_Eliminated").ToUpper(), TextUtil.TextColorType.red)));

            view = viewForCombatUnit(support[i]);
            if (view != null)
                setUnitLosses(view);
        }

        // With no support unit, no animation would end the phase, so it is ended here.
        if (count == 0)
            terminateEliminationPhase();
    }

    /// <summary>Terminates the elimination phase and goes to next sub-phase or battle phase</summary>
    protected void terminateEliminationPhase()
    {
        terminateCommon();
    }

    #endregion ELIMINATION PHASE

    #region END BATTLE

    /// <summary>Displays the victory on battle scene</summary>
    protected void initEndBattlePhase()
    {
        // Called as the continuation of terminateLeaderLossPhase. Its title completion reaches
        // terminateEndBattlePhase through onRoundTitleComplete, which depends on
        // phaseTitle.onComplete having been set by an earlier updateRoundInfos.
        BattleRole victor = BattleRole.None;
        int vp = 0;

        onBeginNewRound = new CommonDelegates.VoidDelegate(terminateEndBattlePhase);

        victor = battleCtrl.winner();

        if (victor == BattleRole.None)
        {
            phaseTitle.show(L.str("Battle_Result_Draw"), string.Empty);
        }
        else
        {
            vp = battleCtrl.victoryPoints(victor);  
    
            NationSide victorSide = battleCtrl.winnerPlayer.nationSide;
            NationSide loserSide = battleCtrl.looserPlayer.nationSide;

            List<SideResourcesTension> changes = null;

            // Region capture is simulated only when the attacker wins a battle that is not an air
            // battle and still has at least one unit that is not panicked, not dead, not a leader
            // and not limited to air movement.
            if (victor == BattleRole.Attacker
                && battleCtrl.domain != DomainType.Air
                && battleCtrl.attackerUnits != null
                && battleCtrl.attackerUnits.withoutPanicked().withoutDead().withoutCategory(UnitCategoryType.Leader).withoutSingleMoveDomain(DomainType.Air).count > 0)
                changes = battleCtrl.region.simulateChangeNationality(GM.sc.NationSides, victorSide);


            // Each side's elimination gains combine what it earns from both the attacker's and the
            // defender's actual units.
            UnitEliminationGains victorGains = battleCtrl.attackerActualUnits.getEliminationGains(victorSide);
            victorGains.Add(battleCtrl.defenderActualUnits.getEliminationGains(victorSide));

            UnitEliminationGains losserGains = battleCtrl.defenderActualUnits.getEliminationGains(loserSide);
            losserGains.Add(battleCtrl.attackerActualUnits.getEliminationGains(loserSide));

            int victorVPForRegion = 0, loserVPForRegion = 0, victorVPForStructure = 0, loserVPForStructure = 0;

            // Victory point changes from the simulated capture are summed per side and per kind.
            // For example, changes of +2 region and +1 structure for the victor give
            // victorVPForRegion 2 and victorVPForStructure 1.
            if (!ListUtil.isNullOrEmpty(changes))
            {
                for (int i = 0; i < changes.Count; i++)
                {
                    SideResourcesTension c = changes[i];

                    if (c.side == victorSide)
                    {
                        if (c.type == SideResourcesTensionType.Region)
                            victorVPForRegion += c.vpChange;
                        else if (c.type == SideResourcesTensionType.Structure)
                            victorVPForStructure += c.vpChange;
                    }
                    else if (c.side == loserSide)
                    {
                        if (c.type == SideResourcesTensionType.Region)
                            loserVPForRegion += c.vpChange;
                        else if (c.type == SideResourcesTensionType.Structure)
                            loserVPForStructure += c.vpChange;
                    }
                }
            }

            int victorVpBase = victorGains.resources.victoryPoints;
            int loserVpBase = losserGains.resources.victoryPoints;

            phaseTitle.show(L.str("General_Victory") + " : " + L.str(victorSide.DisplayName), string.Empty, Color.yellow);

            // The clips are chosen from the attacker's point of view: an attacker win plays
            // sideWinsClip and a defender win plays sideLoosesClip.
            Player play = GM.players.with(victorSide);
            if (play != null)
            {
                if (play == battleCtrl.attacker && audioClips.sideWinsClip != null)
                    SM.playFX(audioClips.sideWinsClip);
                else if (play == battleCtrl.defender && audioClips.sideLoosesClip != null)
                    SM.playFX(audioClips.sideLoosesClip);
            }
        }
    }

    #endregion // END BATTLE

    #region RETREAT AFTER BATTLE

    protected void initRetreat()
    {
        updateRoundInfos();
    }

    #endregion // RETREAT AFTER BATTLE

    #region NO VALID TARGET PHASE

    protected void initNoValidTargetPhase()
    {
        updateRoundInfos();
    }
    #endregion

    #region TERMINATE END BATTLE PHASE

    protected void terminateEndBattlePhase()
    {
        // Phase end is logged and the winner computation details are written to the debug file
        // before it is closed. The file exists only in debug mode, so the null-conditional skips
        // the write otherwise.
        logPhase(L.str("Battle_End"));

        logFile?.write(battleCtrl.winnerComputationDetails, true);

        // isOver changes what the fight button does from now on. Depending on the profile option,
        // the scene closes at once or the fight button is relabelled to close it.
        closeLogFile();

        // Sets ends battle or terminates scene according to cases
        isOver = true;

        // We terminate the battle scene according to user option
        if (GM.userProfile.autoCloseBattleWindow)
            CloseBattleScene();
        else
            battleHUD.activateFightButton(true, "Battle_MainButton_CloseBattle");
    }

    protected void CloseBattleScene()
    {
        // Ambient sound stops and unused assets are unloaded before the card GUI finishes the
        // battle; onNextPhase then pops the scene.
        SM.stop(AudioType.SOUND_AMBIENT, true, true);

        Resources.UnloadUnusedAssets();

        GSM.guiCards.onBattleOver(onNextPhase);

    }


    #endregion

    #region LAUNCH UNIT FIREN

    /// <summary>Decides what should happen following the dice roll over</summary>
    protected void onFightDiceRollOver()
    {
        // The controller converts the stored dice value into a result for the current shooter.
        lastAttackResult = battleCtrl.attackResultForCurrentUnit(battleCtrl.diceResult);

        // Makes the unit fire in the level graphically
        if (currentAttackingUnitView != null)
        {
            int combatFactor = battleCtrl.combatFactorCurrentUnit(currentAttackingUnitView.battleRole);
            Unit attacker = currentAttackingUnitView.unit;

            StringBuilder eliteStr = new StringBuilder();
            //Robustness to manage free elite hit removal
            bool isElite = attacker.IsElite && attacker.TrialsCurrentShot > 0;

            // An elite unit with trials left this shot gets the Elite tag in the log and a Trial
            // dice type.
            if (isElite)
            {
                eliteStr = eliteStr.Append("Elite");
            }

            // Only hits, critical hits and failures are logged; any other result is shown on the
            // dice box without a log line.
            if (lastAttackResult == AttackResultType.Hit || lastAttackResult == AttackResultType.CriticalHit)
            {
                logHit(attacker.DamagePerHit, eliteStr.ToString(), battleCtrl.diceResult.ToString(), attacker.name, combatFactor.ToString());
            }
            else if (lastAttackResult == AttackResultType.Fail)
            {
                logMiss(eliteStr.ToString(), battleCtrl.diceResult.ToString(), attacker.name, combatFactor.ToString());
            }

            // The dice box calls onUnitFired when its display finishes, so the shot's effects and
            // the next roll wait for that animation.
            currentAttackingUnitView.setDiceResult(
                    new DiceShot()
                    {
                        value = battleCtrl.diceResult,
                        result = (lastAttackResult == AttackResultType.Fail ? ShotResult.Fail : ShotResult.Hit),
                        type = (isElite) ? ShotType.Trial : ShotType.Normal,
                        callback = onUnitFired
                    }
                    );

            currentAttackingUnitView.showDiceResult(true);

            // Display the cards recently active if the shot is friendly fire according to their role
            if (battleCtrl.currentIsFriendlyFire())
            {
                // For a friendly fire shot, the card carrying the friendly fire effect is marked
                // as recently active and shaken.
                GameEventEffect friendlyEffect = battleCtrl.currentFriendlyFireEffect ();
                Card c = GM.sc.Cards.cardWithEffect(friendlyEffect);
                if (c != null)
                {
                    GM.sc.Cards.addToRecentlyActive(c);
                    GM.gameScene.guiCards.shakeRecentlyActiveCards();
                }
            }
        }
        // A shooter with no view has no dice box to call back, so its shot is applied at once.
        else
            onUnitFired();
    }
    #endregion // LAUNCH UNIT FIREN

    #region UNIT FIRED

    /// <summary>Applies last shot results on game matrix and U.I
    /// </summary>
    protected void onUnitFired()
    {
        // Hits are booked against the victim before the controller is told that the unit fired,
        // because that call moves the controller to its next shooter.
        updatePanicDeath();

        if (currentAttackingUnitView != null)
            currentAttackingUnitView.Interactable = true;
        // When the shooter has no counter, the controller's current shooter is used instead, and a
        // null shooter ends the phase.
        Unit attacker = currentAttackingUnitView != null ? currentAttackingUnitView.unit : battleCtrl.currentShootingUnit();

        // Safeguard
        if (attacker == null)
        {
            nextBattlePhase();
            return;
        }

        // Units that are destroyed by their own attack take their own damage per hit after firing,
        // and are then wounded or sent to the dead pile like any other unit.
        if (attacker.DestroyAfterAttack)
        {
            int missingHits = GM.units.HitUnit(attacker, UnitDamageCause.Combat, battleCtrl.region.id, attacker.DamagePerHit);

            if (missingHits > 0)
            {
                logAvoidedHits(attacker, missingHits);
            }

            currentAttackingUnitView.update(false);          

            if (attacker.IsDead)
            {
                RectTransform deadRoot = currentAttackingUnitView.battleRole == BattleRole.Attacker ? unitLeftDeadRoot : unitRightDeadRoot;
                currentAttackingUnitView.setParent(deadRoot.transform);
                // This death animation is not counted in animToWait; its completion only collapses
                // the piles and does not end a phase.
                currentAttackingUnitView.dieAnimation(deadRoot.position, 0.5f).OnComplete(updatePanicDeathRoots);

                increasePanicDeathCount(currentAttackingUnitView.battleRole);
                updateRootListLayoutFor(currentAttackingUnitView);
                currentAttackingUnitView.sentToDeath = true;
                battleCtrl.onUnitKilled(attacker);
            }
            else
            {
                currentAttackingUnitView.woundAnimation();
                battleCtrl.onUnitWounded(attacker);
            }
        }

        battleCtrl.onUnitFired(attacker, lastAttackResult);

        // The chain goes on until the controller has no shooter left; follow-up rolls use
        // launchDice(false), so they make no sound.
        if (battleCtrl.noMoreShootingUnit)
        {
            terminateCommon();
        }
        else
        {
            launchDice(false);
        }
    }

    protected void updatePanicDeath()
    {
        // For friendly fire the shooter's own side is the victim; otherwise the controller's
        // targeted role is.
        bool friendlyFire = battleCtrl.currentIsFriendlyFire();
        BattleRole victim;
        if (friendlyFire)
        {
            victim = battleCtrl.currentShootingRole;
        }
        else
        {
            victim = battleCtrl.currentTargetedRole;
        }

        // Conditional extra losses are applied before the hit itself is added, and only when the
        // shot hit.
        if (lastAttackResult == AttackResultType.Hit || lastAttackResult == AttackResultType.CriticalHit)
        {
            updateExtraBattleLossesConditional(victim);
        }

        if (lastAttackResult == AttackResultType.Hit || lastAttackResult == AttackResultType.CriticalHit)
        {
            battleCtrl.addCurrentShotAsHit(lastAttackResult);
            battleHUD.setPlayerStepLost(battleCtrl.hitsToDistributeCount(victim), battlePosition(victim), true);
        }

        // The friendly fire entry is removed once this shot has been applied.
        if (friendlyFire)
        {
            battleCtrl.removeCurrentFriendlyFire();
        }
    }

    #endregion // UNIT FIRED

    #region DEAD PANIC BUILDING

    protected void addUnitToDeathPanic(RectTransform root, Unit unit)
    {
        // Each root holds at most one stack widget, created on first use with the root's size and
        // a click handler that opens the stack viewer.
        GUIUnitStack unitStack = root.transform.GetComponentInChildren<GUIUnitStack>();
        if (unitStack == null)
        {
            unitStack = GUIUnitStack.create(null, root);
            unitStack.setSize(root.sizeDelta);
            unitStack.setInteractable(true);
            unitStack.onClickStackCallback = onShowStackContent;
        }

        unitStack.addUnit(unit);
    }

    #endregion // DEAD PANIC UNITS

    #region REMOVE UNIT FROM PANIC ROOT

    protected void removeFromPanicRoot(BattleRole battleRole, Unit unit)
    {
        if (unit == null)
            return;

        Transform panicRoot = null;

        if (battleRole == BattleRole.Attacker)
            panicRoot = unitLeftPanicRoot.transform;
        else if (battleRole == BattleRole.Defender)
            panicRoot = unitRightPanicRoot.transform;

        // The unit is removed only when the panic stack of that side exists and contains it.
        GUIUnitStack grp = panicRoot.GetComponentInChildren<GUIUnitStack>();
        if (grp != null && grp.stack != null && grp.stack.contains(unit))
        {
            grp.remove(new UnitStack(unit));
        }
    }

    #endregion // REOMVE UNIT FROM PANIC ROOT

    #region SHOWING A STACK CONTENT L.str()

    protected void onShowStackContent(GUIUnitStack stack, PointerEventData data)
    {
        if (stackViewer == null || stack == null)
            return;

        // The clicked stack's units are passed to the viewer, which is then shown.
        stackViewer.addUnits(stack.stack);
        stackViewer.show();
    }

    #endregion // SHOWING A STACK CONTENT

    #region INCREASING DEATH PANIC COUNT

    /// <summary>Updates dead and panicked units count by U.I and unit role</summary>
    protected void increasePanicDeathCount(BattleRole role)
    {
        // Any role other than Attacker or Defender changes no count.
        if (role == BattleRole.Attacker)
        {
            atkPanicDeathCount++;
            battleHUD.setPanicDeathCount(BattleRole.Attacker, atkPanicDeathCount);
        }
        else if (role == BattleRole.Defender)
        {
            defPanicDeathCount++;
            battleHUD.setPanicDeathCount(BattleRole.Defender, defPanicDeathCount);
        }
    }

    #endregion

    #region ROUT PHASE

    protected void initRoutPhase()
    {
        if (guiBattlefield != null)
        {
            battleHUD.setStatusTitle(string.Empty);
            battleHUD.setStatusDesc(string.Empty);
        }

        updateRoundInfos();
    }

    protected void beginRoutPhase()
    {
        // When no side has routed yet, a rout test is rolled; a side already marked as routed goes
        // straight to onSideRouted without a roll.
        if (battleCtrl.routedRole == BattleRole.None)
        {
            battleCtrl.launchDice();
            onRoutDiceRollOver();
        }
        else
        {
            BattleRole sideRouted = battleCtrl.routedRole;
            onSideRouted();
            log(string.Format(L.str("Battle_Log_Rout_Panic_Only"), L.str(battleCtrl.nationSide(sideRouted).DisplayName)), BattleLogViewType.Simple);
        }
    }

    protected void onRoutDiceRollOver()
    {
        // Multiplayer needed this result
        int result = battleCtrl.diceResult;

        NationSide ns = battleCtrl.nationSide(battleCtrl.lastSideDemoralized);

        // On a successful rout test, onSideRouted is deferred until the title finishes. On a
        // failed test the roll is logged in red and the phase ends at once.
        if (battleCtrl.routTest(result))
        {
            onBeginNewRound = new CommonDelegates.VoidDelegate(onSideRouted);
            string title = string.Format(L.str("Battle_Rout_SideRouted_Title"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor));
            battleCtrl.supportUnits(battleCtrl.routedRole, true);

            string subtitle = string.Empty;

            logDice(string.Format(L.str("Battle_Rout_Phase_Desc"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor)),
                            TextUtil.toColor(result.ToString(), TextUtil.TextColorType.green));
            phaseTitle.show(title, subtitle);
        }
        else
        {
            logDice(string.Format(L.str("Battle_Rout_SideNotRouted_Title"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor)),
                TextUtil.toColor(result.ToString(), TextUtil.TextColorType.red));
            terminateRoutPhase();
        }
    }

    /// <summary>
    /// Shows the rout status, refreshes both sides' playable cards and ends the rout phase.
    /// </summary>
    protected void onSideRouted()
    {
        if (guiBattlefield != null)
        {
            battleHUD.setStatusTitle(L.str("Battle_Rout_Phase"));
            NationSide ns = battleCtrl.nationSide(battleCtrl.routedRole);
            battleHUD.setStatusDesc(string.Format(L.str("Battle_Log_Rout"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor)));
        }

        ScenarioController sc = GM.sc;
        sc.Cards.updatePlayableCards(battleCtrl.attacker, sc, battleCtrl, GamePhaseType.Battle);
        sc.Cards.updatePlayableCards(battleCtrl.defender, sc, battleCtrl, GamePhaseType.Battle);

        terminateRoutPhase();
    }

    protected void terminateRoutPhase()
    {
        terminateCommon();
    }

    #endregion

    #region PURSUIT PHASE

    protected void initPursuitPhase()
    {
        // If the pursuit was cancelled by a card played by the winner, we jump to next phase and we add a modifier to the looser

        int damagedToLosser;
        // An empty Guid means no card cancelled the pursuit. Otherwise the id names the cancelling
        // effect and damagedToLosser holds the damage it inflicts.
        System.Guid pursuitCancelEffectId = battleCtrl.pursuitCancelled(out damagedToLosser);

        if (pursuitCancelEffectId == System.Guid.Empty)
        {
            // The side opposite the routed one pursues. Its shot counters are reset, it receives
            // the pursuit modifier, and units ignored for battle are left out of the shooters.
            BattleRole rout = battleCtrl.routedRole;

            BattleRole attacker = LocalTypes.oppositeBattleRole(rout);

            UnitStack shootingStack = battleCtrl.getCurrentShootingUnits(attacker);
            if (shootingStack == null)
            {
                terminatePursuitPhase();
                return;
            }

            shootingStack.resetShoots();
            battleCtrl.addPursuitModifier(attacker, shootingStack);
            battleCtrl.setShootingUnits(shootingStack.withoutIgnoredForBattle());

            log(string.Format(L.str("Battle_Log_Pursuit"), L.str(battleCtrl.nationSide(rout).DisplayName)), BattleLogViewType.Simple);

            NationSide fleeingSide = battleCtrl.nationSide(rout);
            NationSide pursuingSide = battleCtrl.nationSide(attacker);

            log(string.Format(L.str("Battle_Pursuit_Phase_Log"), TextUtil.toColor(L.str(fleeingSide.DisplayName), fleeingSide.sideColor),
                    TextUtil.toColor(L.str(pursuingSide.DisplayName), pursuingSide.sideColor)), BattleLogViewType.Simple);

            // Reset the units to show.
            if (previousPhase != BattlePhaseType.PlayPursuitCards)
            {
                // PlayPursuitCards already rebuilt the panicked counters, so they are rebuilt here
                // only when pursuit follows another phase.
                updateUnitViewsForPursuit(shootingStack);
            }
        }
        else {
            // A cancelled pursuit turns the card's damage into a dummy step loss credited to the
            // winner and named after the card, or with an empty name when the card is not found.
            Card causeCard;
            string sourceName;
            GameEventEffect eff;
            causeCard = GM.sc.Cards.cardWithEffectId(pursuitCancelEffectId, out eff);

            sourceName = causeCard == null ? "" : L.str(causeCard.name);

            battleCtrl.addDummyStepLoss(battleCtrl.winner(), battleCtrl.domain, sourceName, damagedToLosser);

        }

        updateRoundInfos();
    }

    protected void updateUnitViewsForPursuit(UnitStack pursuingUnits)
    {
        if (Util.isNullOrEmpty(pursuingUnits))
            return;

        // The routed side's panicked combat units that can move get their counters back on the
        // battlefield and leave the panic stack, so they show up as pursuit targets. The stack
        // passed in is only checked for emptiness.
        BattleRole rout = battleCtrl.routedRole;
        UnitStack panicUnits = battleCtrl.combatUnits(rout, true, false).panicked().withoutImmobile();
        if (!Util.isNullOrEmpty(panicUnits))
        {
            Unit u;
            int panicCount = panicUnits.count;
            for (int i = 0; i < panicCount; i++)
            {
                u = panicUnits[i];
                if (u != null)
                {
                    recreatePanickedBattleUnitView(rout, u);
                    removeFromPanicRoot(rout, u);
                }
            }

            updateBattleUnitViews();
        }
    }

    protected void beginPursuitPhase()
    {
        if (guiBattlefield != null)
        {
            battleHUD.setStatusTitle(L.str("Battle_Pursuit_Phase"));
            NationSide ns = battleCtrl.nationSide(battleCtrl.routedRole);
            // A voluntary retreat by the defender uses its own status text; every other rout uses
            // the usual pursuit text.
            if(battleCtrl.voluntaryRetreat && battleCtrl.routedRole == BattleRole.Defender)
                battleHUD.setStatusDesc(string.Format(L.str("Battle_Log_Is_Pursued_Retreat"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor)));
            else
                battleHUD.setStatusDesc(string.Format(L.str("Battle_Log_Is_Pursued"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor)));
        }

        // As in a round, the fight button is enabled and the automatic roll is scheduled.
        battleHUD.activateFightButton(true, null);

        launchDiceForAI();
    }

    protected void onPursuitDiceRollOver()
    {
        BattleRole rout = battleCtrl.routedRole;

        if (currentAttackingUnitView != null)
        {
            currentAttackingUnitView.setHighlight(false, null);
        }

        // If the current shooter has no counter, the pursuit ends at once.
        currentAttackingUnitView = viewForCombatUnit(battleCtrl.currentShootingUnit());
        if (currentAttackingUnitView == null)
        {
            terminatePursuitPhase();
        }
        else
        {
            currentAttackingUnitView.setHighlight(true, Color.yellow);

            int combatFactor = battleCtrl.combatFactorCurrentUnit(currentAttackingUnitView.battleRole);
            Unit attacker = currentAttackingUnitView.unit;


            StringBuilder eliteStr = new StringBuilder();
            //Robustness to manage free elite hit removal
            bool isElite = attacker.IsElite && attacker.TrialsCurrentShot > 0;

            if (isElite)
            {
                eliteStr = eliteStr.Append("Elite");
            }

            // Unlike a fight round, a hit is booked here as soon as the roll is over, and it
            // counts against the routed side.
            lastAttackResult = battleCtrl.attackResultForCurrentUnit(battleCtrl.diceResult);
            if (lastAttackResult == AttackResultType.Hit || lastAttackResult == AttackResultType.CriticalHit)
            {
                battleCtrl.addCurrentShotAsHit(lastAttackResult);
                battleHUD.setPlayerStepLost(battleCtrl.hitsToDistributeCount(rout), battlePosition(rout), true);
                logHit(attacker.DamagePerHit, eliteStr.ToString(), battleCtrl.diceResult.ToString(), attacker.name, combatFactor.ToString());
            }
            else if (lastAttackResult == AttackResultType.Fail)
            {
                logMiss(eliteStr.ToString(), battleCtrl.diceResult.ToString(), attacker.name, combatFactor.ToString());
            }

            TextUtil.toColor(battleCtrl.diceResult.ToString(), (lastAttackResult == AttackResultType.Fail) ? Color.gray : Color.yellow);

            // The dice box calls onUnitFiredForPursuit, which fires the next pursuer or ends the
            // pursuit.
            currentAttackingUnitView.setDiceResult(
                    new DiceShot()
                    {
                        value = battleCtrl.diceResult,
                        result = (lastAttackResult == AttackResultType.Fail ? ShotResult.Fail : ShotResult.Hit),
                        type = (isElite) ? ShotType.Trial : ShotType.Normal,
                        callback = onUnitFiredForPursuit
                    }
                    );

            currentAttackingUnitView.showDiceResult(true);
        }
    }

    protected void onUnitFiredForPursuit()
    {
        currentAttackingUnitView.Interactable = true;
        battleCtrl.onUnitFired(currentAttackingUnitView.unit, lastAttackResult);
        if (battleCtrl.noMoreShootingUnit)
        {
            terminatePursuitPhase();
        }
        else
        {
            launchDice(false);
        }
    }

    protected void terminatePursuitPhase()
    {
        // The pursuit achievement counts only for a human current player who is not on the routed
        // side.
        if (GM.currentPlayer.nationSide != battleCtrl.nationSide(battleCtrl.routedRole) && GM.currentPlayer.isHuman)
        {
            ACHM.add(AchievementStatType.StatPursuitDone, 1);
        }
        terminateCommon();
    }

    #endregion // PURSIUT PHASE

    #region PLAY CARDS PHASE

    /// <summary>Make the player play his battle cards</summary>
    protected void initPlayCardsPhase()
    {
        // Skip phase if no cards to play
        if (currentRound.cardsDone || currentRound.type.allowedCardPlay == BattleRole.None)
        {
            // Nothing is played when the round's cards are already done or the round type allows
            // no role to play.
            nextBattlePhase();
            return;
        }

        updateRoundInfos();
    }

    /// <summary>Launches the card drop on GUI side for the attacker</summary>
    protected void beginPlayAttackerCardsPhase()
    {
        // For an AI attacker the card it chose is passed along; for a human, cardToPlayAI is null.
        GM.gameScene.guiCards.playBattleCards(BattleRole.Attacker, endPlayAttackerCardsPhase, this.cardToPlayAI);
    }

    /// <summary>Launches the card drop on GUI side for the attacker</summary>
    protected void endPlayAttackerCardsPhase()
    {
        ScenarioController sc = GM.sc;
        sc.Cards.updatePlayableCards(battleCtrl.defender, sc, battleCtrl, GamePhaseType.Battle);
        this.cardToPlayAI = null;
        // The defender's turn is set up only when no side is retreating; launchCardPlayFor then
        // stores the defender's start and shows its title, and when it returns false the phase
        // ends.
        if (battleCtrl.retreatingSide() != null || !launchCardPlayFor(BattleRole.Defender))
            terminatePlayCardPhase();
    }

    /// <summary>Launches the card drop on GUI side for the attacker</summary>
    protected void beginPlayDefenderCardsPhase()
    {
        GM.gameScene.guiCards.playBattleCards(BattleRole.Defender, terminatePlayCardPhase, this.cardToPlayAI);
    }

    /// <summary>Terminate the card drop on GUI side</summary>
    protected void terminatePlayCardPhase()
    {
        terminateCommon();
    }

    /// <summary>
    /// Returns true only when the role may play in this round and its player either is a local
    /// human with playable cards or is an AI that picked a card. In that case the role's card step
    /// is stored in onBeginNewRound and its title is shown. For example, an AI defender with cards
    /// but no chosen card returns false.
    /// </summary>
    public bool launchCardPlayFor(BattleRole role)
    {
        Player p = null;
        string title = string.Empty;
        cardToPlayAI = null;
        // Bitwise test against the round's allowed roles; with no current round this check is
        // skipped.
        if (this.currentRound != null &&
            (currentRound.type.allowedCardPlay & role) == 0)
            return false;

        switch (role)
        {
            case BattleRole.Attacker:
                p = battleCtrl.attacker;
                title = L.str("Battle_PlayAttackerCards_Phase");
                break;
            case BattleRole.Defender:
                p = battleCtrl.defender;
                title = L.str("Battle_PlayDefenderCards_Phase");
                break;
        }

        if (p == null) return false;

        if (p.hasPlayableCards)
        {
            bool is_ai_behaviour_on_step = !GM.sc.isLocalHuman(p);

            if (is_ai_behaviour_on_step)
            {
                GUICards guiCards = GM.gameScene.guiCards;
                cardToPlayAI = battleCtrl.getNextPlayedCardAI(guiCards, role);
            }

            if (!is_ai_behaviour_on_step || (cardToPlayAI != null))
            {
                if (role == BattleRole.Attacker)
                    onBeginNewRound = beginPlayAttackerCardsPhase;
                else
                    onBeginNewRound = beginPlayDefenderCardsPhase;

                phaseTitle.show(title, "");
                return true;
            }

            return false;
        }

        return false;
    }

    #endregion

    #region PLAY PURSUIT CARDS PHASE

    protected void initPlayPursuitCardsPhase()
    {
        // The round info is logged first, then the routed side's panicked counters are rebuilt as
        // targets for the pursuit.
        updateRoundInfos();

        // Makes the pursing unit appear as the shooting units during the pursuit phase (but those who panicked on UI)
        UnitStack pursuingUnits = battleCtrl.getPursuingUnits();
        updateUnitViewsForPursuit(pursuingUnits);
    }

    /// <summary>Launches the card drop on GUI side for the winner</summary>
    protected void beginPlayWinnerPursuitCardsPhase()
    {
        GM.gameScene.guiCards.playPursuitCards(battleCtrl.winner(), endPlayWinnerPursuitCardsPhase);
    }

    /// <summary>Launches the card drop on GUI side for the winner</summary>
    protected void endPlayWinnerPursuitCardsPhase()
    {
        ScenarioController sc = GM.sc;
        sc.Cards.updatePlayableCards(battleCtrl.looserPlayer, sc, battleCtrl, GamePhaseType.Battle);
        // The loser plays only when it has pursuit cards and the winner's cards did not add a
        // modifier that cancels the pursuit.
        if (battleCtrl.loserHasPursuitCards() && !battleCtrl.GetModifiers().hasEffect(ModificatorEffectType.BattleCancelPursuit))
        {
            onBeginNewRound = beginPlayLooserPursuitCardsPhase;
            phaseTitle.show(L.str("Battle_Pursuit_Phase"), L.str("Battle_PlayLooserPursuitCards_Phase_Desc"));
        }
        else { 
            terminatePlayPursuitCardsPhase();
        }
    }

    /// <summary>Launches the card drop on GUI side for the loser</summary>
    protected void beginPlayLooserPursuitCardsPhase()
    {
        GM.gameScene.guiCards.playPursuitCards(battleCtrl.loser(), terminatePlayPursuitCardsPhase);
    }

    /// <summary>Terminate the card drop on GUI side</summary>
    protected void terminatePlayPursuitCardsPhase()
    {
        terminateCommon();
    }

    #endregion // PLAY PURSUIT CARDS PHASE

    #region CARDS

    protected void onCardPlayed(Card c)
    {
        // A null card is ignored.
        if (c == null)
        {
            return;
        }

        // Applies effect
        battleCtrl.onCardPlayed(c);

        // LEADERS by effects
        Unit l;
        // When a card changed a leader, the existing counter is switched to the new leader, or a
        // counter is created if that side had none. The flag is cleared afterwards, so the change
        // is handled only once.
        if ((battleCtrl.changedLeaderRole & BattleRole.Attacker) != BattleRole.None)
        {
            l = battleCtrl.attackerActualUnits.leader(true);
            if (atkLeaderView != null)
            {
                atkLeaderView.setUnit(l);
            }
            else {
                atkLeaderView = addUnit(unitLeftLeaderRoot, l, BattleRole.Attacker, false);
            }
        }

        if ((battleCtrl.changedLeaderRole & BattleRole.Defender) != BattleRole.None)
        {
            l = battleCtrl.defenderActualUnits.leader(true);
            if (defLeaderView != null)
            {
                defLeaderView.setUnit(l);
            }
            else {
                defLeaderView = addUnit(unitRightLeaderRoot, l, BattleRole.Defender, false);
            }
        }
        // From here on every display that a card can affect is refreshed: side modifiers, support
        // badges, step-loss boxes, the log, bonuses, morale and counters.
        battleCtrl.changedLeaderRole = BattleRole.None;

        // SIDES/BATTLEROLE MODIFIERS
        battleCtrl.updateSideModificators();

        // Displays the units that appear remain in the war now
        updateVirtualSupportUnits();

        // Updates the Steps Lost Box
        battleHUD.setPlayerStepLost(battleCtrl.hitsToDistributeCount(BattleRole.Attacker), battleCtrl.battlePosAtk(), true);
        battleHUD.setPlayerStepLost(battleCtrl.hitsToDistributeCount(BattleRole.Defender), battleCtrl.battlePosDef(), true);

        if (c != null)
        {
            logCardPlayed(c.name, c.side.nounPhrase);
        }

        updateBonus();
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battleCtrl.battlePosAtk());
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battleCtrl.battlePosDef());
        updateBattleUnitViews();
    }
    #endregion

    #region LEADERS

    protected void initLeaderLossPhase()
    {
        if (guiBattlefield != null)
        {
            battleHUD.setStatusTitle(string.Empty);
            battleHUD.setStatusDesc(string.Empty);
        }

        updateRoundInfos();
    }

    protected void beginAttackerLeaderLossPhase()
    {
        // The continuation is set before the draws. The defender's check follows when this leader
        // exists and the defender's loss is not skipped; otherwise the phase ends.
        Unit wounded = battleCtrl.combatLeader(BattleRole.Attacker);

        if (wounded != null && !battleCtrl.isLeaderLossSkipped(BattleRole.Defender))
            onBeginNewRound = beginDefenderLeaderLossPhase;
        else
            onBeginNewRound = terminateLeaderLossPhase;

        string name = L.str(wounded.name);

        // The first draw decides whether the leader is hit, and the second decides killed or
        // wounded. On a hit, the title shown here runs the continuation when it finishes.
        if (battleCtrl.leaderLossDraw(BattleRole.Attacker))
        {
            if (battleCtrl.leaderLoss2ndDraw(BattleRole.Attacker))
            {
                phaseTitle.show(string.Format(L.str("Battle_LeaderLoss_Killed_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), "");
                if (audioClips.leaderKilledClip != null)
                    SM.playFX(audioClips.leaderKilledClip);

                GM.units.KillUnit(wounded, UnitDamageCause.Combat, battleCtrl.region.id);

                // Leader kill achievements go only to a human current player on the opposing side,
                // by rank; three-star leaders and monarchs share one statistic.
                if (GM.currentPlayer.nationSide == battleCtrl.nationSide(BattleRole.Defender) && GM.currentPlayer.isHuman)
                {
                    if (wounded.LeaderRank == LeaderRankType.Star_1)
                    {
                        ACHM.add(AchievementStatType.StatLeader1SDead, 1);
                    }
                    else if (wounded.LeaderRank == LeaderRankType.Star_2)
                    {
                        ACHM.add(AchievementStatType.StatLeader2SDead, 1);
                    }
                    else if (wounded.LeaderRank == LeaderRankType.Star_3 || wounded.LeaderRank == LeaderRankType.Monarch)
                    {
                        ACHM.add(AchievementStatType.StatLeader3SDead, 1);
                    }
                }

                logDice(string.Format(L.str("Battle_LeaderLoss_Killed_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), TextUtil.toColor(battleCtrl.diceResult.ToString(), Color.red));
            }
            else
            {
                phaseTitle.show(string.Format(L.str("Battle_LeaderLoss_Wounded_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), "");
                // Yes Clips can be empty as a new phase begins right after
                if (audioClips.leaderWoundedClip != null)
                    SM.playFX(audioClips.leaderWoundedClip);

                // A wound is one hit. A leader that survives gets a permanent, non-removable
                // JustWounded malus and the wound sound, otherwise the death sound.
                int missingHits = GM.units.HitUnit(wounded, UnitDamageCause.Combat, battleCtrl.region.id, 1);
                if (missingHits > 0)
                {
                    logAvoidedHits(wounded, missingHits);
                }

                if (!wounded.IsDead)
                {
                    Modificator m = new Modificator(ModificatorEffectType.JustWounded, ModificatorType.Malus, ModificatorDurationType.Permanent, L.str("Modificator_JustWounded"));
                    m.removable = false;
                    wounded.AddModifier(m);
                    playLeaderSound(Direction.Left, UnitSoundType.Wound);
                }
                else
                {
                    playLeaderSound(Direction.Left, UnitSoundType.Death);
                }
                logDice(string.Format(L.str("Battle_LeaderLoss_Wounded_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), TextUtil.toColor(battleCtrl.diceResult.ToString(), TextUtil.TextColorType.orange));
            }

            updateLeaders();
        }
        else
        {
            // A safe leader shows no title, so the continuation is run at once.
            onBeginNewRound.Invoke();
            logDice(string.Format(L.str("Battle_LeaderLoss_Safe_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), TextUtil.toColor(battleCtrl.diceResult.ToString(), Color.green));
        }
    }

    protected void beginDefenderLeaderLossPhase()
    {
        // We no longer want to launch the script a second time
        onBeginNewRound = terminateLeaderLossPhase;

        // The continuation is always the end of the phase, so the defender's check cannot be
        // scheduled a second time.
        Unit wounded = battleCtrl.combatLeader(BattleRole.Defender);
        string name = L.str(wounded.name);

        if (battleCtrl.leaderLossDraw(BattleRole.Defender))
        {
            if (battleCtrl.leaderLoss2ndDraw(BattleRole.Defender))
            {
                phaseTitle.show(string.Format(L.str("Battle_LeaderLoss_Killed_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), "");

                GM.units.KillUnit(wounded, UnitDamageCause.Combat, battleCtrl.region.id);

                if (GM.currentPlayer.nationSide == battleCtrl.nationSide(BattleRole.Attacker) && GM.currentPlayer.isHuman)
                {
                    if (wounded.LeaderRank == LeaderRankType.Star_1)
                    {
                        ACHM.add(AchievementStatType.StatLeader1SDead, 1);
                    }
                    else if (wounded.LeaderRank == LeaderRankType.Star_2)
                    {
                        ACHM.add(AchievementStatType.StatLeader2SDead, 1);
                    }
                    else if (wounded.LeaderRank == LeaderRankType.Star_3 || wounded.LeaderRank == LeaderRankType.Monarch)
                    {
                        ACHM.add(AchievementStatType.StatLeader3SDead, 1);
                    }
                }

                logDice(string.Format(L.str("Battle_LeaderLoss_Killed_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), TextUtil.toColor(battleCtrl.diceResult.ToString(), Color.red));
            }
            else
            {
                phaseTitle.show(string.Format(L.str("Battle_LeaderLoss_Wounded_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), "");
                int missingHits = GM.units.HitUnit(wounded, UnitDamageCause.Combat, battleCtrl.region.id, 1);
                if (missingHits > 0)
                {
                    logAvoidedHits(wounded, missingHits);
                }

                if (!wounded.IsDead)
                {
                    Modificator m = new Modificator(ModificatorEffectType.JustWounded, ModificatorType.Malus, ModificatorDurationType.Permanent, L.str("Modificator_JustWounded"));
                    m.removable = false;
                    wounded.AddModifier(m);

                    playLeaderSound(Direction.Right, UnitSoundType.Wound);
                }
                else
                {
                    playLeaderSound(Direction.Right, UnitSoundType.Death);
                }

                logDice(string.Format(L.str("Battle_LeaderLoss_Wounded_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), TextUtil.toColor(battleCtrl.diceResult.ToString(), TextUtil.TextColorType.orange));
            }
            updateLeaders();
        }
        else
        {
            // A safe defender leader ends the phase directly, with no title.
            terminateLeaderLossPhase();
            logDice(string.Format(L.str("Battle_LeaderLoss_Safe_Phase_Desc"), TextUtil.toColor(name, wounded.Nation.nationColor)), TextUtil.toColor(battleCtrl.diceResult.ToString(), Color.green));
        }

        updateLeaders();
    }

    /// <summary>
    /// Always continues with initEndBattlePhase, so in this class the battle ends once the leader
    /// loss phase is over.
    /// </summary>
    protected void terminateLeaderLossPhase()
    {
        // Show messages that will start next phase
        MonoSingleton<PhaseMessageManager>.Instance.displayMessagesOnBattlePhaseStart(BattlePhaseType.LeaderLoss, battleCtrl.domain, initEndBattlePhase);
    }

    #endregion // LEADERS

    #region UPDATE BATTLE UNIT VIEWS

    /// <summary>Updates the units in battle view</summary>
    protected void updateBattleUnitViews()
    {
        // All the units shooting
        UnitStack currentShootingUnits, currentTargetedUnits;
        // Whether the don't shoot should be made transparent on model and greyed on  the U.I during a round (not during pursuit)
        bool alphaNoShootUnits;
        // Async rounds read shooters and targets for the role shooting this step; every other
        // phase uses Both.
        if (battleCtrl.currentRoundIsAsync)
        {
            BattleRole battleRoleForShooting = battleCtrl.getCurrentAsyncRoundShootingRole();

            currentShootingUnits = battleCtrl.getCurrentShootingUnits(battleRoleForShooting);
            currentTargetedUnits = battleCtrl.getCurrentTargetUnits(LocalTypes.oppositeBattleRole(battleRoleForShooting));
        }
        else
        {
            currentShootingUnits = battleCtrl.getCurrentShootingUnits(BattleRole.Both);
            currentTargetedUnits = battleCtrl.getCurrentTargetUnits(BattleRole.Both);
        }

        updateLeaders();

        // && binds tighter than ||: fading applies during rounds that are not cards-only, and
        // outside rounds only during pursuit or pursuit card play.
        alphaNoShootUnits = battleCtrl.currentRound != null && !battleCtrl.currentRound.type.cardsOnly
            || battleCtrl.currentRound == null && (currentBattlePhase == BattlePhaseType.Pursuit || currentBattlePhase == BattlePhaseType.PlayPursuitCards);

        if (battleUnitViews != null)
        {
            Unit unit;
            bool alpha, sel;
            for (int i = 0; i < battleUnitViews.Count; i++)
            {
                BattleUnitView batUnit = battleUnitViews[i];
                unit = batUnit.unit;
                // A counter is faded when fading applies and it is not a leader, shooter or
                // target. Shooters are highlighted in white, and launchDice later marks the active
                // one in yellow.
                alpha = alphaNoShootUnits && !unit.IsLeader && !currentShootingUnits.contains(unit) && !currentTargetedUnits.contains(unit);
                sel = currentShootingUnits.contains(unit);

                batUnit.update(alpha);
                batUnit.setHighlight(sel, Color.white);
            }
        }
    }

    protected void updateLeaders()
    {
        if (atkLeaderView != null)
        {
            atkLeaderView.update(false);
        }

        if (defLeaderView != null)
        {
            defLeaderView.update(false);
        }
    }

    /// <summary>
    /// The attacker is always drawn on the left and the defender on the right; None and Both give
    /// Undefined.
    /// </summary>
    public Direction battlePosition(BattleRole battleRole)
    {
        if (battleRole == BattleRole.Attacker)
        {
            return Direction.Left;
        }

        if (battleRole == BattleRole.Defender)
        {
            return Direction.Right;
        }

        return Direction.Undefined;
    }
    protected void playLeaderSound(Direction direction, UnitSoundType soundType)
    {
        if (direction == Direction.Left && atkLeaderView != null)
        {
            atkLeaderView.playSound(soundType);
        }
        else if (direction == Direction.Right && defLeaderView != null)
        {
            defLeaderView.playSound(soundType);
        }
    }
 
    #endregion


    #region BATTLE COMMON

    /// <summary>Updates bonuses information on view</summary>
    protected void updateBonus()
    {
        // The controller recomputes bonuses before counters and morale boxes are refreshed to show
        // them.
        battleCtrl.updateBonus();
        updateBattleUnitViews();
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Attacker), battlePosition(BattleRole.Attacker));
        battleHUD.setMoralePlayer(battleCtrl.battleMorale(BattleRole.Defender), battlePosition(BattleRole.Defender));
    }

    /// <summary>Fades out the dice result box</summary>
    protected void clearDiceResults()
    {
        // Hides every counter's dice box; runs at each phase change.
        int count = battleUnitViews == null ? 0 : battleUnitViews.Count;
        for (int i = 0; i < count; ++i)
        {
            battleUnitViews[i].showDiceResult(false);
        }
    }

    /// <summary>Updates units and text on main scene according to roundand dice results</summary>
    protected void updateRoundInfos()
    {
        // The phase title's completion handler is set to onRoundTitleComplete again on every call,
        // so any deferred start stored in onBeginNewRound runs when the title ends.
        phaseTitle.onComplete = onRoundTitleComplete;

        switch (currentBattlePhase)
        {
            case BattlePhaseType.AsyncRound:
                {
                    // Titles read "name (number/max)", for example "Assault (2/3)" for round 2 of
                    // a type that may run 3 times in a row.
                    string format = "{0} ({1}/{2})";
                    string roundTitle = string.Format(format, L.str(currentRound.type.name), currentRound.number, currentRound.type.maxConsecutiveExecutions);

                    logPhase(roundTitle);

                    battleHUD.setStatusTitle(roundTitle);
                    battleHUD.setStatusDesc(string.Empty);

                    // Rounds begin at once, without a phase title.
                    beginRoundPhase();
                    break;
                }
            case BattlePhaseType.SyncRound:
                {
                    string format = "{0} ({1}/{2})";
                    string roundTitle = string.Format(format, L.str(currentRound.type.name), currentRound.number, currentRound.type.maxConsecutiveExecutions);

                    logPhase(roundTitle);
                    string description;
                    if (TextUtil.isNullOrEmpty(currentRound.type.description))
                    {
                        description = string.Empty;
                    }
                    else
                    {
                        description = L.str(currentRound.type.description);
                        // When the localisation lookup returns the key unchanged, the text is
                        // treated as missing and no description is shown.
                        if (description == currentRound.type.description)
                            description = string.Empty;
                    }

                    if (guiBattlefield != null)
                    {
                        battleHUD.setStatusTitle(roundTitle);
                        battleHUD.setStatusDesc(description);
                    }

                    beginRoundPhase();
                    break;
                }
            case BattlePhaseType.Panics:
                logPhase(L.str("Battle_Panic_Phase"));
                beginPanicPhase();
                break;
            case BattlePhaseType.Losses:
                logPhase(L.str("Battle_Losses_Phase"));
                beginDeathPhase();
                break;
            case BattlePhaseType.Elimination:
                logPhase(L.str("Battle_Elimination_Phase"));
                onBeginNewRound = new CommonDelegates.VoidDelegate(beginEliminationPhase);
                phaseTitle.show(L.str("Battle_Elimination_Phase"), L.str("Battle_Elimination_Phase_Desc"));
                break;
            case BattlePhaseType.LeaderLoss:
                logPhase(L.str("Battle_LeaderLoss_Phase"));

                // A scenario rule can skip leader losses entirely; otherwise the attacker's check
                // runs first, or the defender's when only the attacker's is skipped.
                if (GM.currentScenario.sRule_noLeaderLossPhase)
                {
                    terminateLeaderLossPhase();
                    break;
                }

                if (battleCtrl.isLeaderLossSkipped(BattleRole.Attacker))
                {
                    if (battleCtrl.isLeaderLossSkipped(BattleRole.Defender))
                    {
                        terminateLeaderLossPhase();
                    }
                    else
                    {
                        beginDefenderLeaderLossPhase();
                    }
                }
                else
                {
                    beginAttackerLeaderLossPhase();
                }
                break;
            case BattlePhaseType.Rout:
                // The title names the demoralised or routed side before the rout test or its
                // consequences run.
                NationSide ns = battleCtrl.demoralizedOrRoutedNationSide();
                logPhase(string.Format(L.str("Battle_Rout_Title"), TextUtil.toColor(L.str(ns.DisplayName), ns.sideColor)));
                if (audioClips.sideRoutedClip != null)
                    SM.playFX(audioClips.sideRoutedClip);
                beginRoutPhase();
                break;
            case BattlePhaseType.PlayPursuitCards:
                logPhase(L.str("Battle_PlayPursuitCards_Phase"));

                GM.cards.updatePlayableCards(battleCtrl.attacker, GM.sc, battleCtrl, GamePhaseType.Battle);
                GM.cards.updatePlayableCards(battleCtrl.defender, GM.sc, battleCtrl, GamePhaseType.Battle);

                // The winner plays pursuit cards first, and the loser plays when only it has some;
                // with none on either side the phase advances. The pursuit sound plays in every
                // case.
                if (battleCtrl.winnerHasPursuitCards())
                {
                    onBeginNewRound = new CommonDelegates.VoidDelegate(beginPlayWinnerPursuitCardsPhase);
                    phaseTitle.show(L.str("Battle_Pursuit_Phase"), L.str("Battle_PlayWinnerPursuitCards_Phase_Desc"));
                }
                else if (battleCtrl.loserHasPursuitCards())
                {
                    onBeginNewRound = new CommonDelegates.VoidDelegate(beginPlayLooserPursuitCardsPhase);
                    phaseTitle.show(L.str("Battle_Pursuit_Phase"), L.str("Battle_PlayLooserPursuitCards_Phase_Desc"));
                }
                else
                {
                    nextBattlePhase();
                }
                if (audioClips.pursuitClip != null)
                    SM.playFX(audioClips.pursuitClip);
                break;
            case BattlePhaseType.Pursuit:

                logPhase(L.str("Battle_Pursuit_Phase"));

                int damage;
                // A cancelled pursuit shows the cancellation title, with a damage line only when
                // the damage is positive, and ends the pursuit when the title finishes.
                Guid pursuitEffectId = battleCtrl.pursuitCancelled(out damage);
                NationSide sInRout = GM.nationSides.sideFor(battleCtrl.stackInRout());

                if (pursuitEffectId == Guid.Empty)
                {

                    onBeginNewRound = new CommonDelegates.VoidDelegate(beginPursuitPhase);

                    if (battleCtrl.voluntaryRetreat)
                        phaseTitle.show(L.str("Battle_Pursuit_Phase"),
                                        string.Format(L.str("Battle_Log_Is_Pursued_Retreat"), TextUtil.toColor(L.str(sInRout.DisplayName), sInRout.sideColor)));
                    else
                        phaseTitle.show(L.str("Battle_Pursuit_Phase"), L.str("Battle_Pursuit_Phase_Desc"));
                }
                else
                {

                    string desc = "";
                    if (damage > 0)
                        desc = string.Format(L.str("Battle_PursuitCancelled_Desc"), TextUtil.toColor(L.str(sInRout.nounPhrase), sInRout.sideColor), damage);
                    phaseTitle.show(L.str("Battle_PursuitCancelled"), desc);
                   
                    onBeginNewRound = new CommonDelegates.VoidDelegate(terminatePursuitPhase);
                }
                break;
            case BattlePhaseType.PlayCards:
                logPhase(L.str("Battle_PlayCards_Phase_Log"));

                // The AI card is reset before launchCardPlayFor chooses again. The defender is
                // tried only when the attacker cannot play, and when neither can the phase
                // advances.
                this.cardToPlayAI = null;

                string pformat = "{0} ({1}/{2})";
                string proundTitle = string.Format(pformat, L.str(currentRound.type.name), currentRound.number, currentRound.type.maxConsecutiveExecutions);

                string pdescription;
                if (TextUtil.isNullOrEmpty(currentRound.type.description))
                {
                    pdescription = string.Empty;
                }
                else
                {
                    pdescription = L.str(currentRound.type.description);
                    if (pdescription == currentRound.type.description)
                        pdescription = string.Empty;
                }

                if (guiBattlefield != null)
                {
                    battleHUD.setStatusTitle(proundTitle);
                    battleHUD.setStatusDesc(pdescription);
                }

                if (!launchCardPlayFor(BattleRole.Attacker) && !launchCardPlayFor(BattleRole.Defender))
                    nextBattlePhase();
                break;
            case BattlePhaseType.Retreat:
                // Retreat and no-valid-target both end the battle once their title has been shown.
                onBeginNewRound = new CommonDelegates.VoidDelegate(terminateEndBattlePhase);
                NationSide retreater = battleCtrl.retreatingSide();
                if (retreater != null)
                {
                    string retreat_msg = string.Format(L.str("Battle_Retreat_Message_Desc"), TextUtil.toColor(L.str(retreater.DisplayName), retreater.sideColor));
                    logPhase(retreat_msg);
                    phaseTitle.show(L.str("Battle_Retreat_Message"), retreat_msg);
                }
                break;
            case BattlePhaseType.NoValidTarget:
                onBeginNewRound = new CommonDelegates.VoidDelegate(terminateEndBattlePhase);
                phaseTitle.show(L.str("Battle_NoValidTarget_Message"), L.str("Battle_NoValidTarget_Message_Desc"));
                break;

        }
    }

    protected void onRoundTitleComplete()
    {
        // The phase messages are shown with no continuation of their own; the stored start runs
        // next, or, when none is set, the battle simply moves to the next phase.
        MonoSingleton<PhaseMessageManager>.Instance.displayMessagesOnBattlePhaseStart(currentBattlePhase, battleCtrl.domain, null);
        if (onBeginNewRound != null)
        {
            onBeginNewRound();
        }
        else
        {
            nextBattlePhase();
        }
    }
#endregion // BATTLE COMMON

    #region LOG

    /// <summary>
    /// Writes to the on-screen log when one exists, and to the log file only in debug mode.
    /// </summary>
    protected void log(string log, BattleLogViewType type = BattleLogViewType.Simple)
    {
        if (logView != null)
        {
            logView.log(log, type);
        }

        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(log);
        }
    }

    protected void log(string log, Color color)
    {
        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(log);
        }
    }

    /// <summary>
    /// Lines in the file start with the dice value, then "Result /" and the text.
    /// </summary>
    protected void logDice(string log, string diceResult)
    {
        if (logView != null)
        {
            logView.log(log, diceResult);
        }

        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(string.Format("{0} Result / {1}", diceResult, log));
        }
    }

    /// <summary>
    /// Lines in the file look like "Rifles HIT 1 times (CF 4 / Dice 3) - Elite", with the elite tag
    /// empty for other shots.
    /// </summary>
    protected void logHit(int nbHit, string log, string diceResult, string unitName, string combatFactor)
    {
        if (logView != null)
        {
            logView.logHit(nbHit, log, diceResult, unitName, combatFactor);
        }

        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(string.Format("{0} HIT {1} times (CF {2} / Dice {3}) - {4}", unitName, nbHit, combatFactor, diceResult, log));
        }
    }

    protected void logFriendlyFire(int nbHit, string log, string diceResult, string unitName)
    {
        if (logView != null)
        {
            logView.logFriendlyFire(nbHit, log, diceResult, unitName);
        }

        if (logFile != null)
        {
            logFile.write(string.Format("{0} FRIENDLY FIRE {1} times (Dice {2}) - {3}", unitName, nbHit, diceResult, log));
        }
    }

    protected void logMiss(string log, string diceResult, string unitName, string combatFactor)
    {
        if (logView != null)
        {
            logView.logMiss(log, diceResult, unitName, combatFactor);
        }

        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(string.Format("{0} MISS (CF {1} / Dice {2}) - {3}", unitName, combatFactor, diceResult, log));
        }
    }
    /// <summary>
    /// Avoided hits appear only in the on-screen log.
    /// </summary>
    protected void logAvoidedHits(Unit unit, int avoidedHits)
    {
        if (logView != null)
        {
            logView.logAvoidedHits(unit.name, avoidedHits.ToString());
        }
    }
    /// <summary>
    /// A leading newline sets each phase apart in the debug file.
    /// </summary>
    protected void logPhase(string text)
    {
        if (logView != null)
        {
            logView.logPhase(text);
        }

        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(string.Format("\n*** PHASE : {0} ***", text));
        }
    }

    protected void logCardPlayed(string cardName, string sideName)
    {
        if (logView != null)
        {
            logView.logCardPlayed(cardName, sideName);
        }

        if (logFile != null && SharedData.debugMode)
        {
            logFile.write(string.Format("CARD {0} PLAYED BY {1}", cardName, sideName));
        }
    }

    /// <summary>
    /// Closes the debug log file; called from terminateEndBattlePhase after the winner details are
    /// written.
    /// </summary>
    protected void closeLogFile()
    {
        if (logFile != null && SharedData.debugMode)
        {
            logFile.closeLogFile();
        }
    }

    #endregion
}
