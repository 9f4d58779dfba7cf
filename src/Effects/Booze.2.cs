using System.Text;
using HarmonyLib;
using Il2CppSystem.Collections.Generic;
using SOD.Common.Lib;
using UnityEngine;
using CreatureDiscomforts.Model;
using StatusDef = StatusPreset;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Drinking does two things at once: while the Drunk status is active the cold's shiver is
/// held back, and body heat is lost faster through the Drunk status's own temperature gain,
/// so no tick loop of our own is needed for it. A moderate amount of drink also dulls pain.
/// </summary>
public static class Booze
{
    private static StatusDef _drunk, _cold;
    private static float _coldShiver;
    private static bool _ready, _heatApplied;

    public static bool NumbToCold { get; private set; }

    /// <summary>
    /// Drunk levels, once the drink's own effect shift has been taken off, where the pain
    /// relief starts ramping in, reaches full strength, starts fading and is gone.
    /// </summary>
    private const float BandStart = 0.05f, BandFull = 0.15f, BandEnd = 0.4f, BandFade = 0.5f;

    /// <summary>The damage taken scaled by (1 − this × relief).</summary>
    private const float DamageRelief = 0.25f;

    /// <summary>Headache points given back per in-game hour at full relief.</summary>
    private const float HeadacheReliefPerHour = 0.6f;

    /// <summary>Relief is rounded to steps of this size.</summary>
    private const float ReliefStep = 0.1f;

    private static float _relief;
    private static float _lastGameTime = float.NaN;
    private static float _headachePortion;

    public static void Tick()
    {
        if (!_ready && !Setup()) return;
        Painkiller();
        // Without the heat loss applied, _coldShiver was never recorded, so the shiver is left
        // untouched.
        if (Plugin.Cfg.AlcoholHeatLoss.Value <= 0f || !_heatApplied) return;

        HashSet<StatusDef> statuses = StatusController.Instance?.activeStatuses;
        bool shouldNumb = statuses != null && _drunk != null && statuses.Contains(_drunk);
        // The Cold status is changed only when the drunk state flips, so _coldShiver is restored
        // once per transition.
        if (shouldNumb == NumbToCold) return;

        NumbToCold = shouldNumb;
        // The shiver effect lives on the Cold status object, not the controller, so holding
        // it back means changing the Cold status while drunk, then putting it back.
        if (_cold != null)
            _cold.shiverVision = shouldNumb ? 0f : _coldShiver;

        StatusController.Instance?.ForceStatusCheck();
        Plugin.Log.LogInfo($"[me] {(shouldNumb ? "drunk: cold numbed" : "sober: feel the cold again")}, " +
                           $"heat loss x{StatusController.Instance?.temperatureGainMultiplier ?? 1f:F2}");
    }

    /// <summary>
    /// How strongly the drink dulls pain, 0-1: ramping in past <i>BandStart</i>, full between
    /// <i>BandFull</i> and <i>BandEnd</i>, fading out towards <i>BandFade</i>, and none beyond.
    /// </summary>
    public static float Relief(float drunk)
    {
        if (!Plugin.Cfg.AlcoholPainkiller.Value) return 0f;

        // Take off the drink's own effect shift.
        float rise = Substances.EffectShift(Substance.Alcohol);
        float held = drunk - rise;
        // The relief is zero at or below BandStart and at or above BandFade. With an effect shift
        // of 0, a drunk level of 0.1 gives (0.1 − 0.05) / 0.1 = 0.5, and 0.45 gives (0.5 − 0.45) /
        // 0.1 = 0.5.
        if (held <= BandStart || held >= BandFade) return 0f;
        if (held < BandFull) return (held - BandStart) / (BandFull - BandStart);
        if (held <= BandEnd) return 1f;
        return (BandFade - held) / (BandFade - BandEnd);
    }

    /// <summary>
    /// Applies the relief: the stepped value feeds the incoming damage multiplier, and the
    /// headache eases over time.
    /// </summary>
    private static void Painkiller()
    {
        Player player = Player.Instance;
        SessionData session = SessionData.Instance;
        if (player == null || session == null)
        {
            _lastGameTime = float.NaN;
            return;
        }

        float now = session.gameTime;
        float gameMinutes = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        // A jump backwards or of more than one unit, as after loading or a pause, counts as no
        // time passing, so no headache is given back for the gap.
        if (gameMinutes < 0f || gameMinutes > 1f) gameMinutes = 0f;

        // Stepped, so the status check only runs when the relief has moved a whole step.
        float relief = Relief(player.drunk);
        // A relief of 0.46 becomes 0.5, so small changes in drunk level do not force a status
        // check every tick.
        float stepped = Mathf.Round(relief / ReliefStep) * ReliefStep;
        // The status check runs after _relief is updated, so the damage postfix reads the new
        // value.
        if (!Mathf.Approximately(stepped, _relief))
        {
            bool started = _relief <= 0f && stepped > 0f;
            bool stopped = _relief > 0f && stepped <= 0f;
            _relief = stepped;
            StatusController.Instance?.ForceStatusCheck();
            if (Plugin.Cfg.DebugLogging.Value && (started || stopped))
                Plugin.Log.LogInfo($"[me] alcohol {(started ? "starts" : "stops")} easing pain at drunk {player.drunk:F2}");
        }

        if (relief <= 0f || gameMinutes <= 0f || player.headache <= 0f)
        {
            _headachePortion = 0f;
            return;
        }

        // Small fractions wait until there is enough to give back.
        _headachePortion += HeadacheReliefPerHour * relief * gameMinutes;
        // Below 0.02 the portion keeps growing, and it is reset whenever relief, elapsed time or
        // headache drops to zero.
        if (_headachePortion < 0.02f) return;

        // Pain.Ours is held true only around this call, so the headache change can be recognised
        // as coming from here.
        Pain.Ours = true;
        // The amount given back is capped at the current headache, so the headache never goes
        // below zero.
        player.AddHeadache(-Mathf.Min(_headachePortion, player.headache));
        Pain.Ours = false;
        _headachePortion = 0f;
    }

    /// <summary>
    /// Scales incoming damage by the current relief each time the statuses are checked. The
    /// unscaled value is remembered so the reduction is not applied on top of itself.
    /// </summary>
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new[] { typeof(bool) })]
    public static class LessDamage
    {
        private static float _written = float.NaN;
        private static float _base = 1f;

        [HarmonyPostfix]
        public static void Postfix(StatusController __instance)
        {
            try
            {
                float now = __instance.damageIncomingMultiplier;
                // Still the value written last time: start from the remembered base; as-is
                // otherwise, in case something else has set the number now.
                float clean = !float.IsNaN(_written) && Mathf.Approximately(now, _written) ? _base : now;
                _base = clean;
                // At full relief with a base of 1 this writes 1 × (1 − 0.25 × 1) = 0.75; at relief
                // 0.5 it writes 0.875.
                _written = clean * (1f - DamageRelief * _relief);
                __instance.damageIncomingMultiplier = _written;
            }
            catch (System.Exception ex) { Plugin.Log.LogError($"[me] alcohol damage relief failed: {ex.Message}"); }
        }
    }

    /// <summary>Finds the Drunk and Cold statuses, applies the heat loss and extends the drunk description.</summary>
    private static bool Setup()
    {
        Il2CppSystem.Collections.Generic.List<StatusDef> all = Toolbox.Instance?.allStatuses;
        if (all == null) return false; // Toolbox not loaded yet

        foreach (StatusDef s in all)
        {
            if (s == null) continue;
            if (s.name == "Drunk") _drunk = s;
            else if (s.name == "Cold") _cold = s;
        }

        // The flag is set even when Drunk is missing, so the search and the description change run
        // once and the gain is not added twice.
        _ready = true;
        if (_drunk == null)
        {
            Plugin.Log.LogWarning("[me] no Drunk status, alcohol will not affect the cold");
            return true;
        }

        // Heat loss adds to the Drunk status's own temperature gain, a real disadvantage on
        // top of not feeling the cold.
        StringBuilder extra = new();
        float heat = Plugin.Cfg.AlcoholHeatLoss.Value;
        if (heat > 0f)
        {
            // Setup only runs once because _ready is set, so the heat is added a single time to
            // the shared status object.
            _drunk.temperatureGainPlusMP += heat;
            // The original shiver is kept so it can be restored when the character sobers up.
            if (_cold != null) _coldShiver = _cold.shiverVision;
            _heatApplied = true;
            _ = extra.Append(" You won't feel the cold, but you lose body heat faster.");
            Plugin.Log.LogInfo($"[me] alcohol: heat loss +{heat} while drunk");
        }

        if (Plugin.Cfg.AlcoholPainkiller.Value)
            _ = extra.Append(" A drink or two dulls pain: you take less damage and headaches ease. More than that doesn't help.");

        if (extra.Length > 0)
        {
            try
            {
                // A missing description counts as empty, and trailing space is trimmed so the
                // added text, which starts with a space, joins it cleanly.
                string existing = DdsStrings.Get("ui.states", "drunk_description") ?? "";
                DdsStrings.AddOrUpdate("ui.states", "drunk_description", existing.TrimEnd() + extra);
            }
            catch (System.Exception ex) { Plugin.Log.LogWarning($"[me] could not extend the drunk description: {ex.Message}"); }
        }

        return true;
    }
}
