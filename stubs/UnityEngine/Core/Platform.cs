// Stand-in for Unity's Time, Application (settings from {DataRoot}/Settings/Application.ini), Debug (to the console), Input, Screen, SystemInfo, QualitySettings, GUIUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    // Time advances by a fixed step per frame (EngineLoop.Step), so runs repeat exactly.
    public static class Time
    {
        static float scale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = 0.02f;
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * scale;
            time += deltaTime;
        }
        internal static void Reset() { time = 0; unscaledTime = 0; frameCount = 0; scale = 1f; deltaTime = unscaledDeltaTime = fixedDeltaTime = 0.02f; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public static RuntimePlatform platform { get; private set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor { get; private set; }
        public static bool isMobilePlatform { get; private set; }
        public static string persistentDataPath { get; private set; } = Path.GetFullPath("Persistent");
        public static string streamingAssetsPath { get; private set; } = Path.GetFullPath("StreamingAssets");
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static event Action<bool> focusChanged;
        public static event Action quitting;
        public static event Action<string, string, LogType> logMessageReceived;

        // Reads key=value lines ([sections] and ;/# comments ignored). Relative paths resolve against EngineLoop.DataRoot.
        internal static void LoadSettings(string iniFile)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(iniFile))
                foreach (string raw in File.ReadAllLines(iniFile))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#' || line[0] == ';' || line[0] == '[') continue;
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            else Debug.LogWarning("Application settings not found: " + iniFile);
            if (values.TryGetValue("platform", out string p)) platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), p, true);
            if (values.TryGetValue("isEditor", out string e)) isEditor = bool.Parse(e);
            if (values.TryGetValue("isMobilePlatform", out string m)) isMobilePlatform = bool.Parse(m);
            string root = EngineLoop.DataRoot;
            persistentDataPath = Resolve(Environment.GetEnvironmentVariable("PELTAREN_PERSISTENT_DATA_PATH") is string env && env.Length > 0 ? env : values.GetValueOrDefault("persistentDataPath", "Persistent"), root);
            streamingAssetsPath = Resolve(values.GetValueOrDefault("streamingAssetsPath", "StreamingAssets"), root);
            Directory.CreateDirectory(persistentDataPath);
        }
        static string Resolve(string path, string root) => Path.GetFullPath(Path.Combine(root, path)).Replace('\\', '/').TrimEnd('/');

        /// <summary>
        /// Only raises quitting here and the program keeps running; Unity's Quit shuts the player
        /// down and is ignored in the editor.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    // Writes to the console (errors to stderr) and raises Application.logMessageReceived.
    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (type == LogType.Log) Console.WriteLine(text);
            else if (type == LogType.Warning) Console.WriteLine("Warning: " + text);
            else Console.Error.WriteLine(type + ": " + text);
            // The stack trace passed on is always empty here, while Unity passes a stack trace of
            // the log call to logMessageReceived.
            Application.RaiseLog(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
    }

    // Axis values, keys and mouse buttons are whatever the host or a test sets (Unity reads them from devices).
    // A press or release set between frames counts as "down"/"up" during the next frame.
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> changedFrame = new Dictionary<KeyCode, int>();
        public static Vector3 mousePosition { get; set; }
        public static void SetAxis(string axisName, float value) => axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (held.Contains(key) != pressed) changedFrame[key] = Time.frameCount + 1;
            if (pressed) held.Add(key); else held.Remove(key);
        }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && ChangedThisFrame(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && ChangedThisFrame(key);
        internal static void ResetKeys() { held.Clear(); changedFrame.Clear(); }
        static bool ChangedThisFrame(KeyCode key) => changedFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// The raw value here is only the sign of the value set through SetAxis; Unity's GetAxisRaw
        /// returns the unsmoothed device value, which for a joystick can lie between -1 and 1.
        /// </summary>
        public static float GetAxisRaw(string axisName) { float v = GetAxis(axisName); return v > 0 ? 1f : v < 0 ? -1f : 0f; }
        public static float GetAxis(string axisName)
        {
            if (axisName != "Horizontal" && axisName != "Vertical" && !axes.ContainsKey(axisName)) throw new ArgumentException($"Input Axis {axisName} is not setup.");
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height stay 1280 by 720 unless set; Unity's Screen.width and height are
        /// read-only and report the actual window.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        // Stable per machine, hex SHA-1 like Unity's on desktop.
        public static string deviceUniqueIdentifier { get; } = string.Concat(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)).Select(b => b.ToString("x2")));
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Kept only in memory here; Unity's systemCopyBuffer reads and writes the operating system
        /// clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
