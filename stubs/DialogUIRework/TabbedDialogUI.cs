// Stand-in for the DialogUIRework add-on's tabbed dialog: it keeps the dialog ids placed in
// each tab.
using System.Collections.Generic;

namespace DialogUIRework
{
    public static class TabbedDialogUI
    {
        /// <summary>The dialog ids placed in each tab, by tab name.</summary>
        public static Dictionary<string, List<string>> Tabs { get; } = new();

        /// <summary>Places the ids in the tab, each once.</summary>
        public static void AddIDs(string tab, string[] ids)
        {
            if (!Tabs.TryGetValue(tab, out var list)) Tabs[tab] = list = new List<string>();
            foreach (var id in ids)
                if (!list.Contains(id)) list.Add(id);
        }
    }
}
