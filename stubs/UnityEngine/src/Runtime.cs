// Stand-in for the Unity engine (UnityEngine.CoreModule), not the engine: application state, time, log
// (to the console), screen and displays (one 1920x1080 display, nothing shown), player prefs (kept for
// the run), input (keys pressed through Player.PressKey).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        // Plain static fields, no initializers: this class has no static constructor of its own, so the one
        // ModHelperUnity's patcher adds is the only one, and it runs when the player first touches Application.
        private static int targetFrameRateValue;
        private static bool runInBackgroundValue;
        internal static bool playerStarted;

        /// <summary>Player.DataPath, by default &lt;folder of the running program&gt;/&lt;its name&gt;_Data as beside a game's executable.</summary>
        public static string dataPath
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                return Player.DataPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (entry == null ? "Player" : entry.GetName().Name) + "_Data");
            }
        }

        public static bool isEditor => false;
        public static bool isPlaying => playerStarted;
        public static bool runInBackground { get { return runInBackgroundValue; } set { runInBackgroundValue = value; } }

        /// <summary>0 or less: the player's default rate (60 here). Stored plus one so that the default reads -1.</summary>
        public static int targetFrameRate { get { return targetFrameRateValue - 1; } set { targetFrameRateValue = value + 1; } }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
        public string name;
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public static Display main => displays[0];
        public int systemWidth => Screen.currentResolution.width;
        public int systemHeight => Screen.currentResolution.height;
    }

    /// <summary>The window and display: sizes are kept, the window is not shown.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static DisplayInfo mainWindowDisplayInfo { get; private set; } = Layout()[0];

        private static List<DisplayInfo> Layout() =>
            new List<DisplayInfo> { new DisplayInfo { width = currentResolution.width, height = currentResolution.height, name = "Display 1" } };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.AddRange(Layout());
        }

        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            mainWindowDisplayInfo = display;
            return new AsyncOperation { isDone = true };
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void Save() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0f;
    }

    public enum KeyCode { None, H, P, Home, Keypad4, Keypad5, Keypad7, Keypad8, Keypad9, LeftControl }

    /// <summary>Keys are pressed from outside (an example or a test) with Player.PressKey and ReleaseKey.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        internal static void Press(KeyCode key) => pressed.Add(key);

        internal static void Release(KeyCode key) => released.Add(key);

        internal static void NextFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var key in pressed)
                if (held.Add(key)) down.Add(key);
            foreach (var key in released)
                if (held.Remove(key)) up.Add(key);
            pressed.Clear();
            released.Clear();
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    }
}
