// Stand-in for the game's InventoryGrid: draws an Inventory as one InventoryElement per cell (built from
// m_elementPrefab under m_gridRoot, row by row), refreshed by UpdateGui every frame while the inventory shows; a left
// click selects (with Shift: splits, with Ctrl: moves to the other inventory), a right click uses.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move }

    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public float m_elementSpace = 70f;
    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new List<InventoryElement>();
    /// <summary>Shows the hotbar key numbers on the first row (the player's grid).</summary>
    public bool m_showHotbarKeys;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;
    private int m_builtWidth = -1;
    private int m_builtHeight = -1;

    /// <summary>A grid filling parent, its cells from the parent's top-left corner inset by 10.</summary>
    public static InventoryGrid Create(RectTransform parent, string name, bool showHotbarKeys)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        RectTransform rect = (RectTransform)go.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        GameObject root = new GameObject("Root", typeof(RectTransform));
        root.transform.SetParent(go.transform, false);
        RectTransform rootRect = (RectTransform)root.transform;
        rootRect.anchorMin = rootRect.anchorMax = rootRect.pivot = new Vector2(0f, 1f);
        rootRect.anchoredPosition = new Vector2(10f, -10f);
        InventoryGrid grid = go.AddComponent<InventoryGrid>();
        grid.m_gridRoot = rootRect;
        grid.m_elementPrefab = InventoryElement.CreatePrefab();
        grid.m_showHotbarKeys = showHotbarKeys;
        return grid;
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Rebuilds the cells when the inventory's size changed, then shows each item in its cell.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null)
        {
            return;
        }
        int width = m_inventory.GetWidth();
        int height = m_inventory.GetHeight();
        if (width != m_builtWidth || height != m_builtHeight)
        {
            Rebuild(width, height);
        }
        foreach (InventoryElement element in m_elements)
        {
            element.m_used = false;
            element.m_icon.enabled = false;
            ItemsUi.SetActive(element.m_amount.gameObject, false);
            ItemsUi.SetActive(element.m_quality.gameObject, false);
            ItemsUi.SetActive(element.m_durability.gameObject, false);
            ItemsUi.SetActive(element.m_equiped, false);
            ItemsUi.SetActive(element.m_queued, false);
        }
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            Vector2i pos = item.m_gridPos;
            if (!m_inventory.IsInside(pos.x, pos.y))
            {
                continue;
            }
            InventoryElement element = m_elements[pos.y * width + pos.x];
            element.m_used = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_icon.enabled = true;
            element.m_icon.color = item == dragItem ? new Color(0.6f, 0.6f, 0.6f, 0.6f) : Color.white;
            if (item.m_shared.m_maxStackSize > 1)
            {
                ItemsUi.SetActive(element.m_amount.gameObject, true);
                element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
            }
            if (item.m_shared.m_maxQuality > 1)
            {
                ItemsUi.SetActive(element.m_quality.gameObject, true);
                element.m_quality.text = item.m_quality.ToString();
            }
            if (item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability())
            {
                ItemsUi.SetActive(element.m_durability.gameObject, true);
                element.m_durability.SetValue(item.GetDurabilityPercentage());
                element.m_durability.SetColor(item.m_durability <= 0f ? ItemsUi.BrokenColor : ItemsUi.DurabilityColor);
            }
            ItemsUi.SetActive(element.m_equiped, item.m_equipped);
            ItemsUi.SetActive(element.m_queued, player != null && player.IsEquipActionQueued(item));
        }
    }

    private void Rebuild(int width, int height)
    {
        foreach (InventoryElement old in m_elements)
        {
            if (old != null)
            {
                Destroy(old.gameObject);
            }
        }
        m_elements.Clear();
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                GameObject go = Instantiate(m_elementPrefab, m_gridRoot);
                go.name = "Element (" + x + ", " + y + ")";
                go.SetActive(true);
                ((RectTransform)go.transform).anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                InventoryElement element = go.GetComponent<InventoryElement>();
                element.m_go = go;
                element.m_pos = new Vector2i(x, y);
                element.m_grid = this;
                element.m_binding.text = m_showHotbarKeys && y == 0 && x < 8 ? (x + 1).ToString() : "";
                m_elements.Add(element);
            }
        }
        m_gridRoot.sizeDelta = new Vector2(width * m_elementSpace, height * m_elementSpace);
        m_builtWidth = width;
        m_builtHeight = height;
    }

    private static bool Held(KeyCode left, KeyCode right) => ZInput.GetKey(left, true) || ZInput.GetKey(right, true);

    public void OnLeftClick(InventoryElement element)
    {
        Modifier mod = Held(KeyCode.LeftShift, KeyCode.RightShift) ? Modifier.Split
            : Held(KeyCode.LeftControl, KeyCode.RightControl) ? Modifier.Move : Modifier.Select;
        m_onSelected?.Invoke(this, m_inventory?.GetItemAt(element.m_pos.x, element.m_pos.y), element.m_pos, mod);
    }

    public void OnRightClick(InventoryElement element)
    {
        ItemDrop.ItemData item = m_inventory?.GetItemAt(element.m_pos.x, element.m_pos.y);
        if (item != null)
        {
            m_onRightClick?.Invoke(this, item, element.m_pos);
        }
    }
}
