using System;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// A turned ankle from a fall or a trip: a limp, worse while running on it,
/// with the pain taken away by painkillers. While pain is relieved the game's
/// own Broken Leg penalty is halved too.
/// </summary>
public static class Ankle
{
    /// <summary>Movement penalty while limping.</summary>
    private const float Limp = -0.05f;

    /// <summary>Movement penalty while running on it hurts.</summary>
    private const float RunningOnIt = -0.30f;

    /// <summary>
    /// Drops higher than this are not counted as a sprain.
    /// </summary>
    private const float MaxDrop = 40f;

    /// <summary>
    /// One drop is one injury: a bounce, or the game calling Trip a second
    /// time for the same fall, doesn't roll again.
    /// </summary>
    private const float SameFallSeconds = 1.5f;

    /// <summary>
    /// Game hours added to the healing time per real second of running on it.
    /// </summary>
    private const float RunningDelaysPerSecond = 0.05f;

    /// <summary>Tripping is a fall from standing: half the chance, no drop.</summary>
    private const float TripShare = 0.5f;

    /// <summary>
    /// A fall that took this share of max health gives the full chance.
    /// </summary>
    private const float HurtForFullChance = 0.15f;

    /// <summary>What running on a turned ankle does to the player, per real second.</summary>
    private const float RunningOnItDamage = 0.005f;   // 0.5% of max health a second
    /// <summary>
    /// Together with PainOffAfter this makes a hysteresis, so the penalty does not flicker as
    /// running starts and stops.
    /// </summary>
    private const float PainOnAfter = 0.5f;           // real seconds of running before it hurts
    private const float PainOffAfter = 2f;            // real seconds of rest before it stops

    private static float _runningFor;
    private static float _restingFor;
    private static float _damage;
    private static bool _created;
    private static bool _painful;
    private static float _healthInAir;
    private static StatusPreset? _brokenLeg;
    private static bool _brokenLegEased;

    private static readonly OwnStatus Sprain = new(
        "SprainedAnkle", "Sprained Ankle",
        "You twisted your ankle in a fall. You limp a little, and running on it hurts and slows you right down. "
        + "Painkillers take the pain away; it heals by itself in a day or two.",
        "BrokenLeg",
        p => { p.movementSpeedPlusMP = Limp; });

    /// <summary>Game time the injury is gone. Zero is none.</summary>
    public static float SprainedUntil { get; private set; }

    private static float _peakY = float.NaN;
    private static float _lastFall = -100f;
    private static float _brokenLegSpeed = float.NaN;

    public static void Load(float? until)
    {
        SprainedUntil = until ?? 0f;
        // SprainedUntil is in game hours and zero means none; a loaded time that has already
        // passed is cleared on the next Tick.
        _peakY = float.NaN;             // a mid-air baseline belongs to the session that made it
    }

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null) return;
        // Create is retried every Tick until the game's statuses are available.
        if (!_created) _created = Create();

        WatchFall(player);

        var now = session.gameTime;
        var changed = false;

        if (SprainedUntil > 0f && now >= SprainedUntil)
        {
            SprainedUntil = 0f;
            Plugin.Log.LogInfo("[me] ankle healed");
        }
        changed |= Sprain.Set(SprainedUntil > 0f && Plugin.Cfg.Sprains.Value, "");

        // Painkillers take the pain of running on a turned ankle, not the limp.
        // It starts hurting after a moment of running and stops a while after
        // the running does.
        var relieved = Remedies.Relieved("Leg");
        // Running while relieved counts as resting, so it neither builds pain nor delays healing.
        var running = Sprain.Active && Running.IsRunning && !relieved;
        if (running) { _runningFor += Time.deltaTime; _restingFor = 0f; }
        else { _restingFor += Time.deltaTime; _runningFor = 0f; }
        var hurting = Sprain.Active && !relieved
            && (_painful ? _restingFor < PainOffAfter : _runningFor >= PainOnAfter);

        if (running && session.play)
        {
            // Healing is pushed back only while the game is playing, at 0.05 game hours per real
            // second of running.
            SprainedUntil += RunningDelaysPerSecond * Time.deltaTime;
            Hurt(player, RunningOnItDamage * player.maximumHealth * Time.deltaTime);
        }

        // The preset is changed only on a transition, so ForceStatusCheck is not forced every
        // frame.
        if (hurting != _painful && Sprain.Preset != null)
        {
            _painful = hurting;
            Sprain.Preset.movementSpeedPlusMP = hurting ? RunningOnIt : Limp;
            if (hurting) Voice.SayNowAndThen("Ow, my ankle.", 90f);
            changed = true;
        }

        changed |= EaseBrokenLeg(relieved);

        if (changed) StatusController.Instance?.ForceStatusCheck();
    }

    /// <summary>
    /// Measures a fall as the drop from the highest point since the player
    /// left the ground to where they land, with the health it took.
    /// </summary>
    private static void WatchFall(Player player)
    {
        var y = player.transform.position.y;
        if (!player.isGrounded)
        {
            // Health is taken at takeoff, so damage from the landing can be measured.
            if (float.IsNaN(_peakY)) { _peakY = y; _healthInAir = player.currentHealth; }
            else if (y > _peakY) _peakY = y;
            return;
        }
        // Being grounded with no recorded takeoff means no fall happened.
        if (float.IsNaN(_peakY)) return;

        var drop = _peakY - y;
        _peakY = float.NaN;

        var stepped = Plugin.Cfg.SprainFromDrop.Value;
        if (drop < 1f || drop > MaxDrop || stepped <= 0f) return;   // under a metre is not a fall; over MaxDrop is not a sprain

        var hurt = _healthInAir - player.currentHealth;
        if (Plugin.Cfg.DebugLogging.Value)
            Plugin.Log.LogInfo($"[me] landed after a {drop:F1} m drop, health -{hurt:F1}");

        // From the configured drop up, the chance grows with the height.
        var severity = drop >= stepped
            ? Mathf.Clamp01((drop - stepped) / stepped + 0.2f)
            : 0f;

        // Or by the health the fall took.
        var byDamage = Mathf.Clamp01(hurt / player.maximumHealth / HurtForFullChance);

        var share = Mathf.Max(severity, byDamage);
        if (share > 0f) Fell(share, $"a {drop:F1} m drop");
    }

    private static void Fell(float share, string what)
    {
        // The time is stamped before the roll, so a failed roll also blocks a repeat within
        // SameFallSeconds.
        if (!Plugin.Cfg.Sprains.Value || Time.time - _lastFall < SameFallSeconds) return;
        _lastFall = Time.time;

        var chance = Plugin.Cfg.SprainChance.Value * share;
        if (UnityEngine.Random.value >= chance) return;

        var session = SessionData.Instance;
        if (session == null) return;
        // The result is 1 to 1.5 times the configured days, converted to game hours below.
        var days = Plugin.Cfg.SprainDays.Value * UnityEngine.Random.Range(1f, 1.5f);
        SprainedUntil = Mathf.Max(SprainedUntil, session.gameTime + days * 24f);   // one on top never shortens

        Plugin.Log.LogInfo($"[me] sprained ankle after {what} (chance {chance:F2}), heals at {SprainedUntil:F1}h");
        Voice.Say("Ugh. Twisted my ankle.");
    }

    private static void Hurt(Player player, float amount)
    {
        _damage += amount;
        // Damage under one percent of max health is carried over until it adds up.
        if (_damage < 0.01f * player.maximumHealth) return;   // batches the per-second cost into one percent

        // Hurts, but never takes health below the configured floor.
        var floor = Mathf.Clamp01(Plugin.Cfg.HealthFloor.Value) * player.maximumHealth;
        var available = player.currentHealth - floor;
        // Clamping to what is above the floor means health already at or under the floor takes no
        // damage.
        var cost = Mathf.Min(_damage, available);
        _damage = 0f;
        if (cost > 0f) player.AddHealth(-cost, false, false);
    }

    /// <summary>
    /// Keeps the Broken Leg status's penalty at half while Pain is relieved
    /// and back when it isn't. The speed is captured at the first check.
    /// </summary>
    private static bool EaseBrokenLeg(bool relieved)
    {
        if (_brokenLeg == null) return false;
        // The base speed is captured only once, before any halving, so easing never compounds.
        if (float.IsNaN(_brokenLegSpeed)) _brokenLegSpeed = _brokenLeg.movementSpeedPlusMP;
        // The preset is written only when relief changes, so the halving is applied and undone
        // exactly once each.
        if (relieved == _brokenLegEased) return false;
        _brokenLegEased = relieved;
        _brokenLeg.movementSpeedPlusMP = relieved ? _brokenLegSpeed * 0.5f : _brokenLegSpeed;
        return true;
    }

    /// <summary>
    /// Creates the sprain status from the game's presets and caches Broken Leg
    /// itself for the eased penalty.
    /// </summary>
    private static bool Create()
    {
        var existing = OwnStatus.GameStatuses();
        if (existing == null) return false;
        Sprain.Create(existing);
        existing.TryGetValue("BrokenLeg", out _brokenLeg);
        return true;
    }

    /// <summary>
    /// A fall from standing catches the ankle at half the chance of a drop
    /// (TripShare).
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Trip))]
    public static class Tripped
    {
        [HarmonyPostfix]
        public static void Postfix() => Ankle.Fell(TripShare, "tripping");
    }

    /// <summary>
    /// Syncs the sprain before every status check.
    /// </summary>
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new[] { typeof(bool) })]
    public static class StatusCheck
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            try { Sprain.Sync(); }
            catch (Exception ex) { Plugin.Log.LogError($"[me] sprain sync failed: {ex}"); }
        }
    }
}
