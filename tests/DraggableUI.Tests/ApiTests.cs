/*
 * These tests check the API that other mods use to register pieces with the plugin. In the first,
 * the example mod registers through its own copy of the shim, and its compass is dragged and
 * reset. In the second, the plugin is disabled and every public shim call must answer false or
 * null. In the third, DraggableApi is called directly with empty keys and GUIDs, then with an
 * unregistered piece, then with a root destroyed while registered. Each test reads the session's
 * printed output and the replies to console commands such as "draggableui where" and "show".
 */
using System;
using System.Linq;
using System.Reflection;
using ExampleHost;
using UnityEngine;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Job 18: the API for other mods, through the example mod's copy of the shim, and its refusals.</summary>
    public class ApiTests
    {
        [Fact]
        public void ExampleModPieceThroughTheShim()
        {
            // Starting the session loads the example mod, so its registration lines are already in
            // Output before any command runs.
            using var host = new HostSession();
            Assert.Contains("HUD piece \"Example compass\" registered as example.mod:Compass", host.Output);
            Assert.Contains("registered: True; placement (0.00, -240.00) x1", host.Output);
            Assert.Contains("extra slots active: True; extra slot at (0, 4): Equipment", host.Output);
            Assert.Contains("example.mod:Compass: at (0, -240) x1", host.Run("draggableui where"));
            // The drag is 300 px upward and the placement moves from -240 to -529, which is 289
            // px, or 300 minus the 11 px drag threshold noted in the edit-mode tests.
            string drag = host.Run("key F4", "drag 960 820 960 520", "key F4");
            Assert.Contains("placement applied: example.mod:Compass; placement (0.00, -529.00) x1", drag);
            Assert.Contains("example.mod:Compass: at (0, -529) x1", host.Run("draggableui where"));
            // Reset returns the piece to the placement it was registered with, and the screen rect
            // checked next is its default one.
            Assert.Contains("placement applied: example.mod:Compass; placement (0.00, -240.00) x1", host.Run("draggableui reset"));
            Assert.Contains("GUI/hud/hudroot/ExampleCompass [880, 820 160x40]", host.Run("show ExampleCompass"));
        }

        [Fact]
        public void DisabledEveryShimCallAnswersFalseOrNull()
        {
            // With Enabled = false, the example mod's startup calls already report not listening,
            // not registered and no extra slots.
            using var host = new HostSession(configText: "[General]\nEnabled = false\n");
            Assert.Contains("listening for placements: False", host.Output);
            Assert.Contains("registered: False; no placement", host.Output);
            Assert.Contains("extra slots active: False; extra slot at (0, 4): none", host.Output);
            Type shim = typeof(ExampleMod).Assembly.GetType("YourMod.DraggableUIShim");
            foreach (MethodInfo call in shim.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                object[] args = call.GetParameters().Select(p => Arg(p.ParameterType)).ToArray();
                // A void method gives null from Invoke, so it passes the check as well as methods
                // that return false or null.
                object answer = call.Invoke(null, args);
                Assert.True(answer == null || false.Equals(answer), call.Name + " answered " + answer);
            }
            // No refused call may log an error while the plugin is off.
            Assert.DoesNotContain("[Error", host.Output);
        }

        /// <summary>
        /// Each parameter gets a value by type. Ref and out parameters get null, which Invoke fills
        /// in. Any other type gets Activator.CreateInstance, so a float or Vector2 arrives as zero.
        /// </summary>
        private static object Arg(Type type) => type == typeof(string) ? "example.mod"
            : type == typeof(Action<string>) ? new Action<string>(key => { })
            : type == typeof(RectTransform) ? NewPiece()
            : type.IsByRef ? null : Activator.CreateInstance(type);

        /// <summary>
        /// This needs a running HostSession, because the new 100x40 piece is parented under the HUD
        /// root through Hud.instance.
        /// </summary>
        private static RectTransform NewPiece()
        {
            var root = (RectTransform)new GameObject("TestPiece", typeof(RectTransform)).transform;
            root.SetParent(Hud.instance.m_rootObject.transform, false);
            root.sizeDelta = new Vector2(100f, 40f);
            return root;
        }

        [Fact]
        public void ApiRefusesEmptyNamesAndDeadRootsAndForgetsUnregistered()
        {
            using var host = new HostSession();
            RectTransform root = NewPiece();
            // Setting this false only re-evaluates the tint in this stub, whereas Unity's
            // Selectable also clears the EventSystem selection when the selected object is this
            // one.
            Assert.False(DraggableApi.RegisterHudPiece("", "Piece", "Piece", root));
            Assert.False(DraggableApi.RegisterWindow("test.mod", null, "Piece", root));
            Assert.False(DraggableApi.IsRegistered(null, "Piece"));
            Assert.Contains("without a plugin GUID or a key (guid \"\", key \"Piece\"); refused", host.Output);

            // Unregister forgets the window and leaves it on screen.
            Assert.True(DraggableApi.RegisterWindow("test.mod", "Piece", null, root));
            Assert.Contains("window \"Piece\" registered as test.mod:Piece", host.Output);
            Assert.True(DraggableApi.Unregister("test.mod", "Piece"));
            // A second Unregister answers false, because the first already removed the entry.
            Assert.False(DraggableApi.Unregister("test.mod", "Piece"));
            Assert.False(DraggableApi.IsRegistered("test.mod", "Piece"));
            Assert.DoesNotContain("test.mod:Piece", host.Run("draggableui where"));
            // The object is still under hudroot after Unregister, because unregistering only drops
            // the registry entry.
            Assert.Contains("hudroot/TestPiece", host.Run("show TestPiece"));

            // A root that died: the piece is gone, and the dead root is refused.
            Assert.True(DraggableApi.RegisterHudPiece("test.mod", "Piece", "Piece", root));
            UnityEngine.Object.Destroy(root.gameObject);
            // A frame is run so that the destroyed root is seen as gone before the checks.
            host.Run("frames 1");
            Assert.False(DraggableApi.IsRegistered("test.mod", "Piece"));
            Assert.False(DraggableApi.TryGetPlacement("test.mod", "Piece", out Vector2 position, out float scale));
            // A failed TryGetPlacement sets its out values to zero position and scale 1.
            Assert.Equal((Vector2.zero, 1f), (position, scale));
            Assert.False(DraggableApi.Reset("test.mod", "Piece"));
            Assert.False(DraggableApi.RegisterHudPiece("test.mod", "Piece", "Piece", root));
            Assert.Contains("test.mod:Piece: root not found", host.Output);
        }
    }
}
