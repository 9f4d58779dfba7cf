using System.Collections.Generic;
using HarmonyLib;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Runs once per session data load; the saved originals stay keyed by preset name so a second pass
/// cannot overwrite them with the zeroed values.
/// </summary>
public static class Shelf
{
    private const float StrongDrink = 1f;
    private const float Caffeinated = 0.5f;
    private static bool _done;
    private static readonly Dictionary<string, float> _alertness = new();

    // The alertness a drink gave before its caffeine was taken off the retail item.
    public static float OriginalAlertness(InteractablePreset preset) =>
        preset.presetName != null && _alertness.TryGetValue(preset.presetName, out var original)
            ? original
            : preset.retailItem?.alertness ?? 0f;

    // Once, after the shelf is built. Caffeine is taken off the drinks, then strong drinks
    // dehydrate and tire, no drink sobers you up, and no hydrating drink cancels painkillers.
    public static void Apply()
    {
        if (_done) return;
        var presets = Toolbox.Instance?.objectPresetDictionary;
        // The dictionary can be empty before the toolbox is filled, so the once-flag is set only
        // after a usable shelf is found, letting a later call retry.
        if (presets == null || presets.Count == 0) return;
        _done = true;

        // Decaffeination runs even when realistic drinks are off, so the remembered alertness does
        // not depend on that setting.
        DecaffeinateShelf(presets);
        if (!Plugin.Cfg.RealisticDrinks.Value)
        { Plugin.Log.LogInfo("[me] shelf: vanilla drinks kept"); return; }

        var thirst = Plugin.Cfg.StrongDrinkThirst.Value;
        var tiring = Plugin.Cfg.StrongDrinkTiring.Value;
        int strong = 0, awake = 0, clears = 0;
        foreach (var preset in presets.Values)
        {
            var item = preset?.retailItem;
            if (item == null) continue;

            // A strong drink's hydration and energy are overwritten, not added to, so with thirst
            // 0.2 and tiring 0.1 any such drink gives -0.2 and -0.1.
            if (item.drunk >= StrongDrink) { item.hydration = -thirst; item.energy = -tiring; strong++; }
            if (item.drunk < 0f) { item.drunk = 0f; awake++; }
            // Runs after the strong-drink step, so a strong drink made dehydrating keeps its
            // negative numb.
            if (item.numb < 0f && item.hydration > 0f) { item.numb = 0f; clears++; }
        }
        Plugin.Log.LogInfo($"[me] shelf: {strong} strong drinks now dehydrate, {awake} no longer sober you up, {clears} no longer cancel painkillers");
    }

    // Caffeine changes how you think, so what a coffee is worth focuses you through alertness.
    // The original value is remembered by preset name and the item's own alertness is zeroed.
    private static void DecaffeinateShelf(Il2CppSystem.Collections.Generic.Dictionary<string, InteractablePreset> presets)
    {
        if (!Plugin.Cfg.CaffeineFocus.Value) return;
        int moved = 0;
        foreach (var preset in presets.Values)
        {
            var item = preset?.retailItem;
            // Smoked items and anything under 0.5 alertness keep their own value; only drinks at
            // or above it count as caffeinated.
            if (item == null || Model.Substances.IsSmoked(preset) || item.alertness < Caffeinated) continue;
            // Without a name the value could not be found again, so such a drink is left as it is.
            if (preset.presetName == null || _alertness.ContainsKey(preset.presetName)) continue;

            _alertness[preset.presetName] = item.alertness;
            item.alertness = 0f;
            moved++;
        }
        Plugin.Log.LogInfo($"[me] shelf: {moved} caffeinated drinks no longer focus you directly, the caffeine does");
    }
}
