// Stand-in for the Unity engine's ScrollRect: dragging (left button) or the wheel moves its content inside the viewport,
// kept within the viewport unless Unrestricted (Elastic is treated as Clamped: no spring-back animation); no inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content, m_Viewport;
        [SerializeField] private bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private Vector2 m_PointerStartLocal, m_ContentStart;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            // The point is mapped with a null camera, here and in OnDrag, so drags only map
            // correctly on overlay canvases. Unity passes the event's pressEventCamera.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out m_PointerStartLocal)) return;
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out var local)) return;
            MoveTo(m_ContentStart + (local - m_PointerStartLocal));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        // Wheel up shows what is above: the content moves down.
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            MoveTo(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }

        private void MoveTo(Vector2 position)
        {
            var old = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = old.x;
            if (!m_Vertical) position.y = old.y;
            if (m_MovementType != MovementType.Unrestricted) position += Offset(position - old);
            if (position == old) return;
            m_Content.anchoredPosition = position;
            // onValueChanged fires right away in this stub. Unity raises it in LateUpdate after
            // the content's position or bounds change.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        // The content's box in the viewport's space, grown around its pivot to at least the viewport's size.
        private void ContentBounds(out Vector2 min, out Vector2 max)
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                Vector2 p = viewRect.InverseTransformPoint(c);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            var view = viewRect.rect;
            var excess = view.size - (max - min);
            var pivot = m_Content.pivot;
            if (excess.x > 0f) { min.x -= excess.x * pivot.x; max.x += excess.x * (1f - pivot.x); }
            if (excess.y > 0f) { min.y -= excess.y * pivot.y; max.y += excess.y * (1f - pivot.y); }
        }

        // The shift that brings the content (moved by delta) back to cover the viewport.
        private Vector2 Offset(Vector2 delta)
        {
            ContentBounds(out var min, out var max);
            min += delta;
            max += delta;
            var view = viewRect.rect;
            var offset = Vector2.zero;
            if (m_Horizontal)
            {
                if (view.xMin - min.x < -0.001f) offset.x = view.xMin - min.x;
                else if (view.xMax - max.x > 0.001f) offset.x = view.xMax - max.x;
            }
            if (m_Vertical)
            {
                if (view.yMax - max.y > 0.001f) offset.y = view.yMax - max.y;
                else if (view.yMin - min.y < -0.001f) offset.y = view.yMin - min.y;
            }
            return offset;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            ContentBounds(out var min, out var max);
            var view = viewRect.rect;
            float hidden = (max[axis] - min[axis]) - view.size[axis];
            if (hidden <= 0.001f) return view.min[axis] > min[axis] + 0.001f ? 1f : 0f;
            return (view.min[axis] - min[axis]) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            ContentBounds(out var min, out var max);
            var view = viewRect.rect;
            float hidden = (max[axis] - min[axis]) - view.size[axis];
            float wantedMin = view.min[axis] - value * hidden;
            var pos = m_Content.anchoredPosition;
            pos[axis] += wantedMin - min[axis];
            if (pos == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = pos;
            // As in MoveTo, the event fires at once rather than at the next LateUpdate as in
            // Unity.
            m_OnValueChanged.Invoke(normalizedPosition);
        }
    }
}
