using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using ExampleHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraggableUI.Tests
{
    /// <summary>
    /// One run of the example host, as its user starts it: the loader loads the plugins, the game
    /// builds its world, and lines are typed in. Disposing ends the game (every object destroyed).
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        public readonly string ConfigDir;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter previous = System.Console.Out;

        public HostSession(string configDir = null, bool betterArchery = false, string configText = null)
        {
            ConfigDir = configDir ?? Path.Combine(Path.GetTempPath(), "draggableui-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDir);
            if (configText != null) File.WriteAllText(ConfigFile, configText);
            System.Console.SetOut(output);
            Host.Start(ConfigDir, betterArchery);
        }

        public string ConfigFile => Path.Combine(ConfigDir, "privozo.draggableui.cfg");
        public string LayoutsFile => Path.Combine(ConfigDir, "privozo.draggableui.layouts.json");
        public string Output => output.ToString();

        /// <summary>Types the lines into the host; returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            int from = output.GetStringBuilder().Length;
            foreach (string line in lines) Host.Run(line);
            return output.ToString().Substring(from);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            // What a new game process starts without: the loaded plugins, the mod's console command,
            // the character saved on leaving the world and OtherMods' once-per-process decision.
            Chainloader.PluginInfos.Clear();
            Terminal.commands.Remove("draggableui");
            typeof(GameWorld).GetField("s_character", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (FieldInfo field in typeof(OtherMods).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (!field.IsLiteral) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            System.Console.SetOut(previous);
        }
    }
}
