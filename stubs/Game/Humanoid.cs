// Stand-in for the game's Humanoid: a character with an inventory and worn items (hands, armour, cape, belt,
// trinket, ammo), equip actions that take the item's equip time, using, dropping and validating items.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    public Inventory m_inventory;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;
    public ItemDrop.ItemData m_ammoItem;

    private sealed class EquipAction
    {
        public ItemDrop.ItemData m_item;
        public float m_timeLeft;
    }

    private readonly List<EquipAction> m_equipQueue = new List<EquipAction>();

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory(8, 4);
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    /// <summary>Runs the queued equip actions whose time is up.</summary>
    protected virtual void Update()
    {
        for (int n = m_equipQueue.Count - 1; n >= 0; n--)
        {
            EquipAction action = m_equipQueue[n];
            action.m_timeLeft -= Time.deltaTime;
            if (action.m_timeLeft <= 0f)
            {
                m_equipQueue.RemoveAt(n);
                EquipItem(action.m_item);
            }
        }
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>An item that left the inventory is no longer worn.</summary>
    private void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData worn in GetWornItems())
        {
            if (!m_inventory.ContainsItem(worn))
            {
                UnequipItem(worn, false);
            }
        }
        m_equipQueue.RemoveAll(a => !m_inventory.ContainsItem(a.m_item));
    }

    public List<ItemDrop.ItemData> GetWornItems()
    {
        List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem,
            m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem })
        {
            if (item != null)
            {
                worn.Add(item);
            }
        }
        return worn;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        return item != null && (item == m_rightItem || item == m_leftItem || item == m_helmetItem || item == m_chestItem
            || item == m_legItem || item == m_shoulderItem || item == m_utilityItem || item == m_trinketItem || item == m_ammoItem);
    }

    public bool IsEquipActionQueued(ItemDrop.ItemData item) => m_equipQueue.Exists(a => a.m_item == item);

    /// <summary>Wears or holds an item from the inventory, taking off what was in its place.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || m_dead || !item.IsEquipable() || !m_inventory.ContainsItem(item))
        {
            return false;
        }
        m_equipQueue.RemoveAll(a => a.m_item == item);
        if (IsItemEquiped(item))
        {
            return true;
        }
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                if (m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                if (m_rightItem != null && m_rightItem.IsTwoHanded()) UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem, false); m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem, false); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem, false); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: UnequipItem(m_shoulderItem, false); m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: UnequipItem(m_utilityItem, false); m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Trinket: UnequipItem(m_trinketItem, false); m_trinketItem = item; break;
            case ItemDrop.ItemData.ItemType.Ammo: UnequipItem(m_ammoItem, false); m_ammoItem = item; break;
        }
        item.m_equipped = true;
        if (triggerEquipEffects)
        {
            Message(MessageHud.MessageType.TopLeft, "Equipped " + item.m_shared.m_name);
        }
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        m_equipQueue.RemoveAll(a => a.m_item == item);
        if (!IsItemEquiped(item))
        {
            return;
        }
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
        if (triggerEquipEffects)
        {
            Message(MessageHud.MessageType.TopLeft, "Unequipped " + item.m_shared.m_name);
        }
    }

    public void UnequipAllItems()
    {
        foreach (ItemDrop.ItemData item in GetWornItems())
        {
            UnequipItem(item, false);
        }
        m_equipQueue.Clear();
    }

    /// <summary>Takes an item off when worn; otherwise wears it, after its equip time when it has one.</summary>
    public void ToggleEquipped(ItemDrop.ItemData item)
    {
        if (IsItemEquiped(item) || IsEquipActionQueued(item))
        {
            UnequipItem(item);
        }
        else if (item.m_shared.m_equipDuration > 0f)
        {
            m_equipQueue.Add(new EquipAction { m_item = item, m_timeLeft = item.m_shared.m_equipDuration });
        }
        else
        {
            EquipItem(item);
        }
    }

    /// <summary>Uses an item: gear and ammo are worn or taken off, food is eaten and drinks drunk (one off the stack).</summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null)
        {
            inventory = m_inventory;
        }
        if (item == null || m_dead || !inventory.ContainsItem(item))
        {
            return;
        }
        if (item.IsEquipable())
        {
            ToggleEquipped(item);
        }
        else if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (ConsumeItem(item))
            {
                inventory.RemoveOneItem(item);
            }
        }
        else
        {
            Message(MessageHud.MessageType.Center, item.m_shared.m_name + " cannot be used");
        }
    }

    /// <summary>Eats or drinks one of the item; false when it cannot be taken now.</summary>
    protected virtual bool ConsumeItem(ItemDrop.ItemData item)
    {
        Heal(item.m_shared.m_consumeHeal);
        return true;
    }

    /// <summary>Drops amount of an item into the world in front of the character.</summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null || item == null || amount <= 0 || !inventory.ContainsItem(item))
        {
            return false;
        }
        amount = Mathf.Min(amount, item.m_stack);
        // This stub drops the item one unit along world +z wherever the character faces, unlike
        // the game, which drops it in front of the character's facing.
        ItemDrop.DropItem(item, amount, transform.position + Vector3.forward);
        inventory.RemoveItem(item, amount);
        Message(MessageHud.MessageType.TopLeft, "Dropped " + item.m_shared.m_name + (amount > 1 ? " x" + amount : ""));
        return true;
    }

    /// <summary>Drops every item whose cell lies outside the inventory grid, as the game does when the character spawns.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropInvalidItems()
    {
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(m_inventory.m_inventory))
        {
            if (!m_inventory.IsInside(item.m_gridPos.x, item.m_gridPos.y))
            {
                DropItem(m_inventory, item, item.m_stack);
            }
        }
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }
}
