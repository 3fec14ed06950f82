/*
 * Puts the player grid's hidden cells into four windows of their own beside the inventory panel.
 * The windows hold equipment, arrows, consumables and food. Register sizes the windows from the
 * grid's element spacing and stacks them below each other. It also adds an inactive holder for
 * unused cells and registers every window with ElementCatalog. After each grid update,
 * OnGridUpdated trims the grid to its visible rows and reparents every later element once, into
 * its kind's window or into the holder. The placed set records what has already moved.
 * RefreshLabels empties that set so the next update places and restyles every element again.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI
{
    // Own windows for the hidden cells of the player grid instead of extra rows under it.
    // The cells themselves are the grid's own elements, moved into the windows, so dragging,
    // stacking and sorting keep working. Each window copies the inventory screen's backing
    // and is registered under a key of its own.
    internal static class ExtraSlotPanels
    {
        public const string EquipmentKey = "EquipmentPanel";
        public const string ArrowKey = "ArrowPanel";
        public const string ConsumableKey = "ConsumablePanel";
        public const string FoodKey = "FoodPanel";

        /// <summary>
        /// Padding is the inset of the cells from a window's edges, and Gap is the room between
        /// windows and beside the player panel.
        /// </summary>
        private const float Padding = 10f;
        private const float Gap = 8f;
        private const float CaptionHeight = 18f;
        private const float CaptionFontSize = 13f;
        private const int EquipmentColumns = 2;

        /// <summary>
        /// Register replaces this with the grid's own element spacing before any window is created,
        /// because CreatePanel and OnGridUpdated lay cells out with it.
        /// </summary>
        private static float space = 70f;
        private static InventoryGui gui;
        private static RectTransform equipment;
        private static RectTransform arrows;
        private static RectTransform consumables;
        private static RectTransform food;
        private static RectTransform unusedHolder;
        /// <summary>
        /// Elements already moved into a window or the holder, so each update only handles new ones
        /// instead of reparenting all of them again.
        /// </summary>
        private static readonly HashSet<InventoryElement> placed = new HashSet<InventoryElement>();

        public static void Register(InventoryGui inventoryGui)
        {
            Forget();
            if (!ExtraSlots.Active || inventoryGui == null) return;

            InventoryGrid grid = inventoryGui.m_playerGrid;
            RectTransform player = inventoryGui.m_player;
            // The windows are children of the player panel, so the whole feature is skipped
            // without it or its parent.
            if (grid == null || player == null || player.parent as RectTransform == null)
            {
                Plugin.Log.LogWarning("Extra slots: the inventory grid or panel was not found in this game version; the slot panels are skipped");
                return;
            }

            gui = inventoryGui;
            space = grid.m_elementSpace;

            // The container title's label supplies the captions' font and colour.
            TMP_Text captionModel = inventoryGui.m_containerName != null ? inventoryGui.m_containerName : inventoryGui.GetComponentInChildren<TMP_Text>(true);

            // Stacked to the right of the player panel, one window under the other.
            equipment = CreatePanel(player, "DraggableUI_EquipmentPanel", EquipmentColumns, 3, null, null);
            // Windows are anchored to the player panel's top-right corner with a top-left pivot,
            // so x = Gap leaves Gap of space to the right of the panel.
            equipment.anchoredPosition = new Vector2(Gap, 0f);

            arrows = CreatePanel(player, "DraggableUI_ArrowPanel", ExtraSlots.ArrowSlotCount, 1, HiddenSlot.CaptionFor(SlotKind.Arrow), captionModel);
            // Each window starts Gap below the one above it. With spacing 70, equipment is 3·70 +
            // 20 = 230 high, so arrows start at y = -238. Arrows are 70 + 20 + 18 = 108 high with
            // their caption, which puts consumables at -354.
            arrows.anchoredPosition = new Vector2(Gap, -(equipment.sizeDelta.y + Gap));

            consumables = CreatePanel(player, "DraggableUI_ConsumablePanel", ExtraSlots.ConsumableSlotCount, 1, HiddenSlot.CaptionFor(SlotKind.Consumable), captionModel);
            consumables.anchoredPosition = new Vector2(Gap, -(equipment.sizeDelta.y + Gap + arrows.sizeDelta.y + Gap));

            food = CreatePanel(player, "DraggableUI_FoodPanel", ExtraSlots.FoodSlotCount, 1, HiddenSlot.CaptionFor(SlotKind.Food), captionModel);
            food.anchoredPosition = new Vector2(Gap, -(equipment.sizeDelta.y + Gap + arrows.sizeDelta.y + Gap + consumables.sizeDelta.y + Gap));

            // Inactive, so elements of unused cells parked under it stay hidden.
            GameObject holder = new GameObject("DraggableUI_UnusedSlots", typeof(RectTransform));
            holder.transform.SetParent(player, false);
            holder.SetActive(false);
            unusedHolder = holder.transform as RectTransform;

            ElementCatalog.AddWindow(EquipmentKey, "Equipment slots", equipment);
            ElementCatalog.AddWindow(ArrowKey, "Arrow slots", arrows);
            ElementCatalog.AddWindow(ConsumableKey, "Consumable slots", consumables);
            ElementCatalog.AddWindow(FoodKey, "Food slots", food);
        }

        public static void Forget()
        {
            gui = null;
            equipment = null;
            arrows = null;
            consumables = null;
            food = null;
            unusedHolder = null;
            placed.Clear();
        }

        /// <summary>
        /// Visible and Unused cells have no window and get null, which OnGridUpdated treats as a
        /// cell to park.
        /// </summary>
        private static RectTransform PanelFor(SlotKind kind)
        {
            switch (kind)
            {
                case SlotKind.Equipment: return equipment;
                case SlotKind.Arrow: return arrows;
                case SlotKind.Consumable: return consumables;
                case SlotKind.Food: return food;
                default: return null;
            }
        }

        private static RectTransform CreatePanel(RectTransform player, string name, int columns, int rows, string caption, TMP_Text captionModel)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(player, false);
            // The last sibling is drawn over the player panel's other children.
            go.transform.SetAsLastSibling();

            RectTransform panel = go.transform as RectTransform;
            panel.anchorMin = new Vector2(1, 1);
            panel.anchorMax = new Vector2(1, 1);
            panel.pivot = new Vector2(0, 1);

            float captionArea = string.IsNullOrEmpty(caption) ? 0f : CaptionHeight;
            // For example, the equipment window at spacing 70 is 2·70 + 20 = 160 wide and 3·70 +
            // 20 = 230 high; a captioned row adds 18 to the height.
            panel.sizeDelta = new Vector2(columns * space + Padding * 2f, rows * space + Padding * 2f + captionArea);

            // A stretched copy of the inventory screen's Bkg matches the other inventory windows.
            Transform bkg = player.Find("Bkg");
            if (bkg != null)
            {
                // The copy takes Bkg's children along, and its rect is then stretched with zero
                // offsets to fill the window exactly.
                GameObject backing = Object.Instantiate(bkg.gameObject, panel);
                backing.name = "Bkg";
                backing.SetActive(true);
                RectTransform r = backing.transform as RectTransform;
                r.anchorMin = Vector2.zero;
                r.anchorMax = Vector2.one;
                r.offsetMin = Vector2.zero;
                r.offsetMax = Vector2.zero;
            }
            else
            {
                Plugin.Log.LogDebug(name + ": the inventory panel has no Bkg child to copy; using a plain dark background");
                // Without a Bkg the window still gets a backing, a semi-transparent black image.
                Image fallback = go.AddComponent<Image>();
                fallback.color = new Color(0f, 0f, 0f, 0.8f);
            }

            if (captionArea > 0f) AddCaption(panel, caption, captionModel);
            return panel;
        }

        // Kept inactive until its font and colour are set, so the first visible frame is the styled one.
        private static void AddCaption(RectTransform panel, string text, TMP_Text model)
        {
            if (model == null)
            {
                Plugin.Log.LogDebug(panel.name + ": the inventory screen has no text label to copy the font from; the panel gets no caption");
                return;
            }

            // A missing model gives no caption at all, but the caption area stays reserved in the
            // window size.
            GameObject go = new GameObject("Caption", typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(panel, false);
            TextMeshProUGUI label = go.AddComponent<TextMeshProUGUI>();
            label.font = model.font;
            label.fontSharedMaterial = model.fontSharedMaterial;
            label.fontSize = CaptionFontSize;
            label.color = model.color;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Overflow;
            label.raycastTarget = false;
            label.text = text;
            RectTransform rt = label.rectTransform;
            // Stretched along the panel's bottom edge, under the slots.
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            // The caption sits 5 above the window's bottom edge, inset by Padding on both sides.
            rt.anchoredPosition = new Vector2(0f, 5f);
            rt.sizeDelta = new Vector2(-Padding * 2f, CaptionHeight);
            go.SetActive(true);
        }

        // Runs after the grid's update: every element past the visible rows is moved once into
        // the window of its kind, or parked inactive when its cell is not used.
        public static void OnGridUpdated(InventoryGrid grid)
        {
            // Only the player grid of the registered inventory screen is handled; container grids
            // pass through untouched.
            if (!ExtraSlots.Active || gui == null || grid == null || grid != gui.m_playerGrid || grid.m_inventory == null) return;

            // The grid itself only shows the visible rows.
            RectTransform gridRoot = grid.m_gridRoot;
            // The grid's root is cut to the visible rows so its own area no longer spans the rows
            // that were moved out.
            if (gridRoot != null) gridRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ExtraSlots.BaseRows * grid.m_elementSpace);

            int columns = grid.m_inventory.GetWidth();
            List<InventoryElement> elements = grid.m_elements;
            // Elements are stored row by row. If BaseRows were 4 with 8 columns, elements 32
            // onward would be the hidden cells.
            int maximum = ExtraSlots.BaseRows * columns;
            if (elements.Count <= maximum) return;

            // Destroyed elements compare equal to null in Unity and are dropped, so the set does
            // not keep them.
            placed.RemoveWhere(e => e == null);
            for (int i = maximum; i < elements.Count; i++)
            {
                InventoryElement element = elements[i];
                if (element == null || placed.Contains(element)) continue;
                placed.Add(element);

                // The element index becomes the cell: index 35 with 8 columns is column 3, row 4.
                HiddenSlot slot = ExtraSlots.SlotAt(i % columns, i / columns);
                RectTransform panel = PanelFor(slot.Kind);
                if (panel == null)
                {
                    element.gameObject.SetActive(false);
                    if (unusedHolder != null) element.transform.SetParent(unusedHolder, false);
                    continue;
                }

                // Arrow, consumable and food cells run on one row, so their index is the
                // column; only the equipment cells are laid out in two columns.
                int cellX = slot.Kind == SlotKind.Equipment ? slot.Index % EquipmentColumns : slot.Index;
                int cellY = slot.Kind == SlotKind.Equipment ? slot.Index / EquipmentColumns : 0;

                RectTransform rt = element.transform as RectTransform;
                rt.SetParent(panel, false);
                rt.anchorMin = new Vector2(0, 1);
                rt.anchorMax = new Vector2(0, 1);
                rt.pivot = new Vector2(0, 1);
                // Positions are measured from the window's top-left. Equipment index 3 at spacing
                // 70 sits at (80, -80).
                rt.anchoredPosition = new Vector2(Padding + cellX * space, -(Padding + cellY * space));
                element.gameObject.SetActive(true);

                TMP_Text text = SlotLabel.Find(element.gameObject);
                // The label gets the slot's equipment name or shortcut key description.
                if (text != null) SlotLabel.Style(text, space, slot.Label);
            }
        }

        /// <summary>
        /// Clearing the set makes the next OnGridUpdated place and restyle every hidden element,
        /// which picks up new key descriptions.
        /// </summary>
        public static void RefreshLabels()
        {
            placed.Clear();
        }
    }
}
