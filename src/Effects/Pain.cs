/*
 * Hours awake grow with game time and are paid back three times as fast while asleep. Once past a
 * configured grace, a headache builds at a rate that ramps from 30% to full over ten hours and is
 * banked until it reaches 0.02. WokeUp and Napped adjust for sleep ending and naps. A prefix on
 * Player.AddHeadache shrinks the game's small headache drops, unless Ours is set.
 */
using CreatureDiscomforts.Model;
using HarmonyLib;
using SOD.Common.Helpers;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Headache: from being awake too long, from being woken before enough sleep, and
/// from oversleeping.
/// </summary>
public static class Pain
{
    // hours awake paid back per hour asleep
    private const float SleepPaysBack = 3f;

    // only calls that lower the headache by at most this much are slowed
    private const float FadeCallMax = 0.05f;

    // hours over which the sleepless headache ramps up to its full rate
    private const float SleeplessRamp = 10f;

    private static float _headache; // banked below the smallest drip the UI shows

    // hours since the creature last woke up, resting or not: time awake is what hurts
    public static float Awake { get; private set; }

    // while set, SlowFade leaves the game's headache calls alone
    public static bool Ours;

    /// <summary>
    /// A null saved value starts at zero, and a negative one is clamped to zero.
    /// </summary>
    public static void Load(float? awake)
    {
        Awake = Mathf.Max(0f, awake ?? 0);
        _lastGameTime = float.NaN;
        _headache = 0;
    }

    private static float _lastGameTime = float.NaN;

    // slows the game's own small headache drops by the HeadacheFade setting, unless a
    // remedy is working or the player is consuming something
    [HarmonyPatch(typeof(Player), nameof(Player.AddHeadache))]
    public static class SlowFade
    {
        [HarmonyPrefix]
        public static void Prefix(ref float addVal)
        {
            // Only drops between -0.05 and 0 are slowed, so with a factor of 0.5 a drop of -0.02
            // becomes -0.01 and -0.1 is left as it is.
            if (Ours || addVal >= 0 || addVal < -FadeCallMax) return;
            float factor = Plugin.Cfg.HeadacheFade.Value;
            // A factor outside the range from 0 up to below 1 leaves the game's call unchanged.
            if (factor < 0 || factor >= 1 || Remedies.Relieved("Headache")) return;
            FirstPersonItemController hands = FirstPersonItemController.Instance;
            if (hands != null && (hands.isConsuming || hands.takeOneActive)) return;
            // Logged once per run.
            if (!_reportedFade && Plugin.Cfg.DebugLogging.Value)
            {
                _reportedFade = true;
                Plugin.Log.LogInfo($"[me] headache fades x{factor} (vanilla call {addVal:F4})");
            }
            addVal *= factor;
        }
    }
    private static bool _reportedFade;

    public static void Tick()
    {
        SessionData s = SessionData.Instance;
        Player p = Player.Instance;
        if (s == null || p == null) { _lastGameTime = float.NaN; return; }

        float now = s.gameTime;
        float dt = float.IsNaN(_lastGameTime) ? 0 : now - _lastGameTime;
        _lastGameTime = now;
        // A tick with no time passed or more than an hour is skipped, although the clock still
        // moves on.
        if (dt <= 0 || dt > 1) return;

        if (p.isDead || p.playerKOInProgress) return;

        if (FallingAsleep.Asleep) Awake = Mathf.Max(0, Awake - SleepPaysBack * dt);
        else Awake += dt;

        float grace = Plugin.Cfg.SleeplessHeadacheAfter.Value;
        float rate = Plugin.Cfg.SleeplessHeadachePerHour.Value;
        // Clearing the bank here keeps a partial amount from being paid out once relief ends.
        if (grace <= 0 || rate <= 0 || Awake <= grace || Remedies.Relieved("Headache")) { _headache = 0; return; }

        // starts at 30% of the rate once past the grace, ramping to the full rate
        // over the next SleeplessRamp hours
        float ramp = Mathf.Clamp01(0.3f + 0.7f * (Awake - grace) / SleeplessRamp);
        _headache += rate * ramp * dt;
        if (_headache < 0.02f) return; // banked until it's worth a call

        Hurt(p, _headache, null);
        _headache = 0;
    }

    /// <summary>
    /// A nap pays back 4 hours awake per hour napped, more than regular sleep's 3.
    /// </summary>
    public static void Napped(float hours) => Awake = Mathf.Max(0, Awake - 4f * hours);

    public static void WokeUp(Player player, float hours, bool abrupt)
    {
        // Never under one hour, which keeps the division below defined.
        float needed = Mathf.Max(1, Plugin.Cfg.SleepHoursToRest.Value);
        float woken = Plugin.Cfg.WokenHeadache.Value;
        if (abrupt && woken > 0 && hours < needed)
        {
            // With 8 hours needed and a setting of 0.5, waking abruptly after 2 hours adds 0.5 ×
            // 0.75 = 0.375.
            Hurt(player, woken * (1 - hours / needed), $"woken after {hours:F1}h of sleep");
            return;
        }
        float over = Plugin.Cfg.OversleepAfter.Value;
        // With a limit of 9 hours, sleeping 11 adds 0.3, and the 0.6 cap is reached 4 hours over.
        // An abrupt short sleep returns above and never reaches this.
        if (over > 0 && hours > over) Hurt(player, Mathf.Min(0.6f, 0.15f * (hours - over)), $"overslept: {hours:F1}h");
    }

    private static void Hurt(Player player, float amount, string why)
    {
        // A working remedy blocks every mod headache, as well as the banked sleepless amount.
        if (Remedies.Relieved("Headache")) return;
        if (why != null) Plugin.Log.LogInfo($"[me] headache +{amount:F2}: {why}");
        player.AddHeadache(amount);
    }
}
