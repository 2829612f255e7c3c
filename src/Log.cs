/*
 * Keeps the decision log shown in the menu, with a separate file for each game save slot. Add
 * first syncs to the current slot, appends a dated entry, trims the list and rewrites that slot's
 * file. SyncSlot clears the list and reloads from disk whenever the slot name changes. Entries are
 * stored one per line as tab-separated fields with a "v1" tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AutoLegacy
{
    internal class DEntry
    {
        public string Date;     // in-game date, e.g. "Y1 M3"
        public string Module;   // heal / marry / aquarium...
        public string Text;
    }

    internal static class DLog
    {
        /// <summary>
        /// Shared with the menu, which reads it in the same list order; it holds at most 400
        /// entries after each Add.
        /// </summary>
        internal static readonly List<DEntry> Entries = new List<DEntry>();
        /// <summary>
        /// Slot name the entries belong to; null until the first sync or save.
        /// </summary>
        private static string _slot;

        internal static string GameDate()
        {
            try
            {
                List<int> t = Mainload.Time_now;
                // Returns "" when game time is missing or shorter than two values.
                if (t != null && t.Count >= 2) return "Y" + t[0] + " M" + t[1];
            }
            catch { }
            return "";
        }

        internal static void Add(string module, string text)
        {
            try
            {
                // Each entry first loads the current slot's log, so a newly loaded save's log is
                // neither overwritten nor given another save's entries.
                SyncSlot();
                Entries.Add(new DEntry { Date = GameDate(), Module = module, Text = text });
                // The oldest entries are removed from the front; example: 401 entries drop to 400
                // by removing index 0.
                if (Entries.Count > 400) Entries.RemoveRange(0, Entries.Count - 400);
                if (AutoLegacyPlugin.Log != null) AutoLegacyPlugin.Log.LogInfo("[" + module + "] " + text);
                Save();
            }
            catch { }
        }

        private static string Slot()
        {
            try
            {
                string n = Mainload.CunDangIndex_now;
                if (!string.IsNullOrEmpty(n))
                {
                    // Characters not allowed in file names become "_" so the slot name can be part
                    // of a file path.
                    foreach (char c in Path.GetInvalidFileNameChars()) n = n.Replace(c, '_');
                    return n;
                }
            }
            catch { }
            // Used when no slot index is set, so logs written before a save is loaded share one
            // file.
            return "default";
        }

        private static string FilePath(string slot)
        {
            // Files sit in the BepInEx config folder, one per slot.
            return Path.Combine(BepInEx.Paths.ConfigPath, "AutoLegacy.Log." + slot + ".txt");
        }

        /// <summary>
        /// Runs before each entry and at the start of each month tick. A change of slot swaps in
        /// that slot's log, so one save's entries never show in another.
        /// </summary>
        internal static void SyncSlot()
        {
            string s = Slot();
            if (s == _slot) return;
            _slot = s;
            // The list is cleared before loading, so entries from the previous slot don't mix with
            // the new one.
            Entries.Clear();
            Load(s);
        }

        internal static void Save()
        {
            try
            {
                // Falls back to the current slot if Save runs before any sync.
                if (_slot == null) _slot = Slot();
                StringBuilder sb = new StringBuilder();
                foreach (DEntry e in Entries)
                    sb.AppendLine("v1\t" + e.Date + "\t" + e.Module + "\t" + (e.Text ?? "").Replace('\t', ' ').Replace('\n', ' '));
                File.WriteAllText(FilePath(_slot), sb.ToString());
            }
            catch { }
        }

        internal static void Load(string slot)
        {
            try
            {
                string path = FilePath(slot);
                if (!File.Exists(path)) return;
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] f = line.Split('\t');
                    // Lines with fewer than four fields or a tag other than "v1" are skipped; any
                    // extra fields are ignored.
                    if (f.Length < 4 || f[0] != "v1") continue;
                    Entries.Add(new DEntry { Date = f[1], Module = f[2], Text = f[3] });
                }
            }
            catch { }
        }
    }
}
