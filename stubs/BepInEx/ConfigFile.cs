// Stand-in for BepInEx's ConfigFile: the settings of one plugin, read from and written to a .cfg text file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        private readonly BepInPlugin owner;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        /// Values read from the file for keys nobody has bound yet; written back as they were.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private bool binding;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Read();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // This stub's ConfigDefinition accepts any section and key; BepInEx's throws
            // ArgumentException for names with leading or trailing whitespace or with characters
            // such as =, [ or ].
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                return existing as ConfigEntry<T> ?? throw new ArgumentException(definition + " is already bound as " + existing.SettingType.Name);
            }
            // No check is made that T can be converted to and from text; BepInEx's Bind throws
            // ArgumentException for a type its TomlTypeConverter does not support.
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries.Add(definition, entry);
            if (orphans.Remove(definition, out string text))
            {
                binding = true;
                try { entry.SetSerializedValue(text); }
                finally { binding = false; }
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entries.TryGetValue(new ConfigDefinition(section, key), out ConfigEntryBase found);
            entry = found as ConfigEntry<T>;
            return entry != null;
        }

        public bool TryGetValue(ConfigDefinition key, out ConfigEntryBase entry)
        {
            return entries.TryGetValue(key, out entry);
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            if (SaveOnConfigSet && !binding) Save();
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                string value = line.Substring(equals + 1).Trim();
                if (entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                else orphans[definition] = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            var text = new StringBuilder();
            if (owner != null)
            {
                text.Append("## Settings file was created by plugin ").Append(owner.Name).Append(" v").Append(owner.Version).Append('\n');
                text.Append("## Plugin GUID: ").Append(owner.GUID).Append("\n\n");
            }
            var keys = entries.Keys.Concat(orphans.Keys).ToList();
            // Sections are written in the order their first key was bound or read; BepInEx's Save
            // orders sections by name.
            foreach (string section in keys.Select(d => d.Section).Distinct())
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigDefinition definition in keys.Where(d => d.Section == section))
                {
                    if (entries.TryGetValue(definition, out ConfigEntryBase entry))
                    {
                        string description = entry.Description.Description;
                        if (description.Length > 0)
                        {
                            foreach (string line in description.Replace("\r", "").Split('\n')) text.Append("## ").Append(line).Append('\n');
                        }
                        text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                        text.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType)).Append('\n');
                        if (entry.Description.AcceptableValues != null) text.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                        text.Append(definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append("\n\n");
                    }
                    else
                    {
                        text.Append(definition.Key).Append(" = ").Append(orphans[definition]).Append("\n\n");
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
