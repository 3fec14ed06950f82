// Stand-in for the game's item-slot prefabs (inventory cell, hotbar slot): built in code, kept inactive outside any
// scene object as a prefab asset is, with the children the game's slots have ("binding", "icon", "amount", "quality",
// "equiped", "queued", "selected", "durability"), and the item icons.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ItemsUi
{
    public const float SlotSize = 64f;
    public static readonly Color SlotColor = new Color(0f, 0f, 0f, 0.5f);
    public static readonly Color DurabilityColor = new Color(0.9f, 0.9f, 0.9f, 1f);
    public static readonly Color BrokenColor = new Color(1f, 0f, 0f, 1f);
    private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

    /// <summary>The icon sprite of an item, one per item name.</summary>
    public static Sprite Icon(string name)
    {
        if (!icons.TryGetValue(name, out Sprite sprite))
        {
            // Every icon here is one plain white 4x4 sprite told apart only by its name, so a slot
            // shows a white square where the game shows the item's art. The cache hands back the
            // same sprite object for the same name.
            sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            icons[name] = sprite;
        }
        return sprite;
    }

    /// <summary>A slot prefab: a 64x64 backing with the slot's children; clickable when the backing is a raycast target.</summary>
    public static GameObject BuildSlot(string name, bool raycast, bool quality, bool selected)
    {
        GameObject root = new GameObject(name, typeof(RectTransform));
        root.SetActive(false);
        RectTransform rect = (RectTransform)root.transform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.sizeDelta = new Vector2(SlotSize, SlotSize);
        Image backing = root.AddComponent<Image>();
        backing.color = SlotColor;
        backing.raycastTarget = raycast;
        Add<Image>(root, "icon", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(48f, 48f)).enabled = false;
        Text(root, "amount", new Vector2(1f, 0f), new Vector2(-3f, 2f), 14f, TextAlignmentOptions.BottomRight).gameObject.SetActive(false);
        if (quality)
        {
            Text(root, "quality", new Vector2(1f, 1f), new Vector2(-3f, -2f), 14f, TextAlignmentOptions.TopRight).gameObject.SetActive(false);
        }
        Text(root, "binding", new Vector2(0f, 1f), new Vector2(4f, -3f), 11f, TextAlignmentOptions.TopLeft);
        Mark(root, "equiped", new Color(0.2f, 0.6f, 1f, 0.35f));
        Mark(root, "queued", new Color(1f, 1f, 1f, 0.25f));
        if (selected)
        {
            Mark(root, "selected", new Color(1f, 0.8f, 0.2f, 0.35f));
        }
        Image bar = Add<Image>(root, "durability", new Vector2(0.5f, 0f), new Vector2(0f, 4f), new Vector2(54f, 4f));
        bar.color = Color.black;
        Image fill = Add<Image>(bar.gameObject, "bar", new Vector2(0f, 0.5f), Vector2.zero, new Vector2(54f, 4f));
        fill.color = DurabilityColor;
        GuiBar guiBar = bar.gameObject.AddComponent<GuiBar>();
        guiBar.m_bar = fill.rectTransform;
        guiBar.m_width = 54f;
        bar.gameObject.SetActive(false);
        return root;
    }

    private static T Add<T>(GameObject parent, string name, Vector2 anchor, Vector2 position, Vector2 size) where T : Graphic
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        RectTransform rect = (RectTransform)go.transform;
        rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        T graphic = go.AddComponent<T>();
        graphic.raycastTarget = false;
        return graphic;
    }

    private static TMP_Text Text(GameObject parent, string name, Vector2 anchor, Vector2 position, float size, TextAlignmentOptions alignment)
    {
        TextMeshProUGUI text = Add<TextMeshProUGUI>(parent, name, anchor, position, new Vector2(SlotSize - 6f, 18f));
        if (GameWorld.Font != null)
        {
            text.font = GameWorld.Font;
        }
        text.fontSize = size;
        text.alignment = alignment;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.text = "";
        return text;
    }

    private static void Mark(GameObject parent, string name, Color color)
    {
        Image mark = Add<Image>(parent, name, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(SlotSize, SlotSize));
        mark.color = color;
        mark.gameObject.SetActive(false);
    }

    /// <summary>Switches an object only when its own state differs.</summary>
    public static void SetActive(GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }
}
