/*
 * These tests drive edit mode through a HostSession with simulated keys, held modifiers, mouse
 * moves, drags, clicks and wheel steps. They check the result in three places: the lines of
 * "draggableui where", the "show" output for objects, and the layouts and config files on disk.
 * The cases cover entering and leaving edit mode, refusals and forced exits, moving, scaling and
 * resetting the health panel, and stepping the grid. They also check that player input is blocked
 * and that a layouts file changed outside the game is reloaded.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Jobs 5 and 6: edit mode with the keyboard and mouse, and the grid. The health panel sits at
    /// (30, 30) 140x140 on a 1920x1080 screen with no other overlay over it.</summary>
    public class EditModeTests
    {
        /// <summary>
        /// This is the start of the health panel's "show" line. Tests append "x, y wxh]" to it to
        /// compare the panel's screen rect.
        /// </summary>
        private const string Health = "GUI/hud/hudroot/HealthPanel [";

        /// <summary>
        /// First throws when no line starts with the key, so a piece missing from the report fails
        /// the test at this point.
        /// </summary>
        private static string Where(HostSession host, string key) =>
            host.Run("draggableui where").Split('\n').First(l => l.StartsWith("DraggableUI: " + key + ":"));

        [Fact]
        public void F4TogglesWithBannerAndOverlaysAndSavesWhenItEnds()
        {
            using var host = new HostSession();
            Assert.Contains("Edit mode on", host.Run("key F4"));
            Assert.Contains("\"DraggableUI edit mode", host.Run("show DraggableUI_EditCanvas/Banner/Text"));
            // The names are taken from the overlay objects' paths, so the next check catches any
            // piece that has two overlays.
            string[] overlays = Regex.Matches(host.Run("show DraggableUI_EditCanvas/Overlay_"),
                @"^DraggableUI_EditCanvas/Overlay_([^/ ]+) \[", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(overlays.Length, overlays.Distinct().Count());
            Assert.Contains("Minimap", overlays);
            Assert.DoesNotContain("InventoryPanel", overlays);   // a closed window has none
            Assert.Contains("Overlay_HealthPanel [30, 30 140x140]", host.Run("show Overlay_HealthPanel"));
            // The cursor is unlocked while editing and is locked again once edit mode ends.
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            host.Run("mouse 100 100", "wheel 1");
            // Nothing is written while editing. The scale change reaches the file only when the
            // second F4 ends edit mode.
            Assert.False(File.Exists(host.LayoutsFile));
            Assert.Contains("Edit mode off, layout saved", host.Run("key F4"));
            // One wheel step up from scale 1 gives 1.05.
            Assert.Contains("\"scale\": 1.05", File.ReadAllText(host.LayoutsFile));
            // "(0 shown)" means no object under the edit canvas is still active.
            Assert.Contains("(0 shown)", host.Run("show DraggableUI_EditCanvas"));
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void RefusedWhileBlockedAndEndedWhenTheConsoleOpens()
        {
            using var host = new HostSession();
            // Being dead blocks entering edit mode, and after respawn the same key works.
            host.Run("die");
            string refused = host.Run("key F4");
            Assert.Contains("[Message] DraggableUI: cannot edit while dead", refused);
            Assert.DoesNotContain("Edit mode on", refused);
            host.Run("respawn");
            Assert.Contains("Edit mode on", host.Run("key F4"));
            string ended = host.Run("console");
            Assert.Contains("Edit mode ended: with the console open", ended);
            Assert.Contains("Edit mode off, layout saved", ended);
            Assert.DoesNotContain("Edit mode on", host.Run("key F4"));   // typing into the console
        }

        [Fact]
        public void DragMovesThePieceAndSavesWhenTheDragEnds()
        {
            using var host = new HostSession();
            // The drag is 600 px downward, and after the 11 px threshold the piece moves 589 px,
            // so its y goes from 30 to 619.
            host.Run("key F4", "drag 100 100 100 700");
            // The piece follows from where the drag began: 11 px (the drag threshold) past the press point.
            Assert.Contains("HealthPanel: at (30, 619) x1; default (30, 30) x1; layout entry (30, 619) x1", Where(host, "HealthPanel"));
            Assert.Contains(Health + "30, 619 140x140]", host.Run("show hudroot/HealthPanel"));
            string saved = File.ReadAllText(host.LayoutsFile);
            Assert.Contains("\"HealthPanel\"", saved);
            Assert.Contains("\"y\": 619.0", saved);
        }

        [Fact]
        public void WheelAndCtrlDragScaleWithinMinAndMaxScale()
        {
            using var host = new HostSession();
            // The point (60, 60) lies inside the panel's rect at (30, 30) 140x140, so the wheel
            // scales that piece.
            host.Run("key F4", "mouse 60 60", "wheel 1");
            Assert.Contains("at (30, 30) x1.05", Where(host, "HealthPanel"));
            // Twelve steps down from 1.05 end at 0.5, so the scale stops at its minimum instead of
            // going lower.
            host.Run(Enumerable.Repeat("wheel -1", 12).ToArray());
            Assert.Contains("at (30, 30) x0.5", Where(host, "HealthPanel"));
            // Ctrl-dragging far upward stops at scale 2, and the shown size doubles from 140x140
            // to 280x280.
            host.Run("hold LeftControl", "drag 60 60 60 700", "release LeftControl");
            Assert.Contains("at (30, 30) x2", Where(host, "HealthPanel"));
            Assert.Contains(Health + "30, 30 280x280] scale 2", host.Run("show hudroot/HealthPanel"));
        }

        [Fact]
        public void RightClickResetsAndSaves()
        {
            using var host = new HostSession();
            host.Run("key F4", "drag 100 100 100 700");
            // The right click lands at (100, 700), where the panel sits after the drag.
            Assert.Contains("HealthPanel reset to its default placement", host.Run("click 100 700 right"));
            Assert.Contains("at (30, 30) x1; default (30, 30) x1; layout entry none", Where(host, "HealthPanel"));
            Assert.Contains(Health + "30, 30 140x140]", host.Run("show hudroot/HealthPanel"));
            // A reset removes the layout entry, so the panel's key leaves the saved file.
            Assert.DoesNotContain("HealthPanel", File.ReadAllText(host.LayoutsFile));
        }

        [Fact]
        public void ModifierWheelStepsTheGridAndWritesGridSpacingWhenEditModeEnds()
        {
            using var host = new HostSession();
            // With Shift and Ctrl both held, the wheel steps the grid spacing instead of scaling
            // the piece under the pointer.
            host.Run("key F4", "mouse 60 60", "hold LeftShift", "hold LeftControl");
            Assert.Contains("[Message] DraggableUI: grid 100", host.Run("wheel 1"));
            Assert.Contains("[Message] DraggableUI: grid 200", host.Run("wheel 1"));
            Assert.Contains("[Message] DraggableUI: grid 100", host.Run("wheel -1"));
            host.Run("release LeftShift", "release LeftControl");
            Assert.Contains("+ wheel: grid 100\"", host.Run("show Banner/Text"));
            Assert.Contains("at (30, 30) x1;", Where(host, "HealthPanel"));   // the piece under the pointer is not scaled
            // The config still holds the starting 50, because the spacing is written only when
            // edit mode ends.
            Assert.Contains("GridSpacing = 50", File.ReadAllText(host.ConfigFile));
            host.Run("key F4");
            Assert.Contains("GridSpacing = 100", File.ReadAllText(host.ConfigFile));
        }

        [Fact]
        public void ASpacingOffTheRungStepsToTheNearestRung()
        {
            using var host = new HostSession();
            // A spacing of 30 falls between the rungs 25 and 50, so one step down snaps to 25 and
            // the next goes to 20.
            host.Run("setting [Grid] GridSpacing = 30", "key F4", "hold LeftShift", "hold LeftControl");
            Assert.Contains("grid 25", host.Run("wheel -1"));
            Assert.Contains("grid 20", host.Run("wheel -1"));
        }

        [Fact]
        public void PlayerDoesNotMoveAndTheWheelDoesNotZoomWhileEditing()
        {
            using var host = new HostSession();
            host.Run("key F4", "mouse 1300 500", "hold W", "frames 20", "release W", "wheel 3");
            Assert.Contains("Player pos (0, 0, 0)", host.Run("show Player"));
            // While editing, the camera's zoom stays at 4. After leaving edit mode, the same three
            // wheel steps bring it to 1.
            Assert.Contains("zoom 4", host.Run("show Main Camera"));
            host.Run("key F4", "hold W", "frames 20", "release W", "wheel 3");
            Assert.DoesNotContain("Player pos (0, 0, 0)", host.Run("show Player"));
            Assert.Contains("zoom 1", host.Run("show Main Camera"));
        }

        [Fact]
        public void EscapeEndsEditModeAndSavesBeforeTheMenuOpens()
        {
            using var host = new HostSession();
            host.Run("key F4", "mouse 60 60", "wheel 1");
            // Escape ends edit mode and saves it, and that same press does not open the menu.
            Assert.Contains("Edit mode off, layout saved", host.Run("key Escape"));
            Assert.Contains("\"scale\": 1.05", File.ReadAllText(host.LayoutsFile));
            Assert.Contains("(0 shown)", host.Run("show MenuRoot"));
            // A second Escape, with edit mode already off, opens the menu.
            Assert.DoesNotContain("(0 shown)", host.Run("key Escape", "show MenuRoot"));
        }

        [Fact]
        public void EnteringReloadsALayoutsFileChangedOnDiskButNotItsOwnSave()
        {
            using var host = new HostSession();
            // The file is written behind the plugin's back, so the placement stays unchanged until
            // edit mode is entered.
            File.WriteAllText(host.LayoutsFile,
                "{\"version\":3,\"active\":\"Default\",\"layouts\":{\"Default\":{\"Minimap\":{\"x\":-300,\"y\":-40,\"scale\":1.5}}}}");
            Assert.Contains("Minimap: at (-20, -20) x1;", Where(host, "Minimap"));
            Assert.Contains("Layouts file changed on disk; reloaded", host.Run("key F4"));
            Assert.Contains("Minimap: at (-300, -40) x1.5", Where(host, "Minimap"));
            host.Run("key F4");
            // Leaving edit mode saved the file, and entering again does not treat that save as an
            // outside change.
            Assert.DoesNotContain("reloaded", host.Run("key F4"));
        }
    }
}
