namespace CreatureDiscomforts.Survey
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using BepInEx;
    using UnityEngine;

    /// <summary>Dev tool: walks every InteractablePreset with a retailItem and records
    /// its category, price, brand, non-zero effects and the shops that sell it.
    /// Logged, and written as CreatureDiscomforts-shop.tsv in BepInEx/.</summary>
    public static class ShopSurvey
    {
        // Every RetailItemPreset float I can see a game-side effect on. Each row is
        // (column name, getter) - the TSV header and the rows share it, so
        // a new stat is one line in here rather than three.
        private static readonly (string Name, Func<RetailItemPreset, float> Get)[] Effects =
        {
            ("nourishment", r => r.nourishment),
            ("hydration", r => r.hydration),
            ("alertness", r => r.alertness),
            ("energy", r => r.energy),
            ("wellRested", r => r.wellRested),
            ("excitement", r => r.excitement),
            ("chores", r => r.chores),
            ("hygiene", r => r.hygiene),
            ("bladder", r => r.bladder),
            ("heat", r => r.heat),
            ("wet", r => r.wet),
            ("drunk", r => r.drunk),
            ("sick", r => r.sick),
            ("headache", r => r.headache),
            ("starchAddiction", r => r.starchAddiction),
            ("poisoned", r => r.poisoned),
            ("numb", r => r.numb),
            ("bleeding", r => r.bleeding),
            ("bruised", r => r.bruised),
            ("blackEye", r => r.blackEye),
            ("brokenLeg", r => r.brokenLeg),
            ("blackedOut", r => r.blackedOut),
            ("breath", r => r.breath),
            ("health", r => r.health),
        };

        // How many retailers to show per item in the log; the full list is in
        // the TSV. Enough to answer "can I buy this anywhere" without scrolling a mile.
        private const int ShownSellers = 5;

        /// Preset name to every shop selling it, as "Name (address) price".
        private static Dictionary<string, List<string>> Sellers()
        {
            // Keyed by preset name with "" standing in for a null preset, so entries with no
            // preset still land in one bucket rather than throwing.
            var map = new Dictionary<string, List<string>>();
            // Before the city is built there is no directory; the survey then reports every item
            // as not sold instead of failing.
            var dir = CityData.Instance?.companyDirectory;
            if (dir == null) return map;
            foreach (var company in dir)
            {
                // Companies without a price list sell nothing and are skipped, so a null company
                // never reaches the label below.
                if (company?.prices == null) continue;
                // Shops are often "Locker2" or similar; add the address when it's given.
                var label = company.address?.name is string a && a.Length > 0 && a != company.name
                    ? $"{company.name} ({a})"
                    : company.name;
                foreach (var kvp in company.prices)
                {
                    var key = kvp.Key?.presetName ?? "";
                    // One list per preset, created on first sight; a shop pricing the same preset
                    // twice is listed twice.
                    if (!map.TryGetValue(key, out var shops)) map[key] = shops = new List<string>();
                    shops.Add($"{label} cr{kvp.Value}");
                }
            }
            return map;
        }

        public static void Run()
        {
            // The preset dictionary is only filled once the game has loaded its data, so running
            // too early just warns and returns.
            var dict = Toolbox.Instance?.objectPresetDictionary;
            if (dict == null)
            {
                Plugin.Log.LogWarning("[shop] no preset dictionary yet");
                return;
            }

            var sellers = Sellers();
            var shown = new List<(string Category, string Name, string Human, string Tsv)>();
            foreach (var kvp in dict)
            {
                var preset = kvp.Value;
                var retail = preset?.retailItem;
                if (retail == null) continue;

                // Only non-zero stats are shown in the log line; the TSV below still writes every
                // column so rows stay aligned with the header.
                var effects = Effects
                    .Select(e => (e.Name, Value: e.Get(retail)))
                    .Where(e => e.Value != 0f)
                    .ToList();

                var category = retail.menuCategory;
                var value = preset.value;
                // A fixed price prints once, a range as min-max, e.g. (12, 12) gives "12" and (8,
                // 15) gives "8-15".
                var amount = value.x == value.y ? $"{value.x:0}" : $"{value.x:0}-{value.y:0}";
                var brand = string.IsNullOrEmpty(retail.brandName) ? "" : $" [{retail.brandName}]";
                var effectStr = effects.Count == 0
                    ? "(no effect)"
                    : string.Join(", ", effects.Select(e => $"{e.Name} {e.Value:+0.##;-0.##}"));

                // Same "" key as Sellers uses for a null name, so the two lookups agree.
                sellers.TryGetValue(preset.presetName ?? "", out var shops);
                shops ??= new List<string>();
                // The log lists at most ShownSellers shops and marks the rest with "; ...", e.g. 7
                // shops shows 5 then "; ...".
                var shopStr = shops.Count == 0
                    ? "not sold"
                    : $"{shops.Count} shops: " + string.Join("; ", shops.Take(ShownSellers))
                      + (shops.Count > ShownSellers ? "; ..." : "");
                // Each row carries both renderings so one sort orders the log and the file
                // identically.
                shown.Add((category.ToString(), kvp.Key, $"[shop] {category,-10} {kvp.Key}{brand}  cr{amount}  {effectStr}\n"
                           + $"[shop]            at {shopStr}",
                       string.Join("\t",
                           new[]
                           {
                               category.ToString(), kvp.Key, retail.brandName ?? "",
                               value.x.ToString("0"), value.y.ToString("0"),
                               retail.isConsumable.ToString(), preset.consumableAmount.ToString("0.##"),
                               shops.Count.ToString(), string.Join("; ", shops)
                           }.Concat(Effects.Select(e => e.Get(retail).ToString("0.###"))))));
            }
            // Ordinal sort by category, then preset key, so the output order does not depend on
            // culture or dictionary order.
            shown.Sort((a, b) => string.CompareOrdinal(a.Category, b.Category) is int c && c != 0
                ? c : string.CompareOrdinal(a.Name, b.Name));
            foreach (var row in shown) Plugin.Log.LogInfo(row.Human);
            Plugin.Log.LogInfo($"[shop] {shown.Count} retail items");

            var tsv = new StringBuilder();
            // Header columns must match the row's fixed fields in the same order, followed by
            // Effects in table order.
            tsv.AppendLine(string.Join("\t",
                new[] { "category", "preset", "brand", "priceMin", "priceMax", "consumable", "amount", "shops", "soldAt" }
                    .Concat(Effects.Select(e => e.Name))));
            foreach (var row in shown) tsv.AppendLine(row.Tsv);
            var path = Path.Combine(Paths.BepInExRootPath, "CreatureDiscomforts-shop.tsv");
            // Overwrites the previous table on every run.
            File.WriteAllText(path, tsv.ToString());
            Plugin.Log.LogInfo($"[shop] table -> {path}");
        }
    }
}
