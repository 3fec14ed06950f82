using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace DraggableUI
{
    /// <summary>
    /// Three rows in the player inventory below the base rows. The first holds worn equipment,
    /// the second holds arrows and consumables, and the third holds food. Arrows, consumables and
    /// food are used with their own keys.
    /// </summary>
    internal static class ExtraSlots
    {
        public const int HiddenRows = 3;
        public const int EquipmentSlotCount = 6;
        public const int ArrowSlotCount = 3;
        public const int ConsumableSlotCount = 3;
        public const int FoodSlotCount = 3;

        /// <summary>First consumable cell on the row it shares with the arrows.</summary>
        private const int ConsumableSlotStart = ArrowSlotCount;

        /// <summary>Item type of each equipment cell, in cell order.</summary>
        public static readonly ItemDrop.ItemData.ItemType[] EquipmentTypes =
        {
            ItemDrop.ItemData.ItemType.Helmet,
            ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs,
            ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Utility,
            ItemDrop.ItemData.ItemType.Trinket,
        };

        /// <summary>Caption for each equipment cell, in EquipmentTypes order.</summary>
        public static readonly string[] EquipmentLabels =
        {
            "Helm",
            "Chest",
            "Legs",
            "Cape",
            "Util",
            "Trink",
        };

        /// <summary>Hover names for the equipment cells, in EquipmentTypes order.</summary>
        public static readonly string[] EquipmentWords =
        {
            "Helmet",
            "Chest armour",
            "Legs armour",
            "Cape",
            "Utility item",
            "Trinket",
        };

        /// <summary>True when this client runs the hidden rows.</summary>
        public static bool Active { get; private set; }

        /// <summary>Rows the game lists, read from the player's inventory.</summary>
        public static int BaseRows { get; private set; }

        /// <summary>BaseRows plus the hidden rows.</summary>
        public static int FullRows { get { return BaseRows + HiddenRows; } }

        /// <summary>Row of the equipment cells (the first hidden row).</summary>
        public static int EquipmentRow { get { return BaseRows; } }

        /// <summary>Row of the three arrows and the three consumables (the second hidden row).</summary>
        public static int SlotRow { get { return BaseRows + 1; } }

        /// <summary>Row of the three foods (the third hidden row).</summary>
        public static int FoodRow { get { return BaseRows + 2; } }

        /// <summary>Keys that use the arrows, in cell order.</summary>
        public static ShortcutKeys[] ArrowKeys { get; private set; }

        /// <summary>Keys that use the consumables, in cell order.</summary>
        public static ShortcutKeys[] ConsumableKeys { get; private set; }

        /// <summary>Keys that use the foods, in cell order.</summary>
        public static ShortcutKeys[] FoodKeys { get; private set; }

        /// <summary>The local player's inventory, or null between worlds.</summary>
        public static Inventory LocalInventory
        {
            get
            {
                Player player = Player.m_localPlayer;
                return player != null ? player.m_inventory : null;
            }
        }

        /// <summary>Reads the feature switch and the keys; called from Plugin.Awake.</summary>
        public static void Init()
        {
            Active = Plugin.ExtraSlotsEnabled.Value;
            ArrowKeys = ReadKeys(Plugin.ArrowSlotKeys);
            ConsumableKeys = ReadKeys(Plugin.ConsumableSlotKeys);
            FoodKeys = ReadKeys(Plugin.FoodSlotKeys);
        }

        /// <summary>Turns the rows off for this session while BetterArchery keeps its own quiver.</summary>
        public static void Resolve()
        {
            // The mod reads this after the other mods are detected, so it can turn itself off even
            // when the config switch is on.
            if (Active && OtherMods.BetterArcheryQuiverOn)
            {
                Active = false;
                Plugin.Log.LogInfo("Extra slots: off this session, BetterArchery " + OtherMods.BetterArcheryVersion +
                    " keeps its quiver, which holds its arrows in the same rows of the inventory. Set [ExtraSlots] UseBetterArcheryQuiver to false, with that quiver emptied first, to use this mod's slots instead.");
            }
        }

        /// <summary>Binds each entry and refreshes the captions whenever one is rebound.</summary>
        private static ShortcutKeys[] ReadKeys(BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut>[] entries)
        {
            ShortcutKeys[] keys = new ShortcutKeys[entries.Length];
            for (int n = 0; n < entries.Length; n++)
            {
                keys[n] = new ShortcutKeys(entries[n]);
                // Each entry gets a second SettingChanged handler here; ShortcutKeys adds its own
                // first, so the keys are already re-read when the captions refresh.
                entries[n].SettingChanged += delegate { OnKeysChanged(); };
            }
            return keys;
        }

        /// <summary>A rebound key changes the captions on the panels and the bars.</summary>
        private static void OnKeysChanged()
        {
            ExtraSlotPanels.RefreshLabels();
            ExtraSlotBars.RefreshLabels();
        }

        /// <summary>True for the local player's inventory while the rows are active.</summary>
        public static bool IsLocal(Inventory inventory)
        {
            // Only the local player's inventory gets the hidden rows; other inventories, such as
            // chests, are left alone.
            return Active && inventory != null && inventory == LocalInventory;
        }

        /// <summary>Which slot is at a cell; Unused for any cell no item goes in.</summary>
        public static HiddenSlot SlotAt(int x, int y)
        {
            // Every cell above the hidden rows counts as Visible, whatever its column.
            if (y < BaseRows)
            {
                return new HiddenSlot(SlotKind.Visible, 0);
            }
            if (y == EquipmentRow && x >= 0 && x < EquipmentSlotCount)
            {
                return new HiddenSlot(SlotKind.Equipment, x);
            }
            if (y == SlotRow)
            {
                if (x >= 0 && x < ArrowSlotCount)
                {
                    return new HiddenSlot(SlotKind.Arrow, x);
                }
                // Consumables start right after the arrows, so x 3..5 on the shared row are
                // consumable indexes 0..2.
                if (x >= ConsumableSlotStart && x < ConsumableSlotStart + ConsumableSlotCount)
                {
                    return new HiddenSlot(SlotKind.Consumable, x - ConsumableSlotStart);
                }
            }
            if (y == FoodRow && x >= 0 && x < FoodSlotCount)
            {
                return new HiddenSlot(SlotKind.Food, x);
            }
            return new HiddenSlot(SlotKind.Unused, 0);
        }

        /// <summary>SlotAt for a grid position.</summary>
        public static HiddenSlot SlotAt(Vector2i pos)
        {
            return SlotAt(pos.x, pos.y);
        }

        /// <summary>What kind of slot a cell is.</summary>
        public static SlotKind KindAt(Vector2i pos)
        {
            return SlotAt(pos.x, pos.y).Kind;
        }

        /// <summary>True for a cell on one of the hidden rows.</summary>
        public static bool IsHiddenCell(Vector2i pos)
        {
            // This counts any cell at or below the first hidden row, including rows past FullRows,
            // which Validate treats as unused.
            return pos.y >= BaseRows;
        }

        /// <summary>The cell of an equipment slot by its index.</summary>
        public static Vector2i EquipmentCell(int slot)
        {
            return new Vector2i(slot, EquipmentRow);
        }

        /// <summary>The cell of an arrow slot by its index.</summary>
        public static Vector2i ArrowCell(int index)
        {
            return new Vector2i(index, SlotRow);
        }

        /// <summary>The cell of a consumable slot by its index.</summary>
        public static Vector2i ConsumableCell(int index)
        {
            return new Vector2i(ConsumableSlotStart + index, SlotRow);
        }

        /// <summary>The cell of a food slot by its index.</summary>
        public static Vector2i FoodCell(int index)
        {
            return new Vector2i(index, FoodRow);
        }

        /// <summary>The equipment slot index of an item type, or -1.</summary>
        public static int EquipmentSlotFor(ItemDrop.ItemData.ItemType type)
        {
            // The cell order follows EquipmentTypes, so reordering that array moves the worn items
            // to other cells.
            return Array.IndexOf(EquipmentTypes, type);
        }

        /// <summary>True for ammunition, equipable or not.</summary>
        public static bool IsAmmo(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            return type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.AmmoNonEquipable;
        }

        /// <summary>True for a consumable that feeds health, stamina or eitr.</summary>
        public static bool IsFood(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            // A consumable that gives any health, stamina or eitr counts as food; all other
            // consumables are potions for the consumable slots.
            return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable &&
                (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f);
        }

        /// <summary>True for a potion or other consumable that is not food.</summary>
        public static bool IsConsumable(ItemDrop.ItemData item)
        {
            return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && !IsFood(item);
        }

        /// <summary>True when the item belongs in that cell under the slot rules.</summary>
        public static bool Fits(Vector2i pos, ItemDrop.ItemData item)
        {
            return SlotAt(pos).Accepts(item);
        }

        /// <summary>The slot's refusal reason, or null for a slot anything fits.</summary>
        public static string RefusalFor(Vector2i pos)
        {
            return SlotAt(pos).Refusal;
        }

        /// <summary>Reads the base row count from the local player's inventory and adds the hidden rows.</summary>
        public static void OnLocalPlayer(Player player)
        {
            if (!Active || player == null || player.m_inventory == null)
            {
                return;
            }
            // The clamp keeps BaseRows in 1..9; for example a height of 4 gives BaseRows 4 and a
            // full height of 7.
            BaseRows = Mathf.Clamp(player.m_inventory.GetHeight(), 1, 9);
            EnsureHeight(player.m_inventory);
        }

        /// <summary>Sets BaseRows from outside, clamped to 1..9.</summary>
        public static void SetBaseRows(int rows)
        {
            BaseRows = Mathf.Clamp(rows, 1, 9);
        }

        /// <summary>Gives the inventory its full height again when it differs.</summary>
        public static void EnsureHeight(Inventory inventory)
        {
            if (inventory != null && inventory.GetHeight() != FullRows)
            {
                // SetHeight runs only when the height differs, so calling this every time costs
                // nothing once the height is right.
                inventory.SetHeight(FullRows);
            }
        }

        /// <summary>
        /// Once per frame: uses the item in a slot whose key was pressed, then puts misplaced items
        /// back in order while nothing is being dragged.
        /// </summary>
        public static void Tick()
        {
            Player player = Player.m_localPlayer;
            if (!Active || player == null || player.m_inventory == null)
            {
                return;
            }
            // Slot keys are ignored in edit mode and whenever the player is not taking input, such
            // as while typing in chat.
            if (!EditMode.Active && player.TakeInput())
            {
                for (int n = 0; n < ArrowSlotCount; n++)
                {
                    if (ArrowKeys[n].IsDown())
                    {
                        Use(player, ArrowCell(n));
                    }
                }
                for (int n = 0; n < ConsumableSlotCount; n++)
                {
                    if (ConsumableKeys[n].IsDown())
                    {
                        Use(player, ConsumableCell(n));
                    }
                }
                for (int n = 0; n < FoodSlotCount; n++)
                {
                    if (FoodKeys[n].IsDown())
                    {
                        Use(player, FoodCell(n));
                    }
                }
            }
            InventoryGui gui = InventoryGui.instance;
            // Sorting is held off while an item is dragged, so the item is not moved out from
            // under the cursor.
            if (gui == null || gui.m_dragItem == null)
            {
                Validate(player);
            }
        }

        private static void Use(Player player, Vector2i cell)
        {
            ItemDrop.ItemData item = player.m_inventory.GetItemAt(cell.x, cell.y);
            // Fits checks the item again before use, so a stray item that has not been sorted out
            // yet is never used by a slot key.
            if (item != null && Fits(cell, item))
            {
                player.UseItem(null, item, false);
            }
        }

        /// <summary>True when a slot key uses the number-row key of that hotbar slot (1-9) with modifiers.</summary>
        public static bool ClaimsHotbarKey(int index)
        {
            if (!Active || index < 1 || index > 9)
            {
                return false;
            }
            // Alpha0 + index gives the number-row key; for example index 3 gives Alpha3.
            KeyCode key = KeyCode.Alpha0 + index;
            for (int n = 0; n < ArrowKeys.Length; n++)
            {
                if (ArrowKeys[n].Claims(key))
                {
                    return true;
                }
            }
            for (int n = 0; n < ConsumableKeys.Length; n++)
            {
                if (ConsumableKeys[n].Claims(key))
                {
                    return true;
                }
            }
            for (int n = 0; n < FoodKeys.Length; n++)
            {
                if (FoodKeys[n].Claims(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves items that do not belong on the hidden rows to their own cell or a free base-row
        /// cell, drops those left in unused cells with no room anywhere, and brings worn equipment
        /// to its cell. Returns the number of items moved.
        /// </summary>
        public static int Validate(Player player)
        {
            Inventory inventory = player.m_inventory;
            List<ItemDrop.ItemData> items = inventory.m_inventory;
            int moved = 0;
            for (int n = 0; n < items.Count; n++)
            {
                ItemDrop.ItemData item = items[n];
                Vector2i pos = item.m_gridPos;
                if (!IsHiddenCell(pos) || Belongs(player, item, pos))
                {
                    continue;
                }
                Vector2i target;
                if (TryFindHome(player, inventory, item, out target) || TryFindVisible(inventory, item, out target))
                {
                    Plugin.Log.LogDebug(string.Format(
                        "Extra slots: {0} did not belong at ({1}, {2}) ({3}, worn {4}, base rows {5}); moved to ({6}, {7})",
                        item.m_shared.m_name, pos.x, pos.y, KindAt(pos), player.IsItemEquiped(item), BaseRows, target.x, target.y));
                    item.m_gridPos = target;
                    moved++;
                }
                else if (KindAt(pos) == SlotKind.Unused || pos.y >= FullRows)
                {
                    if (player.DropItem(inventory, item, item.m_stack))
                    {
                        Plugin.Log.LogWarning("Extra slots: " + item.m_shared.m_name + " sat in an unused hidden cell with no room anywhere; dropped");
                        // DropItem removed the item from the list this loop walks, so the index
                        // steps back one to visit the item that slid into its place.
                        n--;
                    }
                }
            }
            // A second pass after the first has cleared stray items, so the equipment cells it
            // checks hold only items that belong there or were just moved in.
            for (int n = 0; n < items.Count; n++)
            {
                ItemDrop.ItemData worn = items[n];
                if (!player.IsItemEquiped(worn))
                {
                    continue;
                }
                int slot = EquipmentSlotFor(worn.m_shared.m_itemType);
                if (slot < 0)
                {
                    continue;
                }
                Vector2i cell = EquipmentCell(slot);
                if (worn.m_gridPos == cell)
                {
                    continue;
                }
                ItemDrop.ItemData occupant = inventory.GetItemAt(cell.x, cell.y);
                if (occupant == null)
                {
                    worn.m_gridPos = cell;
                    moved++;
                }
                else if (!player.IsItemEquiped(occupant) && !player.IsEquipActionQueued(occupant))
                {
                    Vector2i from = worn.m_gridPos;
                    Vector2i swap;
                    // The displaced item takes the worn item's old cell only when it fits that
                    // cell's slot; otherwise it goes to a free base-row cell, and with none free
                    // both stay put.
                    if (Fits(from, occupant))
                    {
                        swap = from;
                    }
                    else if (!TryFindVisible(inventory, occupant, out swap))
                    {
                        continue;
                    }
                    occupant.m_gridPos = swap;
                    worn.m_gridPos = cell;
                    moved++;
                }
            }
            if (moved > 0)
            {
                inventory.Changed(false, false);
            }
            return moved;
        }

        /// <summary>
        /// True when the item may stay in its hidden cell: it fits the slot, and equipment only
        /// while it is worn or its equip action is queued.
        /// </summary>
        private static bool Belongs(Player player, ItemDrop.ItemData item, Vector2i pos)
        {
            HiddenSlot slot = SlotAt(pos);
            if (slot.Kind == SlotKind.Unused || !slot.Accepts(item))
            {
                return false;
            }
            // Equipment may sit in its cell only while worn or while its equip action is queued,
            // so gear that is taken off goes back to the base rows.
            return slot.Kind != SlotKind.Equipment || player.IsItemEquiped(item) || player.IsEquipActionQueued(item);
        }

        /// <summary>The item's own hidden cell: its equipment cell while worn, else the first free cell of its row.</summary>
        private static bool TryFindHome(Player player, Inventory inventory, ItemDrop.ItemData item, out Vector2i target)
        {
            int equipSlot = EquipmentSlotFor(item.m_shared.m_itemType);
            // A worn item that finds its own cell taken falls through; the ammo, food and
            // consumable checks below do not match equipment, so it then goes to the base rows.
            if (equipSlot >= 0 && (player.IsItemEquiped(item) || player.IsEquipActionQueued(item)))
            {
                Vector2i equipCell = EquipmentCell(equipSlot);
                if (inventory.GetItemAt(equipCell.x, equipCell.y) == null)
                {
                    target = equipCell;
                    return true;
                }
            }
            if (IsAmmo(item))
            {
                for (int n = 0; n < ArrowSlotCount; n++)
                {
                    Vector2i c = ArrowCell(n);
                    if (inventory.GetItemAt(c.x, c.y) == null)
                    {
                        target = c;
                        return true;
                    }
                }
            }
            else if (IsFood(item))
            {
                for (int n = 0; n < FoodSlotCount; n++)
                {
                    Vector2i c = FoodCell(n);
                    if (inventory.GetItemAt(c.x, c.y) == null)
                    {
                        target = c;
                        return true;
                    }
                }
            }
            else if (IsConsumable(item))
            {
                for (int n = 0; n < ConsumableSlotCount; n++)
                {
                    Vector2i c = ConsumableCell(n);
                    if (inventory.GetItemAt(c.x, c.y) == null)
                    {
                        target = c;
                        return true;
                    }
                }
            }
            target = default(Vector2i);
            return false;
        }

        /// <summary>A free base-row cell, searched in the order the inventory would place the item.</summary>
        private static bool TryFindVisible(Inventory inventory, ItemDrop.ItemData item, out Vector2i target)
        {
            // TopFirst comes from the game's inventory, so the item lands where the game itself
            // would place it.
            target = FindVisibleEmpty(inventory, inventory.TopFirst(item));
            return target.x >= 0;
        }

        /// <summary>
        /// First empty cell on a base row, from the top row or from the bottom row; (-1, -1) when
        /// those rows are full.
        /// </summary>
        public static Vector2i FindVisibleEmpty(Inventory inventory, bool topFirst)
        {
            int width = inventory.GetWidth();
            // The height may still be smaller than BaseRows before EnsureHeight has run, so only
            // rows that exist are searched.
            int rows = Mathf.Min(BaseRows, inventory.GetHeight());
            if (topFirst)
            {
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (inventory.GetItemAt(x, y) == null)
                        {
                            return new Vector2i(x, y);
                        }
                    }
                }
            }
            else
            {
                for (int y = rows - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (inventory.GetItemAt(x, y) == null)
                        {
                            return new Vector2i(x, y);
                        }
                    }
                }
            }
            // The x of -1 is the "no room" mark that TryFindVisible checks.
            return new Vector2i(-1, -1);
        }

        /// <summary>Empty cells on the base rows.</summary>
        public static int VisibleEmptyCount(Inventory inventory)
        {
            int rows = Mathf.Min(BaseRows, inventory.GetHeight());
            int used = 0;
            foreach (ItemDrop.ItemData slotted in inventory.m_inventory)
            {
                if (slotted.m_gridPos.y < rows)
                {
                    used++;
                }
            }
            // Items are counted by cell, so the count is right only while each item takes one
            // cell; for example 4 rows of 8 with 30 items gives 2.
            return rows * inventory.GetWidth() - used;
        }
    }

    /// <summary>The small caption on an inventory or hotbar cell, the cell's child named "binding".</summary>
    internal static class SlotLabel
    {
        /// <summary>The caption's child name.</summary>
        public const string Name = "binding";

        public const float FontSize = 11f;

        private const float Height = 16f;

        /// <summary>Offset from the cell's top-left corner.</summary>
        private static readonly Vector2 Inset = new Vector2(4f, -3f);

        /// <summary>The cell's own label component, or null when it has none.</summary>
        public static TMP_Text Find(GameObject slot)
        {
            Transform found = slot.transform.Find(Name);
            return found != null ? found.GetComponent<TMP_Text>() : null;
        }

        /// <summary>Puts one line of text at the top-left corner of a cell.</summary>
        public static void Style(TMP_Text label, float slotWidth, string text)
        {
            label.enabled = true;
            label.fontSize = FontSize;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Overflow;
            label.alignment = TextAlignmentOptions.TopLeft;
            RectTransform rect = label.rectTransform;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = Inset;
            // The width takes away the inset on both sides, so a 64-wide cell gives a 56-wide
            // caption.
            rect.sizeDelta = new Vector2(slotWidth - 2f * Inset.x, Height);
            label.text = text;
        }
    }

    /// <summary>Quality stars and durability bar colours on inventory cells and hotbar slots.</summary>
    internal static class ItemSlots
    {
        private const string HotbarLabelName = "DraggableUI_QualityStars";

        /// <summary>The hotbar slot's own caption, copied to make the star label.</summary>
        private const string BindingLabelName = "binding";

        private const char Star = '★';

        private static bool inventoryStarsWereOn;
        private static bool hotbarStarsWereOn;
        private static bool notedMissingBinding;

        /// <summary>Beyond this many stars the quality is written as a number.</summary>
        private const int StarsPerLevelUpTo = 4;

        /// <summary>Label width per star, as a share of the font size.</summary>
        private const float StarWidthPerSize = 0.85f;

        /// <summary>Label height on inventory cells.</summary>
        private const float InventoryLabelHeight = 20f;

        /// <summary>Stars on the worn-equipment cells are drawn at this scale.</summary>
        private const float EquipmentStarScale = 0.65f;

        public static void AfterGridUpdate(InventoryGrid grid)
        {
            bool stars = InventoryStarsWanted();
            bool durability = Plugin.DurabilityColors.Value;
            if (!stars && !durability)
            {
                return;
            }
            Inventory inventory = grid.m_inventory;
            List<InventoryElement> elements = grid.m_elements;
            if (inventory == null || elements == null)
            {
                return;
            }
            int width = inventory.GetWidth();
            bool extraRow = ExtraSlots.IsLocal(inventory);
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            for (int n = 0; n < items.Count; n++)
            {
                ItemDrop.ItemData item = items[n];
                // Elements are stored row by row; in an 8-wide grid, cell (3, 2) is element 19.
                int index = item.m_gridPos.y * width + item.m_gridPos.x;
                if (index < 0 || index >= elements.Count)
                {
                    continue;
                }
                InventoryElement element = elements[index];
                // Cells the grid has not filled this update are skipped.
                if (element == null || !element.m_used)
                {
                    continue;
                }
                if (stars && item.m_shared.m_maxQuality > 1)
                {
                    bool worn = extraRow &&
                        ExtraSlots.KindAt(item.m_gridPos) == SlotKind.Equipment;
                    DrawInventoryStars(element.m_quality, item.m_quality, worn ? EquipmentStarScale : 1f);
                }
                if (durability)
                {
                    ColourDurability(element.m_durability, item);
                }
            }
        }

        public static void AfterHotkeyBarUpdate(HotkeyBar bar, Player player)
        {
            bool stars = HotbarStarsWanted();
            bool durability = Plugin.DurabilityColors.Value;
            if (!stars && !durability)
            {
                return;
            }
            if (player == null || player.IsDead())
            {
                return;
            }
            List<HotkeyBar.ElementData> elements = bar.m_elements;
            List<ItemDrop.ItemData> items = bar.m_items;
            if (elements == null || items == null)
            {
                return;
            }
            for (int n = 0; n < items.Count; n++)
            {
                ItemDrop.ItemData item = items[n];
                // On the hotbar the item's x is its slot number.
                int slot = item.m_gridPos.x;
                if (slot < 0 || slot >= elements.Count)
                {
                    continue;
                }
                HotkeyBar.ElementData element = elements[slot];
                if (element == null || !element.m_used)
                {
                    continue;
                }
                if (stars)
                {
                    DrawHotbarStars(element, item.m_shared.m_maxQuality > 1
                        ? item.m_quality : 0);
                }
                if (durability)
                {
                    ColourDurability(element.m_durability, item);
                }
            }
            /* Empty slots lose their stars. */
            if (stars)
            {
                for (int n = 0; n < elements.Count; n++)
                {
                    HotkeyBar.ElementData element = elements[n];
                    if (element != null && !element.m_used)
                    {
                        DrawHotbarStars(element, 0);
                    }
                }
            }
        }

        private static readonly Color StarColor = new Color(1f, 0.85882f, 0.23137f, 1f);

        private static void DrawInventoryStars(TMP_Text label, int quality, float scale)
        {
            if (label == null || quality <= 0)
            {
                return;
            }
            // The size never goes below 6; for example a star size of 14 on an equipment cell
            // gives 9.
            int size = Mathf.Max(Plugin.MinQualityStarSize, Mathf.RoundToInt(Plugin.QualityStarSize.Value * scale));
            label.text = InventoryText(quality, size);
            label.color = StarColor;
            label.richText = true;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            // The label width grows with the number of stars; for example 3 stars at size 14 give
            // 35.7 wide.
            Vector2 content = new Vector2(quality * size * StarWidthPerSize, InventoryLabelHeight);
            RectTransform rect = label.rectTransform;
            // Sizes are set only when they change, so the layout is not rebuilt every frame; the
            // same goes for the label fields below.
            if (rect.sizeDelta != content)
            {
                rect.sizeDelta = content;
            }
        }

        private static void DrawHotbarStars(HotkeyBar.ElementData slot, int quality)
        {
            GameObject slotObject = slot.m_go;
            if (slotObject == null)
            {
                return;
            }
            Transform found = slotObject.transform.Find(HotbarLabelName);
            // Quality 0 means no stars, so the label is hidden but kept for reuse.
            if (quality <= 0)
            {
                if (found != null && found.gameObject.activeSelf)
                {
                    found.gameObject.SetActive(false);
                }
                return;
            }
            TMP_Text label = found != null ? found.GetComponent<TMP_Text>() : CreateHotbarLabel(slotObject.transform);
            if (label == null)
            {
                return;
            }
            if (!label.gameObject.activeSelf)
            {
                label.gameObject.SetActive(true);
            }
            int size = Plugin.QualityStarSize.Value;
            if (label.fontSize != size)
            {
                label.fontSize = size;
            }
            string text = HotbarText(quality);
            if (label.text != text)
            {
                label.text = text;
            }
            if (label.color != StarColor)
            {
                label.color = StarColor;
            }
        }

        /// <summary>Copies the slot's "binding" label, anchored at the slot's top-right corner.</summary>
        private static TMP_Text CreateHotbarLabel(Transform slot)
        {
            Transform found = slot.Find(BindingLabelName);
            TMP_Text binding = found != null ? found.GetComponent<TMP_Text>() : null;
            if (binding == null)
            {
                if (!notedMissingBinding)
                {
                    notedMissingBinding = true;
                    Plugin.Log.LogWarning("Quality stars: a hotkey bar slot (" + slot.name +
                        ") has no \"binding\" label to copy (the game changed); the hotkey bar shows no stars");
                }
                return null;
            }
            // The star label copies the binding label, so it shares the game's font and style.
            TMP_Text label = UnityEngine.Object.Instantiate(binding, slot);
            label.name = HotbarLabelName;
            label.gameObject.SetActive(true);
            label.enabled = true;
            label.alignment = TextAlignmentOptions.TopRight;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.enableAutoSizing = false;
            label.richText = true;
            label.raycastTarget = false;
            RectTransform rect = label.rectTransform;
            rect.anchorMin = Vector2.one;
            rect.anchorMax = Vector2.one;
            rect.pivot = Vector2.one;
            rect.anchoredPosition = new Vector2(-2f, -2f);
            rect.sizeDelta = new Vector2(40f, 14f);
            return label;
        }

        /// <summary>Colours a shown durability bar by how much durability the item has left.</summary>
        private static void ColourDurability(GuiBar bar, ItemDrop.ItemData item)
        {
            // Bars that are hidden, items that do not wear, and broken items keep the game's own
            // colour.
            if (bar == null || !bar.gameObject.activeSelf || !item.m_shared.m_useDurability || item.m_durability <= 0f)
            {
                return;
            }
            float percentage = item.GetDurabilityPercentage();
            // At 0.6 the bar is the second colour, and at 0.2 the last.
            Color colour = percentage >= 0.75f ? DurabilityColors[0]
                : percentage >= 0.5f ? DurabilityColors[1]
                : percentage >= 0.25f ? DurabilityColors[2]
                : DurabilityColors[3];
            bar.SetColor(colour);
        }

        /// <summary>Bar colours from full to nearly worn out.</summary>
        private static readonly Color[] DurabilityColors =
        {
            new Color(0.11765f, 0.72941f, 0.03529f, 1f),
            new Color(0.72941f, 0.72941f, 0.03529f, 1f),
            new Color(0.72941f, 0.34902f, 0.03529f, 1f),
            new Color(0.72941f, 0.03529f, 0.03529f, 1f),
        };

        /// <summary>Star texts cached by quality.</summary>
        private static readonly Dictionary<int, string> hotbarTexts = new Dictionary<int, string>();

        private static readonly Dictionary<int, string> inventoryTexts = new Dictionary<int, string>();
        private static int inventoryTextsSize = -1;

        private static string StarText(int quality)
        {
            // Above 4 the quality is written as a number and one star, such as "5x★", so the label
            // stays short.
            return quality > StarsPerLevelUpTo
                ? string.Format("<size=10>{0}</size>x{1}", quality, Star)
                : new string(Star, quality);
        }

        private static string HotbarText(int quality)
        {
            string text;
            if (!hotbarTexts.TryGetValue(quality, out text))
            {
                text = StarText(quality);
                hotbarTexts[quality] = text;
            }
            return text;
        }

        /// <summary>Star text at a font size; the cache is cleared whenever the size changes.</summary>
        private static string InventoryText(int quality, int size)
        {
            // The cached texts hold the size, so they are thrown away whenever the size setting
            // changes.
            if (size != inventoryTextsSize)
            {
                inventoryTexts.Clear();
                inventoryTextsSize = size;
            }
            string text;
            if (!inventoryTexts.TryGetValue(quality, out text))
            {
                text = "<size=" + size + ">" + StarText(quality) + "</size>";
                inventoryTexts[quality] = text;
            }
            return text;
        }

        private static bool InventoryStarsWanted()
        {
            bool wanted = Plugin.QualityStars.Value;
            // The labels are reset only when the switch flips, not each frame while it stays off.
            if (wanted != inventoryStarsWereOn)
            {
                inventoryStarsWereOn = wanted;
                if (!wanted)
                {
                    /* Turning the stars off gives the labels back the prefab's look. */
                    RestoreInventoryLabels();
                }
            }
            return wanted;
        }

        private static bool HotbarStarsWanted()
        {
            bool wanted = Plugin.HotbarQualityStars.Value;
            if (wanted != hotbarStarsWereOn)
            {
                hotbarStarsWereOn = wanted;
                if (!wanted)
                {
                    /* Turning the stars off hides every hotbar star label. */
                    HideHotbarLabels();
                }
            }
            return wanted;
        }

        private static void RestoreInventoryLabels()
        {
            // The search includes inactive grids, so hidden panels are reset too.
            InventoryGrid[] grids = UnityEngine.Object.FindObjectsByType<InventoryGrid>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int n = 0; n < grids.Length; n++)
            {
                InventoryElement prefab = grids[n].m_elementPrefab != null
                    ? grids[n].m_elementPrefab.GetComponent<InventoryElement>() : null;
                TMP_Text template = prefab != null ? prefab.m_quality : null;
                if (template == null)
                {
                    continue;
                }
                List<InventoryElement> elements = grids[n].m_elements;
                if (elements == null)
                {
                    continue;
                }
                for (int m = 0; m < elements.Count; m++)
                {
                    TMP_Text label = elements[m] != null ? elements[m].m_quality : null;
                    if (label == null)
                    {
                        continue;
                    }
                    label.color = template.color;
                    label.textWrappingMode = template.textWrappingMode;
                    label.rectTransform.sizeDelta = template.rectTransform.sizeDelta;
                }
            }
        }

        private static void HideHotbarLabels()
        {
            HotkeyBar[] bars = UnityEngine.Object.FindObjectsByType<HotkeyBar>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int n = 0; n < bars.Length; n++)
            {
                List<HotkeyBar.ElementData> elements = bars[n].m_elements;
                if (elements == null)
                {
                    continue;
                }
                for (int m = 0; m < elements.Count; m++)
                {
                    if (elements[m] != null)
                    {
                        DrawHotbarStars(elements[m], 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One configured shortcut, read through BepInEx's input and refreshed whenever the setting
    /// changes.
    /// </summary>
    internal sealed class ShortcutKeys
    {
        private readonly BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut> entry;
        private KeyCode mainKey;
        private KeyCode[] modifiers;

        public ShortcutKeys(BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut> entry)
        {
            this.entry = entry;
            Refresh();
            // The keys are read again whenever the setting is changed in the config.
            entry.SettingChanged += delegate { Refresh(); };
        }

        /// <summary>The key half of the shortcut, None when the entry is unbound.</summary>
        public KeyCode MainKey { get { return mainKey; } }

        /// <summary>True when the shortcut has modifier keys.</summary>
        public bool HasModifiers { get { return modifiers.Length > 0; } }

        /// <summary>True when the shortcut was just pressed.</summary>
        public bool IsDown()
        {
            return mainKey != KeyCode.None && UnityInput.Current.GetKeyDown(mainKey) && ModifiersHeld();
        }

        /// <summary>True when the shortcut is currently held.</summary>
        public bool IsHeld()
        {
            return mainKey != KeyCode.None && UnityInput.Current.GetKey(mainKey) && ModifiersHeld();
        }

        /// <summary>
        /// True when the key is this shortcut's key and its modifiers are held. A shortcut without
        /// modifiers claims nothing.
        /// </summary>
        public bool Claims(KeyCode key)
        {
            // A key with no modifiers never claims a hotbar number, so plain number keys stay with
            // the hotbar.
            return mainKey == key && modifiers.Length > 0 && ModifiersHeld();
        }

        /// <summary>True when every required modifier is held - an empty set always is.</summary>
        public bool ModifiersHeld()
        {
            for (int n = 0; n < modifiers.Length; n++)
            {
                if (!UnityInput.Current.GetKey(modifiers[n]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The shortcut's own spelling, e.g. "Ctrl+Num 1".</summary>
        public string Describe()
        {
            if (mainKey == KeyCode.None)
            {
                return "(none)";
            }
            string text = string.Empty;
            for (int n = 0; n < modifiers.Length; n++)
            {
                text += KeyName(modifiers[n]) + "+";
            }
            return text + KeyName(mainKey);
        }

        /// <summary>A short name for a key.</summary>
        public static string KeyName(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt:
                    return "Alt";
                case KeyCode.LeftControl:
                case KeyCode.RightControl:
                    return "Ctrl";
                case KeyCode.LeftShift:
                case KeyCode.RightShift:
                    return "Shift";
                case KeyCode.LeftCommand:
                case KeyCode.RightCommand:
                    return "Cmd";
                case KeyCode.Mouse0:
                    return "LMB";
                case KeyCode.Mouse1:
                    return "RMB";
                case KeyCode.Mouse2:
                    return "MMB";
                case KeyCode.Return:
                    return "Enter";
            }
            string name = key.ToString();
            // Only one-digit names are shortened; for example Alpha3 becomes "3" and Keypad7
            // becomes "Num 7".
            if (name.StartsWith("Alpha") && name.Length == 6)
            {
                return name.Substring(5);
            }
            if (name.StartsWith("Keypad") && name.Length == 7)
            {
                return "Num " + name.Substring(6);
            }
            if (name.StartsWith("Mouse"))
            {
                return "Mouse " + name.Substring(5);
            }
            return name;
        }

        private void Refresh()
        {
            BepInEx.Configuration.KeyboardShortcut shortcut = entry.Value;
            mainKey = shortcut.MainKey;
            // The modifiers are copied into an array once, so each key check does not enumerate
            // them again.
            modifiers = shortcut.Modifiers.ToArray();
        }
    }
}
