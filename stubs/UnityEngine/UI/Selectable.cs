// Stand-in for the Unity engine's Selectable and Button: interactable state (with CanvasGroup.interactable up the hierarchy),
// selection on press, the colour-tint transition on the target graphic, and Button.onClick on a left click.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.961f, 0.961f, 0.961f, 1f),
            pressedColor = new Color(0.784f, 0.784f, 0.784f, 1f),
            selectedColor = new Color(0.961f, 0.961f, 0.961f, 1f),
            disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [NonSerialized] private bool isPointerInside, isPointerDown, hasSelection;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; Evaluate(false); } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; Evaluate(true); } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; Evaluate(true); } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; Evaluate(true); } }
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        // Interactable, and every CanvasGroup above (up to one that ignores its parents) allows interaction.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable() { base.OnEnable(); Evaluate(true); }

        protected override void OnDisable()
        {
            // Only the flags are cleared here, whereas Unity's Selectable also snaps a colour-tint
            // target graphic back to white when it is disabled.
            isPointerInside = isPointerDown = hasSelection = false;
            base.OnDisable();
        }

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : isPointerDown ? SelectionState.Pressed :
            hasSelection ? SelectionState.Selected : isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        private void Evaluate(bool instant)
        {
            // Sprite swap and animation transitions do nothing in this stub, unlike Unity, which
            // swaps the sprite or fires animator triggers for each state.
            if (!isActiveAndEnabled || m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
            var c = m_Colors;
            Color tint;
            switch (currentSelectionState)
            {
                case SelectionState.Highlighted: tint = c.highlightedColor; break;
                case SelectionState.Pressed: tint = c.pressedColor; break;
                case SelectionState.Selected: tint = c.selectedColor; break;
                case SelectionState.Disabled: tint = c.disabledColor; break;
                default: tint = c.normalColor; break;
            }
            m_TargetGraphic.CrossFadeColor(tint * c.colorMultiplier, instant ? 0f : c.fadeDuration, true, true);
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            Evaluate(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            Evaluate(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(false); }
    }

    /// <summary>
    /// In Unity a Button also invokes onClick on a submit event, but this stub's Button has no
    /// submit handler, so only a left pointer click reaches Press.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }
}
