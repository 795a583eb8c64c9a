using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The rules of one battle between two players in a region and a domain. The sides are the
/// attacker's and the defender's units; the rounds come one after the other from the round types
/// (each up to its executions); in a round the shooters fire in turn, each die against the
/// shooter's combat factor, and the hits become step losses and, when critical, panic tests. Then
/// come elimination, rout of a demoralized side, pursuit and leader loss (see updateBattlePhase).
/// The battle screen drives it phase by phase; QuickBattleController and BombingController
/// resolve it at once. Results, morale and losses are in BattleControllerResults.cs.
/// </summary>
public partial class BattleController
{
    public Player attacker { get; protected set; }
    public Player defender { get; protected set; }

    /// <summary>
    /// Every unit of the side that came to the battle, leaders and support included.
    /// </summary>
    public UnitStack attackerUnits { get; protected set; }
    public UnitStack defenderUnits { get; protected set; }

    public Region region { get; protected set; }
    public DomainType domain { get; protected set; }
    public BattlePhaseType currentBattlePhase { get; set; }
    public BattleRound currentRound { get; protected set; }
    public AsyncRoundStep asyncRoundStep { get; protected set; }
    public int diceResult { get; set; }

    /// <summary>
    /// Index of the current shooter in the shooting units.
    /// </summary>
    public int shootingUnitIndex { get; protected set; }

    /// <summary>
    /// Debug log, written only when set (in debug mode).
    /// </summary>
    public FileLogger logger { get; set; }

    protected UnitStack pShootingUnits = new UnitStack();

    /// <summary>
    /// Hits and critical hits that each side has taken and not yet turned into losses and panics.
    /// </summary>
    protected int pAttackerHitsToDistribute;
    protected int pDefenderHitsToDistribute;
    protected int pAttackerCriticalHitsToDistribute;
    protected int pDefenderCriticalHitsToDistribute;

    private readonly bool onlyAttackerFires;
    private readonly List<BattleRoundType> roundTypes;
    private int roundTypeIndex;
    private BattleRound pNextRound;
    private int roundCount;
    private int shotCount;
    private readonly Structure fortress;
    private readonly ModificatorList attackerBonus = new ModificatorList();
    private readonly ModificatorList defenderBonus = new ModificatorList();

    /// <summary>
    /// The stacks are copied. The attacker is the player of the attackers' side and the defender
    /// that of the defenders' side, or of the region's side when there are no defenders; either
    /// stays null when its side is mixed, unknown or the same. With onlyAttackerFires (a raid) the
    /// defender never fires. Without round types, the battle has one round: an air round in the
    /// air, a round where both sides fire elsewhere. The first round is ready at once, with its
    /// shooters.
    /// </summary>
    public BattleController(UnitStack attackers, UnitStack defenders, Region region, DomainType domain,
        bool onlyAttackerFires, List<BattleRoundType> roundTypes, Structure fortress = null)
    {
        this.region = region;
        this.domain = domain;
        this.onlyAttackerFires = onlyAttackerFires;
        this.fortress = fortress != null && fortress.isFortress && fortress.region == region ? fortress : null;
        attackerUnits = new UnitStack(attackers);
        defenderUnits = new UnitStack(defenders);

        NationSide attackerSide = attackerUnits.Side();
        NationSide defenderSide = defenderUnits.count > 0 ? defenderUnits.Side() : region?.nationSide;
        attacker = GM.players.with(attackerSide);
        if (defenderSide != attackerSide)
            defender = GM.players.with(defenderSide);

        this.roundTypes = roundTypes ?? defaultRoundTypes();
        foreach (BattleRoundType rt in this.roundTypes)
            rt.resetExecutions();
        foreach (Unit u in attackerUnits.Concat(defenderUnits))
            startSteps[u] = u.StepsCurrent;
        updateIgnoredUnits();
        startMorale[BattleRole.Attacker] = battleMorale(BattleRole.Attacker);
        startMorale[BattleRole.Defender] = battleMorale(BattleRole.Defender);
        foreach (BattleRole r in sidesOf(BattleRole.Both))
            leaders[r] = combatLeader(r);

        currentBattlePhase = BattlePhaseType.Start;
        goToNextRound();
        setShootingUnits(getCurrentShootingUnits(BattleRole.Both));
    }

    /// <summary>
    /// Factory for the battle in a region: the side's units there attack the other units there.
    /// Returns false for a null region or side, a region where no battle is on, and a controller
    /// without attacker, defender or attacking unit. The battle's domain is the region's.
    /// </summary>
    public static bool TryCreateBattleController(Region region, NationSide side, out BattleController outBc, Structure fortress = null)
    {
        outBc = null;
        if (region == null || side == null || !region.isInBattle)
            return false;
        UnitStack here = region.units;
        BattleController bc = new BattleController(here.withSide(side), new UnitStack(here.Where(u => !side.owns(u))),
            region, region.domain, false, null, fortress);
        if (bc.attacker == null || bc.defender == null || Util.isNullOrEmpty(bc.attackerUnits))
            return false;
        outBc = bc;
        return true;
    }

    private List<BattleRoundType> defaultRoundTypes()
    {
        if (domain == DomainType.Air)
            return new List<BattleRoundType> { BattleRoundType.NewAirBattleRoundType(GM.units) };
        BattleRoundType rt = new BattleRoundType();
        rt.fromDictionary(new Dictionary<string, object> { { "shootingRoles", "Both" }, { "executions", 1 }, { "affectBattleMorale", true } }, false);
        return new List<BattleRoundType> { rt };
    }

    #region SIDES

    public Terrain terrain
    {
        get { return region?.terrain; }
    }

    public bool isFortressAssault
    {
        get { return fortress != null; }
    }

    protected Player player(BattleRole role)
    {
        return role == BattleRole.Attacker ? attacker : role == BattleRole.Defender ? defender : null;
    }

    public NationSide nationSide(BattleRole role)
    {
        return player(role)?.nationSide;
    }

    protected UnitStack sideUnits(BattleRole role)
    {
        return role == BattleRole.Attacker ? attackerUnits : role == BattleRole.Defender ? defenderUnits : new UnitStack();
    }

    protected BattleRole roleOf(Unit unit)
    {
        return attackerUnits.contains(unit) ? BattleRole.Attacker : defenderUnits.contains(unit) ? BattleRole.Defender : BattleRole.None;
    }

    /// <summary>
    /// The sides in the role set, attacker first.
    /// </summary>
    protected static IEnumerable<BattleRole> sidesOf(BattleRole roles)
    {
        if ((roles & BattleRole.Attacker) != BattleRole.None)
            yield return BattleRole.Attacker;
        if ((roles & BattleRole.Defender) != BattleRole.None)
            yield return BattleRole.Defender;
    }

    /// <summary>
    /// The side's units that take part in the battle (not ignored).
    /// </summary>
    protected UnitStack actualUnits(BattleRole role)
    {
        return sideUnits(role).withoutIgnoredForBattle();
    }

    public UnitStack attackerActualUnits
    {
        get { return actualUnits(BattleRole.Attacker); }
    }

    public UnitStack defenderActualUnits
    {
        get { return actualUnits(BattleRole.Defender); }
    }

    /// <summary>
    /// The side's units still on the battlefield: taking part, alive and not in panic.
    /// </summary>
    protected UnitStack unitsOnBattlefield(BattleRole role)
    {
        return actualUnits(role).withoutDead().withoutPanicked();
    }

    public UnitStack attackerUnitsOnBattlefield
    {
        get { return unitsOnBattlefield(BattleRole.Attacker); }
    }

    public UnitStack defenderUnitsOnBattlefield
    {
        get { return unitsOnBattlefield(BattleRole.Defender); }
    }

    /// <summary>
    /// The side's combat units taking part, without those in panic or dead unless asked.
    /// </summary>
    public UnitStack combatUnits(BattleRole role, bool withPanicked = false, bool withDead = false)
    {
        UnitStack us = actualUnits(role).withCategory(UnitCategoryType.Combat);
        if (!withPanicked)
            us = us.withoutPanicked();
        return withDead ? us : us.withoutDead();
    }

    public UnitStack supportUnits(BattleRole role, bool withDead)
    {
        UnitStack us = actualUnits(role).withCategory(UnitCategoryType.Support);
        return withDead ? us : us.withoutDead();
    }

    /// <summary>
    /// The side's leader of highest rank that commands in the battle's domain, null when none.
    /// </summary>
    public Unit combatLeader(BattleRole role, bool withDead = false, bool withPanicked = false)
    {
        UnitStack us = actualUnits(role).withCategory(UnitCategoryType.Leader);
        if (!withPanicked)
            us = us.withoutPanicked();
        if (!withDead)
            us = us.withoutDead();
        return us.OrderByDescending(u => u.LeaderRank).FirstOrDefault();
    }

    /// <summary>
    /// Marks the units that take no part in the battle: a leader that does not command in the
    /// battle's domain, and a unit that neither moves in the domain nor can fire at any enemy
    /// unit (in an air battle, at any enemy in the air).
    /// </summary>
    public void updateIgnoredUnits()
    {
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            UnitStack enemies = sideUnits(LocalTypes.oppositeBattleRole(role)).withoutDead();
            foreach (Unit u in sideUnits(role))
                u.IgnoredForBattle = u.IsLeader ? !u.IsLeaderInDomain(domain) : !u.HasMoveDomain(domain)
                    && !unitValidTargetDomains(u, enemies).Any(d => domain != DomainType.Air || d == DomainType.Air);
        }
    }

    /// <summary>
    /// The attacker stands on the left of the battle screen, the defender on the right.
    /// </summary>
    public Direction battlePosAtk()
    {
        return Direction.Left;
    }

    public Direction battlePosDef()
    {
        return Direction.Right;
    }

    #endregion

    #region MODIFIERS

    /// <summary>
    /// The modifiers given to the side for this battle.
    /// </summary>
    public ModificatorList bonusList(BattleRole role)
    {
        return role == BattleRole.Attacker ? attackerBonus : role == BattleRole.Defender ? defenderBonus : null;
    }

    /// <summary>
    /// Gives the modifier to the side (each side of a set) and to each of its units taking part.
    /// </summary>
    public void addModificator(Modificator mod, BattleRole role)
    {
        foreach (BattleRole r in sidesOf(role))
            addModificator(mod, r, actualUnits(r));
    }

    protected void addModificator(Modificator mod, BattleRole role, UnitStack to)
    {
        bonusList(role).add(mod);
        foreach (Unit u in to)
            u.AddModifier(mod);
    }

    #endregion

    #region ROUNDS

    /// <summary>
    /// The name of the current round's type.
    /// </summary>
    public string currentBattleType
    {
        get { return currentRound == null ? string.Empty : currentRound.type.name; }
    }

    public bool currentRoundIsFirst
    {
        get { return currentRound != null && roundCount == 1; }
    }

    /// <summary>
    /// Makes the next round current (null once no round type has one left) and lets every unit
    /// fire again.
    /// </summary>
    public void goToNextRound()
    {
        currentRound = pNextRound ?? buildNextRound();
        pNextRound = null;
        asyncRoundStep = AsyncRoundStep.None;
        if (currentRound == null)
            return;
        roundCount++;
        if (onlyAttackerFires)
            currentRound.shootingRoles &= ~BattleRole.Defender;
        attackerUnits.resetShoots();
        defenderUnits.resetShoots();
    }

    /// <summary>
    /// The next executable round of the round types, in order, each type until its executions run
    /// out; null when none is left.
    /// </summary>
    private BattleRound buildNextRound()
    {
        for (; roundTypeIndex < roundTypes.Count; roundTypeIndex++)
        {
            BattleRound br = roundTypes[roundTypeIndex].getNextInstance(this, false);
            if (br != null && br.executable)
                return br;
        }
        return null;
    }

    /// <summary>
    /// A round where both sides fire is split in two in an air battle where one side alone has air
    /// supremacy: that side fires first.
    /// </summary>
    public bool currentRoundIsAsync
    {
        get { return currentRound != null && currentRound.shootingRoles == BattleRole.Both && airSupremacyRole() != BattleRole.None; }
    }

    private BattleRole airSupremacyRole()
    {
        if (domain != DomainType.Air || attacker == null || defender == null || attacker.nationSide.airSupremacy == defender.nationSide.airSupremacy)
            return BattleRole.None;
        return attacker.nationSide.airSupremacy ? BattleRole.Attacker : BattleRole.Defender;
    }

    public void onAsyncStepStarts()
    {
        asyncRoundStep = asyncRoundStep == AsyncRoundStep.First ? AsyncRoundStep.Second : AsyncRoundStep.First;
    }

    /// <summary>
    /// The side that fires in this step of a split round; in another round, its shooting roles.
    /// </summary>
    public BattleRole getCurrentAsyncRoundShootingRole()
    {
        if (!currentRoundIsAsync)
            return currentRound == null ? BattleRole.None : currentRound.shootingRoles;
        BattleRole first = airSupremacyRole();
        return asyncRoundStep == AsyncRoundStep.Second ? LocalTypes.oppositeBattleRole(first) : first;
    }

    /// <summary>
    /// Moves the battle to its next phase. A round goes PlayCards, SyncRound (or AsyncRound twice,
    /// each step with its damages), CancelDamages, Losses, Panics, then NextRound while a round is
    /// left and the battle is not decided. After the rounds come Elimination, Rout when a side is
    /// demoralized, Pursuit of a routed side (after PlayPursuitCards, see startPursuit) with its
    /// Losses, and LeaderLoss, the last phase. A battle where nobody could fire ends on
    /// NoValidTarget, an attacker's retreat on Retreat.
    /// </summary>
    public void updateBattlePhase(bool currentRoundWasSkipped)
    {
        switch (currentBattlePhase)
        {
            case BattlePhaseType.Start:
            case BattlePhaseType.NextRound:
                currentBattlePhase = currentRound == null ? afterRounds() : BattlePhaseType.PlayCards;
                break;
            case BattlePhaseType.PlayCards:
                currentBattlePhase = currentRoundIsAsync ? BattlePhaseType.AsyncRound : BattlePhaseType.SyncRound;
                break;
            case BattlePhaseType.SyncRound:
            case BattlePhaseType.AsyncRound:
                currentBattlePhase = currentRoundWasSkipped ? afterShots() : BattlePhaseType.CancelDamages;
                break;
            case BattlePhaseType.CancelDamages:
                currentBattlePhase = BattlePhaseType.Losses;
                break;
            case BattlePhaseType.Losses:
                currentBattlePhase = pursuitStarted ? BattlePhaseType.LeaderLoss : BattlePhaseType.Panics;
                break;
            case BattlePhaseType.Panics:
                currentBattlePhase = pursuitStarted ? BattlePhaseType.LeaderLoss : afterShots();
                break;
            case BattlePhaseType.Elimination:
                currentBattlePhase = roleDemoralizedOrInRout() != BattleRole.None ? BattlePhaseType.Rout : BattlePhaseType.LeaderLoss;
                break;
            case BattlePhaseType.Rout:
                if (routedRole == BattleRole.None)
                    currentBattlePhase = BattlePhaseType.LeaderLoss;
                else
                    startPursuit();
                break;
            case BattlePhaseType.PlayPursuitCards:
                currentBattlePhase = BattlePhaseType.Pursuit;
                break;
            case BattlePhaseType.Pursuit:
                currentBattlePhase = BattlePhaseType.Losses;
                break;
        }
    }

    private BattlePhaseType afterShots()
    {
        if (currentRoundIsAsync && asyncRoundStep == AsyncRoundStep.First)
            return BattlePhaseType.AsyncRound;
        if (!isDecided())
            pNextRound = buildNextRound();
        return pNextRound != null ? BattlePhaseType.NextRound : afterRounds();
    }

    private BattlePhaseType afterRounds()
    {
        currentRound = null;
        return shotCount == 0 ? BattlePhaseType.NoValidTarget : BattlePhaseType.Elimination;
    }

    /// <summary>
    /// The battle is decided when a side is demoralized or has no combat unit on the battlefield.
    /// </summary>
    private bool isDecided()
    {
        return roleDemoralizedOrInRout() != BattleRole.None
            || sidesOf(BattleRole.Both).Any(r => unitsOnBattlefield(r).withCategory(UnitCategoryType.Combat).count == 0);
    }

    #endregion

    #region SHOOTING

    /// <summary>
    /// The units that fire now for the sides of the role set: the current round's shooters of its
    /// shooting roles or, with no round (pursuit), the combat units on the battlefield that have a
    /// target. Dead and panicked units do not fire.
    /// </summary>
    public UnitStack getCurrentShootingUnits(BattleRole role)
    {
        UnitStack us = new UnitStack();
        foreach (BattleRole r in sidesOf(role))
        {
            if (currentRound == null)
            {
                UnitStack targets = getCurrentTargetUnits(LocalTypes.oppositeBattleRole(r));
                us.AddStack(new UnitStack(unitsOnBattlefield(r).withCategory(UnitCategoryType.Combat).Where(u => unitValidTargetDomains(u, targets).Count > 0)));
            }
            else if ((currentRound.shootingRoles & r) != BattleRole.None)
            {
                us.AddStack(r == BattleRole.Attacker ? currentRound.attackerActualShooters : currentRound.defenderActualShooters);
            }
        }
        return us.withoutDead().withoutPanicked();
    }

    /// <summary>
    /// The living units that can be hit now on the sides of the role set: the current round's
    /// targets or, with no round (pursuit), the combat units in panic or not.
    /// </summary>
    public UnitStack getCurrentTargetUnits(BattleRole role)
    {
        UnitStack us = new UnitStack();
        foreach (BattleRole r in sidesOf(role))
            us.AddStack(currentRound == null ? combatUnits(r, true) : currentRound.targets(r));
        return us.withoutDead();
    }

    /// <summary>
    /// The domains where the unit can fire at some unit of the stack: those it has a combat factor
    /// in and that a unit of the stack moves in.
    /// </summary>
    public List<DomainType> unitValidTargetDomains(Unit unit, UnitStack targets)
    {
        if (unit == null || targets == null)
            return new List<DomainType>();
        return unit.CombatDomains().Where(d => unit.CanFightInDomain(d) && targets.Any(t => t.HasMoveDomain(d))).ToList();
    }

    public bool unitsHaveValidTargets(UnitStack shooters, UnitStack targets)
    {
        return shooters != null && shooters.Any(u => unitValidTargetDomains(u, targets).Count > 0);
    }

    /// <summary>
    /// The units fire in the stack's order, each once, skipping dead, panicked and already fired
    /// ones. Critical hits left from the previous volley were already tested for panic and go.
    /// </summary>
    public void setShootingUnits(UnitStack units)
    {
        pShootingUnits = new UnitStack(units);
        pAttackerCriticalHitsToDistribute = pDefenderCriticalHitsToDistribute = 0;
        shootingUnitIndex = -1;
        moveToNextShooter();
    }

    private void moveToNextShooter()
    {
        do
        {
            shootingUnitIndex++;
        }
        while (!noMoreShootingUnit && !canFire(pShootingUnits[shootingUnitIndex]));
    }

    private static bool canFire(Unit unit)
    {
        return !unit.IsDead && !unit.IsPanicked && !unit.HasShot;
    }

    public bool noMoreShootingUnit
    {
        get { return shootingUnitIndex >= pShootingUnits.count; }
    }

    public Unit currentShootingUnit()
    {
        return noMoreShootingUnit ? null : pShootingUnits[shootingUnitIndex];
    }

    public BattleRole shootingUnitRole()
    {
        return roleOf(currentShootingUnit());
    }

    public BattleRole currentShootingRole
    {
        get { return shootingUnitRole(); }
    }

    /// <summary>
    /// The side the current shot hits: the other side, or the shooter's own on friendly fire.
    /// </summary>
    public BattleRole currentTargetedRole
    {
        get { return currentIsFriendlyFire() ? shootingUnitRole() : LocalTypes.oppositeBattleRole(shootingUnitRole()); }
    }

    /// <summary>
    /// The domain the current shooter fires in: the battle's when it can hit a target there, else
    /// the first where it can.
    /// </summary>
    public DomainType currentCombatDomain
    {
        get
        {
            List<DomainType> domains = unitValidTargetDomains(currentShootingUnit(), getCurrentTargetUnits(currentTargetedRole));
            return domains.Count == 0 || domains.Contains(domain) ? domain : domains[0];
        }
    }

    public int combatFactorCurrentUnit(BattleRole role)
    {
        Unit u = currentShootingUnit();
        return u == null ? 0 : u.CombatFactor(currentCombatDomain, role, true);
    }

    /// <summary>
    /// Rolls the battle die, from 0 to the scenario's highest value.
    /// </summary>
    public void launchDice()
    {
        diceResult = SystemUtil.randomRange(0, GM.sc.DiceMaxValue);
    }

    /// <summary>
    /// A hit when the die is under the current shooter's combat factor with its modifiers, critical
    /// when the die is also under criticalHitRange (0: no critical hit); a miss otherwise. None
    /// without a shooter.
    /// </summary>
    public AttackResultType attackResultForCurrentUnit(int dice, int criticalHitRange = 1)
    {
        if (currentShootingUnit() == null)
            return AttackResultType.None;
        if (dice >= combatFactorCurrentUnit(shootingUnitRole()))
            return AttackResultType.Fail;
        return dice < criticalHitRange ? AttackResultType.CriticalHit : AttackResultType.Hit;
    }

    /// <summary>
    /// The targeted side takes the current shooter's damage per hit, and a critical hit more.
    /// </summary>
    public void addCurrentShotAsHit(AttackResultType result)
    {
        Unit u = currentShootingUnit();
        BattleRole target = currentTargetedRole;
        if (u == null || (result != AttackResultType.Hit && result != AttackResultType.CriticalHit) || target == BattleRole.None)
            return;
        hitsOf(target, false) += u.DamagePerHit;
        if (result == AttackResultType.CriticalHit)
            hitsOf(target, true)++;
    }

    /// <summary>
    /// The unit has fired: an elite unit that missed rolls again while it has trials left; else the
    /// next unit fires.
    /// </summary>
    public void onUnitFired(Unit unit, AttackResultType result)
    {
        if (unit == null || unit != currentShootingUnit())
            return;
        shotCount++;
        if (result == AttackResultType.Fail && unit.TrialsCurrentShot > 0)
        {
            unit.TrialsCurrentShot--;
            return;
        }
        unit.HasShot = true;
        moveToNextShooter();
    }

    #endregion

    #region LOG

    public void log(string text)
    {
        if (logger != null)
            logger.write(text);
    }

    public void closeLogFile()
    {
        if (logger != null)
            logger.closeLogFile();
        logger = null;
    }

    #endregion
}
