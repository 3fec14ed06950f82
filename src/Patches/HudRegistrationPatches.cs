/*
 * Harmony postfixes tie UI placement to the game's own UI lifecycle. After each listed game
 * component wakes or starts, its instance is registered with ElementCatalog. The inventory is also
 * registered with ExtraSlotPanels. When the HUD is destroyed, all of this state is torn down.
 * After each ship HUD update, the ship controls element is moved back to where the player placed
 * it, or it follows the game's own movement.
 */
using HarmonyLib;
using UnityEngine;

namespace DraggableUI.Patches
{
    [HarmonyPatch(typeof(Hud), "OnDestroy")]
    internal static class Hud_OnDestroy_Patch
    {
        private static void Postfix()
        {
            // The element registry is cleared only after edit mode, preview clones, clocks and
            // extra-slot helpers have been reset.
            EditMode.Exit(true);
            PreviewClone.ClearAll();
            Clocks.Forget();
            ExtraSlotBars.Forget();
            ExtraSlotPanels.Forget();
            ElementRegistry.Clear();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    internal static class InventoryGui_Awake_Patch
    {
        private static void Postfix(InventoryGui __instance)
        {
            ElementCatalog.RegisterInventory(__instance);
            ExtraSlotPanels.Register(__instance);
        }
    }

    [HarmonyPatch(typeof(StoreGui), "Awake")]
    internal static class StoreGui_Awake_Patch
    {
        private static void Postfix(StoreGui __instance)
        {
            ElementCatalog.RegisterTrader(__instance);
        }
    }

    [HarmonyPatch(typeof(Minimap), "Awake")]
    internal static class Minimap_Awake_Patch
    {
        private static void Postfix(Minimap __instance)
        {
            ElementCatalog.RegisterMinimap(__instance);
        }
    }

    [HarmonyPatch(typeof(MessageHud), "Awake")]
    internal static class MessageHud_Awake_Patch
    {
        private static void Postfix(MessageHud __instance)
        {
            ElementCatalog.RegisterMessages(__instance);
        }
    }

    [HarmonyPatch(typeof(Chat), "Awake")]
    internal static class Chat_Awake_Patch
    {
        private static void Postfix(Chat __instance)
        {
            ElementCatalog.RegisterChat(__instance);
        }
    }

    [HarmonyPatch(typeof(ConnectPanel), "Start")]
    internal static class ConnectPanel_Start_Patch
    {
        private static void Postfix(ConnectPanel __instance)
        {
            ElementCatalog.RegisterConnectPanel(__instance);
        }
    }

    [HarmonyPatch(typeof(KeyHints), "Awake")]
    internal static class KeyHints_Awake_Patch
    {
        private static void Postfix(KeyHints __instance)
        {
            ElementCatalog.RegisterKeyHints(__instance);
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateShipHud")]
    internal static class Hud_UpdateShipHud_Patch
    {
        private static void Postfix(Hud __instance)
        {
            // Nothing is done if the element is unregistered, has no root, or the ship controls
            // are hidden.
            UiElement element = ElementRegistry.Find("ShipControls");
            if (element == null || element.Root == null || __instance.m_shipControlsRoot == null || !__instance.m_shipControlsRoot.activeInHierarchy)
            {
                return;
            }

            Vector2 position = element.Root.anchoredPosition;
            // The threshold compares squared lengths, so it means a distance of 0.01. A shift from
            // (0,0) to (0,0.005) gives 0.000025 and is not counted as a move by the game.
            bool movedByGame = (position - element.LastAppliedPosition).sqrMagnitude >= 0.0001f;

            // When the controls should not follow the helm, the game's movement is ignored. Its
            // first observed position is adopted as the default, and the element is pinned to its
            // current placement.
            if (!Plugin.ShipControlsFollowHelm.Value)
            {
                if (!element.DefaultAdopted && movedByGame)
                {
                    element.AdoptDefaultPosition(position);
                }
                element.GameOffset = Vector2.zero;
                Vector2 target = element.Current.Position;
                // The position is only written when it differs from the target, so unchanged
                // frames cause no writes.
                if ((position - target).sqrMagnitude >= 0.0001f)
                {
                    element.Root.anchoredPosition = target;
                    element.LastAppliedPosition = target;
                }
                return;
            }

            bool customPlaced = element.HasCustomPlacement;
            // A custom placement that the game has not moved since the last write is left alone.
            if (customPlaced && !movedByGame)
            {
                return;
            }

            // The offset records how far the game moved the controls from their default. With a
            // default of (100,50) and a game position of (120,50), the offset is (20,0), and a
            // custom placement at (300,200) becomes (320,200).
            element.GameOffset = position - element.Default.Position;
            // Without a custom placement, the game's own position stays and only the offset is
            // recorded.
            if (customPlaced)
            {
                element.Root.anchoredPosition = element.Current.Position + element.GameOffset;
                element.LastAppliedPosition = element.Root.anchoredPosition;
            }
        }
    }
}
