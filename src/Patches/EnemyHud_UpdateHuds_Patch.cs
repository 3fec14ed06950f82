using HarmonyLib;
using UnityEngine;

namespace DraggableUI.Patches
{
    /// Adjusts the creature and boss health bars after the game updates them in EnemyHud.UpdateHuds.
    [HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
    static class EnemyHud_UpdateHuds_Patch
    {
        /// <summary>
        /// Runs after the game's update each time, so the bar changes are applied on top of what
        /// the game just wrote.
        /// </summary>
        static void Postfix(EnemyHud __instance)
        {
            EnemyBars.AfterUpdateHuds(__instance);
        }
    }
}
