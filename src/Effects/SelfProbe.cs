/*
 * Logs every change made to the player's needs while debug logging is on. Postfixes on each
 * Player.Add* method pass the requested amount and the value after the call to Note. Note logs a
 * large change at once and adds smaller ones to a running sum for each need. Tick, driven by game
 * time, writes the sums once per window and starts a new one. With no session or with logging off,
 * Tick discards the sums and the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CreatureDiscomforts.Model;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// A debug aid: with debug logging on, every change made to one of the player's needs is logged. A
/// single large change is logged on the spot; small ones are summed and logged every quarter of an
/// in-game hour.
/// </summary>
public static class SelfProbe
{
    // A change this big is an action: you eat, drink, sleep or stim, not the hour going by.
    private const float Jump = 0.05f;
    /// <summary>
    /// Measured in gameTime, which these files treat as hours.
    /// </summary>
    private const float Window = 0.25f;     // in-game hours summed before logging
    private const float MinLogged = 0.005f; // smaller than this and it is not worth a line

    /// <summary>
    /// Sum is the net change for one need, and Calls is how many changes went into it.
    /// </summary>
    private sealed class Flow { public float Sum; public int Calls; }
    private static readonly Dictionary<string, Flow> _flows = new();
    /// <summary>
    /// NaN means no window has started yet.
    /// </summary>
    private static float _windowStart = float.NaN;

    /// <summary>
    /// Zero changes are ignored. In spendingTimeMode even large changes are summed instead of
    /// logged on the spot.
    /// </summary>
    private static void Note(string field, float delta, float now)
    {
        if (!Plugin.Cfg.DebugLogging.Value || delta == 0) return;
        // A single large change is an action, said on the spot.
        if (!(Player.Instance?.spendingTimeMode ?? false) && Math.Abs(delta) >= Jump)
            Plugin.Log.LogInfo($"[me] jump {field} {delta:+0.00;-0.00} -> {now:F2}");
        else
        {
            // Small ones are summed over the window.
            if (!_flows.TryGetValue(field, out var flow)) _flows[field] = flow = new();
            // The sum is net, so +0.03 and −0.03 cancel out, fall under MinLogged, and produce no
            // line.
            flow.Sum += delta;
            flow.Calls++;
        }
    }

    /// <summary>
    /// Window start at 10.00: the sums are written on the first tick at or after 10.25.
    /// </summary>
    public static void Tick()
    {
        var session = SessionData.Instance;
        if (session == null || !Plugin.Cfg.DebugLogging.Value)
        {
            _flows.Clear();
            _windowStart = float.NaN;
            return;
        }
        var time = session.gameTime;
        // Starts a window on the first tick, or again if game time runs backwards.
        if (float.IsNaN(_windowStart) || time < _windowStart) _windowStart = time;
        if (time - _windowStart < Window) return;

        // Keeps only needs whose net sum is at least 0.005 either way. The call count is shown
        // only when more than one change was summed.
        var parts = _flows.Where(p => Math.Abs(p.Value.Sum) >= MinLogged)
            .Select(p => $"{p.Key} {p.Value.Sum:+0.00;-0.00}" + (p.Value.Calls > 1 ? $" ({p.Value.Calls})" : ""))
            .ToList();
        // Hours are turned into minutes for the line, so 0.26 h shows as 16 min.
        if (parts.Count > 0) Plugin.Log.LogInfo($"[me] flow {time:F2}h ({(time - _windowStart) * 60:0} min): {string.Join(", ", parts)}");
        // Cleared even when nothing was logged, so sums too small to show are dropped rather than
        // carried over.
        _flows.Clear();
        _windowStart = time;
    }

    // --- the needs watched ---

    [HarmonyPatch(typeof(Player), nameof(Player.AddNourishment))]
    public static class Food { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("food", addVal, __instance.nourishment); }

    /// <summary>
    /// addVal is the argument as passed in, and hydration is read after the original has run.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AddHydration))]
    public static class Water { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("water", addVal, __instance.hydration); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddEnergy))]
    public static class Rest { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("energy", addVal, __instance.energy); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddAlertness))]
    public static class Alert { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("alertness", addVal, __instance.alertness); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHygiene))]
    public static class Clean { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("hygiene", addVal, __instance.hygiene); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHeat))]
    public static class Warmth { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("heat", addVal, __instance.heat); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddSick))]
    public static class Nausea { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("sick", addVal, __instance.sick); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddWet))]
    public static class Rain { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("wet", addVal, __instance.wet); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddHeadache))]
    public static class Ache { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("headache", addVal, __instance.headache); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddDrunk))]
    public static class Booze { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("drunk", addVal, __instance.drunk); }

    [HarmonyPatch(typeof(Player), nameof(Player.AddStarchAddiction))]
    public static class Kola { [HarmonyPostfix] public static void Postfix(Player __instance, float addVal) => Note("starch addiction", addVal, __instance.starchAddiction); }
}
