using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Battles between the human (North) and the computer (South) on the battle screen, as the host
/// builds it over the game scene.
/// </summary>
public class GUIBattleTests : TestBase
{
    const string window = "BattleCanvas/Window/";
    const string fight = window + "HUD/Fight";

    public GUIBattleTests()
    {
        startGame();
    }

    static Region region(string name) => GM.regions.toArray.Single(r => r.name == name);

    static Unit unit(string name) => GM.units.toArray.Single(u => u.name == name);

    static int units(string root) => find(window + root).transform.childCount;

    static GUIBattle battle => find("BattleCanvas").GetComponent<GUIBattle>();

    /// <summary>Passes the phases up to the first battle on screen.</summary>
    void toBattle()
    {
        for (int i = 0; i < 10 && find("BattleCanvas") == null; i++)
        {
            host.execute("click HUDCanvas/Panel/NextPhase");
            if (find("AlertCanvas/Window") != null)
                host.execute("click AlertCanvas/Window/Confirm");
        }
    }

    /// <summary>Runs until the fight (or close) button shows, 30 s at most.</summary>
    void untilFight()
    {
        for (int i = 0; i < 300 && find(fight) == null; i++)
            run(0.1f);
        Assert.NotNull(find(fight));
    }

    /// <summary>Clicks the fight button whenever it shows, until it reads Close.</summary>
    void untilClose()
    {
        for (int i = 0; i < 20; i++)
        {
            untilFight();
            if (text(fight + "/Label") == "Close")
                return;
            host.execute("click " + fight);
        }
    }

    /// <summary>The North's river force and the artillery join the first infantry before the fort;
    /// the battle of the river is over, as no one can fire at the recon flight left there.</summary>
    void assaultTheFort()
    {
        foreach (string name in new[] { "Northland Armored Brigade", "2nd Northland Infantry", "General North", "1st Northland Infantry", "Northland Field Artillery" })
            unit(name).region = region("Old Fort");
        toBattle();
    }

    [Fact]
    public void TheArtilleryAssaultsTheFortAloneAndIsEliminatedThenTheGameGoesOn()
    {
        SystemUtil.seedRandom(1);
        unit("Southia Forward Patrol").region = region("Southern Plains");
        unit("Northland Field Artillery").region = region("Old Fort");
        toBattle();

        // The river first: its units laid out by role, then nothing can fire.
        Assert.Equal("Battle of River Crossing", text(window + "HUD/Title"));
        Assert.Equal("North", text(window + "Left/SideName"));
        Assert.Equal(2, units("Left/CombatA"));
        Assert.NotNull(find(window + "Left/Leader/General North"));
        Assert.NotNull(find(window + "Right/Plane/Southia Recon Flight"));
        Assert.Equal("+1", text(window + "Left/VirtualSupport/Count"));
        untilFight();
        Assert.Equal("No fight", text(window + "PhaseTitle/Title"));
        Assert.Equal("Close", text(fight + "/Label"));
        host.execute("click " + fight);

        Assert.Equal("Assault on Old Fort Citadel", text(window + "HUD/Title"));
        Assert.Equal("From Green Hills, on Hills", text(window + "HUD/Geo"));
        Assert.Equal(1, units("Left/HQ"));
        untilFight();
        Assert.Equal("Fight", text(fight + "/Label"));
        host.execute("click " + fight);
        untilFight();
        string log = text(window + "Log/Text");
        Assert.Contains("Northland Field Artillery hits: die 2 under 3, 1 step(s)", log);
        Assert.Contains("Art <color=#FF0000FF>ELIMINATED</color>", log);
        Assert.EndsWith("== End of the battle ==", log);
        Assert.Equal("Victory : South", text(window + "PhaseTitle/Title"));
        Assert.True(unit("Northland Field Artillery").IsDead);
        Assert.Equal(1, unit("1st Southia Infantry").StepsCurrent);
        host.execute("click " + window + "Left/Dead/Pile(Clone)");
        Assert.Equal("Northland Field Artillery", text(window + "StackViewer/List"));

        host.execute("click " + fight);
        Assert.Null(find("BattleCanvas"));
        Assert.Equal(GamePhaseType.AerialBackMovement, GM.phases.currentPhaseType);
        Assert.Equal(BattleRole.Defender, MonoSingleton<StatisticManager>.Instance.statisticBattle(1, GM.currentPlayer, DomainType.Land).Last().winner);
    }

    [Fact]
    public void ASixthCombatUnitTakesTheSecondRowAndWithBothRowsFullTheFirstGetsTheNext()
    {
        toBattle();
        for (int i = 0; i < 3; i++)
            host.execute("click " + window + "Test/CombatPlayer");
        Assert.Equal((5, 0), (units("Left/CombatA"), units("Left/CombatB")));
        host.execute("click " + window + "Test/CombatPlayer");
        Assert.Equal((5, 1), (units("Left/CombatA"), units("Left/CombatB")));
        for (int i = 0; i < 5; i++)
            host.execute("click " + window + "Test/CombatPlayer");
        Assert.Equal((6, 5), (units("Left/CombatA"), units("Left/CombatB")));
        host.execute("click " + window + "Test/CombatPlayer");
        Assert.Equal((6, 6), (units("Left/CombatA"), units("Left/CombatB")));

        // Each row lays its units out one under the other.
        run(1f);
        Assert.Equal(6, find(window + "Left/CombatA").transform.Cast<Transform>().Select(t => t.localPosition.y).Distinct().Count());
    }

    [Fact]
    public void TheAutomaticRollComesAfterThePauseAClickCancelsItAndAnInfinitePauseTurnsItOff()
    {
        SystemUtil.seedRandom(1);
        assaultTheFort();
        untilFight();
        // The barrage rolls by itself once the pause is over.
        Assert.True(battle.IsInvoking("launchDice"));
        battle.SetPauseDuration(1f);
        run(1.1f);
        Assert.Null(find(fight));
        Assert.Contains("Northland Field Artillery", text(window + "Log/Text"));

        // The first assault rolls at the click and not again after the pause.
        untilFight();
        Assert.True(battle.IsInvoking("launchDice"));
        host.execute("click " + fight);
        Assert.False(battle.IsInvoking("launchDice"));
        run(0.9f);
        Assert.Equal(1, text(window + "Log/Text").Split('\n').Count(l => l.Contains("Assault (1/2)")));

        untilFight();
        battle.SetPauseDuration(float.MaxValue);
        Assert.False(battle.IsInvoking("launchDice"));
        string log = text(window + "Log/Text");
        run(10f);
        Assert.Equal(log, text(window + "Log/Text"));
        Assert.NotNull(find(fight));
    }

    [Fact]
    public void AnAttackerThatRetreatsRollsNoMoreAndTheBattleEnds()
    {
        SystemUtil.seedRandom(1);
        assaultTheFort();
        untilFight();
        host.execute("click " + fight);
        untilFight();
        host.execute("click " + window + "Left/Retreat");
        Assert.Null(find(fight));
        Assert.False(battle.IsInvoking("launchDice"));
        untilFight();
        Assert.Equal("Retreat", text(window + "PhaseTitle/Title"));
        Assert.Equal("Close", text(fight + "/Label"));
        Assert.EndsWith("retreats ==\n== End of the battle ==", text(window + "Log/Text"));
    }

    [Fact]
    public void TheAttackerWinsTheFortAndItsRegionStaysTheSouthsUntilThePhaseIsOver()
    {
        SystemUtil.seedRandom(1);
        assaultTheFort();
        untilClose();
        Assert.Equal("Victory : North", text(window + "PhaseTitle/Title"));
        Assert.Equal("South", region("Old Fort").nationSide.name);
    }

    [Fact]
    public void AShooterWithNoViewFiresAndTheBattleGoesOn()
    {
        SystemUtil.seedRandom(1);
        // The cruiser fights at the river (at the recon flight) but has no place on the screen.
        unit("Northland Cruiser").region = region("River Crossing");
        toBattle();
        untilClose();
        Assert.Contains("== End of the battle ==", text(window + "Log/Text"));
    }
}
