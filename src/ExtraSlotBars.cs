/*
 * Shows the player's arrow, consumable and food cells as three extra rows of hotbar cells beneath
 * the vanilla hotkey bar. Register builds each row by cloning the hotbar's element prefab under
 * the HUD root. It places the rows one element height below the hotbar's default position and
 * hands each to ElementCatalog. Tick then reads the inventory cell behind every slot through the
 * ExtraSlots cell functions and updates the slot's icon, count and equipped marker. Register
 * clears old references through Forget first, so Tick and RefreshLabels only ever touch bars from
 * the latest successful Register.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI
{
    // Copies of the vanilla hotkey bar, one for arrows, one for consumables and one for food,
    // placed side by side under it with its element size, scale and anchor. The vanilla bar
    // itself is left alone. Each bar is registered under its own key so it can be moved and
    // reset like every other element.
    internal static class ExtraSlotBars
    {
        public const string ArrowKey = "ArrowBar";
        public const string ConsumableKey = "ConsumableBar";
        public const string FoodKey = "FoodBar";

        /// <summary>
        /// Holds the parts found inside one cloned element and the values last shown in it.
        /// LastStack starts at -1, meaning nothing is shown, which matches the hidden state Build
        /// leaves the element in. An empty cell on the first Refresh therefore changes nothing.
        /// </summary>
        private sealed class Slot
        {
            public Image Icon;
            public TMP_Text Amount;
            public GameObject Equipped;

            public Sprite LastIcon;
            public int LastStack = -1;
            public int LastMaxStack;
            public bool LastEquipped;
        }

        /// <summary>
        /// Slots[i] belongs to Root's i-th child, because Build adds exactly one child per slot in
        /// order; RefreshLabels relies on that to find labels by child index.
        /// </summary>
        private sealed class Bar
        {
            public RectTransform Root;
            public Slot[] Slots;
        }

        /// <summary>
        /// Gap is the horizontal room between neighbouring bars and RowGap the vertical room
        /// between the hotbar and the new row, both in anchored-position units.
        /// </summary>
        private const float Gap = 20f;
        private const float RowGap = 8f;

        private static Bar arrows;
        private static Bar consumables;
        private static Bar food;
        /// <summary>
        /// Keeps the missing-prefab warning to one log line, although Register runs again for every
        /// new HUD.
        /// </summary>
        private static bool notedMissingPrefab;

        public static void Register(Hud hud)
        {
            // Clearing first means any early return below leaves Tick and RefreshLabels with no
            // bars to update.
            Forget();
            if (!ExtraSlots.Active || !Plugin.ExtraSlotHudBars.Value || hud == null) return;

            HotkeyBar original = ElementCatalog.FindHotkeyBarComponent(hud);
            RectTransform hudRoot = hud.m_rootObject != null ? hud.m_rootObject.transform as RectTransform : null;
            if (original == null || original.m_elementPrefab == null || hudRoot == null)
            {
                if (!notedMissingPrefab)
                {
                    notedMissingPrefab = true;
                    Plugin.Log.LogWarning("Extra slots: the hotkey bar or its element prefab was not found in this game version; the HUD bars are skipped");
                }
                return;
            }

            RectTransform anchor = original.transform as RectTransform;
            UiElement catalogued = ElementRegistry.Find(ElementCatalog.HotkeyBarKey);
            // The catalogued default position and scale are used rather than the hotbar's live
            // ones, so the rows start under the hotbar's home spot even if it has been dragged;
            // the live values are the fallback when the hotbar is not catalogued.
            Vector2 basePosition = catalogued != null ? catalogued.Default.Position : anchor.anchoredPosition;
            Vector3 scale = catalogued != null ? catalogued.ScaleVector(catalogued.DefaultScale) : anchor.localScale;

            float space = original.m_elementSpace;
            // Each bar gets three element widths of horizontal room. For example, with
            // m_elementSpace 70 the bar width is 210, so consumables start 230 to the right of
            // arrows and food 460.
            float barWidth = 3f * space;
            // The row height comes from the prefab's own height when it is positive, otherwise
            // from the element spacing. A 70-high prefab gives a drop of (0, -78).
            float elementHeight = original.m_elementPrefab.transform is RectTransform sample && sample.sizeDelta.y > 0f ? sample.sizeDelta.y : space;
            Vector2 drop = new Vector2(0f, -(elementHeight + RowGap));

            arrows = Build(hudRoot, anchor, original, "DraggableUI_ArrowBar", basePosition + drop, scale, ExtraSlots.ArrowSlotCount, ExtraSlots.ArrowKeys);
            consumables = Build(hudRoot, anchor, original, "DraggableUI_ConsumableBar", basePosition + drop + new Vector2(barWidth + Gap, 0f), scale, ExtraSlots.ConsumableSlotCount, ExtraSlots.ConsumableKeys);
            food = Build(hudRoot, anchor, original, "DraggableUI_FoodBar", basePosition + drop + new Vector2(2f * (barWidth + Gap), 0f), scale, ExtraSlots.FoodSlotCount, ExtraSlots.FoodKeys);

            // A bar the catalog refuses comes back null, and Refresh and RefreshLabels skip null
            // bars.
            arrows = Register(ArrowKey, "Arrow bar", arrows);
            consumables = Register(ConsumableKey, "Consumable bar", consumables);
            food = Register(FoodKey, "Food bar", food);
        }

        private static Bar Register(string key, string label, Bar bar)
        {
            // On a null result from ElementCatalog.Add, the freshly built object is destroyed, so
            // no bar that cannot be moved or reset stays on the HUD.
            if (ElementCatalog.Add(key, label, ElementKind.Hud, bar.Root) != null) return bar;

            Object.Destroy(bar.Root.gameObject);
            return null;
        }

        /// <summary>
        /// Only drops the references; the GameObjects themselves are left to their parent's
        /// lifetime.
        /// </summary>
        public static void Forget()
        {
            arrows = null;
            consumables = null;
            food = null;
        }

        /// <summary>
        /// keys must hold at least count entries, since keys[i] is read for every slot.
        /// </summary>
        private static Bar Build(RectTransform hudRoot, RectTransform hotbar, HotkeyBar hotkeyBar, string name, Vector2 position, Vector3 scale, int count, ShortcutKeys[] keys)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(hudRoot, false);
            // Right behind the vanilla bar in drawing order.
            go.transform.SetSiblingIndex(hotbar.GetSiblingIndex() + 1);

            RectTransform root = go.transform as RectTransform;
            root.anchorMin = hotbar.anchorMin;
            root.anchorMax = hotbar.anchorMax;
            root.pivot = hotbar.pivot;
            root.anchoredPosition = position;
            // The width covers count elements. For example, 4 slots at spacing 70 give 280. The
            // height is copied from the hotbar.
            root.sizeDelta = new Vector2(count * hotkeyBar.m_elementSpace, hotbar.sizeDelta.y);
            root.localScale = scale;

            Bar bar = new Bar { Root = root, Slots = new Slot[count] };
            for (int i = 0; i < count; i++)
            {
                GameObject element = Object.Instantiate(hotkeyBar.m_elementPrefab, root);
                element.name = "Slot" + (i + 1);
                element.SetActive(true);
                // Slots run left to right at spacing intervals: slot index 2 sits at x = 140 when
                // the spacing is 70.
                element.transform.localPosition = new Vector3(i * hotkeyBar.m_elementSpace, 0f, 0f);

                Slot slot = new Slot
                {
                    Icon = Find<Image>(element, "icon"),
                    Amount = Find<TMP_Text>(element, "amount"),
                    Equipped = FindObject(element, "equiped")
                };
                // Children are looked up by name; a missing child gives null and is silently
                // skipped. The hotbar-only markers are hidden, and the slot starts empty to match
                // its initial cache.
                SetActive(FindObject(element, "queued"), false);
                SetActive(FindObject(element, "selected"), false);
                SetActive(FindObject(element, "durability"), false);
                SetActive(slot.Equipped, false);
                if (slot.Icon != null) slot.Icon.enabled = false;
                if (slot.Amount != null) slot.Amount.gameObject.SetActive(false);

                TMP_Text label = SlotLabel.Find(element);
                // The label shows the slot's shortcut key description.
                if (label != null) SlotLabel.Style(label, hotkeyBar.m_elementSpace, keys[i].Describe());
                bar.Slots[i] = slot;
            }
            return bar;
        }

        // Poll the hidden cells, like the HUD hotbar polls the visible ones.
        public static void Tick()
        {
            // Nothing is polled until a local player with an inventory exists.
            Player player = Player.m_localPlayer;
            if (player == null || player.m_inventory == null) return;

            Inventory inventory = player.m_inventory;
            Refresh(arrows, inventory, ExtraSlots.ArrowCell);
            Refresh(consumables, inventory, ExtraSlots.ConsumableCell);
            Refresh(food, inventory, ExtraSlots.FoodCell);
        }

        /// <summary>
        /// cellOf maps a slot index to its grid cell in the inventory, so each bar reads its own
        /// hidden row.
        /// </summary>
        private static void Refresh(Bar bar, Inventory inventory, System.Func<int, Vector2i> cellOf)
        {
            if (bar == null || bar.Root == null) return;
            for (int i = 0; i < bar.Slots.Length; i++)
            {
                Vector2i cell = cellOf(i);
                Refresh(bar.Slots[i], inventory.GetItemAt(cell.x, cell.y));
            }
        }

        public static void RefreshLabels()
        {
            RefreshLabels(arrows, ExtraSlots.ArrowKeys);
            RefreshLabels(consumables, ExtraSlots.ConsumableKeys);
            RefreshLabels(food, ExtraSlots.FoodKeys);
        }

        private static void RefreshLabels(Bar bar, ShortcutKeys[] keys)
        {
            if (bar == null || bar.Root == null) return;
            // Stops at the shorter of the slot and key arrays.
            for (int i = 0; i < bar.Slots.Length && i < keys.Length; i++)
            {
                // GetChild(i) finds slot i's element through the child order Build set up.
                Transform slot = bar.Root.GetChild(i);
                TMP_Text label = slot != null ? SlotLabel.Find(slot.gameObject) : null;
                if (label != null) label.text = keys[i].Describe();
            }
        }

        // Icon, stack count and the equipped marker are only touched when they change.
        private static void Refresh(Slot slot, ItemDrop.ItemData item)
        {
            if (item == null)
            {
                // Only a slot that currently shows something is cleared, so an empty cell costs
                // nothing on later ticks.
                if (slot.LastIcon != null || slot.LastStack != -1)
                {
                    slot.LastIcon = null;
                    slot.LastStack = -1;
                    slot.LastEquipped = false;
                    if (slot.Icon != null) slot.Icon.enabled = false;
                    if (slot.Amount != null) slot.Amount.gameObject.SetActive(false);
                    SetActive(slot.Equipped, false);
                }
                return;
            }

            Sprite icon = item.GetIcon();
            if (icon != slot.LastIcon && slot.Icon != null)
            {
                slot.LastIcon = icon;
                slot.Icon.sprite = icon;
                slot.Icon.enabled = true;
            }

            // Items with a maximum stack of 1 get 0, which hides the count. For example, 12 arrows
            // with a maximum of 50 show "12/50", while a single sword shows no number.
            int stack = item.m_shared.m_maxStackSize > 1 ? item.m_stack : 0;
            // The maximum is compared too, so an item with the same count but a different stack
            // limit still redraws the text.
            if ((stack != slot.LastStack || item.m_shared.m_maxStackSize != slot.LastMaxStack) && slot.Amount != null)
            {
                slot.LastStack = stack;
                slot.LastMaxStack = item.m_shared.m_maxStackSize;
                if (stack > 0)
                {
                    slot.Amount.text = stack + "/" + item.m_shared.m_maxStackSize;
                    slot.Amount.gameObject.SetActive(true);
                }
                else slot.Amount.gameObject.SetActive(false);
            }

            if (item.m_equipped != slot.LastEquipped)
            {
                slot.LastEquipped = item.m_equipped;
                SetActive(slot.Equipped, item.m_equipped);
            }
        }

        private static T Find<T>(GameObject element, string name) where T : Component
        {
            // Transform.Find with a plain name searches only the element's direct children.
            Transform child = element.transform.Find(name);
            return child != null ? child.GetComponent<T>() : null;
        }

        private static GameObject FindObject(GameObject element, string name)
        {
            Transform child = element.transform.Find(name);
            return child != null ? child.gameObject : null;
        }

        private static void SetActive(GameObject go, bool active)
        {
            // Skips SetActive when the object already has the wanted state, and ignores null
            // parts.
            if (go != null && go.activeSelf != active) go.SetActive(active);
        }
    }
}
