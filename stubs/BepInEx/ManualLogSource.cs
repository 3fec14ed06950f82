// Stand-in for BepInEx's ManualLogSource: writes "[Level  : Source] text" lines to the console.
namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogDebug(object data) { Write("Debug", data); }
        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data)
        {
            // Writes straight to the console; BepInEx's source instead raises LogEvent for its
            // listeners.
            System.Console.Out.WriteLine("[" + level.PadRight(7) + ": " + SourceName + "] " + data);
        }
    }
}
