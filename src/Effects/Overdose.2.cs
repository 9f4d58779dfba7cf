/*
 * Tick turns the Jittery and CodeineOverdose statuses on or off from substance levels, using
 * hysteresis so they don't flicker, and forces a game status check when either changes. The
 * Harmony prefix then syncs both statuses into the game's list just before that check runs. While
 * a status is on, nausea is added in proportion to elapsed game time. Codeine and sleeping pills
 * can also each cause one knockout per excursion past their limit. Reset re-arms the knockouts and
 * restarts the clock.
 */
using CreatureDiscomforts.Model;
using CreatureDiscomforts.Util;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Overdose statuses for caffeine and codeine, and knockouts past a higher codeine or sleeping-pill level.
public static class Overdose
{
    // Once on, a status holds until the level falls below this fraction of its threshold.
    private const float Hysteresis = 0.9f;
    private const float JitteryNauseaPerHour = 1f;
    private const float CodeineNauseaPerHour = 1.5f;
    private const float CodeineKnockoutNausea = 0.3f;

    /// <summary>
    /// False until the game's statuses are loaded and the presets have been built.
    /// </summary>
    private static bool _created;

    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new[] { typeof(bool) })]
    public static class StatusCheck
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            try
            {
                // Runs before the game's own check, so statuses are added or removed before it
                // reads them; logging the exception lets the game's check still go ahead.
                foreach (var s in All) s.Sync();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[me] overdose sync failed: {e}");
            }
        }
    }

    private static readonly OwnStatus Jittery = new("Jittery", "Jittery", "Too much caffeine. Your hands shake, your heart races and your stomach turns. It passes as the caffeine wears off; another cup only makes it worse.", "Cold",
        (p, source) =>
        {
            p.shiverVision = source.shiverVision;
            p.vignetteAmount = 0.1f;
        });

    private static readonly OwnStatus CodeineOverdose = new("CodeineOverdose", "Codeine Overdose", "Too many painkillers or too much cough syrup. You are dizzy, slow and sick to your stomach. Any more and you will pass out.", "Drunk",
        (p, source) =>
        {
            p.drunkVision = source.drunkVision * 0.4f;
            p.movementSpeedPlusMP = -0.1f;
        });

    private static readonly OwnStatus[] All = { Jittery, CodeineOverdose };

    private static bool _codeineArmed = true;        // a knockout may still fire; re-arms once the level drops below the limit
    private static bool _pillsArmed = true;
    private static float _lastGameTime = float.NaN;

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        // Clearing the clock makes the first tick after returning use a delta of zero.
        if (session == null || player == null) { _lastGameTime = float.NaN; return; }

        // Create returns false while the game's status list isn't loaded, so it is retried each
        // tick. A status whose source is missing gets no preset, and Set then keeps it off.
        if (!_created) _created = Create();

        var t = session.gameTime;
        var dt = float.IsNaN(_lastGameTime) ? 0f : t - _lastGameTime;
        _lastGameTime = t;
        // A backward step or a jump of over an hour, such as after loading or a time skip, counts
        // as zero, which skips nausea and knockouts below.
        if (dt < 0f || dt > 1f) dt = 0f;

        var cfg = Plugin.Cfg;
        var caffeine = Substances.Level(Substance.Caffeine);
        var codeine = Substances.Level(Substance.Codeine);
        var pills = Substances.Level(Substance.SleepingPills);
        var caffeineAt = At(cfg.CaffeineOverdoseAbove.Value, Substance.Caffeine);
        var codeineAt = At(cfg.CodeineOverdoseAbove.Value, Substance.Codeine);

        var wasJittering = Jittery.Active;
        var wasCodeine = CodeineOverdose.Active;
        // The non-short-circuit | makes both Set calls run even when the first one returns true.
        if (Jittery.Set(Over(caffeine, caffeineAt, wasJittering), $"at caffeine {caffeine:F2}")
            | CodeineOverdose.Set(Over(codeine, codeineAt, wasCodeine), $"at codeine {codeine:F2}"))
            StatusController.Instance?.ForceStatusCheck();
        if (Jittery.Active && !wasJittering) Voice.Say("My hands won't stop shaking.");
        if (CodeineOverdose.Active && !wasCodeine) Voice.Say("I took too many of those.");

        // The statuses above still update while dead or knocked out; only nausea and knockouts
        // wait.
        if (dt <= 0f || player.isDead || player.playerKOInProgress) return;

        // The ratio is capped at 2, so caffeine at 3 with a threshold of 1 gives 1 × 2 × dt.
        if (Jittery.Active)
            Mixing.Nausea(player, JitteryNauseaPerHour * Mathf.Min(caffeine / caffeineAt, 2f) * dt);
        if (CodeineOverdose.Active)
            Mixing.Nausea(player, CodeineNauseaPerHour * Mathf.Min(codeine / codeineAt, 2f) * dt);

        var codeineKnockoutAt = At(cfg.CodeineKnockoutAbove.Value, Substance.Codeine);
        Knockout(codeine, codeineKnockoutAt, ref _codeineArmed, $"codeine overdose ({codeine:F2})",
            "Everything's going dark...", CodeineKnockoutNausea, "codeine-overdose");
        var pillsKnockoutAt = At(cfg.SleepingPillsKnockoutAbove.Value, Substance.SleepingPills);
        Knockout(pills, pillsKnockoutAt, ref _pillsArmed, $"sleeping pills overdose ({pills:F2})",
            "Can't... keep my eyes open...", 0f, "sleeping-pills-overdose");
    }

    // A configured threshold of zero or less turns the check off.
    private static float At(float configured, Substance s) =>
        configured > 0f ? configured + Substances.OverdoseShift(s) : float.PositiveInfinity;

    /// <summary>
    /// With a threshold of 2, the status turns on at 2 and stays on until the level drops below
    /// 1.8. An infinite threshold is a disabled check.
    /// </summary>
    private static bool Over(float level, float at, bool active) =>
        !float.IsInfinity(at) && level >= (active ? at * Hysteresis : at);

    // Armed while the level is below 90% of the limit, fired once when it reaches the limit.
    private static void Knockout(float level, float at, ref bool armed, string why, string line, float nausea,
        string cause)
    {
        // Between 90% and 100% of the limit, armed keeps whatever value it has.
        if (float.IsInfinity(at) || level < at * Hysteresis) { armed = true; return; }
        if (!armed || level < at) return;
        // Disarms only when KnockOut reports success, so a refused knockout is tried again next
        // tick.
        if (Mixing.KnockOut(why, line, nausea, cause)) armed = false;
    }

    private static bool Create()
    {
        var byName = OwnStatus.GameStatuses();
        if (byName == null) return false;
        foreach (var s in All) s.Create(byName);
        return true;
    }

    public static void Reset()
    {
        _codeineArmed = _pillsArmed = true;
        _lastGameTime = float.NaN;
    }
}
