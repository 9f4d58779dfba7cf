using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Drinking makes you numb to the cold: while the Drunk status is active the Cold status
// loses its shiver, but Drunk raises temperatureGainPlusMP so body heat goes faster.
//
// A drink or two dulls pain as well: less damage gets through (via the status
// controller's incoming damage multiplier), and headaches ease over time. More than that
// doesn't help.
public static class Booze
{
    // The two statuses this pass reads and writes, found by scanning Toolbox.allStatuses.
    private static StatusPreset _drunk;
    private static StatusPreset _cold;
    /// <summary>
    /// Cold's own shiverVision, taken before it is ever zeroed, so sobering up can put it back.
    /// </summary>
    private static float _coldShiver;

    // One-time setup done: presets looked up, heat value added, game description extended.
    private static bool _ready;

    /// <summary>
    /// Drunk's temperatureGainPlusMP has had the heat added. Tick only swaps the shiver when this
    /// is set.
    /// </summary>
    private static bool _heatApplied;
    /// <summary>
    /// Last verdict on Drunk. Tick only acts when the live status differs from it.
    /// </summary>
    public static bool NumbToCold { get; private set; }

    // How much a drink takes off, by how drunk: off up to 0.05, easing in to full strength
    // by 0.15, held until 0.4, easing out again and gone at 0.5.
    private const float BandStart = 0.05f, BandFull = 0.15f, BandEnd = 0.4f, BandFade = 0.5f;

    // Share of incoming damage taken off at full relief.
    private const float DamageRelief = 0.25f;

    // The relief is committed in steps of this size; ForceStatusCheck is called when it
    // moves to another step. Damage relief reads the committed step.
    private const float ReliefStep = 0.1f;
    /// <summary>
    /// Always a multiple of ReliefStep from 0 to 1. Only Painkiller changes it, and LessDamage
    /// reads it.
    /// </summary>
    private static float _relief;

    // Headache eased per game hour at full relief, gathered until it's worth applying.
    private const float HeadacheReliefPerHour = 0.6f;
    private static float _headachePortion;

    /// <summary>
    /// NaN means no earlier sample, so the next tick counts no elapsed time.
    /// </summary>
    private static float _lastGameTime = float.NaN;

    // Called each frame, but work only happens once bootstrapping succeeds.
    public static void Tick()
    {
        // Setup is retried every frame until the status list exists, then never again.
        if (!_ready && !Setup()) return;

        Painkiller();

        if (Plugin.Cfg.AlcoholHeatLoss.Value <= 0f || !_heatApplied) return;

        // Refresh when the Drunk status comes or goes, so the verdict
        // doesn't wait for a report.
        var set = StatusController.Instance?.activeStatuses;
        var nowNumb = set != null && _drunk != null && set.Contains(_drunk);
        if (nowNumb == NumbToCold) return;

        NumbToCold = nowNumb;
        // Zero shiver while drunk, and the remembered value once sober.
        if (_cold != null) _cold.shiverVision = nowNumb ? 0f : _coldShiver;
        StatusController.Instance?.ForceStatusCheck();
        Plugin.Log.LogInfo($"[me] {(nowNumb ? "drunk: cold numbed" : "sober: feel the cold again")}, " +
                           $"heat loss x{StatusController.Instance?.temperatureGainMultiplier ?? 1f:F2}");
    }

    // Runs once the status list is available; must not repeat.
    private static bool Setup()
    {
        var allStatuses = Toolbox.Instance?.allStatuses;
        if (null == allStatuses) return false;

        foreach (var preset in allStatuses)
        {
            if (preset == null) continue;

            if (preset.name == "Drunk") _drunk = preset;
            else if (preset.name == "Cold") _cold = preset;
        }
        // Set before the Drunk check, so a game without Drunk is not searched again every frame.
        _ready = true;

        if (_drunk == null)
        {
            Plugin.Log.LogWarning("[me] no Drunk status, alcohol will not affect the cold");
            return true;
        }

        var drinkNote = "";

        var heat = Plugin.Cfg.AlcoholHeatLoss.Value;
        if (heat > 0f)
        {
            // This adds to the shared preset, so running it twice would stack the heat loss.
            // _ready keeps it to one run.
            _drunk.temperatureGainPlusMP += heat;
            if (_cold != null) _coldShiver = _cold.shiverVision;
            _heatApplied = true;
            drinkNote += " You won't feel the cold, but you lose body heat faster.";
            Plugin.Log.LogInfo($"[me] alcohol: heat loss +{heat} while drunk");
        }

        if (Plugin.Cfg.AlcoholPainkiller.Value)
            drinkNote += " A drink or two dulls pain: you take less damage and headaches ease. More than that doesn't help.";

        if (drinkNote.Length > 0)
        {
            try
            {
                // If the description can't be extended, the failure is only logged and the effects
                // still apply.
                var desc = SOD.Common.Lib.DdsStrings.Get("ui.states", "drunk_description") ?? "";
                SOD.Common.Lib.DdsStrings.AddOrUpdate("ui.states", "drunk_description", desc.TrimEnd() + drinkNote);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning($"[me] could not extend the drunk description: {e.Message}");
            }
        }

        return true;
    }

    // Relief from 0 to 1 by how drunk: rising between BandStart and BandFull, 1 up to
    // BandEnd, falling to nothing at BandFade.
    public static float Relief(float drunk)
    {
        if (!Plugin.Cfg.AlcoholPainkiller.Value) return 0f;

        // The drink's quality shifts where the band sits.
        var d = drunk - CreatureDiscomforts.Model.Substances.EffectShift(CreatureDiscomforts.Model.Substance.Alcohol);
        // Worked example with no quality shift: drunk 0.1 gives (0.1-0.05)/0.1 = 0.5, drunk 0.3
        // gives 1, drunk 0.45 gives (0.5-0.45)/0.1 = 0.5.
        if (d <= BandStart || d >= BandFade) return 0f;
        if (d < BandFull) return (d - BandStart) / (BandFull - BandStart);
        if (d <= BandEnd) return 1f;
        return (BandFade - d) / (BandFade - BandEnd);
    }

    private static void Painkiller()
    {
        var player = Player.Instance;
        var session = SessionData.Instance;
        if (player == null || session == null)
        {
            // Forget the last time, so the gap before the player returns is not counted.
            _lastGameTime = float.NaN;
            return;
        }

        var now = session.gameTime;
        var elapsed = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;

        // Time going backwards, or a jump large enough to be a sleep or a load, counts
        // as nothing.
        if (elapsed < 0f || elapsed > 1f) elapsed = 0f;

        // The relief is committed in steps so the status check isn't forced every frame.
        // Starting and stopping are worth saying in the log when debug logging is on.
        var ease = Relief(player.drunk);
        // 0.46 rounds to 0.5, and 0.04 rounds to 0, which ends the relief.
        var eased = Mathf.Round(ease / ReliefStep) * ReliefStep;
        if (!Mathf.Approximately(eased, _relief))
        {
            var starts = _relief <= 0f && eased > 0f;
            var stops = _relief > 0f && eased <= 0f;
            _relief = eased;
            StatusController.Instance?.ForceStatusCheck();
            if (Plugin.Cfg.DebugLogging.Value && (starts || stops))
                Plugin.Log.LogInfo($"[me] alcohol {(starts ? "starts" : "stops")} easing pain at drunk {player.drunk:F2}");
        }

        // Nothing to ease or no relief: drop whatever was gathered.
        if (ease <= 0f || elapsed <= 0f || player.headache <= 0f)
        {
            _headachePortion = 0f;
            return;
        }

        // Gather the relief and apply it once it's large enough.
        _headachePortion += HeadacheReliefPerHour * ease * elapsed;
        // At full relief, 0.6 an hour reaches 0.02 after about two game minutes.
        if (_headachePortion < 0.02f) return;

        // Pain.Ours is raised only for this call and lowered straight after.
        Pain.Ours = true;
        // Capped at the current headache so it can't go below zero.
        player.AddHeadache(-Mathf.Min(_headachePortion, player.headache));
        Pain.Ours = false;
        _headachePortion = 0f;
    }

    // Scales incoming damage by the committed relief after every status check.
    [HarmonyPatch(typeof(StatusController), "ForceStatusCheck", new[] { typeof(bool) })]
    public static class LessDamage
    {
        // NaN until the first write, so the first check takes the game's value as the base.
        private static float _written = float.NaN;
        private static float _base = 1f;

        [HarmonyPostfix]
        public static void Postfix(StatusController __instance)
        {
            try
            {
                var current = __instance.damageIncomingMultiplier;
                // Still our own value from last time: start again from the remembered base.
                var baseValue = !float.IsNaN(_written) && Mathf.Approximately(current, _written) ? _base : current;
                _base = baseValue;
                // Base 1 at relief 0.5 gives 1 × (1 - 0.25 × 0.5) = 0.875.
                _written = baseValue * (1f - DamageRelief * _relief);
                __instance.damageIncomingMultiplier = _written;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[me] alcohol damage relief failed: {e.Message}");
            }
        }
    }
}
