using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

public static class SleepNeeds
{
    private const float VanillaSleepRate = 0.5f;    // hunger/thirst factor while asleep in this game
    /// <summary>
    /// Steps above this are skipped, so a long jump in game time adds no extra needs.
    /// </summary>
    private const float MaxStep = 1f;               // game hours; a paused frame or a save load is not a night's sleep
    private const float VanillaSleepEnergy = 0.25f; // fraction of a "well rested" given by one hour of vanilla sleep

    private static float _lastGameTime = float.NaN;
    private static float _sleptFrom = float.NaN;  // game time of the first sleeping frame; no target without one
    private static bool _fastForwarding;

    // Spending time in the game's own sense: the player lying down, others passing. Not merely
    // being unconscious, which is also how a trip is spent.
    public static bool Sleeping(Player player) =>
        player.spendingTimeMode && Model.Illness.Asleep();

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        var gameplay = GameplayControls.Instance;
        if (session == null || player == null || gameplay == null) { _lastGameTime = float.NaN; return; }

        var gameTime = session.gameTime;
        // The first tick after a reset only records the time, giving a step of zero.
        var step = float.IsNaN(_lastGameTime) ? 0f : gameTime - _lastGameTime;
        _lastGameTime = gameTime;
        if (step <= 0f || step > MaxStep) return;

        FastForward(session, player);

        if (!Sleeping(player))
        {
            // A sleep that never reached falling asleep has no start time and reports no wake-up.
            if (!float.IsNaN(_sleptFrom)) Pain.WokeUp(player, gameTime - _sleptFrom, Wake.Abrupt);
            Wake.Abrupt = false;
            _sleptFrom = float.NaN;
            return;
        }

        // The start is taken only once sleep has truly begun, which is what the well-rested wait
        // counts from.
        if (float.IsNaN(_sleptFrom) && FallingAsleep.Asleep) _sleptFrom = gameTime;
        var rate = Plugin.Cfg.SleepNeedsRate.Value;
        // A negative rate, or one at or above vanilla, leaves vanilla's needs during sleep
        // untouched.
        if (rate < 0f || rate >= VanillaSleepRate) return;

        // With rate 0.2 and a step of 0.5 hours, the player gets back (0.5-0.2)*0.5 = 0.15 hours
        // of hunger and thirst.
        var extra = (VanillaSleepRate - rate) * step;
        player.AddNourishment(gameplay.playerHungerRate * extra);
        player.AddHydration(gameplay.playerThirstRate * extra);
    }

    // The game runs at a chosen multiple of real time, each speed setting having its entry in
    // timeMultipliers. While asleep that multiple is scaled up; on waking the chosen speed is
    // set again, which restores its own multiplier.
    private static void FastForward(SessionData session, Player player)
    {
        var scale = Plugin.Cfg.SleepTimeScale.Value;
        var wanted = scale > 1f && Sleeping(player) && FallingAsleep.Asleep;
        if (wanted)
        {
            var speeds = GameplayControls.Instance?.timeMultipliers;
            var set = (int)session.currentTimeSpeed;
            // A time speed with no multiplier entry leaves the current multiplier alone.
            if (speeds == null || set < 0 || set >= speeds.Count) return;

            var target = speeds[set] * scale;
            if (!_fastForwarding)
                Plugin.Log.LogInfo($"[me] sleep: time x{speeds[set]} -> x{target}");
            _fastForwarding = true;
            // Written only on change, so the multiplier is set once rather than every frame.
            if (session.currentTimeMultiplier != target) session.currentTimeMultiplier = target;
        }
        else if (_fastForwarding)
        {
            _fastForwarding = false;
            // Setting the current speed again brings back its unscaled multiplier.
            session.SetTimeSpeed(session.currentTimeSpeed);
        }
    }

    // Energy gained while asleep is scaled so that a full bar takes the set number of hours
    // rather than vanilla's.
    [HarmonyPatch(typeof(Player), nameof(Player.AddEnergy))]
    public static class SlowerRest
    {
        [HarmonyPrefix]
        public static void Prefix(Player __instance, ref float addVal)
        {
            var hours = Plugin.Cfg.SleepHoursToRest.Value;
            if (addVal <= 0f || hours <= 0f || !SleepNeeds.Sleeping(__instance)) return;

            // With 8 hours to rest, energy is multiplied by 1/(8*0.25) = 0.5, so a full bar takes
            // twice vanilla's four hours.
            addVal *= 1f / (hours * VanillaSleepEnergy);
        }
    }

    // Well rested is only granted to the sleeping player once they have slept for the set number of hours.
    [HarmonyPatch(typeof(Human), nameof(Human.AddWellRested))]
    public static class WellRestedTakesTime
    {
        [HarmonyPrefix]
        public static bool Prefix(Human __instance, float addVal)
        {
            if (addVal <= 0f || !__instance.isPlayer) return true;

            var player = Player.Instance;
            var session = SessionData.Instance;
            if (player == null || session == null || !SleepNeeds.Sleeping(player)) return true;

            // Returning false skips the game's method, so no well rested is gained until the set
            // hours have passed since sleep began.
            return float.IsNaN(_sleptFrom)
                ? false // not properly asleep yet
                : session.gameTime - _sleptFrom >= Plugin.Cfg.WellRestedAfterHours.Value;
        }
    }
}
