/*
 * Hooks each of the player's vital-changing Add methods with a postfix that passes the requested
 * change and the vital's resulting value to Note. Note does nothing unless debug logging is on.
 * Otherwise it logs a big change at once, or adds a small one to a per-vital sum and call count
 * kept in _flows. Tick prints those sums once a quarter game-hour has passed since the window
 * opened, then clears them and starts a new window. With no session, or with debug logging off,
 * Tick drops all pending sums and the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using SOD.Common;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// An observe-only pass over what goes into the body: every change to the
/// player's vitals, logged while debug logging is on. Large single changes
/// are logged at once; small ones are summed per vital and logged together
/// every quarter of a game-hour.
/// </summary>
public static class SelfProbe
{
    /// <summary>A single change at least this big is logged on its own.</summary>
    const float Jump = 0.05f;
    /// <summary>How long small changes are summed, in game-hours.</summary>
    const float Window = 0.25f;
    /// <summary>Sums smaller than this aren't worth a line.</summary>
    const float Visible = 0.005f;

    /// <summary>
    /// Running total and number of calls for one vital within the current window.
    /// </summary>
    sealed class Flow
    {
        public float Sum;
        public int Calls;
    }

    static readonly Dictionary<string, Flow> _flows = new();
    /// <summary>
    /// NaN means no window is open yet; Tick sets the start to the current game-time on its first
    /// logging call.
    /// </summary>
    static float _windowStart = float.NaN;

    static void Note(string field, float delta, float now)
    {
        if (!Plugin.Cfg.DebugLogging.Value || delta == 0f) return;
        // While spendingTimeMode is set, even big changes go into the sums. Outside it, a delta of
        // -0.08 is logged as a jump, while 0.03 is summed.
        if (!(Player.Instance?.spendingTimeMode ?? false) && Math.Abs(delta) >= Jump)
        {
            // The value after the arrow is the vital after the change, not the game-time.
            Plugin.Log.LogInfo($"[me] jump {field} {delta:+0.00;-0.00} -> {now:F2}");
            return;
        }
        if (!_flows.TryGetValue(field, out var flow))
            _flows[field] = flow = new Flow();
        flow.Sum += delta;
        flow.Calls++;
    }

    public static void Tick()
    {
        var session = SessionData.Instance;
        if (session == null || !Plugin.Cfg.DebugLogging.Value)
        {
            _flows.Clear();
            _windowStart = float.NaN;
            return;
        }

        float now = session.gameTime;
        // Game-time running backwards also restarts the window, so the elapsed time never goes
        // negative.
        if (float.IsNaN(_windowStart) || now < _windowStart) _windowStart = now;
        // Example: a window opened at 10.00 stays open at 10.20 (0.20 < 0.25) and is flushed at
        // 10.26.
        if (now - _windowStart < Window) return;

        // Sums under 0.005 either way are left out of the line but still cleared below. A call
        // count is shown only when more than one call was summed.
        var parts = _flows
            .Where(p => Math.Abs(p.Value.Sum) >= Visible)
            .Select(p => $"{p.Key} {p.Value.Sum:+0.00;-0.00}" + (p.Value.Calls > 1 ? $" ({p.Value.Calls})" : ""))
            .ToList();
        if (parts.Count > 0)
            Plugin.Log.LogInfo($"[me] flow {now:F2}h ({(now - _windowStart) * 60f:0} min): {string.Join(", ", parts)}");
        _flows.Clear();
        _windowStart = now;
    }

    /// <summary>
    /// addVal is the amount asked for, not the measured difference, so a change the game clamps is
    /// still noted at full size.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AddNourishment))]
    public static class Food
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("food", addVal, __instance.nourishment);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHydration))]
    public static class Water
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("water", addVal, __instance.hydration);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddEnergy))]
    public static class Rest
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("energy", addVal, __instance.energy);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddAlertness))]
    public static class Alert
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("alertness", addVal, __instance.alertness);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHygiene))]
    public static class Clean
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("hygiene", addVal, __instance.hygiene);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHeat))]
    public static class Warmth
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("heat", addVal, __instance.heat);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddSick))]
    public static class Nausea
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("sick", addVal, __instance.sick);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddWet))]
    public static class Rain
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("wet", addVal, __instance.wet);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHeadache))]
    public static class Ache
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("headache", addVal, __instance.headache);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddDrunk))]
    public static class Booze
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("drunk", addVal, __instance.drunk);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddStarchAddiction))]
    public static class Kola
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal) =>
            Note("starch addiction", addVal, __instance.starchAddiction);
    }
}
