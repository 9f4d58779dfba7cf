/*
 * Shows illness as up to three extra statuses and applies their ongoing costs. Apply takes the
 * illness level and a time step. Once the status list is available, it first builds the symptom
 * presets from copies of existing statuses. It then sets each symptom's Active from its threshold,
 * remedies and numbness to cold, and forces a status check when any of them changed. That check's
 * prefix runs Sync, which creates or removes each symptom's status count to match Active. Apply
 * itself drains hydration, energy and hygiene and raises headache for the active symptoms. The
 * Symptom entries in All hold the state shared between these steps.
 */
using System.Linq;
using HarmonyLib;
using Il2CppSystem.Collections.Generic;
using SOD.Common;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Illness symptoms shown as statuses: stuffy nose, fever and chills.
// Each is a copy of an existing status that keeps its icon; the copy's own effects are cleared and replaced.
public static class Symptoms
{
    /// <summary>
    /// From this illness level, headache is kept topped up to HeadacheFloor.
    /// </summary>
    private const float HeadacheLevel = 0.35f;
    private const float HeadacheFloor = 0.5f;

    /// <summary>
    /// Stays false while the status list is missing, so Create is retried on each Apply; it turns
    /// true even if some sources were missing.
    /// </summary>
    private static bool _created;
    /// <summary>
    /// Per-hour headache gathered until it reaches 0.02.
    /// </summary>
    private static float _headache;

    /// <summary>
    /// Fixed settings plus runtime state: Preset is set by Create, Active by Apply, and Count and
    /// JustShown by Sync.
    /// </summary>
    private sealed class Symptom
    {
        public readonly string Name;
        public readonly string Title;
        public readonly string Description;
        public readonly string Source;
        public readonly float Threshold;
        /// <summary>
        /// Multiples of the game's own thirst and tiredness rates, summed over the active symptoms.
        /// </summary>
        public readonly float ExtraThirst;
        public readonly float ExtraTiredness;
        public float HygienePerHour; // extra hygiene loss per game hour while active
        public float HeadachePerHour; // extra headache per game hour while active
        /// <summary>
        /// Receives the cleared copy and its source, so values can be borrowed from the source.
        /// </summary>
        public readonly System.Action<StatusPreset, StatusPreset> Configure;
        public StatusPreset Preset;
        public bool Active;
        /// <summary>
        /// Non-null while the status is shown; Sync compares this with Active.
        /// </summary>
        public StatusController.StatusCount Count;
        /// <summary>
        /// Gives a freshly shown status one Sync call before its absence from the active set counts
        /// as removal.
        /// </summary>
        public bool JustShown;

        public Symptom(string name, string title, string description, string source, float threshold, float extraThirst, float extraTiredness,
            System.Action<StatusPreset, StatusPreset> configure)
        {
            Name = name;
            Title = title;
            Description = description;
            Source = source;
            Threshold = threshold;
            ExtraThirst = extraThirst;
            ExtraTiredness = extraTiredness;
            Configure = configure;
        }
    }

    /// <summary>
    /// Thresholds rise 0.15, 0.5, 0.7. Example: illness 0.6 wants Stuffy Nose and Fever, giving
    /// extra thirst 1.0 and extra tiredness 0.5.
    /// </summary>
    private static readonly Symptom[] All =
    {
        new("StuffyNose", "Stuffy Nose", 
            "You have caught a cold. You get thirsty a little faster, run out of breath sooner, and it gives you a headache. " +
            "Keep warm and dry and it will pass; cough medicine clears your nose for a while.",
            "Wet", 0.15f, 0.25f, 0f, (p, _) =>
            {
                p.movementSpeedPlusMP = -0.05f;
            }) { HeadachePerHour = 0.7f },
        new("Fever", "Fever", 
            "Health recovery is inactive and maximum health is reduced. You move slower, sweat, and get thirsty and tired faster. " +
            "Rest somewhere warm. Cough medicine keeps the fever down for a few hours.",
            "Sick", 0.5f, 0.75f, 0.5f, (p, _) =>
            {
                p.stopsRecovery = true;
                p.maxHealthPlusMP = -0.2f;
                p.movementSpeedPlusMP = -0.1f;
                p.bloomIntensityPlusMP = 0.5f;
                p.chromaticAbberationAmount = 0.2f;
                p.vignetteAmount = 0.15f;
            }) { HygienePerHour = 0.1f },
        new("Chills", "Chills", 
            "You lose body heat faster and move slower. Get out of the cold. A heat pack keeps the chills away for a while.",
            "Cold", 0.7f, 0f, 0.5f, (p, source) =>
            {
                p.temperatureGainPlusMP = 0.5f;
                p.movementSpeedPlusMP = -0.2f;
                // Borrowed from the Cold status because ClearEffects zeroed the copy's own value.
                p.shiverVision = source.shiverVision;
            })
    };

    /// <summary>
    /// Returns false only when the status list is missing. A source name that is absent leaves that
    /// symptom's Preset null, and every later step skips it.
    /// </summary>
    private static bool Create()
    {
        Il2CppSystem.Collections.Generic.List<StatusPreset> all = Toolbox.Instance?.allStatuses;
        if (all == null)
        {
            return false; // try again on the next tick
        }
        System.Collections.Generic.Dictionary<string, StatusPreset> existing = new();
        foreach (StatusPreset item in all)
        {
            if (item != null)
            {
                // Statuses with the same name overwrite earlier ones, so the last one wins.
                existing[item.name] = item;
            }
        }
        foreach (Symptom symptom in All)
        {
            if (!existing.TryGetValue(symptom.Source, out StatusPreset source))
            {
                Plugin.Log.LogWarning($"[me] no '{symptom.Source}' status to base {symptom.Name} on");
                continue;
            }
            StatusPreset copy = Object.Instantiate(source);
            copy.name = symptom.Name;
            copy.presetName = symptom.Name;
            // Keeps Unity's unused-asset cleanup from unloading the copy.
            copy.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // Clearing must come before Configure, or the symptom's own values would be wiped.
            ClearEffects(copy);
            symptom.Configure(copy, source);
            StatusIcons.Apply(copy, symptom.Name, source);
            symptom.Preset = copy;
            string key = symptom.Name.ToLowerInvariant();
            // Strings live under the lower-case name, for example stuffynose and
            // stuffynose_description.
            Lib.DdsStrings.AddOrUpdate("ui.states", key, symptom.Title);
            Lib.DdsStrings.AddOrUpdate("ui.states", key + "_description", symptom.Description);
        }
        AppendHint("wet_description", "Staying wet, especially in the cold, can give you a cold.");
        AppendHint("cold_description", "Staying cold can give you a cold.");
        Plugin.Log.LogInfo($"[me] symptoms ready: {string.Join(", ", Enumerable.Select(Enumerable.Where(All, static s => s.Preset != null), static s => s.Name))}");
        return true;
    }

    // Adds the hint to the vanilla description instead of replacing it, and only once.
    private static void AppendHint(string key, string hint)
    {
        // The Contains check keeps repeated calls from adding the hint twice; a failure is only
        // logged.
        try
        {
            string current = Lib.DdsStrings.Get("ui.states", key) ?? "";
            if (!current.Contains(hint))
            {
                Lib.DdsStrings.AddOrUpdate("ui.states", key, current.TrimEnd() + " " + hint);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning($"[me] could not extend {key}: {e.Message}");
        }
    }

    // Everything but the icon and the count behaviour: the copies start with no effects of their own.
    private static void ClearEffects(StatusPreset p)
    {
        p.movementSpeedPlusMP = p.maxHealthPlusMP = p.recoveryRatePlusMP = 0f;
        p.stopsJump = p.stopsSprint = p.stopsRecovery = false;
        p.temperatureGainPlusMP = p.damageOutgoingPlusMP = p.damageIncomingPlusMP = 0f;
        p.drunkControls = p.tripChanceDrunk = p.tripChanceWet = p.affectHeadBob = 0f;
        p.drunkVision = p.headacheVision = p.shiverVision = p.drunkLensDistort = 0f;
        p.bloomIntensityPlusMP = p.chromaticAbberationAmount = p.motionBlurPlusMP = 0f;
        p.expsosure = p.vignetteAmount = 0f;
        p.useChannelMixer = false;
    }

    // Shows or hides the symptom statuses before the controller recomputes its totals.
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new[] { typeof(bool) })]
    public static class StatusCheck
    {
        // Coarsened so the debug line changes only when the totals noticeably do.
        private const float TotalsStep = 0.1f;
        private static string _lastTotals = "";

        [HarmonyPrefix]
        public static void Prefix(StatusController __instance)
        {
            // An exception from Sync is caught here so it does not escape the prefix into the
            // vanilla status check.
            try
            {
                Sync(__instance);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[me] symptom sync failed: {e}");
            }
        }

        // Example: 0.87 becomes round(8.7) × 0.1 = 0.9.
        private static float Coarse(float v) => Mathf.Round(v / TotalsStep) * TotalsStep;

        // Runs after the vanilla recompute, so it reads the new totals; it logs only with debug
        // logging on, and only when the coarse key changes.
        [HarmonyPostfix]
        public static void Postfix(StatusController __instance)
        {
            if (!Plugin.Cfg.DebugLogging.Value)
            {
                return;
            }
            string key = $"{Coarse(__instance.movementSpeedMultiplier)}|{Coarse(__instance.maxHealthMultiplier)}|" +
                $"{Coarse(__instance.temperatureGainMultiplier)}|{Coarse(__instance.tripChanceDrunk)}|{__instance.disabledRecovery}";
            if (key == _lastTotals)
            {
                return;
            }
            _lastTotals = key;
            string totals = $"speed x{__instance.movementSpeedMultiplier:F2}, " +
                $"max health x{__instance.maxHealthMultiplier:F2}, " +
                $"heat loss x{__instance.temperatureGainMultiplier:F2}, " +
                $"trip {__instance.tripChanceDrunk:F2}, " +
                $"recovery {(__instance.disabledRecovery ? "off" : "on")}";
            Plugin.Log.LogInfo($"[me] status totals: {totals}");
        }
    }

    /// <summary>
    /// A Count dropped for vanishing from the active set reads as not shown, so a symptom that is
    /// still Active is shown again in the same pass.
    /// </summary>
    private static void Sync(StatusController controller)
    {
        Il2CppSystem.Collections.Generic.HashSet<StatusPreset> applied = controller.activeStatuses;
        if (applied == null)
        {
            return;
        }
        foreach (Symptom symptom in All)
        {
            if (symptom.Preset == null)
            {
                continue;
            }
            // A status dropped from the collection elsewhere: let go.
            if (symptom.Count != null && !applied.Contains(symptom.Preset) && !symptom.JustShown)
            {
                symptom.Count = null;
            }
            symptom.JustShown = false;
            bool on = symptom.Count != null;
            // Active is what Apply wants and on is what is shown; nothing happens while they
            // agree.
            if (symptom.Active != on)
            {
                if (symptom.Active)
                {
                    Plugin.Log.LogInfo($"[me] showing {symptom.Name}");
                    string key = symptom.Name.ToLowerInvariant();
                    Lib.DdsStrings.AddOrUpdate("ui.states", key, symptom.Title);
                    Lib.DdsStrings.AddOrUpdate("ui.states", key + "_description", symptom.Description);
                    var instance = new StatusController.StatusInstance { preset = symptom.Preset };
                    symptom.Count = new StatusController.StatusCount(instance) { amount = 1f };
                    symptom.JustShown = true;
                }
                else
                {
                    Plugin.Log.LogInfo($"[me] hiding {symptom.Name}");
                    // Removes both the count and the preset from the active set before forgetting
                    // the count.
                    symptom.Count.Remove();
                    applied.Remove(symptom.Preset);
                    symptom.Count = null;
                }
            }
        }
    }

    // Turns symptoms on or off for the current illness level and applies their per-hour effects.
    public static void Apply(Player player, float level, float dt)
    {
        if (!_created)
        {
            _created = Create();
        }
        // Statuses are rechecked only when a symptom turns on or off.
        bool changed = false;
        foreach (Symptom symptom in All)
        {
            // Chills stays off while Booze.NumbToCold is set, and a relieved symptom stays off
            // whatever the level.
            bool wanted = symptom.Preset != null && level >= symptom.Threshold && !Remedies.Relieved(symptom.Name)
                && !(symptom.Name == "Chills" && Booze.NumbToCold);
            if (wanted != symptom.Active)
            {
                symptom.Active = wanted;
                changed = true;
                Plugin.Log.LogInfo($"[me] {symptom.Name} {(wanted ? "on" : "off")} at illness {level:F2}");
            }
        }
        if (changed)
        {
            // Runs only on a change; the forced check runs Sync through the StatusCheck prefix.
            StatusController.Instance?.ForceStatusCheck();
        }
        // Symptoms are toggled even when no time has passed, but the per-hour effects need a
        // positive step.
        if (dt <= 0)
        {
            return;
        }
        // Applied directly, scaled by the game's own thirst and tiredness rates.
        GameplayControls controls = GameplayControls.Instance;
        if (controls != null)
        {
            float thirst = All.Where(static s => s.Active).Sum(static s => s.ExtraThirst);
            float tiring = All.Where(static s => s.Active).Sum(static s => s.ExtraTiredness);
            if (thirst > 0)
            {
                // Example: a thirst sum of 1.0 with thirst rate 0.2 over a 0.5 step takes 0.1
                // hydration.
                player.AddHydration(-thirst * controls.playerThirstRate * dt);
            }
            if (tiring > 0)
            {
                player.AddEnergy(-tiring * controls.playerTirednessRate * dt);
            }
        }
        float extraHygiene = All.Where(static s => s.Active).Sum(static s => s.HygienePerHour);
        if (extraHygiene > 0)
        {
            // Only Fever adds hygiene loss: 0.1 per hour, so a 0.5 step takes 0.05.
            player.AddHygiene(-extraHygiene * dt);
        }
        // A headache remedy stops both the top-up and the accumulation below, while the costs
        // above still apply.
        if (Remedies.Relieved("Headache"))
        {
            return;
        }
        // Example: headache 0.3 at illness 0.4 gets 0.5 − 0.3 = 0.2 added; at 0.47 nothing is
        // added.
        if (level >= HeadacheLevel && player.headache < 0.45f)
        {
            player.AddHeadache(HeadacheFloor - player.headache);
        }
        _headache += All.Where(static s => s.Active).Sum(static s => s.HeadachePerHour) * dt;
        // Example: Stuffy Nose alone at 0.7 per hour with 0.01 steps adds 0.007 each call, applied
        // every third call as 0.021.
        if (_headache >= 0.02f) // accumulated so tiny per-frame amounts are applied in one go
        {
            player.AddHeadache(_headache);
            _headache = 0f;
        }
    }
}
