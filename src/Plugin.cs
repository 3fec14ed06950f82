/*
 * Sets up the plugin when BepInEx loads it: binds every config entry, builds the key-combination
 * helpers and sets up the extra slots, and only then checks the master switch. If the switch is
 * on, it loads the saved layout, adds the per-frame driver component, registers console commands
 * and applies every Harmony patch class in the assembly. The config entries and helpers are
 * internal static fields, so the rest of the assembly reads settings through Plugin. OnDestroy
 * removes the patches under the same Harmony id.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace DraggableUI
{
    /// <summary>
    /// BepInEx finds and loads the class through this attribute, using the three constants below as
    /// its identity.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony id, so it must stay unique and unchanged for UnpatchAll to
        /// find the patches.
        /// </summary>
        public const string PluginGUID = "privozo.draggableui";
        public const string PluginName = "DraggableUI";
        public const string PluginVersion = "1.1.1";

        /// <summary>
        /// One Harmony instance keyed by the GUID, so UnpatchAll(PluginGUID) in OnDestroy removes exactly the
        /// patches PatchAll applied.
        /// </summary>
        internal static readonly Harmony Harmony = new Harmony(PluginGUID);
        /// <summary>
        /// Null until Awake assigns it, so nothing may log before the plugin has woken.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Read only once in Awake; turning it off later in the session neither unpatches nor
        /// removes the driver.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> EditModeShortcut;
        internal static ConfigEntry<bool> WindowsDraggableWhenOpen;
        internal static ConfigEntry<bool> ShowBanner;
        /// <summary>
        /// The ranges of MinScale (0.1 to 1) and MaxScale (1 to 5) meet at 1, so clamped values can
        /// never put the minimum above the maximum.
        /// </summary>
        internal static ConfigEntry<float> ScaleMin;
        internal static ConfigEntry<float> ScaleMax;
        /// <summary>
        /// One wheel notch changes the scale by this amount, e.g. 0.05 moves a scale of 1 to 1.05.
        /// </summary>
        internal static ConfigEntry<float> ScaleStep;
        internal static ConfigEntry<bool> ShowGrid;
        internal static ConfigEntry<int> GridSpacing;
        internal static ConfigEntry<bool> ShowCenterLines;
        /// <summary>
        /// A KeyboardShortcut whose main key is LeftShift and whose modifier is LeftControl;
        /// ShortcutKeys wraps it in GridWheelKeys.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> GridWheelModifier;
        internal static ConfigEntry<bool> QualityStars;
        internal static ConfigEntry<bool> HotbarQualityStars;
        internal static ConfigEntry<int> QualityStarSize;
        /// <summary>
        /// These two limits set the range of QualityStarSize and are reused for
        /// EnemyHealthNumberSize.
        /// </summary>
        internal const int MinQualityStarSize = 6;
        internal const int MaxQualityStarSize = 24;
        internal static ConfigEntry<bool> DurabilityColors;
        internal static ConfigEntry<float> EnemyBarScale;
        internal static ConfigEntry<float> EnemyBarHeightScale;
        internal static ConfigEntry<bool> EnemyBarHideBackground;
        internal static ConfigEntry<bool> EnemyHealthNumbers;
        internal static ConfigEntry<int> EnemyHealthNumberSize;
        internal static ConfigEntry<int> BossHealthNumberSize;
        internal static ConfigEntry<bool> GameClock;
        internal static ConfigEntry<bool> RealClock;
        internal static ConfigEntry<bool> ClockTwentyFourHour;
        internal static ConfigEntry<int> ClockFontSize;
        internal static ConfigEntry<bool> ClockCaptions;
        internal static ConfigEntry<bool> ExtraSlotsEnabled;
        /// <summary>
        /// The three key arrays are allocated in Awake with the slot counts from ExtraSlots, one
        /// entry per slot.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut>[] ArrowSlotKeys;
        internal static ConfigEntry<KeyboardShortcut>[] ConsumableSlotKeys;
        internal static ConfigEntry<KeyboardShortcut>[] FoodSlotKeys;
        internal static ConfigEntry<bool> ExtraSlotHudBars;
        internal static ConfigEntry<bool> UseBetterArcheryQuiver;
        internal static ConfigEntry<bool> ShipControlsFollowHelm;

        /// <summary>
        /// Built from the bound entries in Awake before the Enabled check, so they exist even when
        /// the mod is switched off.
        /// </summary>
        internal static ShortcutKeys EditModeKeys;
        internal static ShortcutKeys GridWheelKeys;

        /// <summary>
        /// Stays null when Enabled is false, because Awake returns before adding the component.
        /// </summary>
        internal static DraggableUiDriver Driver;

        /// <summary>
        /// Unity calls this once. Config.Bind adds a missing entry to the config file with its
        /// default and otherwise returns the stored value, so every entry below is written to the
        /// file on first run, even with the mod disabled.
        /// </summary>
        void Awake()
        {
            // Assigned first, so the log calls at the end of Awake have a logger.
            Log = Logger;

            // The description states the rule the code below follows: a false value returns before
            // any patch or driver exists.
            Enabled = Config.Bind("General", "Enabled", true,
                "Master switch, read when the game starts. false: the mod loads nothing and the interface "
                + "stays where the game puts it.");
            EditModeShortcut = Config.Bind("General", "EditModeShortcut", new KeyboardShortcut(KeyCode.F4),
                "Key that turns edit mode on and off while playing, also while other keys are held (walking). "
                + "Modifiers are allowed, e.g. \"H + LeftControl\". In edit mode: drag an element to move it, "
                + "mouse wheel or Ctrl+drag to scale it, right-click to reset it, the same key or "
                + "Escape to finish. The layout is saved when a drag ends and when edit mode ends.");
            WindowsDraggableWhenOpen = Config.Bind("General", "WindowsDraggableWhenOpen", true,
                "Windows that show a cursor (inventory, crafting, container, trader, skills, compendium, "
                + "trophies, achievements, build menu, dialogs) can be dragged by their background whenever "
                + "they are open, without edit mode. Items, buttons and scroll views inside them keep "
                + "working. false: those windows move only in edit mode.");
            ShowBanner = Config.Bind("General", "ShowBanner", true,
                "Show the line with the controls at the top of the screen while in edit mode.");
            // Bound here among the General entries but stored under its own ShipControls section.
            ShipControlsFollowHelm = Config.Bind("ShipControls", "FollowHelm", false,
                "true: the ship's steering controls sit at the helm on your screen and sway with the ship, as in the "
                + "unmodded game; what you set in edit mode is an offset from the helm. false: they stay at one "
                + "spot on the screen, where you put them in edit mode or, until then, where the helm was when you "
                + "first took it this session.");
            // AcceptableValueRange makes BepInEx clamp out-of-range values from the file, so the
            // rest of the code can rely on these bounds.
            ScaleMin = Config.Bind("Scale", "MinScale", 0.5f,
                new ConfigDescription("Smallest scale an element can be shrunk to, as a factor of its normal size.",
                    new AcceptableValueRange<float>(0.1f, 1f)));
            ScaleMax = Config.Bind("Scale", "MaxScale", 2f,
                new ConfigDescription("Largest scale an element can be grown to, as a factor of its normal size.",
                    new AcceptableValueRange<float>(1f, 5f)));
            ScaleStep = Config.Bind("Scale", "ScaleStep", 0.05f,
                new ConfigDescription("Scale change per mouse-wheel notch, e.g. 0.05 = 5 %.",
                    new AcceptableValueRange<float>(0.01f, 0.5f)));
            ShowGrid = Config.Bind("Grid", "ShowGrid", true,
                "Draw a faint grid behind the boxes in edit mode, to line pieces up.");
            // Clamped to 10 through 1000, the same ends as the wheel's spacing steps named in
            // GridWheelModifier's description.
            GridSpacing = Config.Bind("Grid", "GridSpacing", 50,
                new ConfigDescription("Distance between grid lines, in the game's interface units (the same "
                    + "units as the layouts file).", new AcceptableValueRange<int>(10, 1000)));
            ShowCenterLines = Config.Bind("Grid", "ShowCenterLines", true,
                "Draw a red line through the middle of the screen, one horizontal and one vertical, "
                + "in edit mode.");
            GridWheelModifier = Config.Bind("Grid", "GridWheelModifier",
                new KeyboardShortcut(KeyCode.LeftShift, KeyCode.LeftControl),
                "Keys to hold while rolling the mouse wheel in edit mode to change the grid size: wheel up "
                + "for a coarser grid, wheel down for a finer one, through 10, 20, 25, 50, 100, 200, 250, "
                + "500 and 1000. The new spacing is saved to GridSpacing. A box under the pointer is not "
                + "scaled while these keys are held.");
            QualityStars = Config.Bind("ItemSlots", "QualityStars", true,
                "Show an item's quality as yellow stars on its slot in the inventory and container panels, "
                + "one star per level and \"5x\" and a star from level five up, instead of the game's plain number.");
            HotbarQualityStars = Config.Bind("ItemSlots", "HotbarQualityStars", true,
                "Also show the stars in the top-right corner of each hotkey bar slot, where the game shows "
                + "no quality at all.");
            // Uses the constants above, so the accepted range is 6 to 24.
            QualityStarSize = Config.Bind("ItemSlots", "QualityStarSize", 11,
                new ConfigDescription("Font size of the stars, on the inventory slots and the hotkey bar alike.",
                    new AcceptableValueRange<int>(MinQualityStarSize, MaxQualityStarSize)));
            DurabilityColors = Config.Bind("ItemSlots", "DurabilityColors", true,
                "Colour the durability bar under an item that has lost durability by what is left: green "
                + "down to 75 %, yellow down to 50 %, orange down to 25 %, red below, instead of the game's "
                + "single colour. The bar itself is the game's own: it appears once an item has lost "
                + "durability and blinks red at zero.");
            EnemyBarScale = Config.Bind("EnemyBars", "HealthBarScale", 1.1f,
                new ConfigDescription("Size of the health bar over a creature, as a factor of the game's size "
                    + "(width and height). 1 leaves it as the game has it. Boss bars and other players' bars keep "
                    + "their size.", new AcceptableValueRange<float>(0.5f, 3f)));
            EnemyBarHeightScale = Config.Bind("EnemyBars", "HealthBarHeightScale", 1.5f,
                new ConfigDescription("Extra factor for the bar's height alone, on top of HealthBarScale: a "
                    + "thicker bar without a wider one.", new AcceptableValueRange<float>(0.5f, 3f)));
            EnemyBarHideBackground = Config.Bind("EnemyBars", "HideBarBackground", true,
                "Hide the dark backing behind creature and boss health bars. false keeps the game's backing.");
            EnemyHealthNumbers = Config.Bind("EnemyBars", "HealthNumbers", true,
                "Write a creature's health on its health bar as current/total, for example 45/60, "
                + "also on boss bars.");
            // Shares the star size limits, 6 to 24, while the boss number size gets its own range
            // of 8 to 36.
            EnemyHealthNumberSize = Config.Bind("EnemyBars", "HealthNumberSize", 11,
                new ConfigDescription("Font size of the health numbers on creature bars.",
                    new AcceptableValueRange<int>(MinQualityStarSize, MaxQualityStarSize)));
            BossHealthNumberSize = Config.Bind("EnemyBars", "BossHealthNumberSize", 18,
                new ConfigDescription("Font size of the health numbers on the boss bar.",
                    new AcceptableValueRange<int>(8, 36)));
            GameClock = Config.Bind("Clocks", "GameClock", true,
                "Show the in-game time of day on the HUD, for example 06:30 PM (midnight is 12:00 AM, "
                + "noon 12:00 PM, sunrise about 06:00 AM). It starts at the top centre of the screen; "
                + "move it in edit mode like any other piece.");
            RealClock = Config.Bind("Clocks", "RealClock", true,
                "Show your computer's time on the HUD, under the in-game clock to begin with. Move it in "
                + "edit mode like any other piece.");
            ClockTwentyFourHour = Config.Bind("Clocks", "TwentyFourHour", false,
                "Both clocks in 24-hour time, 18:30 instead of 06:30 PM.");
            ClockFontSize = Config.Bind("Clocks", "FontSize", 20,
                new ConfigDescription("Font size of both clocks. Scaling a clock in edit mode grows it on "
                    + "top of this.", new AcceptableValueRange<int>(8, 48)));
            ClockCaptions = Config.Bind("Clocks", "Captions", true,
                "Write \"Game Time\" above the in-game clock and \"Real Time\" above the real-world clock, "
                + "in smaller letters, so the two are told apart.");
            ExtraSlotsEnabled = Config.Bind("ExtraSlots", "Enabled", true,
                "Six equipment slots (head, chest, legs, cape, utility, trinket), three arrow slots, three "
                + "consumable slots (mead, potions) and three food slots outside the inventory grid, in panels "
                + "beside the inventory and as three bars on the HUD. Read when the game starts. Turn it off "
                + "only with every one of those slots empty: the game drops items left in them on the ground at "
                + "the next login, as it does with any item outside its grid. With BetterArchery installed, see "
                + "UseBetterArcheryQuiver.");
            // Each array's length comes from the ExtraSlots count constant, so the loops below
            // fill every element.
            ArrowSlotKeys = new ConfigEntry<KeyboardShortcut>[ExtraSlots.ArrowSlotCount];
            ConsumableSlotKeys = new ConfigEntry<KeyboardShortcut>[ExtraSlots.ConsumableSlotCount];
            FoodSlotKeys = new ConfigEntry<KeyboardShortcut>[ExtraSlots.FoodSlotCount];
            // Names are 1-based while i is 0-based: i = 0 binds ArrowSlot1.
            for (int i = 0; i < ExtraSlots.ArrowSlotCount; i++)
            {
                // Unity's KeyCode values Alpha1 onwards are consecutive, so Alpha1 + i is the
                // digit key i + 1; for i = 2 this gives Alpha3 with LeftAlt held.
                ArrowSlotKeys[i] = Config.Bind("ExtraSlots", "ArrowSlot" + (i + 1),
                    new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftAlt),
                    "Selects the arrows in arrow slot " + (i + 1) + " for the bow or crossbow; the same "
                    + "key again puts them away. A key the game uses on its own (1 to 8 are the hotbar) "
                    + "needs a modifier, which is then held while the game's key is skipped.");
            }
            for (int i = 0; i < ExtraSlots.ConsumableSlotCount; i++)
            {
                // The same digit keys as the arrow slots, told apart only by LeftControl as the
                // modifier.
                ConsumableSlotKeys[i] = Config.Bind("ExtraSlots", "ConsumableSlot" + (i + 1),
                    new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftControl),
                    "Drinks or uses what is in consumable slot " + (i + 1) + " (mead, potions; food has "
                    + "its own slots). Note that the game's crouch key is also Ctrl by default.");
            }
            for (int i = 0; i < ExtraSlots.FoodSlotCount; i++)
            {
                // Again the same digits, this time with LeftShift, so each digit can appear in up
                // to three slot shortcuts.
                FoodSlotKeys[i] = Config.Bind("ExtraSlots", "FoodSlot" + (i + 1),
                    new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftShift),
                    "Eats what is in food slot " + (i + 1) + ". Note that the game's run key is also "
                    + "Shift by default.");
            }
            ExtraSlotHudBars = Config.Bind("ExtraSlots", "HudBars", true,
                "Show the arrow, consumable and food slots as three small bars on the HUD, under the hotkey "
                + "bar to begin with; each is a piece you place in edit mode. Read when the game starts.");
            UseBetterArcheryQuiver = Config.Bind("ExtraSlots", "UseBetterArcheryQuiver", false,
                "Only matters with the BetterArchery mod installed; read when the game starts. false: "
                + "BetterArchery's quiver is switched off for the session (its own config file is not changed) and "
                + "this mod's arrow slots take its place, while BetterArchery's archery changes (bow zoom, "
                + "retrievable arrows, arrow changes) stay on; arrows that were in its quiver land in the arrow "
                + "slots, the quiver item itself is lost, as BetterArchery's own Enable Quiver setting warns. "
                + "true: BetterArchery's quiver and its quiver bar are used as that mod has them, its quiver bar "
                + "is a piece you place in edit mode, and this mod's equipment, arrow, consumable and food "
                + "slots stay off for the session (empty them first).");
            // Built after the entries they wrap have been bound, since ShortcutKeys takes the
            // entry itself.
            EditModeKeys = new ShortcutKeys(EditModeShortcut);
            GridWheelKeys = new ShortcutKeys(GridWheelModifier);
            // Runs before the Enabled check, so ExtraSlots is set up whether or not the mod goes
            // on to patch anything.
            ExtraSlots.Init();

            // Returning here leaves Driver null and applies no patches; OnDestroy still calls
            // UnpatchAll, which then has nothing of this id to remove.
            if (!Enabled.Value)
            {
                Log.LogInfo(PluginName + " " + PluginVersion + " is disabled in the config; nothing is patched.");
                return;
            }

            // Loaded before the driver and the patches, so the saved layout is in memory by the
            // time the first patched HUD method runs.
            LayoutStore.Load();
            // Added to the plugin's own GameObject, so the driver lasts as long as that object.
            Driver = gameObject.AddComponent<DraggableUiDriver>();
            ConsoleCommands.Register();
            // PatchAll applies only classes in this assembly that carry a HarmonyPatch attribute;
            // a class without one, such as the BetterArchery guard, is not applied by this call.
            Harmony.PatchAll(Assembly.GetExecutingAssembly());

            // The shortcut is written out through its string form, giving the key and any
            // modifiers.
            Log.LogInfo(PluginName + " " + PluginVersion + " loaded. Edit mode key: " + EditModeShortcut.Value);
        }

        void OnDestroy()
        {
            // Removes only patches registered under this id, leaving other mods' patches on the
            // same methods in place.
            Harmony.UnpatchAll(PluginGUID);
        }
    }
}
