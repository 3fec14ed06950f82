// Stand-in for the BetterArchery mod: its grave check, which after a grave pickup moves the player's items lying
// below the game's inventory rows (where its quiver keeps its slots) into free cells of the grid.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace BetterArchery
{
    public static class Tombstone
    {
        [HarmonyPatch(typeof(TombStone), nameof(TombStone.OnTakeAllSuccess))]
        public static class TombStone_OnTakeAllSuccess_Patch
        {
            /// <summary>The rows of the grid the game shows (the player's inventory is sized with 4 rows at spawn).</summary>
            private const int GameRows = 4;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void Postfix()
            {
                Player player = Player.m_localPlayer;
                if (player == null) return;
                Inventory inventory = player.GetInventory();
                int moved = 0;
                foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(inventory.GetAllItems()))
                {
                    if (item.m_gridPos.y < GameRows) continue;
                    Vector2i free = FreeGridCell(inventory);
                    if (free.x < 0) break;
                    item.m_gridPos = free;
                    moved++;
                }
                if (moved == 0) return;
                inventory.Changed();
                BetterArcheryPlugin.Log.LogInfo("Grave taken: " + moved + " item(s) from below the inventory grid moved into it");
            }

            private static Vector2i FreeGridCell(Inventory inventory)
            {
                for (int y = 0; y < GameRows && y < inventory.GetHeight(); y++)
                {
                    for (int x = 0; x < inventory.GetWidth(); x++)
                    {
                        if (inventory.GetItemAt(x, y) == null) return new Vector2i(x, y);
                    }
                }
                return new Vector2i(-1, -1);
            }
        }
    }
}
