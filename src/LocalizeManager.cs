using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Holds the strings of the current language, read from StreamingAssets/Strings/&lt;language&gt;.json
/// (an object of key and text). The system language is used when the game ships its strings,
/// English otherwise.
/// </summary>
public class LocalizeManager
{
    private static LocalizeManager pInstance;
    public static LocalizeManager Instance
    {
        get
        {
            if (pInstance == null)
                pInstance = new LocalizeManager();
            return pInstance;
        }
    }

    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    public SystemLanguage currentLocale { get; private set; }

    public CultureInfo currentCulture
    {
        get { return currentLocale == SystemLanguage.French ? new CultureInfo("fr-FR") : new CultureInfo("en-US"); }
    }

    private LocalizeManager()
    {
        currentLocale = File.Exists(pathFor(Application.systemLanguage)) ? Application.systemLanguage : SystemLanguage.English;
        string path = pathFor(currentLocale);
        if (File.Exists(path))
            strings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
    }

    private static string pathFor(SystemLanguage language)
    {
        return Path.Combine(Application.streamingAssetsPath, "Strings", language + ".json");
    }

    /// <summary>
    /// The text of the key, or the key itself when the language has no text for it.
    /// </summary>
    public string str(string key)
    {
        string text;
        if (key != null && strings.TryGetValue(key, out text))
            return text;
        return key;
    }
}

/// <summary>
/// Shortcut to the localized strings.
/// </summary>
public static class L
{
    public static SystemLanguage currentLocale
    {
        get { return LocalizeManager.Instance.currentLocale; }
    }

    public static string str(string key)
    {
        return LocalizeManager.Instance.str(key);
    }
}
