/*
 * Each tick this reads the caffeine, codeine and sleeping-pill levels and turns the configured
 * limits into thresholds. It then switches two mod-owned statuses on or off, adds nausea while
 * they are on, and knocks the player out past separate limits. The statuses are OwnStatus objects
 * built from the game's presets on the first tick that finds them loaded. Tick flags them through
 * Set, and the prefix on ForceStatusCheck calls Sync so the game's active list matches before its
 * check. Elapsed time is game hours between ticks, kept in _lastGameTime, which Reset or a missing
 * session or player clears.
 */
using System;
using System.Collections.Generic;
using CreatureDiscomforts.Model;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Too much of something, not just too much in a row. Each substance's overdose level
/// comes from settings (0 = never) plus a per-substance shift. Codeine and sleeping
/// pills also knock the player out.
/// </summary>
public static class Overdose
{
    // close below by 10% of the threshold, or the status flickers whenever it's on one
    private const float Hysteresis = 0.9f;

    // nausea per hour, scaled by how far over the threshold the level is (at most double)
    private const float JitteryNauseaPerHour = 1f;
    private const float CodeineNauseaPerHour = 1.5f;

    // the nausea passed along with a codeine knockout
    private const float CodeineKnockoutNausea = 0.3f;

    // the statuses are built from the game's presets once those are loaded
    private static bool _created;

    public static void Tick()
    {
        SessionData s = SessionData.Instance;
        Player p = Player.Instance;
        // Clearing the clock here makes the first tick after a reload measure dt as 0 instead of
        // one huge jump.
        if (s == null || p == null)
        {
            _lastGameTime = float.NaN;
            return;
        }
        // Retried every tick while the game's statuses aren't loaded yet, because Create returns
        // false only then.
        if (!_created) _created = Create();

        float now = s.gameTime;
        float dt = float.IsNaN(_lastGameTime) ? 0 : now - _lastGameTime;
        _lastGameTime = now;
        // A step backwards or longer than an hour adds no nausea or knockout, while the statuses
        // below still switch.
        if (dt < 0 || dt > 1) dt = 0;

        Settings cfg = Plugin.Cfg;
        float caffeine = Substances.Level(Substance.Caffeine);
        float codeine = Substances.Level(Substance.Codeine);
        float sleepingPills = Substances.Level(Substance.SleepingPills);
        // With a configured 3 and a shift of 0.5 the threshold is 3.5, and a configured 0 gives
        // infinity, which Over never reaches.
        float jitteryAt = At(cfg.CaffeineOverdoseAbove.Value, Substance.Caffeine);
        float codeineAt = At(cfg.CodeineOverdoseAbove.Value, Substance.Codeine);

        // within 10% of the threshold on the way off, or it flickers
        bool jitteryOn = Jittery.Active, codeineOn = CodeineOverdose.Active;
        // The single | makes both Set calls run every tick, where || would skip codeine whenever
        // caffeine changed.
        bool changed = Jittery.Set(Over(caffeine, jitteryAt, jitteryOn), $"at caffeine {caffeine:F2}")
                     | CodeineOverdose.Set(Over(codeine, codeineAt, codeineOn), $"at codeine {codeine:F2}");
        // The forced check runs the StatusCheck prefix, so the game sees the change at once.
        if (changed) StatusController.Instance?.ForceStatusCheck();

        // Compared with the values read before Set, so each line is spoken only when a status
        // turns on.
        if (Jittery.Active && !jitteryOn) Voice.Say("My hands won't stop shaking.");
        if (CodeineOverdose.Active && !codeineOn) Voice.Say("I took too many of those.");

        if (dt <= 0 || p.isDead || p.playerKOInProgress) return;

        // Division is safe here because an Active status means Over saw a finite threshold. With
        // caffeine 4.5 over a threshold of 3 the rate is 1.5 per hour, and a tick of 0.01 hours
        // adds 0.015.
        if (Jittery.Active) Mixing.Nausea(p, JitteryNauseaPerHour * Mathf.Min(caffeine / jitteryAt, 2) * dt);
        if (CodeineOverdose.Active)
            Mixing.Nausea(p, CodeineNauseaPerHour * Mathf.Min(codeine / codeineAt, 2) * dt);

        // The knockouts are checked whether or not the overdose statuses are shown.
        float knockoutAt = At(cfg.CodeineKnockoutAbove.Value, Substance.Codeine);
        Knockout(codeine, knockoutAt, ref _codeineArmed,
            $"codeine overdose ({codeine:F2})", "Everything's going dark...", CodeineKnockoutNausea,
            Knockouts.CodeineOverdose);

        float pillsAt = At(cfg.SleepingPillsKnockoutAbove.Value, Substance.SleepingPills);
        Knockout(sleepingPills, pillsAt, ref _pillsArmed,
            $"sleeping pills overdose ({sleepingPills:F2})", "Can't... keep my eyes open...", 0,
            Knockouts.SleepingPillsOverdose);
    }

    private static float At(float configured, Substance s) =>
        configured > 0 ? configured + Substances.OverdoseShift(s) : float.PositiveInfinity;

    /// <summary>
    /// With a threshold of 3 the status turns on at 3 and stays on down to 2.7.
    /// </summary>
    private static bool Over(float level, float at, bool active) =>
        !float.IsInfinity(at) && level >= (active ? at * Hysteresis : at);

    /// <summary>
    /// A knockout fires once per climb, and the flag returns to true only after the level drops
    /// back.
    /// </summary>
    private static bool _codeineArmed = true, _pillsArmed = true;

    private static float _lastGameTime = float.NaN;

    /// <summary>
    /// When a threshold is 4, the knockout fires at 4 and stays disarmed until the level falls
    /// below 3.6 or the setting turns off. The flag is cleared only when Mixing.KnockOut reports
    /// success, so a refused knockout is retried on the next tick.
    /// </summary>
    private static void Knockout(float level, float at, ref bool armed, string why, string line, float nausea,
        string cause)
    {
        if (float.IsInfinity(at) || level < at * Hysteresis) { armed = true; return; }
        if (!armed || level < at) return;
        if (Mixing.KnockOut(why, line, nausea, cause)) armed = false;
    }

    /// <summary>
    /// A status whose source preset is missing still counts as done, and its Preset stays null for
    /// the rest of the session.
    /// </summary>
    private static bool Create()
    {
        Dictionary<string, StatusPreset> byName = OwnStatus.GameStatuses();
        if (byName == null) return false;
        foreach (OwnStatus o in All) o.Create(byName);
        return true;
    }

    /// <summary>
    /// Only the knockout flags and the clock are reset, while built presets and statuses that are
    /// on stay as they are.
    /// </summary>
    public static void Reset()
    {
        _codeineArmed = _pillsArmed = true;
        _lastGameTime = float.NaN;
    }

    // They live in the game's status list, not mod memory, and the game owns the UI for
    // them. The base statuses are copied and adjusted rather than written from scratch.
    private static readonly OwnStatus Jittery = new OwnStatus("Jittery", "Jittery",
        "Too much caffeine. Your hands shake, your heart races and your stomach turns. It passes as the caffeine wears off; another cup only makes it worse.", "Cold",
        (p, source) => { p.shiverVision = source.shiverVision; p.vignetteAmount = 0.1f; });

    /// <summary>
    /// Like Jittery with its Cold shiver, this borrows 40% of the Drunk preset's vision and slows
    /// movement a little.
    /// </summary>
    private static readonly OwnStatus CodeineOverdose = new OwnStatus("CodeineOverdose", "Codeine Overdose",
        "Too many painkillers or too much cough syrup. You are dizzy, slow and sick to your stomach. Any more and you will pass out.", "Drunk",
        (p, source) => { p.drunkVision = source.drunkVision * 0.4f; p.movementSpeedPlusMP = -0.1f; });

    /// <summary>
    /// Create and Sync visit the statuses in this order.
    /// </summary>
    private static readonly OwnStatus[] All = { Jittery, CodeineOverdose };

    // the mod's statuses are synced into the game's active list before it checks them
    [HarmonyLib.HarmonyPatch(typeof(StatusController), "ForceStatusCheck", new Type[] { typeof(bool) })]
    public static class StatusCheck
    {
        // a failure here mustn't break the game's own status check
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix()
        {
            // The exception is logged and swallowed, so the game's original ForceStatusCheck still
            // runs.
            try { foreach (OwnStatus o in Overdose.All) o.Sync(); }
            catch (Exception e) { Plugin.Log.LogError($"[me] overdose sync failed: {e}"); }
        }
    }
}
