using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using CreatureDiscomforts.Model;
using HarmonyLib;
using SOD.Common;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Running. A run costs something every minute you keep it up: water,
/// energy and a bit of warmth. Sweat comes once you're warm and short of
/// breath, and lowers hygiene.
///
/// Breath runs down while you run and comes back otherwise. Run it out and
/// you're winded: sprint's cut off until your breath's back. Smokers,
/// the worn out and the drunk have less of it to run on.
/// </summary>
public static class Running
{
    /// <summary>Sweat only counts at or above this heat.</summary>
    const float SweatAboveHeat = 0.6f;
    /// <summary>
    /// And only while you're short of breath.
    /// </summary>
    const float SweatBelowBreath = 0.5f;
    /// <summary>Breath needed back before being winded ends.</summary>
    const float CatchBreathAt = 0.5f;
    /// <summary>
    /// Costs are collected and applied once they reach this much, rather
    /// than every frame.
    /// </summary>
    const float Portion = 0.01f;

    static bool _created;
    static float _water, _energy, _heat, _hygiene;

    /// <summary>
    /// True only while the player is actually running during play.
    /// </summary>
    public static bool IsRunning { get; private set; }

    /// <summary>
    /// Breath left, from 0 (winded) to 1 (full).
    /// </summary>
    public static float Breath { get; private set; } = 1f;

    /// <summary>Full breath and nothing pending.</summary>
    public static void Reset()
    {
        Breath = 1f;
        _hygiene = _heat = _energy = _water = 0f;
        if (Winded.Set(false))
            StatusController.Instance?.ForceStatusCheck();
    }

    static readonly OwnStatus Winded = new("OutOfBreath", "Out of Breath",
        "You ran out of breath and have to slow down for a moment. Smoking, being worn out or drunk leaves you less breath to run on."
        , "BrokenLeg", p =>
        {
            p.stopsSprint = true;
            p.autoNotificationMessage = false;
            p.alertWhenNewCountIsAdded = false;
        });

    /// <summary>
    /// Keeps the out-of-breath status in sync whenever the game checks
    /// statuses.
    /// </summary>
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), typeof(bool))]
    public static class StatusCheck
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            try { Winded.Sync(); }
            catch (Exception e) { Plugin.Log.LogError($"[me] out of breath sync failed: {e}"); }
        }
    }

    public static void Tick()
    {
        var player = Player.Instance;
        if (player == null || SessionData.Instance == null) return;
        // Status creation is retried each tick until the game's status list exists.
        if (!_created) _created = Create();

        float dt = Time.deltaTime;
        // Nothing happens while the game isn't being played.
        bool inPlay = SessionData.Instance.play && dt > 0f;
        // IsRunning is updated before the early return, so it reads false whenever play is paused
        // or not running.
        IsRunning = inPlay &&
                    player.isRunning && player.isMoving && !player.isDead &&
                    !player.playerKOInProgress && !player.spendingTimeMode;

        if (!inPlay) return;
        Breathe(player, dt);
        // Costs are set per minute, and deltaTime is in seconds.
        if (IsRunning) Exert(player, dt / 60f);
    }

    static void Breathe(Player player, float dt)
    {
        float breath = Plugin.Cfg.BreathSeconds.Value;
        // A breath setting of zero or less turns breath off entirely, and clears any winded state.
        if (breath <= 0f)
        {
            if (Winded.Set(false))
                StatusController.Instance?.ForceStatusCheck();
            return;
        }

        // Running drains breath; anything else lets it come back.
        Breath = IsRunning
            ? Mathf.Max(0f, Breath - dt / (breath * Lungs(player)))
            : Mathf.Min(1f, Breath + dt / Mathf.Max(1f, Plugin.Cfg.BreathRecovery.Value));

        // The status check is forced only when the winded state actually changes. It turns on at
        // zero breath and turns off only from half breath up, so it doesn't flicker near zero.
        if (Breath <= 0f
                ? Winded.Set(true, $"after running (lungs x{Lungs(player):F2})")
                : Breath >= CatchBreathAt && Winded.Set(false))
        {
            if (Winded.Active) Voice.SayNowAndThen("Need to... catch my breath.", 90f);
            StatusController.Instance?.ForceStatusCheck();
        }
    }

    /// <summary>How deep the breaths are: smoking and being tired take them off you.</summary>
    static float Lungs(Player player)
    {
        float smoker = 1f - 0.4f * Addiction.Habit(Substance.Nicotine);
        // Tiredness scales in only below 0.3 energy. At 0 energy it costs 30%, and at 0.15 it
        // costs 15%.
        float tired = player.energy < 0.3f ? 1f - 0.3f * (0.3f - player.energy) / 0.3f : 1f;
        // Drunk, the lungs do about a third less.
        float drunk = 1f - 0.3f * Mathf.Clamp01(player.drunk);
        // Even with every penalty stacked, lungs keep 30% of their depth. This also keeps the
        // drain divisor above zero.
        return Mathf.Max(0.3f, smoker * tired * drunk);
    }

    /// <summary>
    /// What a run costs, collected and applied in portions.
    /// </summary>
    static void Exert(Player player, float minutes)
    {
        var cfg = Plugin.Cfg;
        _water += cfg.RunningThirst.Value * minutes;
        _energy += cfg.RunningTiring.Value * minutes;
        _heat += cfg.RunningWarmth.Value * minutes;
        // Sweat only when warm and short of breath.
        if (player.heat >= SweatAboveHeat && Breath < SweatBelowBreath)
            _hygiene += cfg.RunningSweat.Value * minutes;

        // Each cost is held back until it reaches 0.01, then applied in one call. This avoids tiny
        // per-frame changes, which the vitals probe would also log. A negative setting never
        // reaches the threshold, so it is never applied.
        if (_water >= Portion) { player.AddHydration(-_water); _water = 0f; }
        if (_energy >= Portion) { player.AddEnergy(-_energy); _energy = 0f; }
        if (_heat >= Portion) { player.AddHeat(_heat); _heat = 0f; }
        if (_hygiene >= Portion) { player.AddHygiene(-_hygiene); _hygiene = 0f; }
    }

    static bool Create()
    {
        var all = OwnStatus.GameStatuses();
        if (all == null) return false;
        Winded.Create(all);
        return true;
    }
}
