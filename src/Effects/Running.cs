/*
 * Applies body strain from running, one frame at a time. Tick creates the out-of-breath status
 * once the game's status list exists, decides IsRunning, and then calls Breathe and, while
 * running, Exert. Breathe moves two gauges. Breath drives the Winded status, and _wind only
 * decides whether the runner sweats. Exert saves up per-minute costs until each reaches a portion.
 * Any change to Winded calls ForceStatusCheck, and the prefix on that call syncs the status into
 * the game. Reset returns everything to full and discards saved-up costs.
 */
using System;
using System.Linq;
using CreatureDiscomforts.Model;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Running: it makes you thirsty, wears on your energy, warms you up, makes a hot and winded runner
/// sweat, and runs you out of breath. Tunable in the settings.
/// </summary>
public static class Running
{
    /// <summary>
    /// Out of breath: a status that stops the sprint until the breath comes back. Built on the game's
    /// BrokenLeg status so it draws like one.
    /// </summary>
    private static readonly OwnStatus Winded = new("OutOfBreath", "Out of Breath",
        "You ran out of breath and have to slow down for a moment. Smoking, being worn out or drunk leaves you less breath to run on.", "BrokenLeg",
        p => { p.stopsSprint = true; p.autoNotificationMessage = false; p.alertWhenNewCountIsAdded = false; });

    /// <summary>Synced before the game checks its statuses.</summary>
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), typeof(bool))]
    public static class StatusCheck
    {
        /// <summary>
        /// Syncing before the game's check makes stopsSprint match the current Winded state when
        /// the game reads it.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix()
        {
            try { Winded.Sync(); }
            catch (Exception e) { Plugin.Log.LogError($"[me] out of breath sync failed: {e}"); }
        }
    }

    /// <summary>
    /// Recomputed on every Tick. It is false whenever the game is paused.
    /// </summary>
    public static bool IsRunning { get; private set; }
    /// <summary>
    /// Runs from 0 (winded) to 1 (full).
    /// </summary>
    public static float Breath { get; private set; } = 1;
    /// <summary>
    /// A separate 0–1 gauge that drains over BreathSeconds × lungs whatever BreathMode is set. It
    /// is used only to gate sweating.
    /// </summary>
    private static float _wind = 1;

    public static void Reset()
    {
        Breath = 1;
        _wind = 1;
        _hygiene = _heat = _energy = _water = 0;
        // The status check runs only if clearing the status actually changed it.
        if (Winded.Set(false, "")) StatusController.Instance?.ForceStatusCheck();
    }

    /// <summary>
    /// Stays false until Create finds the game's statuses, so creation is retried every tick.
    /// </summary>
    private static bool _created;

    public static void Tick()
    {
        var player = Player.Instance;
        if (player == null || SessionData.Instance == null) return;
        if (!_created) _created = Create();

        // Nothing moves while the game is not playing.
        var dt = Time.deltaTime;
        // When paused or when dt is 0, nothing drains or refills.
        var live = SessionData.Instance.play && dt > 0;
        IsRunning = live && player.isRunning && player.isMoving && !player.isDead && !player.playerKOInProgress && !player.spendingTimeMode;
        if (!live) return;

        Breathe(player, dt);
        // Exertion rates are per minute.
        if (IsRunning) Exert(player, dt / 60);
    }

    private static void Breathe(Player player, float dt)
    {
        // Uses BreathSeconds, or 20 if it is not positive, with at least 1 s, times the lungs
        // factor. At 30 s and lungs of 0.5, a full _wind empties in 15 s.
        var windSeconds = Mathf.Max(1, Plugin.Cfg.BreathSeconds.Value > 0 ? Plugin.Cfg.BreathSeconds.Value : 20) * Lungs(player);
        // Recovery takes BreathRecovery seconds (at least 1) from empty to full, and the lungs do
        // not change it.
        _wind = IsRunning ? Mathf.Max(0, _wind - dt / windSeconds)
                          : Mathf.Min(1, _wind + dt / Mathf.Max(1, Plugin.Cfg.BreathRecovery.Value));

        var limit = Seconds(player);
        // Off: back to full and never out of breath. Otherwise running spends breath and not running
        // gets it back.
        if (Plugin.Cfg.BreathMode.Value == BreathMode.Off || Plugin.Cfg.BreathSeconds.Value <= 0)
        {
            Breath = 1;
            if (Winded.Set(false, "")) StatusController.Instance?.ForceStatusCheck();
            return;
        }

        // In Conditions mode limit can be infinite, so dt / limit is 0 and the breath does not
        // drain.
        if (IsRunning) Breath = Mathf.Max(0, Breath - dt / limit);
        else Breath = Mathf.Min(1, Breath + dt / Mathf.Max(1, Plugin.Cfg.BreathRecovery.Value));

        // Winded at none left, back once enough has returned; the statuses are checked only on a change.
        if (Breath <= 0
            ? Winded.Set(true, $"after running (lungs x{Lungs(player):F2}, {limit:F0} s of breath)")
            : Breath >= CatchBreathAt && Winded.Set(false, ""))
        {
            // Active is true here only when the runner has just become winded. Once Breath hits 0,
            // the status stays until Breath is back to 0.5; with a BreathRecovery of 10 s, that
            // takes 5 s of not running.
            if (Winded.Active) Voice.SayNowAndThen("Need to... catch my breath.", 90);
            StatusController.Instance?.ForceStatusCheck();
        }
    }

    /// <summary>
    /// In Flat mode, returns BreathSeconds × lungs. Conditions mode divides that by the share of
    /// lung lost. At BreathSeconds 20, lungs of 0.65 give 26 s and lungs of 0.3 give 6 s.
    /// </summary>
    private static float Seconds(Player player)
    {
        var lungs = Lungs(player);
        var flat = Plugin.Cfg.BreathSeconds.Value * lungs;   // seconds of breath at these lungs
        if (Plugin.Cfg.BreathMode.Value != BreathMode.Conditions) return flat;
        // 0.7 is 1 − MinLungs, so lungs of 0.65 give a lost share of 0.5.
        var lost = (1 - lungs) / 0.7f;                        // 0 at a whole body, 1 at the minimum point
        // Lungs above about 0.9993 count as a whole body, and then breath never runs out.
        return lost <= 0.001f ? float.PositiveInfinity : flat / lost;
    }

    /// <summary>
    /// Also the most any single factor can take off, and the energy level below which weariness
    /// counts.
    /// </summary>
    private const float MinLungs = 0.3f;

    /// The lungs as a fraction of full: shortened by smoking, by low energy, by drink and by illness,
    /// never below MinLungs.
    private static float Lungs(Player player)
    {
        // What a habit has made of the lungs, not the need for the pack: a new smoker is barely slowed.
        var fromSmoking = 1 - 0.40f * Addiction.Habit(Substance.Nicotine);
        // Weariness counts only once energy drops below the floor.
        var fromWeariness = player.energy < MinLungs
            ? 1 - MinLungs * (MinLungs - player.energy) / MinLungs : 1;
        // Being fully drunk leaves a factor of 0.7.
        var fromDrink = 1 - MinLungs * Mathf.Clamp01(player.drunk);
        // Illness shortens the breath too.
        var fromIllness = 1 - MinLungs * Mathf.Clamp01(Illness.Level);
        // The factors multiply. Energy at 0.1 gives 0.8; with a nicotine habit of 1 (0.6) that
        // makes 0.48, and any lower product is raised to 0.3.
        return Mathf.Max(MinLungs, fromSmoking * fromWeariness * fromDrink * fromIllness);
    }

    // Running costs water and energy and adds heat; a hot runner short of wind sweats.
    private const float SweatAboveHeat = 0.6f;     // the body that is too hot sweats
    /// <summary>
    /// Compared against _wind, not Breath.
    /// </summary>
    private const float SweatBelowWind = 0.5f;     // but only when short of wind
    private const float CatchBreathAt = 0.5f;      // out of breath until breath is back to this

    // Changes are saved up and applied once they reach this size.
    private const float Portion = 0.01f;
    /// <summary>
    /// Costs saved up but not yet applied. Water, energy and hygiene are later subtracted, and heat
    /// is added.
    /// </summary>
    private static float _water, _energy, _heat, _hygiene;

    /// <summary>Adds the out of breath status once the game's statuses are there.</summary>
    private static bool Create()
    {
        // Returning false leaves _created unset, so Tick tries again.
        var statuses = OwnStatus.GameStatuses();
        if (statuses == null) return false;
        Winded.Create(statuses);
        return true;
    }

    /// <summary>
    /// At a RunningThirst of 0.02 per minute, 30 s of running saves up 0.01 water, which is then
    /// taken in one AddHydration call.
    /// </summary>
    private static void Exert(Player player, float minutes)
    {
        var cfg = Plugin.Cfg;
        _water += cfg.RunningThirst.Value * minutes;
        _energy += cfg.RunningTiring.Value * minutes;
        _heat += cfg.RunningWarmth.Value * minutes;
        // Sweating needs both a hot body (heat of at least 0.6) and _wind below half.
        if (player.heat >= SweatAboveHeat && _wind < SweatBelowWind)
            _hygiene += cfg.RunningSweat.Value * minutes;

        // Applied only once a portion has built up.
        if (_water >= Portion) { player.AddHydration(-_water); _water = 0; }
        if (_energy >= Portion) { player.AddEnergy(-_energy); _energy = 0; }
        if (_heat >= Portion) { player.AddHeat(_heat); _heat = 0; }
        if (_hygiene >= Portion) { player.AddHygiene(-_hygiene); _hygiene = 0; }
    }

}
