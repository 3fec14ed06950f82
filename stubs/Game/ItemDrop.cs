// Stand-in for the game's ItemDrop: an item lying in the world (m_itemData), and ItemDrop.ItemData, the item itself
// (stack, quality, durability, grid position...) with its SharedData (what every item of that kind has in common).
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    /// <summary>Puts an item in the world at a position, as the game does when an item is dropped.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position)
    {
        // Unlike the game, which instantiates the item's drop prefab with its model, this stub
        // builds an empty object named after the display name with only an ItemDrop on it; only
        // the copy gets the given amount and the not-equipped flag, so the item passed in keeps
        // its own stack and equipped state.
        ItemData dropped = item.Clone();
        dropped.m_stack = amount;
        dropped.m_equipped = false;
        ItemDrop drop = new GameObject(item.m_shared.m_name).AddComponent<ItemDrop>();
        drop.transform.position = position;
        drop.m_itemData = dropped;
        return drop;
    }

    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15, Misc = 16,
            Shoulder = 17, Utility = 18, Tool = 19, Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23, Trinket = 24
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_equipDuration;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime = 1200f;
            /// <summary>Health a drink restores when consumed.</summary>
            public float m_consumeHeal;
            public float m_maxCarryWeightBonus;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        public float GetDurabilityPercentage()
        {
            float max = GetMaxDurability();
            return max > 0f ? Mathf.Clamp01(m_durability / max) : 1f;
        }

        public float GetWeight() => m_shared.m_weight * m_stack;

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon: case ItemType.TwoHandedWeapon: case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow: case ItemType.Shield: case ItemType.Helmet: case ItemType.Chest: case ItemType.Legs:
                case ItemType.Shoulder: case ItemType.Utility: case ItemType.Trinket: case ItemType.Ammo:
                case ItemType.Torch: case ItemType.Tool:
                    return true;
            }
            return false;
        }

        public bool IsTwoHanded() => m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft
            || m_shared.m_itemType == ItemType.Bow || m_shared.m_itemType == ItemType.Attach_Atgeir;

        public bool IsFood() => m_shared.m_itemType == ItemType.Consumable
            && (m_shared.m_food > 0f || m_shared.m_foodStamina > 0f || m_shared.m_foodEitr > 0f);
    }
}
