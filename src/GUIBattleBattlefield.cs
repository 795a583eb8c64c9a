using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battlefield the battle screen lays the units on, over its background picture. The screen
/// writes its status texts only when it has one.
/// </summary>
public class GUIBattleBattlefield : MonoBehaviour
{
    public RawImage background;
}
