// Stand-in for the BetterArchery mod: its plugin (config [Quiver], quiver item prefabs, its own Harmony) and the quiver
// bar ("QuiverHotkeyBar" with its "Slots") that it builds beside the game's hotkey bar when the HUD is built.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BetterArchery
{
    [BepInPlugin(Guid, "BetterArchery", "1.0.0")]
    public class BetterArcheryPlugin : BaseUnityPlugin
    {
        public const string Guid = "ishid4.mods.betterarchery";

        /// <summary>The quiver item prefabs by name; filled only while the quiver is enabled.</summary>
        public static Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        internal static ConfigEntry<bool> EnableQuiver;
        internal static ConfigEntry<bool> EnableQuiverHud;
        internal static ManualLogSource Log;
        private Harmony harmony;

        private void Awake()
        {
            Log = Logger;
            EnableQuiver = Config.Bind("Quiver", "Enable Quiver", true, "Adds the quiver, an item with slots of its own for arrows.");
            EnableQuiverHud = Config.Bind("Quiver", "Enable Quiver Hud", true, "Shows the quiver's slots on the HUD beside the hotkey bar.");
            Prefabs.Clear();
            if (EnableQuiver.Value)
            {
                // Kept inactive, as a prefab is, until the game spawns a copy.
                var quiver = new GameObject("BetterArchery_Quiver");
                quiver.SetActive(false);
                quiver.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "Quiver";
                Prefabs[quiver.name] = quiver;
            }
            harmony = new Harmony(Guid);
            harmony.PatchAll(typeof(BetterArcheryPlugin).Assembly);
            Log.LogInfo("BetterArchery loaded; quiver " + (EnableQuiver.Value ? "on" : "off") + ", " + Prefabs.Count + " quiver prefab(s)");
        }

        private void OnDestroy()
        {
            harmony?.UnpatchAll(Guid);
        }
    }

    /// Builds the quiver bar as a child of the game's hotkey bar, to its right, when the HUD is built.
    [HarmonyPatch(typeof(Hud), "Awake")]
    static class Hud_Awake_Patch
    {
        private const int SlotCount = 2;

        static void Postfix(Hud __instance)
        {
            if (!BetterArcheryPlugin.EnableQuiver.Value || !BetterArcheryPlugin.EnableQuiverHud.Value) return;
            HotkeyBar hotkeys = __instance.GetComponentInChildren<HotkeyBar>(true);
            if (hotkeys == null)
            {
                BetterArcheryPlugin.Log.LogWarning("No hotkey bar in the HUD; the quiver bar is not built");
                return;
            }
            float space = hotkeys.m_elementSpace;
            RectTransform bar = NewRect("QuiverHotkeyBar", hotkeys.transform);
            bar.anchorMin = bar.anchorMax = new Vector2(1f, 1f);
            bar.pivot = new Vector2(0f, 1f);
            bar.anchoredPosition = new Vector2(space - ItemsUi.SlotSize, 0f);
            bar.sizeDelta = new Vector2(SlotCount * space, ItemsUi.SlotSize);
            RectTransform slots = NewRect("Slots", bar);
            slots.anchorMin = Vector2.zero;
            slots.anchorMax = Vector2.one;
            slots.offsetMin = slots.offsetMax = Vector2.zero;
            for (int n = 0; n < SlotCount; n++)
            {
                RectTransform slot = NewRect("Slot" + (n + 1), slots);
                slot.anchorMin = slot.anchorMax = slot.pivot = new Vector2(0f, 1f);
                slot.anchoredPosition = new Vector2(n * space, 0f);
                slot.sizeDelta = new Vector2(ItemsUi.SlotSize, ItemsUi.SlotSize);
                slot.gameObject.AddComponent<Image>().color = ItemsUi.SlotColor;
            }
        }

        private static RectTransform NewRect(string name, Transform parent)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            return rect;
        }
    }
}
