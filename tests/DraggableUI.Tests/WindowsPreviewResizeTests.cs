using System.IO;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Jobs 8 to 10: windows dragged while open, preview of hidden pieces, clamping after a resize.</summary>
    public class WindowsPreviewResizeTests
    {
        [Fact]
        public void OpenWindowMovesByItsBackgroundWithoutEditMode()
        {
            using var host = new HostSession();
            host.Run("key Tab", "drag 300 600 500 500");
            Assert.Contains("InventoryPanel: at (300, -220) x1; default (100, -120) x1", host.Run("draggableui where"));
            Assert.Contains("GUI/InventoryGui/root/Player [300, 440 600x420]", host.Run("show root/Player"));
            Assert.Contains("\"InventoryPanel\": {\n        \"x\": 300.0,\n        \"y\": -220.0",
                File.ReadAllText(host.LayoutsFile).Replace("\r", ""));
        }

        [Fact]
        public void ControlsInsideAWindowKeepThePointer()
        {
            using var host = new HostSession();
            // A plain click on the background, a drag from the Close button, then a drag on the recipe list
            // (a scroll view) whose first step stays under the list's drag threshold.
            host.Run("key Tab", "click 300 600", "drag 678 938 400 800");
            host.Run("mouse 1100 800", "hold Mouse0", "mouse 1100 806", "mouse 1100 850", "mouse 1100 900", "release Mouse0");
            string where = host.Run("draggableui where");
            Assert.Contains("InventoryPanel: at (100, -120) x1", where);
            Assert.Contains("CraftingPanel: at (1000, -120) x1", where);
            Assert.Contains("RecipeList/Content [1010, 160 280x800]", host.Run("show RecipeList/Content"));
            Assert.False(File.Exists(host.LayoutsFile));
            host.Run("click 678 938");
            Assert.Contains("(0 shown)", host.Run("show root/Player"));
        }

        [Fact]
        public void HiddenPieceShowsACopyForThreeSeconds()
        {
            using var host = new HostSession();
            host.Run("key F4");
            Assert.Contains("Overlay_EventBar/PreviewButton/Text [1103, 903 64x20] \"Preview\"", host.Run("show Overlay_EventBar"));
            host.Run("click 1130 913");
            Assert.Contains("DraggableUI_Previews/DraggableUI_Preview_EventBar [750, 900 420x60]", host.Run("show Preview_EventBar"));
            Assert.Contains("(0 shown)", host.Run("show hudroot/EventBar"));
            // A second click at 1 s replaces the copy, which then lives its own 3 s.
            host.Run("frames 50", "click 1130 913");
            Assert.Contains("(3 shown)", host.Run("show Preview_EventBar"));
            host.Run("frames 120");
            Assert.Contains("(3 shown)", host.Run("show Preview_EventBar"));
            host.Run("frames 40");
            Assert.Contains("(0 shown)", host.Run("show Preview_EventBar"));

            // A message previews itself: the game shows a message instead of a copy.
            host.Run("click 40 865");
            Assert.Contains("TopLeftMessage/Text [74, 852 470x36] \"DraggableUI preview\"", host.Run("show TopLeftMessage/Text"));
            Assert.Contains("(0 shown)", host.Run("show Preview_MessageTopLeft"));
        }

        /// <summary>The health panel dragged in edit mode against the right edge of the 1920x1080 screen.</summary>
        private static HostSession HealthPanelAtRightEdge()
        {
            var host = new HostSession();
            host.Run("key F4", "mouse 100 60", "hold Mouse0", "mouse 120 60", "mouse 1919 60", "release Mouse0", "key F4");
            return host;
        }

        [Fact]
        public void ResizeClampsPiecesOnScreenAndTheFirstSizePutsThemBack()
        {
            using var host = HealthPanelAtRightEdge();
            Assert.Contains("HealthPanel: at (1780, 30) x1; default (30, 30) x1; layout entry (1780, 30) x1", host.Run("draggableui where"));
            host.Run("screen 800 600", "frames 3");
            Assert.Contains("HealthPanel: at (660, 30) x1; default (30, 30) x1; layout entry (1780, 30) x1", host.Run("draggableui where"));
            Assert.Contains("hudroot/HealthPanel [660, 30 140x140]", host.Run("show hudroot/HealthPanel"));
            Assert.Contains("\"x\": 1780.0", File.ReadAllText(host.LayoutsFile));
            host.Run("screen 1920 1080", "frames 3");
            Assert.Contains("HealthPanel: at (1780, 30) x1", host.Run("draggableui where"));
            Assert.Contains("hudroot/HealthPanel [1780, 30 140x140]", host.Run("show hudroot/HealthPanel"));
            // Scaling a piece while it is clamped keeps its place in the layout.
            host.Run("screen 800 600", "frames 3", "key F4", "mouse 700 100", "wheel 1", "key F4");
            Assert.Contains("HealthPanel: at (653, 30) x1.05; default (30, 30) x1; layout entry (1780, 30) x1.05", host.Run("draggableui where"));
        }

        [Fact]
        public void ResizeWhileTheHudIsHiddenClampsWhenItShows()
        {
            using var host = HealthPanelAtRightEdge();
            host.Run("hidehud", "screen 800 600", "frames 5");
            Assert.Contains("HealthPanel: at (1780, 30) x1", host.Run("draggableui where"));
            host.Run("hidehud");
            Assert.Contains("HealthPanel: at (660, 30) x1; default (30, 30) x1; layout entry (1780, 30) x1", host.Run("draggableui where"));
        }
    }
}
