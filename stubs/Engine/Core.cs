// Stand-in of Unity's static services: Time, Application, Debug, PlayerPrefs, Screen, SystemInfo, Resources
// and the scene manager. Settings come from environment variables (see the README). Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame advances time by this fixed step from the settings, whereas in Unity
        /// deltaTime is the measured length of the last frame.
        /// </summary>
        internal static float deltaTimeStep = Settings.Float("LAYESTA_FRAME_SECONDS", 1f / 60f);
        static double now;
        public static float time => (float)now;
        public static float deltaTime => deltaTimeStep;
        /// <summary>
        /// This is the same stepped game time as Time.time here, not the real clock time that Unity
        /// reports.
        /// </summary>
        public static float realtimeSinceStartup => (float)now;
        public static int frameCount { get; private set; }
        internal static void Advance() { frameCount++; now += deltaTimeStep; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static RuntimePlatform platform => (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Settings.String("LAYESTA_PLATFORM", "Android"));
        public static string persistentDataPath => Folder("LAYESTA_PERSISTENT_PATH", "persistent");
        public static string temporaryCachePath => Folder("LAYESTA_CACHE_PATH", "cache");
        public static string streamingAssetsPath => Folder("LAYESTA_STREAMING_ASSETS_PATH", "streaming");
        public static string version => Settings.String("LAYESTA_VERSION", "1.0.0");
        public static int targetFrameRate = -1;

        static readonly HashSet<string> made = new HashSet<string>();
        /// <summary>A folder the settings name, made on its first use (the paths are read every frame).</summary>
        internal static string Folder(string key, string name)
        {
            var path = Settings.String(key, Path.Combine(Settings.String("LAYESTA_HOME", Path.Combine(Path.GetTempPath(), "layesta")), name));
            if (made.Add(path)) Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }
        /// <summary>The stand-in opens nothing: it logs the URL.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// Here Quit only broadcasts OnApplicationQuit, while a built Unity player also shuts down.
        /// </summary>
        public static void Quit() => Player.Broadcast("OnApplicationQuit");
        static readonly int mainThread = Environment.CurrentManagedThreadId;
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            Console.Error.WriteLine("[" + type + "] " + condition);
            // Unity raises the event for messages logged on the main thread only.
            if (Environment.CurrentManagedThreadId == mainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Error);
        public static void LogException(Exception exception) =>
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        public static void Assert(bool condition) { if (!condition) Application.Log("Assertion failed", "", LogType.Assert); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
                }
                return values;
            }
        }
        /// <summary>
        /// Every Set writes the whole file to disk at once in this stub, whereas Unity keeps the
        /// changes in memory until Save or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is long l ? (int)l : Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && (v is double || v is float || v is long) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => width + " x " + height;
    }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        static int? w, h;
        public static int width => w ?? Settings.Int("LAYESTA_SCREEN_WIDTH", 1920);
        public static int height => h ?? Settings.Int("LAYESTA_SCREEN_HEIGHT", 1080);
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true, autorotateToPortrait, autorotateToPortraitUpsideDown;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        /// <summary>The safe area: LAYESTA_SAFE_AREA as "x,y,width,height" in the device's pixels, else the whole
        /// screen; given in the pixels of the resolution set now.</summary>
        public static Rect safeArea
        {
            get
            {
                var s = Settings.String("LAYESTA_SAFE_AREA", null);
                if (s == null) return new Rect(0, 0, width, height);
                var p = Array.ConvertAll(s.Split(','), x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture));
                float kx = (float)width / Settings.Int("LAYESTA_SCREEN_WIDTH", 1920), ky = (float)height / Settings.Int("LAYESTA_SCREEN_HEIGHT", 1080);
                return new Rect(p[0] * kx, p[1] * ky, p[2] * kx, p[3] * ky);
            }
        }
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }
    }

    public static class SystemInfo
    {
        public static string deviceModel => Settings.String("LAYESTA_DEVICE_MODEL", "Stand-in Device");
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is unloaded here, unlike Unity, which frees unused assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class Header : Attribute { public Header(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class Range : Attribute { public Range(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class Multiline : Attribute { public Multiline() { } public Multiline(int lines) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextArea : Attribute { public TextArea() { } public TextArea(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenu : Attribute { public string fileName, menuName; public int order; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; set; }
    }
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string active = "";
        static string pending;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Registers what loading a scene builds (the host's part: scenes are not assets here).</summary>
        public static void Register(string name, Action build) => builders[name] = build;
        public static Scene GetActiveScene() => new Scene { name = active };

        public static AsyncOperation LoadSceneAsync(string name)
        {
            if (!builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            pending = name;
            var op = new AsyncOperation();
            bool done = false;
            op.doneWhen = () => done;
            pendingDone = () => done = true;
            return op;
        }
        static Action pendingDone;
        public static void LoadScene(string name) => LoadSceneAsync(name);

        /// <summary>Loads a scene at once (the host's first scene).</summary>
        public static void LoadNow(string name)
        {
            foreach (var go in GameObject.All.ToArray())
                if (go.transform.parent == null && !go.persistent && !go.destroyed) go.DestroySelf();
            active = name;
            Player.Build(builders[name]);
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void ProcessPending()
        {
            if (pending == null) return;
            var name = pending;
            var done = pendingDone;
            pending = null;
            pendingDone = null;
            LoadNow(name);
            done?.Invoke();
        }
    }
}
