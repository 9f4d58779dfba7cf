using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Two statuses of the game's own kind: Starving when the body reserve runs low and Parched when
// the water reserve does. Each stops health recovery, makes the player unsteady and slowly
// takes health down to a floor.
public static class Starvation
{
    /// <summary>
    /// Once active, a status stays until the reserve is 0.05 above its threshold, so it does not
    /// flicker at the edge.
    /// </summary>
    private const float Hysteresis = 0.05f;

    /// <summary>
    /// A negative stumble chance is treated as zero.
    /// </summary>
    private static void Unsteady(StatusPreset p)
    { p.stopsRecovery = true; p.tripChanceDrunk = Mathf.Max(0f, Plugin.Cfg.StumbleChance.Value); }

    private static readonly OwnStatus Starving = new(
        "Starving", "Starving", "You haven't eaten in far too long. Health recovery is inactive, you are unsteady on your feet and slowly losing health. Eat something.",
        "Hungry",
        Unsteady);
    private static readonly OwnStatus Parched = new(
        "Parched", "Parched", "You are badly dehydrated. Health recovery is inactive, you are dizzy, unsteady on your feet and slowly losing health. Drink something.",
        "Thirsty",
        Unsteady);

    private static readonly OwnStatus[] All = { Starving, Parched };

    private static bool _created;
    private static float _damage;
    private static float _headache;

    public static bool IsStarving => Starving.Active;
    public static bool IsParched => Parched.Active;

    public static void Apply(Player player, float dt)
    {
        // Retried each tick until the game's statuses exist.
        if (!_created) _created = Create();

        var game = Game.Instance;
        var settings = Plugin.Cfg;
        Model.Reserves.Tick(player, dt);

        var starving = settings.Starving.Value && game != null && game.hungerStatusEnabled
                      && Model.Reserves.Body <= settings.StarvingBelow.Value + (Starving.Active ? Hysteresis : 0);
        var parched = settings.Parched.Value && game != null && game.hydrationStatusEnabled
                       && Model.Reserves.Water <= settings.ParchedBelow.Value + (Parched.Active ? Hysteresis : 0);

        // Forcing a status check only when something actually changed.
        if (Starving.Set(starving, $"at body {Model.Reserves.Body:F2}")
            | Parched.Set(parched, $"at water balance {Model.Reserves.Water:F2}"))
            StatusController.Instance?.ForceStatusCheck();

        // Statuses are still updated while dead or knocked out, but no damage or headache is
        // added.
        if (dt <= 0 || player.isDead || player.playerKOInProgress) return;

        Hurt(player, dt);
        ThirstHeadache(player, game, dt);
    }

    // Both at once means the damage of both added together.
    private static void Hurt(Player player, float dt)
    {
        var rate = (Starving.Active ? Plugin.Cfg.StarvingDamage.Value : 0f)
                 + (Parched.Active ? Plugin.Cfg.ParchedDamage.Value : 0f);
        if (rate <= 0f) { _damage = 0f; return; }

        // Damage builds up until it reaches 0.01 health, then is dealt in one step.
        _damage += rate * player.maximumHealth * dt;
        if (_damage < 0.01f) return;

        var floor = Floor(player);
        // Damage stops at the floor; at or under the floor nothing is taken and what built up is
        // dropped.
        var taken = Mathf.Min(_damage, player.currentHealth - floor);
        _damage = 0f;
        if (taken > 0f) player.AddHealth(-taken);
    }

    // The health these needs never take the player below: a set fraction of maximum health.
    private static float Floor(Player player) =>
        Mathf.Clamp01(Plugin.Cfg.HealthFloor.Value) * player.maximumHealth;

    // A headache while hydration is under the set threshold, growing with how far under it is,
    // unless headaches are currently relieved.
    private static void ThirstHeadache(Player player, Game game, float dt)
    {
        var rate = Plugin.Cfg.ThirstHeadachePerHour.Value;
        var threshold = Plugin.Cfg.ThirstHeadacheBelow.Value;
        if (rate <= 0f || threshold <= 0f || game == null || !game.hydrationStatusEnabled
            || player.hydration >= threshold || Remedies.Relieved("Headache"))
        { _headache = 0f; return; }

        // With a threshold of 0.3 and hydration 0.15, severity is 0.5, so the headache grows at
        // half the set rate.
        var severity = Mathf.Clamp01((threshold - player.hydration) / threshold);
        _headache += rate * severity * dt;
        // A headache is added only once at least 0.02 has built up.
        if (_headache < 0.02f) return;

        player.AddHeadache(_headache);
        _headache = 0f;
    }

    private static bool Create()
    {
        var presets = OwnStatus.GameStatuses();
        if (presets == null) return false; // StatusController not up yet

        foreach (var need in All) need.Create(presets);
        if (Plugin.Cfg.ThirstHeadachePerHour.Value > 0f)
            AppendHint("thirsty_description", "Going thirsty for long gives you a headache.");

        Plugin.Log.LogInfo($"[me] needs ready: {string.Join(", ", System.Linq.Enumerable.Where(All, n => n.Preset != null).Select(n => n.Name))}");
        return true;
    }

    private static void AppendHint(string key, string hint)
    {
        try
        {
            var text = SOD.Common.Lib.DdsStrings.Get("ui.states", key) ?? "";
            // Checked for the hint first, so a second call does not add it twice.
            if (!text.Contains(hint))
                SOD.Common.Lib.DdsStrings.AddOrUpdate("ui.states", key, text.TrimEnd() + " " + hint);
        }
        catch (System.Exception ex) { Plugin.Log.LogWarning($"[me] could not extend {key}: {ex.Message}"); }
    }

    // Brings these statuses up to date before the game checks its statuses.
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new[] { typeof(bool) })]
    public static class StatusCheck
    {
        [HarmonyPrefix] public static void Prefix(StatusController __instance)
        {
            // An error is logged here so it cannot stop the game's own status check.
            try { foreach (var need in All) need.Sync(); }
            catch (System.Exception e) { Plugin.Log.LogError($"[me] needs sync failed: {e}"); }
        }
    }

    // While starving or parched, a trip never takes health below the floor.
    [HarmonyPatch(typeof(Player), nameof(Player.Trip))]
    public static class NoFatalTrip
    {
        [HarmonyPrefix] public static void Prefix(Player __instance, ref float damage)
        {
            if (!Starving.Active && !Parched.Active) return;

            // Never negative, so a player already below the floor takes no trip damage.
            var most = Mathf.Max(0f, __instance.currentHealth - Floor(__instance));
            if (damage > most) { Plugin.Log.LogInfo($"[me] trip damage {damage:F2} -> {most:F2} (health floor)"); damage = most; }
            else Plugin.Log.LogInfo($"[me] tripped: damage {damage:F2}");
        }
    }
}
