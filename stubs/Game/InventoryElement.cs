// Stand-in for one cell of the game's inventory grid: the cell's GameObject with its icon, amount, quality, durability
// bar, "binding" caption and equipped marks, filled by InventoryGrid.UpdateGui; a click on it goes to its grid.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour, IPointerClickHandler
{
    public Vector2i m_pos;
    public GameObject m_go;
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public TMP_Text m_binding;
    public GuiBar m_durability;
    public GameObject m_equiped;
    public GameObject m_queued;
    public bool m_used;
    public InventoryGrid m_grid;

    /// <summary>The inventory cell prefab.</summary>
    public static GameObject CreatePrefab()
    {
        GameObject go = ItemsUi.BuildSlot("InventoryElement", true, true, false);
        InventoryElement element = go.AddComponent<InventoryElement>();
        Transform t = go.transform;
        element.m_go = go;
        element.m_icon = t.Find("icon").GetComponent<Image>();
        element.m_amount = t.Find("amount").GetComponent<TMP_Text>();
        element.m_quality = t.Find("quality").GetComponent<TMP_Text>();
        element.m_binding = t.Find("binding").GetComponent<TMP_Text>();
        element.m_durability = t.Find("durability").GetComponent<GuiBar>();
        element.m_equiped = t.Find("equiped").gameObject;
        element.m_queued = t.Find("queued").gameObject;
        return go;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (m_grid == null)
        {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            m_grid.OnLeftClick(this);
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            m_grid.OnRightClick(this);
        }
    }
}
