// Stand-in for the Unity engine's GraphicRaycaster: finds the raycast-target Graphics of its canvas under a screen point.
// A canvas' graphics are covered by the GraphicRaycaster on their own canvas or on a canvas above it, up to the nearest
// override-sorting or root canvas (the sorting canvas); an override-sorting canvas below is sorted on its own.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public Canvas canvas => GetComponent<Canvas>();

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            var hits = new List<RaycastResult>();
            Collect(SortingCanvas(c), eventData.position, hits);
            foreach (var h in hits) if (h.module == this) resultAppendList.Add(h);
        }

        // The canvas whose sortingOrder orders this canvas' graphics: the nearest override-sorting or root canvas.
        internal static Canvas SortingCanvas(Canvas c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                var k = t.GetComponent<Canvas>();
                if (k != null && k.enabled && (k.overrideSorting || k.isRootCanvas)) return k;
            }
            return c;
        }

        // Every hit under the sorting canvas, in draw order (depth = depth-first index of the graphic, later = on top).
        internal static void Collect(Canvas sorting, Vector2 pos, List<RaycastResult> hits)
        {
            if (!sorting.isActiveAndEnabled) return;
            var cam = sorting.renderMode == RenderMode.ScreenSpaceOverlay ? null : sorting.worldCamera;
            int depth = 0;
            Walk(sorting.transform, sorting, null, pos, cam, ref depth, hits);
        }

        private static void Walk(Transform t, Canvas sorting, GraphicRaycaster covering, Vector2 pos, Camera cam, ref int depth, List<RaycastResult> hits)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var cv = t.GetComponent<Canvas>();
            if (cv != null && cv.enabled)
            {
                if (cv != sorting && cv.overrideSorting) return;
                var gr = t.GetComponent<GraphicRaycaster>();
                if (gr != null && gr.isActiveAndEnabled) covering = gr;
            }
            var g = t.GetComponent<Graphic>();
            if (g != null && g.isActiveAndEnabled)
            {
                int d = depth++;
                if (covering != null && g.raycastTarget && g.rectTransform != null &&
                    RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam) && g.Raycast(pos, cam))
                    hits.Add(new RaycastResult { gameObject = t.gameObject, module = covering, depth = d, sortingOrder = sorting.sortingOrder, screenPosition = pos });
            }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), sorting, covering, pos, cam, ref depth, hits);
        }
    }
}
