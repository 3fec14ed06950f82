// Stand-in for the game's Player (inventory side): the local player, its inventory size, hotbar keys 1-8, food,
// movement with WASD while it takes input, teleporting, cutscenes, death leaving a grave.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player : Humanoid
{
    public static Player m_localPlayer;
    private static long s_nextPlayerID = 1;

    public long m_playerID;
    public string m_playerName = "Viking";
    public float m_maxCarryWeight = 300f;
    public float m_walkSpeed = 5f;
    /// <summary>Seconds a dead player lies before the game respawns them.</summary>
    public float m_respawnDelay = 10f;

    private sealed class Food
    {
        public ItemDrop.ItemData.SharedData m_item;
        public float m_time;
    }

    private readonly List<Food> m_foods = new List<Food>();
    private float m_teleportTimer;
    private Vector3 m_teleportTarget;
    private float m_cutsceneTimer;
    private float m_deadTimer;

    protected override void Awake()
    {
        base.Awake();
        m_playerID = s_nextPlayerID++;
        m_maxHealth = 25f;
        m_health = 25f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    /// <summary>Sets the number of inventory rows the game gives the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInventorySize(int rows)
    {
        m_inventory.SetHeight(rows);
    }

    /// <summary>The character as the game saves it on leaving the world: who it is, then its inventory.</summary>
    public string Save() => m_playerID + "\t" + m_playerName + "\n" + m_inventory.Save();

    /// <summary>Loads a saved character: its items in their cells, and what was worn worn again.</summary>
    public void Load(string saved)
    {
        int end = saved.IndexOf('\n');
        string[] who = saved.Substring(0, end).Split('\t');
        m_playerID = long.Parse(who[0]);
        m_playerName = who[1];
        m_inventory.Load(saved.Substring(end + 1));
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(m_inventory.GetAllItems()))
        {
            if (item.m_equipped)
            {
                item.m_equipped = false;
                EquipItem(item, false);
            }
        }
    }

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    /// <summary>Uses the item in hotbar slot index (1 to 8), the first inventory row.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null)
        {
            UseItem(null, item, false);
        }
    }

    /// <summary>False while the player cannot act: dead, teleporting, in a cutscene, or busy in a window, menu or text field.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return !m_dead && !IsTeleporting() && !InCutscene() && GameWorld.UiAllowsPlayerInput();
    }

    public bool IsTeleporting() => m_teleportTimer > 0f;

    public bool InCutscene() => m_cutsceneTimer > 0f;

    /// <summary>Starts a teleport that lands after a second.</summary>
    public void TeleportTo(Vector3 position)
    {
        m_teleportTarget = position;
        m_teleportTimer = 1f;
    }

    public void StartCutscene(float seconds)
    {
        m_cutsceneTimer = seconds;
    }

    public float GetMaxCarryWeight()
    {
        float weight = m_maxCarryWeight;
        foreach (ItemDrop.ItemData worn in GetWornItems())
        {
            weight += worn.m_shared.m_maxCarryWeightBonus;
        }
        return weight;
    }

    public override float GetMaxHealth() => m_maxHealth + GetFoodHealth();

    public float GetFoodHealth() => SumFoods(f => f.m_food);

    public float GetFoodStamina() => SumFoods(f => f.m_foodStamina);

    public float GetFoodEitr() => SumFoods(f => f.m_foodEitr);

    private float SumFoods(System.Func<ItemDrop.ItemData.SharedData, float> value)
    {
        float sum = 0f;
        foreach (Food food in m_foods)
        {
            sum += value(food.m_item);
        }
        return sum;
    }

    public List<string> GetFoodNames() => m_foods.ConvertAll(f => f.m_item.m_name);

    /// <summary>Food fills one of three food slots (not the same food twice); a drink heals.</summary>
    protected override bool ConsumeItem(ItemDrop.ItemData item)
    {
        if (!item.IsFood())
        {
            Heal(item.m_shared.m_consumeHeal);
            Message(MessageHud.MessageType.Center, "Drank " + item.m_shared.m_name);
            return true;
        }
        if (m_foods.Exists(f => f.m_item == item.m_shared))
        {
            Message(MessageHud.MessageType.Center, "You cannot eat more " + item.m_shared.m_name + " yet");
            return false;
        }
        if (m_foods.Count >= 3)
        {
            Message(MessageHud.MessageType.Center, "You are too full to eat more");
            return false;
        }
        m_foods.Add(new Food { m_item = item.m_shared, m_time = item.m_shared.m_foodBurnTime });
        Heal(item.m_shared.m_food);
        Message(MessageHud.MessageType.Center, "Ate " + item.m_shared.m_name);
        return true;
    }

    /// <summary>Picks an item up into the inventory, when it has room.</summary>
    public bool Pickup(ItemDrop.ItemData item)
    {
        // An item that does not stack needs a free cell; one that stacks may also go onto the stacks carried.
        if (item.m_shared.m_maxStackSize > 1 ? !m_inventory.CanAddItem(item, -1) : !m_inventory.HaveEmptySlot())
        {
            Message(MessageHud.MessageType.Center, "Your inventory is full");
            return false;
        }
        string text = "Picked up " + item.m_shared.m_name + (item.m_stack > 1 ? " x" + item.m_stack : "");
        if (!m_inventory.AddItem(item))
        {
            return false;
        }
        Message(MessageHud.MessageType.TopLeft, text);
        return true;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg);
        }
    }

    /// <summary>The player takes off their gear and leaves everything they carry in a grave where they fell.</summary>
    protected override void OnDeath()
    {
        UnequipAllItems();
        m_foods.Clear();
        if (m_inventory.NrOfItems() > 0)
        {
            GameObject grave = new GameObject(m_playerName + "_tombstone");
            grave.transform.position = transform.position;
            Container container = grave.AddComponent<Container>();
            container.Setup("Grave of " + m_playerName, m_inventory.GetWidth(), m_inventory.GetHeight());
            grave.AddComponent<TombStone>().Setup(m_playerName, m_playerID);
            container.GetInventory().MoveAll(m_inventory);
        }
        Message(MessageHud.MessageType.Center, "You died");
    }

    protected override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        if (m_teleportTimer > 0f && (m_teleportTimer -= dt) <= 0f)
        {
            transform.position = m_teleportTarget;
        }
        m_cutsceneTimer = Mathf.Max(0f, m_cutsceneTimer - dt);
        for (int n = m_foods.Count - 1; n >= 0; n--)
        {
            if ((m_foods[n].m_time -= dt) <= 0f)
            {
                m_foods.RemoveAt(n);
                SetHealth(m_health);
            }
        }
        if (this != m_localPlayer)
        {
            return;
        }
        if (m_dead)
        {
            if ((m_deadTimer += dt) >= m_respawnDelay)
            {
                GameWorld.RespawnPlayer();
            }
            return;
        }
        PlayerController controller = GetComponent<PlayerController>();
        if (!TakeInput() || (controller != null && !controller.TakeInput(false)))
        {
            return;
        }
        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward")) move += Vector3.forward;
        if (ZInput.GetButton("Backward")) move += Vector3.back;
        if (ZInput.GetButton("Left")) move += Vector3.left;
        if (ZInput.GetButton("Right")) move += Vector3.right;
        transform.position += move.normalized * (m_walkSpeed * dt);
        for (int index = 1; index <= 8; index++)
        {
            if (ZInput.GetButtonDown("Hotbar" + index))
            {
                UseHotbarItem(index);
            }
        }
    }
}
