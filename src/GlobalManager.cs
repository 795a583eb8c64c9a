using UnityEngine;

/// <summary>
/// Lives across scenes: opens the scenes and applies the display settings.
/// </summary>
public class GlobalManager : MonoSingleton<GlobalManager>
{
    public const string mainMenuSceneName = "MainMenu";
    public const string vSyncPrefsKey = "VSyncCount";

    public SceneLoader sceneLoader { get; private set; } = new SceneLoader();

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Applies the player's vertical sync setting, on by default.
    /// </summary>
    public void updateVSyncCount()
    {
        QualitySettings.vSyncCount = PlayerPrefs.GetInt(vSyncPrefsKey, 1);
    }

    public void showMainMenu()
    {
        sceneLoader.loadScene(mainMenuSceneName);
    }
}
