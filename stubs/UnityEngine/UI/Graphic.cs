// Stand-in for the Unity engine's Graphic, MaskableGraphic and Image: colour, raycast target, material, the CanvasRenderer
// tint with its cross-fades, and the raycast filters up the hierarchy (CanvasGroup, Mask, RectMask2D). Nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        // The running cross-fade of the CanvasRenderer colour (one at a time, as Unity's tween runner).
        [NonSerialized] private bool m_Fading, m_FadeUnscaled;
        [NonSerialized] private Color m_FadeFrom, m_FadeTo;
        [NonSerialized] private float m_FadeDuration, m_FadeElapsed;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var cr = GetComponent<CanvasRenderer>();
                return cr != null ? cr : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        protected override void OnDisable()
        {
            m_Fading = false;   // Unity's tween coroutine stops with the object
            base.OnDisable();
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var cr = canvasRenderer;
            var now = TintOf(cr);
            m_Fading = false;
            if (!useRGB) targetColor = new Color(now.r, now.g, now.b, targetColor.a);
            if (!useAlpha) targetColor.a = now.a;
            // An inactive object or a zero duration takes the end value at once.
            if (duration <= 0f || !isActiveAndEnabled) { SetTint(cr, targetColor); return; }
            m_Fading = true;
            m_FadeUnscaled = ignoreTimeScale;
            m_FadeFrom = now;
            m_FadeTo = targetColor;
            m_FadeDuration = duration;
            m_FadeElapsed = 0f;
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) =>
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);

        protected virtual void Update()
        {
            if (!m_Fading) return;
            m_FadeElapsed += m_FadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            float k = Mathf.Clamp01(m_FadeElapsed / m_FadeDuration);
            var c = Color.Lerp(m_FadeFrom, m_FadeTo, k);
            SetTint(canvasRenderer, c);
            if (k >= 1f) m_Fading = false;
        }

        // The CanvasRenderer's colour with its alpha (kept in step with each other, as in Unity).
        private static Color TintOf(CanvasRenderer cr) { var c = cr.GetColor(); c.a = cr.GetAlpha(); return c; }
        private static void SetTint(CanvasRenderer cr, Color c) { cr.SetColor(c); cr.SetAlpha(c.a); }

        // Unity's raycast filter walk: each CanvasGroup, Mask and RectMask2D from this object up to the first
        // override-sorting canvas may reject the point (blocksRaycasts false, or the point outside the mask's rect).
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.overrideSorting) stop = true;
                    if (c is CanvasGroup group)
                    {
                        if (!group.enabled || ignoreParentGroups) continue;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                        if (!group.blocksRaycasts) return false;
                    }
                    else if (c is Mask mask && !mask.IsRaycastLocationValid(sp, eventCamera)) return false;
                    else if (c is RectMask2D rm && !rm.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
    }
}
