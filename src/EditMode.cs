using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI;

/// <summary>
/// The edit mode itself: toggle, its own overlay canvas, the banner and the hover overlays. The
/// canvas sits at the TOP of the render order so the overlays and the banner stay reachable while
/// windows are open over them.
/// </summary>
internal static class EditMode
{
    public const string PreviewText = "DraggableUI preview";

    private static GameObject canvasGo;
    private static Canvas canvas;
    private static RectTransform canvasRt;
    private static CanvasScaler scaler;

    private static TMP_FontAsset font;
    private static TextMeshProUGUI bannerText;

    private const int MeasureInterval = 10;

    // ---- public surface --------------------------------------------------

    public static bool Active { get; private set; }

    /// <summary>
    /// Flips between the two states; entering can be refused by the state checks, leaving cannot.
    /// </summary>
    public static void Toggle()
    {
        if (Active) Exit();
        else TryEnter();
    }

    /// <summary>
    /// Returns true when edit mode is on afterwards, including when it already was; a refusal tells
    /// the player why on screen.
    /// </summary>
    public static bool TryEnter()
    {
        if (Active) return true;
        if (!CanEdit(out string reason))
        {
            Notify("DraggableUI: cannot edit " + reason);
            return false;
        }

        // A hand edit to the layout file takes effect the moment edit mode opens, not at the
        // next game start
        if (LayoutStore.ReloadIfChangedOnDisk()) ElementRegistry.ApplyAll(clamp: true);

        // Make sure the inactive canvases are up before entering, so the overlay pass sees the
        // elements edit mode cares most about
        ElementCatalog.PrimeInactiveCanvases();

        // Active is set before the canvas is built, so LateTick sees a live canvas only while edit
        // mode is on.
        Active = true;
        CreateCanvas();
        Plugin.Log.LogInfo("Edit mode on");
        return true;
    }

    /// <summary>Leave edit mode and keep what was done. It never discards work done so far.</summary>
    public static void Exit(bool silent = false)
    {
        if (!Active) return;
        Active = false;

        // Overlays and preview clones die with edit mode itself
        DestroyCanvas();
        // Clones are cleared before saving so the saved layout reflects the real elements only.
        PreviewClone.ClearAll();
        LayoutStore.Save();
        Plugin.Log.LogInfo("Edit mode off, layout saved");
        if (!silent) Notify("DraggableUI: layout saved");
    }

    /// <summary>
    /// Runs each frame and ends edit mode the moment the game enters a state where editing is
    /// blocked, saving what was done so far.
    /// </summary>
    public static void Tick()
    {
        if (!Active) return;
        if (!CanEdit(out string reason))
        {
            Plugin.Log.LogInfo($"Edit mode ended: {reason}");
            Exit();
            return;
        }
    }

    /// <summary>
    /// Canvas scale is synced first so the grid, the panel and the overlays all place themselves
    /// with this frame's scale factor.
    /// </summary>
    public static void LateTick()
    {
        if (!Active || canvasGo == null) return;
        SyncCanvasScale();
        EditGrid.Sync(canvas.scaleFactor);
        LayoutPanel.LateTick();
        PreviewClone.Follow();
        SyncOverlays();
    }

    /// <summary>
    /// Checks run in order and the first match supplies the reason; reason is null only when
    /// editing is allowed.
    /// </summary>
    private static bool CanEdit(out string reason)
    {
        // The player checks below read m_localPlayer, so this check has to come first.
        if (Hud.instance == null || Player.m_localPlayer == null) { reason = "outside a game"; return false; }
        if (Player.m_localPlayer.IsDead()) { reason = "while dead"; return false; }
        if (Player.m_localPlayer.IsTeleporting()) { reason = "while teleporting"; return false; }
        if (Player.m_localPlayer.InCutscene()) { reason = "during a cutscene"; return false; }
        if (Console.IsVisible()) { reason = "with the console open"; return false; }
        if (Chat.instance != null && Chat.instance.HasFocus()) { reason = "while typing in chat"; return false; }
        if (TextInput.IsVisible()) { reason = "while typing"; return false; }
        if (Menu.IsVisible()) { reason = "with the menu open"; return false; }
        if (Hud.IsUserHidden()) { reason = "while the HUD is hidden"; return false; }
        if (Minimap.IsOpen()) { reason = "with the map open"; return false; }
        if (Hud.InRadial()) { reason = "with the radial menu open"; return false; }

        // Text fields the checks above do not cover: the map's text input and the build search box
        if (IsTypingInGameField()) { reason = "while typing"; return false; }

        if (GameCamera.InFreeFly()) { reason = "in free-fly camera"; return false; }

        // Dragging and the wheel gestures are mouse-only, so a gamepad blocks editing.
        if (ZInput.IsGamepadActive()) { reason = "with a gamepad; use the mouse"; return false; }
        reason = null;
        return true;
    }

    /// <summary>True while the player is typing into the map's text input or the build menu's
    /// search box.</summary>
    public static bool IsTypingInGameField()
    {
        if (Minimap.InTextInput()) return true;
        return Hud.instance != null && Hud.instance.m_buildUi != null &&
               Hud.instance.m_buildUi.SearchFieldFocused;
    }

    /// <summary>True while edit mode's own code is reading the mouse wheel through
    /// <see cref="ReadWheel"/>.</summary>
    public static bool ReadingWheel { get; private set; }

    /// <summary>The single legitimate way in, see <see cref="ReadingWheel"/>.</summary>
    public static float ReadWheel()
    {
        // The flag is cleared in finally, so it cannot stay set if the read throws.
        ReadingWheel = true;
        try { return ZInput.GetMouseScrollWheel(); }
        finally { ReadingWheel = false; }
    }

    /// <summary>
    /// The banner lists the spacing, so it is rebuilt whenever the grid changes.
    /// </summary>
    public static void OnGridChanged()
    {
        if (bannerText != null) bannerText.text = BannerText();
        Notify($"DraggableUI: grid {EditGrid.Spacing}");
    }

    internal static void Notify(string text)
    {
        // Silently skipped while no message HUD exists, such as outside a game.
        if (MessageHud.instance != null)
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text, 0, null, Hud.IsUserHidden(), false);
    }

    // ---- overlay canvas --------------------------------------------------

    private static void CreateCanvas()
    {
        font = FindFont();

        // The GraphicRaycaster lets the overlays receive drag, scroll and click events.
        canvasGo = new GameObject("DraggableUI_EditCanvas", typeof(RectTransform), typeof(Canvas),
                                  typeof(CanvasScaler), typeof(GraphicRaycaster));
        canvas = canvasGo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;

        // Atop, above every window
        canvas.sortingOrder = 32000;
        canvasRt = canvasGo.transform as RectTransform;

        scaler = canvasGo.GetComponent<CanvasScaler>();
        // Constant pixel size with the scale copied from the HUD keeps overlay units matching the
        // HUD's.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        SyncCanvasScale();

        EditGrid.Create(canvasRt, canvas.scaleFactor);
        if (Plugin.ShowBanner.Value) CreateBanner();

        // The panel is built after the banner so its insets know whether the banner is up
        LayoutPanel.Create(canvasRt, Plugin.ShowBanner.Value);
    }

    private static void DestroyCanvas()
    {
        overlays.Clear();
        EditGrid.Close();
        LayoutPanel.Destroy();
        // Children such as the banner and overlays go with the canvas object, so only the
        // references need clearing.
        if (canvasGo != null) Object.Destroy(canvasGo);
        canvasGo = null;
        canvas = null;
        canvasRt = null;
        scaler = null;
        bannerText = null;
    }

    private static void SyncCanvasScale()
    {
        if (scaler == null || Hud.instance == null) return;
        // The root canvas's factor is the one the HUD is actually drawn with.
        var ui = Hud.instance.GetComponentInParent<Canvas>(true);
        if (ui == null) return;
        float hudScale = ui.rootCanvas.scaleFactor;
        // A zero or negative factor is ignored; the 0.0001 tolerance stops rewriting the scale
        // every frame over float noise.
        if (hudScale > 0f && Mathf.Abs(scaler.scaleFactor - hudScale) > 0.0001f)
        {
            scaler.scaleFactor = hudScale;
            canvas.scaleFactor = hudScale;
        }
    }

    private static TMP_FontAsset FindFont()
    {
        // The HUD's own texts carry the font edit mode's text should use
        if (Hud.instance != null && Hud.instance.m_healthText != null &&
            Hud.instance.m_healthText.font != null)
            return Hud.instance.m_healthText.font;

        // Otherwise the first text alive in the scene right now
        var fromScene = Object.FindAnyObjectByType<TMP_Text>();
        // Reached only when the HUD's health text is missing or has no font.
        if (fromScene != null) return fromScene.font;

        // Last resort when no text exists in the scene at all.
        return TMP_Settings.defaultFontAsset;
    }

    private static void CreateBanner()
    {
        var go = new GameObject("Banner", typeof(RectTransform), typeof(Image));
        go.transform.SetParent(canvasRt, false);
        var rt = go.transform as RectTransform;
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        // Hangs 8 units below the top centre edge; the 1100 by 30 box holds the full help line.
        rt.anchoredPosition = new Vector2(0f, -8f);
        rt.sizeDelta = new Vector2(1100f, 30f);

        var image = go.GetComponent<Image>();
        image.color = new Color(0f, 0f, 0f, 0.65f);
        // The banner ignores the pointer, so it never swallows clicks on overlays beneath it.
        image.raycastTarget = false;

        var text = CreateText(rt, "Text", 15f, TextAlignmentOptions.Center);
        text.rectTransform.anchorMin = Vector2.zero;
        text.rectTransform.anchorMax = Vector2.one;
        text.rectTransform.offsetMin = new Vector2(8f, 0f);
        text.rectTransform.offsetMax = new Vector2(-8f, 0f);
        // Auto sizing shrinks the text down to 10 when the line is wider than the banner, such as
        // with a long shortcut name.
        text.enableAutoSizing = true;
        text.fontSizeMin = 10f;
        text.fontSizeMax = 15f;
        text.text = BannerText();
        bannerText = text;
    }

    private static string BannerText()
    {
        string text = $"DraggableUI edit mode   |   Drag: move   |   Wheel or Ctrl+drag: scale   " +
                      $"|   Right-click: reset   |   {Plugin.EditModeShortcut.Value} or Esc: finish";
        // The grid hint appears only when the grid is shown, since the wheel modifier does nothing
        // otherwise.
        if (Plugin.ShowGrid.Value)
            text += $"   |   {Plugin.GridWheelModifier.Value} + wheel: grid {EditGrid.Spacing}";
        return text;
    }

    public static TextMeshProUGUI CreateText(RectTransform parent, string name, float size,
                                             TextAlignmentOptions alignment)
    {
        // Added inactive so the text is set up before the component is enabled
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var tmp = go.AddComponent<TextMeshProUGUI>();
        // With no font found, TextMeshPro's own default stays in place.
        if (font != null) tmp.font = font;
        tmp.fontSize = size;
        tmp.alignment = alignment;
        tmp.overflowMode = TextOverflowModes.Overflow;
        // Labels ignore the pointer so drags reach the overlay image underneath.
        tmp.raycastTarget = false;
        tmp.color = Color.white;
        go.SetActive(true);
        return tmp;
    }

    // ---- overlays --------------------------------------------------------

    private static readonly Dictionary<string, EditOverlay> overlays = new Dictionary<string, EditOverlay>();

    /// <summary>Scratch carried between passes rather than reallocated each frame.</summary>
    private static readonly HashSet<string> stale = new HashSet<string>();

    /// <summary>Keys whose overlay already failed once, so the log reports a broken element a
    /// single time rather than every frame for the rest of the session.</summary>
    private static readonly HashSet<string> reportedFailures = new HashSet<string>();

    private static void SyncOverlays()
    {
        if (canvasRt == null) return;
        // Every known key starts out stale; a key leaves the set only when its element drew an
        // overlay this frame.
        stale.Clear();
        foreach (string key in overlays.Keys) stale.Add(key);

        var all = ElementRegistry.All;
        int frame = Time.frameCount;
        for (int i = 0; i < all.Count; i++)
        {
            var e = all[i];

            // One element's transform turning pathological must not blank out every other
            // element's overlay for the rest of edit mode's session
            try
            {
                // Adding the index to the frame count staggers measurements, so with an interval
                // of 10 about a tenth of elements measure each frame rather than all at once.
                if (SyncOverlay(e, measureDue: ((frame + i) % MeasureInterval) == 0))
                    stale.Remove(e.Key);
            }
            catch (System.Exception ex)
            {
                // A failing element stays in the stale set, so its overlay is removed as well.
                if (reportedFailures.Add(e.Key))
                    Plugin.Log.LogError($"{e.Key}: overlay failed and is skipped: {ex}");
            }
        }

        // Overlays for elements that died, were hidden as windows or failed are destroyed and
        // forgotten.
        foreach (string key in stale)
        {
            if (overlays.TryGetValue(key, out var overlay) && overlay != null)
                Object.Destroy(overlay.gameObject);
            overlays.Remove(key);
        }
    }

    private static bool SyncOverlay(UiElement e, bool measureDue)
    {
        bool hidden = e.IsHidden;
        if (!e.IsAlive || e.Kind == ElementKind.Window && hidden || e.Canvas == null)
            return false;

        // A new overlay, or one whose hidden state changed, is measured at once; the rest are
        // measured every few frames
        bool found = overlays.TryGetValue(e.Key, out var existing) && existing != null;
        // ShowsStandIn is false for a visible overlay, so a change of hidden state in either
        // direction forces a fresh measure.
        if (measureDue || !found || existing.ShowsStandIn != hidden) ElementBounds.Measure(e);
        if (!ElementBounds.TryGetCanvasBounds(e, out var bounds)) return false;

        // Mapping failures leave the key stale, so any existing overlay is removed.
        if (!ToEditCanvas(e, bounds, out var min, out var max)) return false;

        if (!found)
        {
            existing = EditOverlay.Create(canvasRt, e);
            overlays[e.Key] = existing;
        }

        existing.Refresh(min, max, hidden);
        return true;
    }

    /// <summary>The element's screen rect re-expressed in the edit canvas's own rect space,
    /// crossing the element canvas's camera. Returns false when a corner cannot be mapped.</summary>
    private static bool ToEditCanvas(UiElement e, Rect bounds, out Vector2 min, out Vector2 max)
    {
        var elementRect = e.Canvas.transform as RectTransform;
        var cam = e.Camera;

        // Only the min and max corners are mapped, so the result is an axis-aligned box and any
        // rotation is lost.
        Vector2 a = RectTransformUtility.WorldToScreenPoint(cam, elementRect.TransformPoint(new Vector3(bounds.xMin, bounds.yMin, 0f)));
        Vector2 b = RectTransformUtility.WorldToScreenPoint(cam, elementRect.TransformPoint(new Vector3(bounds.xMax, bounds.yMax, 0f)));

        // A null camera matches the edit canvas's screen-space overlay mode.
        bool ok = RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, a, null, out min);
        bool okB = RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, b, null, out max);
        if (!ok || !okB) return false;

        // Local points are relative to the canvas pivot; overlays anchor at its bottom-left corner
        Rect rect = canvasRt.rect;
        // For example a 1920 by 1080 canvas with a centre pivot has xMin -960, so local x 0
        // becomes 960.
        min -= new Vector2(rect.xMin, rect.yMin);
        max -= new Vector2(rect.xMin, rect.yMin);

        return true;
    }
}
