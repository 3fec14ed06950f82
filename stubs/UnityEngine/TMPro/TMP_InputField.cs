// Stand-in for TextMeshPro's TMP_InputField: a one-line (or multi-line) text field that takes keyboard focus when
// selected, activated or clicked and loses it when the selection moves elsewhere. While focused it reads the frame's
// typed characters (Input.inputString; Enter and Backspace also from their keys): printable characters are added up to
// characterLimit (0 = no limit), '\b' deletes the last one, Enter submits (onSubmit, then the field lets go of focus),
// Escape lets go and restores the original text when restoreOriginalTextOnEscape. On focus the whole text is selected
// (onFocusSelectAll), so the first typed character or Backspace replaces it. The caret is always at the end.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        /// <summary>
        /// Only stored in this stub; TextMeshPro's field clips and scrolls its text inside this
        /// viewport.
        /// </summary>
        [SerializeField] private RectTransform m_TextViewport;
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private TMP_FontAsset m_GlobalFontAsset;
        [SerializeField] private float m_GlobalPointSize = 14f;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private bool m_RestoreOriginalTextOnEscape = true;
        [SerializeField] private bool m_OnFocusSelectAll = true;
        /// <summary>
        /// These caret and selection settings are only stored; nothing in this stub draws a caret
        /// or a selection highlight, while TextMeshPro's field renders both with them.
        /// </summary>
        [SerializeField] private bool m_CustomCaretColor;
        [SerializeField] private Color m_CaretColor = new Color(0.196f, 0.196f, 0.196f, 1f);
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] private Color m_SelectionColor = new Color(0.659f, 0.808f, 1f, 0.753f);
        [SerializeField] private string m_Text = "";
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] private bool m_AllowInput, m_ShouldActivateNextUpdate, m_SelectAll, m_WasCanceled;
        [NonSerialized] private string m_OriginalText = "";

        public RectTransform textViewport { get { return m_TextViewport; } set { m_TextViewport = value; } }
        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }
        public bool restoreOriginalTextOnEscape { get { return m_RestoreOriginalTextOnEscape; } set { m_RestoreOriginalTextOnEscape = value; } }
        public bool onFocusSelectAll { get { return m_OnFocusSelectAll; } set { m_OnFocusSelectAll = value; } }
        public bool customCaretColor { get { return m_CustomCaretColor; } set { m_CustomCaretColor = value; } }
        public Color caretColor { get { return m_CaretColor; } set { m_CaretColor = value; } }
        public int caretWidth { get { return m_CaretWidth; } set { m_CaretWidth = value; } }
        public Color selectionColor { get { return m_SelectionColor; } set { m_SelectionColor = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool isFocused => m_AllowInput;

        // The field's font, size and rich-text setting go to its text and placeholder components.
        public TMP_FontAsset fontAsset
        {
            get { return m_GlobalFontAsset; }
            set { m_GlobalFontAsset = value; if (m_TextComponent != null) m_TextComponent.font = value; if (m_Placeholder is TMP_Text p) p.font = value; }
        }
        public float pointSize
        {
            get { return m_GlobalPointSize; }
            set { m_GlobalPointSize = value; if (m_TextComponent != null) m_TextComponent.fontSize = value; if (m_Placeholder is TMP_Text p) p.fontSize = value; }
        }
        public bool richText
        {
            get { return m_RichText; }
            set { m_RichText = value; if (m_TextComponent != null) m_TextComponent.richText = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                value ??= "";
                if (m_LineType == LineType.SingleLine) value = value.Replace("\r", "").Replace("\n", "");
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (value == m_Text) return;
                m_Text = value;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }

        protected override void OnDisable()
        {
            DeactivateInputField();
            m_ShouldActivateNextUpdate = false;
            base.OnDisable();
        }

        // Focus comes at the field's next update, as in Unity.
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            m_ShouldActivateNextUpdate = true;
        }

        public void DeactivateInputField()
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_SelectAll = false;
            if (m_WasCanceled && m_RestoreOriginalTextOnEscape) text = m_OriginalText;
            m_WasCanceled = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // A click here only gives focus and selection; TextMeshPro's field also moves the
            // caret to the clicked character.
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable() || m_TextComponent == null) return;
            bool hadFocus = m_AllowInput;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            base.OnPointerDown(eventData);
            if (hadFocus) m_SelectAll = false;   // a click into the focused field puts the caret back
        }

        /// <summary>
        /// Keys are read here from UnityEngine.Input, and only characters, Backspace, Enter and
        /// Escape take effect; TextMeshPro's field takes key events from the IMGUI event queue
        /// while selected and also handles arrow keys, Delete, clipboard shortcuts, content types
        /// and the touch-screen keyboard.
        /// </summary>
        protected virtual void Update()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (!m_AllowInput)
                {
                    m_AllowInput = true;
                    m_OriginalText = m_Text;
                    m_WasCanceled = false;
                    m_SelectAll = m_OnFocusSelectAll && m_Text.Length > 0;
                    // The focused field is the selected object, so selecting anything else takes the focus away.
                    var es = EventSystem.current;
                    if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
                    m_ShouldActivateNextUpdate = false;
                    return;
                }
            }
            if (!m_AllowInput) return;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_WasCanceled = true;
                Release();
                return;
            }
            string typed = Input.inputString ?? "";
            if (Input.GetKeyDown(KeyCode.Backspace) && typed.IndexOf('\b') < 0) typed = "\b" + typed;
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && typed.IndexOfAny(new[] { '\n', '\r' }) < 0) typed += "\n";
            if (typed.Length == 0) return;

            var value = new StringBuilder(m_Text);
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (m_SelectAll) value.Clear();
                    else if (value.Length > 0) value.Length--;
                    m_SelectAll = false;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (m_LineType == LineType.MultiLineNewline) { Append(value, '\n'); continue; }
                    text = value.ToString();
                    m_OnSubmit.Invoke(m_Text);
                    Release();
                    return;
                }
                else if (!char.IsControl(c)) Append(value, c);
            }
            text = value.ToString();
        }

        private void Append(StringBuilder value, char c)
        {
            if (m_SelectAll) value.Clear();
            m_SelectAll = false;
            if (m_CharacterLimit == 0 || value.Length < m_CharacterLimit) value.Append(c);
        }

        // Lets go of focus and of the EventSystem's selection.
        private void Release()
        {
            DeactivateInputField();
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting) es.SetSelectedGameObject(null);
        }
    }
}
