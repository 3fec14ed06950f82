// Stand-in for the Unity engine's CanvasScaler: each frame it sets its root Canvas' scaleFactor from the Screen size per its mode.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] private float m_MatchWidthOrHeight;
        [System.NonSerialized] private float m_PrevScaleFactor = 1f;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected override void OnEnable() { base.OnEnable(); m_PrevScaleFactor = -1f; Handle(); }
        protected override void OnDisable() { SetScaleFactor(1f); base.OnDisable(); }
        protected virtual void Update() => Handle();

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // World-space canvases are skipped here, whereas Unity sets their
            // dynamicPixelsPerUnit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: SetScaleFactor(m_ScaleFactor); break;
                case ScaleMode.ScaleWithScreenSize: SetScaleFactor(ScreenSizeFactor()); break;
                // Only the points unit is modelled, at 72 per inch. Unity chooses the unit from
                // physicalUnit and falls back to fallbackScreenDPI when Screen.dpi is 0. Here a
                // dpi of 0 gives a scale factor of 0.
                case ScaleMode.ConstantPhysicalSize: SetScaleFactor(Screen.dpi / 72f); break;   // point units
            }
        }

        private float ScreenSizeFactor()
        {
            float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default:
                    // Matching interpolates in log2 space: 0 follows the width, 1 the height.
                    float lw = Mathf.Log(w, 2f), lh = Mathf.Log(h, 2f);
                    return Mathf.Pow(2f, Mathf.Lerp(lw, lh, m_MatchWidthOrHeight));
            }
        }

        protected void SetScaleFactor(float factor)
        {
            if (factor == m_PrevScaleFactor) return;
            var canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.scaleFactor = factor;
            m_PrevScaleFactor = factor;
        }
    }
}
