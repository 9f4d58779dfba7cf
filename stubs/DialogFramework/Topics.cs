// Stand-in for the Dialog Framework add-on's topics: it keeps the dialog names placed under
// each topic and the pin each name was given.
using System.Collections.Generic;

namespace DialogFramework
{
    /// <summary>How high a pinned option stands in its topic.</summary>
    public enum PinPriority { None, High }

    public static class Topics
    {
        /// <summary>The dialog names placed under each topic, by topic.</summary>
        public static Dictionary<string, List<string>> Placed { get; } = new();

        /// <summary>The pin of each pinned dialog name.</summary>
        public static Dictionary<string, PinPriority> Pins { get; } = new();

        /// <summary>Places the names under the topic, each once.</summary>
        public static void Place(string topic, string[] names)
        {
            if (!Placed.TryGetValue(topic, out var list)) Placed[topic] = list = new List<string>();
            foreach (var name in names)
                if (!list.Contains(name)) list.Add(name);
        }

        public static void Pin(string name, PinPriority priority) => Pins[name] = priority;
    }
}
