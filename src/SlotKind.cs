/*
 * Slot categories with explicit values from 0 (Visible) to 5 (Unused).
 */
namespace DraggableUI
{
    internal enum SlotKind
    {
        Visible = 0,
        Equipment = 1,
        Arrow = 2,
        Consumable = 3,
        Food = 4,
        Unused = 5,
    }
}
