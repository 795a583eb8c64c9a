using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What the battle screen asks of a battle besides its rounds and results: the cards the sides
/// play, friendly fire, the battle's modifiers, the damage cancelled before the losses are taken,
/// and what it shows of the sides.
/// </summary>
public partial class BattleController
{
    /// <summary>
    /// The sides whose combat leader a card has changed; the screen resets it once it has shown
    /// the new leaders.
    /// </summary>
    public BattleRole changedLeaderRole { get; set; }

    /// <summary>
    /// The combat factor modifiers of the sides' units when the screen saved them (in the first
    /// round), for the statistics.
    /// </summary>
    public ModificatorList statsCFModificators { get; } = new ModificatorList();

    private readonly Dictionary<BattleRole, Unit> leaders = new Dictionary<BattleRole, Unit>();
    private readonly Dictionary<Unit, GameEventEffect> friendlyFires = new Dictionary<Unit, GameEventEffect>();

    /// <summary>
    /// Both sides are played by people at this machine.
    /// </summary>
    public bool hotSeatBattle
    {
        get { return GM.sc.isLocalHuman(attacker) && GM.sc.isLocalHuman(defender); }
    }

    #region CARDS

    /// <summary>
    /// A card has been played and its effects applied: the round's card play is done, the units
    /// taking part are updated, and a side whose combat leader has changed is added to
    /// changedLeaderRole.
    /// </summary>
    public void onCardPlayed(Card card)
    {
        if (card == null)
            return;
        if (currentRound != null)
            currentRound.cardsDone = true;
        updateIgnoredUnits();
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            Unit leader = combatLeader(role);
            Unit before;
            leaders.TryGetValue(role, out before);
            if (leader != before)
            {
                leaders[role] = leader;
                changedLeaderRole |= role;
            }
        }
        log(string.Format("\t - Card {0} played", L.str(card.name)));
    }

    /// <summary>
    /// The card the computer plays for the side now: the playable card of its hand with the
    /// highest AI priority. None when it has none, or without a card bar to play it on.
    /// </summary>
    public Card getNextPlayedCardAI(GUICards guiCards, BattleRole role)
    {
        Player p = player(role);
        if (guiCards == null || p == null)
            return null;
        return p.cardsInHand.Where(c => c.isPlayable).OrderByDescending(c => c.aiPriority).FirstOrDefault();
    }

    /// <summary>
    /// The winner has cards it may play now (see CardController.updatePlayableCards).
    /// </summary>
    public bool winnerHasPursuitCards()
    {
        return winnerPlayer != null && winnerPlayer.hasPlayableCards;
    }

    public bool loserHasPursuitCards()
    {
        return looserPlayer != null && looserPlayer.hasPlayableCards;
    }

    #endregion

    #region FRIENDLY FIRE

    /// <summary>
    /// Deals the friendly fires of the shooters just set: each friendly fire effect in force turns
    /// one shooter of its card's enemies, the first not yet turned, against its own side.
    /// </summary>
    public void updateFriendlyFires()
    {
        friendlyFires.Clear();
        foreach (Card c in GM.cards.activeCards)
        {
            IEnumerable<GameEventEffect> effects = (c.mainEffects ?? new List<GameEventEffect>()).Concat(c.altEffects ?? new List<GameEventEffect>());
            foreach (GameEventEffect e in effects.Where(e => e is FriendlyFireEffect && e.active))
            {
                Unit u = pShootingUnits.FirstOrDefault(s => canFire(s) && !friendlyFires.ContainsKey(s) && s.Side() != c.side);
                if (u != null)
                    friendlyFires[u] = e;
            }
        }
    }

    /// <summary>
    /// The effect that turns the current shooter against its own side, null when none does.
    /// </summary>
    public GameEventEffect currentFriendlyFireEffect()
    {
        Unit u = currentShootingUnit();
        GameEventEffect e;
        return u != null && friendlyFires.TryGetValue(u, out e) ? e : null;
    }

    public bool currentIsFriendlyFire()
    {
        return currentFriendlyFireEffect() != null;
    }

    /// <summary>
    /// The current shooter's friendly fire is spent.
    /// </summary>
    public void removeCurrentFriendlyFire()
    {
        Unit u = currentShootingUnit();
        if (u != null)
            friendlyFires.Remove(u);
    }

    #endregion

    #region MODIFIERS

    /// <summary>
    /// The side's modifiers for this battle, as a copy; none for another role.
    /// </summary>
    public ModificatorList getModificators(BattleRole role)
    {
        return new ModificatorList(bonusList(role));
    }

    /// <summary>
    /// Every modifier of the battle, the attacker's first.
    /// </summary>
    public ModificatorList GetModifiers()
    {
        ModificatorList all = new ModificatorList(attackerBonus);
        all.add(defenderBonus);
        return all;
    }

    /// <summary>
    /// Takes the modifier off the battle's sides and their units (one that is not removable only
    /// when forced).
    /// </summary>
    public void RemoveModifier(Modificator mod, bool force = false)
    {
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            bonusList(role).remove(mod, force);
            foreach (Unit u in sideUnits(role))
                u.RemoveModifier(mod, force);
        }
    }

    /// <summary>
    /// The battle-phase modifiers that cards have given the nation sides join the battle: the
    /// side gets each new one, and so do its units taking part.
    /// </summary>
    public void updateSideModificators()
    {
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            NationSide ns = nationSide(role);
            if (ns == null)
                continue;
            foreach (Modificator m in ns.GetModifiers().Where(m => m.phase == GamePhaseType.Battle && !bonusList(role).Contains(m)))
                addModificator(m, role);
        }
    }

    /// <summary>
    /// Every unit taking part carries its side's modifiers and no other unit does: units that
    /// joined or left the battle since the modifiers were given follow them.
    /// </summary>
    public void updateBonus()
    {
        foreach (BattleRole role in sidesOf(BattleRole.Both))
        {
            foreach (Modificator m in bonusList(role))
            {
                foreach (Unit u in sideUnits(role))
                {
                    bool has = u.GetModifiers().Contains(m);
                    if (u.IgnoredForBattle && has)
                        u.RemoveModifier(m, true);
                    else if (!u.IgnoredForBattle && !has)
                        u.AddModifier(m);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the combat factor modifiers that the units taking part on the sides have now.
    /// </summary>
    public void statsSaveCFModificators(BattleRole roles)
    {
        ModificatorEffectType[] cf = { ModificatorEffectType.BattleCFModifier, ModificatorEffectType.DogfightCFModifier, ModificatorEffectType.AACFModifier, ModificatorEffectType.BombingCFModifier };
        foreach (BattleRole role in sidesOf(roles))
        {
            foreach (Modificator m in actualUnits(role).SelectMany(u => u.GetModifiers()).Where(m => cf.Contains(m.effect)))
            {
                if (!statsCFModificators.Contains(m))
                    statsCFModificators.add(m);
            }
        }
    }

    #endregion

    #region CANCELLED DAMAGE

    private int criticalHitsCount(BattleRole role)
    {
        return sidesOf(role).Sum(r => hitsOf(r, true));
    }

    /// <summary>
    /// The side has hits or critical hits waiting.
    /// </summary>
    public bool hasDeathPanic(BattleRole role)
    {
        return hasDeath(role) || criticalHitsCount(role) > 0;
    }

    /// <summary>
    /// Critical hits wait on the side and its combat leader will rally units they panic (see
    /// cancelPanics).
    /// </summary>
    public bool hasPanicToCancel(BattleRole role)
    {
        Unit leader = combatLeader(role);
        return criticalHitsCount(role) > 0 && leader != null && leader.LeaderRank != LeaderRankType.None;
    }

    /// <summary>
    /// An elite combat unit of the side that has not spent its second roll may spend it to take a
    /// hit off its side instead.
    /// </summary>
    private IEnumerable<Unit> eliteUnitsWithTrial(BattleRole role)
    {
        return sidesOf(role).SelectMany(r => combatUnits(r)).Where(u => u.IsElite && u.TrialsCurrentShot > 0);
    }

    /// <summary>
    /// Hits wait on the side and one of its elite units can still take one off.
    /// </summary>
    public bool hasStepLossesToCancel(BattleRole role)
    {
        return hasDeath(role) && eliteUnitsWithTrial(role).Any();
    }

    /// <summary>
    /// Each elite unit of the side (Attacker or Defender) that has kept its second roll spends it
    /// to take one hit off; returns the hits cancelled.
    /// </summary>
    public int cancelStepLosses(BattleRole role, CardController cards)
    {
        if (role != BattleRole.Attacker && role != BattleRole.Defender)
            return 0;
        int before = hitsOf(role, false);
        foreach (Unit u in eliteUnitsWithTrial(role).ToList())
        {
            if (hitsOf(role, false) == 0)
                break;
            u.TrialsCurrentShot--;
            hitsOf(role, false)--;
            log(string.Format("\t - Unit {0} cancels a hit", L.str(u.name)));
        }
        return before - hitsOf(role, false);
    }

    /// <summary>
    /// Hits that no unit fired, from a card or a cancelled pursuit: role is the side that deals
    /// them, and the other side takes them as if role had shot in the domain.
    /// </summary>
    public void addDummyStepLoss(BattleRole role, DomainType inDomain, string source, int count)
    {
        BattleRole target = LocalTypes.oppositeBattleRole(role);
        if (count <= 0 || (target != BattleRole.Attacker && target != BattleRole.Defender))
            return;
        hitsOf(target, false) += count;
        log(string.Format("\t - {0} hits by {1} ({2})", count, source, inDomain));
    }

    /// <summary>
    /// The effect that cancelled the pursuit through a BattleCancelPursuit modifier, Guid.Empty
    /// while none has; damage is the hits its modifier deals the loser instead.
    /// </summary>
    public Guid pursuitCancelled(out int damage)
    {
        Modificator m = GetModifiers().withEffect(ModificatorEffectType.BattleCancelPursuit).FirstOrDefault();
        damage = m == null ? 0 : Math.Max(m.valueAsInt(), 0);
        return m == null ? Guid.Empty : m.originObjectId;
    }

    #endregion

    #region SIDES ON SCREEN

    /// <summary>
    /// The side's artillery in the neighbouring regions: support shown beside its troops, which
    /// stays out of the battle.
    /// </summary>
    public int numVirtualArtilleryUnits(BattleRole role)
    {
        NationSide ns = nationSide(role);
        if (ns == null || region == null)
            return 0;
        return region.connections.Sum(r => r.units.withSide(ns).Count(u => u.Role == UnitRoleType.Artillery && !u.IsPanicked));
    }

    /// <summary>
    /// The neighbouring region the attack comes from: the first one of the attacker's side, null
    /// when none is.
    /// </summary>
    public Region getMainAttackerConnection()
    {
        NationSide ns = nationSide(BattleRole.Attacker);
        return ns == null || region == null ? null : region.connections.FirstOrDefault(r => r.nationSide == ns);
    }

    #endregion
}
