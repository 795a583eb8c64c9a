/*
 * Defines battle round templates (BattleRoundType) and the per-battle rounds they produce
 * (BattleRound). A template is filled by fromDictionary and then passed to updateIdModels, which
 * swaps the id-only NationSide and Terrain objects for the scenario's models. getNextInstance
 * reads the BattleController's battlefield stacks and decides which roles may shoot, which units
 * shoot, which units can be hit, and whether the round is executable. Each template counts the
 * instances it has produced, capping them at maxConsecutiveExecutions until resetExecutions clears
 * the count.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One concrete round of a battle, built by BattleRoundType.getNextInstance. shootingRoles is a
/// flag set, and each side's shooters are paired with the opposing side's targets.
/// </summary>
public class BattleRound
{
    public BattleRoundType type;

    public BattleRole shootingRoles;

    public UnitStack                  attackerShooters;
    public UnitStack                  defenderShooters;
    public UnitStack                  attackerTargets;
    public UnitStack                  defenderTargets;

    public int number;

    public bool isMain;
    public bool isLast;

    /// <summary>
    /// Yields null when attackerShooters is null, otherwise the stack minus units ignored for
    /// battle.
    /// </summary>
    public UnitStack attackerActualShooters
    {
        get { return attackerShooters?.withoutIgnoredForBattle(); }
    }

    public UnitStack defenderActualShooters
    {
        get { return defenderShooters?.withoutIgnoredForBattle(); }
    }

    public bool shotsDone;
    public bool cardsDone;

	/// <summary>
	/// Stays true unless getNextInstance finds a cards-only round with no card play, or a battle
	/// domain or terrain outside the template's filters.
	/// </summary>
	public bool executable = true;

	/// <summary>
	/// All four stacks start empty rather than null, so getNextInstance can call count and
	/// removeAll on a role's stacks even when that role never gets to shoot.
	/// </summary>
	public BattleRound()
	{
		attackerShooters = new UnitStack();
		attackerTargets = new UnitStack();
		defenderShooters = new UnitStack();
		defenderTargets = new UnitStack();
	}

	/// <summary>
	/// Matches the role exactly, so BattleRole.None or any combined flag value such as Both returns
	/// null instead of a stack.
	/// </summary>
	public UnitStack shooters(BattleRole role)
	{
		if (role == BattleRole.Attacker) return attackerShooters;
		if (role == BattleRole.Defender) return defenderShooters;
		return null;
	}

	/// <summary>
	/// Same exact matching as shooters: anything other than Attacker or Defender alone gives null.
	/// </summary>
	public UnitStack targets(BattleRole role)
	{
		if (role == BattleRole.Attacker) return attackerTargets;
		if (role == BattleRole.Defender) return defenderTargets;
		return null;
	}
}

public class BattleRoundType : CoreModel
{
	public string description { get; protected set; }
	public string actionLabel { get; protected set; }

	public const string defautActionLabelLocaKey = "Battle_Fight_Button";

	public List<NationSide>               shootingSidesFilter { get; protected set; }
	public BattleRole                     shootingRoles       { get; protected set; }
	/// <summary>
	/// Null means the round may run in any battle domain; otherwise bc.domain must be in the list
	/// or the instance is not executable.
	/// </summary>
	public List<DomainType>               domainsFilter;
	public List<Terrain>                  terrainsFilter      { get; protected set; }
	/// <summary>
	/// With the default of 0, getNextInstance returns null for every call unless ignoreExecutions
	/// is true.
	/// </summary>
	public int                            maxConsecutiveExecutions  { get; protected set; }
	/// <summary>
	/// Number of instances created since the last resetExecutions; it is also used as the 1-based
	/// BattleRound.number.
	/// </summary>
	protected int                         consecutiveExecutions;

	public UnitStack     allowedShooters    { get; protected set; }
	public UnitStack     possibleTargets      { get; protected set; }
	public BattleRole    allowedRetreat       { get; protected set; }
	public BattleRole    allowedCardPlay      { get; protected set; }
	public List<ModificatorEffectType> appliedModifiers { get; protected set; }

	public bool                 affectBattleMorale     { get; protected set; }
	public bool                 cardsOnly              { get; protected set; }
    public List<DomainType>     mainRoundForDomains    { get; protected set; }
	/// <summary>
	/// Filters shooters by their combat domains and targets by their move domains, keeping a unit
	/// if it shares at least one domain with this list.
	/// </summary>
	public List<DomainType>     shootDomainsFilter;

    public int battleFatigueAttacker { get; protected set; }
	public int battleFatigueDefender { get; protected set; }
	public int battleFatigueShooter  { get; protected set; }
	public int battleFatigueTarget   { get; protected set; }

	public BattleRoundType(Guid id) : base(id)
	{
		affectBattleMorale      = false;
		allowedCardPlay         = BattleRole.None;
		allowedRetreat          = BattleRole.None;
		allowedShooters         = null;
		appliedModifiers        = null;
		battleFatigueAttacker   = 0;
		battleFatigueDefender   = 0;
		battleFatigueShooter    = 0;
		battleFatigueTarget     = 0;
		cardsOnly               = false;
		description             = string.Empty;
		actionLabel             = defautActionLabelLocaKey;
		domainsFilter           = null;
		mainRoundForDomains     = null;
		maxConsecutiveExecutions               = 0;
		name                    = "BattleRoundType";
		possibleTargets         = null;
		shootDomainsFilter		= null;
		shootingRoles           = BattleRole.None;
		shootingSidesFilter     = null;
		terrainsFilter          = null;
		consecutiveExecutions   = 0;
	}

	public BattleRoundType() : this(Guid.NewGuid()) { }

	/// <summary>
	/// Air round template: shooters are the controller's units with Air combat domain, targets are
	/// those with Air move domain, both roles may shoot, and one execution is allowed per reset.
	/// </summary>
	public static BattleRoundType  NewAirBattleRoundType(UnitController uc)
	{
        return new BattleRoundType() {
			allowedShooters           = uc.ToStack.withCombatDomain(DomainType.Air, true),
            domainsFilter             = new List<DomainType> { DomainType.Air },
            mainRoundForDomains       = new List<DomainType> { DomainType.Air },
            maxConsecutiveExecutions                 = 1,
			name                      = "AirBattleRoundType",
			possibleTargets           = uc.ToStack.withMoveDomain(DomainType.Air),
			shootDomainsFilter		  = new List<DomainType> { DomainType.Air },
			shootingRoles             = BattleRole.Both,
		};
	}

	public void resetExecutions()
	{
		consecutiveExecutions = 0;
	}

	/// <summary>
	/// Goes negative when ignoreExecutions pushed the counter past the cap, e.g. max 1 with two
	/// ignored calls gives 1 - 2 = -1.
	/// </summary>
	public int remainingExecutions
	{
		get { return (maxConsecutiveExecutions - consecutiveExecutions); }
	}

	public bool  maxExecutionsReached
	{
		get { return (consecutiveExecutions >= maxConsecutiveExecutions); }
	}

	/// <summary>
	/// Returns null when bc is null or the cap is reached. Otherwise it uses up one execution, even
	/// if the resulting round turns out not executable.
	/// </summary>
	public BattleRound getNextInstance(BattleController bc, bool ignoreExecutions)
	{
		if (bc == null) return null;
        if (!ignoreExecutions && consecutiveExecutions >= maxConsecutiveExecutions) return null;
		consecutiveExecutions++;
		BattleRound br = new BattleRound();
		br.type = this;
		br.number = consecutiveExecutions;
		br.executable = true;
		// Outside card-only rounds, shooting roles are narrowed step by step: the side filter,
		// then the shooter sets, then the target sets. A role survives only if it has both
		// shooters and something to hit.
		if (!cardsOnly)
		{
			// A role is OR-ed in only when the template allows it and that side's nationSide is in
			// the filter. Without a filter, the template roles are copied as they are.
			if (shootingSidesFilter != null)
			{
				if ((shootingRoles & BattleRole.Attacker) != BattleRole.None && shootingSidesFilter.Contains(bc.attacker.nationSide))
					br.shootingRoles |= BattleRole.Attacker;
				if ((shootingRoles & BattleRole.Defender) != BattleRole.None && shootingSidesFilter.Contains(bc.defender.nationSide))
					br.shootingRoles |= BattleRole.Defender;
			} else {
				br.shootingRoles = shootingRoles;
			}
            // A configured shooter set is intersected with each side's battlefield units;
            // otherwise every combat-category unit on the battlefield can shoot.
            if (allowedShooters != null)
			{
				if ((br.shootingRoles & BattleRole.Attacker) != BattleRole.None)
                {
                    br.attackerShooters = allowedShooters.commonUnits(bc.attackerUnitsOnBattlefield, false);
                }
				if ((br.shootingRoles & BattleRole.Defender) != BattleRole.None)
                {
                    br.defenderShooters = allowedShooters.commonUnits(bc.defenderUnitsOnBattlefield, false);
                }
            } else {
				if ((br.shootingRoles & BattleRole.Attacker) != BattleRole.None)
                {
                    br.attackerShooters = bc.attackerUnitsOnBattlefield.withCategory(UnitCategoryType.Combat);
                }
				if ((br.shootingRoles & BattleRole.Defender) != BattleRole.None)
                {
                    br.defenderShooters = bc.defenderUnitsOnBattlefield.withCategory(UnitCategoryType.Combat);
                }
			}

            // Applied to both stacks regardless of role; a role that was not selected still holds
            // the constructor's empty stack, so this is harmless.
            if (ListUtil.isNotEmpty(shootDomainsFilter))
            {
                br.attackerShooters.removeAll(u => !ListUtil.haveCommonElements(u.CombatDomains(), shootDomainsFilter));
                br.defenderShooters.removeAll(u => !ListUtil.haveCommonElements(u.CombatDomains(), shootDomainsFilter));
            }
			if (br.attackerShooters.count == 0) // Note: Do not use the stackIsNull method (the stack can be not null/empty and still not have any real unit - when they are all ignored or have 0 combat factor)
            {
                // A role with no remaining shooter is dropped here, so the target section below
                // only fills targets for sides that can actually be shot at.
                br.shootingRoles &= ~BattleRole.Attacker;
            }
			if (br.defenderShooters.count == 0)
            {
                br.shootingRoles &= ~BattleRole.Defender;
            }

			// Crossed roles: attackerTargets are the attacker's units hit by a shooting defender,
			// so they are filled only when Defender is still set, and the same applies the other
			// way round.
			if (possibleTargets != null)
            {
                if ((br.shootingRoles & BattleRole.Defender) != BattleRole.None)
                {
                    br.attackerTargets = possibleTargets.commonUnits(bc.attackerUnitsOnBattlefield.withCategory(UnitCategoryType.Combat).canBeHitUnits(), false);
                }
				if ((br.shootingRoles & BattleRole.Attacker) != BattleRole.None)
                {
                    br.defenderTargets = possibleTargets.commonUnits(bc.defenderUnitsOnBattlefield.withCategory(UnitCategoryType.Combat).canBeHitUnits(), false);
                }
            } else {
                if ((br.shootingRoles & BattleRole.Defender) != BattleRole.None)
                {
                    br.attackerTargets = bc.attackerUnitsOnBattlefield.withCategory(UnitCategoryType.Combat).canBeHitUnits();
                 }
				if ((br.shootingRoles & BattleRole.Attacker) != BattleRole.None)
                {
                    br.defenderTargets = bc.defenderUnitsOnBattlefield.withCategory(UnitCategoryType.Combat).canBeHitUnits();
                }
            }

            // Targets are tested on move domains, unlike shooters above, e.g. a unit moving in Air
            // can be hit by an Air-only round even if it cannot fight there.
            if (ListUtil.isNotEmpty(shootDomainsFilter))
            {
                br.attackerTargets.removeAll(u => !ListUtil.haveCommonElements(u.MoveDomains(), shootDomainsFilter));
                br.defenderTargets.removeAll(u => !ListUtil.haveCommonElements(u.MoveDomains(), shootDomainsFilter));
            }
			// With no attacker targets the defender has nothing to shoot at, and vice versa.
			// shootingRoles may end with no flags while executable stays true.
			if (br.attackerTargets.count == 0) // Note: Do not use the stackIsNull method (the stack can be not null/empty and still not have any real unit - when they are all ignored or have 0 combat factor)
            {
                br.shootingRoles &= ~BattleRole.Defender;
            }
			if (br.defenderTargets.count == 0)
            {
                br.shootingRoles &= ~BattleRole.Attacker;
            }
        } else if (allowedCardPlay == BattleRole.None) {
			br.executable = false;
		}

		// These checks run for every instance, card-only or not, and override the earlier
		// executable value.
		if (domainsFilter != null && !domainsFilter.Contains(bc.domain)) br.executable = false;
		if (terrainsFilter != null && !terrainsFilter.Contains(bc.terrain)) br.executable = false;

		return br;
	}

	/// <summary>
	/// Returns false only if the base parse fails. Missing keys keep the current values, list
	/// entries that fail Enum.TryParse are skipped, and unit set ids are expanded before each id
	/// becomes a Unit in a new stack.
	/// </summary>
	public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
	{
		if (!base.fromDictionary(parser, fromSave)) return false;
		affectBattleMorale        = ParserUtil.GetBoolean(parser, "affectBattleMorale", affectBattleMorale);
		// An absent key gives an empty string, with BattleRole.None passed as the fallback.
		allowedCardPlay           = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "allowedCardPlay", ""), BattleRole.None);
		allowedRetreat            = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "allowedRetreat", ""), BattleRole.None);
		cardsOnly                 = ParserUtil.GetBoolean(parser, "cardsOnly", cardsOnly);
		// The expanded unit set list decides whether allowedShooters is replaced; if it comes back
		// empty, the previous stack (null by default) remains.
		List<Guid> unitSets = ParserUtil.GetGuidList(parser, "allowedShooters", null);
		unitSets = GM.sc.UnitSets.expand(unitSets);
		if (!ListUtil.isNullOrEmpty(unitSets))
		{
			allowedShooters = new UnitStack();
			int c = unitSets.Count;
			for (int i = 0; i < c; i++)
			{
				allowedShooters.addUnit(new Unit(unitSets[i]));
			}
		}
		// Kept only when the key lists at least one entry; unparseable names are dropped, so the
		// list can end up empty but not null.
		List<string> modifiers = ParserUtil.GetStringList(parser, "modifiers", null);
		if (!ListUtil.isNullOrEmpty(modifiers)) 
		{ 
			int c = modifiers.Count;
			appliedModifiers = new List<ModificatorEffectType>();
			for (int i = 0; i < c; i++) 
			{ 
				ModificatorEffectType modifier;
				if (Enum.TryParse(modifiers[i], out modifier))
				{
					appliedModifiers.Add(modifier);
				}
			}
		}
		description               = ParserUtil.GetString(parser, "desc", description);
		actionLabel               = ParserUtil.GetString(parser, "action", actionLabel);
		battleFatigueAttacker     = ParserUtil.GetInt32(parser, "atkFatigue", battleFatigueAttacker);
		battleFatigueDefender     = ParserUtil.GetInt32(parser, "defFatigue", battleFatigueDefender);
		battleFatigueShooter      = ParserUtil.GetInt32(parser, "shooterFatigue", battleFatigueShooter);
		battleFatigueTarget       = ParserUtil.GetInt32(parser, "targetFatigue", battleFatigueTarget);
		maxConsecutiveExecutions  = ParserUtil.GetInt32(parser, "executions", maxConsecutiveExecutions);

		// Filter lists are rebuilt only when present, so an absent key leaves the filter null,
		// which allows every domain.
		List<string> domains = ParserUtil.GetStringList(parser, "domains", null);
		if (!ListUtil.isNullOrEmpty(domains))
		{
			int c = domains.Count;
			domainsFilter = new List<DomainType>();
			for (int i = 0; i < c; i++)
			{
				DomainType domain;
				if (Enum.TryParse(domains[i], out domain))
				{
					domainsFilter.Add(domain);
				}
			}
		}
        
        domains = ParserUtil.GetStringList(parser, "shootDomains", null);
		if (!ListUtil.isNullOrEmpty(domains))
		{
			int c = domains.Count;
			shootDomainsFilter = new List<DomainType>();
			for (int i = 0; i < c; i++)
			{
				DomainType domain;
				if (Enum.TryParse(domains[i], out domain))
				{
					shootDomainsFilter.Add(domain);
				}
			}
		}
		
		domains = ParserUtil.GetStringList(parser, "mainRoundForDomains", null);
		if (!ListUtil.isNullOrEmpty(domains))
		{
			int c = domains.Count;
			mainRoundForDomains = new List<DomainType>();
			for (int i = 0; i < c; i++)
			{
				DomainType domain;
				if (Enum.TryParse(domains[i], out domain))
				{
					mainRoundForDomains.Add(domain);
				}
			}
		}

		unitSets = ParserUtil.GetGuidList(parser, "possibleTargets", null);
		unitSets = GM.sc.UnitSets.expand(unitSets);
		if (!ListUtil.isNullOrEmpty(unitSets))
		{
			possibleTargets = new UnitStack();
			int c = unitSets.Count;
			for (int i = 0; i < c; i++)
			{
				possibleTargets.addUnit(new Unit(unitSets[i]));
			}
		}

		// Unlike the scalar keys above, the fallback here is BattleRole.None rather than the
		// current value.
		shootingRoles    = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "shootingRoles", ""), BattleRole.None);

		// Each side is built from its Guid alone; updateIdModels later replaces it with the
		// scenario's NationSides entry.
		List<Guid> sides = ParserUtil.GetGuidList(parser, "shootingSides", null);
		if (!ListUtil.isNullOrEmpty(sides))
		{
			shootingSidesFilter = new List<NationSide>();
			int c = sides.Count;
			for (int i = 0; i < c; i++)
			{
				shootingSidesFilter.Add(new NationSide(sides[i]));
			}
		}

		List<Guid> terrainIds = ParserUtil.GetGuidList(parser, "terrains", null);
		if (!ListUtil.isNullOrEmpty(terrainIds))
		{
			terrainsFilter = new List<Terrain>();
			int c = terrainIds.Count;
			for (int i = 0; i < c; i++)
			{
				terrainsFilter.Add(new Terrain(terrainIds[i]));
			}
		}
		return true;
	}

	/// <summary>
	/// Must run after fromDictionary. It replaces each filter entry with the scenario model of the
	/// same id and removes entries whose lookup yields null, then hands the unit stacks to their
	/// own updateIdModels.
	/// </summary>
	public void  updateIdModels(ScenarioController sc)
	{
		if (shootingSidesFilter != null)
		{
			for (int i = 0; i < shootingSidesFilter.Count; i++)
			{
				shootingSidesFilter[i] = sc.NationSides[shootingSidesFilter[i].id];
			}
			shootingSidesFilter.RemoveAll(e => e == null);
		}
		if (!Util.isNullOrEmpty(allowedShooters)) allowedShooters.updateIdModels(sc);
		if (!Util.isNullOrEmpty(possibleTargets)) possibleTargets.updateIdModels(sc);
		if (terrainsFilter != null)
		{
			for (int i = 0; i < terrainsFilter.Count; i++)
			{
				terrainsFilter[i] = sc.Terrains[terrainsFilter[i].id];
			}
			terrainsFilter.RemoveAll(e => e == null);
		}
	}
}
