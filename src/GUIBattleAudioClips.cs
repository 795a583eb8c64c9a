using System;
using UnityEngine;

/// <summary>
/// The battle screen's clips for the end of a battle, a rout, a pursuit and a leader's wound or
/// death; any may be left empty.
/// </summary>
[Serializable]
public class GUIBattleAudioClips
{
    public AudioClip sideWinsClip;
    public AudioClip sideLoosesClip;
    public AudioClip sideRoutedClip;
    public AudioClip pursuitClip;
    public AudioClip leaderKilledClip;
    public AudioClip leaderWoundedClip;
}
