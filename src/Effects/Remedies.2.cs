using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using CreatureDiscomforts.Model;
using HarmonyLib;
using SOD.Common;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Medication that does what it says. Taking a painkiller quiets headache
/// and leg pain while it holds.
///
/// Relief is kept per symptom until a game-time. Each dose taken within
/// the tolerance window makes the next one shorter, down to a floor.
/// </summary>
public static class Remedies
{
    /// <summary>The tolerance window, in game-hours.</summary>
    const float ToleranceWindow = 24f;
    /// <summary>How much each dose already taken scales the next one.</summary>
    const float TolerancePerDose = 0.67f;
    /// <summary>Tolerance plateaus here; it never quite reaches zero.</summary>
    const float MinEffect = 0.25f;

    /// <summary>Symptom -> game-time its relief runs out.</summary>
    static Dictionary<string, float> _until = new();

    public static bool Relieved(string symptom)
    {
        var s = SessionData.Instance;
        // Without a session nothing counts as relieved. A symptom never relieved returns false.
        return s != null && _until.TryGetValue(symptom, out float u) && s.gameTime < u;
    }

    /// <summary>
    /// A copy, so later doses don't change what was handed out for saving.
    /// </summary>
    public static Dictionary<string, float> SaveRelief() => new(_until);

    /// <summary>
    /// Doses in the tolerance window are game-times rather than a count,
    /// because time passes and they expire.
    /// </summary>
    public static Dictionary<string, List<float>> SaveDoses() =>
        _doses.ToDictionary(p => p.Key, p => p.Value.ToList());

    /// <summary>Restores saved relief and doses.</summary>
    public static void Load(Dictionary<string, float>? relief, Dictionary<string, List<float>>? doses)
    {
        // The loaded dictionaries are used as they are, not copied. A null restores an empty
        // state.
        _until = relief ?? new();
        _doses = doses ?? new Dictionary<string, List<float>>();
    }

    sealed record Remedy(string Preset, float Hours, float Energy, params string[] Relieves);

    static readonly Remedy[] All =
    {
        new("Painkillers", 4f, 0f, "Headache", "Leg"),
        new("CoughMedicine", 6f, -0.3f, "Fever", "StuffyNose"),
        new("HeatPack", 2f, 0f, "Chills"),
    };

    /// <summary>
    /// Starting to consume medicine takes a single dose instead; once
    /// consuming has started, what was taken is recorded.
    /// </summary>
    [HarmonyPatch(typeof(FirstPersonItemController), nameof(FirstPersonItemController.SetConsuming))]
    public static class StartedConsuming
    {
        /// <summary>Single dose only while OneDosePerPress is on.</summary>
        [HarmonyPrefix]
        public static bool Prefix(FirstPersonItemController __instance, bool val, out bool __state)
        {
            __state = __instance.isConsuming;
            if (!val || __instance.isConsuming ||
                __instance.takeOneActive ||
                !Plugin.Cfg.OneDosePerPress.Value) return true;
            try
            {
                var p = BioScreenController.Instance?.selectedSlot?.GetInteractable()?.preset;
                if (p == null || !Substances.IsMedicine(p)) return true;
                if (Plugin.Cfg.DebugLogging.Value)
                    Plugin.Log.LogInfo($"[me] {p.presetName}: one dose");
                // Marks this call as already consuming, so the postfix records nothing. Taking one
                // dose runs its own path, which is expected to record the dose.
                __state = true;
                __instance.TakeOne();
                return false;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[me] could not take a single dose: {e.Message}");
                return true;
            }
        }

        [HarmonyPostfix]
        public static void Postfix(FirstPersonItemController __instance, bool __state)
        {
            // Runs only when consuming has just started. A repeat call while already consuming, or
            // a call that stops it, records nothing.
            if (__state || !__instance.isConsuming) return;
            try
            {
                var i = BioScreenController.Instance?.selectedSlot?.GetInteractable();
                string? presetName = i?.preset?.presetName;
                if (Plugin.Cfg.DebugLogging.Value)
                    Plugin.Log.LogInfo($"[me] consuming {presetName ?? "(unknown)"}{(__instance.takeOneActive ? " (one)" : "")}");
                if (presetName != null) Took(presetName);
                if (i != null) Substances.Consumed(i);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[me] could not tell what you took: {e.Message}");
            }
        }
    }

    /// <summary>
    /// doses already taken of each preset within the tolerance window.
    /// </summary>
    static Dictionary<string, List<float>> _doses = new();

    static void Took(string presetName)
    {
        var r = All.FirstOrDefault(x => x.Preset == presetName);
        var s = SessionData.Instance;
        if (r == null || s == null) return;

        float now = s.gameTime;
        if (!_doses.TryGetValue(presetName, out var doses))
            _doses[presetName] = doses = new List<float>();
        // Drops doses older than the window and any stamped after now, which happens when a loaded
        // save carries later game-times. Only the doses left count toward tolerance.
        doses.RemoveAll(t => t < now - ToleranceWindow || t > now);
        int already = doses.Count;
        doses.Add(now);

        // Example: 4h painkillers as a third dose in the window gives 4 × 0.67² ≈ 1.80h. From the
        // fifth dose on, 0.67⁴ ≈ 0.20 falls below 0.25, so the effect stays at 1h.
        float hours = r.Hours * Math.Max(MinEffect, (float)Math.Pow(TolerancePerDose, already));
        if (presetName is "Painkillers" or "CoughMedicine")
            hours *= Addiction.CodeineRelief();
        float until = now + hours;
        // A new dose replaces the end time, even one that runs out sooner than the relief already
        // in place.
        foreach (var symptom in r.Relieves) _until[symptom] = until;
        if (r.Energy != 0f) Player.Instance?.AddEnergy(r.Energy);
        Plugin.Log.LogInfo($"[me] took {presetName} (dose {already + 1} in {ToleranceWindow:0}h): {string.Join(", ", r.Relieves)} relieved for {hours:F1}h, until {until:F2}h");
    }
}
