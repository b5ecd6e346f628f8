// Stand-in for UnityEngine's Application, Time, Screen, SleepTimeout, SystemLanguage, Debug, Input,
// KeyCode, LayerMask, TouchPhase and UnityException. Input is fed by the start program or a test, as a
// device would.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    /// <summary>
    /// Only three of Unity's many languages are defined in this stub.
    /// </summary>
    public enum SystemLanguage { ChineseSimplified = 40, English = 10, Unknown = 42 }

    public static class Application {
        internal static int loadedLevelValue;
        internal static string loadedLevelNameValue = "";
        static string dataPath;

        public static int targetFrameRate = -1;

        /// <summary>The folder for saves and preferences: UNITY_PERSISTENT_DATA_PATH, or one of the stand-in's own.</summary>
        public static string persistentDataPath {
            get {
                if (dataPath == null) {
                    dataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Path.GetTempPath(), "zeppelin-game-data");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set {
                dataPath = value;
                // Unity's persistentDataPath is read-only; here it can be set, and setting it
                // calls PlayerPrefs.Reload.
                PlayerPrefs.Reload();
            }
        }

        /// <summary>
        /// This is a settable field here, not Unity's read-only property: a zh-CN UI culture gives
        /// ChineseSimplified, any other culture gives English, and it is never Unknown.
        /// </summary>
        public static SystemLanguage systemLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN"
            ? SystemLanguage.ChineseSimplified : SystemLanguage.English;

        public static int loadedLevel { get { return loadedLevelValue; } }
        public static string loadedLevelName { get { return loadedLevelNameValue; } }

        /// <summary>Loads the scene at the end of this frame.</summary>
        public static void LoadLevel(string name) { Engine.RequestLoad(Engine.SceneIndex(name)); }
        public static void LoadLevel(int index) { Engine.RequestLoad(index); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoadAsync(Engine.SceneIndex(name)); }
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoadAsync(index); }

        /// <summary>The last address opened; nothing is opened on this machine.</summary>
        public static string lastOpenedURL;
        public static void OpenURL(string url) { lastOpenedURL = url; }

        /// <summary>
        /// Unlike Unity, the process goes on: Engine.Quit sends OnApplicationQuit once, saves
        /// PlayerPrefs and sets QuitRequested, which stops Engine.Run.
        /// </summary>
        public static void Quit() { Engine.Quit(); }
    }

    public static class Time {
        static float _time, _deltaTime, _unscaledTime, _unscaledDeltaTime, _realtime;
        internal static float fixedTimeValue;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        public static float time { get { return Engine.InFixedStep ? fixedTimeValue : _time; } }
        public static float deltaTime { get { return Engine.InFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float unscaledTime { get { return _unscaledTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        /// <summary>
        /// Counts only the dt passed to Advance, not the wall clock that Unity reads.
        /// </summary>
        public static float realtimeSinceStartup { get { return _realtime; } }
        public static float fixedTime { get { return fixedTimeValue; } }
        public static int frameCount { get { return Engine.FrameCount; } }

        internal static void Advance(float dt) {
            _unscaledDeltaTime = dt;
            _unscaledTime += dt;
            _realtime += dt;
            _deltaTime = dt * timeScale;
            _time += _deltaTime;
        }

        internal static void ResetClock() {
            _time = _deltaTime = _unscaledTime = _unscaledDeltaTime = _realtime = fixedTimeValue = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Screen {
        /// <summary>
        /// These are settable fields here, unlike Unity's read-only width and height; Engine.Reset
        /// puts them back to 1920 x 1080.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Debug {
        /// <summary>Errors and warnings logged, newest last.</summary>
        public static readonly List<string> Messages = new List<string>();

        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogError(object message, Object context) { Write("Error: " + message); }
        public static void LogException(Exception e) { Write("Exception: " + e); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(string s) {
            Messages.Add(s);
            Console.Error.WriteLine(s);
        }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        /// <summary>
        /// An axis that was never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis not defined in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        /// <summary>The device presses (true) or releases (false) a key before the next frame.</summary>
        public static void SetKey(KeyCode key, bool down) {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down) held.Remove(key);
        }
        /// <summary>The device sets an axis ("Horizontal", "Vertical") to a value in -1..1.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void EndFrame() { pressed.Clear(); }
        internal static void Clear() {
            held.Clear();
            pressed.Clear();
            axes.Clear();
        }
    }

    /// <summary>Layers by name. Unity reads the user layers from the project's tag manager; here
    /// each new name takes the next free user layer (8 and up) when it is first asked for.</summary>
    public struct LayerMask {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        int mask;

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }

        public static int NameToLayer(string layerName) {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count >= 32) return -1;
            names.Add(layerName);
            return names.Count - 1;
        }

        public static int GetMask(params string[] layerNames) {
            int m = 0;
            foreach (string n in layerNames) {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }
}

namespace UnityEngine {
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public class UnityException : System.Exception {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : System.Exception {
        public MissingReferenceException(string message) : base(message) { }
    }
}
