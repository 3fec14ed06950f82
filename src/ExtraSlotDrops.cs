using HarmonyLib;
using UnityEngine;

namespace DraggableUI
{
    // The drop rules for the hidden slots: checked before the game moves a dragged item,
    // finished after it has moved.
    internal static class ExtraSlotDrops
    {
        // Wearing and taking off that has to wait until the drop has landed.
        private static bool unequipAfterDrop;
        private static Vector2i unequipAt;
        private static bool equipAfterDrop;
        private static Vector2i equipAt;

        /// <summary>
        /// Returning false stops the game's drop and true lets it run. The flags are cleared first
        /// so that a refused or skipped drop never leaves a wear or unwear from an earlier drop
        /// pending for After.
        /// </summary>
        public static bool Before(InventoryGui gui, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
        {
            unequipAfterDrop = false;
            equipAfterDrop = false;

            Player player = Player.m_localPlayer;
            if (!ExtraSlots.Active || player == null || gui.m_dragGo == null || gui.m_dragItem == null || grid == null) return true;

            ItemDrop.ItemData dragged = gui.m_dragItem;
            Inventory own = ExtraSlots.LocalInventory;

            // Only the player's own grid has hidden slots; chests and other containers stay untouched.
            bool toGrid = grid.GetInventory() == own;
            bool fromGrid = gui.m_dragInventory == own;
            Vector2i origin = dragged.m_gridPos;

            // Cells outside the player's grid count as Visible, so no slot rule applies to them.
            SlotKind kindTo = toGrid ? ExtraSlots.KindAt(pos) : SlotKind.Visible;
            SlotKind kindFrom = fromGrid ? ExtraSlots.KindAt(origin) : SlotKind.Visible;

            // A cell that is not used for anything takes no item.
            if (kindTo == SlotKind.Unused) return false;

            if (kindTo != SlotKind.Visible && !ExtraSlots.Fits(pos, dragged))
            {
                player.Message(MessageHud.MessageType.Center, ExtraSlots.RefusalFor(pos));
                return false;
            }

            // DropItem swaps whatever is under the drop, into the drag origin's inventory.
            bool swapped = item != null && item != dragged;
            // The swapped item goes back to the drag origin, so if the origin is a hidden cell
            // that item must fit there too.
            if (swapped && kindFrom != SlotKind.Visible && !ExtraSlots.Fits(origin, item))
            {
                player.Message(MessageHud.MessageType.Center, "That would leave " + item.m_shared.m_name + " in a slot it does not fit");
                return false;
            }

            if (kindTo == SlotKind.Equipment)
            {
                // From another inventory the drop goes through and the item is worn once it has landed.
                if (!fromGrid)
                {
                    equipAfterDrop = true;
                    equipAt = pos;
                    return true;
                }

                // The drag is released and the item stays where it was. Wearing it is the whole
                // effect, and an item that is already worn is simply let go.
                gui.SetupDragItem(null, null, 1);
                if (player.IsItemEquiped(dragged)) return false;

                Wear(player, dragged);
                return false;
            }

            if (kindFrom == SlotKind.Equipment && player.IsItemEquiped(dragged))
            {
                // Swapping a worn piece with one that fits its cell wears the other piece
                // instead of moving either of them.
                if (swapped && toGrid && ExtraSlots.Fits(origin, item) && !player.IsItemEquiped(item))
                {
                    gui.SetupDragItem(null, null, 1);
                    Wear(player, item);
                    return false;
                }

                // Drops into another inventory set no flag, so the piece is not taken off by this
                // code.
                if (toGrid)
                {
                    // The move goes through; the piece is taken off once it has landed.
                    unequipAfterDrop = true;
                    unequipAt = pos;
                }
            }

            return true;
        }

        public static void After()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            if (equipAfterDrop)
            {
                equipAfterDrop = false;
                // This reads whatever now sits at the target cell. If nothing landed there,
                // nothing is worn.
                ItemDrop.ItemData item = player.m_inventory.GetItemAt(equipAt.x, equipAt.y);
                if (item != null && !player.IsItemEquiped(item)) Wear(player, item);
            }
            if (unequipAfterDrop)
            {
                unequipAfterDrop = false;
                ItemDrop.ItemData item = player.m_inventory.GetItemAt(unequipAt.x, unequipAt.y);
                // A worn piece that ended up in another hidden cell stays worn.
                if (item != null && player.IsItemEquiped(item) && !ExtraSlots.IsHiddenCell(item.m_gridPos))
                {
                    player.UnequipItem(item);
                    ExtraSlots.Validate(player);
                }
            }
        }

        private static void Wear(Player player, ItemDrop.ItemData item)
        {
            // Validate runs only after a successful equip. A failure only shows a message.
            if (player.EquipItem(item)) ExtraSlots.Validate(player);
            else player.Message(MessageHud.MessageType.Center, "Cannot wear " + item.m_shared.m_name + " right now");
        }

    }
}
