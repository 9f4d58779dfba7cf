using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using BepInEx.Logging;
using CreatureDiscomforts.Model;
using SOD.Common.Lib;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Cold and fever (#20): steps of the illness level turn into named ailments
/// with real costs, visible on the status bar like any other.
///
/// Each is its own status preset, cloned from a vanilla one, with the vanilla
/// effects cleared and its own set instead.
/// </summary>
public static class Symptoms
{
    const float HeadacheLevel = 0.35f;
    // deliberately over the trigger, so there is no per-frame top-up
    const float HeadacheFloor = 0.5f;

    /// <summary>
    /// What a symptom does and the illness level that starts it, up to 1.
    /// The source is the vanilla status whose preset we copy.
    /// </summary>
    sealed class Symptom
    {
        public readonly string Name;
        public readonly string Title;        // the status bar, say
        public readonly string Description;  // hovering over it
        public readonly string Source;       // the vanilla preset this one is copied from
        public readonly float Threshold;

        // extra drain, as a multiple of the vanilla rate
        public readonly float ExtraThirst;
        public readonly float ExtraTiredness;
        /// <summary>
        /// Per game hour, added on top of the vanilla drains.
        /// </summary>
        public float HygienePerHour;
        public float HeadachePerHour;
        public readonly Action<StatusPreset, StatusPreset> Configure;

        public StatusPreset Preset;     // our clone, once built
        public bool Active;             // should be on the bar

        public StatusController.StatusCount Count;    // the bar entry, while shown
        /// <summary>
        /// Sync skips the "removed by the game" check for an entry added in this check, because the
        /// game has not put it in activeStatuses yet.
        /// </summary>
        public bool JustShown;          // added in this check, before the game has seen it
        public Symptom(string name, string title, string description, string source, float threshold, float extraThirst, float extraTiredness,
            Action<StatusPreset, StatusPreset> configure)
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
    /// Thresholds go up with illness: 0.15 for a stuffy nose, 0.5 for fever, 0.7 for chills.
    /// Several can be active at once.
    /// </summary>
    static readonly Symptom[] All =
    {
        new Symptom("StuffyNose", "Stuffy Nose",
            "You have caught a cold. You get thirsty a little faster, run out of breath sooner, and it gives you a headache. " +
            "Keep warm and dry and it will pass; cough medicine clears your nose for a while.",
            "Wet", 0.15f, 0.25f, 0f, (p, _) =>
            {
                p.movementSpeedPlusMP = -0.05f;
            }) { HeadachePerHour = 0.7f },

        new Symptom("Fever", "Fever",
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

        new Symptom("Chills", "Chills",
            "You lose body heat faster and move slower. Get out of the cold. A heat pack keeps the chills away for a while.",
            "Cold", 0.7f, 0f, 0.5f, (p, source) =>
            {
                p.temperatureGainPlusMP = 0.5f;
                p.movementSpeedPlusMP = -0.2f;
                // ClearEffects zeroed shiverVision on the clone, so it is copied back from the
                // untouched source here.
                p.shiverVision = source.shiverVision;   // keep the source's shivering
            }),
    };

    static bool _created;
    static float _headache;

    public static void Apply(Player player, float level, float dt)
    {
        // Create is retried on every call until the game's statuses exist, and then never run
        // again.
        if (!_created) _created = Create();

        var changed = false;
        foreach (var symptom in All)
        {
            // A symptom with no source preset is skipped for good.
            if (symptom.Preset == null) continue;           // nothing to borrow the preset from
            var should = level >= symptom.Threshold && !Remedies.Relieved(symptom.Name)
                && !(symptom.Name == "Chills" && Booze.NumbToCold); // a drink on top hides the shivers (#47)
            // Only changes in state are logged and trigger a status check, so an unchanged state
            // costs nothing per frame.
            if (should == symptom.Active) continue;
            symptom.Active = should;
            changed = true;
            Plugin.Log.LogInfo($"[me] {symptom.Name} {(should ? "on" : "off")} at illness {level:F2}");
        }
        if (changed)
        {
            var status = StatusController.Instance;
            // The forced check runs the Sync prefix, which puts the change on the bar.
            if (status != null) status.ForceStatusCheck();
        }

        // Symptoms are still switched on or off with dt zero, but no drains apply.
        if (dt <= 0f) return;
        var gameplay = GameplayControls.Instance;
        if (gameplay != null)
        {
            var extraThirst = All.Where(s => s.Active).Sum(s => s.ExtraThirst);
            var extraTiredness = All.Where(s => s.Active).Sum(s => s.ExtraTiredness);
            // The drain scales with the game's own rates. With both a stuffy nose and fever
            // active, thirst drains 1.0 extra, doubling the vanilla rate.
            if (extraThirst > 0f) player.AddHydration(-extraThirst * gameplay.playerThirstRate * dt);
            if (extraTiredness > 0f) player.AddEnergy(-extraTiredness * gameplay.playerTirednessRate * dt);
        }
        var hygiene = All.Where(s => s.Active).Sum(s => s.HygienePerHour);
        if (hygiene > 0f) player.AddHygiene(-hygiene * dt);

        // A headache remedy blocks both the floor top-up and any added headache.
        if (Remedies.Relieved("Headache")) return;
        // From the headache level on, keep the headache at least at the floor.
        if (level >= HeadacheLevel && player.headache < 0.45f)
            player.AddHeadache(HeadacheFloor - player.headache);
        _headache += All.Where(s => s.Active).Sum(s => s.HeadachePerHour) * dt;
        // The bank carries over between calls until it reaches 0.02.
        if (_headache >= 0.02f)   // banked, so tiny amounts are added all at once
        {
            player.AddHeadache(_headache);
            _headache = 0f;
        }
    }

    /// <summary>Built once the game's statuses are loaded; returns false until then.</summary>
    static bool Create()
    {
        var suspects = Toolbox.Instance?.allStatuses;
        if (suspects == null) return false;
        var byName = new Dictionary<string, StatusPreset>();
        // With duplicate names, the last status wins.
        foreach (var s in suspects) if (s != null) byName[s.name] = s;

        foreach (var symptom in All)
        {
            if (!byName.TryGetValue(symptom.Source, out var source))
            {
                Plugin.Log.LogWarning($"[me] no '{symptom.Source}' status to base {symptom.Name} on");
                continue;
            }
            // The clone has to be a separate asset, so its changes leave the vanilla status alone.
            var preset = UnityEngine.Object.Instantiate(source);
            string KeyName = symptom.Name;
            // Instantiate appends (Clone) to the name
            preset.name = KeyName;
            preset.presetName = KeyName;
            // Keeps the clone from being unloaded as unused while the mod still holds a reference
            // to it.
            preset.hideFlags = UnityEngine.HideFlags.DontUnloadUnusedAsset;
            // Clearing has to come before Configure, or Configure's values would be wiped.
            ClearEffects(preset);
            symptom.Configure(preset, source);
            StatusIcons.Apply(preset, symptom.Name, source);
            symptom.Preset = preset;
            // Title and description as the status bar shows them.
            var key = symptom.Name.ToLowerInvariant();
            // The text keys are the lowercased name with a "_description" suffix, in the
            // "ui.states" table.
            DdsStrings.AddOrUpdate("ui.states", key, symptom.Title);
            DdsStrings.AddOrUpdate("ui.states", key + "_description", symptom.Description);
        }
        // Tell the player what leads to a cold.
        AppendHint("wet_description", "Staying wet, especially in the cold, can give you a cold.");
        AppendHint("cold_description", "Staying cold can give you a cold.");

        Plugin.Log.LogInfo($"[me] symptoms ready: {string.Join(", ", All.Where(s => s.Preset != null).Select(s => s.Name))}");
        return true;
    }

    /// <summary>One extra sentence on a vanilla ailment's description (the hint), added once.</summary>
    static void AppendHint(string key, string hint)
    {
        try
        {
            var current = DdsStrings.Get("ui.states", key) ?? "";
            // The Contains check stops the hint being added twice if this runs again.
            if (!current.Contains(hint)) DdsStrings.AddOrUpdate("ui.states", key, current.TrimEnd() + " " + hint);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"[me] could not extend {key}: {e.Message}");
        }
    }

    /// <summary>
    /// Clears what our symptoms must not inherit from the vanilla preset;
    /// Configure then sets their own.
    /// </summary>
    static void ClearEffects(StatusPreset p)
    {
        p.stopsSprint = p.stopsJump = p.stopsRecovery = false;
        p.maxHealthPlusMP = p.movementSpeedPlusMP = p.recoveryRatePlusMP = 0f;
        p.damageIncomingPlusMP = p.damageOutgoingPlusMP = p.temperatureGainPlusMP = 0f;
        p.tripChanceWet = p.tripChanceDrunk = p.affectHeadBob = p.drunkControls = 0f;
        p.shiverVision = p.headacheVision = p.drunkLensDistort = p.drunkVision = 0f;
        p.motionBlurPlusMP = p.chromaticAbberationAmount = p.bloomIntensityPlusMP = 0f;
        p.expsosure = p.vignetteAmount = 0f;
        p.useChannelMixer = false;
    }

    /// <summary>
    /// Before each status check: puts our symptoms on the bar or takes them off
    /// to match their state, and notices when the game has removed one.
    /// </summary>
    static void Sync(StatusController controller)
    {
        var statuses = controller.activeStatuses;
        if (statuses == null) return;
        foreach (var s in All)
        {
            if (s.Preset == null) continue;
            // An entry the game dropped without our say-so would otherwise still count as shown,
            // and would never come back.
            if (s.Count != null && !statuses.Contains(s.Preset) && !s.JustShown)
            {
                // The game has taken ours off the bar; forget the entry so it is shown again.
                s.Count = null;
            }
            s.JustShown = false;
            var inBar = s.Count != null;
            if (s.Active == inBar) continue;
            if (s.Active)
            {
                Plugin.Log.LogInfo($"[me] showing {s.Name}");
                var key = s.Name.ToLowerInvariant();
                // The strings are written again on each show, in case the table was reloaded since
                // Create.
                DdsStrings.AddOrUpdate("ui.states", key, s.Title);
                DdsStrings.AddOrUpdate("ui.states", key + "_description", s.Description);
                var instance = new StatusController.StatusInstance { preset = s.Preset };
                s.Count = new StatusController.StatusCount(instance) { amount = 1f };
                s.JustShown = true;
            }
            else
            {
                Plugin.Log.LogInfo($"[me] hiding {s.Name}");
                s.Count.Remove();               // also removes our status from the bar
                // Both removals run, so the preset cannot be left on the bar.
                statuses.Remove(s.Preset);      // in case the game put their entry back in there
                s.Count = null;
            }
        }
    }

    /// <summary>
    /// Keeps our symptoms in step with the bar on every status check and, with
    /// debug logging on, logs the resulting totals whenever they change, rounded
    /// so that only real changes are noticed.
    /// </summary>
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new[] { typeof(bool) })]
    public static class StatusCheck
    {
        const float TotalsStep = 0.1f;
        static string _lastTotals = "";

        /// <summary>Before the totals are worked out.</summary>
        [HarmonyPrefix]
        public static void Prefix(StatusController __instance)
        {
            try { Symptoms.Sync(__instance); }
            catch (Exception e) { Plugin.Log.LogError($"[me] symptom sync failed: {e}"); }
        }

        // With a step of 0.1, 0.949 rounds to 0.9 and 0.951 to 1.0. Float noise below that is not
        // logged.
        static float Coarse(float v) => UnityEngine.Mathf.Round(v / TotalsStep) * TotalsStep;

        [HarmonyPostfix]
        public static void Postfix(StatusController __instance)
        {
            if (!Plugin.Cfg.DebugLogging.Value) return;
            
            var totals = $"{Coarse(__instance.movementSpeedMultiplier)}|{Coarse(__instance.maxHealthMultiplier)}"
                       + $"|{Coarse(__instance.temperatureGainMultiplier)}|{Coarse(__instance.tripChanceDrunk)}"
                       + $"|{__instance.disabledRecovery}";
            if (totals == _lastTotals) return;
            _lastTotals = totals;
            var summary = $"speed x{__instance.movementSpeedMultiplier:F2}, "
                       + $"max health x{__instance.maxHealthMultiplier:F2}, "
                       + $"heat loss x{__instance.temperatureGainMultiplier:F2}, "
                       + $"trip {__instance.tripChanceDrunk:F2}, "
                       + $"recovery {(__instance.disabledRecovery ? "off" : "on")}";
            Plugin.Log.LogInfo($"[me] status totals: {summary}");
        }
    }

}
