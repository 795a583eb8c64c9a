/*
 * Loads the shipped scenario and checks that its cross references resolve, that a save round-trips
 * onto a freshly loaded copy, and that the core model keeps ids through copies and dictionaries.
 * It also checks that unknown ids are dropped, that players follow their order and that unit sets
 * expand into their units. Lookups by name use Single, so a missing or duplicated name fails the
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ScenarioTests : TestBase
{
    const string shipped = "Coastal Front";

    /// <summary>
    /// Each call reloads into the shared GM.sc, so a later call replaces whatever an earlier one
    /// held.
    /// </summary>
    static ScenarioController loadShipped()
    {
        PathGameData.Init(shipped);
        Assert.True(GM.sc.loadScenario());
        return GM.sc;
    }

    static Unit unit(ScenarioController sc, string name) => sc.Units.toArray.Single(u => u.name == name);

    static Region region(ScenarioController sc, string name) => sc.Regions.toArray.Single(r => r.name == name);

    [Fact]
    public void TheShippedScenarioLoadsWithItsReferencesResolved()
    {
        ScenarioController sc = loadShipped();
        Assert.Equal(shipped, sc.Current.name);
        Assert.Equal(new[] { "North", "South" }, sc.NationSides.toArray.Select(s => s.DisplayName));
        Assert.Equal(new[] { PlayerType.Human, PlayerType.Computer }, sc.Players.toArray.Select(p => p.playerType));
        // The current player at load plays the first side.
        Assert.Same(sc.NationSides.toArray[0], sc.Players.current.nationSide);

        Unit armor = unit(sc, "Northland Armored Brigade");
        Assert.Same(region(sc, "River Crossing"), armor.region);
        Assert.Same(sc.NationSides.toArray[0], armor.Side());
        Region fort = region(sc, "Old Fort");
        Assert.Equal("Hills", fort.terrain.name);
        Assert.Same(sc.NationSides.toArray[1], fort.nationSide);
        // Connections listed once go both ways.
        Assert.Contains(fort, region(sc, "Green Hills").connections);
        Assert.Contains(region(sc, "Green Hills"), fort.connections);
    }

    [Fact]
    public void ASaveRoundTripsTheStateOntoTheLoadedScenario()
    {
        ScenarioController sc = loadShipped();
        sc.Current.currentTurn = 3;
        sc.Players.setCurrent(sc.Players.toArray[1]);
        Unit armor = unit(sc, "Northland Armored Brigade");
        armor.region = region(sc, "Old Fort");
        armor.StepsCurrent = 1;
        armor.HasMoved = true;
        armor.AddModifier(new Modificator(ModificatorEffectType.JustWounded, ModificatorType.Malus, ModificatorDurationType.Permanent, "wounded", -1, true));
        unit(sc, "Southia Fighter Wing").PoolStatus = UnitStatusType.Dead;
        region(sc, "Old Fort").nation = sc.NationSides.nation(armor.Nation.id);

        // The state is saved before loadShipped runs again, because that call resets GM.sc;
        // fromDictionary with true then writes the save onto the loaded models.
        var save = throughJson(sc.toDictionary());
        ScenarioController loaded = loadShipped();
        Assert.True(loaded.fromDictionary(save, true));

        Assert.Equal(3, loaded.CurrentTurn);
        Assert.Equal("South Command", loaded.Players.current.name);
        Unit a = unit(loaded, "Northland Armored Brigade");
        Assert.Same(region(loaded, "Old Fort"), a.region);
        Assert.Equal(1, a.StepsCurrent);
        // StepsMax comes back as 3 although only StepsCurrent was changed.
        Assert.Equal(3, a.StepsMax);
        Assert.True(a.HasMoved);
        Assert.Equal(-1, a.GetModifiers().withEffect(ModificatorEffectType.JustWounded).total);
        Assert.True(unit(loaded, "Southia Fighter Wing").IsDead);
        // The region's nation was set to the armor's nation, so after loading it belongs to the
        // North side.
        Assert.Equal("North", region(loaded, "Old Fort").nationSide.name);
    }

    [Fact]
    public void ASaveOnlyUpdatesModelsThatExist()
    {
        ScenarioController sc = loadShipped();
        var save = sc.toDictionary();
        ((List<object>)save["units"]).Add(new Dictionary<string, object> { { "id", Guid.NewGuid().ToString() }, { "name", "Ghost" } });
        sc.fromDictionary(save, true);
        Assert.DoesNotContain(sc.Units.toArray, u => u.name == "Ghost");
        Assert.False(new ScenarioController().fromDictionary(save, true));
    }

    [Fact]
    public void CoreModelKeepsItsIdentityThroughCopiesAndDictionaries()
    {
        // A shallow copy is a new object with the same id; copying null gives null.
        var t = new Terrain(Guid.NewGuid()) { name = "Marsh" };
        Terrain copy = CoreModel.shallowCopy(t);
        Assert.NotSame(t, copy);
        Assert.Equal(t.id, copy.id);
        Assert.Null(CoreModel.shallowCopy<Terrain>(null));

        var other = new Terrain(Guid.Empty);
        Assert.False(other.hasValidID());
        // An object with an empty id takes the id from the dictionary and reports success; a
        // dictionary without an id yields Guid.Empty, and a null dictionary fails.
        Assert.True(other.fromDictionary(t.toDictionary(), false));
        Assert.Equal(t.id, other.id);
        // The base dictionary holds no name, so the name is kept.
        Assert.Equal(typeof(Terrain).ToString(), other.name);
        Assert.Equal(Guid.Empty, CoreModel.idFromDictionary(new Dictionary<string, object>()));
        Assert.False(other.fromDictionary(null, false));
    }

    [Fact]
    public void MissingKeysKeepTheValuesAndUnknownIdsAreDropped()
    {
        ScenarioController sc = loadShipped();
        Region fort = region(sc, "Old Fort");
        // Only the name is given, so domain and terrain keep their loaded values.
        fort.fromDictionary(new Dictionary<string, object> { { "name", "Old Fort" } }, false);
        Assert.Equal(DomainType.Land, fort.domain);
        Assert.NotNull(fort.terrain);

        // Of the two ids only the known one resolves, to the scenario's own instance; the unknown
        // one is dropped.
        var stack = new UnitStack(new[] { new Unit(unit(sc, "General South").id), new Unit(Guid.NewGuid()) });
        stack.updateIdModels(sc);
        Assert.Same(unit(sc, "General South"), stack.Single());
    }

    [Fact]
    public void PlayersPlayInTheirOrder()
    {
        ScenarioController sc = loadShipped();
        Player north = sc.Players.toArray[0], south = sc.Players.toArray[1];
        // Without wrapping, the last player has no next one; with wrap set, the turn goes back to
        // the first.
        Assert.Same(south, sc.nextPlayer(false));
        Assert.True(sc.playsBefore(north, south));
        Assert.False(sc.playsBefore(south, north));
        sc.Players.setCurrent(south);
        Assert.Null(sc.nextPlayer(false));
        Assert.Same(north, sc.nextPlayer(true));
        Assert.True(sc.isLocalHuman(north));
        Assert.False(sc.isLocalHuman(south));
        Assert.Same(north, sc.Players.with(north.nationSide));
    }

    [Fact]
    public void UnitSetsExpandIntoTheirUnits()
    {
        ScenarioController sc = loadShipped();
        // The first set expands to two units and the second to one, in that order; an id that is
        // not a set passes through at the end, and null gives null.
        Guid airWing = sc.UnitSets.toArray[0].id, fighters = sc.UnitSets.toArray[1].id;
        Guid loose = Guid.NewGuid();
        List<Guid> ids = sc.UnitSets.expand(new List<Guid> { airWing, fighters, loose });
        Assert.Equal(new[] { "Northland Fighter Wing", "Northland Bomber Group", "Southia Fighter Wing" },
            ids.Take(3).Select(id => sc.Units[id].name));
        Assert.Equal(loose, ids[3]);
        Assert.Null(sc.UnitSets.expand(null));
    }
}
