/*
 * Plays a two-player scenario through the game scene and checks phase order, movement rules,
 * computer turns, battles, captures and the return flight of aircraft. Each test starts a fresh
 * game in the constructor, then acts through the same commands a player would use, clicks and
 * pointer drags sent through host.execute, and reads results from the scene hierarchy and the GM
 * state. pass is how play moves forward: it clicks the next-phase button, confirms the alert and
 * fights any battle until its canvas closes. Many tests follow it with run, so animations and
 * computer moves can finish before anything is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests : TestBase
{
    /// <summary>
    /// Sent directly where a test needs the alert or the phase change without pass's extra
    /// handling.
    /// </summary>
    const string next = "click HUDCanvas/Panel/NextPhase";

    public GameTests()
    {
        startGame();
    }

    /// <summary>
    /// Single throws when no unit or more than one unit has the name, so a duplicate or a missing
    /// name fails the lookup.
    /// </summary>
    static Unit unit(string name) => GM.units.toArray.Single(u => u.name == name);

    static Region region(string name) => GM.regions.toArray.Single(r => r.name == name);

    /// <summary>Passes the phase if the button is offered; an alert about moving nothing is confirmed.
    /// A battle on screen is fought to its end instead, and so are those the phase opens.</summary>
    void pass()
    {
        // The button is clicked only when no battle is showing and the button exists; during a
        // computer turn it is absent, and this step does nothing.
        if (find("BattleCanvas") == null && find("HUDCanvas/Panel/NextPhase") != null)
            host.execute(next);
        if (find("AlertCanvas/Window") != null)
            host.execute("click AlertCanvas/Window/Confirm");
        // Bounded to 200 rounds, so a battle that never closes ends the loop instead of hanging
        // the test. Fight is clicked whenever it is offered, otherwise half a second passes for
        // the battle to move on.
        for (int i = 0; i < 200 && find("BattleCanvas") != null; i++)
        {
            if (find("BattleCanvas/Window/HUD/Fight") != null)
                host.execute("click BattleCanvas/Window/HUD/Fight");
            else
                run(0.5f);
        }
    }

    /// <summary>Drags the stack onto the region, with the pointer commands of the start.</summary>
    void drag(string stackPath, string regionName)
    {
        // The region's world position is converted to screen coordinates because the drag and up
        // commands take screen points.
        Vector3 at = Camera.main.WorldToScreenPoint(region(regionName).position);
        host.execute("pointer down " + stackPath);
        host.execute($"pointer drag {stackPath} {at.x} {at.y}");
        host.execute($"pointer up {stackPath} {at.x} {at.y}");
    }

    [Fact]
    public void TheGameStartsOnItsFirstActivePhase()
    {
        Assert.Equal("Turn 1", text("HUDCanvas/Panel/Turn"));
        Assert.Equal("North Command", text("HUDCanvas/Panel/Player"));
        Assert.Equal("Land movement", text("HUDCanvas/Panel/Phase"));
        Assert.Equal("north_flag", find("HUDCanvas/Panel/NationFlag").GetComponent<RawImage>().texture.name);
        Assert.Equal("1 Inf", text("Map/Harbor Town/North Land"));
    }

    [Fact]
    public void PhasesPassInOrderThenPlayersThenTurns()
    {
        var seen = new List<string>();
        int turns = 0;
        // Each phase change is logged as the player's first letter and the phase type, for example
        // N:NavalMovement.
        GM.sc.OnCurrentPhaseChangedEvent += () => seen.Add(GM.currentPlayer.name[0] + ":" + GM.phases.currentPhaseType);
        GM.sc.OnTurnChangedEvent += () => turns++;
        // At most eight passes, stopping as soon as the turn counter leaves 1; the three seconds
        // after each pass let phases that need no click run their course.
        for (int i = 0; i < 8 && GM.sc.CurrentTurn == 1; i++)
        {
            pass();
            run(3f);
        }
        // The defense movement begins on turn 2; the return to base runs while aircraft are away.
        Assert.Equal(new[] { "N:NavalMovement", "N:AerialMovement", "N:Battle", "N:AerialBackMovement", "S:LandMovement", "S:NavalMovement", "S:AerialMovement", "S:Battle" }, seen.Take(8));
        // The last entry is the north player's land movement on turn 2, reached through exactly
        // one turn change.
        Assert.Equal("N:LandMovement", seen.Last());
        Assert.Equal(1, turns);
        Assert.Equal(2, GM.sc.CurrentTurn);
        // Three more passes on turn 2 reach the aerial defense movement that turn 1 went without.
        pass();
        pass();
        pass();
        Assert.Equal(GamePhaseType.AerialDefenseMovement, GM.phases.currentPhaseType);
    }

    [Fact]
    public void APhaseIsActiveFromItsBeginTurnButOnItsInactiveTurns()
    {
        Phase defense = GM.phases.getPhase(GamePhaseType.AerialDefenseMovement);
        // The expected results show the phase active on turns 2 and 4 only.
        var cases = new[] { (1, false), (2, true), (3, false), (4, true) };
        foreach (var (turn, active) in cases)
        {
            GM.currentScenario.currentTurn = turn;
            Assert.Equal(active, defense.isActiveForScenario(GM.sc));
        }
        // Disabling the phase makes it inactive even on a turn that would otherwise count.
        defense.enabled = false;
        Assert.False(defense.isActiveForScenario(GM.sc));
    }

    [Fact]
    public void PhaseModifiersAndStateGoThroughTheSave()
    {
        Phase land = GM.phases.getPhase(GamePhaseType.LandMovement);
        var origin = new Terrain(Guid.NewGuid());
        var mod = new Modificator(ModificatorEffectType.ForbidCardPlay, ModificatorType.Malus, ModificatorDurationType.Permanent, "no cards") { originObjectId = origin.id };
        var fixedMod = new Modificator(ModificatorEffectType.ForceTargets, ModificatorType.Bonus, ModificatorDurationType.Permanent, "targets", 1, false);
        land.AddModifier(mod);
        land.AddModifiers(new ModificatorList(new[] { fixedMod }));
        // The test expects clear to leave both permanent modifiers in place.
        land.GetModifiers().clear();
        Assert.Equal(2, land.GetModifiers().count);

        land.enabled = false;
        // The save is taken after disabling the phase, then the scenario is reloaded and restored
        // from a JSON round trip, so both the enabled flag and the modifiers must survive
        // serialization.
        var save = GM.sc.toDictionary();
        GM.sc.loadScenario();
        GM.sc.fromDictionary(throughJson(save), true);
        // The phase is fetched again after loading instead of reusing the earlier reference.
        land = GM.phases.getPhase(GamePhaseType.LandMovement);
        Assert.False(land.enabled);
        Assert.True(land.GetModifiers().hasEffect(ModificatorEffectType.ForbidCardPlay));

        // Removing by origin drops the modifier whose originObjectId is the terrain's id.
        land.RemoveModifiers(origin);
        Assert.False(land.GetModifiers().hasEffect(ModificatorEffectType.ForbidCardPlay));
        // The force-targets modifier was built with false as its last argument; removal by effect
        // alone keeps it, and only the call that passes true removes it.
        land.RemoveModifiers(ModificatorEffectType.ForceTargets);
        Assert.Equal(1, land.GetModifiers().count);
        land.RemoveModifiers(ModificatorEffectType.ForceTargets, true);
        Assert.Equal(0, land.GetModifiers().count);
    }

    [Fact]
    public void MoveableUnitsLeaveOutFixedEngagedAndOtherSidesButKeepHiddenOnes()
    {
        // River Crossing starts in a battle, so its stack stays put and a message names the
        // reason.
        Assert.True(region("River Crossing").isInBattle);
        drag("Map/River Crossing/North Land", "Old Fort");
        Assert.Same(region("River Crossing"), unit("2nd Northland Infantry").region);
        Assert.Contains("caught in a battle", text("MessageCanvas/DynamicMessage/Text"));

        // Taken before the remaining drags so its glow can be read after each move.
        var button = find("HUDCanvas/Panel/NextPhase").GetComponent<NextPhaseButton>();
        drag("Map/Green Hills/North Land", "Old Fort");
        drag("Map/Harbor Town/North Land", "Green Hills");
        Assert.Same(region("Old Fort"), unit("Northland Field Artillery").region);
        // The stack that left Harbor Town shows its pending move in that region's Out label.
        Assert.Contains("1 Inf -> Green Hills", text("Map/Harbor Town/Out"));
        // Moveable units remain, so the button does not glow yet.
        Assert.False(button.isGlowing);
        // The hidden scouts are the last moveable unit: once they move, the button glows full.
        drag("Map/River Crossing/North Land hidden", "Dune Coast");
        Assert.Same(region("Dune Coast"), unit("Northland Scouts").region);
        Assert.True(button.isGlowing);
        Assert.Equal(SharedData.nextPhaseButtonFullColor, button.glowToColor);
    }

    [Fact]
    public void AMoveMustFollowAConnectionAndTheAlertComesOnlyWhenNothingMoved()
    {
        // Southern Plains is not connected to Harbor Town, so the infantry stays; the colour tags
        // are stripped before the message is compared.
        drag("Map/Harbor Town/North Land", "Southern Plains");
        Assert.Same(region("Harbor Town"), unit("1st Northland Infantry").region);
        Assert.Equal("Not a neighbouring region", text("MessageCanvas/DynamicMessage/Text").Replace("<color=#FF0000FF>", "").Replace("</color>", ""));

        // Nothing has moved yet, so passing raises the alert, and cancelling it keeps the land
        // phase.
        host.execute(next);
        Assert.NotNull(find("AlertCanvas/Window"));
        host.execute("click AlertCanvas/Window/Cancel");
        Assert.Equal(GamePhaseType.LandMovement, GM.phases.currentPhaseType);

        // After one real move the alert is skipped and play goes straight to naval movement.
        drag("Map/Harbor Town/North Land", "Green Hills");
        host.execute(next);
        Assert.Null(find("AlertCanvas/Window"));
        Assert.Equal(GamePhaseType.NavalMovement, GM.phases.currentPhaseType);
        // Leaving the last movement phase gives the button its normal handler back.
        pass();
        pass();
        Assert.Equal(GamePhaseType.AerialBackMovement, GM.phases.currentPhaseType);
        // The button's handler is compared as a delegate against startNextPhase.
        Assert.Equal(GM.phases.startNextPhase, GM.gameScene.hud.nextPhaseButton.onClick);
    }

    [Fact]
    public void ARenamedUnitIsStillFoundInASetOfUnits()
    {
        Unit infantry = unit("1st Northland Infantry");
        var units = new HashSet<Unit>(GM.units.toArray);
        infantry.name = "1st Northland Guards";
        // The set placed the unit by its hash before the rename; Remove still succeeding shows
        // that the hash and equality do not depend on the name.
        Assert.True(units.Remove(infantry));
    }

    [Fact]
    public void ALauncherLaunchesItsNextProjectileBesideIt()
    {
        pass();
        pass();
        Assert.Equal(GamePhaseType.AerialMovement, GM.phases.currentPhaseType);
        // Pressing on the sea stack selects it, which the test expects to make Launch
        // interactable.
        host.execute("pointer down Map/Coastal Waters/North Sea");
        Assert.True(find("HUDCanvas/Panel/Actions/Launch").GetComponent<Button>().interactable);
        host.execute("click HUDCanvas/Panel/Actions/Launch");
        Unit missile = unit("Northland Cruise Missile");
        // Once launched, the missile is on the map with no host and three moves left. It is shown
        // alone in its own map view, and the cruiser has no further air projectile.
        Assert.Equal(UnitStatusType.On_Map, missile.PoolStatus);
        Assert.Null(missile.host);
        Assert.Equal(3, missile.movesLeft);
        Assert.Same(missile, GM.gameScene.map.viewFor(missile).units.Single());
        Assert.Null(unit("Northland Cruiser").NextProjectile(DomainType.Air));
    }

    [Fact]
    public void TheComputerGivesOneOrderAUnitAndLogsItsErrorCodes()
    {
        var logs = new List<string>();
        // Log messages are collected so the computer's move summaries can be checked; the handler
        // is removed in finally so it never outlives the test.
        Application.LogCallback log = (m, s, t) => logs.Add(m);
        Application.logMessageReceived += log;
        try
        {
            // Passes until the current player is no longer human, with 1.2 seconds after each pass
            // for phases that need no click.
            while (GM.currentPlayer.isHuman)
            {
                pass();
                run(1.2f);
            }
            Assert.Equal(GamePhaseType.LandMovement, GM.phases.currentPhaseType);
            // During the computer's turn an arrow marks its order and the next-phase button is
            // gone.
            Assert.True(find("Map/AIArrow").activeSelf);
            Assert.Null(find("HUDCanvas/Panel/NextPhase"));
            Assert.Equal("south_flag", find("HUDCanvas/Panel/NationFlag").GetComponent<RawImage>().texture.name);
            Assert.Same(region("Harbor Town"), unit("Southia Commandos").region);
            // The fixed guns give no order and the units caught in battle stay.
            Assert.Same(region("Old Fort"), unit("Southia Fortress Guns").region);
            // Two seconds let the land moves finish and log their summary.
            run(2f);
            Assert.Contains(logs, l => l.StartsWith("MovePhase Land: 5 moves succeeded. 0 error."));
            // The submarine can enter none of its neighbours: its order fails.
            run(2f);
            // The sea summary lists the failing error code together with its count.
            Assert.Contains(logs, l => l.StartsWith("MovePhase Sea: 0 moves succeeded (0)%. 1 errors.\n0104: 1"));
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    [Fact]
    public void NoArrowShowsUnderFogOfWar()
    {
        // Only the fogOfWar rule is set through a partial rules dictionary.
        GM.currentScenario.fromDictionary(new Dictionary<string, object> { { "rules", new Dictionary<string, object> { { "fogOfWar", true } } } }, false);
        while (GM.currentPlayer.isHuman)
        {
            pass();
            run(1.2f);
        }
        // The commandos still make their move, but no arrow object is created.
        Assert.Same(region("Harbor Town"), unit("Southia Commandos").region);
        Assert.Null(find("Map/AIArrow"));
    }

    [Fact]
    public void TheCaptureWindowPairsEachCapturedUnitWithWhatItBecame()
    {
        // The row prefab and the window are built by hand: the row gets two text children, and add
        // sets the window's fields by name.
        GameObject rowPrefab = Engine.prefab("Row", typeof(RectTransform), typeof(GUIUnitCaptureView));
        GUIUnitCaptureView row = rowPrefab.GetComponent<GUIUnitCaptureView>();
        Engine.build(() =>
        {
            row.capturedName = Make.text("Captured", rowPrefab.transform);
            row.convertedName = Make.text("Converted", rowPrefab.transform);
        });
        GameObject button = Make.ui("Close", canvas, typeof(NextPhaseButton));
        button.GetComponent<NextPhaseButton>().glowImage = Make.with<Image>("Glow", button.transform);
        Transform list = Make.ui("List", canvas).transform;
        var window = add<GUIUnitCaptureWindow>(Make.ui("Capture", canvas), ("listRoot", list), ("capturePrefab", row), ("button", button.GetComponent<NextPhaseButton>()));

        var captured = new UnitStack(new[] { unit("Southia Armored Brigade"), unit("2nd Southia Infantry") });
        // Two captured units against one converted unit: Init builds no rows.
        window.Init(captured, new UnitStack(unit("1st Northland Infantry")), () => Assert.Fail("mismatched lists set no callback"));
        Assert.Equal(0, list.childCount);

        int closed = 0;
        // With equal lengths, rows pair by position, so the first captured unit sits beside the
        // first converted unit.
        window.Init(captured, new UnitStack(new[] { unit("Northland Armored Brigade"), unit("2nd Northland Infantry") }), () => closed++);
        Assert.Equal(2, list.childCount);
        Assert.Equal("Southia Armored Brigade", list.GetChild(0).Find("Captured").GetComponent<Text>().text);
        Assert.Equal("Northland Armored Brigade", list.GetChild(0).Find("Converted").GetComponent<Text>().text);
        // The window makes its button glow, and one click runs the callback once.
        Assert.True(button.GetComponent<NextPhaseButton>().isGlowing);
        host.click(button);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void AirBattleResultsShowOnlyAfterAirBattlesWithTheMapBlocked()
    {
        // The details phase stays inactive until an air battle has been recorded.
        Phase details = GM.phases.getPhase(GamePhaseType.BattleAerialDetails);
        Assert.False(details.isActive(GM.sc));
        var fighters = new BattleController(new UnitStack(unit("Northland Fighter Wing")), new UnitStack(unit("Southia Fighter Wing")), region("Dune Coast"), DomainType.Air, false, null);
        // Recording the fighter battle's statistics is what turns the details phase on.
        StatisticBattle.getBattleStatistics(fighters);
        Assert.True(details.isActive(GM.sc));

        while (GM.phases.currentPhaseType != GamePhaseType.BattleAerialDetails)
        {
            pass();
            run(1.2f);
        }
        string scene = SharedData.guiPhaseScenePrefix + "PhaseAerialBattleDetails";
        Assert.NotNull(UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene));
        // While the results scene is open, the map refuses drags.
        Assert.False(GSM.map.canDrag(GSM.map.viewFor(unit("1st Northland Infantry"))));
        Assert.Equal("Dune Coast: North Command against South Command, Draw. Losses: 0 step(s) and 0 unit(s) against 0 step(s) and 0 unit(s)", text(scene + "/Battles"));
        // Continue closes the scene, and the turn moves to the south player.
        host.execute($"click {scene}/Continue");
        Assert.Null(UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene));
        Assert.Equal("South Command", GM.currentPlayer.name);
    }

    [Fact]
    public void TheMapShowsTheRegionAsTheBattleOnScreenLeftIt()
    {
        // The artillery joins Old Fort; up to six passes fight the battle there and stop at the
        // return phase.
        drag("Map/Green Hills/North Land", "Old Fort");
        Assert.NotNull(find("Map/Old Fort/North Land"));
        for (int i = 0; i < 6 && GM.phases.currentPhaseType != GamePhaseType.AerialBackMovement; i++)
            pass();
        Assert.True(unit("Northland Field Artillery").IsDead);
        // With the artillery dead, the map no longer shows a north stack in Old Fort.
        Assert.Null(find("Map/Old Fort/North Land"));
    }

    [Fact]
    public void BattlesBetweenComputersResolveAtOnce()
    {
        // With both sides computer-controlled, the River Crossing battle must resolve with no
        // battle canvas within 40 half-second steps.
        GM.players[0].playerType = PlayerType.Computer;
        pass();
        for (int i = 0; i < 40 && GM.phases.currentPhaseType != GamePhaseType.AerialBackMovement; i++)
            run(0.5f);
        Assert.Equal("North Command", GM.currentPlayer.name);
        // The north player's land battle statistics must include River Crossing.
        List<StatisticBattle> battles = MonoSingleton<StatisticManager>.Instance.statisticBattle(1, GM.currentPlayer, DomainType.Land);
        Assert.Contains(battles, b => b.region == region("River Crossing"));
        Assert.Null(find("BattleCanvas"));
    }

    [Fact]
    public void ABomberOverAnEnemyRegionRaidsItInTheBombingPhase()
    {
        // A fixed seed gives the raid the same random results on every run.
        SystemUtil.seedRandom(3);
        pass();
        pass();
        // Moving the air stack over an enemy region puts the bomber into bombing.
        drag("Map/Coastal Waters/North Air", "Dune Coast");
        Unit bomber = unit("Northland Bomber Group");
        Assert.True(bomber.isBombing);
        // Leaving aerial movement records a single raid over Dune Coast, and play moves straight
        // on to the battle phase.
        host.execute(next);
        var bombing = (PhaseAerialBombing)GM.phases.getPhase(GamePhaseType.AerialBombing);
        Assert.Same(region("Dune Coast"), bombing.raids.Single().region);
        Assert.Equal(GamePhaseType.Battle, GM.phases.currentPhaseType);
        // After the battle phase and two seconds, the bomber has flown home to Harbor Town and
        // stopped bombing.
        pass();
        run(2f);
        Assert.False(bomber.isBombing);
        Assert.Same(region("Harbor Town"), bomber.region);
    }

    [Fact]
    public void AircraftFlyBackToBaseAndThePhasePassesWhenTheLastLands()
    {
        pass();
        pass();
        pass();
        Assert.Equal(GamePhaseType.AerialBackMovement, GM.phases.currentPhaseType);
        // Half a second in, aircraft are still flying and the phase holds; a second later the last
        // one has landed and the turn has passed.
        run(0.5f);
        Assert.Equal(GamePhaseType.AerialBackMovement, GM.phases.currentPhaseType);
        run(1f);
        Assert.Equal("South Command", GM.currentPlayer.name);
        // Each aircraft returns to its own base, the naval helicopter back aboard a host, and the
        // air stack label at Coastal Waters is gone.
        Assert.Same(region("Harbor Town"), unit("Northland Bomber Group").region);
        Assert.Same(region("River Crossing"), unit("Northland Helicopter Squadron").region);
        Assert.NotNull(unit("Northland Naval Helicopter").host);
        Assert.Null(find("Map/Coastal Waters/North Air"));
    }

    [Fact]
    public void AStackSpreadOverTwoRegionsStillFliesBack()
    {
        pass();
        pass();
        // The helicopters are in the town while the map still shows them with the bomber.
        unit("Northland Helicopter Squadron").region = region("Harbor Town");
        // Both units must still reach their own bases before the phase passes.
        pass();
        run(1.5f);
        Assert.Equal("South Command", GM.currentPlayer.name);
        Assert.Same(region("Harbor Town"), unit("Northland Bomber Group").region);
        Assert.Same(region("River Crossing"), unit("Northland Helicopter Squadron").region);
    }

    [Fact]
    public void ABomberWhoseBaseWasTakenStaysOutAndThePhaseStillPasses()
    {
        pass();
        pass();
        // Giving Harbor Town the nation of Old Fort takes the bomber's base from it before the
        // return phase.
        region("Harbor Town").nation = region("Old Fort").nation;
        pass();
        run(1.5f);
        Assert.Equal("South Command", GM.currentPlayer.name);
        // With no base to return to, the bomber stays in Coastal Waters, yet the phase still ends
        // and play passes to South Command.
        Assert.Same(region("Coastal Waters"), unit("Northland Bomber Group").region);
    }
}
