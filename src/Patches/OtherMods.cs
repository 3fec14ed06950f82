using BepInEx.Configuration;
using HarmonyLib;

namespace DraggableUI.Patches
{
    /// Prefix for BetterArchery's grave check: it is skipped while the extra slots are on.
    static class BetterArchery_GraveCheck_Guard
    {
        static bool Prefix()
        {
            // False skips BetterArchery's check whenever the extra slots are on.
            return !ExtraSlots.Active;
        }
    }

    /// Lets other mods' config files be adjusted around a save and restored afterwards.
    [HarmonyPatch(typeof(ConfigFile), "Save")]
    static class ConfigFile_Save_Patch
    {
        /// <summary>
        /// __state passes on whether BeforeSave changed anything, so the restore runs only after a
        /// real change.
        /// </summary>
        static void Prefix(ConfigFile __instance, out bool __state)
        {
            __state = OtherMods.BeforeSave(__instance);
        }

        static void Postfix(bool __state)
        {
            if (__state)
            {
                OtherMods.AfterSave();
            }
        }
    }
}
