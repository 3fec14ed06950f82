using System;
using HarmonyLib;
using UnityEngine;

namespace DraggableUI.Patches
{
    /// Attaches the extra slots' storage to the player the moment the game makes them the local player.
    [HarmonyPatch(typeof(Player), "SetLocalPlayer")]
    static class Player_SetLocalPlayer_Patch
    {
        static void Postfix(Player __instance)
        {
            ExtraSlots.OnLocalPlayer(__instance);
        }
    }

    /// Remembers the base row count when the game sizes the local player's inventory, and makes
    /// sure the extra slots' rows are still there afterwards.
    [HarmonyPatch(typeof(Player), "SetInventorySize")]
    static class Player_SetInventorySize_Patch
    {
        /// <summary>
        /// Only the local player's base row count is recorded, read before the game resizes, as the
        /// size of the visible grid.
        /// </summary>
        static void Prefix(Player __instance, int rows)
        {
            if (ExtraSlots.Active && __instance == Player.m_localPlayer)
            {
                ExtraSlots.SetBaseRows(rows);
            }
        }

        /// <summary>
        /// The game's resize could drop the hidden rows; they are added back straight after.
        /// </summary>
        static void Postfix(Player __instance)
        {
            if (ExtraSlots.Active && __instance == Player.m_localPlayer)
            {
                ExtraSlots.EnsureHeight(__instance.m_inventory);
            }
        }
    }

    /// Makes sure the extra rows exist before the game drops items that lie outside the grid.
    [HarmonyPatch(typeof(Humanoid), "DropInvalidItems")]
    static class Humanoid_DropInvalidItems_Patch
    {
        /// <summary>
        /// The rows must exist before the game checks positions, or items in the extra slots would
        /// count as outside the grid and be dropped.
        /// </summary>
        static void Prefix(Humanoid __instance)
        {
            if (ExtraSlots.Active && __instance == Player.m_localPlayer)
            {
                ExtraSlots.EnsureHeight(__instance.m_inventory);
            }
        }
    }

    /// The extra slots' cells are not offered as free space: the searches for empty cells in the
    /// local inventory only see the visible grid.
    [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
    static class Inventory_FindEmptySlot_Patch
    {
        /// <summary>
        /// Replaces the game's search outright for the local inventory, so a hidden cell is never
        /// returned as free.
        /// </summary>
        static bool Prefix(Inventory __instance, bool topFirst, ref Vector2i __result)
        {
            if (!ExtraSlots.IsLocal(__instance))
            {
                return true;
            }
            __result = ExtraSlots.FindVisibleEmpty(__instance, topFirst);
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), "GetEmptySlots")]
    static class Inventory_GetEmptySlots_Patch
    {
        static void Postfix(Inventory __instance, ref int __result)
        {
            if (ExtraSlots.IsLocal(__instance))
            {
                __result = ExtraSlots.VisibleEmptyCount(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), "HaveEmptySlot")]
    static class Inventory_HaveEmptySlot_Patch
    {
        static void Postfix(Inventory __instance, ref bool __result)
        {
            if (ExtraSlots.IsLocal(__instance))
            {
                __result = ExtraSlots.VisibleEmptyCount(__instance) > 0;
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), "CanAddItem", new Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
    static class Inventory_CanAddItem_Patch
    {
        static void Postfix(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
        {
            if (!ExtraSlots.IsLocal(__instance) || item == null)
            {
                return;
            }
            // A zero or negative stack means the whole stack of the item.
            if (stack <= 0)
            {
                stack = item.m_stack;
            }
            // Room is the free space in partial stacks plus a full stack per visible empty cell:
            // with 20 spare in stacks, 2 empty cells and a max stack of 50, room is 120.
            int room = __instance.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel)
                + ExtraSlots.VisibleEmptyCount(__instance) * item.m_shared.m_maxStackSize;
            __result = room >= stack;
        }
    }

    /// How full the local inventory is counts only the visible grid.
    [HarmonyPatch(typeof(Inventory), "SlotsUsedPercentage")]
    static class Inventory_SlotsUsedPercentage_Patch
    {
        static void Postfix(Inventory __instance, ref float __result)
        {
            if (ExtraSlots.IsLocal(__instance))
            {
                // Rows are capped by the real height, so a grid shorter than BaseRows still gives
                // the right count; with no base slots the result is 0 rather than a division by
                // zero.
                int baseSlots = Mathf.Min(ExtraSlots.BaseRows, __instance.GetHeight()) * __instance.GetWidth();
                __result = baseSlots > 0
                    ? (baseSlots - ExtraSlots.VisibleEmptyCount(__instance)) / (float)baseSlots * 100f
                    : 0f;
            }
        }
    }

    /// Notes whether a StackAll takes its items from the local inventory.
    [HarmonyPatch(typeof(Inventory), "StackAll")]
    static class Inventory_StackAll_Patch
    {
        public static bool FromLocal;

        /// <summary>
        /// The flag is read by the AddItem prefix while StackAll runs.
        /// </summary>
        static void Prefix(Inventory fromInventory)
        {
            FromLocal = ExtraSlots.IsLocal(fromInventory);
        }

        /// <summary>
        /// A finalizer runs even when StackAll throws, so the flag never stays set past this call.
        /// </summary>
        static void Finalizer()
        {
            FromLocal = false;
        }
    }

    /// While a StackAll from the local inventory runs, items in the extra slots' hidden cells are
    /// not added elsewhere.
    [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(ItemDrop.ItemData) })]
    static class Inventory_AddItem_Patch
    {
        static bool Prefix(ItemDrop.ItemData item, ref bool __result)
        {
            // Returning false reports the item as not added, so it stays in its hidden cell.
            if (Inventory_StackAll_Patch.FromLocal && item != null && ExtraSlots.IsHiddenCell(item.m_gridPos))
            {
                __result = false;
                return false;
            }
            return true;
        }
    }

    /// A grave whose items do not fit by the game's count may still fit with the extra slots.
    [HarmonyPatch(typeof(TombStone), "EasyFitInInventory")]
    static class TombStone_EasyFitInInventory_Patch
    {
        static void Postfix(TombStone __instance, Player player, ref bool __result)
        {
            // Only a negative answer from the game is reconsidered; a positive one stands.
            if (!__result && ExtraSlots.Active && __instance.m_container != null)
            {
                __result = ExtraSlotGrave.Fits(player, __instance.m_container.GetInventory());
            }
        }
    }

    /// Tells the extra slots when the player's own grave has been emptied.
    [HarmonyPatch(typeof(TombStone), "OnTakeAllSuccess")]
    static class TombStone_OnTakeAllSuccess_Patch
    {
        static void Postfix(TombStone __instance)
        {
            // Only the local player's own grave counts.
            if (__instance.IsOwner())
            {
                ExtraSlotGrave.OnOwnGraveTaken(Player.m_localPlayer);
            }
        }
    }

    /// The same for the take-all button on the player's own grave.
    [HarmonyPatch(typeof(InventoryGui), "OnTakeAll")]
    static class InventoryGui_OnTakeAll_Patch
    {
        static void Postfix(InventoryGui __instance)
        {
            Container container = __instance.m_currentContainer;
            if (container == null)
            {
                return;
            }
            TombStone grave = container.GetComponent<TombStone>();
            if (grave != null && grave.IsOwner())
            {
                ExtraSlotGrave.OnOwnGraveTaken(Player.m_localPlayer);
            }
        }
    }

    /// Skips a hotbar use whose key the extra slots claim.
    [HarmonyPatch(typeof(Player), "UseHotbarItem")]
    static class Player_UseHotbarItem_Patch
    {
        static bool Prefix(int index)
        {
            // Returning false skips the game's hotbar use for that index.
            return !ExtraSlots.ClaimsHotbarKey(index);
        }
    }

    // Updates the extra slot panels after the game updates a grid.
    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    static class InventoryGrid_UpdateGui_SlotPanels_Patch
    {
        static void Postfix(InventoryGrid __instance)
        {
            ExtraSlotPanels.OnGridUpdated(__instance);
        }
    }

    // Lets the extra slots handle a selection or drop first.
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    static class InventoryGui_OnSelectedItem_Patch
    {
        static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
        {
            // Before decides whether the game's own handling runs; After always follows, whether
            // or not it did.
            return ExtraSlotDrops.Before(__instance, grid, item, pos);
        }

        static void Postfix()
        {
            ExtraSlotDrops.After();
        }
    }
}
