using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Job 17: BetterArchery's quiver switched off for the session or kept, its grave check guarded, its quiver bar a piece.</summary>
    public class OtherModTests
    {
        [Fact]
        public void QuiverSwitchedOffOrKeptAsUseBetterArcheryQuiverSays()
        {
            using (var host = new HostSession(betterArchery: true))
            {
                Assert.Contains("its quiver is switched off for this session (its config file is not changed)", host.Output);
                Assert.Contains("extra slots active: True", host.Output);
                // Another of its settings changed while playing saves its file, which keeps its quiver on.
                host.Run("setting ishid4.mods.betterarchery [Quiver] Enable Quiver Hud = false");
                string file = File.ReadAllText(Path.Combine(host.ConfigDir, "ishid4.mods.betterarchery.cfg"));
                Assert.Contains("Enable Quiver = true", file);
                Assert.Contains("Enable Quiver Hud = false", file);
                ConfigFile config = Chainloader.PluginInfos[BetterArchery.BetterArcheryPlugin.Guid].Instance.Config;
                Assert.True(config.TryGetEntry("Quiver", "Enable Quiver", out ConfigEntry<bool> quiver) && !quiver.Value);
                Assert.DoesNotContain("QuiverHotkeyBar", host.Run("show QuiverHotkeyBar"));
                // Guarded: BetterArchery's grave check would move the helmet out of its slot into the grid.
                Assert.Contains("its grave check is skipped while this mod's slots are on", host.Output);
                host.Run("equip HelmetBronze", "die", "grave");
                Assert.Contains("(0, 4) Bronze helmet", host.Run("items"));
            }
            using (var host = new HostSession(betterArchery: true, configText: "[ExtraSlots]\nUseBetterArcheryQuiver = true\n"))
            {
                Assert.Contains("is loaded with its quiver on, and it keeps it", host.Output);
                Assert.Contains("Extra slots: off this session", host.Output);
                Assert.Contains("extra slots active: False; extra slot at (0, 4): none", host.Output);
                Assert.Contains("quiver bar moved out of HotKeyBar to the HUD root", host.Output);
                Assert.Contains("GUI/hud/hudroot/QuiverHotkeyBar [636, 996 140x64]", host.Run("show QuiverHotkeyBar"));
                Assert.Contains("BetterArcheryQuiverHud: at (636, -20) x1", host.Run("draggableui where"));
                // The layout panel covers the bar's middle; the drag starts at its left edge.
                host.Run("key F4", "drag 645 1020 645 700", "key F4");
                Assert.Contains("BetterArcheryQuiverHud: at (636, -329) x1", host.Run("draggableui where"));
            }
        }
    }
}
