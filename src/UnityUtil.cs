using DG.Tweening;

/// <summary>
/// Helpers over Unity and DOTween objects.
/// </summary>
public static class UnityUtil
{
    /// <summary>
    /// True for a tween that exists, has not been killed and has not completed.
    /// </summary>
    public static bool IsActiveAndPlaying(Tween tween)
    {
        return tween != null && tween.IsActive() && tween.IsPlaying();
    }
}
