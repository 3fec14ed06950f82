using System;
using BepInEx.Configuration;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DraggableUI.Patches
{
    /// Registers the HUD's pieces, the clocks and the extra slot bars once the game's HUD is set up.
    [HarmonyLib.HarmonyPatch(typeof(Hud), "Awake")]
    static class Hud_Awake_Patch
    {
        // Runs after every other Awake patch, so the children it reads are the ones the mods set up.
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.Last)]
        static void Postfix(Hud __instance)
        {
            // The order matters only in that the game HUD pieces are registered first, then the
            // mod's own pieces and finally other mods' pieces.
            ElementCatalog.RegisterHud(__instance);
            Clocks.Register(__instance);
            ExtraSlotBars.Register(__instance);
            ElementCatalog.RegisterModHud(__instance, false);
        }
    }
}
