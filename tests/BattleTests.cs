/*
 * Exercises the battle code of the Coastal Front scenario. Each test reloads the scenario, picks
 * units, regions and sides by name or position, and drives a QuickBattleController,
 * BombingController, BattleController or BattleRoundType. It then checks the losses, statistics,
 * modifiers and log files these leave behind. Battle-phase modifiers from mod() let a test force
 * hits, misses or panics regardless of the dice, and seedRandom fixes the dice where a result
 * still rests on them. Tests that read logs turn on the shared debug flag, and Dispose turns it
 * off again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : TestBase
{
    /// <summary>
    /// Reloading the scenario gives every test, and every second half of a test, units and sides in
    /// their starting state. The assertion on loadScenario makes a broken scenario fail here
    /// instead of later in an empty lookup.
    /// </summary>
    static void load()
    {
        PathGameData.Init("Coastal Front");
        Assert.True(GM.sc.loadScenario());
    }

    /// <summary>
    /// Single throws when no unit or more than one unit has the name, so a renamed or duplicated
    /// unit in the scenario fails at the lookup.
    /// </summary>
    static Unit unit(string name) => GM.units.toArray.Single(u => u.name == name);

    /// <summary>
    /// Units join the stack in the order named, and several assertions below compare unit names in
    /// that order.
    /// </summary>
    static UnitStack stack(params string[] names) => new UnitStack(names.Select(unit));

    static Region region(string name) => GM.regions.toArray.Single(r => r.name == name);

    static NationSide side(int index) => GM.nationSides.toArray[index];

    /// <summary>A battle-phase modifier, removed with the battle's.</summary>
    static Modificator mod(ModificatorEffectType effect, int value) =>
        new Modificator(effect, value >= 0 ? ModificatorType.Bonus : ModificatorType.Malus, ModificatorDurationType.NextPhase, "test", value, GamePhaseType.Battle);

    /// <summary>
    /// Each unit gets its own Modificator instance instead of one shared object, so removing one
    /// unit's modifier leaves the others alone.
    /// </summary>
    static void give(UnitStack us, ModificatorEffectType effect, int value)
    {
        foreach (Unit u in us)
            u.AddModifier(mod(effect, value));
    }

    /// <summary>
    /// Steps lost are counted as maximum minus current steps over the stack: a unit at 1 of 3 steps
    /// counts 2. This is measured on the units themselves, so the battle statistics can be checked
    /// against it.
    /// </summary>
    static int lost(UnitStack us) => us.Sum(u => u.StepsMax - u.StepsCurrent);

    /// <summary>
    /// The role argument is always Attacker here. The first test reads it as the attacker's
    /// interceptor, and the last test passes None for no interceptor. A refused creation fails the
    /// test at once.
    /// </summary>
    static QuickBattleController quick(UnitStack attackers, UnitStack defenders, string where, DomainType domain, bool checkAirSupremacy = false)
    {
        Assert.True(QuickBattleController.TryCreateQuickBattleController(attackers, defenders, region(where), domain, BattleRole.Attacker, checkAirSupremacy, out QuickBattleController qbc));
        return qbc;
    }

    /// <summary>
    /// The debug flag is static and turned on by the log-reading tests, so it is reset before the
    /// base cleanup to keep it from reaching other tests.
    /// </summary>
    public override void Dispose()
    {
        SharedData.debugMode = false;
        base.Dispose();
    }

    [Fact]
    public void AQuickAirBattleAppliesLossesDropsItsModifiersKeepsItsStatisticsAndLogsWithoutOverwriting()
    {
        load();
        Engine.build(Scenes.buildManagers);
        // Debug mode makes the battle write the log file read at the end of the test. The fixed
        // seed makes the dice, and so the losses compared below, the same on every run.
        SharedData.debugMode = true;
        SystemUtil.seedRandom(3);
        UnitStack north = stack("Northland Fighter Wing", "Northland Bomber Group");
        UnitStack south = stack("Southia Fighter Wing");
        QuickBattleController qbc = quick(north, south, "Dune Coast", DomainType.Air);

        // In the air: interceptor for the attacker, radar on the North's side alone, electronic
        // warfare on the South's alone (a malus for the North), then the radar's anti-aircraft
        // bonus; the bomber's stealth is not the whole side's.
        StatisticBattle st = qbc.quickBattle();
        // The sequence is compared in order, so the order in which the bonuses are added matters
        // as much as their values.
        Assert.Equal(new[] { 1, 1, -3, 1 }, qbc.bonusList(BattleRole.Attacker).Select(m => m.valueAsInt()));
        Assert.Empty(qbc.bonusList(BattleRole.Defender));
        // The statistics must report the same step losses that the units actually took.
        Assert.Equal(lost(north), st.attackerStepsLost);
        Assert.Equal(lost(south), st.defenderStepsLost);
        // A battle with no losses at all would make the two checks above a trivial 0 = 0; this
        // rules that out for seed 3.
        Assert.True(st.attackerStepsLost + st.defenderStepsLost > 0);
        // A finished quick battle is left in its LeaderLoss phase.
        Assert.Equal(BattlePhaseType.LeaderLoss, qbc.currentBattlePhase);
        // Every modifier tied to the battle phase is gone from both stacks once the battle is
        // over, including the bonuses the battle itself added.
        Assert.DoesNotContain(north.Concat(south).SelectMany(u => u.GetModifiers()), m => m.phase == GamePhaseType.Battle);
        // The statistic manager files the battle under the current turn, side 1's player and the
        // air domain. It holds exactly one such record, and that record is the very object
        // quickBattle returned.
        Assert.Same(st, MonoSingleton<StatisticManager>.Instance.statisticBattle(GM.sc.CurrentTurn, GM.players.with(side(1)), DomainType.Air).Single());

        // A second battle in the same place and domain writes a second log file instead of
        // overwriting the first.
        quick(north, south, "Dune Coast", DomainType.Air).quickBattle();
        string[] logs = Directory.GetFiles(PathGameData.PathToLogDir);
        Assert.Equal(2, logs.Length);
        // The second file takes the first one's name with " (1)" appended.
        Assert.Contains(logs, f => f.EndsWith("(AirBattleRoundType).txt (1)"));
        // The file without the suffix has the shorter name, so this reads the first battle's log.
        string log = File.ReadAllText(logs.OrderBy(f => f.Length).First());
        Assert.Contains("*** PHASE END BATTLE ***", log);
        Assert.Contains("Unit Northland Fighter Wing - Steps 2/2 - FC  4 ( 5)", log);
    }

    [Fact]
    public void ABombingRaidGivesTheBombersTheirBonusForTheRaidAndHitsTheDefendersStack()
    {
        load();
        SharedData.debugMode = true;
        Unit bomber = unit("Northland Bomber Group");
        // With the raid's bonus (4 + 1) and this one, the factor passes the die's highest value.
        bomber.AddModifier(mod(ModificatorEffectType.BattleCFModifier, 1));
        Region fort = region("Old Fort");
        // The whole garrison of the fort is the defending stack, and the raid is on the land
        // domain.
        Assert.True(BombingController.TryCreateBombingController(new UnitStack(bomber), fort.units, fort, DomainType.Land, out BombingController bc));

        StatisticBattle st = bc.bombing();
        Assert.Equal(1, unit("1st Southia Infantry").StepsCurrent);
        Assert.Equal(1, unit("Southia Fortress Guns").StepsCurrent);
        Assert.Equal(1, st.defenderStepsLost);
        Assert.Equal(BattleRole.Attacker, st.winner);
        // The raid's own bombing bonus is removed from the bomber once the raid is done.
        Assert.Empty(bomber.ModificatorsWithEffect(ModificatorEffectType.BombingCFModifier));
        // The value 5 is the bomber's factor without the raid: removing the test's +1 leaves 4.
        // During the raid, 4 + 1 + the raid's +5 gives the FC 10 checked in the log.
        Assert.Equal(5, bomber.CombatFactor(DomainType.Land, BattleRole.Attacker, true));
        string log = File.ReadAllText(Directory.GetFiles(PathGameData.PathToLogDir).Single());
        Assert.Contains("+ Bonus +5 Unit_Bombing_Bonus_Title", log);
        Assert.Contains("FC 10 (4)", log);
    }

    [Fact]
    public void RoundTypesLoadResolveAndBuildRoundsForTheSidesShootersAndTargetsTheyAllow()
    {
        load();
        Guid id = Guid.NewGuid();
        BattleRoundType rt = new BattleRoundType(id);
        rt.fromDictionary(new Dictionary<string, object>
        {
            { "id", id.ToString() }, { "name", "Air strike" }, { "shootingRoles", "Both" }, { "executions", 2 },
            { "shootingSides", new List<object> { side(0).id.ToString() } },
            { "allowedShooters", new List<object> { "00000007-0000-4000-8000-000000000001" } },
            { "domains", new List<object> { "Land" } }, { "shootDomains", new List<object> { "Land" } },
            { "terrains", new List<object> { "00000004-0000-4000-8000-000000000002" } }
        }, false);
        UnitStack north = stack("Northland Fighter Wing", "Northland Bomber Group", "1st Northland Infantry");
        UnitStack south = stack("1st Southia Infantry", "Southia Fighter Wing");
        BattleController land = new BattleController(north, south, region("Old Fort"), DomainType.Land, false, null);

        // The side filter holds placeholders until the ids are resolved.
        Assert.Equal(BattleRole.None, rt.getNextInstance(land, true).shootingRoles);
        // Resolving the ids fills the side, shooter and terrain filters. The reset is needed
        // because the call above already used up one of the two executions.
        rt.updateIdModels(GM.sc);
        rt.resetExecutions();
        BattleRound br = rt.getNextInstance(land, false);
        // Only the side named in the shooting-side filter fires, and here that side is the
        // attacker.
        Assert.Equal(BattleRole.Attacker, br.shootingRoles);
        // The infantry is left out by the allowed-shooter filter, and the fighter and bomber come
        // in the order the stack was built.
        Assert.Equal(new[] { "Northland Fighter Wing", "Northland Bomber Group" }, br.attackerShooters.Select(u => u.name));
        // The round shoots at the land domain only, so the South's fighter is no target.
        Assert.Equal(new[] { "1st Southia Infantry" }, br.defenderTargets.Select(u => u.name));
        Assert.True(br.executable);
        // The round type allows two executions. With false, a third call gives null. With true, a
        // round numbered 3 is still made and the remaining count drops to -1.
        Assert.Equal(2, rt.getNextInstance(land, false).number);
        Assert.Null(rt.getNextInstance(land, false));
        Assert.Equal(3, rt.getNextInstance(land, true).number);
        Assert.Equal(-1, rt.remainingExecutions);
        // At Dune Coast the terrain filter fails, so the round is made but cannot be executed.
        Assert.False(rt.getNextInstance(new BattleController(north, south, region("Dune Coast"), DomainType.Land, false, null), true).executable);

        // The air round: the guns (support) cannot be targeted, so only the defender fires.
        BattleRoundType air = BattleRoundType.NewAirBattleRoundType(GM.units);
        BattleController aa = new BattleController(stack("Northland Fighter Wing"), stack("Southia Fortress Guns"), region("Old Fort"), DomainType.Air, false, null);
        br = air.getNextInstance(aa, false);
        Assert.Equal(BattleRole.Defender, br.shootingRoles);
        Assert.Equal(new[] { "Southia Fortress Guns" }, br.defenderShooters.Select(u => u.name));
        // The air round type in the land battle yields a round that is not executable.
        Assert.False(air.getNextInstance(land, true).executable);

        // A battle goes through its round type's rounds, then ends: here nobody may fire.
        rt.resetExecutions();
        BattleController bc = new BattleController(north, stack("Southia Fighter Wing"), region("Old Fort"), DomainType.Land, false, new List<BattleRoundType> { rt });
        Assert.Same(rt, bc.currentRound.type);
        List<BattlePhaseType> phases = new List<BattlePhaseType>();
        // The argument is true only in SyncRound, which moves the battle on from it, and a
        // NextRound phase is followed by a step to the next round. The first round runs PlayCards,
        // SyncRound, NextRound; the second round ends in NoValidTarget instead of a third
        // NextRound.
        for (int i = 0; i < 6; i++)
        {
            bc.updateBattlePhase(bc.currentBattlePhase == BattlePhaseType.SyncRound);
            if (bc.currentBattlePhase == BattlePhaseType.NextRound)
                bc.goToNextRound();
            phases.Add(bc.currentBattlePhase);
        }
        Assert.Equal(new[] { BattlePhaseType.PlayCards, BattlePhaseType.SyncRound, BattlePhaseType.NextRound, BattlePhaseType.PlayCards,
            BattlePhaseType.SyncRound, BattlePhaseType.NoValidTarget }, phases);
    }

    [Fact]
    public void TheFactoriesRefuseWhatTheirSummariesSay()
    {
        load();
        UnitStack north = stack("Northland Fighter Wing");
        UnitStack south = stack("Southia Fighter Wing");
        Region dunes = region("Dune Coast");
        QuickBattleController qbc;
        // The refusals, in order, are: no attackers, the All domain, Both as the interceptor role,
        // an empty attacking stack, an attacking stack holding units of both sides, and a
        // defending stack of the attacker's own side.
        Assert.False(QuickBattleController.TryCreateQuickBattleController(null, south, dunes, DomainType.Air, BattleRole.Attacker, true, out qbc));
        Assert.False(QuickBattleController.TryCreateQuickBattleController(north, south, dunes, DomainType.All, BattleRole.Attacker, true, out qbc));
        Assert.False(QuickBattleController.TryCreateQuickBattleController(north, south, dunes, DomainType.Air, BattleRole.Both, true, out qbc));
        Assert.False(QuickBattleController.TryCreateQuickBattleController(new UnitStack(), south, dunes, DomainType.Air, BattleRole.Attacker, true, out qbc));
        Assert.False(QuickBattleController.TryCreateQuickBattleController(stack("Northland Fighter Wing", "Southia Fighter Wing"), south, dunes, DomainType.Air, BattleRole.Attacker, true, out qbc));
        Assert.False(QuickBattleController.TryCreateQuickBattleController(north, stack("Northland Bomber Group"), dunes, DomainType.Air, BattleRole.Attacker, true, out qbc));
        // A refused creation leaves the out parameter null.
        Assert.Null(qbc);

        BombingController bc;
        Assert.False(BombingController.TryCreateBombingController(north, south, null, DomainType.Land, out bc));
        Assert.False(BombingController.TryCreateBombingController(north, south, dunes, DomainType.None, out bc));
        // No defender and a sea region of no nation: no defending side.
        Assert.False(BombingController.TryCreateBombingController(north, new UnitStack(), region("Coastal Waters"), DomainType.Sea, out bc));
        // An empty defending stack is accepted on a land region, and the defender then becomes the
        // player of side 1.
        Assert.True(BombingController.TryCreateBombingController(north, new UnitStack(), dunes, DomainType.Land, out bc));
        Assert.Same(GM.players.with(side(1)), bc.defender);

        BattleController battle;
        Region harbor = region("Harbor Town");
        // With no unit of side 1 in Harbor Town there is nothing to attack with, so no battle is
        // made.
        Assert.False(BattleController.TryCreateBattleController(harbor, side(1), out battle));
        unit("2nd Southia Infantry").region = harbor;
        Assert.False(BattleController.TryCreateBattleController(harbor, null, out battle));
        // Once the South's infantry stands in the town, side 1 attacks with it against the two
        // units already there, on land.
        Assert.True(BattleController.TryCreateBattleController(harbor, side(1), out battle));
        Assert.Equal(new[] { "2nd Southia Infantry" }, battle.attackerUnits.Select(u => u.name));
        Assert.Equal(2, battle.defenderUnits.count);
        Assert.Equal(DomainType.Land, battle.domain);
    }

    [Fact]
    public void AShotHitsUnderTheCombatFactorWithItsModifiersAndAnEliteUnitRollsAgainAfterAMiss()
    {
        load();
        BattleController bc = new BattleController(stack("Northland Armored Brigade"), stack("1st Southia Infantry"), region("Old Fort"), DomainType.Land, false, null);
        Unit armor = bc.currentShootingUnit();
        Assert.Equal("Northland Armored Brigade", armor.name);
        // A roll of 0 counts as a critical hit, while the two-argument call with the same roll
        // gives a plain hit.
        Assert.Equal(AttackResultType.CriticalHit, bc.attackResultForCurrentUnit(0));
        Assert.Equal(AttackResultType.Hit, bc.attackResultForCurrentUnit(0, 0));
        // A roll of 5 hits and a roll of 6 misses, so the brigade's factor on the ground is 6.
        Assert.Equal(AttackResultType.Hit, bc.attackResultForCurrentUnit(5));
        Assert.Equal(AttackResultType.Fail, bc.attackResultForCurrentUnit(6));
        bc.addModificator(mod(ModificatorEffectType.BattleCFModifier, 2), BattleRole.Attacker);
        Assert.Equal(AttackResultType.Hit, bc.attackResultForCurrentUnit(7));
        // Dogfight and anti-aircraft modifiers do not count on the ground.
        bc.addModificator(mod(ModificatorEffectType.DogfightCFModifier, 5), BattleRole.Attacker);
        // The factor is 6 + 2 = 8, and the dogfight +5 is ignored in a land battle.
        Assert.Equal(8, bc.combatFactorCurrentUnit(BattleRole.Attacker));

        bc.addCurrentShotAsHit(AttackResultType.CriticalHit);
        // A critical hit still counts as one hit for the defender to take.
        Assert.Equal(1, bc.hitsToDistributeCount(BattleRole.Defender));
        // The elite brigade misses once and stays the shooting unit for its second roll.
        bc.onUnitFired(armor, AttackResultType.Fail);
        Assert.Same(armor, bc.currentShootingUnit());
        bc.onUnitFired(armor, AttackResultType.Fail);
        // A second miss moves the turn to the defender.
        Assert.Equal(BattleRole.Defender, bc.shootingUnitRole());
        bc.onUnitFired(bc.currentShootingUnit(), AttackResultType.Fail);
        // Once the defender's only unit has fired, no shooter is left.
        Assert.True(bc.noMoreShootingUnit);
    }

    [Fact]
    public void InAnAirBattleOnlyTheUnitsThatFightInTheAirTakePart()
    {
        load();
        BattleController bc = new BattleController(stack("Northland Fighter Wing", "Northland Armored Brigade", "2nd Northland Infantry"),
            stack("Southia Recon Flight", "Southia Forward Patrol", "Southia Fortress Guns"), region("River Crossing"), DomainType.Air, false, null);
        // Only the fighter takes part from the attacker; the armour and infantry stay out.
        Assert.Equal(new[] { "Northland Fighter Wing" }, bc.attackerActualUnits.Select(u => u.name));
        Assert.Equal(new[] { "Southia Recon Flight", "Southia Fortress Guns" }, bc.defenderActualUnits.Select(u => u.name));
    }

    [Fact]
    public void AnEliteUnitsKeptSecondRollCancelsAHitOfItsSideAndTheCancelledHitsAreReturned()
    {
        load();
        BattleController bc = new BattleController(stack("1st Southia Infantry"), stack("Northland Armored Brigade"), region("Old Fort"), DomainType.Land, false, null);
        for (int i = 0; i < 3; i++)
            bc.addCurrentShotAsHit(AttackResultType.Hit);
        // The defender's elite brigade cancels one of the three hits aimed at its side. The call
        // returns 1 and leaves 3 - 1 = 2 hits to distribute.
        Assert.Equal(1, bc.cancelStepLosses(BattleRole.Defender, GM.cards));
        Assert.Equal(2, bc.hitsToDistributeCount(BattleRole.Defender));
    }

    [Fact]
    public void HitsSpreadOverTheTargetsAsStepLossesAndCriticalHitsAreMoraleTestsThatALeaderRallies()
    {
        load();
        UnitStack south = stack("1st Southia Infantry", "Southia Armored Brigade", "General South");
        BattleController bc = new BattleController(stack("Northland Armored Brigade", "2nd Northland Infantry"), south, region("Old Fort"), DomainType.Land, false, null);
        // Each attacker scores two hits before firing, and the loop stops when the defender's turn
        // begins. Two attackers give 4 hits.
        while (bc.shootingUnitRole() == BattleRole.Attacker)
        {
            bc.addCurrentShotAsHit(AttackResultType.Hit);
            bc.addCurrentShotAsHit(AttackResultType.Hit);
            bc.onUnitFired(bc.currentShootingUnit(), AttackResultType.Hit);
        }
        bc.computeLosses();
        CountDictionary<Unit> losses = bc.stepLossDistribution(BattleRole.Defender);
        // The 4 hits fall two apiece on the two combat units, and the general takes none.
        Assert.Equal(2, losses[unit("Southia Armored Brigade")]);
        Assert.Equal(2, losses[unit("1st Southia Infantry")]);
        // The defender never fired, so the attacker has no losses to take.
        Assert.False(bc.hasStepLossesToDistribute(BattleRole.Attacker));
        foreach (Unit u in losses.Keys)
            GM.units.HitUnit(u, UnitDamageCause.Combat, bc.region.id, losses[u]);
        Assert.True(unit("1st Southia Infantry").IsDead);
        Assert.Equal(6 - 2, unit("Southia Armored Brigade").Morale(true));

        Unit steady = unit("2nd Northland Infantry");
        Unit shaken = unit("Northland Armored Brigade");
        steady.AddModifier(mod(ModificatorEffectType.MoraleModifier, 10));
        shaken.AddModifier(mod(ModificatorEffectType.MoraleModifier, -10));
        Dictionary<Unit, int> hits = null;
        // The hits dictionary starts as null and is filled through the ref argument.
        UnitStack panicked = BattleRules.criticalHitsAndPanicTests(30, stack("Northland Armored Brigade", "2nd Northland Infantry"), ref hits);
        // The 30 critical hits split evenly, 15 to each of the two units.
        Assert.Equal(15, hits[shaken]);
        Assert.Equal(15, hits[steady]);
        // Only the unit at -10 morale panics; the one at +10 holds.
        Assert.Equal(new[] { shaken }, panicked);

        // General South (one star) rallies the first unit; dead and panicked units cannot panic.
        Unit guns = unit("Southia Fortress Guns");
        guns.setOnPanic(true);
        // The guns are already panicked and the infantry is dead, so the armoured brigade is the
        // first unit that can panic and the one the general rallies. The fighter is the only unit
        // left panicking.
        UnitStack still = bc.cancelPanics(BattleRole.Defender, stack("Southia Fortress Guns", "1st Southia Infantry", "Southia Armored Brigade", "Southia Fighter Wing"));
        Assert.Equal(new[] { "Southia Fighter Wing" }, still.Select(u => u.name));
    }

    [Fact]
    public void ADemoralizedSideRoutsLosesHalfItsSupportAndIsPursued()
    {
        load();
        UnitStack north = stack("Northland Armored Brigade", "1st Northland Infantry", "2nd Northland Infantry", "General North");
        UnitStack south = stack("1st Southia Infantry", "Southia Armored Brigade", "Southia Fortress Guns");
        // The North always hits and never panics; the South never hits and starts with little morale.
        give(north, ModificatorEffectType.BattleCFModifier, 20);
        give(north, ModificatorEffectType.MoraleModifier, 10);
        give(south, ModificatorEffectType.BattleCFModifier, -10);
        give(south, ModificatorEffectType.MoraleModifier, -4);
        // The battle is fought on land at Old Fort, with the North as attacker.
        QuickBattleController qbc = quick(north, south, "Old Fort", DomainType.Land);

        StatisticBattle st = qbc.quickBattle();
        Assert.Equal(BattleRole.Defender, qbc.routedRole);
        // Three hits in the round (3 steps to 1 and 2 to 1), the rout kills the guns, and the
        // three pursuers finish both.
        Assert.True(south.isDead());
        Assert.Equal(6, st.defenderStepsLost);
        Assert.Equal(0, st.attackerStepsLost);
        // Its side lost no step, so its leader ran no risk.
        Assert.Equal(1, unit("General North").StepsCurrent);
        Assert.Equal(BattleRole.Attacker, st.winner);
        // Two victory points go to the winner of this rout.
        Assert.Equal(2, st.victoryPoints);
        // The test's +20 combat modifiers went with the battle, as they were battle-phase
        // modifiers.
        Assert.DoesNotContain(north.SelectMany(u => u.GetModifiers()), m => m.effect == ModificatorEffectType.BattleCFModifier);
    }

    [Fact]
    public void WithAirSupremacyOneSideFiresFirstAndItsVictimsDoNotFireBack()
    {
        load();
        UnitStack north = stack("Northland Fighter Wing", "Northland Bomber Group");
        UnitStack south = stack("Southia Fighter Wing");
        give(north, ModificatorEffectType.BattleCFModifier, 20);
        give(south, ModificatorEffectType.BattleCFModifier, 20);
        // Side 0 holds air supremacy, and the battle below is asked to check it.
        side(0).airSupremacy = true;

        StatisticBattle st = quick(north, south, "Dune Coast", DomainType.Air, true).quickBattle();
        Assert.Equal(0, st.attackerStepsLost);
        Assert.True(south.isDead());

        // Reloading restores the units killed above and clears side 0's supremacy flag.
        load();
        north = stack("Northland Fighter Wing", "Northland Bomber Group");
        give(north, ModificatorEffectType.BattleCFModifier, 20);
        give(stack("Southia Fighter Wing"), ModificatorEffectType.BattleCFModifier, 20);
        st = quick(north, stack("Southia Fighter Wing"), "Dune Coast", DomainType.Air, false).quickBattle();
        // Without the supremacy check, the South's fighter, sure to hit, fires back and costs the
        // attacker one step.
        Assert.Equal(1, st.attackerStepsLost);
    }

    [Fact]
    public void AQuickBattleWithNoInterceptorIsMadeAndGivesNoInterceptorBonus()
    {
        load();
        Assert.True(QuickBattleController.TryCreateQuickBattleController(stack("Northland Fighter Wing"), stack("Southia Fighter Wing"), region("Dune Coast"), DomainType.Air, BattleRole.None, false, out QuickBattleController qbc));
        // This computes only the air-battle bonuses, without fighting the battle.
        qbc.dogfightBattleModifier();
        // The radar alone, then the electronic warfare's malus.
        Assert.Equal(new[] { 1, -3 }, qbc.bonusList(BattleRole.Attacker).Select(m => m.valueAsInt()));
    }
}
