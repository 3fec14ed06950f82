/*
 * A value pairing one hidden cell's kind with its position inside that kind, used to check drops
 * and to label cells. Index reads EquipmentWords, EquipmentLabels and the key arrays, so it must
 * be in range for its kind. Accepts decides whether an item may go into the cell, and Refusal
 * gives the matching message. CaptionFor and Label supply window captions and per-cell labels.
 */
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI
{
    // What one hidden cell of the player grid is for: its kind and its place within that kind.
    internal readonly struct HiddenSlot
    {
        public readonly SlotKind Kind;
        public readonly int Index;

        public HiddenSlot(SlotKind kind, int index)
        {
            Kind = kind;
            Index = index;
        }

        public bool Accepts(ItemDrop.ItemData item)
        {
            switch (Kind)
            {
                case SlotKind.Visible: return true;
                // An equipment cell takes only items whose type maps to its own index, so each
                // cell holds one kind of gear.
                case SlotKind.Equipment: return ExtraSlots.EquipmentSlotFor(item.m_shared.m_itemType) == Index;
                case SlotKind.Arrow: return ExtraSlots.IsAmmo(item);
                case SlotKind.Consumable: return ExtraSlots.IsConsumable(item);
                case SlotKind.Food: return ExtraSlots.IsFood(item);
            }
            // Kinds without a case, such as Unused, take nothing.
            return false;
        }

        public string Refusal
        {
            get
            {
                switch (Kind)
                {
                    case SlotKind.Equipment: return "Only " + ExtraSlots.EquipmentWords[Index] + " goes here";
                    case SlotKind.Arrow: return "Only arrows and bolts go here";
                    case SlotKind.Consumable: return "Only mead, potions and other consumables that are not food go here";
                    case SlotKind.Food: return "Only food goes here";
                    default: return "Nothing goes here";
                }
            }
        }

        // The caption reads as a description of the row, not as a number next to a key.
        public static string CaptionFor(SlotKind kind)
        {
            switch (kind)
            {
                case SlotKind.Arrow: return "Arrows";
                case SlotKind.Consumable: return "Consumables";
                case SlotKind.Food: return "Food";
                // An empty caption makes CreatePanel reserve no caption area, as with the
                // equipment window.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Equipment cells show a fixed name per index, while row cells show their shortcut key
        /// description.
        /// </summary>
        public string Label
        {
            get
            {
                switch (Kind)
                {
                    case SlotKind.Equipment: return ExtraSlots.EquipmentLabels[Index];
                    case SlotKind.Arrow: return ExtraSlots.ArrowKeys[Index].Describe();
                    case SlotKind.Consumable: return ExtraSlots.ConsumableKeys[Index].Describe();
                    case SlotKind.Food: return ExtraSlots.FoodKeys[Index].Describe();
                    default: return string.Empty;
                }
            }
        }
    }
}
