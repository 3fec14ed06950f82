// Stand-in for the game's world, items part: spawning the local player (as the game does on entering a world and on
// respawn), leaving the world and entering it again with the saved character, and the host's item world lines
// (give, chest, die, respawn, grave, equip, unequip, use, drop, pickup, items, teleport, cutscene).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static partial class GameWorld
{
    /// <summary>The items the first player carries, as loaded from their profile: prefab, amount, quality, durability %.</summary>
    private static readonly (string, int, int, float)[] StartingItems =
    {
        ("SwordBronze", 1, 3, 60f), ("ShieldWood", 1, 1, 100f), ("HelmetBronze", 1, 2, 100f), ("ArmorBronzeChest", 1, 1, 100f),
        ("ArmorBronzeLegs", 1, 1, 100f), ("CapeDeerHide", 1, 1, 100f), ("ArrowFlint", 40, 1, 100f),
        ("MeadHealthMinor", 3, 1, 100f), ("CookedMeat", 5, 1, 100f), ("Wood", 20, 1, 100f),
    };

    /// <summary>The character saved when the player left the world; null until then.</summary>
    private static string s_character;

    /// <summary>
    /// The world's item database, then the local player entering the world: the saved character, or a new one with
    /// their items, the sword in hand.
    /// </summary>
    public static Player BuildPlayer()
    {
        if (ObjectDB.instance == null)
        {
            new GameObject("ObjectDB").AddComponent<ObjectDB>();
        }
        Player player = SpawnPlayer(null);
        if (s_character == null)
        {
            player.EquipItem(player.GetInventory().GetItem("Bronze sword"), false);
        }
        return player;
    }

    /// <summary>Leaving the world: the game saves the character, the world's scene goes and the start screen is built.</summary>
    private static bool Logout()
    {
        if (Player.m_localPlayer == null) return Say("There is no local player.");
        s_character = Player.m_localPlayer.Save();
        EngineLoop.LeaveScene();
        new GameObject("StartScreen").AddComponent<FejdStartup>();
        return Say("Left the world; on the start screen.");
    }

    /// <summary>Entering the world from the start screen: its scene goes and the world is built with the saved character.</summary>
    private static bool Login()
    {
        EngineLoop.LeaveScene();
        Build();
        return Say("Entered the world as " + Player.m_localPlayer.GetPlayerName() + ".");
    }

    /// <summary>The dead local player comes back at the spawn point, empty-handed, as the same character.</summary>
    public static Player RespawnPlayer()
    {
        Player dead = Player.m_localPlayer;
        Player player = SpawnPlayer(dead);
        if (dead != null)
        {
            Object.Destroy(dead.gameObject);
        }
        return player;
    }

    private static Player SpawnPlayer(Player previous)
    {
        GameObject go = new GameObject("Player");
        Player player = go.AddComponent<Player>();
        go.AddComponent<PlayerController>();
        if (previous != null)
        {
            player.m_playerID = previous.m_playerID;
            player.m_playerName = previous.m_playerName;
        }
        else if (s_character != null)
        {
            player.Load(s_character);
        }
        else
        {
            foreach ((string name, int amount, int quality, float durability) in StartingItems)
            {
                player.GetInventory().AddItem(ObjectDB.instance.CreateItem(name, amount, quality, durability));
            }
        }
        player.SetLocalPlayer();
        player.SetInventorySize(4);
        player.DropInvalidItems();
        return player;
    }

    private static void Print(string text) => System.Console.WriteLine(text);

    /// <summary>Handles an item world line; false when the line is not one.</summary>
    public static bool RunItemLine(string line)
    {
        string[] w = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return false;
        }
        string verb = w[0].ToLowerInvariant();
        if (verb != "give" && verb != "chest" && verb != "die" && verb != "respawn" && verb != "grave" && verb != "equip"
            && verb != "unequip" && verb != "use" && verb != "drop" && verb != "pickup" && verb != "items"
            && verb != "teleport" && verb != "cutscene")
        {
            return false;
        }
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            Print("There is no local player.");
            return true;
        }
        if (verb == "respawn" || verb == "grave")
        {
            if (player.IsDead())
            {
                player = RespawnPlayer();
                Print("Respawned.");
            }
            else if (verb == "respawn")
            {
                Print("The player is alive.");
            }
            if (verb == "grave")
            {
                TakeGrave(player, w.Length > 1 && w[1].ToLowerInvariant() == "open");
            }
            return true;
        }
        if (player.IsDead())
        {
            Print("The player is dead; type respawn (or wait for the respawn).");
            return true;
        }
        switch (verb)
        {
            case "give":
                Give(player, w);
                break;
            case "chest":
                OpenChest(player);
                break;
            case "die":
                player.Damage(player.GetHealth());
                Print("The player died" + (FindGrave(player) != null ? "; the grave holds " + FindGrave(player).m_container.GetInventory().NrOfItems() + " items" : "")
                    + "; respawn in " + player.m_respawnDelay + " s or with respawn.");
                break;
            case "equip": case "unequip": case "use": case "drop":
                UseLine(player, verb, w);
                break;
            case "pickup":
                Pickup(player);
                break;
            case "teleport":
                player.TeleportTo(new Vector3(Number(w, 1, 0f), 0f, Number(w, 2, 0f)));
                Print("Teleporting to (" + Number(w, 1, 0f) + ", " + Number(w, 2, 0f) + ").");
                break;
            case "cutscene":
                player.StartCutscene(Number(w, 1, 5f));
                Print("Cutscene for " + Number(w, 1, 5f) + " s.");
                break;
            default:
                Print(DescribePlayer(player));
                break;
        }
        return true;
    }

    private static float Number(string[] w, int at, float fallback)
    {
        return w.Length > at && float.TryParse(w[at].TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;
    }

    /// <summary>Gives amount of an item (several stacks when it is more than one stack) as picked up.</summary>
    private static void Give(Player player, string[] w)
    {
        ItemDrop.ItemData.SharedData kind = w.Length > 1 ? ObjectDB.instance.GetItem(w[1]) : null;
        if (kind == null)
        {
            Print("Usage: give NAME [amount] [quality] [durability%]; items: " + string.Join(", ", ObjectDB.instance.GetItemNames()));
            return;
        }
        int left = Mathf.Max(1, (int)Number(w, 2, 1f));
        int given = 0;
        List<Vector2i> cells = new List<Vector2i>();
        while (left > 0)
        {
            ItemDrop.ItemData item = ObjectDB.instance.CreateItem(w[1], left, (int)Number(w, 3, 1f), Number(w, 4, 100f));
            int amount = item.m_stack;
            if (!player.Pickup(item))
            {
                break;
            }
            if (player.GetInventory().ContainsItem(item))
            {
                cells.Add(item.m_gridPos);
            }
            given += amount;
            left -= amount;
        }
        Print("Gave " + given + " " + kind.m_name + (cells.Count > 0 ? " (new stacks at " + string.Join(" ", cells) + ")" : "")
            + (left > 0 ? "; no room for " + left : "") + ".");
    }

    private static void OpenChest(Player player)
    {
        GameObject go = new GameObject("Chest");
        go.transform.position = player.transform.position + Vector3.forward * 2f;
        Container chest = go.AddComponent<Container>();
        chest.Setup("Chest", 5, 2);
        chest.GetInventory().AddItem(ObjectDB.instance.CreateItem("Wood", 30));
        chest.GetInventory().AddItem(ObjectDB.instance.CreateItem("ArrowFlint", 30));
        chest.GetInventory().AddItem(ObjectDB.instance.CreateItem("Raspberry", 10));
        chest.GetInventory().AddItem(ObjectDB.instance.CreateItem("MeadHealthMinor", 2));
        chest.GetInventory().AddItem(ObjectDB.instance.CreateItem("BeltStrength"));
        chest.GetInventory().AddItem(ObjectDB.instance.CreateItem("TrinketBronzeStamina"));
        InventoryGui.instance.Show(chest);
        Print("Opened a chest with " + chest.GetInventory().NrOfItems() + " items.");
    }

    private static TombStone FindGrave(Player player)
    {
        TombStone nearest = null;
        foreach (TombStone grave in Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None))
        {
            if (grave.m_ownerID == player.GetPlayerID() && (nearest == null
                || Vector3.Distance(grave.transform.position, player.transform.position) < Vector3.Distance(nearest.transform.position, player.transform.position)))
            {
                nearest = grave;
            }
        }
        return nearest;
    }

    /// <summary>Takes the player's own grave with the use key held (everything when it fits), or opens it as a container.</summary>
    private static void TakeGrave(Player player, bool open)
    {
        TombStone grave = FindGrave(player);
        if (grave == null)
        {
            Print("The player has no grave.");
            return;
        }
        int before = grave.m_container.GetInventory().NrOfItems();
        bool done = grave.Interact(player, !open);
        Print(open ? "Opened the grave (" + before + " items)." : done ? "Took the grave: " + before + " items." : "The grave's items do not fit.");
    }

    private static void UseLine(Player player, string verb, string[] w)
    {
        ItemDrop.ItemData.SharedData kind = w.Length > 1 ? ObjectDB.instance.GetItem(w[1]) : null;
        ItemDrop.ItemData item = kind != null ? player.GetInventory().GetAllItems().Find(i => i.m_shared == kind) : null;
        if (item == null)
        {
            Print("Usage: " + verb + " NAME, with NAME an item the player carries.");
            return;
        }
        string name = item.m_shared.m_name;
        if (verb == "equip")
        {
            Print(player.EquipItem(item) ? "Equipped " + name + "." : "Cannot equip " + name + ".");
        }
        else if (verb == "unequip")
        {
            player.UnequipItem(item);
            Print("Unequipped " + name + ".");
        }
        else if (verb == "use")
        {
            int stack = item.m_stack;
            player.UseItem(null, item, false);
            Print("Used " + name + ": " + (player.IsItemEquiped(item) ? "worn" : player.IsEquipActionQueued(item) ? "being put on"
                : item.IsEquipable() ? "not worn" : (player.GetInventory().ContainsItem(item) ? item.m_stack : 0) + " left of " + stack) + ".");
        }
        else
        {
            int amount = (int)Number(w, 2, item.m_stack);
            Print(player.DropItem(player.GetInventory(), item, amount) ? "Dropped " + name + "." : "Cannot drop " + name + ".");
        }
    }

    private static void Pickup(Player player)
    {
        ItemDrop nearest = null;
        foreach (ItemDrop drop in Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None))
        {
            if (Vector3.Distance(drop.transform.position, player.transform.position) <= 5f
                && (nearest == null || Vector3.Distance(drop.transform.position, player.transform.position) < Vector3.Distance(nearest.transform.position, player.transform.position)))
            {
                nearest = drop;
            }
        }
        if (nearest == null)
        {
            Print("Nothing to pick up within 5 m.");
        }
        else if (player.Pickup(nearest.m_itemData))
        {
            Print("Picked up " + nearest.m_itemData.m_shared.m_name + ".");
            Object.Destroy(nearest.gameObject);
        }
        else
        {
            Print("No room for " + nearest.m_itemData.m_shared.m_name + ".");
        }
    }

    /// <summary>The items line: the player's state, then one line per item with its cell.</summary>
    private static string DescribePlayer(Player player)
    {
        Inventory inventory = player.GetInventory();
        Vector3 p = player.transform.position;
        StringBuilder text = new StringBuilder();
        text.AppendFormat(CultureInfo.InvariantCulture,
            "Player at ({0:0.##}, {1:0.##}), health {2:0.#}/{3:0.#}, foods [{4}], weight {5:0.#}/{6:0}; inventory {7}x{8}, {9} items, {10} empty, {11:0.#}% used",
            p.x, p.z, player.GetHealth(), player.GetMaxHealth(), string.Join(", ", player.GetFoodNames()), inventory.GetTotalWeight(),
            player.GetMaxCarryWeight(), inventory.GetWidth(), inventory.GetHeight(), inventory.NrOfItems(), inventory.GetEmptySlots(),
            inventory.SlotsUsedPercentage());
        List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(inventory.GetAllItems());
        items.Sort((a, b) => a.m_gridPos.y != b.m_gridPos.y ? a.m_gridPos.y.CompareTo(b.m_gridPos.y) : a.m_gridPos.x.CompareTo(b.m_gridPos.x));
        foreach (ItemDrop.ItemData item in items)
        {
            text.AppendLine();
            text.Append("  " + item.m_gridPos + " " + item.m_shared.m_name);
            if (item.m_shared.m_maxStackSize > 1) text.Append(" x" + item.m_stack);
            if (item.m_shared.m_maxQuality > 1) text.Append(" q" + item.m_quality);
            if (item.m_shared.m_useDurability) text.Append(" durability " + Mathf.RoundToInt(item.GetDurabilityPercentage() * 100f) + "%");
            if (player.IsItemEquiped(item)) text.Append(" [worn]");
            else if (player.IsEquipActionQueued(item)) text.Append(" [being put on]");
        }
        return text.ToString();
    }
}
