// Stand-in for the game's inventory screen (InventoryGui), window part: the player, crafting, info and container
// panels and the dialogs; Tab (the Inventory button) opens and closes it, Escape closes it. The items and grids are
// in InventoryGui.Items.cs.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public GameObject m_inventoryRoot;
    public RectTransform m_player;
    public RectTransform m_crafting;
    public RectTransform m_info;
    public RectTransform m_container;
    public TextMeshProUGUI m_containerName;
    public TextMeshProUGUI m_weight;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public Button m_skillsButton;
    public Button m_closeButton;

    public SplitDialog m_splitDialog;
    public VariantDialog m_variantDialog;
    public SkillsDialog m_skillsDialog;
    public TextsDialog m_textsDialog;
    public GameObject m_trophiesPanel;
    public RectTransform m_trophieListRoot;
    public AchievementsPanel m_achievementsPanel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_inventoryRoot.SetActive(false);
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_stackAllButton.onClick.AddListener(OnStackAll);
        m_skillsButton.onClick.AddListener(ShowSkills);
        m_closeButton.onClick.AddListener(Hide);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (IsVisible() && (player == null || player.IsDead() || ZInput.GetKeyDown(KeyCode.Escape, false))) Hide();
        else if (ZInput.GetButtonDown("Inventory") && !Console.IsVisible() && !Menu.IsVisible() && !TextInput.IsVisible()
                 && (Chat.instance == null || !Chat.instance.HasFocus()) && !Minimap.IsOpen())
        {
            if (IsVisible()) Hide();
            else if (player != null && !player.IsDead()) Show(null);
        }
        if (!IsVisible()) return;
        UpdateItems();
        m_weight.text = Mathf.CeilToInt(player.GetInventory().GetTotalWeight()) + "/" + Mathf.CeilToInt(player.GetMaxCarryWeight());
    }

    /// <summary>Opens the inventory, with a container's panel when one is given.</summary>
    public void Show(Container container, int activeGroup = 1)
    {
        if (container != null) OpenContainer(container);
        else CloseContainer();
        m_inventoryRoot.SetActive(true);
    }

    public void Hide()
    {
        if (!m_inventoryRoot.activeSelf) return;
        m_inventoryRoot.SetActive(false);
        m_skillsDialog.gameObject.SetActive(false);
        CloseContainer();
        SetupDragItem(null, null, 1);
    }

    public static bool IsVisible() => instance != null && instance.m_inventoryRoot != null && instance.m_inventoryRoot.activeInHierarchy;

    /// <summary>Opens the skills dialog over the inventory, opening the inventory first when it is closed.</summary>
    public void ShowSkills()
    {
        if (!IsVisible()) Show(null);
        m_skillsDialog.gameObject.SetActive(true);
    }
}

/// <summary>The split-stack dialog; m_panel is its window.</summary>
public class SplitDialog : MonoBehaviour
{
    public RectTransform m_panel;
}

/// <summary>The item variant picker; m_listRoot holds the variants.</summary>
public class VariantDialog : MonoBehaviour
{
    public Transform m_listRoot;
}

/// <summary>The skills dialog; m_listRoot holds one row per skill. Its Close button closes it.</summary>
public class SkillsDialog : MonoBehaviour
{
    public RectTransform m_listRoot;
    public Button m_closeButton;

    private void Awake()
    {
        m_closeButton.onClick.AddListener(() => gameObject.SetActive(false));
    }
}

/// <summary>The compendium; m_listRoot holds the topics.</summary>
public class TextsDialog : MonoBehaviour
{
    public RectTransform m_listRoot;
}

/// <summary>The achievements panel with its scroll bar.</summary>
public class AchievementsPanel : MonoBehaviour
{
    public RectTransform m_scrollbar;
}
