/*
 * Resolves a battle between two unit stacks in one call, reusing the shooting, loss and panic
 * logic of BattleController with no board or UI. TryCreateQuickBattleController builds and checks
 * the instance. quickBattle then adds the air modifiers, optionally opens a debug log and runs one
 * round of fire, split by side when exactly one side has air supremacy. Most phase handlers
 * advance currentBattlePhase through updateBattlePhase and re-enter quickBattleSwitchPhase, so the
 * later phases run as nested calls; quickBattleLeaderLoss only advances the phase. After every
 * round of fire, losses and then panics are applied, attacker side first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lightweight battle controller used to resolve a battle instantly
/// (AI vs AI, automatic strategic movement) without any physical game context
/// (hexes, animations, UI). It reproduces the damage resolution of
/// <see cref="BattleController"/> phase by phase.
/// </summary>
public class QuickBattleController : BattleController
{
    /// <summary>
    /// Read only by dogfightBattleModifier, which gives the +1 dogfight bonus to this side when it
    /// is Attacker or Defender.
    /// </summary>
    private readonly BattleRole interceptorRole;
    /// <summary>
    /// Side whose units fire alone before the other side in quickBattle; None or Both means all
    /// shooters fire in one shared round. Only the constructor sets it, and only when air supremacy
    /// is checked.
    /// </summary>
    private BattleRole firstShooter;

    /// <summary>
    /// Factory: creates the controller and validates the inputs as a whole.
    /// Returns false when the inputs are invalid or when the created controller has no attacker,
    /// no defender or no attacking unit.
    /// </summary>
    public static bool TryCreateQuickBattleController(
        UnitStack attackers, UnitStack defenders, Region inRegion, DomainType inDomain,
        BattleRole role, bool checkAirSupremacy, out QuickBattleController outBc)
    {
        // The out value stays null on every failure path.
        outBc = null;
        // The domains All and None and the role Both are rejected because the battle needs exactly
        // one domain and at most one interceptor side; None means neither side intercepts.
        if (attackers == null || defenders == null || inRegion == null
            || inDomain == DomainType.All || inDomain == DomainType.None
            || role == BattleRole.Both)
            return false;

        // The base constructor fills attacker, defender and attackerUnits; the check below rejects
        // an instance where any of these came out missing or empty.
        QuickBattleController qbc = new QuickBattleController(attackers, defenders, inRegion, inDomain,
            role, checkAirSupremacy);
        // attackerUnits must hold at least one unit, but an empty defenderUnits is accepted here.
        if (qbc.attacker == null || qbc.defender == null || Util.isNullOrEmpty(qbc.attackerUnits))
            return false;

        outBc = qbc;
        return true;
    }

    /// <param name="interceptor"> 
    /// Whichever player is the interceptor 
    /// or BattleRole -> None if neither is 
    /// </param>
    private QuickBattleController(UnitStack attackers, UnitStack defenders, Region region, DomainType domain,
        BattleRole interceptor, bool checkAirSupremacy)
        : base(attackers, defenders, region, domain, false, null)
    {
        interceptorRole = interceptor;
        // With an empty stack on either side, or a side the base left unset (the factory then
        // refuses it), firstShooter is never assigned, and quickBattle then treats it like a
        // battle without air supremacy.
        if (attackers.count <= 0 || defenders.count <= 0 || attacker == null || defender == null)
            return;

        // Supremacy only counts when one side alone has it: attacker true and defender false gives
        // Attacker, both true or both false give None. When checkAirSupremacy is false,
        // firstShooter keeps its default value.
        if (checkAirSupremacy)
        {
            if (attacker.nationSide.airSupremacy && !defender.nationSide.airSupremacy)
            {
                firstShooter = BattleRole.Attacker;
            }
            else if (defender.nationSide.airSupremacy && !attacker.nationSide.airSupremacy)
            {
                firstShooter = BattleRole.Defender;
            }
            else
            {
                firstShooter = BattleRole.None;
            }
        }
    }

    /// <summary>
    /// Sends the current phase to its quick handler; any other phase falls to default and ends the
    /// chain of handlers.
    /// </summary>
    private void quickBattleSwitchPhase()
    {
        switch (currentBattlePhase)
        {
            case BattlePhaseType.Elimination:
                quickBattleElimination();
                break;
            case BattlePhaseType.LeaderLoss:
                quickBattleLeaderLoss();
                break;
            case BattlePhaseType.Rout:
                quickBattleRout();
                break;
            case BattlePhaseType.Pursuit:
                quickBattlePursuit();
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Resolves the battle automatically.
    /// </summary>
    public StatisticBattle quickBattle()
    {
        int i;
        Unit unit;
        UnitStack us;

        // In the air, the interceptor, radar, stealth and electronic-warfare modifiers apply first.
        if (domain == DomainType.Air)
        {
            dogfightBattleModifier();
            antiAircraftBattleModifier();
        }

        // In debug mode each battle writes its own text log in the log directory.
        if (SharedData.debugMode)
        {
            string fileName = string.Format("Quick Battle {0} - {1} - {2} VS {3} ({4}).txt",
                L.str(region.name), this.domain.ToString(), L.str(nationSide(BattleRole.Attacker).DisplayName), L.str(nationSide(BattleRole.Defender).DisplayName), currentBattleType);

            string freeFileName = fileName;
            int suffix = 0;
            // Finds an unused name by putting a counter after the whole name, extension included:
            // if "X.txt" exists it tries "X.txt (1)", then "X.txt (2)", and so on.
            while (SystemUtil.fileExists(SystemUtil.combinePath(PathGameData.PathToLogDir, freeFileName, "", "")))
            {
                suffix++;
                freeFileName = string.Format("{0} ({1})", fileName, suffix);
            }
            logger = new FileLogger(PathGameData.PathToLogDir, freeFileName);
        }

        log(string.Format("\n *** BATTLE IN REGION {0} / DOMAIN {1} *** \n", L.str(region.name), domain.ToString()));

        log(string.Format("\n *** NATION {0} ({1}) *** \n", L.str(nationSide(BattleRole.Attacker).DisplayName), BattleRole.Attacker.ToString()));

        log("\n --- BONUS --- \n");

        // A side without a bonus list logs no bonus lines instead of failing.
        if (bonusList(BattleRole.Attacker) == null)
            i = 0;
        else
            i = bonusList(BattleRole.Attacker).count;

        for (int j = 0; j < i; j++)
        {
            log(string.Format(" - {0} {1}\n", bonusList(BattleRole.Attacker)[j].description, bonusList(BattleRole.Attacker)[j].valueAsInt()));
        }

        log("\n --- LEADER --- \n");
        unit = combatLeader(BattleRole.Attacker, false, true);
        if (unit != null)
        {
            log(string.Format("\t - Unit {0, -15} - FC {1, 2} ({2, 2}) - Moral {3, 2} ({4, 2}) - Can fight {5, -5} - Role {6, -15} - Category {7, -7} - Fighter {8, -5} - AA {9}",
                L.str(unit.name), unit.CombatFactor(DomainType.Air, BattleRole.Attacker, true), unit.CombatFactor(DomainType.Air, BattleRole.Attacker), unit.Morale(true), unit.Morale(false), unit.IsLeaderInDomain(domain), unit.Role.ToString(), unit.Category.ToString(), unit.IsAirInterceptor, unit.IsAntiAircraft));
        }

        log("\n --- UNITS --- \n");
        // Each line shows the unit index, current and maximum steps and both forms of CombatFactor
        // and Morale, so shots in the round log can be matched to units.
        us = combatUnits(BattleRole.Attacker, true, true);
        i = us.count;
        for (int k = 0; k < i; k++)
        {
            log(string.Format("\t {12, 2}.- Unit {0, -15} - Steps {10}/{11} - FC {1, 2} ({2, 2}) - Moral {3, 2} ({4, 2}) - Can fight {5, -5} - Role {6, -15} - Category {7, -7} - Fighter {8, -5} - AA {9}", L.str(us[k].name), us[k].CombatFactor(DomainType.Air, BattleRole.Attacker, true), us[k].CombatFactor(DomainType.Air, BattleRole.Attacker), us[k].Morale(true), us[k].Morale(false), us[k].CanFightInDomain(domain), us[k].Role.ToString(), us[k].Category.ToString(), us[k].IsAirInterceptor, us[k].IsAntiAircraft, us[k].StepsCurrent, us[k].StepsMax, k));
        }

        // The defender block repeats the attacker listing with the Defender role.
        log("\n\n *** NATION " + L.str(nationSide(BattleRole.Defender).DisplayName) + " (" + BattleRole.Defender.ToString() + ") *** \n");

        log("\n --- BONUS --- \n");

        if (bonusList(BattleRole.Defender) == null)
            i = 0;
        else
            i = bonusList(BattleRole.Defender).count;

        for (int l = 0; l < i; l++)
        {
            log(string.Format(" - {0} {1}\n", bonusList(BattleRole.Defender)[l].description, bonusList(BattleRole.Defender)[l].valueAsInt()));
        }

        log("\n --- LEADER --- \n");
        unit = combatLeader(BattleRole.Defender, false, true);
        if (unit != null)
        {
            log(string.Format("\t - Unit {0, -15} - FC {1, 2} ({2, 2}) - Moral {3, 2} ({4, 2}) - Can fight {5, -5} - Role {6, -15} - Category {7, -7} - Fighter {8, -5} - AA {9}",
                L.str(unit.name), unit.CombatFactor(DomainType.Air, BattleRole.Defender, true), unit.CombatFactor(DomainType.Air, BattleRole.Defender), unit.Morale(true), unit.Morale(false), unit.IsLeaderInDomain(domain), unit.Role.ToString(), unit.Category.ToString(), unit.IsAirInterceptor, unit.IsAntiAircraft));
        }

        log("\n --- UNITS --- \n");
        us = combatUnits(BattleRole.Defender, true, true);
        i = us.count;
        for (int m = 0; m < i; m++)
        {
            log(string.Format("\t {12, 2}.- Unit {0, -15} - Steps {10}/{11} - FC {1, 2} ({2, 2}) - Moral {3, 2} ({4, 2}) - Can fight {5, -5} - Role {6, -15} - Category {7, -7} - Fighter {8, -5} - AA {9}", L.str(us[m].name), us[m].CombatFactor(DomainType.Air, BattleRole.Defender, true), us[m].CombatFactor(DomainType.Air, BattleRole.Defender), us[m].Morale(true), us[m].Morale(false), us[m].CanFightInDomain(domain), us[m].Role.ToString(), us[m].Category.ToString(), us[m].IsAirInterceptor, us[m].IsAntiAircraft, us[m].StepsCurrent, us[m].StepsMax, m));
        }

        log("\n *** PHASE ROUND BATTLE *** \n");
        // With no side holding sole air supremacy, one round is fired with whatever shooting units
        // are currently set.
        if (firstShooter == BattleRole.Both || firstShooter == BattleRole.None)
        {
            quickBattleExecuteRound();
        }
        else
        {
            // Sole supremacy splits pShootingUnits by nation side into two rounds, each with its
            // own losses and panics.
            UnitStack firstUs;
            UnitStack secondUs;
            if (firstShooter == BattleRole.Attacker)
            {
                firstUs = pShootingUnits.withSide(attacker.nationSide);
                secondUs = pShootingUnits.withSide(defender.nationSide);
            }
            else
            {
                firstUs = pShootingUnits.withSide(defender.nationSide);
                secondUs = pShootingUnits.withSide(attacker.nationSide);
            }

            // A side with no shooting units skips its round.
            if (Util.isNotEmpty(firstUs))
            {
                setShootingUnits(firstUs);
                quickBattleExecuteRound();
            }

            // The second side is filtered after the first round has applied losses and panics, so
            // units killed or panicked by the first volley don't fire back. Example: the defender
            // has supremacy, its units fire first, then only the attacker's surviving units that
            // are not in panic answer.
            secondUs = secondUs.withoutDead().withoutPanicked();
            if (Util.isNotEmpty(secondUs))
            {
                setShootingUnits(secondUs);
                quickBattleExecuteRound();
            }
        }
        // Leaves the round; the dispatcher then runs whichever follow-up phase updateBattlePhase
        // selected.
        updateBattlePhase(false);
        quickBattleSwitchPhase();

        // Strips the modificators tied to GamePhaseType.Battle, such as the dogfight and
        // anti-aircraft ones this class creates, from both stacks.
        attackerUnits.removeModificators(GamePhaseType.Battle, true);
        defenderUnits.removeModificators(GamePhaseType.Battle, true);

        log("\n *** PHASE END BATTLE *** \n");

        // Statistics are read from the controller's final state before the log file is closed.
        StatisticBattle st = StatisticBattle.getBattleStatistics(this);
        closeLogFile();
        return st;
    }

    /// <summary>
    /// Plays a shooting round with the current shooting units,
    /// then applies the losses and the panics of both sides.
    /// </summary>
    private void quickBattleExecuteRound()
    {
        // Manage Main Round
        while (!noMoreShootingUnit)
        {
            // A null shooter also ends the loop, even if noMoreShootingUnit is still false.
            Unit currentU = currentShootingUnit();
            if (currentU == null)
                break;

            // One dice per shot, drawn with the scenario's DiceMaxValue as the bound;
            // attackResultForCurrentUnit turns it into the shot result.
            diceResult = SystemUtil.randomRange(0, GM.sc.DiceMaxValue);
            AttackResultType autoResult = attackResultForCurrentUnit(diceResult);

            // Only Hit and CriticalHit are recorded as hits; every other result is still logged
            // and still passed to onUnitFired.
            if (autoResult == AttackResultType.CriticalHit || autoResult == AttackResultType.Hit)
            {
                addCurrentShotAsHit(autoResult);
            }
            log(string.Format("\t {7, 2}.- Attacking Unit {0, -15} - Side {8, -8} - FC {1} ({2}) - Moral {3} ({4}) - Dice {5} - Result {6}", L.str(currentU.name), currentU.CombatFactor(DomainType.Air, shootingUnitRole(), true), currentU.CombatFactor(DomainType.Air, shootingUnitRole()), currentU.Morale(true), currentU.Morale(false), diceResult, autoResult.ToString(), shootingUnitIndex, shootingUnitRole().ToString()));

            onUnitFired(currentU, autoResult);
        }

        // Losses are computed and applied for both sides before panics are computed, so the panic
        // step follows the losses of this round.
        currentBattlePhase = BattlePhaseType.Losses;
        computeLosses();
        // The attacker's losses are applied first; each call clears that side's pending hits.
        quickBattleApplyDeath(BattleRole.Attacker);
        quickBattleApplyDeath(BattleRole.Defender);

        currentBattlePhase = BattlePhaseType.Panics;
        computePanics();
        quickBattleApplyPanic(BattleRole.Attacker);
        quickBattleApplyPanic(BattleRole.Defender);
    }

    protected void quickBattleApplyPanic(BattleRole battleRole)
    {
        log(string.Format("\n *** PHASE PANIC {0} *** \n", battleRole.ToString()));

        // The side's combat units are the candidates; BattleRules spreads the side's pending
        // critical hits over them and returns the units to put in panic.
        UnitStack us = combatUnits(battleRole);
        Dictionary<Unit, int> hits;
        UnitStack panicUnits;
        int i;

        hits = new Dictionary<Unit, int>();
        if (battleRole == BattleRole.Attacker)
        {
            panicUnits = BattleRules.criticalHitsAndPanicTests(pAttackerCriticalHitsToDistribute, us, ref hits);
        }
        else if (battleRole == BattleRole.Defender)
        {
            panicUnits = BattleRules.criticalHitsAndPanicTests(pDefenderCriticalHitsToDistribute, us, ref hits);
        }
        else
        {
            // Any role other than Attacker or Defender skips the critical-hit step and hands every
            // combat unit to cancelPanics.
            panicUnits = us;
        }

        // cancelPanics may drop units from the list before any unit is marked.
        panicUnits = cancelPanics(battleRole, panicUnits);

        int panicCount = panicUnits.count;
        for (i = 0; i < panicCount; i++)
        {
            log(string.Format("\t {5, 2}.- Unit {0, -15} - FC {1} ({2}) - Moral {3} ({4}) Panic", L.str(panicUnits[i].name), panicUnits[i].CombatFactor(DomainType.Air, battleRole, true), panicUnits[i].CombatFactor(DomainType.Air, battleRole, false), panicUnits[i].Morale(true), panicUnits[i].Morale(false), i));
            // Panic is set only once the list is final; quickBattle then keeps panicked units out
            // of the second volley.
            panicUnits[i].setOnPanic(true);
        }
    }

    /// <summary>
    /// Applies the step losses of the given side via <see cref="GameManager.HitUnit"/>.
    /// </summary>
    protected void quickBattleApplyDeath(BattleRole battleRole)
    {
        // Maps each hit unit to its number of step losses for this side.
        CountDictionary<Unit> lossesDistribution = stepLossDistribution(battleRole);

        // With no losses, the side's pending hits are left as they are.
        if (DictionaryUtil.isNullOrEmpty(lossesDistribution))
            return;

        // Morale is affected unless the current round's type says otherwise, and with no current
        // round it defaults to true. HitUnit receives the negation, so true here passes false.
        bool affectMorale = currentRound?.type.affectBattleMorale ?? true;
        foreach (Unit u in lossesDistribution.Keys)
        {
            GM.units.HitUnit(u, UnitDamageCause.Combat, region.id, lossesDistribution[u], !affectMorale);
            // Each hit unit gets one callback, killed or wounded, chosen after the hit is applied.
            if (u.IsDead)
            {
                onUnitKilled(u);
            }
            else
            {
                onUnitWounded(u);
            }
        }

        // Clears the applied hits, so a later round or the pursuit phase starts this side from
        // none.
        clearHitsToDistribute(battleRole);
    }

    /// <summary>
    /// Elimination has no effect in quick mode; it only advances the phase and dispatches the next
    /// one.
    /// </summary>
    protected void quickBattleElimination()
    {
        updateBattlePhase(false);
        quickBattleSwitchPhase();
    }

    /// <summary>
    /// Each leader goes through two draws. leaderLossDraw false logs SAFE; otherwise
    /// leaderLoss2ndDraw true kills the leader and false wounds it. This handler advances the phase
    /// without calling the dispatcher.
    /// </summary>
    protected void quickBattleLeaderLoss()
    {
        log("\n *** PHASE LEADER LOSS *** \n");
        // This roll only appears in the log lines; leaderLossDraw and leaderLoss2ndDraw don't
        // receive it.
        int diceResult = SystemUtil.randomRange(0, GM.sc.DiceMaxValue);

        // A side with no combat leader skips the leader-loss test.
        Unit attackerLeader = combatLeader(BattleRole.Attacker, false, true);
        if (attackerLeader != null)
        {
            if (leaderLossDraw(BattleRole.Attacker))
            {
                if (leaderLoss2ndDraw(BattleRole.Attacker))
                {
                    GM.units.KillUnit(attackerLeader, UnitDamageCause.Combat, region.id, false);
                    log(string.Format("\tLeader Loss Attacker {0, -15} - Dice {1} - Result DEAD\n", L.str(attackerLeader.name), diceResult));
                }
                else
                {
                    log(string.Format("\tLeader Loss Attacker {0, -15} - Dice {1} - Result WOUNDED\n", L.str(attackerLeader.name), diceResult));
                    // Second draw in leaderLoss2ndDraw has determined Wounded, not killed
                    GM.units.HitUnit(attackerLeader, UnitDamageCause.Combat, region.id, 1, false);
                    // A wound costs one step, and the permanent, non-removable JustWounded malus
                    // is only added if the leader survived that step.
                    if (!attackerLeader.IsDead)
                    {
                        Modificator wounded = new Modificator(ModificatorEffectType.JustWounded, ModificatorType.Malus, ModificatorDurationType.Permanent, L.str("Modificator_JustWounded"), 0, true);
                        wounded.removable = false;
                        attackerLeader.AddModifier(wounded);
                    }
                }
            }
            else
            {
                log(string.Format("\tLeader Loss Attacker {0, -15} - Dice {1} - Result SAFE\n", L.str(attackerLeader.name), diceResult));
            }
        }

        // The same tests for the defender's leader, run after the attacker's leader is resolved.
        Unit defenderLeader = combatLeader(BattleRole.Defender, false, true);
        if (defenderLeader != null)
        {
            if (leaderLossDraw(BattleRole.Defender))
            {
                if (leaderLoss2ndDraw(BattleRole.Defender))
                {
                    GM.units.KillUnit(defenderLeader, UnitDamageCause.Combat, region.id, false);
                    log(string.Format("\tLeader Loss Defender {0, -15} - Dice {1} - Result DEAD\n", L.str(defenderLeader.name), diceResult));
                }
                else
                {
                    log(string.Format("\tLeader Loss Defender {0, -15} - Dice {1} - Result WOUNDED\n", L.str(defenderLeader.name), diceResult));

                    GM.units.HitUnit(defenderLeader, UnitDamageCause.Combat, region.id, 1, false);
                    if (!defenderLeader.IsDead)
                    {
                        Modificator wounded = new Modificator(ModificatorEffectType.JustWounded, ModificatorType.Malus, ModificatorDurationType.Permanent, L.str("Modificator_JustWounded"), 0, true);
                        wounded.removable = false;
                        defenderLeader.AddModifier(wounded);
                    }
                }
            }
            else
            {
                log(string.Format("\tLeader Loss Defender {0, -15} - Dice {1} - Result SAFE\n", L.str(defenderLeader.name), diceResult));
            }
        }

        updateBattlePhase(false);
    }

    protected void quickBattleRout()
    {
        log("\n *** PHASE ROUT *** \n");

        // Only picks between the two log messages below; it changes no battle state.
        bool isPanicked = false;

        // Runs before the checks below, which read pRoleDemoralized and routedRole.
        roleDemoralizedOrInRout();

        // A rout test is only made when a side is demoralized and no side is routed yet; an
        // existing rout is kept without a new roll.
        if (pRoleDemoralized != BattleRole.None && routedRole == BattleRole.None)
        {
            isPanicked = hasOnlyPanickedUnits(pRoleDemoralized);
            int diceResult = SystemUtil.randomRange(0, GM.sc.DiceMaxValue);
            if (routTest(diceResult))
                routedRole = pRoleDemoralized;
        }

        if (routedRole != BattleRole.None)
        {
            log(string.Format("\t{0}", isPanicked ? "\tAll units in panic" : string.Format("\tRout test succeed : {0}", diceResult)));

            // Only the support units of the routed stack are lost, taken in stack order.
            UnitStack us = stackInRout().withCategory(UnitCategoryType.Support);
            // (count + 1) / 2 is integer division, so CeilToInt gets a whole number: 5 support
            // units give 3 killed, 4 give 2, 0 give none.
            int max = Mathf.CeilToInt((us.count + 1) / 2);
            for (int i = 0; i < max; i++)
            {
                GM.units.KillUnit(us[i], UnitDamageCause.Combat, region.id, false);
            }
        }
        else
            log("\tRout test failed");

        updateBattlePhase(false);
        quickBattleSwitchPhase();
    }

    protected void quickBattlePursuit()
    {
        log("\n *** PHASE PURSUIT *** \n");

        // Read before pursuit because the modifier below goes to the side opposite the routed one.
        BattleRole routed = this.routedRole;
        UnitStack us = getPursuingUnits();

        // With no pursuers the phase is forced to Losses before advancing, so the next phase is
        // the one updateBattlePhase picks after Losses.
        if (Util.isNullOrEmpty(us))
        {
            currentBattlePhase = BattlePhaseType.Losses;
            updateBattlePhase(false);
            quickBattleSwitchPhase();
            return;
        }

        us.resetShoots();

        // The bonus goes to the side opposite the routed one; when routed is None or Defender,
        // that is the Attacker.
        addPursuitModifier(routed == BattleRole.Attacker ? BattleRole.Defender : BattleRole.Attacker, us);

        setShootingUnits(us);

        int diceResult = 0;
        AttackResultType autoResult = AttackResultType.None;

        while (!noMoreShootingUnit)
        {
            // Unlike the main round, the dice is drawn before the null-shooter check.
            diceResult = SystemUtil.randomRange(0, GM.sc.DiceMaxValue);
            Unit currentU = currentShootingUnit();
            if (currentU == null)
                break;

            autoResult = attackResultForCurrentUnit(diceResult);

            if (autoResult == AttackResultType.CriticalHit || autoResult == AttackResultType.Hit)
            {
                addCurrentShotAsHit(autoResult);
            }
            log(string.Format("\t - Attacking Unit {0, -15} - FC {1} ({2}) - Moral {3} ({4})- Dice {5} - Result {6}", L.str(currentU.name), currentU.CombatFactor(DomainType.Air, shootingUnitRole(), true), currentU.CombatFactor(DomainType.Air, shootingUnitRole()), currentU.Morale(true), currentU.Morale(false), diceResult, autoResult.ToString()));

            onUnitFired(currentU, autoResult);
        }

        // Pursuit losses and panics go through the same apply steps as a round, then the chain
        // continues.
        currentBattlePhase = BattlePhaseType.Losses;
        computeLosses();
        quickBattleApplyDeath(BattleRole.Attacker);
        quickBattleApplyDeath(BattleRole.Defender);

        currentBattlePhase = BattlePhaseType.Panics;
        computePanics();
        quickBattleApplyPanic(BattleRole.Attacker);
        quickBattleApplyPanic(BattleRole.Defender);

        updateBattlePhase(false);
        quickBattleSwitchPhase();
    }

    /// <summary>
    /// Check if anyone has an radar (to apply bonus / malus)
    /// </summary>
    public void antiAircraftBattleModifier()
    {
        // Only the attacker's radar and the defender's stealth are checked here. Each modificator
        // lasts until the next phase and is tied to GamePhaseType.Battle, so quickBattle also
        // strips it at the end.
        if (attackerActualUnits?.hasRadar ?? false)
            addModificator(new Modificator(ModificatorEffectType.AACFModifier, ModificatorType.Bonus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Has_Radar"), 1, GamePhaseType.Battle, false), BattleRole.Attacker);

        if (combatUnits(BattleRole.Defender, true, true).isStealth())
            addModificator(new Modificator(ModificatorEffectType.AACFModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Is_Stealth"), -3, GamePhaseType.Battle, false), BattleRole.Defender);
    }

    /// <summary>
    /// Check if anyone has an radar (to apply bonus / malus)
    /// and if anyone is an interceptor (bonus to interceptor's side)
    /// </summary>
    public void dogfightBattleModifier()
    {
        // A null stack counts as having no radar.
        bool attackerHasRadar = attackerActualUnits?.hasRadar ?? false;
        bool defenderHasRadar = defenderActualUnits?.hasRadar ?? false;

        // Both and None add no interceptor bonus, and the factory already rejects Both.
        if (interceptorRole == BattleRole.Attacker || interceptorRole == BattleRole.Defender)
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Bonus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Interceptor"), 1, GamePhaseType.Battle, false), interceptorRole);

        // Radar only counts when exactly one side has it; if both sides have it or neither does,
        // nothing is added.
        if (attackerHasRadar && !defenderHasRadar)
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Bonus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Has_Radar"), 1, GamePhaseType.Battle, false), BattleRole.Attacker);
        else if (!attackerHasRadar && defenderHasRadar)
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Bonus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Has_Radar"), 1, GamePhaseType.Battle, false), BattleRole.Defender);

        // Stealth on one side gives a -3 malus to the opposite side, and each side is checked on
        // its own.
        if (combatUnits(BattleRole.Defender, true, true).isStealth())
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Is_Stealth"), -3, GamePhaseType.Battle, false), BattleRole.Attacker);

        if (combatUnits(BattleRole.Attacker, true, true).isStealth())
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Is_Stealth"), -3, GamePhaseType.Battle, false), BattleRole.Defender);

        // Electronic warfare counts only when exactly one side has it, as a -3 malus on the side
        // without it. Example: an interceptor attacker with radar against a stealth defender
        // without radar or electronic warfare gets two +1 bonuses and one -3 malus.
        if (!Util.isNullOrEmpty(combatUnits(BattleRole.Attacker, true, true).withElectronicWarfare())
            && Util.isNullOrEmpty(combatUnits(BattleRole.Defender, true, true).withElectronicWarfare()))
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Electronic_Warfare"), -3, GamePhaseType.Battle, false), BattleRole.Defender);
        else if (!Util.isNullOrEmpty(combatUnits(BattleRole.Defender, true, true).withElectronicWarfare())
            && Util.isNullOrEmpty(combatUnits(BattleRole.Attacker, true, true).withElectronicWarfare()))
            addModificator(new Modificator(ModificatorEffectType.DogfightCFModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Battle_Modificator_Electronic_Warfare"), -3, GamePhaseType.Battle, false), BattleRole.Attacker);
    }
}
