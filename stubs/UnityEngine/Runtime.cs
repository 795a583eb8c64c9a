// Stand-in for Unity's runtime services (UnityEngine): Time, Input, Screen, Application, Debug,
// PlayerPrefs kept in a file, Resources, QualitySettings, Camera, textures and audio clips as data,
// and the attributes the scripts carry. The host sets the input, the screen and the clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Any value is kept here, negative ones included, while Unity rejects a timeScale below
        /// zero.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => Engine.frameCount;

        /// <summary>
        /// The host's step is used whole, however long it is. Unity caps deltaTime at
        /// Time.maximumDeltaTime.
        /// </summary>
        internal static void advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            timeScale = 1f;
        }
    }

    /// <summary>The host writes the pointer and the keys; the scripts read them as Unity's Input.</summary>
    public static class Input
    {
        static bool keyPending;
        static readonly bool[] buttons = new bool[3];

        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Only pressKey sets this. In Unity, a mouse button going down makes anyKeyDown true as
        /// well.
        /// </summary>
        public static bool anyKeyDown { get; private set; }
        public static int touchCount { get; set; }

        public static bool GetMouseButton(int button) => buttons[button];

        /// <summary>Host: a key goes down on the next frame.</summary>
        public static void pressKey() { keyPending = true; }

        /// <summary>Host: holds or releases a mouse button.</summary>
        public static void setMouseButton(int button, bool down) { buttons[button] = down; }

        internal static void beginFrame()
        {
            anyKeyDown = keyPending;
            keyPending = false;
        }

        internal static void endFrame() { anyKeyDown = false; }

        internal static void reset()
        {
            keyPending = anyKeyDown = false;
            Array.Clear(buttons, 0, buttons.Length);
            touchCount = 0;
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        static Rect? pSafeArea;

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;

        /// <summary>The whole screen unless the host sets another area.</summary>
        public static Rect safeArea
        {
            get => pSafeArea ?? new Rect(0, 0, width, height);
            set => pSafeArea = value;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every message that Debug writes.</summary>
        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>The folder of the running program, which holds the shipped StreamingAssets.</summary>
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else a folder in the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-standin");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>The addresses opened, newest last; there is no browser to hand them to.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL " + url);
        }

        /// <summary>
        /// Listeners always get an empty stack trace here, where Unity passes the trace of the
        /// logging call.
        /// </summary>
        internal static void log(string message, LogType type) => logMessageReceived?.Invoke(message, string.Empty, type);
    }

    public static class Debug
    {
        /// <summary>Messages go to the error stream, so that standard output keeps the host's own.</summary>
        public static bool quiet { get; set; }

        static void write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (!quiet)
                Console.Error.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.log(text, type);
        }

        public static void Log(object message) => write(LogType.Log, message);
        /// <summary>
        /// The context object is dropped in all these overloads. In Unity it only marks the object
        /// in the Editor's console.
        /// </summary>
        public static void Log(object message, Object context) => write(LogType.Log, message);
        public static void LogWarning(object message) => write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => write(LogType.Warning, message);
        public static void LogError(object message) => write(LogType.Error, message);
        public static void LogError(object message, Object context) => write(LogType.Error, message);
        public static void LogException(Exception exception) => write(LogType.Exception, exception);
    }

    /// <summary>Kept in PlayerPrefs.json in the persistent data folder, written at each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string path => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> all
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static void set(string key, string value)
        {
            all[key] = value;
            Save();
        }

        public static void Save() => File.WriteAllText(path, JsonSerializer.Serialize(all));

        /// <summary>Stand-in: forgets what was read, so the file is read again (a new run).</summary>
        public static void reload() { values = null; }

        public static string GetString(string key, string defaultValue = "") => all.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => set(key, value);
        /// <summary>
        /// All values are kept as strings here, so GetInt also reads a number that was stored with
        /// SetString. Unity keeps each value's type and gives the default for a key of another
        /// type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => all.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => set(key, value.ToString());
        public static float GetFloat(string key, float defaultValue = 0) => all.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
    }

    public static class Resources
    {
        /// <summary>Nothing is held in memory apart from the objects themselves.</summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Image data: the size read from a PNG header.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes PNG or JPEG bytes; anything else is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 4)
                return false;
            bool png = data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpeg = data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpeg)
                return false;
            // A JPEG is accepted but leaves width and height as they were. Unity resizes the
            // texture to the image's size for JPEG as well as PNG.
            if (png)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
    }

    /// <summary>Sound data: a name and a length in seconds; nothing is played aloud.</summary>
    public class AudioClip : Object
    {
        public float length { get; set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency <= 0 ? 0 : (float)lengthSamples / frequency };
    }

    /// <summary>Holds a clip, its loop and volume; nothing is played aloud.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        public void Play() { }

        public void PlayOneShot(AudioClip oneShot) { }

        public void Stop() { }
    }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    /// <summary>An orthographic camera looking down +z, without rotation.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>
        /// When no enabled camera is tagged MainCamera, this falls back to any enabled camera.
        /// Unity's Camera.main gives null in that case.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"))
            ?? Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        float pixelsPerUnit => Screen.height / (2f * orthographicSize);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) * pixelsPerUnit + Screen.width / 2f, (p.y - c.y) * pixelsPerUnit + Screen.height / 2f, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - Screen.width / 2f) / pixelsPerUnit + c.x, (p.y - Screen.height / 2f) / pixelsPerUnit + c.y, p.z + c.z);
        }

        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), Vector3.forward);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
