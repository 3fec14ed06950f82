/*
 * Runs the draggableui console command, which manages layouts from the terminal. Run reads the
 * subcommand and a free-text name, then hands the five name-taking subcommands to LayoutActions
 * and prints the message each one fills in. The reset subcommand clears placements through
 * ElementRegistry and saves the store. The where subcommand walks the live pieces and sends each
 * report line to both the log and the console. List output asks LayoutStore for every layout's
 * placement count and ignored count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DraggableUI
{
    /// <summary>
    /// Console commands for the layouts. The same work as the layout panel: select, create,
    /// clone, rename, delete.
    /// </summary>
    internal static class ConsoleCommands
    {
        /// <summary>
        /// Adds the draggableui command to the terminal.
        /// </summary>
        public static void Register()
        {
            // Options is handed over as a delegate that returns the subcommand words, help
            // included.
            new Terminal.ConsoleCommand(
                "draggableui",
                "DraggableUI layouts: list, use NAME, new NAME, clone NAME (copy of the active layout), rename NAME (renames the active layout), delete NAME, reset (active layout back to defaults), where (where every piece is now, against its default and the layout)",
                Run, false, false, false, false, false, false, Options);
        }

        private const string Usage = "draggableui list | use NAME | new NAME | clone NAME | rename NAME | delete NAME | reset | where";

        private static List<string> Options()
        {
            return new List<string> { "list", "use", "new", "clone", "rename", "delete", "reset", "where", "help" };
        }

        private static void Run(Terminal.ConsoleEventArgs args)
        {
            // A bare command falls back to "help", which no case matches, so it reaches the
            // default branch and prints Usage, as any unknown word does; lowercasing lets "USE"
            // match "use".
            string sub = args.Length > 1 ? args.Args[1].ToLowerInvariant() : "help";
            // The name is read for every subcommand, even the ones that ignore it.
            string name = NameArgument(args);

            switch (sub)
            {
                case "list":
                    args.Context.AddString("DraggableUI: active layout \"" + LayoutStore.ActiveName
                        + "\"; layouts: " + Stored());
                    args.Context.AddString("DraggableUI: file " + LayoutStore.FilePath);
                    break;

                case "use":
                case "new":
                case "clone":
                case "rename":
                case "delete":
                    // "draggableui use" with nothing after it stops here with a usage line, before
                    // any layout action runs.
                    if (name.Length == 0)
                    {
                        args.Context.AddString("DraggableUI: usage: draggableui " + sub + " NAME");
                        break;
                    }

                    string message;
                    // Each action writes its message on both success and failure, so one AddString
                    // reports either outcome; the bool results are not used.
                    if (sub == "use") { LayoutActions.Select(name, out message); }
                    else if (sub == "new") { LayoutActions.Create(name, out message); }
                    else if (sub == "clone") { LayoutActions.Clone(name, out message); }
                    else if (sub == "rename") { LayoutActions.Rename(name, out message); }
                    else { LayoutActions.Delete(name, out message); }
                    args.Context.AddString("DraggableUI: " + message);
                    break;

                case "reset":
                    // Placements are cleared first and then saved, so the reset reaches the stored
                    // file.
                    int removed = ElementRegistry.ResetAll();
                    LayoutStore.Save();
                    args.Context.AddString("DraggableUI: layout \"" + LayoutStore.ActiveName
                        + "\" reset (" + removed + " placement(s) forgotten)");
                    break;

                case "where":
                    int pieces = 0;
                    // Where yields lazily, so the count is the number of lines produced, one per
                    // live piece.
                    foreach (string line in Where())
                    {
                        Plugin.Log.LogInfo(line);
                        args.Context.AddString("DraggableUI: " + line);
                        pieces++;
                    }
                    args.Context.AddString("DraggableUI: " + pieces + " piece(s) reported, layout \""
                        + LayoutStore.ActiveName + "\"; the same lines are in the log");
                    break;

                default:
                    args.Context.AddString("DraggableUI: " + Usage);
                    break;
            }
        }

        /// <summary>
        /// Everything after the subcommand, inner spaces kept, so a name with an inner space
        /// is still one name.
        /// </summary>
        private static string NameArgument(Terminal.ConsoleEventArgs args)
        {
            // A null ArgsAll becomes empty, which gives an empty name.
            string all = args.ArgsAll ?? "";
            int space = all.IndexOf(' ');
            // Given "rename My Layout", the first space is at index 6, so the name is "My Layout";
            // with no space the name is empty.
            return space < 0 ? "" : all.Substring(space + 1).Trim();
        }

        private static IEnumerable<string> Where()
        {
            foreach (UiElement element in ElementRegistry.All)
            {
                // Pieces whose IsAlive is false are left out of the report and the count.
                if (!element.IsAlive) { continue; }

                Placement stored;
                // When the active layout has no entry for the key, the report shows "none".
                string entry = LayoutStore.TryGet(element.Key, out stored) ? stored.ToString() : "none";
                yield return element.Key
                    + ": at (" + element.Root.anchoredPosition.x.ToString("0.#")
                    + ", " + element.Root.anchoredPosition.y.ToString("0.#")
                    + ") x" + element.Root.localScale.x.ToString("0.##")
                    + "; default " + element.Default.ToString()
                    + "; layout entry " + entry
                    + "; written by the mod: " + (element.HoldsPlacement ? "yes" : "no");
            }
        }

        private static string Stored()
        {
            // Each name is quoted and followed by its count, such as "Main" (4) or "Main" (4, 1
            // ignored); the ignored part appears only when it is above zero.
            return string.Join(", ", LayoutStore.Names()
                .Select(n =>
                {
                    int ignored = LayoutStore.CountIgnoredIn(n, ElementRegistry.FrameOf);
                    return "\"" + n + "\" (" + LayoutStore.CountIn(n)
                        + (ignored > 0 ? ", " + ignored + " ignored" : "") + ")";
                }).ToArray());
        }
    }
}
