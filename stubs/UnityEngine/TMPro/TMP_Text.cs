// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI), font asset, settings and option enums.
// Not a font renderer: sizes follow a plain rule. A line is as wide as its characters x 0.5 x fontSize and fontSize
// tall (rich-text tags <...> are stripped when richText is on; <br> breaks the line); with wrapping on, a line wider
// than the available width breaks at spaces. The text box sits in the rect (minus margins) per the alignment.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum HorizontalAlignmentOptions { Left = 0x1, Center = 0x2, Right = 0x4, Justified = 0x8, Flush = 0x10, Geometry = 0x20 }
    public enum VerticalAlignmentOptions { Top = 0x100, Middle = 0x200, Bottom = 0x400, Baseline = 0x800, Geometry = 0x1000, Capline = 0x2000 }

    // Each value is a horizontal option | a vertical option.
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104, TopJustified = 0x108,
        Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404, BottomJustified = 0x408,
        BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804,
        MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004,
        CaplineLeft = 0x2001, Capline = 0x2002, CaplineRight = 0x2004,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public class TMP_FontAsset : ScriptableObject { }

    public static class TMP_Settings
    {
        private static TMP_FontAsset s_DefaultFont;
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (s_DefaultFont == null) { s_DefaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>(); s_DefaultFont.name = "LiberationSans SDF"; }
                return s_DefaultFont;
            }
        }
    }

    // What the last layout holds: the characters (tags stripped) and the lines.
    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public const float CharWidth = 0.5f;   // a character's width as a fraction of fontSize

        // Texts changed since the last canvas update; it lays them out (clears havePropertiesChanged) once active.
        private static readonly HashSet<TMP_Text> s_Dirty = new HashSet<TMP_Text>(ReferenceEqualityComparer.Instance);
        static TMP_Text()
        {
            Canvas.willRenderCanvases += () =>
            {
                foreach (var t in new List<TMP_Text>(s_Dirty))
                    if (t == null) s_Dirty.Remove(t);
                    else if (t.isActiveAndEnabled) t.ForceMeshUpdate();
            };
        }

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f, m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected Vector4 m_margin;
        [NonSerialized] private bool m_havePropertiesChanged = true;

        protected TMP_Text() { m_fontAsset = TMP_Settings.defaultFontAsset; }

        private void Changed() { m_havePropertiesChanged = true; s_Dirty.Add(this); }

        public virtual string text { get { return m_text; } set { value ??= ""; if (value == m_text) return; m_text = value; Changed(); } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { if (m_fontAsset == value) return; m_fontAsset = value; Changed(); } }
        public virtual Material fontSharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; Changed(); } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; Changed(); } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; Changed(); } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; Changed(); } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; Changed(); } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; Changed(); } }
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); }
            set { alignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); }
        }
        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); }
            set { alignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
        }
        public TextWrappingModes textWrappingMode { get { return m_TextWrappingMode; } set { m_TextWrappingMode = value; Changed(); } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; Changed(); } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; Changed(); } }
        public Vector4 margin { get { return m_margin; } set { m_margin = value; Changed(); } }
        public override Color color { get { return base.color; } set { base.color = value; Changed(); } }
        public bool havePropertiesChanged { get { return m_havePropertiesChanged; } set { if (value) Changed(); else m_havePropertiesChanged = false; } }

        // The size the text is drawn at: fontSize, or with auto-sizing the largest size in [min, max] whose box fits the area.
        public float fontSize
        {
            get
            {
                if (!m_enableAutoSizing) return m_fontSize;
                var unit = Measure(ParsedLines(), 1f, float.PositiveInfinity);
                var area = Area();
                float size = m_fontSizeMax;
                if (unit.x > 0f) size = Mathf.Min(size, area.width / unit.x);
                if (unit.y > 0f) size = Mathf.Min(size, area.height / unit.y);
                return Mathf.Max(m_fontSizeMin, size);
            }
            set { m_fontSize = value; Changed(); }
        }

        // The layout pass Unity runs at the canvas update; here it only marks the text laid out.
        public void ForceMeshUpdate() => ForceMeshUpdate(false, false);
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing)
        {
            m_havePropertiesChanged = false;
            s_Dirty.Remove(this);
        }

        protected override void OnEnable() { base.OnEnable(); Changed(); }

        // The text as drawn: without rich-text tags when richText is on.
        public string GetParsedText() => Parse(m_text);

        private string Parse(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            if (!m_isRichText) return s;
            s = Regex.Replace(s, "<br>", "\n", RegexOptions.IgnoreCase);
            return Regex.Replace(s, "<[^<>]*>", "");
        }

        private string[] ParsedLines() => ParsedLines(m_text);
        private string[] ParsedLines(string s)
        {
            var parsed = Parse(s).Replace("\r\n", "\n");
            return parsed.Length == 0 ? new string[0] : parsed.Split('\n');
        }

        private bool Wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

        // Width and height of the lines at a font size, breaking lines at spaces to fit maxWidth when wrapping.
        private Vector2 Measure(string[] lines, float size, float maxWidth)
        {
            float cw = CharWidth * size, width = 0f;
            bool wrap = Wraps && maxWidth > 0f && !float.IsInfinity(maxWidth) && cw > 0f;
            int count = 0;
            foreach (var line in lines)
                foreach (var piece in Wrap(line, wrap ? maxWidth / cw : float.PositiveInfinity))
                {
                    count++;
                    width = Mathf.Max(width, piece * cw);
                }
            return new Vector2(width, count * size);
        }

        // The character counts of the line's pieces when it is broken at spaces to at most maxChars each.
        private static IEnumerable<int> Wrap(string line, float maxChars)
        {
            if (line.Length <= maxChars) { yield return line.Length; yield break; }
            int current = 0;
            foreach (var word in line.Split(' '))
            {
                int add = current == 0 ? word.Length : current + 1 + word.Length;
                if (current > 0 && add > maxChars) { yield return current; current = word.Length; }
                else current = add;
            }
            yield return current;
        }

        // The rect minus the margins (x left, y top, z right, w bottom).
        private Rect Area()
        {
            var r = rectTransform != null ? rectTransform.rect : new Rect();
            var m = m_margin;
            return Rect.MinMaxRect(r.xMin + m.x, r.yMin + m.w, Mathf.Max(r.xMin + m.x, r.xMax - m.z), Mathf.Max(r.yMin + m.w, r.yMax - m.y));
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(string text, float width, float height) => Measure(ParsedLines(text), fontSize, width);

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => Measure(ParsedLines(), fontSize, Area().width).y;

        // The drawn text's box in the rect's local space (cut to the area unless it overflows).
        public Bounds textBounds
        {
            get
            {
                var lines = ParsedLines();
                if (lines.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var area = Area();
                var size = Measure(lines, fontSize, area.width);
                if (m_overflowMode != TextOverflowModes.Overflow) size = Vector2.Min(size, area.size);
                float x;
                switch (horizontalAlignment)
                {
                    case HorizontalAlignmentOptions.Right: x = area.xMax - size.x; break;
                    case HorizontalAlignmentOptions.Center:
                    case HorizontalAlignmentOptions.Geometry: x = area.center.x - size.x * 0.5f; break;
                    default: x = area.xMin; break;
                }
                float y;
                switch (verticalAlignment)
                {
                    case VerticalAlignmentOptions.Bottom: y = area.yMin; break;
                    case VerticalAlignmentOptions.Top: y = area.yMax - size.y; break;
                    default: y = area.center.y - size.y * 0.5f; break;
                }
                return new Bounds(new Vector3(x + size.x * 0.5f, y + size.y * 0.5f, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                var lines = ParsedLines();
                var info = new TMP_TextInfo { lineCount = Mathf.RoundToInt(Measure(lines, 1f, Area().width / Mathf.Max(fontSize, 0.01f)).y) };
                foreach (var l in lines) info.characterCount += l.Length;
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
