/*
 * Drives the layout panel as a player would, through host lines: `key F4` enters edit mode, clicks
 * land on fixed screen points named by the constants below, and `type` and `key` lines fill the
 * name field. Each test starts its own HostSession, so no state carries between tests. Results are
 * read back from the host's `show` output, the `draggableui` console answers, and the layouts file
 * that each panel action writes.
 */
using System;
using System.IO;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Job 7: the layout panel in edit mode, clicked and typed into through the host.</summary>
    public class LayoutPanelTests
    {
        // Screen points (1920x1080, y up) of the panel's buttons under the banner. Active and New lie over the
        // BuildHud and RealClock overlays, drawn later: the panel's own canvas (sorting 32001) must take the click.
        const string Active = "click 836 1016", New = "click 988 1016", Clone = "click 1066 1016",
            Rename = "click 1144 1016", Delete = "click 1222 1016", Ok = "click 1144 946", Cancel = "click 1222 946";

        [Fact]
        public void PanelSwitchesCreatesClonesAndRenames()
        {
            // The layout "Raid" starts active and empty, while "Default" holds a Minimap
            // placement, so switching to Default shows in `where`.
            string dir = Path.Combine(Path.GetTempPath(), "draggableui-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "privozo.draggableui.layouts.json"), "{\"version\":3,\"active\":\"Raid\",\"layouts\":"
                + "{\"Default\":{\"Minimap\":{\"x\":-300,\"y\":-40,\"scale\":1.5}},\"Raid\":{}}}");
            using var host = new HostSession(dir);
            // The click below the Active button picks Default from the opened list, which applies
            // its saved Minimap placement.
            host.Run("key F4", Active, "click 836 972");
            Assert.Contains("Minimap: at (-300, -40) x1.5", host.Run("draggableui where"));

            // Night is created, then cloned; Return accepts the clone's offered name, and Rename
            // turns that clone into Day. The file should end with Night empty, Day active and no
            // "Night copy" left.
            host.Run(New, "type Night", "key Return", Clone, "key Return", Rename, "type Day", Ok);
            string file = File.ReadAllText(host.LayoutsFile);
            Assert.Contains("\"active\": \"Day\"", file);
            Assert.Contains("\"Night\": {}", file);
            Assert.DoesNotContain("Night copy", file);
            Assert.Contains("\"Day\"", host.Run("show Active/Text"));
        }

        [Fact]
        public void BadNamesShowTheirErrorAndTheFieldStaysOpen()
        {
            using var host = new HostSession();
            // Return on an empty field leaves the field open and shows the empty-name error.
            host.Run("key F4", New, "key Return");
            Assert.Contains("\"Type a name for the layout.\"", host.Run("show Error/Text"));
            // The lowercase "default" is refused as a duplicate of "Default".
            host.Run("type default", "key Return");
            Assert.Contains("There is already a layout named \"Default\".", host.Run("show Error/Text"));

            // The refocused field selects its text, so the typing replaces it, cut at 40 characters.
            host.Run("type " + new string('x', 45));
            // Of the 45 typed characters only 40 reach the field.
            Assert.Contains("\"" + new string('x', 40) + "\"", host.Run("show NameInput/TextArea/Text"));
            host.Run("key Return");
            Assert.Contains("\"" + new string('x', 40) + "\": {}", File.ReadAllText(host.LayoutsFile));
        }

        [Fact]
        public void DeleteAsksFirstAndIsOffForTheLastLayout()
        {
            using var host = new HostSession();
            // With Default as the only layout, Delete opens no question.
            host.Run("key F4", Delete);
            Assert.Contains("(0 shown)", host.Run("show DeleteQuestion"));

            // The console's `new` makes Raid active, so Delete asks about Raid.
            host.Run("draggableui new Raid", Delete);
            Assert.Contains("Delete layout \"Raid\"?", host.Run("show DeleteQuestion/Question"));
            Assert.Contains("\"Raid\"", File.ReadAllText(host.LayoutsFile));
            // Raid leaves the file only after Ok, and Default becomes active again.
            host.Run(Ok);
            Assert.DoesNotContain("\"Raid\"", File.ReadAllText(host.LayoutsFile));
            Assert.Contains("\"Default\"", host.Run("show Active/Text"));
        }

        [Fact]
        public void EscapeAndCancelCloseTheOpenPartBeforeEditMode()
        {
            using var host = new HostSession();
            host.Run("key F4", New, "type Raid", "key Escape");
            string shown = host.Run("show LayoutPanel");
            Assert.DoesNotContain("NameBox", shown);
            Assert.Contains("LayoutPanel/Title", shown);

            // Escape closes the open list but leaves the panel's title in place.
            host.Run(Active, "key Escape");
            Assert.Contains("(2 shown)", host.Run("show LayoutPanel/Title"));
            Assert.DoesNotContain("LayoutPanel/List", host.Run("show LayoutPanel"));
            host.Run(Rename, Cancel);
            Assert.DoesNotContain("NameBox", host.Run("show LayoutPanel"));

            // With nothing left open, Escape ends edit mode without also opening the game menu.
            Assert.Contains("Edit mode off", host.Run("key Escape"));
            Assert.DoesNotContain("MenuRoot", host.Run("show Menu"));
            Assert.DoesNotContain("Raid", host.Run("draggableui list"));
        }

        [Fact]
        public void KeysTypedIntoTheFieldReachNoGameKey()
        {
            using var host = new HostSession();
            host.Run("key F4", New);
            // F4, Tab and Alpha1 go into the name field, not to edit mode, the inventory or the
            // hotbar.
            string typed = host.Run("key F4", "key Tab", "key Alpha1", "type a");
            Assert.DoesNotContain("Edit mode off", typed);
            Assert.Contains("\"a\"", host.Run("show NameInput/TextArea/Text"));
            Assert.Contains("(0 shown)", host.Run("show InventoryGui/root"));
            Assert.Contains("(1 shown)", host.Run("show Slot1/equiped"));

            // Once the field closes the same key reaches the game again.
            host.Run(Cancel, "key Tab");
            // After Cancel, Tab opens the inventory again.
            Assert.Contains("InventoryGui/root/Player", host.Run("show InventoryGui/root"));
        }
    }
}
