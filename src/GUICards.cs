using System.Collections.Generic;
using CardsAnim;
using UnityEngine;

/// <summary>
/// The cards on the game scene's screen: the current player's hand over its background.
/// </summary>
public class GUICards : MonoBehaviour
{
    public CardsHand hand;
    public GameObject handBackground;

    /// <summary>
    /// Views of the cards that have just become active.
    /// </summary>
    public List<CardView> recentlyActiveCards = new List<CardView>();

    public void showPlayerHandBackground(bool show)
    {
        handBackground.SetActive(show);
    }

    public void foldPlayerHand()
    {
        hand.hideHand();
    }

    public void shakeRecentlyActiveCards()
    {
        shakeRecentlyActiveCards(null);
    }

    /// <summary>
    /// Shakes the cards that have just become active; the callback runs once, when the last
    /// shake ends, or at once when there is none.
    /// </summary>
    public void shakeRecentlyActiveCards(CommonDelegates.VoidDelegate callback)
    {
        int shaking = recentlyActiveCards.Count;
        if (shaking == 0)
        {
            if (callback != null)
                callback();
            return;
        }

        foreach (CardView card in recentlyActiveCards)
        {
            card.shake(() =>
            {
                shaking--;
                if (shaking == 0 && callback != null)
                    callback();
            });
        }
    }
}
