// Stand-in for the Unity engine's RectTransform: a rect from anchors, pivot, sizeDelta and anchoredPosition inside the
// parent's rect; a root screen-space-overlay canvas's RectTransform is driven to span the screen in pixels.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [NonSerialized] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [NonSerialized] internal Vector2 m_AnchoredPosition;
        [NonSerialized] internal Canvas m_Canvas;

        internal RectTransform() { }

        public Vector2 anchorMin { get { Sync(); return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { Sync(); return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { Sync(); return m_Pivot; } set { m_Pivot = value; } }
        public Vector2 sizeDelta { get { Sync(); return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchoredPosition { get { Sync(); return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector2 offsetMin
        {
            get { Sync(); return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
               
            }
        }
        public Vector2 offsetMax
        {
            get { Sync(); return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
               
            }
        }

        private Rect ParentRect() => m_Parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                Sync();
                var size = Vector2.Scale(ParentRect().size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        private Vector2 AnchorReference()
        {
            var pr = ParentRect();
            var a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return pr.min + Vector2.Scale(pr.size, a);
        }

        internal override Vector3 GetLocalPosition()
        {
            Sync();
            var p = AnchorReference() + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            m_AnchoredPosition = new Vector2(v.x, v.y) - AnchorReference();
            m_LocalPosition.z = v.z;
        }

        internal override void Sync()
        {
            var c = m_Canvas;
            if (ReferenceEquals(c, null) || c.m_Destroyed || c.renderMode != RenderMode.ScreenSpaceOverlay || !c.isRootCanvas) return;
            float s = c.scaleFactor > 0f ? c.scaleFactor : 1f;
            m_AnchorMin = m_AnchorMax = Vector2.zero;
            m_Pivot = new Vector2(0.5f, 0.5f);
            m_SizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            m_LocalScale = new Vector3(s, s, s);
            m_LocalRotation = Quaternion.identity;
            var centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            var local = m_Parent == null ? centre : m_Parent.InverseTransformPoint(centre);
            m_AnchoredPosition = new Vector2(local.x, local.y) - AnchorReference();
            m_LocalPosition.z = local.z;
        }

        /// <summary>
        /// A null array, or one with fewer than four elements, throws here, and GetWorldCorners
        /// does the same through this call. Unity logs an error and returns without filling the
        /// array.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = sizeDelta;
            sd[i] = size - ParentRect().size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }
    }
}
