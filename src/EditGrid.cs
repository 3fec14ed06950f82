using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI;

/// <summary>
/// Edit-mode guide lines on their own canvas. Spacing starts from the GridSpacing config and is adjusted by the mouse wheel.
/// </summary>
internal static class EditGrid
{
    private const float GridThickness = 1f;
    private const float CenterThickness = 2f;
    private static readonly Color GridColor = new Color(1f, 1f, 1f, 0.12f);
    private static readonly Color CenterColor = new Color(1f, 0.25f, 0.25f, 0.75f);

    /// <summary>The wheel's rung of spacings, smallest to biggest.</summary>
    private static readonly int[] Steps = { 10, 20, 25, 50, 100, 200, 250, 500, 1000 };

    private static RectTransform root;
    private static readonly List<RectTransform> gridLines = new List<RectTransform>();
    private static RectTransform centerVertical;
    private static RectTransform centerHorizontal;
    private static int builtWidth;
    private static int builtHeight;
    private static float builtFactor;

    /// <summary>The config value the spacing was last read from or written to.</summary>
    private static int configSpacingSeen;

    /// <summary>The current grid spacing in canvas pixels: from the GridSpacing config, then the mouse wheel.</summary>
    public static int Spacing { get; private set; }

    /// <summary>Whether the mouse wheel has changed the spacing since the last config read / write pair: write back pending.</summary>
    private static bool spacingChanged;

    /// <summary>
    /// Move the spacing one step up or down the rung and redraw; the new value is written to the config on Close.
    /// </summary>
    public static void Step(int direction)
    {
        // When the grid is off, the wheel does not change the spacing at all, so there is nothing
        // to write back on Close.
        if (!Plugin.ShowGrid.Value)
        {
            EditMode.Notify("DraggableUI: the grid is off (ShowGrid in the config)");
            return;
        }
        // A spacing that is not on the rung, such as 30 from the config, moves to the nearest rung
        // value: 50 going up, 25 going down. At either end nothing changes.
        int target = Spacing;
        if (direction > 0)
        {
            for (int i = 0; i < Steps.Length; i++)
            {
                if (Steps[i] > Spacing)
                {
                    target = Steps[i];
                    break;
                }
            }
        }
        else
        {
            for (int i = Steps.Length - 1; i >= 0; i--)
            {
                if (Steps[i] < Spacing)
                {
                    target = Steps[i];
                    break;
                }
            }
        }
        if (target != Spacing)
        {
            Spacing = target;
            spacingChanged = true;
            if (root != null)
            {
                Build(builtFactor);
            }
        }
        EditMode.OnGridChanged();
    }

    /// <summary>Build the grid and center lines under canvas (removed automatically when the canvas is destroyed).</summary>
    public static void Create(RectTransform canvas, float scaleFactor)
    {
        DestroyObjects();
        // Every Create rereads the config, discarding any unsaved wheel change; Close is what
        // writes that change back.
        Spacing = Plugin.GridSpacing.Value;
        configSpacingSeen = Spacing;
        spacingChanged = false;
        if (canvas == null || (!Plugin.ShowGrid.Value && !Plugin.ShowCenterLines.Value))
        {
            return;
        }
        GameObject go = new GameObject("Grid", typeof(RectTransform));
        go.transform.SetParent(canvas, false);
        // The first sibling draws first, so the guides sit behind the edit-mode objects on the
        // same canvas.
        go.transform.SetAsFirstSibling();
        root = go.transform as RectTransform;
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.offsetMin = Vector2.zero;
        root.offsetMax = Vector2.zero;
        go.AddComponent<Canvas>();    // no GraphicRaycaster: guides must never block clicks
        Build(scaleFactor);
    }

    /// <summary>Each frame while editing: re-read the config value and rebuild when it changed; rebuild when the screen size or scaler factor changes.</summary>
    public static void Sync(float scaleFactor)
    {
        if (root == null)
        {
            return;
        }
        int configured = Plugin.GridSpacing.Value;
        // An outside config edit takes precedence and cancels any pending wheel change.
        if (configured != configSpacingSeen)
        {
            configSpacingSeen = configured;
            Spacing = configured;
            spacingChanged = false;
            Build(scaleFactor);
            EditMode.OnGridChanged();
        }
        else if (Screen.width != builtWidth || Screen.height != builtHeight || Mathf.Abs(scaleFactor - builtFactor) > 0.0001f)
        {
            Build(scaleFactor);
        }
    }

    /// <summary>Close edit mode: write a changed spacing back to the GridSpacing config, then tear the guide objects down.</summary>
    public static void Close()
    {
        if (spacingChanged)
        {
            spacingChanged = false;
            configSpacingSeen = Spacing;
            Plugin.GridSpacing.Value = Spacing;
        }
        DestroyObjects();
    }

    private static void DestroyObjects()
    {
        if (root != null)
        {
            UnityEngine.Object.Destroy(root.gameObject);
        }
        root = null;
        gridLines.Clear();
        centerVertical = null;
        centerHorizontal = null;
    }

    /// <summary>
    /// Lay out every line for the current screen size. The canvas spans the screen divided by the scale factor, so lines cover that range around the centre.
    /// </summary>
    private static void Build(float scaleFactor)
    {
        // A zero or near-zero factor is treated as 1 to avoid dividing by zero, but the raw factor
        // is stored so Sync compares like with like.
        float sf = scaleFactor > 0.0001f ? scaleFactor : 1f;
        builtWidth = Screen.width;
        builtHeight = Screen.height;
        builtFactor = scaleFactor;
        int used = 0;
        if (Plugin.ShowGrid.Value)
        {
            // A floor of 10 keeps a tiny or zero config value from creating thousands of lines.
            float spacing = Mathf.Max(10f, Spacing);
            // Example: 1920 px wide at factor 1 with spacing 100 gives ceil(9.6) = 10, so 21
            // vertical lines from -1000 to +1000.
            int hEnd = Mathf.CeilToInt((Screen.width / sf) * 0.5f / spacing);    // lines cover canvas coordinates +-half the screen
            int vEnd = Mathf.CeilToInt((Screen.height / sf) * 0.5f / spacing);
            for (int i = -hEnd; i <= hEnd; i++)
            {
                PlaceGridLine(used++, true, i * spacing);
            }
            for (int i = -vEnd; i <= vEnd; i++)
            {
                PlaceGridLine(used++, false, i * spacing);
            }
        }
        // Extra lines are hidden rather than destroyed so a later, denser build can reuse them.
        for (int i = used; i < gridLines.Count; i++)
        {
            if (gridLines[i].gameObject.activeSelf)
            {
                gridLines[i].gameObject.SetActive(false);
            }
        }
        if (Plugin.ShowCenterLines.Value)
        {
            if (centerVertical == null)
            {
                centerVertical = CreateLine("CenterV", CenterColor);            // created once, kept across screen sizes
                centerHorizontal = CreateLine("CenterH", CenterColor);
                SetLine(centerVertical, true, 0f, CenterThickness);
                SetLine(centerHorizontal, false, 0f, CenterThickness);
            }
            // Moved last on every build so the centre lines draw over grid lines created after
            // them.
            centerVertical.SetAsLastSibling();
            centerHorizontal.SetAsLastSibling();
        }
    }

    private static void PlaceGridLine(int index, bool vertical, float offset)
    {
        RectTransform rt;
        if (index < gridLines.Count)
        {
            rt = gridLines[index];
        }
        else
        {
            rt = CreateLine("GridLine", GridColor);
            gridLines.Add(rt);
        }
        SetLine(rt, vertical, offset, GridThickness);
        if (!rt.gameObject.activeSelf)
        {
            rt.gameObject.SetActive(true);
        }
    }

    /// <summary>A line image that ignores raycasts; SetLine makes it span the whole axis at its offset.</summary>
    private static RectTransform CreateLine(string name, Color color)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(root, false);
        Image img = go.GetComponent<Image>();
        img.color = color;
        img.raycastTarget = false;
        return go.transform as RectTransform;
    }

    /// <summary>
    /// Make a line span the full height (vertical) or full width (horizontal) at its offset from the centre.
    /// </summary>
    private static void SetLine(RectTransform rt, bool vertical, float offset, float thickness)
    {
        if (vertical)
        {
            rt.anchorMin = new Vector2(0.5f, 0f);
            rt.anchorMax = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(thickness, 0f);
            rt.anchoredPosition = new Vector2(offset, 0f);
        }
        else
        {
            rt.anchorMin = new Vector2(0f, 0.5f);
            rt.anchorMax = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(0f, thickness);
            rt.anchoredPosition = new Vector2(0f, offset);
        }
    }
}
