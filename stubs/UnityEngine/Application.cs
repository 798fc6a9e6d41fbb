/*
 * Stand-in for Unity's static services: Application (paths and platform from the player's
 * settings), Screen, Input (fed by the player's commands), Time, Debug and its logger, PlayerPrefs
 * (kept in a file in the data folder), Resources (files under Assets/Resources and the prefabs
 * that the start registers), SystemInfo, Handheld and their enums.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Application
    {
        static string _data;
        /// <summary>The data folder: the setting DATA_PATH, else "data" in the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_data == null)
                {
                    _data = Path.GetFullPath(Player.Setting("data_path", "data"));
                    Directory.CreateDirectory(_data);
                }
                return _data;
            }
        }
        public static string streamingAssetsPath { get { return Player.Setting("streaming_assets_path", Path.Combine(Player.ProjectPath, "Assets", "StreamingAssets")); } }
        public static string dataPath { get { return Path.Combine(Player.ProjectPath, "Assets"); } }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }

        /// <summary>Desktop by default; the setting PLATFORM picks another (Android, IPhonePlayer ...).</summary>
        public static RuntimePlatform platform { get { return (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Player.Setting("platform", "LinuxPlayer"), true); } }
        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }

        /// <summary>The bundle id and version are the project's player settings, which the start gives.</summary>
        public static string identifier { get { return Player.Setting("identifier", ProductIdentifier); } }
        public static string version { get { return Player.Setting("version", ProductVersion); } }
        public static string ProductIdentifier = "com.Company.ProductName";
        public static string ProductVersion = "1.0";

        static NetworkReachability? _reachability;
        /// <summary>The setting REACHABILITY (wifi, carrier or none) or the player's network command.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                if (_reachability == null) SetReachability(Player.Setting("reachability", "wifi"));
                return _reachability.Value;
            }
        }
        public static void SetReachability(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "none": _reachability = NetworkReachability.NotReachable; break;
                case "carrier": case "mobile": _reachability = NetworkReachability.ReachableViaCarrierDataNetwork; break;
                default: _reachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
            }
        }

        public static int targetFrameRate { get { return Player.TargetFrameRate; } set { Player.TargetFrameRate = value; } }
        public static bool runInBackground;

        public static void OpenURL(string url) { Player.Host("OpenURL " + url); }
        public static void Quit() { Player.Quit(); }

        static readonly HashSet<UserAuthorization> _granted = new HashSet<UserAuthorization>();
        /// <summary>The host grants the webcam and microphone when asked.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            _granted.Add(mode);
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
        public static bool HasUserAuthorization(UserAuthorization mode) { return _granted.Contains(mode); }
    }

    public static class Screen
    {
        static int[] Size
        {
            get
            {
                string[] s = Player.Setting("screen", "1080x1920").Split('x');
                int w = int.Parse(s[0]), h = int.Parse(s[1]);
                bool landscape = orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
                return landscape == (w > h) ? new[] { w, h } : new[] { h, w };
            }
        }
        public static int width { get { return Size[0]; } }
        public static int height { get { return Size[1]; } }
        public static float dpi { get { return 440; } }
        static ScreenOrientation _orientation = ScreenOrientation.Portrait;
        public static ScreenOrientation orientation
        {
            get { return _orientation; }
            set
            {
                // AutoRotation keeps the screen as it is if that is allowed, else turns it to the first allowed one.
                if (value == ScreenOrientation.AutoRotation)
                {
                    var order = new[] { ScreenOrientation.Portrait, ScreenOrientation.LandscapeLeft, ScreenOrientation.LandscapeRight, ScreenOrientation.PortraitUpsideDown };
                    var allowed = new[] { autorotateToPortrait, autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortraitUpsideDown };
                    int now = Array.IndexOf(order, _orientation);
                    value = now >= 0 && allowed[now] ? _orientation : order[Math.Max(0, Array.IndexOf(allowed, true))];
                }
                if (_orientation != value) Player.Host("screen orientation " + value);
                _orientation = value;
            }
        }
        public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input for this frame, set by the player's commands (back, touch, drag, shake).</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>(), _pending = new HashSet<KeyCode>();
        static readonly Queue<Touch[]> _touchFrames = new Queue<Touch[]>();
        static readonly Queue<Vector3> _accelFrames = new Queue<Vector3>();
        static Touch[] _touches = new Touch[0];
        static Vector3 _accel = new Vector3(0, 0, -1);

        internal static void BeginFrame()
        {
            _down.Clear();
            _down.UnionWith(_pending);
            _pending.Clear();
            _touches = _touchFrames.Count > 0 ? _touchFrames.Dequeue() : new Touch[0];
            _accel = _accelFrames.Count > 0 ? _accelFrames.Dequeue() : new Vector3(0, 0, -1);
            if (_touches.Length > 0) mousePosition = _touches[0].position;
        }
        internal static void Press(KeyCode key) { _pending.Add(key); }
        /// <summary>Queues a touch: one frame a point, the first one Began, the last one Ended.</summary>
        public static void Touch(params Vector2[] points)
        {
            if (points.Length == 0) points = new[] { new Vector2(Screen.width / 2f, Screen.height / 2f) };
            for (int i = 0; i <= points.Length; i++)
            {
                Vector2 p = points[Math.Min(i, points.Length - 1)];
                Vector2 prev = points[Math.Max(0, Math.Min(i, points.Length - 1) - 1)];
                TouchPhase phase = i == 0 ? TouchPhase.Began : i == points.Length ? TouchPhase.Ended : TouchPhase.Moved;
                _touchFrames.Enqueue(new[] { new Touch { position = p, deltaPosition = p - prev, phase = phase } });
            }
        }
        /// <summary>Queues frames of device acceleration (a shake).</summary>
        public static void Accelerate(params Vector3[] values) { foreach (Vector3 v in values) _accelFrames.Enqueue(v); }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKey(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static bool GetMouseButton(int button) { return button == 0 && _touches.Length > 0 && _touches[0].phase != TouchPhase.Ended; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _touches.Length > 0 && _touches[0].phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _touches.Length > 0 && _touches[0].phase == TouchPhase.Ended; }
        public static Vector3 mousePosition { get; private set; }
        public static Vector3 acceleration { get { return _accel; } }
        public static bool multiTouchEnabled = true;
    }

    public static class Time
    {
        public static float deltaTime { get { return Player.DeltaTime * timeScale; } }
        public static float unscaledDeltaTime { get { return Player.DeltaTime; } }
        public static float time { get { return Player.GameTime; } }
        public static float unscaledTime { get { return (float)Player.Now; } }
        public static float realtimeSinceStartup { get { return (float)Player.Now; } }
        public static int frameCount { get { return Player.Frame; } }
        public static float timeScale = 1f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public interface ILogger { bool logEnabled { get; set; } }
    sealed class Logger : ILogger { public bool logEnabled { get; set; } = true; }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>The stand-in plays as the editor does, so a debug build unless the setting DEBUG_BUILD says 0.</summary>
        public static bool isDebugBuild { get { return Player.Setting("debug_build", "1") != "0"; } }
        static void Write(LogType type, object message)
        {
            if (!unityLogger.logEnabled) return;
            Player.WriteLog("[" + type + "] " + message);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
    }

    /// <summary>Kept as JSON in PlayerPrefs.json in the data folder, written at every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _prefs;
        static readonly object _lock = new object();
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (_prefs == null)
                    _prefs = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return _prefs;
            }
        }
        static void Set(string key, object value)
        {
            lock (_lock)
            {
                Prefs[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }
        static bool TryGet(string key, JsonValueKind kind, out JsonElement e)
        {
            lock (_lock)
            {
                if (key != null && Prefs.TryGetValue(key, out e) && e.ValueKind == kind) return true;
                e = default;
                return false;
            }
        }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, (double)value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return TryGet(key, JsonValueKind.Number, out JsonElement e) && e.TryGetInt32(out int v) ? v : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return TryGet(key, JsonValueKind.Number, out JsonElement e) ? (float)e.GetDouble() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return TryGet(key, JsonValueKind.String, out JsonElement e) ? e.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { lock (_lock) return key != null && Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_lock) { if (key != null && Prefs.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (_lock) { Prefs.Clear(); Save(); } }
        public static void Save() { lock (_lock) File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public byte[] bytes { get; }
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; text = System.Text.Encoding.UTF8.GetString(bytes); }
    }

    /// <summary>Loads Assets/Resources/&lt;path&gt;.* by type; a GameObject is a prefab that the start registered.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> _prefabs = new Dictionary<string, Func<GameObject>>();
        /// <summary>Registers a prefab by the code that builds it (the start does this, as a prefab file would).</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { _prefabs[path] = build; }
        static readonly Dictionary<string, GameObject> _loadedPrefabs = new Dictionary<string, GameObject>();

        internal static bool IsPrefab(GameObject go) { return _loadedPrefabs.ContainsValue(go); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject) || (type == typeof(Object) && _prefabs.ContainsKey(path)))
            {
                if (!_prefabs.ContainsKey(path)) return null;
                if (!_loadedPrefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
                {
                    prefab = _prefabs[path]();
                    prefab.SetActive(false);
                    Object.DontDestroyOnLoad(prefab);
                    _loadedPrefabs[path] = prefab;
                }
                return prefab;
            }
            string dir = Path.Combine(Player.ProjectPath, "Assets", "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"))
                : null;
            if (file == null) return null;
            if (type == typeof(AudioClip)) return AudioClip.FromFile(file);
            if (type == typeof(Video.VideoClip)) return new Video.VideoClip(file);
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(file));
                return t;
            }
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Player.Setting("device_id", Environment.MachineName.ToLowerInvariant()); } }
        public static string deviceModel { get { return Player.Setting("device_model", "PC"); } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Handheld
    {
        public static void Vibrate() { Player.Host("vibrate"); }
    }
}
