// Stand-in for the game's InventoryGui, item part: the player's and the open container's grids, picking an item up
// (the drag item follows the pointer) and putting it down onto a free cell, a stack or another item (swapped), moving
// items between the two inventories, using an item with a right click, Take all and Stack all.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui
{
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public Container m_currentContainer;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;
    public GameObject m_dragGo;

    /// <summary>Builds the two grids inside the inventory panel (m_player) and the container panel (m_container).</summary>
    public void BuildGrids()
    {
        m_playerGrid = InventoryGrid.Create(m_player, "PlayerGrid", true);
        m_containerGrid = InventoryGrid.Create(m_container, "ContainerGrid", false);
        foreach (InventoryGrid grid in new[] { m_playerGrid, m_containerGrid })
        {
            grid.m_onSelected = OnSelectedItem;
            grid.m_onRightClick = OnRightClickItem;
        }
    }

    /// <summary>Every frame while the inventory shows: the grids follow their inventories, the drag item the pointer.</summary>
    public void UpdateItems()
    {
        Player player = Player.m_localPlayer;
        if ((object)m_currentContainer != null && m_currentContainer == null)
        {
            CloseContainer();
        }
        if (m_dragItem != null && (m_dragInventory == null || !m_dragInventory.ContainsItem(m_dragItem)))
        {
            SetupDragItem(null, null, 1);
        }
        m_playerGrid.m_inventory = player != null ? player.GetInventory() : null;
        m_playerGrid.UpdateGui(player, m_dragItem);
        if (m_currentContainer != null)
        {
            m_containerGrid.m_inventory = m_currentContainer.GetInventory();
            m_containerGrid.UpdateGui(player, m_dragItem);
        }
        if (m_dragGo != null)
        {
            m_dragGo.transform.position = Input.mousePosition;
        }
    }

    public void OpenContainer(Container container)
    {
        m_currentContainer = container;
        m_containerGrid.m_inventory = container.GetInventory();
        if (m_containerName != null)
        {
            m_containerName.text = container.m_name;
        }
        m_container.gameObject.SetActive(true);
    }

    public void CloseContainer()
    {
        if (m_dragItem != null && m_dragInventory == m_containerGrid.m_inventory)
        {
            SetupDragItem(null, null, 1);
        }
        m_currentContainer = null;
        m_containerGrid.m_inventory = null;
        m_container.gameObject.SetActive(false);
    }

    /// <summary>Picks up amount of an item (a copy of its cell follows the pointer), or lets go with a null item.</summary>
    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null)
        {
            Destroy(m_dragGo);
        }
        m_dragGo = null;
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (item == null)
        {
            return;
        }
        m_dragGo = Instantiate(m_playerGrid.m_elementPrefab, transform);
        m_dragGo.name = "DragItem";
        m_dragGo.SetActive(true);
        foreach (Graphic graphic in m_dragGo.GetComponentsInChildren<Graphic>(true))
        {
            graphic.raycastTarget = false;
        }
        InventoryElement element = m_dragGo.GetComponent<InventoryElement>();
        element.m_icon.sprite = item.GetIcon();
        element.m_icon.enabled = true;
        element.m_amount.text = amount > 1 ? amount.ToString() : "";
        element.m_amount.gameObject.SetActive(amount > 1);
        m_dragGo.transform.position = Input.mousePosition;
    }

    /// <summary>
    /// A left click on a cell: with an item held, puts it down there (onto a free cell or a stack, or swapped with the
    /// item there); the held item clicked again is let go; otherwise picks the cell's item up (half the stack with
    /// Split) or moves it to the other open inventory (Move).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || grid.GetInventory() == null)
        {
            return;
        }
        if (m_dragGo != null)
        {
            if (item == m_dragItem || DropDragItem(grid.GetInventory(), pos))
            {
                SetupDragItem(null, null, 1);
            }
            return;
        }
        if (item == null)
        {
            return;
        }
        if (mod == InventoryGrid.Modifier.Move)
        {
            Inventory from = grid.GetInventory();
            Inventory to = from == player.GetInventory()
                ? (m_currentContainer != null ? m_currentContainer.GetInventory() : null)
                : player.GetInventory();
            if (to != null && to.AddItem(item))
            {
                from.RemoveItem(item);
            }
            else
            {
                from.Changed();
            }
            return;
        }
        SetupDragItem(item, grid.GetInventory(), mod == InventoryGrid.Modifier.Split && item.m_stack > 1 ? item.m_stack / 2 : item.m_stack);
    }

    private bool DropDragItem(Inventory to, Vector2i pos)
    {
        ItemDrop.ItemData target = to.GetItemAt(pos.x, pos.y);
        bool sameKind = target != null && target.m_shared.m_name == m_dragItem.m_shared.m_name
            && target.m_shared.m_maxStackSize > 1 && target.m_quality == m_dragItem.m_quality;
        if (target != null && !sameKind && m_dragAmount >= m_dragItem.m_stack)
        {
            Vector2i from = m_dragItem.m_gridPos;
            m_dragInventory.m_inventory.Remove(m_dragItem);
            to.m_inventory.Remove(target);
            m_dragItem.m_gridPos = pos;
            to.m_inventory.Add(m_dragItem);
            target.m_gridPos = from;
            m_dragInventory.m_inventory.Add(target);
            m_dragInventory.Changed();
            to.Changed();
            return true;
        }
        return to.MoveItemToThis(m_dragInventory, m_dragItem, m_dragAmount, pos.x, pos.y);
    }

    /// <summary>A right click uses an item of the player's own inventory.</summary>
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (item != null && player != null && grid.GetInventory() == player.GetInventory())
        {
            player.UseItem(grid.GetInventory(), item, true);
        }
    }

    /// <summary>The container window's Take all: everything in the open container goes to the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTakeAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || m_currentContainer == null)
        {
            return;
        }
        SetupDragItem(null, null, 1);
        m_currentContainer.TakeAll(player);
    }

    /// <summary>The container window's Stack all: the player's items that the container already holds go onto it.</summary>
    public void OnStackAll()
    {
        Player player = Player.m_localPlayer;
        if (player != null && !player.IsDead() && m_currentContainer != null)
        {
            m_currentContainer.GetInventory().StackAll(player.GetInventory(), true);
        }
    }
}
