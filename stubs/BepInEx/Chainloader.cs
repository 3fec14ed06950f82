// Stand-in for BepInEx's chainloader: loads plugin types into the running engine and lists them in PluginInfos.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// One GameObject per plugin, named after it and kept across scenes; the info is listed before the component is
        /// added, so the plugin's Awake already finds itself (and the plugins loaded before it).
        public static PluginInfo LoadPlugin(Type pluginType)
        {
            BepInPlugin metadata = BepInPlugin.FromType(pluginType);
            var info = new PluginInfo { Metadata = metadata, Location = pluginType.Assembly.Location };
            PluginInfos[metadata.GUID] = info;
            var host = new GameObject(metadata.Name);
            UnityEngine.Object.DontDestroyOnLoad(host);
            info.Instance = (BaseUnityPlugin)host.AddComponent(pluginType);
            return info;
        }

        public static void Reset()
        {
            PluginInfos.Clear();
        }
    }
}
