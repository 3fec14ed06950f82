using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI
{
    // Shows a short-lived copy of a window so the player can see what will be
    // dragged, without touching the real window. The copy is stripped of
    // everything but drawing and layout, cannot be clicked, follows its
    // original's transform and is destroyed after a few seconds.
    internal static class PreviewClone
    {
        // How long a copy lives before it is destroyed.
        public const float Seconds = 3f;

        // The copies go under their own object at the HUD root rather than under
        // a window, so destroying them never leaves the window's hierarchy in a mess.
        private const string HolderName = "DraggableUI_Previews";
        /// <summary>
        /// Cached across calls, and rebuilt when it was destroyed or when the HUD root it sat under
        /// has changed.
        /// </summary>
        private static RectTransform holder;

        private static Transform HolderUnder(Transform hudRoot)
        {
            // A destroyed holder compares equal to null in Unity, so a HUD that was torn down and
            // rebuilt gets a fresh holder under the new root.
            if (holder == null || holder.parent != hudRoot)
            {
                var go = new GameObject(HolderName, typeof(RectTransform));
                holder = go.transform as RectTransform;
                holder.SetParent(hudRoot, false);
                // Stretched over the whole HUD root with zero offsets, so copies moved in with
                // world position kept land where they were.
                holder.anchorMin = Vector2.zero;
                holder.anchorMax = Vector2.one;
                holder.offsetMin = Vector2.zero;
                holder.offsetMax = Vector2.zero;
                // Last sibling, so the copies draw over the HUD's other children.
                holder.SetAsLastSibling();
            }
            return holder;
        }

        // One copy per element at a time. Stamping a second one over the first
        // would let the first one's destroy-timer kill it early.
        private static readonly Dictionary<string, Entry> live = new Dictionary<string, Entry>();
        private sealed class Entry
        {
            public UiElement Element;
            public RectTransform Rect;
        }

        public static void Show(UiElement e)
        {
            if (e == null || e.Root == null) return;

            // A window that knows how to preview itself does so; only the others
            // get the throwaway copy below.
            if (e.PreviewAction != null) { e.PreviewAction(); return; }

            // Any copy still showing for this key is destroyed first, so its pending timer cannot
            // remove the new copy.
            Hide(e.Key);

            // Copy the window next to its original; the original is never reparented. The copy is
            // made under an inactive object and made inactive itself before it moves next to its
            // original, so none of its copied game behaviours wakes before Strip removes them.
            var parking = new GameObject("DraggableUI_PreviewParking");
            parking.SetActive(false);
            var clone = Object.Instantiate(e.Root.gameObject, parking.transform);
            clone.SetActive(false);
            clone.transform.SetParent(e.Root.parent, false);
            Object.Destroy(parking);
            clone.name = "DraggableUI_Preview_" + e.Key;
            // Placed right after its original so it draws just above it.
            clone.transform.SetSiblingIndex(e.Root.GetSiblingIndex() + 1);
            // Stripped before it is activated below, so no copied game behaviour gets to run on
            // the copy.
            Strip(clone);

            // If the window's visible face is a child object, make sure the copy
            // of that child is active so the copy shows something.
            var face = e.VisibilityObject;
            if (face != null && face != e.Root.gameObject)
            {
                // Found by sibling-index path, because the copy's children are new objects and
                // cannot be matched by reference.
                Transform match = Counterpart(face.transform, e.Root, clone.transform);
                if (match != null) match.gameObject.SetActive(true);
                else Plugin.Log.LogDebug("Preview of " + e.Key + ": " + face.name + " has no counterpart in the copy; the copy may show nothing");
            }

            // A copy that answers nothing: fully visible, not interactable and
            // not blocking raycasts.
            var group = clone.GetComponent<CanvasGroup>();
            if (group == null) group = clone.AddComponent<CanvasGroup>();
            group.alpha = 1f;
            group.interactable = false;
            group.blocksRaycasts = false;
            clone.SetActive(true);

            // An inactive parent hides an active child. If the copy has nowhere
            // active to stand, move it up to the nearest active ancestor, keeping
            // its world position.
            if (!clone.activeInHierarchy)
            {
                // The search starts from the original's parent, which is where the copy was
                // created.
                Transform at = e.Root.parent;
                while (at != null && !at.gameObject.activeInHierarchy) at = at.parent;
                if (at == null)
                {
                    // Nothing active above it: there is nowhere to show the copy.
                    Object.Destroy(clone);
                    Plugin.Log.LogDebug("Preview of " + e.Key + ": no active ancestor to show it under");
                    return;
                }
                // True keeps the world position, so the copy still appears over its original after
                // the move.
                clone.transform.SetParent(at, true);
                clone.transform.SetAsLastSibling();
            }

            // Only now that the copy is active: an inactive Animator ignores SetBool and starts
            // again from its defaults when it is activated.
            foreach (var animator in clone.GetComponentsInChildren<Animator>()) ForceVisible(animator);

            // A copy that ended up directly under the HUD root goes into the
            // previews holder instead.
            var hudRoot = Hud.instance != null && Hud.instance.m_rootObject != null
                ? Hud.instance.m_rootObject.transform : null;
            if (hudRoot != null && clone.transform.parent == hudRoot)
            {
                clone.transform.SetParent(HolderUnder(hudRoot), true);
                clone.transform.SetAsLastSibling();
            }

            // The entry is recorded only once the copy is really shown; the early returns above
            // leave no bookkeeping behind.
            live[e.Key] = new Entry { Element = e, Rect = clone.transform as RectTransform };
            // The timed destroy does not touch the dictionary; Follow prunes the entry once the
            // copy reads as null.
            Object.Destroy(clone, Seconds);
            Plugin.Log.LogDebug("Preview of " + e.Key + " for " + Seconds + " s");
        }

        // Destroy the copy for a key now and drop its bookkeeping.
        public static void Hide(string key)
        {
            if (live.TryGetValue(key, out var entry))
            {
                if (entry.Rect != null) Object.Destroy(entry.Rect.gameObject);
                // Removing an absent key is harmless, but the lookup also gives the copy to
                // destroy.
                live.Remove(key);
            }
        }

        public static void ClearAll()
        {
            foreach (var entry in live.Values)
            {
                if (entry.Rect != null) Object.Destroy(entry.Rect.gameObject);
            }
            // Destroy only takes effect at the end of the frame, so clearing the map now cannot
            // race the loop above.
            live.Clear();
        }

        // Keep the copies pasted on their original's transform, so a window that
        // is moved or scaled while its copy exists takes the copy with it. When
        // they share a parent the local values copy straight; otherwise fall back
        // to world position. Entries whose copy or original is gone are pruned.
        private static readonly List<string> gone = new List<string>();

        public static void Follow()
        {
            if (live.Count == 0) return;
            // The list is reused between calls so that each frame allocates nothing.
            gone.Clear();
            // Record dead entries first and remove them after the loop, since
            // removing while enumerating would throw.
            foreach (var kv in live)
            {
                var rect = kv.Value.Rect;
                var origin = kv.Value.Element.Root;
                if (rect == null || origin == null) { gone.Add(kv.Key); continue; }

                // With a shared parent, the same anchoredPosition puts the copy exactly over the
                // original.
                if (rect.parent == origin.parent)
                {
                    rect.anchoredPosition = origin.anchoredPosition;
                    rect.localScale = origin.localScale;
                    rect.localRotation = origin.localRotation;
                }
                else
                {
                    rect.position = origin.position;
                    rect.rotation = origin.rotation;
                    // lossyScale is only read here; a world scale can't be set directly, so it is
                    // turned back into a local scale under the copy's parent.
                    rect.localScale = LocalScaleFor(origin.lossyScale, rect.parent);
                }
            }
            // Remove any entries that died (on their timer or with their original)
            foreach (var k in gone) live.Remove(k);
        }

        // Finds the copy of a transform by walking the sibling-index path from
        // the original's root down the copy's root.
        private static readonly List<int> indexPath = new List<int>();
        private static Transform Counterpart(Transform original, Transform originalRoot, Transform cloneRoot)
        {
            indexPath.Clear();
            Transform at = original;
            // Walks upward and records indices leaf-first, so the loop below reads them in
            // reverse.
            while (at != null && at != originalRoot)
            {
                indexPath.Add(at.GetSiblingIndex());
                at = at.parent;
            }
            // Reaching null means the transform is not under the original root, so there is no
            // counterpart.
            if (at == null) return null;
            var t = cloneRoot;
            for (int i = indexPath.Count - 1; i >= 0; i--)
            {
                int index = indexPath[i];
                // The copy was stripped, which may have changed its children, so a bad index gives
                // null instead of throwing.
                if (index >= t.childCount) return null;
                t = t.GetChild(index);
            }
            return t;
        }

        // A localScale is relative to the parent's lossyScale, so the local scale
        // that gives a wanted world scale is world / parentWorld per axis.
        private static Vector3 LocalScaleFor(Vector3 world, Transform parent)
        {
            // A null parent means world space, so the local scale is the world scale.
            Vector3 p = parent != null ? parent.lossyScale : Vector3.one;
            return new Vector3(
                Mathf.Abs(p.x) > 1e-4f ? world.x / p.x : world.x,
                Mathf.Abs(p.y) > 1e-4f ? world.y / p.y : world.y,
                Mathf.Abs(p.z) > 1e-4f ? world.z / p.z : world.z);
        }

        // Removes everything from the copy that is not drawing or layout, so no
        // game or mod behaviour runs on it. Animators are kept; Show forces them visible.
        private static void Strip(GameObject root)
        {
            // Passing true includes inactive children, so a hidden part that is switched on later
            // is stripped too.
            foreach (var c in root.GetComponentsInChildren<Component>(true))
            {
                // Missing-script components come back as null, and a Transform can't be removed at
                // all.
                if (c == null || c is Transform) continue;

                // What draws and lays out the copy is kept.
                if (c is CanvasRenderer || c is Graphic || c is BaseMeshEffect
                    || c is Canvas || c is CanvasGroup
                    || c is Mask || c is RectMask2D
                    || c is LayoutElement || c is ContentSizeFitter || c is AspectRatioFitter
                    || c is HorizontalOrVerticalLayoutGroup) continue;

                // An Animator stays; Show sets its "Visible" flag once the copy is
                // active, so the copy does not animate itself away.
                if (c is Animator) continue;

                // DestroyImmediate, so the components are gone before the copy is activated in the
                // same call.
                Object.DestroyImmediate(c);
            }
        }

        // Sets every bool parameter named "Visible" (any case) to true.
        private static void ForceVisible(Animator animator)
        {
            // Without a controller there are no parameters to read.
            if (animator.runtimeAnimatorController == null) return;
            foreach (var p in animator.parameters)
            {
                if (p.type == AnimatorControllerParameterType.Bool
                    && string.Equals(p.name, "Visible", System.StringComparison.OrdinalIgnoreCase))
                    animator.SetBool(p.nameHash, true);
            }
        }
    }
}
