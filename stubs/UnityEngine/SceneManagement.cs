// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): the host registers a builder
// for each scene name, since there are no scene files; loading runs the builder with Awake held
// back until the scene is made. Single loading destroys the other scenes' objects, but for those
// kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal readonly List<GameObject> roots = new List<GameObject>();

        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
        public GameObject[] GetRootGameObjects() => roots.ToArray();
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Scene> scenes = new List<Scene>();
        static Scene active;
        static Scene building;
        static Scene dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        /// <summary>Host: the builder makes the scene's objects, as its scene file would hold them.</summary>
        public static void register(string sceneName, Action build) { builders[sceneName] = build; }

        public static Scene GetSceneByName(string sceneName) => scenes.FirstOrDefault(s => s.name == sceneName);

        /// <summary>The loaded scenes, the objects kept by DontDestroyOnLoad last.</summary>
        public static IEnumerable<Scene> loadedScenes => dontDestroy == null ? scenes.ToList() : scenes.Append(dontDestroy).ToList();

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene s in scenes.ToList())
                    unload(s);
            }
            var scene = new Scene { name = sceneName };
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single || active == null)
                active = scene;
            Scene previous = building;
            building = scene;
            try
            {
                // The builder runs inside LoadScene, so the scene exists when the call returns.
                // Unity's LoadScene finishes loading on the next frame.
                Engine.build(build);
            }
            finally
            {
                building = previous;
            }
            scene.isLoaded = true;
            sceneLoaded?.Invoke(scene, mode);
        }

        /// <summary>
        /// The scene is gone before this returns, and the operation it gives is already done.
        /// Unity's unload finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (scene != null)
                unload(scene);
            return new AsyncOperation();
        }

        static void unload(Scene scene)
        {
            foreach (GameObject go in scene.roots.ToList())
                Engine.destroyNow(go);
            scene.isLoaded = false;
            scenes.Remove(scene);
            if (active == scene)
                active = scenes.LastOrDefault();
            sceneUnloaded?.Invoke(scene);
        }

        internal static void adopt(GameObject go, Scene scene = null)
        {
            scene = scene ?? building ?? active;
            if (scene == null)
            {
                // Objects made before any scene is loaded stay, like those kept by DontDestroyOnLoad.
                scene = dontDestroy = dontDestroy ?? new Scene { name = "DontDestroyOnLoad", isLoaded = true };
            }
            go.pScene = scene;
            scene.roots.Add(go);
        }

        internal static void release(GameObject go)
        {
            go.pScene?.roots.Remove(go);
            go.pScene = null;
        }

        internal static void moveToDontDestroy(GameObject root)
        {
            if (root.transform.parent != null)
                return;
            release(root);
            dontDestroy = dontDestroy ?? new Scene { name = "DontDestroyOnLoad", isLoaded = true };
            adopt(root, dontDestroy);
        }

        internal static IEnumerable<GameObject> allLoadedObjects()
        {
            foreach (Scene s in loadedScenes)
                foreach (GameObject root in s.roots.ToList())
                    foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                        yield return t.gameObject;
        }

        internal static void clear()
        {
            foreach (Scene s in loadedScenes.ToList())
                foreach (GameObject go in s.roots.ToList())
                    Engine.destroyNow(go);
            scenes.Clear();
            active = null;
            building = null;
            dontDestroy = null;
        }
    }
}
