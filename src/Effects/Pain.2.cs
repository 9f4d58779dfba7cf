using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Headaches from staying awake too long, from being woken early and from oversleeping, and a slower fade of the game's own headache.
public static class Pain
{
    /// <summary>
    /// Example: two hours asleep takes six hours off the awake count.
    /// </summary>
    private const float SleepPaysBack = 3f;   // an hour asleep pays off three hours awake
    /// <summary>
    /// The game's own fade removes a little per frame; larger reductions come from remedies or
    /// items and are left as they are.
    /// </summary>
    private const float FadeCallMax = 0.05f;  // larger negative calls are not the game's gradual fade
    private const float SleeplessRamp = 10f;  // hours past the limit until the sleepless headache is at full rate

    /// <summary>
    /// Set while this mod adds its own headache; any change from those calls is left unscaled.
    /// </summary>
    public static bool Ours;
    private static float _headache;
    private static bool _reportedFade;

    public static float Awake { get; private set; }

    public static void Load(float? awake)
    {
        Awake = Mathf.Max(0f, awake ?? 0f);
        _lastGameTime = float.NaN;
        _headache = 0f;
    }

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null) { _lastGameTime = float.NaN; return; }

        var t = session.gameTime;
        var dt = float.IsNaN(_lastGameTime) ? 0f : t - _lastGameTime;
        _lastGameTime = t;
        // Also skips zero steps, so nothing builds up while the game clock is stopped.
        if (dt <= 0f || dt > 1f || player.isDead || player.playerKOInProgress) return;

        if (FallingAsleep.Asleep) Awake = Mathf.Max(0f, Awake - SleepPaysBack * dt);
        else Awake += dt;

        var after = Plugin.Cfg.SleeplessHeadacheAfter.Value;
        var perHour = Plugin.Cfg.SleeplessHeadachePerHour.Value;
        if (after <= 0f || perHour <= 0f || Awake <= after || Remedies.Relieved("Headache"))
        {
            _headache = 0f;
            return;
        }

        // Starts at 30% of the rate just past the limit and reaches full rate ten hours later;
        // five hours past gives 0.3 + 0.7 × 0.5 = 0.65.
        var ramp = Mathf.Clamp01(0.3f + 0.7f * (Awake - after) / SleeplessRamp);
        _headache += perHour * ramp * dt;
        // Small amounts build up here and are applied together in steps of at least 0.02.
        if (_headache < 0.02f) return;
        Hurt(player, _headache, null);
        _headache = 0f;
    }

    public static void Napped(float hours)
    {
        // A nap pays back four awake hours per hour, more than the three for regular sleep.
        Awake = Mathf.Max(0f, Awake - 4f * hours);
    }

    public static void WokeUp(Player player, float hours, bool abrupt)
    {
        var needed = Mathf.Max(1f, Plugin.Cfg.SleepHoursToRest.Value);
        var per = Plugin.Cfg.WokenHeadache.Value;
        if (abrupt && per > 0f && hours < needed)
        {
            // Example: woken after 2 of 8 needed hours gives three quarters of the configured
            // headache.
            Hurt(player, per * (1f - hours / needed), $"woken after {hours:F1}h of sleep");
            return;
        }

        var oversleep = Plugin.Cfg.OversleepAfter.Value;
        if (oversleep <= 0f || hours <= oversleep) return;
        // Each hour past the limit adds 0.15, capped at 0.6 once four hours over.
        Hurt(player, Mathf.Min(0.6f, 0.15f * (hours - oversleep)), $"overslept: {hours:F1}h");
    }

    private static void Hurt(Player player, float amount, string? why)
    {
        if (Remedies.Relieved("Headache")) return;
        if (why != null)
            Plugin.Log.LogInfo($"[me] headache +{amount:F2}: {why}");
        player.AddHeadache(amount);
    }

    private static float _lastGameTime = float.NaN;

    // Scales the game's small per-frame headache reductions by the configured fade, unless a remedy is working or an item is being consumed.
    [HarmonyPatch(typeof(Player), nameof(Player.AddHeadache))]
    public static class SlowFade
    {
        [HarmonyPrefix]
        public static void Prefix(ref float addVal)
        {
            if (Ours || addVal >= 0f || addVal < -FadeCallMax) return;
            var fade = Plugin.Cfg.HeadacheFade.Value;
            // A fade of 1 or more, or below zero, leaves the game's fade unchanged.
            if (fade < 0f || fade >= 1f || Remedies.Relieved("Headache")) return;
            var items = FirstPersonItemController.Instance;
            if (items != null && (items.isConsuming || items.takeOneActive)) return;
            if (!_reportedFade && Plugin.Cfg.DebugLogging.Value)
            {
                _reportedFade = true;
                Plugin.Log.LogInfo($"[me] headache fades x{fade} (vanilla call {addVal:F4})");
            }
            addVal *= fade;
        }
    }
}
