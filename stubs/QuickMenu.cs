// Stand-in for the outside quick-menu plug-in: it keeps the entries other plug-ins hand it,
// opening it lists each entry whose label callback gives a label, and choosing a label runs
// that entry's action.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuickMenu
{
    public static class Menu
    {
        private static readonly List<(string Id, Func<string> Label, Action Action)> Entries = new();

        /// <summary>Adds an entry, or replaces the one with the same id.</summary>
        public static void Add(string id, Func<string> label, Action action)
        {
            Entries.RemoveAll(e => e.Id == id);
            Entries.Add((id, label, action));
        }

        /// <summary>The labels the menu shows now: entries whose callback gives none are hidden.</summary>
        public static List<string> Open() =>
            Entries.Select(e => e.Label()).Where(l => !string.IsNullOrEmpty(l)).ToList();

        /// <summary>Runs the shown entry with this label; false when none is shown.</summary>
        public static bool Choose(string label)
        {
            var entry = Entries.FirstOrDefault(e => !string.IsNullOrEmpty(label) && e.Label() == label);
            if (entry.Action == null) return false;
            entry.Action();
            return true;
        }
    }
}
