// Stand-in for BepInEx's Paths: where config files live; the host sets ConfigPath.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        private static string configPath;

        public static string ConfigPath
        {
            get { return configPath ??= Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
            set { configPath = value; }
        }
    }
}
