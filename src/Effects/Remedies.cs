/*
 * Keeps, for each symptom, the in-game hour at which medicine relief ends, and lets recent doses
 * of the same medicine shorten that relief. A Harmony prefix on SetConsuming turns a press on a
 * medicine into a single TakeOne. The postfix runs once consuming has really begun: it passes the
 * selected item's preset name to Took, which sets the relief deadlines, and it also notifies Ankle
 * and Substances. Relieved compares those deadlines with the current game time. SaveRelief and
 * SaveDoses copy both dictionaries for the save, and Load replaces them wholesale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BepInEx.Logging;
using CreatureDiscomforts.Model;
using HarmonyLib;
using UnityEngine;
namespace CreatureDiscomforts.Effects;

/// <summary>
/// Medicines that help their sickness up to a point: each relieves some symptoms for a number of
/// in-game hours, and less so with every recent dose.
/// </summary>
public static class Remedies
{
    /// <summary>
    /// Returns false when there is no session or the symptom has never been relieved, and true only
    /// while game time is still before the stored deadline.
    /// </summary>
    public static bool Relieved(string symptom)
    {
        var session = SessionData.Instance;
        return session != null && _until.TryGetValue(symptom, out var until) && session.gameTime < until;
    }

    // Saved with the game, so a save mid-headache keeps its help.
    public static Dictionary<string, float> SaveRelief() => new(_until);

    /// <summary>
    /// Each dose list is copied with ToList, so doses taken after saving do not change the returned
    /// dictionary.
    /// </summary>
    public static Dictionary<string, List<float>> SaveDoses() =>
        _doses.ToDictionary(p => p.Key, p => p.Value.ToList());

    /// <summary>
    /// A null argument starts that table empty. The dictionaries passed in become the live state as
    /// they are; they are not copied.
    /// </summary>
    public static void Load(Dictionary<string, float>? relief, Dictionary<string, List<float>>? doses)
    {
        _until = relief ?? new();
        _doses = doses ?? new();
    }

    /// <summary>
    /// Hours is the relief at full strength, with no tolerance. Energy goes to the player once per
    /// dose, so a negative value costs energy. Relieves names the symptom keys written into _until.
    /// </summary>
    private sealed record Remedy(string Preset, float Hours, float Energy, params string[] Relieves);

    private static readonly Remedy[] All =
    {
        new("Painkillers", 4, 0, "Headache", "Leg"),
        new("CoughMedicine", 6, -0.3f, "Fever", "StuffyNose"),
        new("HeatPack", 2, 0, "Chills"),
    };

    /// <summary>
    /// Maps each symptom to the game time at which its relief ends. Any later dose that covers the
    /// symptom overwrites the entry, even if its deadline is sooner.
    /// </summary>
    private static Dictionary<string, float> _until = new();

    // Recent doses build tolerance: each one still in the window shortens how long the next one helps.
    private static Dictionary<string, List<float>> _doses = new();

    private const float ToleranceWindow = 24;   // in-game hours a dose keeps counting
    /// <summary>
    /// Each earlier dose still inside the window multiplies the relief by 0.67, but the relief
    /// never drops below a quarter of the full hours.
    /// </summary>
    private const float TolerancePerDose = 0.67f;
    private const float MinEffect = 0.25f;

    /// <summary>
    /// Unknown presets are ignored, so this is safe to call for every item consumed. Nothing is
    /// recorded without a session.
    /// </summary>
    private static void Took(string presetName)
    {
        var remedy = All.FirstOrDefault(r => r.Preset == presetName);
        var session = SessionData.Instance;
        if (remedy == null || session == null) return;

        var time = session.gameTime;
        if (!_doses.TryGetValue(presetName, out var doses)) _doses[presetName] = doses = new();
        // Drops doses older than the window, as well as any dose stamped after the current time,
        // such as one kept from a save when game time is now earlier.
        doses.RemoveAll(t => t < time - ToleranceWindow || t > time);
        var earlierDoses = doses.Count;      // earlier doses still counting against this one
        doses.Add(time);

        // Painkillers with two doses still counting: 4 × 0.67² ≈ 1.8 h. With four doses, 0.67⁴ ≈
        // 0.20 is raised to the 0.25 floor, giving 1 h.
        var hours = remedy.Hours * Math.Max(MinEffect, (float)Math.Pow(TolerancePerDose, earlierDoses));
        if (remedy.Preset is "Painkillers" or "CoughMedicine") hours *= Addiction.CodeineRelief();
        var until = time + hours;
        foreach (var symptom in remedy.Relieves) _until[symptom] = until;

        // The cough medicine costs a little energy.
        if (remedy.Energy != 0) Player.Instance?.AddEnergy(remedy.Energy);
        Plugin.Log.LogInfo($"[me] took {presetName} (dose {earlierDoses + 1} in {ToleranceWindow:0}h): {string.Join(", ", remedy.Relieves)} relieved for {hours:F1}h, until {until:F2}h");
    }

    // One dose of a medicine per press: the press takes one instead of starting a continuous consume.
    [HarmonyPatch(typeof(FirstPersonItemController), "SetConsuming")]
    public static class StartedConsuming
    {
        /// <summary>
        /// Lets the original run when consuming is switched off, is already on, is in the middle of
        /// a take-one, or when the setting is off. __state starts as the current isConsuming, so
        /// the postfix acts only when this call turns consuming on.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(FirstPersonItemController __instance, bool val, out bool __state)
        {
            __state = __instance.isConsuming;
            if (!val || __instance.isConsuming || __instance.takeOneActive || !Plugin.Cfg.OneDosePerPress.Value) return true;
            // Any exception falls back to the game's own continuous consume.
            try
            {
                var preset = BioScreenController.Instance?.selectedSlot?.GetInteractable()?.preset;
                if (preset == null || !Substances.IsMedicine(preset)) return true;
                if (Plugin.Cfg.DebugLogging.Value) Plugin.Log.LogInfo($"[me] {preset.presetName}: one dose");
                // Setting __state to true makes this call's postfix skip, and returning false
                // skips the original SetConsuming.
                __state = true;
                __instance.TakeOne();
                return false;
            }
            catch (Exception e) { Plugin.Log.LogError($"[me] could not take a single dose: {e.Message}"); return true; }
        }

        /// <summary>
        /// Reads the item in the selected slot after consuming has started. From there it records
        /// the medicine dose, applies the splint, and reports the item to Substances.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(FirstPersonItemController __instance, bool __state)
        {
            if (__state || !__instance.isConsuming) return;
            try
            {
                var interactable = BioScreenController.Instance?.selectedSlot?.GetInteractable();
                var presetName = interactable?.preset?.presetName;
                if (Plugin.Cfg.DebugLogging.Value) Plugin.Log.LogInfo($"[me] consuming {presetName ?? "(unknown)"}{(__instance.takeOneActive ? " (one)" : "")}");
                if (presetName != null) Remedies.Took(presetName);
                if (presetName == "Splint") Ankle.SplintApplied();
                if (interactable != null) Substances.Consumed(interactable);
            }
            catch (Exception e) { Plugin.Log.LogError($"[me] could not tell what you took: {e.Message}"); }
        }
    }
}
