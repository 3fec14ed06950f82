using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DraggableUI
{
    // Moves an open window by a press anywhere on its panel that is not a
    // control. One component per window root; re-registering refreshes it.
    //
    // A press yields to whatever is under it when that target handles drags
    // itself, or when the target is screen-sized (a background blocker rather
    // than this window).
    //
    // An invisible Image filling the root is added as a drag catcher, so a press
    // on the window's empty space reaches this component. A screen-sized root
    // gets no catcher and is dragged by its own panel.
    //
    // After the game repositions or rescales the window, LateUpdate re-applies
    // the player's offset and scale on top of what the game wrote.
    internal sealed class WindowDragHandle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UiElement Element;

        private const string CatcherName = "DraggableUI_DragCatcher";

        private bool pressed;
        private bool moved;
        // Past this many screen pixels the press is a drag; below it, it stays a
        // click and the target's own handler still runs.
        private const float MoveThresholdPixels = 4f;
        /// <summary>
        /// Only the pointer that started the press can end it in OnPointerUp.
        /// </summary>
        private int pointerId;
        private Placement dragStart;
        private Vector2 pressScreen;
        private Vector2 dragStartLocal;

        // Re-running Register finds the existing handle on the root and refreshes
        // it rather than adding another, which keeps a refresh idempotent.
        public static void Attach(UiElement element)
        {
            if (element.Root == null) return;
            // Looking up an existing handle first keeps the root to one component.
            var handle = element.Root.GetComponent<WindowDragHandle>();
            if (handle == null) handle = element.Root.gameObject.AddComponent<WindowDragHandle>();
            handle.Element = element;
            handle.EnsureCatcher();
        }

        public static void Detach(UiElement element)
        {
            if (element == null || element.Root == null) return;
            var handle = element.Root.GetComponent<WindowDragHandle>();
            // The catcher is destroyed too, or an invisible raycast target would stay behind and
            // swallow presses.
            if (handle != null) Destroy(handle);
            var catcher = element.Root.Find(CatcherName);
            if (catcher != null) Destroy(catcher.gameObject);
        }

        private void EnsureCatcher()
        {
            if (Element == null || Element.Root == null || Element.Canvas == null) return;
            // Found by name, so running Attach again does not stack catchers.
            if (Element.Root.Find(CatcherName) != null) return;
            // A screen-sized root has no dead space of its own to grip, so the
            // catcher is left out and its panel takes the presses instead.
            if (ElementBounds.IsScreenSized(Element.Root, Element.Canvas))
            {
                Plugin.Log.LogDebug(Element.Key + ": root is screen-sized, no drag catcher added; drag it by its own panel");
                return;
            }
            var catcher = new GameObject(CatcherName, typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            catcher.transform.SetParent(Element.Root, false);
            // First sibling, so it draws behind every control and only catches presses that would
            // reach empty space.
            catcher.transform.SetAsFirstSibling();
            // Fills the whole root, behind all of the window's own children.
            var rect = catcher.transform as RectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            var image = catcher.GetComponent<Image>();
            image.color = Color.clear; // invisible; it only raycasts
            image.raycastTarget = true;
            // Ignored by the layout, so a LayoutGroup on the root does not size
            // the window around the catcher.
            catcher.GetComponent<LayoutElement>().ignoreLayout = true;
        }

        private bool CanDrag(PointerEventData eventData)
        {
            return Element != null && Element.Root != null && Element.Parent != null
                && Element.Canvas != null
                // Never during edit mode, which moves elements on its own.
                && !EditMode.Active
                // Config switch for dragging open windows.
                && Plugin.WindowsDraggableWhenOpen.Value
                && eventData.button == PointerEventData.InputButton.Left;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Reset on every press, so a press that is turned down cannot inherit drag state from
            // an earlier one.
            pressed = false;
            moved = false;
            if (!CanDrag(eventData)) return;

            var target = eventData.pointerPressRaycast.gameObject;
            // Falls back to the current raycast when the press raycast hit nothing.
            if (target == null) target = eventData.pointerCurrentRaycast.gameObject;
            if (target != null)
            {
                // A target that handles drags itself keeps the press.
                if (ExecuteEvents.GetEventHandler<IDragHandler>(target) != null) return;
                // A screen-sized target is a background blocker, not this window.
                var rect = target.transform as RectTransform;
                if (rect != null && ElementBounds.IsScreenSized(rect, Element.Canvas)) return;
            }

            Vector2 local;
            // The press point is taken in the parent's local space, the same space as
            // anchoredPosition, so later deltas add straight on.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    Element.Parent, eventData.position, Element.Camera, out local))
                return;

            pressed = true;
            pointerId = eventData.pointerId;
            pressScreen = eventData.position;
            // A snapshot taken at the press, so the drag goes from where the window started and
            // does not pile up per-frame error.
            dragStart = Element.Current;
            dragStartLocal = local;
            // The real measured size, for the boundary clamp below.
            ElementBounds.Measure(Element);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!pressed || eventData.pointerId != pointerId) return;
            pressed = false;
            if (moved)
            {
                moved = false;
                LayoutStore.Save();
            }
        }

        private void Update()
        {
            if (!pressed) return;
            if (Element == null || Element.Root == null || Element.Parent == null || EditMode.Active)
            {
                pressed = false;
                return;
            }
            // A press that never moved past the click threshold is a click: do
            // not start a drag.
            var now = (Vector2)ZInput.pointerPosition;
            if (!moved && (now - pressScreen).magnitude < MoveThresholdPixels) return;
            // Once set it stays set for the rest of the press, so coming back inside the threshold
            // does not freeze the window.
            moved = true;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    Element.Parent, now, Element.Camera, out local))
                return;
            // Example: start (100, 50), pointer moved from (10, 10) to (40, 0) locally, giving a
            // new position of (130, 40).
            Vector2 pos = dragStart.Position + (local - dragStartLocal);
            // Clamp to the allowed bounds at the measured size.
            pos = ElementBounds.ClampPosition(Element, new Placement(pos, Element.Current.Scale));
            Element.SetPosition(pos);
        }

        // A window closed mid-drag still keeps where it was dragged to.
        private void OnDisable()
        {
            // Saved only when the window really moved; a plain click writes nothing.
            if (pressed && moved) LayoutStore.Save();
            pressed = false;
            moved = false;
        }

        // When the game itself writes a new position or scale for a window the
        // player has placed, apply the player's offset and scale ratio on top of
        // the game's value, per axis, and remember what was applied.
        private void LateUpdate()
        {
            if (Element == null || Element.Root == null || !Element.HasCustomPlacement) return;
            var rect = Element.Root;
            var cur = Element.Current;
            var def = Element.Default;
            var pos = rect.anchoredPosition;
            var lastPos = Element.LastAppliedPosition;
            var offset = cur.Position - def.Position;

            bool posChanged = false;
            // Only an axis whose value differs from what was last applied is treated as a game
            // write; this mod's own writes match and are left alone.
            if (Mathf.Abs(pos.x - lastPos.x) > 0.0001f)
            {
                // Example: default x 0, player x 120, so an offset of 120; the game writes 300 and
                // 420 is applied.
                pos.x += offset.x;
                posChanged = true;
            }
            if (Mathf.Abs(pos.y - lastPos.y) > 0.0001f)
            {
                pos.y += offset.y;
                posChanged = true;
            }
            if (posChanged)
            {
                rect.anchoredPosition = pos;
                // Recorded so the next frame sees its own write as unchanged and does not add the
                // offset twice.
                Element.LastAppliedPosition = pos;
            }

            // Only the x axis is read as the scale, and it is reapplied on every axis through
            // ScaleVector.
            float scale = rect.localScale.x;
            if (Mathf.Abs(scale - Element.LastAppliedScale) > 0.0001f)
            {
                // Example: default scale 1, player scale 1.5, the game writes 0.8, so 1.2 is
                // applied. With a default scale of about zero, the player's scale is used as the
                // ratio.
                float ratio = def.Scale > 0.0001f ? cur.Scale / def.Scale : cur.Scale;
                float applied = scale * ratio;
                rect.localScale = Element.ScaleVector(applied);
                Element.LastAppliedScale = applied;
            }
        }
    }
}
