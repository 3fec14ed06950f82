// Stand-in for the Unity engine's EventSystem with its standalone mouse input: each frame it reads UnityEngine.Input,
// raycasts the UI (GraphicRaycaster) and sends pointer enter/exit, down/up/click, drag and scroll through ExecuteEvents,
// for the left, right and middle buttons; it also keeps the selected object.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    [DefaultExecutionOrder(-1000)]   // runs before the game's Updates, so they see this frame's pointer
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            // Null is ignored silently, and an EventSystem not yet in the list, such as a disabled
            // one, is inserted and becomes current; Unity logs an error for a system it does not
            // know and leaves current unchanged.
            set { if (value == null) return; systems.Remove(value); systems.Insert(0, value); }
        }

        [SerializeField] private int m_DragThreshold = 10;
        [System.NonSerialized] private GameObject m_CurrentSelected;
        [System.NonSerialized] private PointerEventData[] m_Pointers;
        [System.NonSerialized] private List<RaycastResult> m_Results = new List<RaycastResult>();

        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { base.OnEnable(); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (selected == m_CurrentSelected) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        // The mouse is over a UI object that takes raycasts (as of this frame's raycast); every mouse id shares it.
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// Any id outside -3 to -1, such as a touch id, gives false in this stub, whereas Unity's
        /// input module checks the pointer data it keeps for that id.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) =>
            pointerId >= -3 && pointerId <= -1 && m_Pointers != null && m_Pointers[0].pointerEnter != null;

        // All raycast hits under the pointer, top first: by sorting canvas order (sortingOrder, then the later root,
        // then the deeper canvas), then by draw order within it.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var sorting = new List<Canvas>();
            foreach (var r in BaseRaycaster.all)
            {
                // Only GraphicRaycasters are asked here, and their Raycast method is not called;
                // Unity calls Raycast on every active raycaster, physics ones included, and sorts
                // all hits with one comparer.
                if (!(r is GraphicRaycaster gr) || gr == null || !gr.isActiveAndEnabled) continue;
                var c = gr.canvas;
                if (c == null || !c.isActiveAndEnabled) continue;
                var s = GraphicRaycaster.SortingCanvas(c);
                if (!sorting.Contains(s)) sorting.Add(s);
            }
            sorting.Sort(CompareSorting);
            var hits = new List<RaycastResult>();
            foreach (var s in sorting)
            {
                hits.Clear();
                GraphicRaycaster.Collect(s, eventData.position, hits);
                hits.Sort((a, b) => b.depth.CompareTo(a.depth));
                raycastResults.AddRange(hits);
            }
            for (int i = 0; i < raycastResults.Count; i++) { var h = raycastResults[i]; h.index = i; raycastResults[i] = h; }
        }

        private static int CompareSorting(Canvas a, Canvas b)
        {
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            int ra = RootOrder(a.transform), rb = RootOrder(b.transform);
            if (ra != rb) return rb.CompareTo(ra);
            return Depth(b.transform).CompareTo(Depth(a.transform));
        }

        private static int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }
        private static int RootOrder(Transform t) => Engine.Roots.IndexOf(t.root);   // scene root order

        private PointerEventData Pointer(int button)
        {
            if (m_Pointers == null)
            {
                m_Pointers = new PointerEventData[3];
                for (int i = 0; i < 3; i++)
                    m_Pointers[i] = new PointerEventData(this) { pointerId = -1 - i, button = (PointerEventData.InputButton)i, position = Input.mousePosition };
            }
            return m_Pointers[button];
        }

        /// <summary>
        /// Unity's EventSystem hands this work to its input module; here the mouse handling lives
        /// in the EventSystem itself, touches are not read, and no move, submit, cancel or
        /// update-selected events are sent.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this) return;
            var left = Pointer(0);
            Vector2 pos = Input.mousePosition;
            left.delta = pos - left.position;
            left.position = pos;
            left.scrollDelta = Input.mouseScrollDelta;
            left.Reset();
            RaycastAll(left, m_Results);
            left.pointerCurrentRaycast = m_Results.Count > 0 ? m_Results[0] : default;
            for (int i = 1; i < 3; i++)
            {
                var p = Pointer(i);
                p.Reset();
                p.position = left.position;
                p.delta = left.delta;
                p.scrollDelta = left.scrollDelta;
                p.pointerCurrentRaycast = left.pointerCurrentRaycast;
                p.pointerEnter = left.pointerEnter;
            }

            ProcessPress(left, 0);
            HandlePointerExitAndEnter(left, left.pointerCurrentRaycast.gameObject);
            ProcessDrag(left);
            for (int i = 1; i < 3; i++) { ProcessPress(Pointer(i), i); ProcessDrag(Pointer(i)); }

            if (left.IsScrolling())
            {
                var scrollTarget = ExecuteEvents.GetEventHandler<IScrollHandler>(left.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollTarget, left, ExecuteEvents.scrollHandler);
            }
        }

        private void ProcessPress(PointerEventData data, int button)
        {
            var over = data.pointerCurrentRaycast.gameObject;
            if (Input.GetMouseButtonDown(button))
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;

                // A press on something that does not take the selection drops the current one.
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_CurrentSelected) SetSelectedGameObject(null, data);

                var pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (pressed == null) pressed = click;
                float time = Time.unscaledTime;
                data.clickCount = pressed == data.lastPress && time - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
                data.clickTime = time;
                data.pointerPress = pressed;
                data.rawPointerPress = over;
                data.pointerClick = click;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            if (Input.GetMouseButtonUp(button))
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                // The click goes to the object that took the press, when the release is over it too.
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerClick != null && data.pointerClick == click && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
                if (data.pointerDrag != null && data.dragging) ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerClick = null;
                if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.dragging = false;
                data.pointerDrag = null;
            }
        }

        private void ProcessDrag(PointerEventData data)
        {
            if (!data.IsPointerMoving() || data.pointerDrag == null || Cursor.lockState == CursorLockMode.Locked) return;
            if (!data.dragging && (!data.useDragThreshold ||
                (data.pressPosition - data.position).sqrMagnitude >= (float)m_DragThreshold * m_DragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (!data.dragging) return;
            // Once dragging, a press held by another object is released and can no longer click.
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        // Exit to the objects left behind, enter to the new ones, up to their common ancestor.
        private static void HandlePointerExitAndEnter(PointerEventData data, GameObject target)
        {
            if (target == null || data.pointerEnter == null)
            {
                foreach (var h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (target == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == target) return;
            Transform common = null;
            if (data.pointerEnter != null)
                for (Transform a = data.pointerEnter.transform; a != null && common == null; a = a.parent)
                    if (target.transform.IsChildOf(a)) common = a;
            if (data.pointerEnter != null)
                for (Transform t = data.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            data.pointerEnter = target;
            for (Transform t = target.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }
    }
}
