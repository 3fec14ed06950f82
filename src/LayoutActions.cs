namespace DraggableUI
{
    /// <summary>
    /// The five things the layout panel and the console do.
    /// </summary>
    internal static class LayoutActions
    {
        public static bool Select(string name, out string message)
        {
            string previous = LayoutStore.ActiveName;
            // On failure the store's message is passed through unchanged.
            if (!LayoutStore.TrySelect(name, out string active, out message)) { return false; }

            message = "Layout \"" + active + "\" is active.";
            // Choosing the layout that is already active does not reapply the pieces.
            if (active != previous) { Activated(message); }
            return true;
        }

        public static bool Create(string name, out string message)
        {
            if (!LayoutStore.TryCreate(name, out string created, out message)) { return false; }

            message = "Created layout \"" + created + "\", with every piece where the game puts it."
                + " It is active now.";
            Activated(message);
            return true;
        }

        /// <summary>The selected layout copied to a new layout, which becomes active.</summary>
        public static bool Clone(string name, out string message)
        {
            // Read before the clone, because a successful clone makes the copy the active layout.
            string source = LayoutStore.ActiveName;
            if (!LayoutStore.TryClone(name, out string created, out message)) { return false; }

            message = "Copied layout \"" + source + "\" to \"" + created + "\", which is active now.";
            Activated(message);
            return true;
        }

        /// <summary>Renames the active layout in place. Every placement stays with it.</summary>
        public static bool Rename(string name, out string message)
        {
            if (!LayoutStore.TryRename(name, out string stored, out string previous, out message))
            {
                return false;
            }

            // A rename to the same name still succeeds; only the message differs.
            message = previous == stored
                ? "Layout \"" + stored + "\" keeps its name."
                : "Renamed layout \"" + previous + "\" to \"" + stored + "\".";
            // A rename changes no placement, so nothing is reapplied.
            Plugin.Log.LogInfo(message);
            return true;
        }

        public static bool Delete(string name, out string message)
        {
            if (!LayoutStore.TryDelete(name, out string deleted, out bool activeChanged, out message))
            {
                return false;
            }

            // Pieces are reapplied only when the deleted layout was the active one.
            if (activeChanged)
            {
                message = "Deleted layout \"" + deleted + "\". \"" + LayoutStore.ActiveName + "\" is active now.";
                Activated(message);
            }
            else
            {
                message = "Deleted layout \"" + deleted + "\".";
                Plugin.Log.LogInfo(message);
            }
            return true;
        }

        /// <summary>
        /// What is active decides what every shown piece returns to, so the shown pieces
        /// cannot be allowed to keep the placements of the layout that just went away.
        /// </summary>
        private static void Activated(string message)
        {
            Plugin.Log.LogInfo(message);
            // Applied to every piece, so pieces without an entry in the new layout return to their
            // defaults too.
            ElementRegistry.ApplyAll(true);
        }
    }
}
