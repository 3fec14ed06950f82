// Stand-in for the Unity engine's device and application statics: KeyCode, Input, Time, Screen, Cursor, Application, Debug.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310,
        LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19,
    }

    // One keyboard/mouse state: the host queues changes with the setters, a frame applies them (one transition per key
    // per frame, so a press and release between two frames still gives a down frame, then an up frame).
    public static class Input
    {
        private static readonly List<(KeyCode key, bool down)> queue = new List<(KeyCode, bool)>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downNow = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> upNow = new HashSet<KeyCode>();
        private static Vector3 mouse;
        private static Vector2 scroll, pendingScroll;
        private static string text = "";
        private static readonly StringBuilder pendingText = new StringBuilder();

        public static void SetKey(KeyCode key, bool down) => queue.Add((key, down));
        public static void SetMousePosition(Vector2 pos) => mouse = new Vector3(pos.x, pos.y, 0f);
        public static void AddScroll(float y) => pendingScroll.y += y;
        public static void AddText(string chars) => pendingText.Append(chars);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downNow.Contains(key);
        public static bool GetKeyUp(KeyCode key) => upNow.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => mouse;
        public static Vector2 mouseScrollDelta => scroll;
        public static string inputString => text;
        public static bool anyKey => held.Count > 0;

        internal static void BeginFrame()
        {
            downNow.Clear();
            upNow.Clear();
            var changed = new HashSet<KeyCode>();
            for (int i = 0; i < queue.Count; i++)
            {
                var (key, down) = queue[i];
                if (changed.Contains(key)) continue;
                if (down == held.Contains(key)) { queue.RemoveAt(i--); continue; }
                changed.Add(key);
                if (down) { held.Add(key); downNow.Add(key); }
                else { held.Remove(key); upNow.Add(key); }
                queue.RemoveAt(i--);
            }
            scroll = pendingScroll;
            pendingScroll = Vector2.zero;
            text = pendingText.ToString();
            pendingText.Clear();
        }

        internal static void EndFrame()
        {
            downNow.Clear();
            upNow.Clear();
            scroll = Vector2.zero;
            text = "";
        }

        internal static void Reset()
        {
            queue.Clear(); held.Clear(); downNow.Clear(); upNow.Clear();
            mouse = Vector3.zero; scroll = pendingScroll = Vector2.zero; text = ""; pendingText.Clear();
        }
    }

    public static class Time
    {
        public const float FrameStep = 0.02f;
        /// <summary>
        /// The stopwatch starts when the Time class is first initialized, and Reset never restarts
        /// it, so realtimeSinceStartup is not measured from application start as in Unity.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            // Every frame advances by the fixed 0.02-second step, scaled by timeScale for
            // deltaTime, whatever the wall-clock time, whereas Unity measures the real time
            // between frames; ten RunFrame calls at timeScale 1 give time 0.2.
            unscaledDeltaTime = FrameStep;
            deltaTime = FrameStep * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// This is a fixed 96, whereas Unity reports the device's DPI.
        /// </summary>
        public static float dpi => 96f;
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    public static class Application
    {
        /// <summary>
        /// This is always true here, while in Unity it is false outside Play Mode; productName and
        /// version can also be set in this stub but are read-only in Unity.
        /// </summary>
        public static bool isPlaying => true;
        public static string productName { get; set; } = "";
        public static string version { get; set; } = "";

        /// <summary>The game quits: every object is destroyed (OnDisable, then OnDestroy).</summary>
        public static void Quit()
        {
            // Unlike Unity, where the player shuts down and OnApplicationQuit is sent, this only
            // destroys every root object at once, and the program keeps running.
            foreach (var t in new List<Transform>(Engine.Roots)) Engine.DestroyNow(t.m_GameObject);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }
}
