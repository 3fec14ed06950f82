using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace DraggableUI;

/// <summary>The coloured box and label drawn over one element while edit mode is on, and the
/// hover input that moves, scales and resets it.</summary>
/// <remarks>Clicking the preview button of a hidden element opens a <see cref="PreviewClone"/>
/// of it alongside the overlay.</remarks>
internal sealed class EditOverlay : MonoBehaviour,
                                    IBeginDragHandler, IDragHandler, IEndDragHandler,
                                    IScrollHandler, IPointerClickHandler
{
    /// <summary>Forwards clicks on the preview button: a left click opens the preview, any other
    /// click goes to the owning overlay.</summary>
    internal sealed class PreviewButton : MonoBehaviour, IPointerClickHandler
    {
        public EditOverlay Owner;

        /// <summary>
        /// Left click opens the preview; a right click is still passed to the owner and resets the
        /// element.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Owner == null) return;
            if (eventData.button == PointerEventData.InputButton.Left) Owner.OnPreviewClicked();
            else Owner.OnPointerClick(eventData);
        }
    }

    private static readonly Color VisibleColor = new Color(0.25f, 0.6f, 1f, 0.28f);
    private static readonly Color HiddenColor = new Color(1f, 0.55f, 0.15f, 0.32f);
    private static readonly Color ButtonColor = new Color(0.1f, 0.1f, 0.1f, 0.85f);

    private UiElement element;
    private RectTransform rect;
    private Image image;
    private TextMeshProUGUI label;
    private GameObject previewButton;
    private bool hidden;
    private bool styled;
    private bool placed;
    private Vector2 placedMin, placedMax;
    private bool labelSet;
    private bool labelHidden;
    private int labelPercent;
    private bool labelIgnored;

    private bool dragging;
    private bool scaling;
    private Placement dragStart;
    private Vector2 dragStartScreen;
    private Vector2 dragStartLocal;

    public static EditOverlay Create(RectTransform parent, UiElement element)
    {
        var go = new GameObject("Overlay_" + element.Key, typeof(RectTransform), typeof(Image), typeof(EditOverlay));
        go.transform.SetParent(parent, false);
        var overlay = go.GetComponent<EditOverlay>();
        overlay.element = element;
        overlay.rect = go.transform as RectTransform;
        // Anchors and pivot at the bottom-left corner match ToEditCanvas, which gives min and max
        // from that corner.
        overlay.rect.anchorMin = Vector2.zero;
        overlay.rect.anchorMax = Vector2.zero;
        overlay.rect.pivot = Vector2.zero;

        overlay.image = go.GetComponent<Image>();
        overlay.image.color = VisibleColor;
        overlay.image.raycastTarget = true;

        overlay.label = EditMode.CreateText(overlay.rect, "Label", 13f, TextAlignmentOptions.TopLeft);
        var lrt = overlay.label.rectTransform;
        lrt.anchorMin = Vector2.zero;
        lrt.anchorMax = Vector2.one;
        lrt.offsetMin = new Vector2(4f, 2f);
        lrt.offsetMax = new Vector2(-4f, -2f);
        overlay.label.fontStyle = FontStyles.Bold;

        overlay.previewButton = CreatePreviewButton(overlay);
        // Hidden until Refresh first styles the overlay as standing in for a hidden element.
        overlay.previewButton.SetActive(false);

        return overlay;
    }

    /// <summary>A small button in the overlay's corner, shown only while the element is hidden.</summary>
    private static GameObject CreatePreviewButton(EditOverlay overlay)
    {
        var go = new GameObject("PreviewButton", typeof(RectTransform), typeof(Image), typeof(PreviewButton));
        go.transform.SetParent(overlay.rect, false);
        var rt = go.transform as RectTransform;
        rt.anchorMin = new Vector2(1f, 0f);
        rt.anchorMax = new Vector2(1f, 0f);
        rt.pivot = new Vector2(1f, 0f);
        rt.anchoredPosition = new Vector2(-3f, 3f);
        rt.sizeDelta = new Vector2(64f, 20f);

        var bg = go.GetComponent<Image>();
        bg.color = ButtonColor;
        bg.raycastTarget = true;
        go.GetComponent<PreviewButton>().Owner = overlay;

        var text = EditMode.CreateText(rt, "Text", 12f, TextAlignmentOptions.Center);
        text.rectTransform.anchorMin = Vector2.zero;
        text.rectTransform.anchorMax = Vector2.one;
        text.rectTransform.offsetMin = Vector2.zero;
        text.rectTransform.offsetMax = Vector2.zero;
        text.text = "Preview";

        return go;
    }

    /// <summary>True once <see cref="Refresh"/> has styled the overlay as hidden.
    /// <see cref="EditMode"/> measures again when this disagrees with the element's hidden state.</summary>
    public bool ShowsStandIn => styled && hidden;

    public void Refresh(Vector2 min, Vector2 max, bool isHidden)
    {
        // Identical placement is the steady state for most frames, so the rect is only touched
        // when it actually moved, sparing a relayout of the overlay and its label every frame.
        if (!placed || (min - placedMin).sqrMagnitude > 0.0001f ||
            (max - placedMax).sqrMagnitude > 0.0001f)
        {
            placed = true;
            placedMin = min;
            placedMax = max;
            rect.anchoredPosition = min;
            rect.sizeDelta = max - min;
        }

        if (!styled || hidden != isHidden)
        {
            styled = true;
            hidden = isHidden;
            image.color = hidden ? HiddenColor : VisibleColor;
            previewButton.SetActive(hidden);
        }

        // The label shows a percentage only away from 100, such as "  125%".
        int scale = Mathf.RoundToInt(element.ScaleFactor * 100f);
        bool ignored = element.HasIgnoredPlacement;
        // The text is rebuilt only when something shown in it changed, to avoid a text relayout
        // every frame.
        if (!labelSet || scale != labelPercent || hidden != labelHidden || ignored != labelIgnored)
        {
            labelSet = true;
            labelPercent = scale;
            labelHidden = hidden;
            labelIgnored = ignored;
            string scaleText = scale != 100 ? $"  {scale}%" : "";
            string ignoredText = ignored ? "  (saved placement ignored, see log)" : "";
            label.text = (hidden ? element.Label + " (hidden)" + scaleText : element.Label + scaleText)
                         + ignoredText;
        }
    }

    internal void OnPreviewClicked()
    {
        PreviewClone.Show(element);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Cleared first so a refused drag leaves OnDrag and OnEndDrag inert.
        dragging = false;
        if (eventData.button != PointerEventData.InputButton.Left || element == null ||
            element.Root == null || element.Parent == null) return;

        // The Ctrl state is sampled once, so pressing or releasing Ctrl mid-drag does not switch
        // between moving and scaling.
        scaling = ZInput.GetKey(KeyCode.LeftControl, false) || ZInput.GetKey(KeyCode.RightControl, false);
        dragStart = element.Current;
        dragStartScreen = eventData.position;
        // When the start point cannot be mapped, dragging stays false and the whole gesture is
        // ignored.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(element.Parent, eventData.position,
                element.Camera, out dragStartLocal)) return;

        // Geometry may have changed since measurement; take a fresh reading for the clamp
        ElementBounds.Measure(element);
        dragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging || element.Root == null) return;

        if (scaling)
        {
            // Dragging up scales up, one default scale per 200 pixels of travel
            float scale = element.RoundScale(dragStart.Scale + ((eventData.position.y - dragStartScreen.y) / 200f) * element.DefaultScale);
            // Skipping unchanged values avoids reapplying the same scale on every drag event.
            if (Mathf.Abs(scale - element.Current.Scale) > 0.0001f) element.SetScale(scale);
            return;
        }

        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(element.Parent, eventData.position,
                element.Camera, out var local)) return;

        // Movement is measured in the parent's local space from the start point, so the element
        // follows the cursor whatever the canvas scale.
        var position = dragStart.Position + (local - dragStartLocal);
        position = ElementBounds.ClampPosition(element, new Placement(position, element.Current.Scale));
        element.SetPosition(position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        dragging = false;
        // Saved once per gesture, at its end, rather than on every drag event.
        LayoutStore.Save();
    }

    // The mouse wheel is edit mode's scale gesture too, so it shares the wheel with the grid
    // spacing adjustment: while the adjustment keys are held, this handler yields.
    public void OnScroll(PointerEventData eventData)
    {
        if (element == null || element.Root == null) return;
        if (Plugin.GridWheelKeys.IsHeld()) return;

        float notches = eventData.scrollDelta.y;
        // Tiny scroll deltas are ignored; each event moves one step whatever its size.
        if (Mathf.Abs(notches) < 0.01f) return;

        float step = element.ScaleStep;
        float scale = element.RoundScale(element.Current.Scale + (notches > 0f ? step : -step));
        // The wheel change is not saved here and is kept only by a later save, such as leaving
        // edit mode.
        if (Mathf.Abs(scale - element.Current.Scale) > 0.0001f) element.SetScale(scale);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only a right click resets, and the reset is saved at once.
        if (eventData.button == PointerEventData.InputButton.Right && element != null && element.Root != null)
        {
            element.Reset();
            LayoutStore.Save();
            Plugin.Log.LogInfo($"{element.Key} reset to its default placement");
        }
    }
}
