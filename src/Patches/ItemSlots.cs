using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI.Patches
{
    /// Support shared by every bar's own UI-writing patch: the game has just laid the bar out at
    /// its own position, which is kept as the new default position, the game's own sliding is
    /// added on top of the custom position, and the bar is kept open while edit mode is on.
    internal static class BarSupport
    {
        public static void AfterGameWrite(Hud hud, string key, RectTransform root, Animator animator, bool gameWrote)
        {
            UiElement element = ElementRegistry.Find(key);
            // Positions are only adopted when the game actually wrote the bar and both the element
            // and the root exist.
            if (gameWrote && element != null && element.Root != null && root != null)
            {
                // While the build or ship HUD is up, the game's position is not taken as the base.
                bool alternativeUiUp = (hud.m_buildHud != null && hud.m_buildHud.activeSelf)
                    || (hud.m_shipHudRoot != null && hud.m_shipHudRoot.activeSelf);
                Vector2 written = root.anchoredPosition;
                if (!alternativeUiUp)
                {
                    // Remembered only while the game has its own full HUD, so the state that still
                    // looks like the game's unmodded one is what gets remembered.
                    element.BaseWrite = written;
                    if (!element.DefaultAdopted)
                    {
                        element.AdoptDefaultPosition(written);
                    }
                }
                // The game's own movement since its last write, and the custom position carried over.
                element.GameOffset = written - element.BaseWrite;
                if (element.HasCustomPlacement)
                {
                    root.anchoredPosition = element.Current.Position + element.GameOffset;
                    // Recorded so the applied position can be told apart from later writes.
                    element.LastAppliedPosition = root.anchoredPosition;
                }
            }
            // Keeps the bar shown in edit mode even when the game would fade it.
            if (EditMode.Active && animator != null)
            {
                animator.SetBool("Visible", true);
            }
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateStamina")]
    static class Hud_UpdateStamina_Patch
    {
        static void Postfix(Hud __instance)
        {
            BarSupport.AfterGameWrite(__instance, "StaminaBar", __instance.m_staminaBar2Root,
                __instance.m_staminaAnimator, true);
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateEitr")]
    static class Hud_UpdateEitr_Patch
    {
        static void Postfix(Hud __instance)
        {
            BarSupport.AfterGameWrite(__instance, "EitrBar", __instance.m_eitrBarRoot,
                __instance.m_eitrAnimator, true);
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateAdrenaline")]
    static class Hud_UpdateAdrenaline_Patch
    {
        // The bar counts as written only while the player has adrenaline.
        static void Postfix(Hud __instance, Player player)
        {
            // Without adrenaline the game's position is not taken as a write, so an idle bar's
            // position is never adopted.
            bool gameWrote = player != null && player.GetAdrenaline() > 0f;
            BarSupport.AfterGameWrite(__instance, "AdrenalineBar", __instance.m_adrenalineBarRoot,
                __instance.m_adrenalineAnimator, gameWrote);
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateStagger")]
    static class Hud_UpdateStagger_Patch
    {
        static void Postfix(Hud __instance)
        {
            if (EditMode.Active && __instance.m_staggerAnimator != null)
            {
                __instance.m_staggerAnimator.SetBool("Visible", true);
            }
        }
    }

    /// Quality stars on the whole inventory panel (the player grid and the open container grid both
    /// draw through InventoryGrid.UpdateGui) and the durability colour bands.
    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    static class InventoryGrid_UpdateGui_Patch
    {
        // Runs after the other postfixes on this method.
        [HarmonyPriority(Priority.Last)]
        static void Postfix(InventoryGrid __instance)
        {
            ItemSlots.AfterGridUpdate(__instance);
        }
    }

    /// Quality stars on the hotkey bar's slots.
    [HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
    static class HotkeyBar_UpdateIcons_Patch
    {
        // Runs after the other postfixes on this method.
        [HarmonyPriority(Priority.Last)]
        static void Postfix(HotkeyBar __instance, Player player)
        {
            ItemSlots.AfterHotkeyBarUpdate(__instance, player);
        }
    }
}
