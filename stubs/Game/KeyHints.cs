// Stand-in for the game's key hints (KeyHints): the hint group for what the player is doing is shown, the inventory
// hints while the inventory is open, the play hints otherwise.
using System.Runtime.CompilerServices;
using UnityEngine;

public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;

    public GameObject m_combatHints;
    public GameObject m_inventoryHints;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        UpdateHints();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        UpdateHints();
    }

    private void UpdateHints()
    {
        bool inventory = InventoryGui.IsVisible();
        if (m_inventoryHints.activeSelf != inventory) m_inventoryHints.SetActive(inventory);
        if (m_combatHints.activeSelf == inventory) m_combatHints.SetActive(!inventory);
    }
}
