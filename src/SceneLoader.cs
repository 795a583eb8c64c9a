using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Opens the game's scenes: loadScene replaces every scene, pushScene opens one over the others
/// and popScene closes the last one pushed.
/// </summary>
public class SceneLoader
{
    private readonly Stack<string> pushedScenes = new Stack<string>();

    public void loadScene(string sceneName)
    {
        pushedScenes.Clear();
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }

    public void pushScene(string sceneName)
    {
        pushedScenes.Push(sceneName);
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// The scene is open over the others: pushed and not popped yet.
    /// </summary>
    public bool isPushed(string sceneName)
    {
        return pushedScenes.Contains(sceneName);
    }

    public void popScene()
    {
        if (pushedScenes.Count > 0)
            SceneManager.UnloadSceneAsync(pushedScenes.Pop());
    }
}
