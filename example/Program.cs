// The example host: does what the mod loader and the game do, so the mod runs here from its real
// start (Plugin.Awake), and reads lines from standard input that act as the keyboard, the mouse,
// the world, the game's console and a config manager.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace ExampleHost
{
    public static class Host
    {
        /// <summary>Frames run after each line, so what it started can settle.</summary>
        private const int FramesPerLine = 3;

        public static int Main(string[] args)
        {
            string config = null;
            bool betterArchery = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--config" && i + 1 < args.Length) config = args[++i];
                else if (args[i] == "--with-betterarchery") betterArchery = true;
            }
            Start(config ?? Path.Combine(Path.GetTempPath(), "draggableui-" + Guid.NewGuid().ToString("N")), betterArchery);
            string line;
            while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit") Run(line);
            // At `quit` or the end of input the game quits.
            Run("quit");
            return 0;
        }

        /// <summary>The loader's part, then the game's: plugins load, the world is built, frames run.</summary>
        public static void Start(string configDir, bool withBetterArchery)
        {
            Directory.CreateDirectory(configDir);
            Paths.ConfigPath = configDir;
            Chainloader.LoadPlugin(typeof(DraggableUI.Plugin));
            if (withBetterArchery) Chainloader.LoadPlugin(typeof(BetterArchery.BetterArcheryPlugin));
            Chainloader.LoadPlugin(typeof(ExampleMod));
            GameWorld.Build();
            EngineLoop.RunFrames(FramesPerLine);
        }

        /// <summary>One line typed into the host: a device line, a setting line, a world line or a console line.</summary>
        public static void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                case "key": Press(Key(w[1])); break;
                case "hold": Input.SetKey(Key(w[1]), true); break;
                case "release": Input.SetKey(Key(w[1]), false); break;
                case "mouse": Input.SetMousePosition(Point(w, 1)); break;
                case "click":
                    Input.SetMousePosition(Point(w, 1));
                    EngineLoop.RunFrame();
                    Press(Button(w, 3));
                    break;
                case "drag":
                    Vector2 from = Point(w, 1), to = Point(w, 3);
                    Input.SetMousePosition(from);
                    EngineLoop.RunFrame();
                    Input.SetKey(Button(w, 5), true);
                    EngineLoop.RunFrame();
                    // The first step just passes the event system's drag threshold, as a hand on a mouse does.
                    Vector2 start = from + (to - from).normalized * Mathf.Min(11f, (to - from).magnitude);
                    Input.SetMousePosition(start);
                    EngineLoop.RunFrame();
                    for (int i = 1; i <= 10; i++)
                    {
                        Input.SetMousePosition(Vector2.Lerp(start, to, i / 10f));
                        EngineLoop.RunFrame();
                    }
                    Input.SetKey(Button(w, 5), false);
                    break;
                case "wheel": Input.AddScroll(Number(w[1])); break;
                case "type": Input.AddText(line.Substring(4).TrimStart()); break;
                case "screen": Screen.SetResolution((int)Number(w[1]), (int)Number(w[2]), true); break;
                case "frames": EngineLoop.RunFrames((int)Number(w[1])); return;
                case "quit": Application.Quit(); return;
                case "show": GameWorld.Describe(w.Length > 1 ? line.Substring(4).Trim() : ""); return;
                case "setting": Setting(line.Substring(7).Trim()); break;
                default:
                    if (!GameWorld.RunWorldLine(line)) global::Console.instance.TryRunCommand(line);
                    break;
            }
            EngineLoop.RunFrames(FramesPerLine);
        }

        /// <summary>
        /// A config manager's part: "[GUID] [SECTION] KEY = VALUE" sets that entry of the plugin (DraggableUI when the
        /// GUID is left out) through its ConfigEntry, so the loader fires SettingChanged and saves the file.
        /// </summary>
        private static void Setting(string text)
        {
            Match m = Regex.Match(text, @"^(?:(\S+)\s+)?\[(.+?)\]\s*(.+?)\s*=\s*(.*)$");
            string guid = m.Groups[1].Success ? m.Groups[1].Value : DraggableUI.Plugin.PluginGUID;
            var definition = new ConfigDefinition(m.Groups[2].Value, m.Groups[3].Value);
            ConfigEntryBase entry = null;
            if (!m.Success) System.Console.WriteLine("setting: write setting [GUID] [SECTION] KEY = VALUE");
            else if (!Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo plugin)) System.Console.WriteLine("setting: no plugin " + guid);
            else if (!plugin.Instance.Config.TryGetValue(definition, out entry)) System.Console.WriteLine("setting: " + guid + " has no [" + definition.Section + "] " + definition.Key);
            else
            {
                string value = m.Groups[4].Value;
                try
                {
                    object parsed = TomlTypeConverter.ConvertToValue(value, entry.SettingType);
                    // A shortcut that does not parse reads as no key.
                    if (parsed is KeyboardShortcut shortcut && shortcut.Equals(KeyboardShortcut.Empty) && value != "None") throw new FormatException();
                    entry.BoxedValue = parsed;
                    System.Console.WriteLine("setting: " + guid + " [" + definition.Section + "] " + definition.Key + " = " + TomlTypeConverter.ConvertToString(entry.BoxedValue, entry.SettingType));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
                {
                    System.Console.WriteLine("setting: \"" + value + "\" is not a valid " + entry.SettingType.Name);
                }
            }
        }

        /// <summary>Down for one frame, then up.</summary>
        private static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
        }

        private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        private static KeyCode Button(string[] w, int at) => w.Length > at && w[at] == "right" ? KeyCode.Mouse1 : KeyCode.Mouse0;

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Vector2 Point(string[] w, int at) => new Vector2(Number(w[at]), Number(w[at + 1]));
    }
}
