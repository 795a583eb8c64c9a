using System;

/// <summary>
/// Reads enum values from their names in the game's data.
/// </summary>
public static class EnumTypes
{
    /// <summary>
    /// The value named (case ignored; flags may be listed with commas), or the default value when
    /// the name is empty or unknown.
    /// </summary>
    public static T str2EnumType<T>(string name, T defaultValue) where T : struct
    {
        T value;
        if (!string.IsNullOrEmpty(name) && Enum.TryParse(name.Trim(), true, out value))
            return value;
        return defaultValue;
    }

    public static T str2EnumType<T>(string name) where T : struct
    {
        return str2EnumType(name, default(T));
    }
}

public static class EnumStringExtensions
{
    public static T str2EnumType<T>(this string name, T defaultValue) where T : struct
    {
        return EnumTypes.str2EnumType(name, defaultValue);
    }

    public static T str2EnumType<T>(this string name) where T : struct
    {
        return EnumTypes.str2EnumType<T>(name);
    }
}
