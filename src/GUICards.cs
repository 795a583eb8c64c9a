using UnityEngine;

/// <summary>
/// The cards on the game scene's screen.
/// </summary>
public class GUICards : MonoBehaviour
{
    /// <summary>
    /// Shakes the cards that have just become active.
    /// </summary>
    public void foldPlayerHand()
    {
    }

    public void shakeRecentlyActiveCards()
    {
    }
}
