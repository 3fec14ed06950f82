// Stand-in for the game's Container: a chest (or a grave) in the world holding an Inventory.
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public Inventory m_inventory;

    public void Setup(string name, int width, int height)
    {
        m_name = name;
        m_inventory = new Inventory(width, height);
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Moves everything into the character's inventory; true when the container is left empty.</summary>
    public bool TakeAll(Humanoid character)
    {
        character.GetInventory().MoveAll(m_inventory);
        return m_inventory.NrOfItems() == 0;
    }
}
