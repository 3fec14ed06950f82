/*
 * Keeps named layouts of element placements in one JSON file in the BepInEx config folder, and
 * serves the active layout's placements to callers. Load rebuilds the in-memory file from disk: it
 * repairs what it reads, and starts fresh when the file has an older version or cannot be read.
 * Save writes through a temporary file and records the file's write time, so ReloadIfChangedOnDisk
 * can tell outside edits from its own. Set, Remove and ResetActive only mark the state dirty,
 * leaving SaveIfDirty or SaveIfDirtyFor to write it later. Create, clone, rename, select and
 * delete save at once, and ChangeCount rises on each load and on every layout-level change.
 */
using System;
using System.Collections.Generic;

using BepInEx;

using Newtonsoft.Json;

using UnityEngine;

using Formatting = Newtonsoft.Json.Formatting;

namespace DraggableUI
{
    /// <summary>
    /// Static state shared by all callers: one LayoutFile in memory, a dirty flag with the time it
    /// was set, and the last write time seen on disk.
    /// </summary>
    internal static class LayoutStore
    {
        /// <summary>
        /// Files with a lower version are not migrated; Load keeps a copy of them and starts from
        /// an empty Default layout instead.
        /// </summary>
        public const int CurrentVersion = 3;
        public const string DefaultLayoutName = "Default";
        /// <summary>
        /// Counted after trimming; a 40-character name passes and a 41-character one is rejected by
        /// Validate.
        /// </summary>
        public const int MaxNameLength = 40;

        /// <summary>
        /// Starts as a file with one empty Default layout, so lookups work before Load runs.
        /// </summary>
        private static LayoutFile file = NewFile();
        public static string FilePath
        {
            // Built on each call from BepInEx's config folder; Save appends .tmp to this path, and
            // Load appends .bak or .vN.bak for its copies.
            get { return System.IO.Path.Combine(Paths.ConfigPath, "privozo.draggableui.layouts.json"); }
        }
        /// <summary>
        /// Write time of the file as last loaded or saved by this process; MinValue when no file
        /// existed at Load.
        /// </summary>
        private static DateTime lastKnownWriteUtc = DateTime.MinValue;
        private static bool dirty = false;
        /// <summary>
        /// Unscaled time at which dirty last went from false to true; later MarkDirty calls keep
        /// this time, so the save delay counts from the first pending change.
        /// </summary>
        private static float dirtySince = 0f;
        /// <summary>Name of the layout in use; its placements are what the game sees.</summary>
        public static string ActiveName => file.active;
        /// <summary>Bumped whenever the layouts or the active layout may have changed.</summary>
        public static int ChangeCount { get; private set; } = 0;

        /// <summary>
        /// One element's saved placement as it appears in the JSON; x and y are read back as
        /// Placement.Position.
        /// </summary>
        public sealed class PlacementJson
        {
            public float x;
            public float y;
            /// <summary>Null in files written before scaling existed; treated as not scaled.</summary>
            public float? scale;
            /// <summary>Null unless the placement carries an anchor frame.</summary>
            public AnchorsJson anchors;
        }
        /// <summary>
        /// Anchor frame flattened into six floats, so it is stored as plain JSON numbers.
        /// </summary>
        public sealed class AnchorsJson
        {
            public float minX;
            public float minY;
            public float maxX;
            public float maxY;
            public float pivotX;
            public float pivotY;
            public static AnchorsJson From(AnchorFrame frame)
            {
                return new AnchorsJson
                {
                    minX = frame.AnchorMin.x, minY = frame.AnchorMin.y,
                    maxX = frame.AnchorMax.x, maxY = frame.AnchorMax.y,
                    pivotX = frame.Pivot.x, pivotY = frame.Pivot.y
                };
            }
            public AnchorFrame ToFrame()
            {
                return new AnchorFrame
                {
                    AnchorMin = new Vector2(minX, minY),
                    AnchorMax = new Vector2(maxX, maxY),
                    Pivot = new Vector2(pivotX, pivotY)
                };
            }
            /// <summary>
            /// A separate instance, so a cloned layout does not share anchor objects with its
            /// source.
            /// </summary>
            public AnchorsJson Copy()
            {
                return new AnchorsJson
                {
                    minX = minX, minY = minY, maxX = maxX, maxY = maxY,
                    pivotX = pivotX, pivotY = pivotY
                };
            }
        }
        /// <summary>
        /// Root JSON object: layouts maps each layout name to a map from element key to placement.
        /// </summary>
        public sealed class LayoutFile
        {
            public int version = CurrentVersion;
            public string active = DefaultLayoutName;
            public Dictionary<string, Dictionary<string, PlacementJson>> layouts = new Dictionary<string, Dictionary<string, PlacementJson>>();
        }

        /// <summary>
        /// A new list of the layout names, sorted ignoring case, so callers can change it without
        /// touching the store.
        /// </summary>
        public static List<string> Names()
        {
            return SortedNames(file);
        }
        /// <summary>
        /// Placement count of the named layout; 0 for a null name, an unknown name or a null map.
        /// The lookup is exact, unlike FindName.
        /// </summary>
        public static int CountIn(string name)
        {
            Dictionary<string, PlacementJson> map;
            if (name == null || !file.layouts.TryGetValue(name, out map) || map == null) return 0;
            return map.Count;
        }
        /// <summary>Saved placements whose stored anchors no longer match those of the live element.</summary>
        public static int CountIgnoredIn(string name, Func<string, AnchorFrame?> frameOf)
        {
            Dictionary<string, PlacementJson> map;
            if (name == null || !file.layouts.TryGetValue(name, out map) || map == null) return 0;
            int ignored = 0;
            foreach (var entry in map)
            {
                // Entries without stored anchors never count, and neither do elements for which
                // frameOf returns null.
                if (entry.Value == null || entry.Value.anchors == null) continue;
                AnchorFrame? live = frameOf(entry.Key);
                if (live != null && !entry.Value.anchors.ToFrame().Matches(live.Value)) ignored++;
            }
            return ignored;
        }
        /// <summary>The stored name matching this one, ignoring case; null if there is none.</summary>
        public static string FindName(string name)
        {
            return FindName(file, name);
        }
        /// <summary>
        /// Resets state first (fresh file, clean flag, ChangeCount bumped), so a missing or broken
        /// file leaves the store on the empty Default layout.
        /// </summary>
        public static void Load()
        {
            file = NewFile();
            dirty = false;
            ChangeCount++;
            UiElement.ForgetReportedFrames();
            string path = FilePath;
            if (!System.IO.File.Exists(path))
            {
                // With MinValue here, a file that appears later differs from it, so
                // ReloadIfChangedOnDisk loads it.
                lastKnownWriteUtc = DateTime.MinValue;
                Plugin.Log.LogInfo("No layouts file yet; it will be created at " + path + " on the first change. Active layout: " + ActiveName);
                return;
            }
            try
            {
                // Taken before reading, so a write that lands during the read leaves the newer
                // time unrecorded and causes another reload later.
                lastKnownWriteUtc = System.IO.File.GetLastWriteTimeUtc(path);
                LayoutFile loaded = JsonConvert.DeserializeObject<LayoutFile>(System.IO.File.ReadAllText(path));
                // A null result is treated like unreadable text and goes through the backup path
                // below.
                if (loaded == null) throw new System.IO.InvalidDataException("file is empty");

                // A version 2 file, for example, is kept as path.v2.bak and replaced by an empty
                // layout; files of the current or a higher version load as they are.
                if (loaded.version < CurrentVersion)
                {
                    StartFreshFrom(path, loaded.version); return;
                }
                Normalize(loaded);
                file = loaded;
                Plugin.Log.LogInfo(string.Format("Loaded {0} layout(s) from {1}; active layout: {2}", file.layouts.Count, path, ActiveName));
            }
            catch (Exception exception)
            {
                // The unreadable file stays in place next to its copy; it is overwritten only when
                // something is next saved.
                string backup = path + ".bak";
                try { System.IO.File.Copy(path, backup, true); }
                catch (Exception copyException) { Plugin.Log.LogError("Could not back up the unreadable layouts file: " + copyException.Message); }
                Plugin.Log.LogError("Could not read " + path + " (" + exception.Message + "). A copy was saved as " + backup + "; starting from default placements.");
                file = NewFile();
            }
        }
        /// <summary>
        /// Copies an older-version file aside and starts from an empty Default layout marked dirty,
        /// so the next save replaces the old file.
        /// </summary>
        private static void StartFreshFrom(string path, int oldVersion)
        {
            string kept = path + ".v" + oldVersion + ".bak";
            try { System.IO.File.Copy(path, kept, true); }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning("Could not keep a copy of the old layouts file as " + kept + " (" + exception.Message + "); it is replaced on the first change.");
                // Without a copy the store is not marked dirty, so the old file stays on disk
                // until some other change causes a save.
                file = NewFile(); return;
            }
            file = NewFile();
            Plugin.Log.LogInfo(string.Format(
                    "Layouts are now picked by name in edit mode instead of following the screen resolution. "
                            + "The old per-resolution layouts file (version {0}) was kept as {1}; starting from one empty layout named {2}.",
                    oldVersion, kept, DefaultLayoutName));
            MarkDirty();
        }
        /// <summary>
        /// Repairs a loaded file in place: null maps become empty, an empty file gains Default, and
        /// active is rewritten to the stored spelling of an existing layout.
        /// </summary>
        private static void Normalize(LayoutFile loaded)
        {
            if (loaded.layouts == null) loaded.layouts = new Dictionary<string, Dictionary<string, PlacementJson>>();
            var keys = new List<string>();
            foreach (var entry in loaded.layouts)
                if (entry.Value == null) keys.Add(entry.Key);
            foreach (string key in keys)
                loaded.layouts[key] = new Dictionary<string, PlacementJson>();
            if (loaded.layouts.Count == 0)
                loaded.layouts[DefaultLayoutName] = new Dictionary<string, PlacementJson>();
            // FindName trims and ignores case, so an active value of " default " resolves to the
            // stored key Default.
            string active = FindName(loaded, loaded.active);
            if (active == null)
            {
                List<string> sorted = SortedNames(loaded);
                // sorted cannot be empty here, because an empty map was given a Default entry just
                // above; names b and A sort as A, b.
                active = sorted[0];
                Plugin.Log.LogWarning("The layouts file names \"" + loaded.active + "\" as the active layout, but there is no such layout; using \"" + active + "\"");
            }
            loaded.active = active;
        }
        private static LayoutFile NewFile()
        {
            // Adds the Default entry to the map that the LayoutFile field initializer already
            // created.
            return new LayoutFile { layouts = { [DefaultLayoutName] = new Dictionary<string, PlacementJson>() } };
        }
        private static List<string> SortedNames(LayoutFile source)
        {
            List<string> names = new List<string>(source.layouts.Keys);
            names.Sort(System.StringComparer.OrdinalIgnoreCase);
            return names;
        }
        /// <summary>
        /// A linear scan, because the dictionary compares keys by case; the first key that is equal
        /// ignoring case is returned.
        /// </summary>
        private static string FindName(LayoutFile source, string name)
        {
            if (name == null) return null;
            string wanted = name.Trim();
            foreach (string stored in source.layouts.Keys)
                if (string.Equals(stored, wanted, System.StringComparison.OrdinalIgnoreCase))
                    return stored;
            return null;
        }
        /// <summary>
        /// Writes the whole file to path.tmp first and then swaps it in, so a failed write leaves
        /// the previous file as it was.
        /// </summary>
        public static void Save()
        {
            string path = FilePath;
            string temp = path + ".tmp";
            try
            {
                System.IO.File.WriteAllText(temp, JsonConvert.SerializeObject(file, Formatting.Indented));
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError("Could not write " + temp + ": " + exception.Message); return;
            }
            try
            {
                // File.Replace needs an existing target; a first save moves the temp file into
                // place instead.
                if (System.IO.File.Exists(path)) System.IO.File.Replace(temp, path, null);
                else System.IO.File.Move(temp, path);
            }
            catch (Exception exception)
            {
                // When replace or move throws, the temp file is copied over the target and then
                // deleted.
                try { System.IO.File.Copy(temp, path, true); System.IO.File.Delete(temp); Plugin.Log.LogDebug("Replacing the layouts file failed (" + exception.Message + "); overwrote it instead"); }
                catch (Exception copyException) { Plugin.Log.LogError("Could not write " + path + ": " + copyException.Message); return; }
            }
            // Recorded after the write, so ReloadIfChangedOnDisk does not mistake this save for an
            // outside change.
            lastKnownWriteUtc = System.IO.File.GetLastWriteTimeUtc(path);
            // Stays set when any write step fails, so a later SaveIfDirty tries again.
            dirty = false;
            Plugin.Log.LogDebug("Saved layouts to " + path);
        }
        public static void SaveIfDirty()
        {
            if (dirty) Save();
        }
        /// <summary>Reloads the file when it was written outside this process since the last known write.
        /// Pending in-memory changes are saved first. Returns true if the file was reloaded.</summary>
        public static bool ReloadIfChangedOnDisk()
        {
            string path = FilePath;
            if (!System.IO.File.Exists(path)) return false;
            DateTime writeTime; try { writeTime = System.IO.File.GetLastWriteTimeUtc(path); } catch (Exception) { return false; }
            // Any difference counts, including an older time, so restoring an earlier copy of the
            // file also causes a reload.
            if (writeTime == lastKnownWriteUtc) return false;
            // A successful save here updates lastKnownWriteUtc, so the check below then skips the
            // reload and the pending in-memory state stays in place of the outside edit.
            SaveIfDirty();
            // The times still differ when there was nothing to save or the save failed, so the
            // file on disk is loaded.
            if (System.IO.File.GetLastWriteTimeUtc(path) == lastKnownWriteUtc) return false;
            Load();
            Plugin.Log.LogInfo("Layouts file changed on disk; reloaded");
            return true;
        }
        /// <summary>Marks in-memory state as changed without saving it yet.</summary>
        public static void MarkDirty()
        {
            if (!dirty) dirtySince = UnityEngine.Time.unscaledTime;
            dirty = true;
        }
        /// <summary>Saves only if something has been pending for at least <paramref name="seconds"/>,
        /// so an in-progress drag is not written every frame but is persisted within that window.</summary>
        public static void SaveIfDirtyFor(float seconds)
        {
            // With seconds = 0.5, a change made at time 10.0 is saved by the first call at 10.5 or
            // later; further changes before then do not push that point back.
            if (dirty && UnityEngine.Time.unscaledTime - dirtySince >= seconds) Save();
        }

        /// <summary>Checks a name typed by the player: non-empty, short, printable, not taken.</summary>
        public static bool ValidateNewName(string name, out string cleaned, out string error)
        {
            return Validate(name, null, out cleaned, out error);
        }
        /// <summary>
        /// allowedExisting is the one stored name the new name may match, as used by rename; it is
        /// null for new layouts.
        /// </summary>
        private static bool Validate(string name, string allowedExisting, out string cleaned, out string error)
        {
            // Trimmed first, so a name of only spaces counts as empty and the length is measured
            // without surrounding blanks.
            cleaned = (name ?? "").Trim();
            error = null;
            if (cleaned.Length == 0) error = "Type a name for the layout.";
            else if (cleaned.Length > MaxNameLength) error = string.Format("A layout name can be at most {0} characters long.", MaxNameLength);
            else if (HasControlCharacter(cleaned)) error = "A layout name cannot contain control characters.";
            else
            {
                // The match ignores case, so Combat is taken when combat exists.
                string taken = FindName(cleaned);
                // Renaming onto its own name, only differing in case, is fine.
                if (taken != null && taken != allowedExisting) error = "There is already a layout named \"" + taken + "\".";
            }
            return error == null;
        }
        /// <summary>
        /// Any character for which char.IsControl is true, such as a tab or a newline, makes the
        /// name fail.
        /// </summary>
        private static bool HasControlCharacter(string text)
        {
            for (int index = 0; index < text.Length; index++)
                if (char.IsControl(text[index])) return true;
            return false;
        }
        public static bool TryCreate(string name, out string created, out string error)
        {
            if (!ValidateNewName(name, out created, out error)) return false;
            // created is the trimmed name from validation and matches no key even ignoring case,
            // so this never overwrites a layout.
            file.layouts[created] = new Dictionary<string, PlacementJson>();
            // The new layout becomes active and is saved at once, unlike placement edits, which
            // only mark the state dirty.
            file.active = created;
            ChangeCount++;
            Save();
            return true;
        }
        /// <summary>Creates a layout holding a copy of the active one's placements.</summary>
        public static bool TryClone(string name, out string created, out string error)
        {
            if (!ValidateNewName(name, out created, out error)) return false;
            var copy = new Dictionary<string, PlacementJson>();
            Dictionary<string, PlacementJson> source;
            // A missing or null active map gives an empty clone, and null entries are dropped
            // rather than copied.
            if (file.layouts.TryGetValue(file.active, out source) && source != null)
                foreach (var entry in source)
                {
                    if (entry.Value == null) continue;
                    // Fields go into new objects, so later edits to either layout do not reach the
                    // other.
                    copy[entry.Key] = new PlacementJson
                    {
                        x = entry.Value.x, y = entry.Value.y, scale = entry.Value.scale,
                        anchors = entry.Value.anchors == null ? null : entry.Value.anchors.Copy()
                    };
                }
            file.layouts[created] = copy;
            file.active = created;
            ChangeCount++;
            Save();
            return true;
        }
        public static bool TryRename(string name, out string renamed, out string previous, out string error)
        {
            previous = file.active;
            // Passing the current name as allowed lets a case-only rename, such as combat to
            // Combat, pass validation.
            if (!Validate(name, previous, out renamed, out error)) return false;
            // An exact match means nothing changed, so there is no save and no ChangeCount bump.
            if (renamed == previous) return true;
            Dictionary<string, PlacementJson> map;
            if (!file.layouts.TryGetValue(previous, out map) || map == null) map = new Dictionary<string, PlacementJson>();
            // The placements map itself moves to the new key; its entries are not copied.
            file.layouts.Remove(previous);
            file.layouts[renamed] = map;
            file.active = renamed;
            ChangeCount++;
            Save();
            return true;
        }
        public static bool TrySelect(string name, out string selected, out string error)
        {
            // Case and surrounding spaces are ignored; selecting the layout that is already active
            // succeeds without saving.
            selected = FindName(name);
            if (selected == null) { error = "There is no layout named \"" + (name ?? "").Trim() + "\"."; return false; }
            error = null;
            if (selected != file.active)
            {
                file.active = selected;
                ChangeCount++;
                Save();
            }
            return true;
        }
        public static bool TryDelete(string name, out string deleted, out bool activeChanged, out string error)
        {
            activeChanged = false;
            deleted = FindName(name);
            if (deleted == null) { error = "There is no layout named \"" + (name ?? "").Trim() + "\"."; return false; }
            // At least one layout is kept, so there is always one left to become active.
            if (file.layouts.Count <= 1) { error = "The last layout cannot be deleted; create another one first."; return false; }
            error = null;
            file.layouts.Remove(deleted);
            if (deleted == file.active)
            {
                // The first remaining name in case-insensitive order takes over; deleting the
                // active B from A, B, C selects A.
                file.active = SortedNames(file)[0];
                activeChanged = true;
            }
            ChangeCount++;
            Save();
            return true;
        }
        /// <summary>
        /// Reads only from the active layout; returns false when that layout or this element's
        /// entry is missing or null.
        /// </summary>
        public static bool TryGet(string elementKey, out Placement placement)
        {
            Dictionary<string, PlacementJson> map;
            PlacementJson entry;
            if (file.layouts.TryGetValue(file.active, out map) && map != null && map.TryGetValue(elementKey, out entry) && entry != null)
            {
                // Null, zero or negative stored scales all become 0, the value that Placement gets
                // for a file without a scale.
                float scale = entry.scale != null && entry.scale.Value > 0f ? entry.scale.Value : 0f;
                placement = new Placement(new Vector2(entry.x, entry.y), scale);
                if (entry.anchors != null) placement.Frame = entry.anchors.ToFrame();
                return true;
            }
            placement = default(Placement);
            return false;
        }
        /// <summary>
        /// Replaces any earlier entry for the element with a new object, and recreates the active
        /// map if it is missing; saving is left to the dirty timer.
        /// </summary>
        public static void Set(string elementKey, Placement placement)
        {
            Dictionary<string, PlacementJson> map;
            if (!file.layouts.TryGetValue(file.active, out map) || map == null)
            {
                map = new Dictionary<string, PlacementJson>();
                file.layouts[file.active] = map;
            }
            // Anchors are stored only when Frame has a value, so a placement without a frame is
            // read back without one.
            map[elementKey] = new PlacementJson { x = placement.Position.x, y = placement.Position.y, scale = placement.Scale, anchors = placement.Frame != null ? AnchorsJson.From(placement.Frame.Value) : null };
            MarkDirty();
        }
        public static bool Remove(string elementKey)
        {
            Dictionary<string, PlacementJson> map;
            // An unknown key changes nothing and leaves the state clean.
            if (file.layouts.TryGetValue(file.active, out map) && map != null && map.Remove(elementKey))
            {
                MarkDirty();
                return true;
            }
            return false;
        }
        /// <summary>Drops every placement in the active layout; the others are untouched. Returns how
        /// many were dropped.</summary>
        public static int ResetActive()
        {
            Dictionary<string, PlacementJson> map;
            if (!file.layouts.TryGetValue(file.active, out map) || map == null) return 0;
            int count = map.Count;
            map.Clear();
            // An already empty layout is not marked dirty, so no save follows.
            if (count > 0) MarkDirty();
            return count;
        }
    }
}
