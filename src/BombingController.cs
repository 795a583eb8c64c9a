/*
 * Resolves a strategic bombing run as a one-sided BattleController battle, with only attacking
 * units firing. bombing() first gives each strategic bomber a temporary combat factor bonus tagged
 * with the AerialBombing phase. It then logs the setup and loops over the shooting units, rolling
 * a die for each one; a hit or critical hit damages the whole defender stack. It ends by removing
 * every AerialBombing-tagged modificator from the attackers and returning the battle statistics,
 * so the bonus is applied before the loop and removed after it.
 */
using UnityEngine;

public class BombingController : BattleController
{
	/// <summary>
	/// The constructor is private, so this is the way to get an instance. It returns false with a
	/// null out value for null arguments, the All or None domain, or a built controller lacking an
	/// attacker, a defender or attacker units.
	/// </summary>
	public static bool TryCreateBombingController(UnitStack attackers, UnitStack defenders, Region inRegion, DomainType inDomain, out BombingController outBc)
	{
		outBc = null;
		if (attackers == null || defenders == null || inRegion == null || inDomain == DomainType.All || inDomain == DomainType.None) return false;
		BombingController bc = new BombingController(attackers, defenders, inRegion, inDomain);
		if (bc.attacker == null || bc.defender == null || Util.isNullOrEmpty(bc.attackerUnits)) return false;
		outBc = bc;
		return true;
	}

	BombingController(UnitStack attackers, UnitStack defenders, Region region, DomainType domain) : base(attackers, defenders, region, domain, true, null)
	{

	}

	public StatisticBattle bombing()
	{
		updateBombingBonus();

		// In debug mode the log file is named after the region, domain and the two sides. The
		// defending label falls back to the region nation's name, then to "No Nation".
		if (SharedData.debugMode)
			logger = new FileLogger(PathGameData.PathToLogDir, string.Format("Bombing {0} - {1} - {2} VS {3}.txt", L.str(region.name), domain.ToString(), L.str(nationSide(BattleRole.Attacker).DisplayName), 
			L.str(region.nationSide == null ? region.nation == null ? "No Nation": region.nation.name : region.nationSide.DisplayName )));

		log(string.Format("\n *** BATTLE IN REGION {0} / DOMAIN {1} *** \n", L.str(region.name), domain.ToString()));
		log(string.Format("\n *** NATION {0} ({1}) *** \n", L.str(nationSide(BattleRole.Attacker).DisplayName), BattleRole.Attacker.ToString()));

		log(string.Format("\n --- BONUS --- \n"));
		// The bonus list may be null, in which case nothing is logged.
		int count = bonusList(BattleRole.Attacker) == null ? 0 : bonusList(BattleRole.Attacker).count;
		for (int i = 0; i < count; i++)
		{
			log(string.Format(" - {0} {1}\n", bonusList(BattleRole.Attacker)[i].description, bonusList(BattleRole.Attacker)[i].valueAsInt()));
		}

		log(string.Format("\n --- LEADER --- \n"));
		Unit leader = combatLeader(BattleRole.Attacker, false, true);
		if (leader != null)
		{
			log(string.Format("\t - Unit {0, -15} - FC {1, 2} ({2, 2}) - Moral {3, 2} ({4, 2}) - Can fight {5, -5} - Role {6, -15} - Category {7, -7} - Fighter {8, -5} - AA {9}", L.str(leader.name),
				leader.CombatFactor(DomainType.Air, BattleRole.Attacker, true),
				leader.CombatFactor(DomainType.Air, BattleRole.Attacker, false),
				leader.Morale(true),
				leader.Morale(false),
				leader.IsLeaderInDomain(domain),
				leader.Role.ToString(),
				leader.Category.ToString(),
				leader.IsAirInterceptor,
				leader.IsAntiAircraft));
		}

		log(string.Format("\n --- UNITS --- \n"));
		// Each unit's BombingCFModifier bonuses are listed right after its line, so the bonus
		// added by updateBombingBonus shows up here.
		UnitStack iUnits = combatUnits(BattleRole.Attacker, true, true);
		count = iUnits.count;
        for (int i = 0; i < count; i++)
        {
  			log(string.Format("\t {12, 2}.- Unit {0, -15} - Steps {10}/{11} - FC {1, 2} ({2, 2}) - Moral {3, 2} ({4, 2}) - Can fight {5, -5} - Role {6, -15} - Category {7, -7} - Fighter {8, -5} - AA {9}", L.str(iUnits[i].name),
                iUnits[i].CombatFactor(DomainType.Air, BattleRole.Attacker, true),
                iUnits[i].CombatFactor(DomainType.Air, BattleRole.Attacker, false),
                iUnits[i].Morale(true),
                iUnits[i].Morale(false),
                iUnits[i].CanFightInDomain(domain),
                iUnits[i].Role.ToString(),
                iUnits[i].Category.ToString(),
                iUnits[i].IsAirInterceptor,
                iUnits[i].IsAntiAircraft,
                iUnits[i].StepsCurrent,
                iUnits[i].StepsMax,
                i));
			//Log all bonus explicitly at this time so that they are listed where we want (managing this at the computation time is more difficult so we do a cheap log)
			ModificatorList bonuses = iUnits[i].ModificatorsWithEffect(ModificatorEffectType.BombingCFModifier);
			int bonusCount = bonuses.count;
			for (int j = 0; j < bonusCount; j++) 
			{
                log(string.Format("\t\t + Bonus {0}", bonuses[j].toString()));
			}
        }

		log(string.Format("\n *** PHASE ROUND BATTLE *** \n"));
		int dice = 0;
		AttackResultType attackResult = AttackResultType.None;
		// Taken once before the loop, so every hit is applied to the same defender stack as a
		// whole rather than to a chosen unit.
		UnitStack attackedUnits = combatUnits(BattleRole.Defender, true, true);
		// Each pass rolls for the current shooter, applies any hit, logs, then reports the shot
		// through onUnitFired. The loop ends once noMoreShootingUnit is true.
		while (!noMoreShootingUnit)
		{
			Unit currentUnit = currentShootingUnit();
			dice = SystemUtil.randomRange(0, GM.sc.DiceMaxValue);
			attackResult = attackResultForCurrentUnit(dice, 0);
			// Hit and CriticalHit have the same effect here: one HitStack call on the defender
			// stack.
			if (attackResult == AttackResultType.Hit || attackResult == AttackResultType.CriticalHit)
			{
				GM.units.HitStack(attackedUnits, UnitDamageCause.Combat, region.id);
			}
			// The logged combat factors use the Land domain and the current shooter's role, not
			// the Air domain used in the setup log.
			log(string.Format("\t {7, 2}.- Attacking Unit {0, -15} - Side {8, -8} - FC {1} ({2}) - Moral {3} ({4}) - Dice {5} - Result {6}",
			   L.str(currentShootingUnit().name),
			   currentUnit.CombatFactor(DomainType.Land, shootingUnitRole(), true),
			   currentUnit.CombatFactor(DomainType.Land, shootingUnitRole(), false),
			   currentUnit.Morale(true),
			   currentUnit.Morale(false),
			   dice,
			   attackResult.ToString(),
			   shootingUnitIndex,
			   shootingUnitRole().ToString()));
			onUnitFired(currentUnit, attackResult);
		}

        log(string.Format("\n *** PHASE END BATTLE *** \n"));
		removeBombingBonus();
		StatisticBattle stats = StatisticBattle.getBattleStatistics(this);
		closeLogFile();
		return stats;
	}

	/// <summary>
	/// Must run before the shooting loop so the bonus is in place for the dice results. Only units
	/// with the StrategicBomber role get it.
	/// </summary>
	public void updateBombingBonus()
	{
		UnitStack iUnits = combatUnits(BattleRole.Attacker, true, true);
		int count = Util.isNullOrEmpty(iUnits) ? 0 : iUnits.count;
		for (int i = 0; i < count; i++)
		{
			if (iUnits[i].Role == UnitRoleType.StrategicBomber)
			{
                // Bonus equals the unit's own Land combat factor (the call with false) plus one,
                // e.g. 3 becomes a bonus of 4.
                int BombingValue = iUnits[i].CombatFactor(DomainType.Land, BattleRole.Attacker, false) + 1;
                iUnits[i].AddModifier(new Modificator(ModificatorEffectType.BombingCFModifier, ModificatorType.Bonus, ModificatorDurationType.NextPhase, 
				L.str("Unit_Bombing_Bonus_Title"), BombingValue,  GamePhaseType.AerialBombing));
			}
		} 
	}

	/// <summary>
	/// Removes every modificator tagged with the AerialBombing phase from the attacking combat
	/// units, not only the bomber bonus added above.
	/// </summary>
	public void removeBombingBonus()
	{
		combatUnits(BattleRole.Attacker, true, true).removeModificators(GamePhaseType.AerialBombing, false);
	}
}
