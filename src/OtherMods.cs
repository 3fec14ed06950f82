using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

using HarmonyLib;

using UnityEngine;

namespace DraggableUI
{
    /// <summary>What this mod can see of other mods loaded in the game.
    /// <para>The BetterArchery handling here is chosen under [ExtraSlots] UseBetterArcheryQuiver;
    /// nothing is written to the other mod's config file.</para></summary>
    internal static class OtherMods
    {
        /// <summary>
        /// Detection is by this exact GUID only; a renamed or forked copy is not seen.
        /// </summary>
        public const string BetterArcheryGuid = "ishid4.mods.betterarchery";

        private const string BetterArcheryQuiverSection = "Quiver";
        private const string BetterArcheryQuiverKey = "Enable Quiver";
        private const string BetterArcheryQuiverHudKey = "Enable Quiver Hud";
        /// <summary>Name of its static dictionary of quiver prefabs.</summary>
        private const string BetterArcheryPrefabsField = "Prefabs";

        private static bool resolved;
        private static BepInEx.PluginInfo betterArchery;
        /// <summary>
        /// Starts as the other mod's own setting and is set false only after this session switched
        /// it off.
        /// </summary>
        private static bool quiverOn;
        // The [Quiver] Enable Quiver entry this session switched off, in its own file, kept switched
        // off in memory only; null if the switch was refused or never needed.
        private static BepInEx.Configuration.ConfigEntry<bool> switchedEntry;
        private static BepInEx.Configuration.ConfigFile switchedConfig;

        /// <summary>ishid4.mods.betterarchery is loaded and its Quiver is on.</summary>
        public static bool BetterArcheryQuiverOn { get { return resolved && quiverOn; } }
        /// <summary>Best effort: the loaded BetterArchery version, "?" when it is not loaded.</summary>
        public static string BetterArcheryVersion { get { return betterArchery == null ? "?" : betterArchery.Metadata.Version.ToString(); } }

        /// <summary>Runs once per session: finds BetterArchery and decides whether its quiver stays on.
        /// Other mods' config files are left alone.</summary>
        public static void Resolve()
        {
            // Runs once even when the mod is missing or switching fails, so the decision cannot
            // change mid-session.
            if (resolved) return;
            resolved = true;

            if (!TryGet(BetterArcheryGuid, out betterArchery)) return;
            // The grave guard is installed whenever the mod is loaded, whatever its quiver
            // setting.
            GuardBetterArcheryGrave();
            quiverOn = ReadSetting(betterArchery, BetterArcheryQuiverSection, BetterArcheryQuiverKey, true);
            if (!quiverOn)
            {
                Plugin.Log.LogInfo("BetterArchery " + BetterArcheryVersion + " is loaded with its quiver off; this mod's slots run as usual");
                return;
            }
            // The quiver is kept when this mod's slots are off or the player chose it; otherwise
            // it is switched off below.
            if (!ExtraSlots.Active || Plugin.UseBetterArcheryQuiver.Value)
            {
                Plugin.Log.LogInfo("BetterArchery " + BetterArcheryVersion + " is loaded with its quiver on, and it keeps it ("
                        + (ExtraSlots.Active ? "[ExtraSlots] UseBetterArcheryQuiver is true" : "this mod's slots are off")
                        + "); its quiver bar is a piece of this mod's");
                return;
            }
            // [ExtraSlots] UseBetterArcheryQuiver is false, so BetterArchery's quiver is switched off
            // for this session in memory only; nothing is written to BetterArchery's files.
            if (FejdStartup.instance != null || ObjectDB.instance != null)
                Plugin.Log.LogWarning("BetterArchery's quiver is being switched off after the start screen was built; its quiver item may already be registered, and the known issue 30 error may follow");
            if (TrySwitchBetterArcheryQuiverOff())
            {
                quiverOn = false;
                Plugin.Log.LogInfo("BetterArchery " + BetterArcheryVersion + " is loaded; its quiver is switched off for this session (its config file is not changed) so this mod's arrow slots take its place, and its archery changes stay on. Set [ExtraSlots] UseBetterArcheryQuiver to true to use its quiver instead.");
            }
            else
            {
                Plugin.Log.LogWarning("BetterArchery " + BetterArcheryVersion + " is loaded with its quiver on and its [Quiver] Enable Quiver setting could not be switched off (the mod may have changed); this mod's slots stay off for the session instead");
            }
        }

        // BetterArchery's grave pickup postfix is patched with a prefix that skips it while this
        // mod's slots are on, so a grave pickup leaves the slot items where they are.
        private const string BetterArcheryGraveCheckType = "BetterArchery.Tombstone+TombStone_OnTakeAllSuccess_Patch";
        private const string BetterArcheryGraveCheckMethod = "Postfix";

        private static void GuardBetterArcheryGrave()
        {
            var info = betterArchery;
            try
            {
                // Looked up in the other mod's assembly by name, so a renamed type or method just
                // skips the guard.
                Type type = info.Instance.GetType().Assembly.GetType(BetterArcheryGraveCheckType);
                MethodInfo original = type == null ? null : type.GetMethod(BetterArcheryGraveCheckMethod,
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (original == null)
                {
                    Plugin.Log.LogDebug(info.Metadata.Name + " " + BetterArcheryVersion + " has no " + BetterArcheryGraveCheckType + ".Postfix (the mod changed); its grave check is not guarded");
                    return;
                }
                MethodInfo prefix = typeof(Patches.BetterArchery_GraveCheck_Guard).GetMethod("Prefix", BindingFlags.Static | BindingFlags.NonPublic);
                Plugin.Harmony.Patch(original, prefix: new HarmonyMethod(prefix));
                Plugin.Log.LogInfo("BetterArchery " + BetterArcheryVersion + ": its grave check is skipped while this mod's slots are on, so a grave pickup leaves the slots as they are");
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning("Could not guard BetterArchery's grave check: " + exception.Message + ". A grave pickup may move the slot items into the grid");
            }
        }

        public static bool BetterArcheryQuiverHudOn
        {
            // Falls back to true like the quiver setting, so a missing HUD key shows the HUD while
            // the quiver is on.
            get { return BetterArcheryQuiverOn && ReadSetting(betterArchery, BetterArcheryQuiverSection, BetterArcheryQuiverHudKey, true); }
        }
        /// <summary>True only if the mod is loaded under its exact GUID; never resolves by display name.</summary>
        public static bool TryGet(string guid, out PluginInfo info)
        {
            return Chainloader.PluginInfos.TryGetValue(guid, out info);
        }

        /// <summary>Reads a bool from another mod's config entry, or returns the fallback when the
        /// entry is missing (the mod changed its config layout) or could not be read; never throws.</summary>
        public static bool ReadSetting(PluginInfo info, string section, string key, bool fallback)
        {
            try
            {
                if (info != null && info.Instance != null && info.Instance.Config.TryGetEntry<bool>(section, key, out var entry))
                    return entry.Value;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogDebug("Could not read [" + section + "] " + key + " of " + (info != null ? info.Metadata.Name : "?") + ": " + exception.Message);
            }
            return fallback;
        }

        private static bool TrySwitchBetterArcheryQuiverOff()
        {
            PluginInfo info = betterArchery;
            try
            {
                if (info == null || info.Instance == null || !info.Instance.Config.TryGetEntry<bool>(BetterArcheryQuiverSection, BetterArcheryQuiverKey, out var entry))
                    return false;
                FieldInfo field = info.Instance.GetType().GetField(BetterArcheryPrefabsField,
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // Checked before the setting is touched, so if the dictionary is missing the
                // quiver setting stays as it was.
                IDictionary prefabs = field == null ? null : field.GetValue(null) as IDictionary;
                if (prefabs == null)
                {
                    Plugin.Log.LogDebug(info.Metadata.Name + " has no static Prefabs dictionary (the mod changed); its quiver is left on");
                    return false;
                }
                ConfigFile file = info.Instance.Config;
                SetWithoutSaving(file, entry, false);
                // The value may not stick, for example if a handler sets it back; then nothing is
                // recorded and the quiver stays on.
                if (entry.Value) return false;
                switchedEntry = entry;
                switchedConfig = file;
                int forgotten = prefabs.Count;
                // Emptied so already loaded quiver prefabs match a launch with the quiver off.
                prefabs.Clear();
                Plugin.Log.LogDebug(string.Format("{0}: {1} loaded quiver prefab(s) forgotten, as a quiver-off launch leaves them", info.Metadata.Name, forgotten));
                return true;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogDebug("Could not switch off [Quiver] Enable Quiver of " + (info != null ? info.Metadata.Name : "?") + ": " + exception.Message);
                return false;
            }
        }

        /// <summary>Before the switched entry's config file is saved, puts the entry back on so the
        /// file keeps its value. True when a correction was made.</summary>
        public static bool BeforeSave(ConfigFile config)
        {
            // Works only for the recorded file, and only while the entry is still off, so a value
            // the player turns on is left alone.
            if (switchedEntry == null || !ReferenceEquals(config, switchedConfig) || switchedEntry.Value)
                return false;
            SetWithoutSaving(config, switchedEntry, true);
            return true;
        }

        /// <summary>Puts the in-memory value of the switched entry back to off, right after a commit.</summary>
        public static void AfterSave()
        {
            if (switchedEntry != null && switchedConfig != null) SetWithoutSaving(switchedConfig, switchedEntry, false);
        }

        private static void SetWithoutSaving(ConfigFile config, ConfigEntry<bool> entry, bool value)
        {
            // Turns off save-on-set around the change so the in-memory switch never reaches the
            // other mod's file; finally restores the flag even if the set throws.
            bool savesOn = config.SaveOnConfigSet;
            config.SaveOnConfigSet = false;
            try { entry.Value = value; }
            finally { config.SaveOnConfigSet = savesOn; }
        }

        public static Transform FindDescendant(Transform root, string name)
        {
            var stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Transform current = stack.Pop();
                // The root itself is skipped; children are pushed in reverse so they pop in their
                // order, giving a depth-first search in hierarchy order.
                if (current != root && current.name == name) return current;
                for (int index = current.childCount - 1; index >= 0; index--) stack.Push(current.GetChild(index));
            }
            return null;
        }
    }
}
