using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The battle phase: the current side attacks in each region where its units meet another side's,
/// one battle after another, fought with the phase's round types. A battle between computer
/// players is resolved at once; one with a human side opens the battle screen, which passes the
/// phase on when it closes.
/// </summary>
public class PhaseBattle : Phase
{
    public const string battleSceneName = SharedData.guiPhaseScenePrefix + "PhaseBattle";

    protected readonly List<BattleRoundType> roundTypes = new List<BattleRoundType>();
    protected List<(Region region, DomainType domain)> battles = new List<(Region, DomainType)>();
    protected CommonDelegates.VoidDelegate onAllBattlesOver;

    /// <summary>
    /// The battle being fought.
    /// </summary>
    public BattleController battleCtlr { get; protected set; }

    public override void resetImpl(bool loading = false)
    {
        type = GamePhaseType.Battle;
        name = SharedData.phaseNames[type];
        showNextPhaseButton = false;
        battleCtlr = null;
    }

    public BattleRoundType getRoundType(Guid id)
    {
        return roundTypes.FirstOrDefault(r => r.id == id);
    }

    /// <summary>
    /// The round types in their order, for a battle of the domain: those whose domains filter
    /// allows it.
    /// </summary>
    public List<BattleRoundType> getRoundTypes(DomainType domain)
    {
        return roundTypes.Where(r => r.domainsFilter == null || r.domainsFilter.Contains(domain)).ToList();
    }

    public override bool canExecute(ScenarioController sController)
    {
        return base.canExecute(sController) && sController.Regions.toArray.Any(r => isBattleFor(r, sController.Players.current.nationSide));
    }

    /// <summary>
    /// The side's units meet another side's there.
    /// </summary>
    protected static bool isBattleFor(Region region, NationSide side)
    {
        return region.isInBattle && region.units.withSide(side).Any(u => !u.Hidden);
    }

    /// <summary>
    /// An air battle where both sides have aircraft, then the battle of the region's domain where
    /// both have other units; a region with only one of them still fights in its domain.
    /// </summary>
    protected static IEnumerable<(Region, DomainType)> battlesIn(Region region, NationSide side)
    {
        UnitStack here = new UnitStack(region.units.Where(u => !u.Hidden));
        bool airBattle = bothSides(here.Where(u => u.MainMoveDomain == DomainType.Air), side);
        bool surfaceBattle = bothSides(here.Where(u => u.MainMoveDomain != DomainType.Air), side);
        if (airBattle)
            yield return (region, DomainType.Air);
        if (surfaceBattle || !airBattle)
            yield return (region, region.domain);
    }

    private static bool bothSides(IEnumerable<Unit> units, NationSide side)
    {
        return units.Any(u => side.owns(u)) && units.Any(u => !side.owns(u));
    }

    public override bool execute(ScenarioController sController)
    {
        if (!base.execute(sController))
            return false;
        startBattles(sController);
        return true;
    }

    public override bool executeAI(ScenarioController sController, Map map)
    {
        if (!base.executeAI(sController, map))
            return false;
        startBattles(sController);
        return true;
    }

    protected void startBattles(ScenarioController sc)
    {
        NationSide side = sc.Players.current.nationSide;
        battles = sc.Regions.toArray.Where(r => isBattleFor(r, side)).SelectMany(r => battlesIn(r, side)).ToList();
        // The battle screen passes the phase on through onAutoPass: each pass ends a battle, and
        // the last one ends the phase.
        onAllBattlesOver = onAutoPass;
        onAutoPass = nextBattle;
        nextBattle();
    }

    protected void nextBattle()
    {
        // A computer's phase also passes on a timer (GameScene.passComputerPhase), which must not
        // end a battle still on screen.
        GlobalManager gm = MonoSingleton<GlobalManager>.Instance;
        if (gm != null && gm.sceneLoader.isPushed(battleSceneName))
            return;
        ScenarioController sc = GM.sc;
        if (battleCtlr != null)
        {
            sc.Regions.lastBattleRegion = battleCtlr.region;
            GM.gameScene?.map.viewFor(battleCtlr.region)?.updateUnitAnchorsView();
            // A battle fought on screen ends here: its statistics are kept and its modifiers go.
            if (!(battleCtlr is QuickBattleController))
            {
                StatisticBattle.getBattleStatistics(battleCtlr);
                battleCtlr.attackerUnits.removeModificators(GamePhaseType.Battle, true);
                battleCtlr.defenderUnits.removeModificators(GamePhaseType.Battle, true);
            }
            battleCtlr = null;
        }
        if (battles.Count == 0)
        {
            CommonDelegates.VoidDelegate pass = onAllBattlesOver;
            onAutoPass = pass;
            onAllBattlesOver = null;
            pass();
            return;
        }

        Region region = battles[0].region;
        DomainType domain = battles[0].domain;
        battles.RemoveAt(0);
        NationSide side = sc.Players.current.nationSide;
        UnitStack here = new UnitStack(region.units.Where(u => !u.Hidden));
        UnitStack attackers = here.withSide(side);
        UnitStack defenders = new UnitStack(here.Where(u => !side.owns(u)));
        Structure fortress = sc.Structures.toArray.FirstOrDefault(s => s.region == region && s.isFortress);
        sc.Regions.lastAssaultedFortress = fortress;

        Player defender = sc.Players.with(defenders.Side());
        if (defender == null || (sc.Players.current.isComputer && defender.isComputer))
        {
            QuickBattleController qbc;
            if (QuickBattleController.TryCreateQuickBattleController(attackers, defenders, region, domain, BattleRole.Defender, true, out qbc))
            {
                battleCtlr = qbc;
                qbc.quickBattle();
            }
            nextBattle();
            return;
        }

        battleCtlr = new BattleController(attackers, defenders, region, domain, false, getRoundTypes(domain), fortress);
        MonoSingleton<GlobalManager>.Instance.sceneLoader.pushScene(battleSceneName);
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        if (!fromSave)
        {
            foreach (Dictionary<string, object> d in ParserUtil.GetGeneric(parser, "roundTypes", new List<object>()).OfType<Dictionary<string, object>>())
            {
                BattleRoundType rt = new BattleRoundType(CoreModel.idFromDictionary(d));
                if (rt.fromDictionary(d, false))
                    roundTypes.Add(rt);
            }
        }
        return true;
    }

    public override void updateIdModels(ScenarioController sc)
    {
        base.updateIdModels(sc);
        foreach (BattleRoundType rt in roundTypes)
            rt.updateIdModels(sc);
    }
}
