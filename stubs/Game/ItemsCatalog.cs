// Stand-in for the game's item database ObjectDB (ObjectDB.instance, present once a world is loaded): a small catalogue
// of items by prefab name with plausible stats, shared by every item of a kind as the game shares an item's SharedData.
using System.Collections.Generic;
using UnityEngine;
using Type = ItemDrop.ItemData.ItemType;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    private readonly Dictionary<string, ItemDrop.ItemData.SharedData> items = new Dictionary<string, ItemDrop.ItemData.SharedData>();

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Awake()
    {
        instance = this;
        Add("SwordBronze", "Bronze sword", Type.OneHandedWeapon, 1, 4, 0.8f, 200f);
        Add("ShieldWood", "Wood shield", Type.Shield, 1, 4, 4f, 200f);
        Add("BowFineWood", "Fine bow", Type.Bow, 1, 4, 1f, 100f);
        Add("Torch", "Torch", Type.Torch, 1, 1, 1f, 20f);
        Add("HelmetBronze", "Bronze helmet", Type.Helmet, 1, 4, 3f, 800f);
        Add("ArmorBronzeChest", "Bronze plate cuirass", Type.Chest, 1, 4, 15f, 800f).m_equipDuration = 0.04f;
        Add("ArmorBronzeLegs", "Bronze plate leggings", Type.Legs, 1, 4, 15f, 800f).m_equipDuration = 0.04f;
        Add("CapeDeerHide", "Deer hide cape", Type.Shoulder, 1, 4, 1f, 400f);
        Add("BeltStrength", "Megingjord", Type.Utility, 1, 1, 3f, 0f).m_maxCarryWeightBonus = 150f;
        Add("TrinketBronzeStamina", "Bronze trinket", Type.Trinket, 1, 1, 0.5f, 0f);
        Add("ArrowFlint", "Flint arrow", Type.Ammo, 100, 1, 0.1f, 0f);
        Add("MeadHealthMinor", "Minor healing mead", Type.Consumable, 10, 1, 1f, 0f).m_consumeHeal = 50f;
        Food(Add("CookedMeat", "Cooked meat", Type.Consumable, 20, 1, 1f, 0f), 30f, 10f, 1200f);
        Food(Add("Raspberry", "Raspberries", Type.Consumable, 50, 1, 0.1f, 0f), 7f, 20f, 600f);
        Food(Add("YggdrasilPorridge", "Yggdrasil porridge", Type.Consumable, 10, 1, 1f, 0f), 27f, 13f, 1800f).m_foodEitr = 80f;
        Add("Wood", "Wood", Type.Material, 50, 1, 2f, 0f);
        Add("TrophyDeer", "Deer trophy", Type.Trophy, 20, 1, 2f, 0f);
    }

    private ItemDrop.ItemData.SharedData Add(string prefab, string name, Type type, int maxStack, int maxQuality, float weight, float durability)
    {
        // Every kind here gets a quarter of its base durability per extra quality level, where the
        // game sets these values per item: the bronze sword's 200 becomes 200 + 1 × 50 = 250 at
        // quality 2. A durability of 0 turns durability off. The single icon means GetIcon's
        // variant clamp always picks index 0.
        ItemDrop.ItemData.SharedData shared = new ItemDrop.ItemData.SharedData
        {
            m_name = name,
            m_itemType = type,
            m_maxStackSize = maxStack,
            m_maxQuality = maxQuality,
            m_weight = weight,
            m_useDurability = durability > 0f,
            m_maxDurability = durability,
            m_durabilityPerLevel = durability / 4f,
            m_icons = new[] { ItemsUi.Icon(prefab) },
        };
        items[prefab] = shared;
        return shared;
    }

    private static ItemDrop.ItemData.SharedData Food(ItemDrop.ItemData.SharedData shared, float health, float stamina, float burnTime)
    {
        shared.m_food = health;
        shared.m_foodStamina = stamina;
        shared.m_foodBurnTime = burnTime;
        return shared;
    }

    public IEnumerable<string> GetItemNames() => items.Keys;

    /// <summary>The kind by prefab name or by its display name written without spaces, in any case.</summary>
    public ItemDrop.ItemData.SharedData GetItem(string name)
    {
        foreach (KeyValuePair<string, ItemDrop.ItemData.SharedData> pair in items)
        {
            if (string.Equals(pair.Key, name, System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(pair.Value.m_name.Replace(" ", ""), name.Replace(" ", ""), System.StringComparison.OrdinalIgnoreCase))
            {
                return pair.Value;
            }
        }
        return null;
    }

    /// <summary>A new item: amount capped by the stack size, quality by the maximum, durability as a share of the maximum.</summary>
    public ItemDrop.ItemData CreateItem(string name, int amount = 1, int quality = 1, float durabilityPercent = 100f)
    {
        ItemDrop.ItemData.SharedData shared = GetItem(name);
        if (shared == null)
        {
            return null;
        }
        ItemDrop.ItemData item = new ItemDrop.ItemData
        {
            m_shared = shared,
            m_stack = Mathf.Clamp(amount, 1, shared.m_maxStackSize),
            m_quality = Mathf.Clamp(quality, 1, shared.m_maxQuality),
        };
        item.m_durability = item.GetMaxDurability() * Mathf.Clamp(durabilityPercent, 0f, 100f) / 100f;
        return item;
    }
}
