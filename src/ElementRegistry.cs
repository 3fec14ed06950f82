using System.Collections.Generic;
using UnityEngine;
namespace DraggableUI
{
    /// <summary>
    /// Everything that may be moved, by key.
    /// </summary>
    internal static class ElementRegistry
    {
        /// <summary>
        /// The list keeps registration order for iteration; byKey gives lookup by key. Both must be
        /// changed together.
        /// </summary>
        private static readonly List<UiElement> elements = new List<UiElement>();
        private static readonly Dictionary<string, UiElement> byKey = new Dictionary<string, UiElement>();

        public static IReadOnlyList<UiElement> All => elements;

        public static UiElement Find(string key)
        {
            if (!byKey.TryGetValue(key, out UiElement element)) return null;
            return element;
        }

        /// <summary>The registered element whose root is exactly this transform, or null.</summary>
        public static UiElement FindByRoot(Transform root)
        {
            if (root == null) return null;
            for (int i = 0; i < elements.Count; i++)
                if (elements[i].Root == root) return elements[i];
            return null;
        }

        /// <summary>The registered element whose root is one of the ancestors of <paramref name="t"/>, or null.</summary>
        public static UiElement FindContaining(Transform t)
        {
            // Starts at the parent, so an element whose root is t itself is not returned.
            Transform walker = t != null ? t.parent : null;
            while (walker != null)
            {
                UiElement found = FindByRoot(walker);
                if (found != null) return found;
                walker = walker.parent;
            }
            return null;
        }

        /// <summary>Registers an element; registering the same key again replaces the previous element.</summary>
        public static void Register(UiElement element)
        {
            // Re-registering a key replaces the old element in the list and in byKey.
            if (byKey.TryGetValue(element.Key, out UiElement old))
            {
                elements.Remove(old);
                // The drag handle stays when the replacement has the same root, since that root
                // keeps using it.
                if (old.Kind == ElementKind.Window && old.Root != element.Root)
                    WindowDragHandle.Detach(old);
            }
            byKey[element.Key] = element;
            elements.Add(element);
            Plugin.Log.LogDebug($"{element.Key} -> {element.TransformPath} (default {element.Default}, canvas {(element.Canvas != null ? element.Canvas.name : "none")})");
            // Applies the stored placement without clamping; the clamp is left to the driver's
            // deferred request.
            element.Apply(false);
            if (Plugin.Driver != null)
                Plugin.Driver.RequestDeferredClamp();
        }

        /// <summary>Removes a registration; false where the key is unknown.</summary>
        public static bool Unregister(string key)
        {
            if (!byKey.TryGetValue(key, out UiElement element)) return false;
            byKey.Remove(key);
            elements.Remove(element);
            if (element.Kind == ElementKind.Window) WindowDragHandle.Detach(element);
            Plugin.Log.LogDebug($"{key}: unregistered");
            return true;
        }

        /// <summary>Re-applies every live element from the stored layout.</summary>
        public static void ApplyAll(bool clamp)
        {
            // Elements whose objects were destroyed are skipped, not removed.
            foreach (UiElement element in elements)
            {
                if (element.IsAlive) element.Apply(clamp);
            }
        }

        /// <summary>Clears every placement of the active layout file and puts the game defaults back at once.</summary>
        public static int ResetAll()
        {
            int removed = LayoutStore.ResetActive();
            // Unclamped, so every element returns exactly to the game defaults.
            ApplyAll(false);
            return removed;
        }

        /// <summary>The anchor frame a registered element currently has, or null where the element or its root is missing.</summary>
        public static AnchorFrame? FrameOf(string key)
        {
            UiElement element = Find(key);
            if (element == null || element.Root == null) return null;
            return AnchorFrame.Of(element.Root);
        }

        /// <summary>Drops every registration.</summary>
        public static void Clear()
        {
            elements.Clear();
            byKey.Clear();
            // Reported frames are cleared with the registrations so the next registration reports
            // them again.
            UiElement.ForgetReportedFrames();
            DraggableApi.Restore();
        }
    }
}
