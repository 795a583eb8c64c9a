using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A unit of a nation: where it is, its steps (strength), what it is, where it moves and how well
/// it fights in each domain.
/// </summary>
public class Unit : ModifiableModel
{
    public string ShortName { get; protected set; }
    public Nation Nation { get; set; }
    public Region region { get; set; }
    public UnitStatusType PoolStatus { get; set; }
    public UnitCategoryType Category { get; protected set; }
    public UnitRoleType Role { get; protected set; }
    public int StepsMax { get; protected set; }
    public int StepsCurrent { get; set; }
    public bool HasMoved { get; set; }
    public bool IsElite { get; protected set; }
    public LeaderRankType LeaderRank { get; protected set; }
    public bool IsAirInterceptor { get; protected set; }
    public bool HasRadar { get; protected set; }
    public bool IsStealth { get; protected set; }
    public bool HasElectronicWarfare { get; protected set; }

    /// <summary>
    /// Steps that each of its hits takes.
    /// </summary>
    public int DamagePerHit { get; protected set; }

    /// <summary>
    /// The unit is spent by its own attack (a missile): it takes its hits when it fires.
    /// </summary>
    public bool DestroyAfterAttack { get; protected set; }

    /// <summary>
    /// In panic the unit leaves the battlefield: it no longer fires and is hit only in pursuit.
    /// </summary>
    public bool IsPanicked { get; protected set; }

    /// <summary>
    /// Battle state: the unit takes no part in the current battle (see
    /// BattleController.updateIgnoredUnits).
    /// </summary>
    public bool IgnoredForBattle { get; set; }

    /// <summary>
    /// Battle state: the unit has fired in the current round.
    /// </summary>
    public bool HasShot { get; set; }

    /// <summary>
    /// Battle state: how many more times the unit may roll again after a miss of its current shot
    /// (elite units get one).
    /// </summary>
    public int TrialsCurrentShot { get; set; }

    protected int morale;

    /// <summary>
    /// The region the unit returns to (an aircraft's base).
    /// </summary>
    public Region origin { get; set; }

    /// <summary>
    /// The unit carrying this one, if it is aboard another.
    /// </summary>
    public Unit host { get; set; }

    /// <summary>
    /// A host the unit boards when that host moves, scheduled during movement.
    /// </summary>
    public Unit scheduledHost { get; set; }

    /// <summary>
    /// Fixed units (fortress guns) never move.
    /// </summary>
    public bool isFixed { get; protected set; }

    /// <summary>
    /// Hidden units are not shown to the other side and are never caught in battles.
    /// </summary>
    public bool Hidden { get; protected set; }

    public bool isBombing { get; set; }

    /// <summary>
    /// Region connections the unit may follow in one movement phase, before boosts.
    /// </summary>
    public int movementPoints { get; protected set; }

    /// <summary>
    /// Extra movement for this phase (a leader of its side in its region gives one).
    /// </summary>
    public int mpBoost { get; set; }

    public int movesLeft { get; set; }

    /// <summary>
    /// Domains the unit moves in; the first is its main one.
    /// </summary>
    protected List<DomainType> moveDomains = new List<DomainType>();

    /// <summary>
    /// Combat factor in each domain the unit can fight in.
    /// </summary>
    protected Dictionary<DomainType, int> combatFactors = new Dictionary<DomainType, int>();

    /// <summary>
    /// A unit holding only its id, as data refers to it before the scenario's units are resolved.
    /// </summary>
    public Unit(Guid id) : base(id)
    {
        ShortName = string.Empty;
        PoolStatus = UnitStatusType.On_Map;
        Category = UnitCategoryType.Combat;
        StepsMax = StepsCurrent = 1;
        DamagePerHit = 1;
        movementPoints = movesLeft = 1;
    }

    /// <summary>
    /// The unit may move again: all its movement points, with its boost or not.
    /// </summary>
    public void ResetMove(bool withBoost)
    {
        HasMoved = false;
        movesLeft = movementPoints + (withBoost ? mpBoost : 0);
    }

    /// <summary>
    /// The first projectile still aboard this launcher that moves in the domain, or null.
    /// </summary>
    public Unit NextProjectile(DomainType domain)
    {
        if (GM.units == null)
            return null;
        foreach (Unit u in GM.units.toArray)
        {
            if (u.host == this && u.Role == UnitRoleType.Missile && u.MainMoveDomain == domain && !u.IsDead)
                return u;
        }
        return null;
    }

    public bool IsDead
    {
        get { return PoolStatus == UnitStatusType.Dead || StepsCurrent <= 0; }
    }

    public DomainType MainMoveDomain
    {
        get { return moveDomains.Count > 0 ? moveDomains[0] : DomainType.None; }
    }

    public List<DomainType> MoveDomains()
    {
        return new List<DomainType>(moveDomains);
    }

    public bool HasMoveDomain(DomainType domain)
    {
        return moveDomains.Contains(domain);
    }

    /// <summary>
    /// Domains the unit has a combat factor in, even of 0.
    /// </summary>
    public List<DomainType> CombatDomains()
    {
        return new List<DomainType>(combatFactors.Keys);
    }

    public bool HasCombatDomain(DomainType domain)
    {
        return combatFactors.ContainsKey(domain);
    }

    public bool CanFightInDomain(DomainType domain)
    {
        return CombatFactor(domain, BattleRole.None) > 0;
    }

    public bool IsCategory(UnitCategoryType category)
    {
        return Category == category;
    }

    public bool IsLeader
    {
        get { return Category == UnitCategoryType.Leader; }
    }

    /// <summary>
    /// A leader commands the battles of the domains it moves in.
    /// </summary>
    public bool IsLeaderInDomain(DomainType domain)
    {
        return IsLeader && HasMoveDomain(domain);
    }

    /// <summary>
    /// A unit that fires at aircraft from the ground or the sea.
    /// </summary>
    public bool IsAntiAircraft
    {
        get { return HasCombatDomain(DomainType.Air) && !HasMoveDomain(DomainType.Air); }
    }

    /// <summary>
    /// The combat factor in the domain, never below 0. With modifiers, those that apply to this
    /// fire are added: battle-wide ones, dogfight ones when an aircraft fires at aircraft,
    /// anti-aircraft ones when a gun fires at aircraft, bombing ones when the attacker fires
    /// outside the air. A unit without a factor in the domain stays at 0.
    /// </summary>
    public int CombatFactor(DomainType domain, BattleRole role, bool withModifiers = false)
    {
        int cf;
        if (!combatFactors.TryGetValue(domain, out cf) || cf <= 0 || !withModifiers)
            return Math.Max(cf, 0);
        cf += modificators.Where(m => appliesToFire(m.effect, domain, role)).Sum(m => m.valueAsInt());
        return Math.Max(cf, 0);
    }

    private bool appliesToFire(ModificatorEffectType effect, DomainType domain, BattleRole role)
    {
        switch (effect)
        {
            case ModificatorEffectType.BattleCFModifier:
                return true;
            case ModificatorEffectType.DogfightCFModifier:
                return domain == DomainType.Air && HasMoveDomain(DomainType.Air);
            case ModificatorEffectType.AACFModifier:
                return domain == DomainType.Air && IsAntiAircraft;
            case ModificatorEffectType.BombingCFModifier:
                return domain != DomainType.Air && role == BattleRole.Attacker;
            default:
                return false;
        }
    }

    /// <summary>
    /// The unit's morale, never below 0; with modifiers, its morale modifiers are added.
    /// </summary>
    public int Morale(bool withModifiers)
    {
        return Math.Max(morale + (withModifiers ? ModificatorsWithEffect(ModificatorEffectType.MoraleModifier).total : 0), 0);
    }

    public ModificatorList ModificatorsWithEffect(ModificatorEffectType effect)
    {
        return modificators.withEffect(effect);
    }

    public void setOnPanic(bool panic)
    {
        IsPanicked = panic;
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["status"] = PoolStatus.ToString();
        dict["region"] = region == null ? null : region.id.ToString();
        dict["stepsCurrent"] = StepsCurrent;
        dict["hasMoved"] = HasMoved;
        dict["movesLeft"] = movesLeft;
        dict["origin"] = origin == null ? null : origin.id.ToString();
        dict["host"] = host == null ? null : host.id.ToString();
        dict["bombing"] = isBombing;
        dict["panicked"] = IsPanicked;
        return dict;
    }

    /// <summary>
    /// The nation and region are placeholders holding their ids until updateIdModels.
    /// </summary>
    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;

        PoolStatus = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "status"), PoolStatus);
        if (parser.ContainsKey("region"))
            region = Util.createModelFromDict<Region>(parser, "region");
        HasMoved = ParserUtil.GetBoolean(parser, "hasMoved", HasMoved);
        isBombing = ParserUtil.GetBoolean(parser, "bombing", isBombing);
        if (parser.ContainsKey("origin"))
            origin = Util.createModelFromDict<Region>(parser, "origin");
        if (parser.ContainsKey("host"))
            host = Util.createModelFromDict<Unit>(parser, "host");
        IsPanicked = ParserUtil.GetBoolean(parser, "panicked", IsPanicked);

        if (!fromSave)
        {
            ShortName = ParserUtil.GetString(parser, "shortName", ShortName);
            Guid nationId = ParserUtil.GetGuid(parser, "nation", Guid.Empty);
            if (nationId != Guid.Empty)
                Nation = new Nation(nationId);
            Category = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "category"), Category);
            Role = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "role"), Role);
            StepsMax = StepsCurrent = ParserUtil.GetInt32(parser, "steps", StepsMax);
            movementPoints = movesLeft = ParserUtil.GetInt32(parser, "moves", movementPoints);
            isFixed = ParserUtil.GetBoolean(parser, "fixed", isFixed);
            Hidden = ParserUtil.GetBoolean(parser, "hidden", Hidden);
            morale = ParserUtil.GetInt32(parser, "morale", morale);
            IsElite = ParserUtil.GetBoolean(parser, "elite", IsElite);
            LeaderRank = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "leaderRank"), LeaderRank);
            IsAirInterceptor = ParserUtil.GetBoolean(parser, "interceptor", IsAirInterceptor);
            HasRadar = ParserUtil.GetBoolean(parser, "radar", HasRadar);
            IsStealth = ParserUtil.GetBoolean(parser, "stealth", IsStealth);
            HasElectronicWarfare = ParserUtil.GetBoolean(parser, "electronicWarfare", HasElectronicWarfare);
            DamagePerHit = ParserUtil.GetInt32(parser, "damagePerHit", DamagePerHit);
            DestroyAfterAttack = ParserUtil.GetBoolean(parser, "destroyAfterAttack", DestroyAfterAttack);
            List<string> domains = ParserUtil.GetStringList(parser, "moveDomains");
            if (domains != null)
                moveDomains = domains.Select(d => EnumTypes.str2EnumType(d, DomainType.None)).Where(d => d != DomainType.None).ToList();
            Dictionary<string, object> factors = ParserUtil.GetGeneric<Dictionary<string, object>>(parser, "combat");
            if (factors != null)
            {
                combatFactors.Clear();
                foreach (KeyValuePair<string, object> f in factors)
                    combatFactors[EnumTypes.str2EnumType(f.Key, DomainType.None)] = ParserUtil.GetInt32(factors, f.Key);
            }
        }
        StepsCurrent = ParserUtil.GetInt32(parser, "stepsCurrent", StepsCurrent);
        movesLeft = ParserUtil.GetInt32(parser, "movesLeft", movesLeft);
        return true;
    }


    public void updateIdModels(ScenarioController sc)
    {
        if (Nation != null)
            Nation = sc.NationSides.nation(Nation.id);
        if (region != null)
            region = sc.Regions[region.id];
        // A unit without a base returns to where it starts.
        origin = origin == null ? region : sc.Regions[origin.id];
        if (host != null)
            host = sc.Units[host.id];
    }
}
