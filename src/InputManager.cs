using UnityEngine;

/// <summary>
/// Pointer position for the game's UI.
/// </summary>
public static class InputManager
{
    public static Vector3 mousePosition
    {
        get { return Input.mousePosition; }
    }
}
