using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI
{
    internal static class ElementBounds
    {
        public const float MinWidth = 64f;
        public const float MinHeight = 24f;
        // Graphics covering most of the screen aren't part of the element's own
        // art — they're a backdrop that would otherwise stretch the measurement
        // to the whole canvas.
        private const float ScreenSizedFraction = 0.95f;

        /// <summary>
        /// Shared scratch buffers reused by every call, so measurement is not re-entrant and must
        /// stay on the main thread; each pass clears them before and after use.
        /// </summary>
        private static readonly Vector3[] corners = new Vector3[4];
        private static readonly List<Graphic> graphics = new List<Graphic>();
        private static readonly List<RectMask2D> rectMasks = new List<RectMask2D>();
        private static readonly List<Mask> masks = new List<Mask>();
        private static readonly Dictionary<Transform, Rect> clipRects = new Dictionary<Transform, Rect>();
        private static readonly List<Transform> nestedRoots = new List<Transform>();

        public static bool IsUnderHiddenHud(UiElement e)
        {
            var h = Hud.instance;
            if (h == null || h.m_rootObject == null || e.Root == null) return false;
            if (h.IsVisible()) return false;
            return e.Root.IsChildOf(h.m_rootObject.transform);
        }

        /// <summary>
        /// Measures the element's own graphics (its Image/Text descendants,
        /// at their visibility right now - so this also captures the state
        /// an animation is holding them in) into LocalBounds, a rect in the
        /// Root's parent space. Graphics under a nested managed element's
        /// root belong to that element, not this one - when one element is
        /// reparented inside another the two graphic sets can overlap, and
        /// folding them into one measurement would wrap both.
        /// </summary>
        public static bool Measure(UiElement e)
        {
            var rt = e.Root;
            if (rt == null || rt.parent == null || e.Canvas == null) return false;
            var canvasRt = e.Canvas.transform as RectTransform;
            var screen = canvasRt.rect;
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            bool any = false;
            // toggleable wrappers start SetActive(false); measure as if the
            // element were already visible, or it would keep its stale bounds
            var shown = e.VisibilityObject;
            CollectNestedRoots(e);
            // Nested roots and clip rects must be gathered before the graphic loop, since IsNested
            // and ClipToMasks read these shared collections.
            CollectClipRects(rt, canvasRt, shown);
            // ClipToRoot: graphics only count inside the root's own rect
            bool clip = e.ClipToRoot;
            float rMinX = 0f, rMinY = 0f, rMaxX = 0f, rMaxY = 0f;
            if (clip) CanvasCorners(rt, canvasRt, out rMinX, out rMinY, out rMaxX, out rMaxY);
            graphics.Clear();
            rt.GetComponentsInChildren(true, graphics);
            for (int i = 0; i < graphics.Count; i++)
            {
                var g = graphics[i];
                if (g == null || IsNested(g.transform)) continue;
                // inactive graphics (say a toggled-off wrapper) are invisible
                // and don't count
                if (!WouldBeActive(g.transform, rt, shown)) continue;
                // consumer-supplied filter: graphics it flags aren't part of
                // the element's measurement
                if (e.IgnoreGraphicFunc != null && e.IgnoreGraphicFunc(g.transform)) continue;
                var gRt = g.rectTransform;
                if (gRt.rect.width <= 0 || gRt.rect.height <= 0) continue;
                // whitespace-only text draws nothing, so it doesn't count
                var tmp = g as TMP_Text;
                if (tmp != null && string.IsNullOrWhiteSpace(tmp.text)) continue;
                float gx0, gy0, gx1, gy1;
                GraphicCorners(g, canvasRt, out gx0, out gy0, out gx1, out gy1);
                // Tested before mask clipping: a backdrop is judged by its full drawn size, so a
                // masked backdrop is still skipped. Example: on a 1920x1080 canvas, a graphic at
                // least 1824x1026 counts as screen-sized.
                if (gx1 - gx0 >= screen.width * ScreenSizedFraction &&
                    gy1 - gy0 >= screen.height * ScreenSizedFraction) continue;
                if (!ClipToMasks(gRt, rt, ref gx0, ref gy0, ref gx1, ref gy1)) continue;
                if (clip)
                {
                    if (gx0 < rMinX) gx0 = rMinX;
                    if (gy0 < rMinY) gy0 = rMinY;
                    if (gx1 > rMaxX) gx1 = rMaxX;
                    if (gy1 > rMaxY) gy1 = rMaxY;
                    if (gx1 <= gx0 || gy1 <= gy0) continue; // outside the root
                }
                any = true;
                if (gx0 < minX) minX = gx0;
                if (gy0 < minY) minY = gy0;
                if (gx1 > maxX) maxX = gx1;
                if (gy1 > maxY) maxY = gy1;
            }
            graphics.Clear();
            clipRects.Clear();
            nestedRoots.Clear();
            if (any)
            {
                // The canvas box is mapped back into the root's own space, so later transforms can
                // move it with the root without re-measuring.
                e.LocalBounds = CanvasToLocal(rt, canvasRt, minX, minY, maxX, maxY);
                e.LocalBoundsFromGraphics = true;
            }
            else if (!(e.KeepLastBounds && e.HasMeasurement && e.LocalBoundsFromGraphics))
            {
                e.LocalBounds = rt.rect;
                e.LocalBoundsFromGraphics = false;
            }
            // else KeepLastBounds: an element whose graphics are briefly gone
            // keeps its last graphic fit rather than dropping to the rect
            e.HasMeasurement = true;
            return true;
        }

        /// <summary>
        /// The element's canvas rect right now: the measured local bounds
        /// map through the root's CURRENT transform (so a dragged or
        /// mid-animation element is tracked accurately, not frozen to the
        /// last measure). False if it can't be measured.
        /// </summary>
        public static bool TryGetCanvasBounds(UiElement e, out Rect bounds)
        {
            bounds = default;
            var rt = e.Root;
            if (rt == null || rt.parent == null || e.Canvas == null) return false;
            // Measures lazily only the first time; after that the stored LocalBounds are reused
            // and only the root's current transform is applied.
            if (!e.HasMeasurement && !Measure(e)) return false;
            var ls = rt.localScale;
            bounds = LocalToCanvas(e, rt.localPosition, rt.localRotation, ls.x, ls.y);
            return true;
        }

        /// <summary>
        /// The position that keeps the element's whole graphic box on the
        /// canvas, preserving the element's own offset. If the box is wider
        /// than the canvas, its left edge wins; if taller, its top edge wins.
        /// </summary>
        public static Vector2 ClampPosition(UiElement e, Placement p)
        {
            var rt = e.Root;
            if (rt == null || rt.parent == null || e.Canvas == null) return p.Position;
            if (!e.HasMeasurement && !Measure(e)) return p.Position;
            // Turns the placement into a trial local position: the difference between the wanted
            // anchored position (plus the game's offset) and the current one is added to the
            // current localPosition, so the box is tested where the element would sit.
            var ap = p.Position + e.GameOffset - rt.anchoredPosition;
            var localPosition = rt.localPosition + new Vector3(ap.x, ap.y, 0f);
            var sv = e.ScaleVector(p.Scale);
            var r = LocalToCanvas(e, localPosition, rt.localRotation, sv.x, sv.y);
            var canvasRt = e.Canvas.transform as RectTransform;
            var screen = canvasRt.rect;
            var fix = Vector2.zero;
            // Width at least the canvas width aligns the left edges; otherwise the box is pushed
            // just enough to bring the overhanging side back in. Example: canvas x from -960 to
            // 960, box x from 900 to 1000 gives fix.x = -40.
            if (r.width >= screen.width) fix.x = screen.xMin - r.xMin;
            else if (r.xMin < screen.xMin) fix.x = screen.xMin - r.xMin;
            else if (r.xMax > screen.xMax) fix.x = screen.xMax - r.xMax;
            // Too tall means the top edges align, so the element's top stays reachable.
            if (r.height >= screen.height) fix.y = screen.yMax - r.yMax;
            else if (r.yMin < screen.yMin) fix.y = screen.yMin - r.yMin;
            else if (r.yMax > screen.yMax) fix.y = screen.yMax - r.yMax;
            // A shift under 0.01 canvas units is ignored, so the position comes back unchanged.
            if (fix.sqrMagnitude < 0.0001f) return p.Position;
            // The fix is in canvas units; it goes through world space into the root parent's space
            // because Position is expressed there.
            var canvasDelta = canvasRt.TransformVector(new Vector3(fix.x, fix.y, 0f));
            var parentDelta = rt.parent.InverseTransformVector(canvasDelta);
            return p.Position + new Vector2(parentDelta.x, parentDelta.y);
        }

        /// <summary>
        /// Maps a local rect (corners run through the given transform state)
        /// to canvas space, expanding to the minimum size around its center.
        /// </summary>
        private static Rect LocalToCanvas(UiElement e, Vector3 localPosition,
            Quaternion localRotation, float scaleX, float scaleY)
        {
            var canvasRt = e.Canvas.transform as RectTransform;
            var parent = e.Root.parent;
            var b = e.LocalBounds;
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                // Corner order 0..3 is (xMin,yMin), (xMax,yMin), (xMax,yMax), (xMin,yMax),
                // matching GetWorldCorners; with rotation the result is the axis-aligned box
                // around the four.
                float rx = (i == 1 || i == 2) ? b.xMax : b.xMin;
                float ry = (i >= 2) ? b.yMax : b.yMin;
                // Scale is applied before rotation and translation, matching how the transform
                // composes a local point into its parent.
                var local = localPosition + localRotation *
                    new Vector3(rx * scaleX, ry * scaleY, 0f);
                var c = canvasRt.InverseTransformPoint(parent.TransformPoint(local));
                if (c.x < minX) minX = c.x;
                if (c.y < minY) minY = c.y;
                if (c.x > maxX) maxX = c.x;
                if (c.y > maxY) maxY = c.y;
            }
            // Tiny or empty boxes grow around their centre so there is always something to grab.
            // Example: a 20-wide box centred at x=100 becomes x from 68 to 132.
            if (maxX - minX < MinWidth) { float cx = (minX + maxX) * 0.5f; minX = cx - MinWidth * 0.5f; maxX = cx + MinWidth * 0.5f; }
            if (maxY - minY < MinHeight) { float cy = (minY + maxY) * 0.5f; minY = cy - MinHeight * 0.5f; maxY = cy + MinHeight * 0.5f; }
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        private static Rect CanvasToLocal(RectTransform root, RectTransform canvasRt,
            float minX, float minY, float maxX, float maxY)
        {
            var parent = root.parent;
            var invRot = Quaternion.Inverse(root.localRotation);
            var pos = root.localPosition;
            var sc = root.localScale;
            float lminX = float.MaxValue, lminY = float.MaxValue;
            float lmaxX = float.MinValue, lmaxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float cx = (i == 1 || i == 2) ? maxX : minX;
                float cy = (i >= 2) ? maxY : minY;
                var parentSpace = parent.InverseTransformPoint(
                    canvasRt.TransformPoint(new Vector3(cx, cy, 0f)));
                var local = invRot * (parentSpace - pos);
                // A near-zero scale would make the division blow up, so the unscaled value is used
                // instead; the box is then only approximate.
                float x = Mathf.Abs(sc.x) > 0.0001f ? local.x / sc.x : local.x;
                float y = Mathf.Abs(sc.y) > 0.0001f ? local.y / sc.y : local.y;
                if (x < lminX) lminX = x;
                if (y < lminY) lminY = y;
                if (x > lmaxX) lmaxX = x;
                if (y > lmaxY) lmaxY = y;
            }
            return Rect.MinMaxRect(lminX, lminY, lmaxX, lmaxY);
        }

        // canvas rects of the active Mask / RectMask2D components under the
        // root - graphics beneath them can only be seen inside these rects.
        private static void CollectClipRects(RectTransform root, RectTransform canvasRt,
            GameObject shown)
        {
            clipRects.Clear();
            rectMasks.Clear();
            root.GetComponentsInChildren(true, rectMasks);
            foreach (var m in rectMasks)
            {
                // Inactive or disabled masks clip nothing, so they add no rect.
                if (m == null || !m.enabled || !WouldBeActive(m.transform, root, shown)) continue;
                AddClipRect(m.rectTransform, canvasRt);
            }
            rectMasks.Clear();
            masks.Clear();
            root.GetComponentsInChildren(true, masks);
            foreach (var m in masks)
            {
                // A Mask without a graphic does no clipping, so it is skipped.
                if (m == null || !m.enabled || m.graphic == null) continue;
                if (!WouldBeActive(m.transform, root, shown)) continue;
                AddClipRect(m.rectTransform, canvasRt);
            }
            masks.Clear();
        }

        // child managed elements are excluded from this element's measurement -
        // a graphic under their root belongs to them, so folding them in would
        // wrap an element reparented inside another in both their graphics.
        // Resolved per measure: the child may register after this element.
        private static void CollectNestedRoots(UiElement e)
        {
            nestedRoots.Clear();
            var all = ElementRegistry.All;
            for (int i = 0; i < all.Count; i++)
            {
                var other = all[i];
                // The element's own entry, and any entry sharing its root, must not count as
                // nested, or every graphic would be excluded.
                if (other == e || other.Root == null || other.Root == e.Root) continue;
                if (other.Root.IsChildOf(e.Root)) nestedRoots.Add(other.Root);
            }
        }

        private static bool IsNested(Transform t)
        {
            for (int i = 0; i < nestedRoots.Count; i++)
                if (t.IsChildOf(nestedRoots[i])) return true;
            return false;
        }

        private static void AddClipRect(RectTransform rt, RectTransform canvasRt)
        {
            float x0, y0, x1, y1;
            CanvasCorners(rt, canvasRt, out x0, out y0, out x1, out y1);
            // Keyed by the mask's transform, so ClipToMasks can find a mask while walking up from
            // a graphic.
            clipRects[rt] = Rect.MinMaxRect(x0, y0, x1, y1);
        }

        /// <summary>
        /// Intersects the canvas-space quad with every clip rect covering
        /// the graphic (its own masks and ancestors'). False: fully clipped.
        /// </summary>
        private static bool ClipToMasks(Transform t, Transform root,
            ref float minX, ref float minY, ref float maxX, ref float maxY)
        {
            // The walk includes the graphic's own transform, since a Mask or RectMask2D on the
            // graphic itself clips it too.
            if (clipRects.Count == 0) return true;
            while (t != null)
            {
                if (clipRects.TryGetValue(t, out var r))
                {
                    if (r.xMin > minX) minX = r.xMin;
                    if (r.yMin > minY) minY = r.yMin;
                    if (r.xMax < maxX) maxX = r.xMax;
                    if (r.yMax < maxY) maxY = r.yMax;
                    if (maxX - minX <= 0f || maxY - minY <= 0f) return false;
                }
                // The walk stops at the root: masks above the element are not collected and are
                // outside this measurement.
                if (t == root) break;
                t = t.parent;
            }
            return true;
        }

        /// <summary>
        /// True when the rect covers most of the canvas - the same test
        /// Measure() uses to ignore backdrop graphics.
        /// </summary>
        public static bool IsScreenSized(RectTransform rt, Canvas canvas)
        {
            if (rt == null || canvas == null) return false;
            var canvasRt = canvas.transform as RectTransform;
            var screen = canvasRt.rect;
            float minX, minY, maxX, maxY;
            CanvasCorners(rt, canvasRt, out minX, out minY, out maxX, out maxY);
            return maxX - minX >= screen.width * ScreenSizedFraction &&
                   maxY - minY >= screen.height * ScreenSizedFraction;
        }

        /// <summary>
        /// The graphic's quad in canvas space, taken from its text's own
        /// bounds when it's a TMP_Text whose text size is available (the
        /// rect alone over-measures text).
        /// </summary>
        private static void GraphicCorners(Graphic g, RectTransform canvasRt,
            out float minX, out float minY, out float maxX, out float maxY)
        {
            var tmp = g as TMP_Text;
            if (tmp != null && TryGetTextRect(tmp, out var local))
            {
                LocalRectCorners(g.rectTransform, local, canvasRt,
                    out minX, out minY, out maxX, out maxY);
                return;
            }
            CanvasCorners(g.rectTransform, canvasRt, out minX, out minY, out maxX, out maxY);
        }

        /// <summary>
        /// The TMP_Text's bounds in its rect's local space: the cached
        /// textBounds when settled, else a preferred-size estimate mirroring
        /// how TMP sizes and aligns. Empty text has no rendering bounds.
        /// </summary>
        private static bool TryGetTextRect(TMP_Text text, out Rect local)
        {
            local = default;
            try
            {
                if (string.IsNullOrEmpty(text.text)) return false;
                var info = text.textInfo;
                // The cached textBounds are used only when the text is active, laid out and
                // unchanged since its last layout; otherwise they may be stale or empty.
                if (text.gameObject.activeInHierarchy && info != null &&
                    info.characterCount > 0 && !text.havePropertiesChanged)
                {
                    var tb = text.textBounds;
                    if (tb.size.x > 0f && tb.size.y > 0f)
                    {
                        local = Rect.MinMaxRect(tb.min.x, tb.min.y, tb.max.x, tb.max.y);
                        return true;
                    }
                }
                var r = text.rectTransform.rect;
                var m = text.margin;
                // Margin x/y/z/w are left/top/right/bottom, so the usable area shrinks inward from
                // each side.
                float minX = r.xMin + m.x, maxX = r.xMax - m.z;
                float maxY = r.yMax - m.y, minY = r.yMin + m.w;
                var pref = text.GetPreferredValues(text.text,
                    Mathf.Max(0f, maxX - minX), Mathf.Max(0f, maxY - minY));
                // Preferred sizes that are empty, NaN or infinite can't place a box; the caller
                // falls back to the full rect.
                if (pref.x <= 0f || pref.y <= 0f ||
                    float.IsNaN(pref.x) || float.IsNaN(pref.y) ||
                    float.IsInfinity(pref.x) || float.IsInfinity(pref.y)) return false;
                float x;
                switch (text.horizontalAlignment)
                {
                    case HorizontalAlignmentOptions.Right: x = maxX - pref.x; break;
                    case HorizontalAlignmentOptions.Center:
                    // Geometry is treated as centred too; this is an estimate, not TMP's exact
                    // layout.
                    case HorizontalAlignmentOptions.Geometry: x = (minX + maxX - pref.x) * 0.5f; break;
                    default: x = minX; break;
                }
                float y;
                switch (text.verticalAlignment)
                {
                    case VerticalAlignmentOptions.Bottom: y = minY; break;
                    case VerticalAlignmentOptions.Middle:
                    case VerticalAlignmentOptions.Baseline:
                    case VerticalAlignmentOptions.Geometry:
                    case VerticalAlignmentOptions.Capline: y = (minY + maxY - pref.y) * 0.5f; break;
                    // Any alignment not listed, such as Top, puts the text at the top of the area.
                    default: y = maxY - pref.y; break;
                }
                local = new Rect(x, y, pref.x, pref.y);
                return true;
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogDebug(text.name + ": text size not available (" +
                    ex.GetType().Name + "); measured by its rect");
                return false;
            }
        }

        private static void LocalRectCorners(RectTransform rt, Rect local, RectTransform space,
            out float minX, out float minY, out float maxX, out float maxY)
        {
            minX = minY = float.MaxValue;
            maxX = maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float lx = (i == 1 || i == 2) ? local.xMax : local.xMin;
                float ly = (i >= 2) ? local.yMax : local.yMin;
                var c = space.InverseTransformPoint(rt.TransformPoint(new Vector3(lx, ly, 0f)));
                if (c.x < minX) minX = c.x;
                if (c.y < minY) minY = c.y;
                if (c.x > maxX) maxX = c.x;
                if (c.y > maxY) maxY = c.y;
            }
        }

        /// <summary>
        /// A RectTransform's world corners measured in the given space.
        /// </summary>
        public static void CanvasCorners(RectTransform rt, RectTransform space,
            out float minX, out float minY, out float maxX, out float maxY)
        {
            rt.GetWorldCorners(corners);
            minX = minY = float.MaxValue;
            maxX = maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                var c = space.InverseTransformPoint(corners[i]);
                if (c.x < minX) minX = c.x;
                if (c.y < minY) minY = c.y;
                if (c.x > maxX) maxX = c.x;
                if (c.y > maxY) maxY = c.y;
            }
        }

        // active up to the root, counting the visibility object as shown
        private static bool WouldBeActive(Transform t, Transform root, GameObject shown)
        {
            while (t != null && t != root)
            {
                // The visibility object counts as active even while turned off, so a hidden toggle
                // wrapper is measured as if shown. The root's own active state is never checked.
                if (!t.gameObject.activeSelf && t.gameObject != shown) return false;
                t = t.parent;
            }
            return true;
        }
    }
}
