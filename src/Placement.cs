/*
 * Value types for an element's stored layout: Placement holds a position, a scale and an optional
 * AnchorFrame, and AnchorFrame copies a RectTransform's anchors and pivot and compares them within
 * a small tolerance.
 */
using UnityEngine;
namespace DraggableUI
{
    /// <summary>
    /// Stored layout of one element: its position, scale and optional anchor frame.
    /// </summary>
    public struct Placement
    {
        public Vector2 Position;
        public float Scale;
        public AnchorFrame? Frame;

        public Placement(Vector2 position, float scale)
        {
            Position = position;
            Scale = scale;
            // The constructor leaves the frame unset.
            Frame = null;
        }

        /// <summary>
        /// Frame is ignored. Positions must lie within 0.01 units of each other (squared distance
        /// below 0.0001), and scales within 0.0001.
        /// </summary>
        public bool Approximately(Placement other)
            => (Position - other.Position).sqrMagnitude < 0.0001f && Mathf.Abs(Scale - other.Scale) < 0.0001f;

        public override string ToString() => $"({Position.x:0.#}, {Position.y:0.#}) x{Scale:0.##}";
    }

    /// <summary>
    /// The anchors and pivot of an element's root.
    /// </summary>
    public struct AnchorFrame
    {
        private const float Tolerance = 0.001f;

        public Vector2 AnchorMin, AnchorMax, Pivot;

        /// <summary>
        /// Copies the three values, so later changes to root do not affect the frame.
        /// </summary>
        public static AnchorFrame Of(RectTransform root)
        {
            AnchorFrame v;
            v.AnchorMin = root.anchorMin;
            v.AnchorMax = root.anchorMax;
            v.Pivot = root.pivot;
            return v;
        }

        public bool Matches(AnchorFrame other)
            => Close(AnchorMin, other.AnchorMin) && Close(AnchorMax, other.AnchorMax) && Close(Pivot, other.Pivot);

        /// <summary>
        /// Every component must differ by less than 0.001; for example, pivot 0.5 against 0.5004
        /// matches, and 0.5 against 0.502 does not.
        /// </summary>
        private static bool Close(Vector2 a, Vector2 b)
            => Mathf.Abs(a.x - b.x) < Tolerance && Mathf.Abs(a.y - b.y) < Tolerance;

        public override string ToString()
            => $"anchors ({AnchorMin.x:0.##}, {AnchorMin.y:0.##})-({AnchorMax.x:0.##}, {AnchorMax.y:0.##}), pivot ({Pivot.x:0.##}, {Pivot.y:0.##})";
    }
}
