// A short example mod: builds one HUD piece of its own when the HUD is built and hands it to
// DraggableUI through the copy-in shim (src/YourMod/DraggableUIShim.cs), with no reference to it,
// and asks for an extra slot's kind once the local player's inventory is sized.
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YourMod;

namespace ExampleHost
{
    [BepInPlugin(Guid, "ExampleMod", "1.0.0")]
    public class ExampleMod : BaseUnityPlugin
    {
        public const string Guid = "example.mod";
        public const string PieceKey = "Compass";
        private static ManualLogSource log;
        private readonly Harmony harmony = new Harmony(Guid);

        private void Awake()
        {
            log = Logger;
            harmony.Patch(AccessTools.Method(typeof(Hud), "Awake"), postfix: new HarmonyMethod(typeof(ExampleMod), nameof(BuildPiece)));
            harmony.Patch(AccessTools.Method(typeof(Player), "SetInventorySize"), postfix: new HarmonyMethod(typeof(ExampleMod), nameof(AskSlot)));
            bool listening = DraggableUIShim.AddPlacementListener(key => log.LogInfo("placement applied: " + key
                + (key == Guid + ":" + PieceKey ? "; " + Placement() : "")));
            log.LogInfo("listening for placements: " + listening);
        }

        private void OnDestroy() => harmony.UnpatchAll(Guid);

        private static string Placement() => DraggableUIShim.TryGetPlacement(Guid, PieceKey, out Vector2 position, out float scale)
            ? "placement " + position + " x" + scale : "no placement";

        private static void BuildPiece(Hud __instance)
        {
            var go = new GameObject("ExampleCompass", typeof(RectTransform), typeof(Image));
            var root = (RectTransform)go.transform;
            root.SetParent(__instance.m_rootObject.transform, false);
            root.anchorMin = root.anchorMax = new Vector2(0.5f, 1f);
            root.sizeDelta = new Vector2(160f, 40f);
            root.anchoredPosition = new Vector2(0f, -240f);
            var label = new GameObject("Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(root, false);
            label.rectTransform.sizeDelta = root.sizeDelta;
            label.text = "N";
            bool registered = DraggableUIShim.RegisterHudPiece(Guid, PieceKey, "Example compass", root);
            log.LogInfo("registered: " + registered + "; " + Placement());
        }

        // The slot kinds mean something once the game has sized the local player's inventory.
        private static void AskSlot(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            log.LogInfo("extra slots active: " + DraggableUIShim.ExtraSlotsActive
                + "; extra slot at (0, 4): " + (DraggableUIShim.ExtraSlotKindAt(0, 4) ?? "none"));
        }
    }
}
