/// <summary>
/// In a battle, while in force, turns a shooter of the card's enemies against its own side at
/// each volley (see BattleController.updateFriendlyFires).
/// </summary>
public class FriendlyFireEffect : GameEventEffect
{
    public FriendlyFireEffect()
    {
        targetType = GameEventEffectTargetType.Unit;
    }

    /// <summary>
    /// Only during a battle.
    /// </summary>
    public override bool canBeApplied(ScenarioController sc, BattleController bc, GameEventEffectTargetType previousTargetType, bool laterTurn = false, bool forced = false)
    {
        return bc != null && base.canBeApplied(sc, bc, previousTargetType, laterTurn, forced);
    }
}
