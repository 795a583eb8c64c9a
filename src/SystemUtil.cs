using System.IO;
using UnityEngine;

/// <summary>
/// Device, file and random helpers.
/// </summary>
public static class SystemUtil
{
    /// <summary>
    /// Screens with a diagonal under this many inches count as small.
    /// </summary>
    public const float smallScreenDiagonalInches = 7f;

    private static System.Random rng = new System.Random();

    public static bool isOnMobileDevice
    {
        get { return Application.isMobilePlatform; }
    }

    public static float screenDiagonalInchSize
    {
        get
        {
            float dpi = Screen.dpi > 0 ? Screen.dpi : 96f;
            return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
        }
    }

    public static bool isSmallScreen
    {
        get { return screenDiagonalInchSize < smallScreenDiagonalInches; }
    }

    /// <summary>
    /// Both bounds are inclusive: randomRange(0, 6) may give 0 and 6.
    /// </summary>
    public static int randomRange(int min, int max)
    {
        if (max < min)
            return min;
        return rng.Next(min, max + 1);
    }

    /// <summary>
    /// Reseeds the dice, so that a run can be played again.
    /// </summary>
    public static void seedRandom(int seed)
    {
        rng = new System.Random(seed);
    }

    public static bool fileExists(string path)
    {
        return !string.IsNullOrEmpty(path) && File.Exists(path);
    }

    public static string combinePath(params string[] parts)
    {
        return Path.Combine(parts);
    }
}
