using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraggableUI
{
    /// <summary>
    /// One moveable piece of the UI. It holds the root component that it moves and the default
    /// placement captured when it was found. It writes the layout's placement for its key onto that root.
    /// </summary>
    public sealed class UiElement
    {
        /// <summary>
        /// Layout entries, the logged-frame set and API notifications are all looked up by this
        /// key, so it has to stay the same across sessions for saved layouts to find the element.
        /// </summary>
        public readonly string Key;
        public readonly string Label;
        public readonly ElementKind Kind;
        public readonly RectTransform Root;
        public readonly RectTransform Parent;
        public readonly Canvas Canvas;
        /// <summary>
        /// The root's y scale divided by its x scale, kept so that a non-uniformly scaled prefab
        /// keeps its proportions while its size changes.
        /// </summary>
        public readonly float ScaleAspect;

        /// <summary>Added to every position written onto the root.</summary>
        public Vector2 GameOffset;

        /// <summary>
        /// Starts as the default position; AdoptDefaultPosition sets it to the game's first write,
        /// even when the default itself is left as it was.
        /// </summary>
        public Vector2 BaseWrite;

        /// <summary>The last position and scale written onto the root.</summary>
        public Vector2 LastAppliedPosition;

        /// <summary>
        /// Stored without the aspect stretch, as the x component of what ScaleVector writes.
        /// </summary>
        public float LastAppliedScale;

        /// <summary>When set, decides <see cref="IsHidden"/> instead of the visibility object.</summary>
        public Func<bool> IsHiddenFunc;

        public Action PreviewAction;

        public bool KeepLastBounds;

        public bool ClipToRoot;

        public Func<Transform, bool> IgnoreGraphicFunc;

        /// <summary>
        /// Bounds and measurement flags are filled in by ElementBounds.Measure; Apply only reads
        /// them to decide whether to clamp.
        /// </summary>
        public Rect LocalBounds;

        public bool HasMeasurement;

        public bool LocalBoundsFromGraphics;

        /// <summary>
        /// The GameObject whose activity says whether this element is on screen.
        /// Left null, the root's own GameObject is the answer.
        /// </summary>
        public Func<GameObject> VisibilityObjectFunc;

        /// <summary>
        /// True while this element has written a layout placement onto the root. Only then does a
        /// missing entry need a write back to the default.
        /// </summary>
        private bool holdsPlacement;

        // Where the last clamp moved the element to; cleared at the top of Apply.
        private Vector2? clampedPosition;

        /// <summary>
        /// Clears the record of anchor mismatches already logged, so each key and layout pair can
        /// warn once more.
        /// </summary>
        public static void ForgetReportedFrames()
        {
            reportedFrames.Clear();
        }

        /// <summary>
        /// Where the prefab put this component (position and scale), captured when the element was created.
        /// The game's first write replaces it once (see <see cref="AdoptDefaultPosition"/>).
        /// </summary>
        public Placement Default { get; private set; }

        public bool DefaultAdopted { get; private set; }

        public GameObject VisibilityObject
        {
            get
            {
                if (VisibilityObjectFunc != null)
                {
                    return VisibilityObjectFunc();
                }
                if (Root == null)
                {
                    return null;
                }
                return Root.gameObject;
            }
        }

        public bool HoldsPlacement
        {
            get { return holdsPlacement; }
        }

        public UiElement(string key, string label, ElementKind kind, RectTransform root)
        {
            Key = key;
            Label = label;
            Kind = kind;
            Root = root;
            Parent = root.parent as RectTransform;

            Canvas best = null;
            // Walks all the way to the top and keeps the last canvas found, so nested canvases
            // resolve to the outermost one.
            for (Transform at = root; at != null; at = at.parent)
            {
                var c = at.GetComponent<Canvas>();
                if (c != null)
                {
                    best = c;
                }
            }
            Canvas = best;

            float x = root.localScale.x;
            // A zero or near-zero x scale would divide badly, so the aspect falls back to 1. NaN
            // or near-zero results also fall back. Example: scale (2, 3) gives an aspect of 1.5.
            float aspect = Mathf.Abs(x) > 0.0001f ? root.localScale.y / x : 1f;
            ScaleAspect = float.IsNaN(aspect) || Mathf.Abs(aspect) < 0.0001f ? 1f : aspect;

            // Only the x scale is kept as the scalar scale; the y scale is rebuilt later from
            // ScaleAspect.
            Default = new Placement(root.anchoredPosition, root.localScale.x);
            BaseWrite = Default.Position;
            LastAppliedPosition = Default.Position;
            LastAppliedScale = Default.Scale;
        }

        /// <summary>True until the root component is destroyed.</summary>
        public bool IsAlive
        {
            get { return Root != null; }
        }

        /// <summary>
        /// Takes the game's first write as the default position, once. The default is only replaced
        /// when that write differs from the prefab's position.
        /// </summary>
        public void AdoptDefaultPosition(Vector2 position)
        {
            if (DefaultAdopted)
            {
                return;
            }

            DefaultAdopted = true;
            // Moves smaller than 0.01 units (a squared distance of 0.0001) count as the same spot.
            // This keeps float noise from being logged as an adopted default.
            if ((position - Default.Position).sqrMagnitude > 0.0001f)
            {
                Plugin.Log.LogDebug(
                    Key + ": default position adopted from the game's first write " + position +
                    " (prefab had " + Default.Position + ")");
                Default = new Placement(position, Default.Scale);
            }
            BaseWrite = position;
        }

        /// <summary>Non-null when the element's canvas is not a screen-space overlay.</summary>
        public Camera Camera
        {
            get
            {
                if (Canvas == null || Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }
                return Canvas.worldCamera;
            }
        }

        /// <summary>True when the layout holds a usable placement for this element.</summary>
        public bool HasCustomPlacement
        {
            // Passes report=false, so asking this never logs the anchor-mismatch warning.
            get { Placement p; return TryGetSaved(out p, false); }
        }

        /// <summary>
        /// True when the layout holds a placement for this element's key that was saved with other anchors.
        /// Such a placement is ignored, and the piece stays where the game has it until it is placed again.
        /// </summary>
        public bool HasIgnoredPlacement
        {
            // An entry that exists but fails TryGetSaved. Today that only happens through an
            // anchor mismatch.
            get { Placement p; return LayoutStore.TryGet(Key, out p) && !TryGetSaved(out p, false); }
        }

        public float DefaultScale
        {
            // A zero or negative default scale is treated as 1, so the divisions and clamps built
            // on it never divide by zero.
            get { return Default.Scale > 0.0001f ? Default.Scale : 1f; }
        }

        /// <summary>Current size relative to the game's own, 1 meaning untouched (what the size readout shows).</summary>
        public float ScaleFactor
        {
            get { return Current.Scale / DefaultScale; }
        }

        /// <summary>One keyboard/wheel step, relative to the element's default size.</summary>
        public float ScaleStep
        {
            get { return DefaultScale * Mathf.Max(0.01f, Plugin.ScaleStep.Value); }
        }

        /// <summary>The scale written for a scale value: uniform, except spread by this element's own stretch.</summary>
        public Vector3 ScaleVector(float scale)
        {
            return new Vector3(scale, scale * ScaleAspect, 1f);
        }

        /// <summary>Limited relative to this element's own default size, so one configured range means the same thing for every element.</summary>
        public float ClampScale(float scale)
        {
            return Mathf.Clamp(scale, DefaultScale * Plugin.ScaleMin.Value, DefaultScale * Plugin.ScaleMax.Value);
        }

        /// <summary>Rounded to this element's own step (see <see cref="ScaleStep"/>).</summary>
        public float RoundScale(float scale)
        {
            float step = Mathf.Max(0.01f, Plugin.ScaleStep.Value);
            // Rounds in units of the default size. Example: a default of 0.8 and a step of 0.1
            // turn 0.93 into 0.93/0.8 = 1.1625, which rounds to 1.2 and writes 0.96.
            return ClampScale(Mathf.Round(scale / DefaultScale / step) * step * DefaultScale);
        }

        /// <summary>What the placement for this element is right now (its custom one if it has any, else the default).</summary>
        public Placement Current
        {
            get
            {
                Placement p;
                if (!TryGetSaved(out p, false))
                {
                    return Default;
                }
                // A clamped position is shown for display only; the layout still keeps the
                // unclamped numbers.
                if (clampedPosition.HasValue)
                {
                    p.Position = clampedPosition.Value;
                }
                return p;
            }
        }

        /// <summary>
        /// Reads the layout for this element's key. A placement is only accepted when it was saved
        /// with the same anchors as the piece has now.
        /// </summary>
        private bool TryGetSaved(out Placement placement, bool report)
        {
            if (!LayoutStore.TryGet(Key, out placement))
            {
                return false;
            }

            // Placements saved with no anchor frame are accepted as they are.
            if (placement.Frame.HasValue && Root != null)
            {
                AnchorFrame frame = AnchorFrame.Of(Root);
                if (!placement.Frame.Value.Matches(frame))
                {
                    // Warns once per key and layout name, because Apply can run every frame.
                    if (report && reportedFrames.Add(Key + "|" + LayoutStore.ActiveName))
                    {
                        Plugin.Log.LogWarning(
                            Key + ": the placement in layout \"" + LayoutStore.ActiveName + "\" was saved with " +
                            placement.Frame.Value + ", and the piece has " + frame + " now " +
                            "(another mod re-anchored it, or the mod that had is gone), so those numbers would put it " +
                            "somewhere else. It is ignored, and the piece stays where the game has it until it is placed again.");
                    }
                    placement = default(Placement);
                    return false;
                }
            }

            // A saved scale of zero or below stands for "not set" and falls back to the default
            // scale.
            if (placement.Scale <= 0f)
            {
                placement.Scale = Default.Scale;
            }

            return true;
        }

        /// <summary>
        /// True while the piece is not on screen. <see cref="IsHiddenFunc"/> decides when it is set,
        /// else the visibility object's activeInHierarchy.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (Root == null)
                {
                    return true;
                }
                if (IsHiddenFunc != null)
                {
                    return IsHiddenFunc();
                }
                GameObject visibility = VisibilityObject;
                return visibility == null || !visibility.activeInHierarchy;
            }
        }

        /// <summary>
        /// Writes the placement for this element, keeping it on screen when <paramref name="clamp"/> is true.
        /// Without a placement of its own, a held element goes back to its default.
        /// </summary>
        public void Apply(bool clamp)
        {
            if (Root == null)
            {
                return;
            }

            // Cleared first, so Current never reports a clamp left over from an earlier Apply
            // whose saved placement has since gone or stopped needing it.
            clampedPosition = null;

            Placement target;
            if (!TryGetSaved(out target, clamp))
            {
                if (holdsPlacement)
                {
                    Placement own;
                    // If an entry exists but was rejected for its anchors, the root is left where
                    // the game now has it instead of being forced back to the default.
                    if (LayoutStore.TryGet(Key, out own))
                    {
                        holdsPlacement = false;
                    }
                    else
                    {
                        WriteDefault();
                    }
                }
                return;
            }

            if (clamp && Canvas != null)
            {
                // Under a hidden HUD nothing can be measured. The clamp is put off until the HUD
                // shows instead of clamping against empty bounds.
                if (ElementBounds.IsUnderHiddenHud(this))
                {
                    if (Plugin.Driver != null)
                    {
                        Plugin.Driver.RequestClampWhenHudVisible();
                    }
                }
                else if (ElementBounds.Measure(this))
                {
                    // Bounds kept from an earlier showing can be stale, so clamping waits until
                    // graphics have actually been measured this session.
                    if (KeepLastBounds && !LocalBoundsFromGraphics)
                    {
                        Plugin.Log.LogDebug(Key + ": not clamped, nothing in it has shown yet this session");
                    }
                    else
                    {
                        Vector2 clamped = ElementBounds.ClampPosition(this, target);
                        if ((clamped - target.Position).sqrMagnitude > 0.0001f)
                        {
                            Plugin.Log.LogDebug(
                                Key + ": shown at " + clamped + " to stay on screen; layout \"" + LayoutStore.ActiveName +
                                "\" keeps " + target.Position);
                            clampedPosition = clamped;
                            target.Position = clamped;
                        }
                    }
                }
            }

            // GameOffset is added only at write time and is never stored, so saved layouts stay
            // free of it.
            Write(target.Position + GameOffset, target.Scale);
            holdsPlacement = true;
            // Fires on every successful apply, including ones that change nothing.
            DraggableApi.NotifyPlacement(Key);
        }

        public void Write(Vector2 position, float scale)
        {
            if (Root == null)
            {
                return;
            }

            Root.anchoredPosition = position;
            Root.localScale = ScaleVector(scale);
            LastAppliedPosition = position;
            LastAppliedScale = scale;
        }

        /// <summary>
        /// Runs `action` with the component back at its default, then applies the placement again.
        /// </summary>
        public void WithDefaultApplied(Action action)
        {
            if (Root == null || !holdsPlacement)
            {
                action();
                return;
            }

            // The default is written directly, without clearing holdsPlacement; the finally
            // block's Apply then puts the placement back even when the action throws.
            bool wasClamped = clampedPosition.HasValue;
            Write(Default.Position + GameOffset, Default.Scale);
            try
            {
                action();
            }
            finally
            {
                // Clamped again only when it was clamped before, so restoring puts the element
                // back where it was.
                Apply(wasClamped);
            }
        }

        /// <summary>
        /// Stores a position for this element, stamped with the root's current anchors (see <see cref="Placement.Frame"/>).
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            if (Root == null)
            {
                return;
            }

            Placement p = Current;
            p.Position = position;
            // The current anchors are stamped on every save, which clears any earlier mismatch for
            // this key.
            p.Frame = AnchorFrame.Of(Root);
            LayoutStore.Set(Key, p);
            Apply(false);
        }

        public void SetScale(float scale)
        {
            if (Root == null)
            {
                return;
            }

            // The saved placement, not Current: a clamped position is for display only and is
            // never saved.
            Placement p;
            if (!TryGetSaved(out p, false)) p = Default;
            p.Scale = ClampScale(scale);
            p.Frame = AnchorFrame.Of(Root);
            LayoutStore.Set(Key, p);
            // A scale change can grow the element past an edge, so it is clamped here; a position
            // set by the user is written unclamped.
            Apply(true);
        }

        /// <summary>
        /// Removes the layout entry under <see cref="Key"/> and puts the element back at its default.
        /// </summary>
        public void Reset()
        {
            LayoutStore.Remove(Key);
            // WriteDefault runs even when nothing was held, so the root is forced to the default
            // and listeners are notified.
            WriteDefault();
        }

        private void WriteDefault()
        {
            Write(Default.Position + GameOffset, Default.Scale);
            holdsPlacement = false;
            Plugin.Log.LogDebug(Key + ": back at its default " + Default);
            DraggableApi.NotifyPlacement(Key);
        }

        /// <summary>Where the element is in the hierarchy.</summary>
        public string TransformPath
        {
            get
            {
                if (Root == null)
                {
                    return "(destroyed)";
                }

                // Built by prepending names up to the scene root, e.g. "Canvas/hudroot/Clock".
                string path = Root.name;
                for (Transform at = Root.parent; at != null; at = at.parent)
                {
                    path = at.name + "/" + path;
                }
                return path;
            }
        }

        private static readonly HashSet<string> reportedFrames = new HashSet<string>();
    }
}
