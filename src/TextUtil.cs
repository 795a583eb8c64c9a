using UnityEngine;

/// <summary>
/// String helpers for the UI: rich text colours and safe checks.
/// </summary>
public static class TextUtil
{
    public enum TextColorType
    {
        red,
        green,
        orange
    }

    public static bool isNullOrEmpty(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// The first count characters, or the whole text when it is shorter.
    /// </summary>
    public static string getFirstCharacters(string text, int count)
    {
        if (text == null)
            return string.Empty;
        return text.Length <= count ? text : text.Substring(0, count);
    }

    /// <summary>
    /// Wraps the text in a rich text colour tag, e.g. "&lt;color=#FF0000FF&gt;text&lt;/color&gt;".
    /// </summary>
    public static string toColor(string text, Color color)
    {
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>{4}</color>", toByte(color.r), toByte(color.g), toByte(color.b), toByte(color.a), text);
    }

    public static string toColor(string text, TextColorType type)
    {
        return toColor(text, colorOf(type));
    }

    public static Color colorOf(TextColorType type)
    {
        switch (type)
        {
            case TextColorType.red: return Color.red;
            case TextColorType.green: return Color.green;
            default: return new Color(1f, 0.5f, 0f);
        }
    }

    private static int toByte(float v)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(v) * 255);
    }
}

public static class StringExtensions
{
    public static bool isNullOrEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static bool isNotEmpty(this string text)
    {
        return !string.IsNullOrEmpty(text);
    }

    public static string toColor(this string text, Color color)
    {
        return TextUtil.toColor(text, color);
    }
}

public static class ColorExtensions
{
    /// <summary>
    /// The same colour with another alpha.
    /// </summary>
    public static Color toAlphaColor(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }
}
