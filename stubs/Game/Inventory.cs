// Stand-in for the game's Inventory: a width x height grid of ItemDrop.ItemData, each item at its m_gridPos.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class Inventory
{
    /// <summary>The items; GetAllItems returns this same list.</summary>
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    /// <summary>Fired by Changed after every change.</summary>
    public Action m_onChanged;
    private int m_width;
    private int m_height;
    private float m_totalWeight;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int NrOfItems() => m_inventory.Count;

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public float GetTotalWeight() => m_totalWeight;

    public bool IsInside(int x, int y) => x >= 0 && y >= 0 && x < m_width && y < m_height;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
            {
                return item;
            }
        }
        return null;
    }

    public ItemDrop.ItemData GetItem(string name)
    {
        return m_inventory.Find(i => i.m_shared.m_name == name);
    }

    /// <summary>Changes the number of rows; items outside the new size stay in the list (DropInvalidItems drops them).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHeight(int height)
    {
        m_height = height;
        Changed();
    }

    /// <summary>Gear and consumables are placed from the top row down, materials and the rest from the bottom row up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TopFirst(ItemDrop.ItemData item)
    {
        return item.IsEquipable() || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;
    }

    /// <summary>The first free cell scanning rows from the top or from the bottom; (-1, -1) when full.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
        {
            int y = topFirst ? row : m_height - 1 - row;
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }

    private int EmptyCells()
    {
        int used = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (IsInside(item.m_gridPos.x, item.m_gridPos.y))
            {
                used++;
            }
        }
        return m_width * m_height - used;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEmptySlots() => EmptyCells();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveEmptySlot() => EmptyCells() > 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float SlotsUsedPercentage()
    {
        int cells = m_width * m_height;
        return cells > 0 ? (cells - EmptyCells()) / (float)cells * 100f : 0f;
    }

    /// <summary>Room left on the partial stacks of that item.</summary>
    public int FindFreeStackSpace(string name, float worldLevel)
    {
        int free = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_worldLevel == (int)worldLevel && item.m_stack < item.m_shared.m_maxStackSize)
            {
                free += item.m_shared.m_maxStackSize - item.m_stack;
            }
        }
        return free;
    }

    /// <summary>True when a stack of that size (the whole item for 0 or less) fits on partial stacks and in empty cells.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0)
        {
            stack = item.m_stack;
        }
        return FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) + EmptyCells() * item.m_shared.m_maxStackSize >= stack;
    }

    private static bool CanStack(ItemDrop.ItemData onto, ItemDrop.ItemData item)
    {
        return onto != item && onto.m_shared.m_name == item.m_shared.m_name && onto.m_shared.m_maxStackSize > 1
            && onto.m_quality == item.m_quality && onto.m_worldLevel == item.m_worldLevel;
    }

    /// <summary>
    /// Adds an item as a pickup does: first onto stacks of the same item with room, the rest (the item itself) into
    /// FindEmptySlot(TopFirst(item)). False when not all of it found room.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null)
        {
            return false;
        }
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (item.m_stack > 0 && CanStack(stack, item) && stack.m_stack < stack.m_shared.m_maxStackSize)
            {
                int moved = Mathf.Min(stack.m_shared.m_maxStackSize - stack.m_stack, item.m_stack);
                stack.m_stack += moved;
                item.m_stack -= moved;
            }
        }
        bool added = true;
        if (item.m_stack > 0)
        {
            Vector2i pos = FindEmptySlot(TopFirst(item));
            if (pos.x < 0)
            {
                added = false;
            }
            else
            {
                item.m_gridPos = pos;
                m_inventory.Add(item);
            }
        }
        Changed();
        return added;
    }

    /// <summary>Adds amount of the item at cell (x, y): a copy in an empty cell, or onto a stack of the same item there.</summary>
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (item == null || amount <= 0 || !IsInside(x, y))
        {
            return false;
        }
        ItemDrop.ItemData at = GetItemAt(x, y);
        if (at == null)
        {
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            copy.m_equipped = false;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
            Changed();
            return true;
        }
        if (!CanStack(at, item))
        {
            return false;
        }
        int moved = Mathf.Min(amount, at.m_shared.m_maxStackSize - at.m_stack);
        at.m_stack += moved;
        Changed();
        return moved == amount;
    }

    /// <summary>
    /// Moves amount of an item from fromInventory (this one or another) to cell (x, y): into an empty cell, or onto a
    /// stack of the same item there. False when nothing moved.
    /// </summary>
    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (item == null || amount <= 0 || !IsInside(x, y) || !fromInventory.ContainsItem(item))
        {
            return false;
        }
        amount = Mathf.Min(amount, item.m_stack);
        ItemDrop.ItemData at = GetItemAt(x, y);
        if (at == item)
        {
            return true;
        }
        int moved;
        if (at == null && amount == item.m_stack)
        {
            fromInventory.m_inventory.Remove(item);
            item.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(item);
            fromInventory.Changed();
            Changed();
            return true;
        }
        if (at == null)
        {
            AddItem(item, amount, x, y);
            moved = amount;
        }
        else if (CanStack(at, item))
        {
            moved = Mathf.Min(amount, at.m_shared.m_maxStackSize - at.m_stack);
            at.m_stack += moved;
        }
        else
        {
            return false;
        }
        if (moved > 0)
        {
            fromInventory.RemoveItem(item, moved);
        }
        Changed();
        return moved > 0;
    }

    /// <summary>
    /// Moves every item of fromInventory whose kind this inventory already holds onto it, through AddItem(item).
    /// Returns the number of items moved whole.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int StackAll(Inventory fromInventory, bool message = false)
    {
        int moved = 0;
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(fromInventory.m_inventory))
        {
            if (item.m_equipped || item.m_shared.m_maxStackSize <= 1 || GetItem(item.m_shared.m_name) == null)
            {
                continue;
            }
            if (AddItem(item))
            {
                fromInventory.m_inventory.Remove(item);
                moved++;
            }
            fromInventory.Changed();
        }
        if (message && Player.m_localPlayer != null)
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Stacked " + moved + " items");
        }
        return moved;
    }

    /// <summary>Moves every item of fromInventory here, each to its own cell when that is free, otherwise through AddItem.</summary>
    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(fromInventory.m_inventory))
        {
            Vector2i pos = item.m_gridPos;
            if (IsInside(pos.x, pos.y) && GetItemAt(pos.x, pos.y) == null)
            {
                fromInventory.m_inventory.Remove(item);
                m_inventory.Add(item);
            }
            else if (AddItem(item))
            {
                fromInventory.m_inventory.Remove(item);
            }
        }
        fromInventory.Changed();
        Changed();
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        Changed();
        return removed;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    /// <summary>The items as the game saves them: a line each with kind, stack, quality, durability, cell and worn.</summary>
    public string Save()
    {
        StringBuilder text = new StringBuilder();
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            text.Append(string.Join("\t", item.m_shared.m_name, item.m_stack, item.m_quality, item.m_durability.ToString("R", CultureInfo.InvariantCulture),
                item.m_gridPos.x, item.m_gridPos.y, item.m_equipped)).Append('\n');
        }
        return text.ToString();
    }

    /// <summary>Puts saved items back in their cells, those outside the grid too (DropInvalidItems sees to them).</summary>
    public void Load(string saved)
    {
        m_inventory.Clear();
        foreach (string line in saved.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = line.Split('\t');
            m_inventory.Add(new ItemDrop.ItemData
            {
                m_shared = ObjectDB.instance.GetItem(f[0]), m_stack = int.Parse(f[1]), m_quality = int.Parse(f[2]),
                m_durability = float.Parse(f[3], CultureInfo.InvariantCulture), m_gridPos = new Vector2i(int.Parse(f[4]), int.Parse(f[5])),
                m_equipped = bool.Parse(f[6]),
            });
        }
        Changed();
    }

    /// <summary>
    /// Recomputes the total weight (unless keepWeight) and fires m_onChanged (unless quiet), so the owner and the
    /// grids follow.
    /// </summary>
    public void Changed(bool keepWeight = false, bool quiet = false)
    {
        if (!keepWeight)
        {
            float weight = 0f;
            foreach (ItemDrop.ItemData item in m_inventory)
            {
                weight += item.GetWeight();
            }
            m_totalWeight = weight;
        }
        if (!quiet)
        {
            m_onChanged?.Invoke();
        }
    }
}
