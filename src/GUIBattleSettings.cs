using UnityEngine;

/// <summary>
/// The battle screen's settings: the prefabs of its unit views and piles, and the pause before
/// the automatic roll, which the player's preferences may change (float.MaxValue: no automatic
/// roll).
/// </summary>
public class GUIBattleSettings : MonoBehaviour
{
    public const string pausePrefsKey = "BattlePause";

    public BattleUnitView unitViewPrefab;
    public GUIUnitStack unitStackPrefab;
    public float defaultPause = 5f;

    /// <summary>
    /// Called by the screen when it awakes, before any view is made.
    /// </summary>
    public void Init(GUIBattle battle)
    {
        BattleUnitView.prefab = unitViewPrefab;
        GUIUnitStack.prefab = unitStackPrefab;
        battle.SetPauseDuration(PlayerPrefs.GetFloat(pausePrefsKey, defaultPause));
    }
}
