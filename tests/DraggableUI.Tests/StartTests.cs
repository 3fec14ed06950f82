/*
 * Starts the host and checks what loading leaves behind: the config file written with every
 * setting, Harmony patches under the plugin's id, the registered HUD pieces and the `draggableui`
 * console command. The tests also check how the layouts file is kept. Several tests reuse one
 * config directory across sessions: the first session writes the files, the files are edited while
 * no session runs, and a new HostSession reads them back as a restart would.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Jobs 1 to 4: load, registration, the console command, the layouts file.</summary>
    public class StartTests
    {
        [Fact]
        public void LoadBindsEverySettingRegistersTheCommandAndPatches()
        {
            using var host = new HostSession();
            string cfg = File.ReadAllText(host.ConfigFile);
            foreach (string line in new[] { "[General]", "EditModeShortcut = F4", "GridWheelModifier = LeftShift + LeftControl",
                "[Scale]", "MinScale = 0.5", "[Clocks]", "FontSize = 20", "[ExtraSlots]", "FoodSlot3 = Alpha3 + LeftShift",
                "UseBetterArcheryQuiver = false", "[ShipControls]", "FollowHelm = false", "# Acceptable value range: From 10 to 1000" })
                Assert.Contains(line, cfg);
            // The default config holds exactly two `Enabled = true` lines.
            Assert.Equal(2, cfg.Split('\n').Count(l => l.Trim() == "Enabled = true"));
            Assert.Contains("DraggableUI 1.1.1 loaded. Edit mode key: F4", host.Output);
            Assert.True(Harmony.HasAnyPatches(Plugin.PluginGUID));
            Assert.Contains("layouts: \"Default\" (0)", host.Run("draggableui list"));
            // The host's setting line refuses what the config has not, and changes nothing.
            Assert.Contains("setting: privozo.draggableui has no [Clocks] FontSise", host.Run("setting [Clocks] FontSise = 30"));
            // Refused setting lines print an error; the check below shows the config file is left
            // byte for byte as it was.
            Assert.Contains("setting: \"F77\" is not a valid KeyboardShortcut", host.Run("setting [General] EditModeShortcut = F77"));
            Assert.Contains("setting: no plugin some.mod", host.Run("setting some.mod [General] Enabled = false"));
            Assert.Equal(cfg, File.ReadAllText(host.ConfigFile));
        }

        [Fact]
        public void DisabledLoadsNothing()
        {
            string dir;
            // The first session exists only to write the default config file.
            using (var first = new HostSession()) dir = first.ConfigDir;
            string cfg = Path.Combine(dir, "privozo.draggableui.cfg");
            string text = File.ReadAllText(cfg);
            // Searching from `[General]` finds that section's Enabled line and leaves the other
            // one alone.
            int at = text.IndexOf("Enabled = true", text.IndexOf("[General]"));
            // 14 is the length of "Enabled = true", so the whole value is replaced.
            File.WriteAllText(cfg, text.Remove(at, 14).Insert(at, "Enabled = false"));
            using var host = new HostSession(dir);
            Assert.Contains("is disabled in the config; nothing is patched", host.Output);
            Assert.DoesNotContain("piece(s) reported", host.Run("draggableui where"));
            Assert.False(Harmony.HasAnyPatches(Plugin.PluginGUID));
        }

        [Fact]
        public void GamePiecesAreRegisteredAndSavedPlacementsApplied()
        {
            using var host = new HostSession();
            string where = host.Run("draggableui where");
            foreach (string key in new[] { "HealthPanel", "StaminaBar", "HotkeyBar", "Minimap", "MessageTopLeft", "Chat",
                "KeyHints", "InventoryPanel", "CraftingPanel", "Trader", "ConnectPanel" })
                Assert.Contains("DraggableUI: " + key + ":", where);

            // Leaving the world drops every piece; entering it again registers them under their saved placements.
            host.Run("key F4", "drag 100 100 400 300", "key F4", "logout");
            // With no world loaded, F4 no longer turns edit mode on.
            Assert.DoesNotContain("Edit mode on", host.Run("key F4"));
            Assert.Contains("0 piece(s) reported", host.Run("draggableui where"));
            where = host.Run("login", "draggableui where");
            foreach (string key in new[] { "HealthPanel: at (320.8, 223.9)", "Minimap", "InventoryPanel", "ConnectPanel", "example.mod:Compass" })
                Assert.Contains("DraggableUI: " + key, where);
            Assert.DoesNotMatch("Error|Exception", host.Output);

            string dir = host.ConfigDir;
            // The session is ended here so the layouts file can be rewritten before a new session
            // reads it.
            host.Dispose();
            File.WriteAllText(Path.Combine(dir, "privozo.draggableui.layouts.json"),
                "{\"version\":3,\"active\":\"Default\",\"layouts\":{\"Default\":{\"Minimap\":{\"x\":-300,\"y\":-40,\"scale\":1.5}}}}");
            using var again = new HostSession(dir);
            Assert.Contains("Minimap: at (-300, -40) x1.5", again.Run("draggableui where"));
        }

        [Fact]
        public void ConsoleCommandsAnswer()
        {
            using var host = new HostSession();
            Assert.Contains("Created layout \"Raid\"", host.Run("draggableui new Raid"));
            // `clone` copies the active layout, which `new` switched to Raid; `rename` then acts
            // on the clone, now active.
            Assert.Contains("Copied layout \"Raid\" to \"Copy\"", host.Run("draggableui clone Copy"));
            Assert.Contains("Renamed layout \"Copy\" to \"Night Raid\"", host.Run("draggableui rename Night Raid"));
            Assert.Contains("Layout \"Default\" is active.", host.Run("draggableui use Default"));
            Assert.Contains("Deleted layout \"Night Raid\".", host.Run("draggableui delete Night Raid"));
            // A reset on the newly active, empty Default forgets nothing.
            Assert.Contains("reset (0 placement(s) forgotten)", host.Run("draggableui reset"));
            Assert.Contains("DraggableUI: usage: draggableui use NAME", host.Run("draggableui use"));
            Assert.Contains("DraggableUI: draggableui list | use NAME", host.Run("draggableui frobnicate"));
            Assert.Contains("layouts: \"Default\" (0), \"Raid\" (0)", host.Run("draggableui list"));
        }

        [Fact]
        public void LayoutsFileOutlastsARestartAndKeepsUnreadableFilesAside()
        {
            string dir;
            using (var host = new HostSession())
            {
                dir = host.ConfigDir;
                host.Run("draggableui new Raid");
                Assert.Contains("\"Raid\"", File.ReadAllText(host.LayoutsFile));
                // Quitting leaves edit mode, saves what is pending and removes the patches.
                host.Run("key F4", "mouse 1800 1000", "wheel 1", "quit");
                Assert.Contains("\"scale\": 1.05", File.ReadAllText(host.LayoutsFile));
                Assert.False(Harmony.HasAnyPatches(Plugin.PluginGUID));
            }
            // The active layout survives the restart.
            using (var host = new HostSession(dir))
                Assert.Contains("active layout \"Raid\"", host.Run("draggableui list"));

            string file = Path.Combine(dir, "privozo.draggableui.layouts.json");
            File.WriteAllText(file, "{ not json");
            using (var host = new HostSession(dir))
            {
                // An unreadable file is kept verbatim as `.bak`, and the host falls back to
                // Default.
                Assert.Equal("{ not json", File.ReadAllText(file + ".bak"));
                Assert.Contains("active layout \"Default\"", host.Run("draggableui list"));
            }
            File.WriteAllText(file, "{\"version\":2,\"layouts\":{}}");
            // A version 2 file is set aside under a `.v2.bak` name.
            using (var host = new HostSession(dir))
                Assert.True(File.Exists(file + ".v2.bak"));
        }
    }
}
