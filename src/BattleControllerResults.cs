using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What the shots do to a battle: step losses and panics, morale and rout, pursuit, retreat,
/// leader loss and the result.
/// </summary>
public partial class BattleController
{
    /// <summary>
    /// The side that routed (or, retreating, is pursued), None while no side has.
    /// </summary>
    public BattleRole routedRole { get; set; }
    public bool voluntaryRetreat { get; protected set; }

    /// <summary>
    /// How winner() came to its answer, for the log.
    /// </summary>
    public string winnerComputationDetails { get; protected set; }

    /// <summary>
    /// The side found demoralized by roleDemoralizedOrInRout.
    /// </summary>
    protected BattleRole pRoleDemoralized;

    private readonly Dictionary<Unit, int> startSteps = new Dictionary<Unit, int>();
    private readonly Dictionary<BattleRole, int> startMorale = new Dictionary<BattleRole, int>();
    private readonly Dictionary<BattleRole, CountDictionary<Unit>> stepLosses = new Dictionary<BattleRole, CountDictionary<Unit>>();
    private readonly Dictionary<BattleRole, UnitStack> panics = new Dictionary<BattleRole, UnitStack>();
    private BattleRole retreatingRole;
    private bool pursuitStarted;

    #region LOSSES

    /// <summary>
    /// The side's pending hits, or critical hits (role Attacker or Defender).
    /// </summary>
    protected ref int hitsOf(BattleRole role, bool critical)
    {
        if (role == BattleRole.Attacker)
            return ref critical ? ref pAttackerCriticalHitsToDistribute : ref pAttackerHitsToDistribute;
        return ref critical ? ref pDefenderCriticalHitsToDistribute : ref pDefenderHitsToDistribute;
    }

    public int hitsToDistributeCount(BattleRole role)
    {
        return sidesOf(role).Sum(r => hitsOf(r, false));
    }

    public bool hasDeath(BattleRole role)
    {
        return hitsToDistributeCount(role) > 0;
    }

    public void clearHitsToDistribute(BattleRole role)
    {
        foreach (BattleRole r in sidesOf(role))
            hitsOf(r, false) = 0;
    }

    /// <summary>
    /// Turns each side's pending hits into step losses on its current targets: each hit goes to
    /// the target with the most steps left, so that losses spread; hits beyond the targets' steps
    /// are lost.
    /// </summary>
    public void computeLosses()
    {
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            CountDictionary<Unit> losses = new CountDictionary<Unit>();
            UnitStack targets = getCurrentTargetUnits(role);
            for (int i = hitsOf(role, false); i > 0; i--)
            {
                Unit u = targets.OrderByDescending(t => t.StepsCurrent - losses[t]).FirstOrDefault();
                if (u == null || u.StepsCurrent - losses[u] <= 0)
                    break;
                losses.Increment(u, 1);
            }
            stepLosses[role] = losses;
        }
    }

    /// <summary>
    /// The steps each unit of the side loses, from computeLosses.
    /// </summary>
    public CountDictionary<Unit> stepLossDistribution(BattleRole role)
    {
        CountDictionary<Unit> losses;
        return stepLosses.TryGetValue(role, out losses) ? losses : new CountDictionary<Unit>();
    }

    public bool hasStepLossesToDistribute(BattleRole role)
    {
        return stepLossDistribution(role).Count > 0;
    }

    public void clearStepLossDistribution(BattleRole role)
    {
        stepLosses.Remove(role);
    }

    /// <summary>
    /// Runs the panic tests of each side's critical hits on its combat units (see
    /// BattleRules.criticalHitsAndPanicTests) and keeps the units that panic, less those whose
    /// panic is cancelled.
    /// </summary>
    public void computePanics()
    {
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            Dictionary<Unit, int> hits = new Dictionary<Unit, int>();
            panics[role] = cancelPanics(role, BattleRules.criticalHitsAndPanicTests(hitsOf(role, true), combatUnits(role), ref hits));
        }
    }

    public UnitStack getPanicsToDistribute(BattleRole role)
    {
        UnitStack us;
        return panics.TryGetValue(role, out us) ? us : null;
    }

    public bool hasPanic(BattleRole role)
    {
        return Util.isNotEmpty(getPanicsToDistribute(role));
    }

    /// <summary>
    /// Forgets the side's panics and the critical hits they came from.
    /// </summary>
    public void clearPanicsToDistribute(BattleRole role)
    {
        foreach (BattleRole r in sidesOf(role))
        {
            panics.Remove(r);
            hitsOf(r, true) = 0;
        }
    }

    /// <summary>
    /// The units that still panic: dead and already panicked units are left out, and the side's
    /// combat leader rallies as many units as its rank has stars (a monarch four).
    /// </summary>
    public UnitStack cancelPanics(BattleRole role, UnitStack panicUnits)
    {
        UnitStack us = panicUnits == null ? new UnitStack() : panicUnits.withoutDead().withoutPanicked();
        Unit leader = combatLeader(role);
        for (int rallied = leader == null ? 0 : (int)leader.LeaderRank; rallied > 0 && us.count > 0; rallied--)
            us.remove(us[0]);
        return us;
    }

    /// <summary>
    /// A killed unit no longer panics.
    /// </summary>
    public void onUnitKilled(Unit unit)
    {
        foreach (UnitStack us in panics.Values)
            us.remove(unit);
        log(string.Format("\t - Unit {0} killed", L.str(unit.name)));
    }

    public void onUnitWounded(Unit unit)
    {
        log(string.Format("\t - Unit {0} wounded, steps {1}/{2}", L.str(unit.name), unit.StepsCurrent, unit.StepsMax));
    }

    /// <summary>
    /// Steps the side's units have lost since the battle began.
    /// </summary>
    public int stepsLost(BattleRole role)
    {
        return sideUnits(role).Where(u => startSteps.ContainsKey(u)).Sum(u => startSteps[u] - u.StepsCurrent);
    }

    /// <summary>
    /// The side's units killed in the battle.
    /// </summary>
    public UnitStack unitsLost(BattleRole role)
    {
        return new UnitStack(sideUnits(role).Where(u => u.IsDead && startSteps.ContainsKey(u) && startSteps[u] > 0));
    }

    public bool allCombatUnitDead(BattleRole role)
    {
        return combatUnits(role, true, true).isDead();
    }

    #endregion

    #region MORALE AND ROUT

    /// <summary>
    /// The side's battle morale: the morale, with modifiers, of its combat units on the
    /// battlefield. Hits, panics and deaths lower it.
    /// </summary>
    public int battleMorale(BattleRole role)
    {
        return unitsOnBattlefield(role).withCategory(UnitCategoryType.Combat).Sum(u => u.Morale(true));
    }

    /// <summary>
    /// A side is demoralized once its battle morale is down to half of what it was at the start.
    /// </summary>
    private bool isDemoralized(BattleRole role)
    {
        int start;
        return startMorale.TryGetValue(role, out start) && start > 0 && 2 * battleMorale(role) <= start;
    }

    /// <summary>
    /// The routed side, else the demoralized one (the attacker first), else None. A demoralized
    /// side with only panicked units left routs at once.
    /// </summary>
    public BattleRole roleDemoralizedOrInRout()
    {
        if (routedRole != BattleRole.None)
            return routedRole;
        pRoleDemoralized = sidesOf(BattleRole.Both).FirstOrDefault(r => isDemoralized(r));
        if (pRoleDemoralized != BattleRole.None && hasOnlyPanickedUnits(pRoleDemoralized))
            routedRole = pRoleDemoralized;
        return pRoleDemoralized;
    }

    public BattleRole lastSideDemoralized
    {
        get { return pRoleDemoralized; }
    }

    /// <summary>
    /// True when the side has living combat units and all of them are in panic.
    /// </summary>
    public bool hasOnlyPanickedUnits(BattleRole role)
    {
        UnitStack us = combatUnits(role, true);
        return us.count > 0 && us.All(u => u.IsPanicked);
    }

    /// <summary>
    /// The demoralized side routs when the die reaches its battle morale, or at once when it has
    /// only panicked units left.
    /// </summary>
    public bool routTest(int dice)
    {
        if (pRoleDemoralized == BattleRole.None)
            return false;
        if (hasOnlyPanickedUnits(pRoleDemoralized) || dice >= battleMorale(pRoleDemoralized))
            routedRole = pRoleDemoralized;
        return routedRole == pRoleDemoralized;
    }

    /// <summary>
    /// The routed side's living units taking part; empty while no side has routed.
    /// </summary>
    public UnitStack stackInRout()
    {
        return actualUnits(routedRole).withoutDead();
    }

    public NationSide demoralizedOrRoutedNationSide()
    {
        return nationSide(routedRole != BattleRole.None ? routedRole : pRoleDemoralized);
    }

    #endregion

    #region PURSUIT AND RETREAT

    /// <summary>
    /// In a battle with a human side, fought on the battle screen, the sides first play their
    /// pursuit cards when either has some.
    /// </summary>
    private void startPursuit()
    {
        pursuitStarted = true;
        currentRound = null;
        bool onScreen = (attacker != null && attacker.isHuman) || (defender != null && defender.isHuman);
        currentBattlePhase = onScreen && (winnerHasPursuitCards() || loserHasPursuitCards()) ? BattlePhaseType.PlayPursuitCards : BattlePhaseType.Pursuit;
    }

    /// <summary>
    /// The other side's units that can fire at the routed side; empty while no side has routed.
    /// </summary>
    public UnitStack getPursuingUnits()
    {
        if (routedRole != BattleRole.Attacker && routedRole != BattleRole.Defender)
            return new UnitStack();
        return getCurrentShootingUnits(LocalTypes.oppositeBattleRole(routedRole));
    }

    /// <summary>
    /// The pursuers fire with a +1 bonus until the battle ends.
    /// </summary>
    public void addPursuitModifier(BattleRole role, UnitStack pursuers)
    {
        addModificator(new Modificator(ModificatorEffectType.BattleCFModifier, ModificatorType.Bonus, ModificatorDurationType.NextPhase,
            L.str("Battle_Modificator_Pursuit"), 1, GamePhaseType.Battle, false), role, pursuers);
    }

    /// <summary>
    /// A side may leave the battle in a round whose type allows it, unless a side has routed.
    /// </summary>
    public bool allowVoluntaryRetreat(BattleRole role)
    {
        return currentRound != null && routedRole == BattleRole.None
            && (role == BattleRole.Attacker || role == BattleRole.Defender) && (currentRound.type.allowedRetreat & role) != BattleRole.None;
    }

    /// <summary>
    /// The side leaves the battle: a retreating defender is pursued, while an attacker's retreat
    /// ends the battle.
    /// </summary>
    public void onVoluntaryRetreat(BattleRole role)
    {
        if (role != BattleRole.Attacker && role != BattleRole.Defender)
            return;
        voluntaryRetreat = true;
        retreatingRole = role;
        if (role == BattleRole.Defender)
        {
            routedRole = role;
            startPursuit();
        }
        else
        {
            currentRound = null;
            currentBattlePhase = BattlePhaseType.Retreat;
        }
    }

    public NationSide retreatingSide()
    {
        return voluntaryRetreat ? nationSide(retreatingRole) : null;
    }

    #endregion

    #region LEADER LOSS

    /// <summary>
    /// The side's leader runs no risk under the scenario rule that skips leader loss, or without a
    /// combat leader.
    /// </summary>
    public bool isLeaderLossSkipped(BattleRole role)
    {
        return GM.currentScenario.sRule_noLeaderLossPhase || combatLeader(role) == null;
    }

    /// <summary>
    /// The first draw: the side's leader is hit when the die is under the steps its side lost.
    /// </summary>
    public bool leaderLossDraw(BattleRole role)
    {
        if (isLeaderLossSkipped(role))
            return false;
        launchDice();
        return diceResult < stepsLost(role);
    }

    /// <summary>
    /// The second draw, for a hit leader: killed when the die is above its morale, else wounded.
    /// </summary>
    public bool leaderLoss2ndDraw(BattleRole role)
    {
        Unit leader = combatLeader(role);
        launchDice();
        return leader != null && diceResult > leader.Morale(true);
    }

    #endregion

    #region RESULT

    /// <summary>
    /// The winner: the other side of a side that retreated or routed; else of the side left with no
    /// combat unit on the battlefield; else of the side that lost more steps. None for a draw.
    /// </summary>
    public BattleRole winner()
    {
        BattleRole lost = voluntaryRetreat ? retreatingRole : routedRole;
        List<BattleRole> beaten = sidesOf(BattleRole.Both).Where(r => unitsOnBattlefield(r).withCategory(UnitCategoryType.Combat).count == 0).ToList();
        int attackerLoss = stepsLost(BattleRole.Attacker);
        int defenderLoss = stepsLost(BattleRole.Defender);
        if (lost == BattleRole.None && beaten.Count == 1)
            lost = beaten[0];
        else if (lost == BattleRole.None && attackerLoss != defenderLoss)
            lost = attackerLoss > defenderLoss ? BattleRole.Attacker : BattleRole.Defender;
        winnerComputationDetails = string.Format("Winner {0} - retreat {1}, routed {2}, without combat units {3}, steps lost {4} / {5}",
            LocalTypes.oppositeBattleRole(lost), voluntaryRetreat ? retreatingRole : BattleRole.None, routedRole, string.Join(", ", beaten), attackerLoss, defenderLoss);
        return LocalTypes.oppositeBattleRole(lost);
    }

    public BattleRole loser()
    {
        return LocalTypes.oppositeBattleRole(winner());
    }

    public Player winnerPlayer
    {
        get { return player(winner()); }
    }

    public Player looserPlayer
    {
        get { return player(loser()); }
    }

    /// <summary>
    /// The victory points the side wins: the assaulted fortress's or the region's, for an attacker
    /// that wins a battle outside the air.
    /// </summary>
    public int victoryPoints(BattleRole role)
    {
        if (role != BattleRole.Attacker || domain == DomainType.Air || region == null || winner() != BattleRole.Attacker)
            return 0;
        return isFortressAssault ? fortress.victoryPoints : region.victoryPoints;
    }

    #endregion
}

public static class BattleRules
{
    /// <summary>
    /// Spreads the critical hits over the stack's living units, one each in turn (hits counts them
    /// per unit), and each one is a panic test for the unit hit: a die above its morale, with
    /// modifiers, makes it panic. Returns the units that panic.
    /// </summary>
    public static UnitStack criticalHitsAndPanicTests(int criticalHits, UnitStack units, ref Dictionary<Unit, int> hits)
    {
        if (hits == null)
            hits = new Dictionary<Unit, int>();
        UnitStack panicked = new UnitStack();
        UnitStack alive = units == null ? new UnitStack() : units.withoutDead();
        for (int i = 0; i < criticalHits && alive.count > 0; i++)
        {
            Unit u = alive[i % alive.count];
            int n;
            hits[u] = (hits.TryGetValue(u, out n) ? n : 0) + 1;
            if (SystemUtil.randomRange(0, GM.sc.DiceMaxValue) > u.Morale(true))
                panicked.addUnit(u);
        }
        return panicked;
    }
}
