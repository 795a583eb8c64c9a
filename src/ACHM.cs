using UnityEngine;

public enum AchievementStatType
{
    StatLeader1SDead,
    StatLeader2SDead,
    StatLeader3SDead,
    StatPursuitDone
}

/// <summary>
/// The achievements' counters, kept in the player's preferences under "Achievement_" and the
/// stat's name.
/// </summary>
public static class ACHM
{
    public static void add(AchievementStatType stat, int value)
    {
        string key = "Achievement_" + stat;
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key) + value);
        PlayerPrefs.Save();
    }
}
