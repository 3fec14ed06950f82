using System.Collections.Generic;
using HarmonyLib;

namespace DraggableUI
{
    // Taking back one's own grave: gear that lands in its equipment cell is put back on, and
    // the grave is only taken when everything it holds has room.
    internal static class ExtraSlotGrave
    {
        public static void OnOwnGraveTaken(Player player)
        {
            if (!ExtraSlots.Active || player == null || player.m_inventory == null) return;
            Inventory inventory = player.m_inventory;

            int restored = 0;
            // The six equipment cells are indices 0 to 5, in the same order as the cases in
            // WornOfKind.
            for (int i = 0; i < ExtraSlots.EquipmentSlotCount; i++)
            {
                Vector2i cell = ExtraSlots.EquipmentCell(i);
                ItemDrop.ItemData item = inventory.GetItemAt(cell.x, cell.y);
                // A slot whose kind is already worn is skipped, so a grave piece never replaces
                // what the player has put on since.
                if (item == null || !ExtraSlots.Fits(cell, item) || player.IsItemEquiped(item) || player.IsEquipActionQueued(item) || WornOfKind(player, i) != null) continue;

                if (player.EquipItem(item, false)) restored++;
                else Plugin.Log.LogDebug("Extra slots: " + item.m_shared.m_name + " from the grave could not be put on now; it goes to the grid");
            }
            if (restored > 0) Plugin.Log.LogDebug(string.Format("Extra slots: {0} piece(s) from the grave put back on", restored));
        }

        public static bool Fits(Player player, Inventory grave)
        {
            if (!ExtraSlots.Active || player == null || player.m_inventory == null || grave == null) return false;
            Inventory inventory = player.m_inventory;

            // A grave item that goes back into its own empty hidden cell, or onto a stack with
            // room, needs no free cell of the visible grid; every other one does.
            int needed = ExtraSlots.VisibleEmptyCount(inventory);
            int spillage = 0;
            // Stack room already taken by earlier grave items, per item name and world level.
            var roomTaken = new Dictionary<string, int>();
            foreach (ItemDrop.ItemData remote in grave.GetAllItems())
            {
                Vector2i target = remote.m_gridPos;
                // An item that can go back into its own empty hidden cell is not counted as
                // spillage.
                if (ExtraSlots.IsHiddenCell(target) && ExtraSlots.Fits(target, remote) && inventory.GetItemAt(target.x, target.y) == null) continue;
                string stackKey = remote.m_shared.m_name + "|" + remote.m_worldLevel;
                roomTaken.TryGetValue(stackKey, out int taken);
                if (inventory.FindFreeStackSpace(remote.m_shared.m_name, remote.m_worldLevel) - taken >= remote.m_stack)
                {
                    roomTaken[stackKey] = taken + remote.m_stack;
                    continue;
                }

                spillage++;
            }
            // For example, 3 free visible cells with 4 spilling items means the grave is not
            // taken.
            if (spillage > needed) return false;

            // The grave's weight must also fit within what the player can carry.
            return inventory.GetTotalWeight() + grave.GetTotalWeight() <= player.GetMaxCarryWeight();
        }

        private static ItemDrop.ItemData WornOfKind(Player player, int slot)
        {
            switch (slot)
            {
                case 0: return player.m_helmetItem;
                case 1: return player.m_chestItem;
                case 2: return player.m_legItem;
                case 3: return player.m_shoulderItem;
                case 4: return player.m_utilityItem;
                case 5: return player.m_trinketItem;
                default: return null;
            }
        }
    }
}
