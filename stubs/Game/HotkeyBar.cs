// Stand-in for the game's HotkeyBar: the HUD bar showing the first inventory row (hotbar slots 1 to 8), rebuilt each
// frame by UpdateIcons(Player) from its Update, one ElementData per slot with the slot's GameObject and its parts.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public bool m_used;
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
        public GameObject m_equiped;
        public GameObject m_queued;
        public GameObject m_selection;
        public GuiBar m_durability;
    }

    public const int SlotCount = 8;
    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    public List<ElementData> m_elements = new List<ElementData>();
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    /// <summary>A bar named "HotKeyBar" under parent (pivot and anchors top-left, 8 slots wide) with its slot prefab.</summary>
    public static HotkeyBar Create(Transform parent)
    {
        GameObject go = new GameObject("HotKeyBar", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        RectTransform rect = (RectTransform)go.transform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        HotkeyBar bar = go.AddComponent<HotkeyBar>();
        rect.sizeDelta = new Vector2(SlotCount * bar.m_elementSpace, ItemsUi.SlotSize);
        bar.m_elementPrefab = ItemsUi.BuildSlot("HotkeyElement", false, false, true);
        return bar;
    }

    private void Update()
    {
        UpdateIcons(Player.m_localPlayer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        if (player == null || player.IsDead())
        {
            foreach (ElementData gone in m_elements)
            {
                Destroy(gone.m_go);
            }
            m_elements.Clear();
            m_items.Clear();
            return;
        }
        m_items.Clear();
        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
        {
            if (item.m_gridPos.y == 0 && item.m_gridPos.x >= 0 && item.m_gridPos.x < SlotCount)
            {
                m_items.Add(item);
            }
        }
        m_items.Sort((a, b) => a.m_gridPos.x.CompareTo(b.m_gridPos.x));
        if (m_elements.Count != SlotCount)
        {
            Build();
        }
        foreach (ElementData element in m_elements)
        {
            element.m_used = false;
            element.m_icon.enabled = false;
            ItemsUi.SetActive(element.m_amount.gameObject, false);
            ItemsUi.SetActive(element.m_durability.gameObject, false);
            ItemsUi.SetActive(element.m_equiped, false);
            ItemsUi.SetActive(element.m_queued, false);
            // The selection mark is only ever switched off in this stub, whereas the game's bar
            // shows it on the slot picked with a gamepad.
            ItemsUi.SetActive(element.m_selection, false);
        }
        foreach (ItemDrop.ItemData item in m_items)
        {
            ElementData element = m_elements[item.m_gridPos.x];
            element.m_used = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_icon.enabled = true;
            if (item.m_shared.m_maxStackSize > 1)
            {
                ItemsUi.SetActive(element.m_amount.gameObject, true);
                element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
            }
            if (item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability())
            {
                ItemsUi.SetActive(element.m_durability.gameObject, true);
                element.m_durability.SetValue(item.GetDurabilityPercentage());
                element.m_durability.SetColor(item.m_durability <= 0f ? ItemsUi.BrokenColor : ItemsUi.DurabilityColor);
            }
            ItemsUi.SetActive(element.m_equiped, item.m_equipped);
            ItemsUi.SetActive(element.m_queued, player.IsEquipActionQueued(item));
        }
    }

    private void Build()
    {
        foreach (ElementData old in m_elements)
        {
            Destroy(old.m_go);
        }
        m_elements.Clear();
        for (int n = 0; n < SlotCount; n++)
        {
            GameObject go = Instantiate(m_elementPrefab, transform);
            go.name = "Slot" + (n + 1);
            go.SetActive(true);
            ((RectTransform)go.transform).anchoredPosition = new Vector2(n * m_elementSpace, 0f);
            Transform t = go.transform;
            t.Find("binding").GetComponent<TMP_Text>().text = (n + 1).ToString();
            m_elements.Add(new ElementData
            {
                m_go = go,
                m_icon = t.Find("icon").GetComponent<Image>(),
                m_amount = t.Find("amount").GetComponent<TMP_Text>(),
                m_equiped = t.Find("equiped").gameObject,
                m_queued = t.Find("queued").gameObject,
                m_selection = t.Find("selected").gameObject,
                m_durability = t.Find("durability").GetComponent<GuiBar>(),
            });
        }
    }
}
