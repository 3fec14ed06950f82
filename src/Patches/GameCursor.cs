using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI.Patches
{
    /// Frees the cursor while edit mode is on, so the boxes can be reached.
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    static class GameCamera_UpdateMouseCapture_Patch
    {
        /// <summary>
        /// Returning false skips the game's own capture, which would otherwise lock and hide the
        /// cursor again every frame.
        /// </summary>
        static bool Prefix()
        {
            if (!EditMode.Active)
            {
                return true;
            }
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "TakeInput")]
    static class Player_TakeInput_Patch
    {
        /// <summary>
        /// While editing, the player and controller ignore movement and actions, so dragging boxes
        /// does not also move the character.
        /// </summary>
        static void Postfix(ref bool __result)
        {
            if (EditMode.Active)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(PlayerController), "TakeInput", new Type[] { typeof(bool) })]
    static class PlayerController_TakeInput_Patch
    {
        static void Postfix(ref bool __result)
        {
            if (EditMode.Active)
            {
                __result = false;
            }
        }
    }

    /// Esc normally opens the pause menu; in edit mode it finishes editing first, so the pause menu
    /// stays closed until another Esc.
    [HarmonyPatch(typeof(Menu), "Show")]
    static class Menu_Show_Patch
    {
        static bool Prefix()
        {
            if (!EditMode.Active)
            {
                return true;
            }
            // First Esc closes the panel that is open, if any; the next one ends edit mode.
            if (!LayoutPanel.CloseOpenPart())
            {
                EditMode.Exit(false);
            }
            return false;
        }
    }

    /// Mouse wheel changes player selection and camera zoom; while a piece is being scaled those
    /// actions should not fire as well.
    [HarmonyPatch(typeof(ZInput), "GetMouseScrollWheel")]
    static class ZInput_GetMouseScrollWheel_Patch
    {
        /// <summary>
        /// The wheel reads as zero in edit mode unless the mod is reading it itself (ReadingWheel),
        /// so the game's selection and zoom do not react to scaling.
        /// </summary>
        static bool Prefix(ref float __result)
        {
            if (!EditMode.Active || EditMode.ReadingWheel)
            {
                return true;
            }
            __result = 0f;
            return false;
        }
    }

    /// Item actions and hotkeys would fire while typing into the layout panel.
    [HarmonyPatch]
    static class ZInput_KeyReads_Patch
    {
        /// <summary>
        /// Both overloads families are covered, named buttons and raw key codes, so no read path
        /// slips through while typing.
        /// </summary>
        static System.Collections.Generic.IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(ZInput), "GetButtonDown", new Type[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), "GetButton", new Type[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), "GetButtonUp", new Type[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), "GetKeyDown", new Type[] { typeof(KeyCode), typeof(bool) });
            yield return AccessTools.Method(typeof(ZInput), "GetKey", new Type[] { typeof(KeyCode), typeof(bool) });
            yield return AccessTools.Method(typeof(ZInput), "GetKeyUp", new Type[] { typeof(KeyCode), typeof(bool) });
        }

        /// <summary>
        /// Every key and button read reports "not pressed" only while the layout panel has text
        /// focus.
        /// </summary>
        static bool Prefix(ref bool __result)
        {
            if (!LayoutPanel.IsTyping)
            {
                return true;
            }
            __result = false;
            return false;
        }
    }
}
