using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Job 16: the extra slots, their drop rules, the grave's fit rule and the visible-grid counts.</summary>
    public class ExtraSlotsTests
    {
        // Screen points (1920x1080) of the player grid's cells, the panels' first cells and the chest's cells.
        private const string Helm = "click 750 918", Util = "click 750 778", Arrow1 = "click 750 680",
            Potion1 = "click 750 564", Food1 = "click 750 448";

        private static string Cell(int x, int y) => "click " + (142 + 70 * x) + " " + (918 - 70 * y);

        private static string ChestCell(int x, int y) => "click " + (442 + 70 * x) + " " + (478 - 70 * y);

        /// <summary>The items line of the player's item at (x, y), "" when the cell is empty.</summary>
        private static string At(HostSession host, int x, int y)
        {
            foreach (string line in host.Run("items").Split('\n'))
                if (line.Trim().StartsWith("(" + x + ", " + y + ") ")) return line.Trim();
            return "";
        }

        /// <summary>Picks up, drops where refused, and lets go again at the origin; returns what was printed.</summary>
        private static string Refused(HostSession host, string from, string to) => host.Run(from, to, from);

        [Fact]
        public void ExtraSlotsFromTheHost()
        {
            using var host = new HostSession();
            Assert.Contains("inventory 8x7", host.Run("items"));
            host.Run("equip HelmetBronze");
            Assert.Equal("(0, 4) Bronze helmet q2 durability 100% [worn]", At(host, 0, 4));
            host.Run("unequip HelmetBronze");
            Assert.Equal("(2, 0) Bronze helmet q2 durability 100%", At(host, 2, 0));

            host.Run("key Tab");
            string shown = host.Run("show InventoryGui/root/Player");
            Assert.DoesNotContain("PlayerGrid/Root/Element (0, 4)", shown);
            foreach (string panel in new[] { "Equipment", "Arrow", "Consumable", "Food" })
                Assert.Contains("Player/DraggableUI_" + panel + "Panel/Element", shown);
            Assert.Contains("[Message] Only Helmet goes here", Refused(host, Cell(0, 0), Helm));
            Assert.Equal("(0, 0) Bronze sword q3 durability 60% [worn]", At(host, 0, 0));
            host.Run(Cell(6, 0), Arrow1, Cell(7, 0), Potion1, Cell(0, 1), Food1);
            host.Run("drag 712 736 912 736");
            Assert.Matches(@"EquipmentPanel: at \(\d{3}, 0\)", host.Run("draggableui where"));
            host.Run("key Tab");

            Assert.Matches(@"DraggableUI_ArrowBar/Slot1/amount \[.*\] ""40/100""", host.Run("show ArrowBar"));
            host.Run("hold LeftAlt", "key Alpha1", "release LeftAlt", "hold LeftControl", "key Alpha1", "release LeftControl");
            Assert.EndsWith("[worn]", At(host, 0, 0));
            // Rebound while playing, as a config manager does: the captions follow at once and only the new key eats.
            Assert.Contains("Slot1/binding [534, 969 62x16] \"F7\"", host.Run("setting [ExtraSlots] FoodSlot1 = F7", "show FoodBar/Slot1/binding"));
            Assert.Contains("\"F7\"", host.Run("key Tab", "show FoodPanel/Element (0, 6)/binding", "key Tab"));
            host.Run("hold LeftShift", "key Alpha1", "release LeftShift");
            Assert.Equal("(0, 6) Cooked meat x5", At(host, 0, 6));
            host.Run("key F7");
            Assert.Equal("(0, 5) Flint arrow x40 [worn]", At(host, 0, 5));
            Assert.Equal("(3, 5) Minor healing mead x2", At(host, 3, 5));
            Assert.Equal("(0, 6) Cooked meat x4", At(host, 0, 6));

            host.Run("key F4", "drag 175 956 175 756", "key F4");
            Assert.Matches(@"ArrowBar: at \(70, -2\d\d\)", host.Run("draggableui where"));

            host.Run("equip HelmetBronze", "die");
            Assert.Contains("Took the grave: 10 items.", host.Run("grave"));
            Assert.Equal("(0, 4) Bronze helmet q2 durability 100% [worn]", At(host, 0, 4));
            Assert.Equal("(0, 5) Flint arrow x40", At(host, 0, 5));

            // The character saved on leaving keeps its hidden rows when the world is entered again.
            host.Run("logout", "login");
            Assert.Equal("(0, 4) Bronze helmet q2 durability 100% [worn]", At(host, 0, 4));
            Assert.Equal("(0, 5) Flint arrow x40", At(host, 0, 5));
        }

        [Fact]
        public void DropRules()
        {
            using var host = new HostSession();
            host.Run("key Tab");
            // Each row takes only its own kind, says so, and nothing moves.
            Assert.Contains("[Message] Only food goes here", Refused(host, Cell(6, 0), Food1));
            Assert.Contains("[Message] Only arrows and bolts go here", Refused(host, Cell(7, 0), Arrow1));
            Assert.Contains("[Message] Only mead, potions and other consumables that are not food go here", Refused(host, Cell(0, 1), Potion1));
            Assert.Equal("(0, 1) Cooked meat x5", At(host, 0, 1));
            Assert.Equal("", At(host, 3, 5));

            // A swap sends the other item back to the drag's origin, so it must fit there too.
            host.Run(Cell(6, 0), Arrow1);
            Assert.Contains("[Message] That would leave Wood shield in a slot it does not fit", Refused(host, Arrow1, Cell(1, 0)));
            Assert.Equal("(0, 5) Flint arrow x40", At(host, 0, 5));

            // Gear dropped on its cell is worn; dragged from there to the grid it is taken off.
            host.Run(Cell(2, 0), Helm);
            Assert.Equal("(0, 4) Bronze helmet q2 durability 100% [worn]", At(host, 0, 4));
            host.Run(Helm, Cell(2, 2));
            Assert.Equal("(2, 2) Bronze helmet q2 durability 100%", At(host, 2, 2));

            // A worn piece dropped on another piece of its kind wears that one instead.
            host.Run("equip HelmetBronze", "give HelmetBronze 1 3");
            host.Run(Helm, Cell(2, 0));
            Assert.Equal("(0, 4) Bronze helmet q3 durability 100% [worn]", At(host, 0, 4));
            Assert.Equal("(6, 0) Bronze helmet q2 durability 100%", At(host, 6, 0));

            // From a chest, the piece lands in its cell and is worn.
            host.Run("chest", ChestCell(3, 0), Util);
            Assert.Equal("(4, 4) Megingjord [worn]", At(host, 4, 4));
        }

        [Fact]
        public void GraveIsTakenWhenWhatSpillsFitsTheVisibleRowsAndTheWeightIsCarried()
        {
            using var host = new HostSession();
            host.Run("equip HelmetBronze", "equip ArmorBronzeChest", "key Tab", Cell(6, 0), Arrow1, Cell(7, 0), Potion1,
                Cell(0, 1), Food1, "key Tab", "die", "respawn");
            // Sword, shield, leggings, cape and wood spill into the visible rows; the rest goes back to its own cell.
            host.Run("give Wood 150");
            Assert.Contains("The grave's items do not fit.", host.Run("grave"));
            // 5 empty visible cells, and the helmet cell is taken by a new helmet: 6 spill.
            host.Run("drop Wood", "drop Wood", "give Torch 26", "give HelmetBronze", "equip HelmetBronze");
            Assert.Contains("The grave's items do not fit.", host.Run("grave"));
            host.Run("drop Torch");
            Assert.Contains("Took the grave: 10 items.", host.Run("grave"));
            Assert.Equal("(0, 4) Bronze helmet q1 durability 100% [worn]", At(host, 0, 4));
            Assert.Equal("(1, 4) Bronze plate cuirass q1 durability 100% [worn]", At(host, 1, 4));
            Assert.Contains("Bronze helmet q2 durability 100%", host.Run("items"));
        }

        [Fact]
        public void HiddenRowsAreNoRoomForTheGame()
        {
            using var host = new HostSession();
            host.Run("key Tab", Cell(6, 0), Arrow1, "key Tab");
            // Wood goes to the lowest visible row, not to the bottom hidden one.
            Assert.Contains("Gave 60 Wood (new stacks at (1, 3)).", host.Run("give Wood 60"));
            host.Run("give Torch 22");
            Assert.Contains("0 empty, 100% used", host.Run("items"));
            // A torch does not stack: the game asks HaveEmptySlot whether a cell is left.
            Assert.Contains("[Message] Your inventory is full", host.Run("give Torch"));
            Assert.Contains("Gave 20 Wood.", host.Run("give Wood 20"));
            // Stack all into a chest leaves the arrows in their slot.
            host.Run("chest", "click 770 230");
            Assert.Equal("(0, 5) Flint arrow x40", At(host, 0, 5));
            Assert.Equal("", At(host, 0, 3));
        }
    }
}
