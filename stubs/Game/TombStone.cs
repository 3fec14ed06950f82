// Stand-in for the game's TombStone: the grave a dead player leaves, holding their items (in its Container) at the
// cells they had. Taking it with the use key held moves everything back when it fits; an emptied grave is gone.
using System.Runtime.CompilerServices;
using UnityEngine;

public class TombStone : MonoBehaviour
{
    public Container m_container;
    public string m_ownerName = "";
    public long m_ownerID;

    private void Awake()
    {
        m_container = GetComponent<Container>();
    }

    public void Setup(string ownerName, long ownerID)
    {
        m_ownerName = ownerName;
        m_ownerID = ownerID;
    }

    public bool IsOwner() => Player.m_localPlayer != null && Player.m_localPlayer.GetPlayerID() == m_ownerID;

    /// <summary>Interacting: held, takes everything when it fits the player; pressed, opens the grave as a container.</summary>
    public bool Interact(Player player, bool hold)
    {
        if (!hold)
        {
            InventoryGui.instance.Show(m_container);
            return true;
        }
        if (!EasyFitInInventory(player))
        {
            player.Message(MessageHud.MessageType.Center, "Your inventory cannot take everything in the grave");
            return false;
        }
        m_container.TakeAll(player);
        OnTakeAllSuccess();
        return true;
    }

    /// <summary>
    /// True when every grave item fits: the items that cannot go onto partial stacks need no more empty cells than
    /// the player has, and the weights together stay within what the player can carry.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EasyFitInInventory(Player player)
    {
        Inventory inventory = player.GetInventory();
        int needed = 0;
        foreach (ItemDrop.ItemData item in m_container.GetInventory().GetAllItems())
        {
            if (inventory.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) < item.m_stack)
            {
                needed++;
            }
        }
        return needed <= inventory.GetEmptySlots()
            && inventory.GetTotalWeight() + m_container.GetInventory().GetTotalWeight() <= player.GetMaxCarryWeight();
    }

    /// <summary>Run when the player has taken everything from the grave.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTakeAllSuccess()
    {
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            player.Message(MessageHud.MessageType.Center, IsOwner() ? "You took back your belongings" : "You took " + m_ownerName + "'s belongings");
        }
    }

    /// <summary>An emptied grave is gone.</summary>
    private void Update()
    {
        if (m_container != null && m_container.GetInventory().NrOfItems() == 0)
        {
            Destroy(gameObject);
        }
    }
}
