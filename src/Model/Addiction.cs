namespace CreatureDiscomforts.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>Per-substance tolerance + withdrawal state machine.
    /// Habit builds with what is taken and decays over time; tolerance scales with it.
    /// Withdrawal builds while a hooked body stays below the craving level.</summary>
    public static class Addiction
    {
        public static readonly Substance[] Tracked =
        {
            Substance.Caffeine, Substance.Nicotine, Substance.Alcohol, Substance.Codeine, Substance.SleepingPills,
        };

        /// <summary>
        /// Substances absent from either map count as 0, so an empty map is a clean body.
        /// </summary>
        private static readonly Dictionary<Substance, float> _habit = new Dictionary<Substance, float>();
        private static readonly Dictionary<Substance, float> _withdrawal = new Dictionary<Substance, float>();

        private const float ReliefLossAtFull = 0.40f;
        private const float AlcoholCravingAt = 0.10f;
        private const float CeilingAt = 0.70f;

        private const float ClearPerHour = 3f;
        private const float FadePerHour = 0.15f;
        private const float DebugStep = 0.35f;

        // Hours over which withdrawal builds toward its ceiling.
        private static float Window(Substance s) => s switch
        {
            Substance.Caffeine => 12,
            Substance.Nicotine => 6,
            Substance.Alcohol => 24,
            Substance.Codeine => 12,
            Substance.SleepingPills => 24,
            _ => 0,
        };

        /// <summary>
        /// Caffeine shares the 0.40 constant that CodeineRelief uses; changing ReliefLossAtFull
        /// moves both.
        /// </summary>
        private static float EffectAtFull(Substance s) => s switch
        {
            Substance.Caffeine => ReliefLossAtFull,
            Substance.Alcohol => 0.20f,
            Substance.Codeine => 0.30f,
            Substance.Nicotine => 0.25f,
            Substance.SleepingPills => 0.30f,
            _ => 0f,
        };

        /// <summary>
        /// Caffeine and alcohol reuse the 0.10 alcohol craving level as their full-habit overdose
        /// shift; other substances have none.
        /// </summary>
        private static float OverdoseAtFull(Substance s) => s switch
        {
            Substance.Caffeine => AlcoholCravingAt,
            Substance.Alcohol => AlcoholCravingAt,
            Substance.Codeine => 0.25f,
            _ => 0f,
        };

        public static bool Enabled => Plugin.Cfg.Addictions.Value;

        /// <summary>Dependence 0-1: built by use, decays a little each day.</summary>
        public static float Habit(Substance s) => _habit.TryGetValue(s, out var v) ? v : 0f;

        /// <summary>Withdrawal 0-1: deepens while a hooked body stays below the
        /// craving level, clears while above it, and fades otherwise.
        /// Treatment relieves some of it.</summary>
        public static float Withdrawal(Substance s) => Enabled && _withdrawal.TryGetValue(s, out var v) ? v : 0f;

        public static bool Hooked(Substance s) => Habit(s) >= Plugin.Cfg.HookedAbove.Value;

        private static bool Tolerant => Enabled && Plugin.Cfg.Tolerance.Value;

        /// <summary>Tolerance's shift of the substance's effect, scaled by habit
        /// up to its full-habit value.</summary>
        public static float EffectShift(Substance s) => Tolerant ? EffectAtFull(s) * Habit(s) : 0f;

        /// <summary>Tolerance's shift of the overdose threshold, scaled by habit.</summary>
        public static float OverdoseShift(Substance s) => Tolerant ? OverdoseAtFull(s) * Habit(s) : 0f;

        /// <summary>Codeine's pain relief multiplier; tolerance cuts it by up to 40%.</summary>
        public static float CodeineRelief() => 1f - (Tolerant ? ReliefLossAtFull * Habit(Substance.Codeine) : 0f);

        /// <summary>The level at which a craving is satisfied - alcohol's rises
        /// with tolerance.</summary>
        public static float CravingAt(Substance s) => s == Substance.Alcohol
            ? AlcoholCravingAt + EffectShift(s)
            : Substances.ActiveAt(s);

        private static float Rate(Substance s) => s switch
        {
            Substance.Caffeine => Plugin.Cfg.CaffeineHabitRate.Value,
            Substance.Nicotine => Plugin.Cfg.NicotineHabitRate.Value,
            Substance.Alcohol => Plugin.Cfg.AlcoholHabitRate.Value,
            Substance.Codeine => Plugin.Cfg.CodeineHabitRate.Value,
            Substance.SleepingPills => Plugin.Cfg.SleepingPillsHabitRate.Value,
            _ => 0f,
        };

        /// <summary>Habit accrues from what actually went in - the metabolised dose;
        /// alcohol's from how drunk the player is.</summary>
        public static void Tick(float dt, Dictionary<Substance, float> exposure, Player player)
        {
            // A non-positive step would run decay backwards, so it is ignored.
            if (!Enabled || dt <= 0f) return;
            var cfg = Plugin.Cfg;
            // Daily decay is spread per hour; a negative setting is clamped so habit never grows
            // from decay.
            var decay = Mathf.Max(0f, cfg.HabitDecayPerDay.Value) / 24f;
            var hooked = cfg.HookedAbove.Value;
            var onset = cfg.WithdrawalAt.Value;

            foreach (var substance in Tracked)
            {
                // Alcohol habit follows drunkenness, with the step capped at one hour so a long
                // skip cannot pile up a huge dose.
                var metabolised = substance == Substance.Alcohol
                    ? player.drunk * Mathf.Min(dt, 1f)
                    : exposure.TryGetValue(substance, out var m) ? m : 0f;

                // Habit stays within 0-1 whatever the rate or step size.
                var habit = Mathf.Clamp01(Habit(substance) + Rate(substance) * metabolised - decay * dt);
                _habit[substance] = habit;

                var withdrawal = _withdrawal.TryGetValue(substance, out var w) ? w : 0f;
                // Being at or above the craving level clears withdrawal quickly, whether hooked or
                // not.
                if (Substances.Level(substance) >= CravingAt(substance))
                    withdrawal -= ClearPerHour * dt;
                else if (habit >= hooked && Window(substance) > 0f)
                {
                    // Withdrawal builds toward a ceiling set by the habit, and
                    // fades back down to it when above.
                    var ceiling = Mathf.Clamp01(habit / CeilingAt);
                    // Build speed scales with habit and the substance's window, e.g. onset 1,
                    // window 12, habit 0.5 adds about 0.042 per hour.
                    if (withdrawal < ceiling)
                        withdrawal = Mathf.Min(ceiling, withdrawal + onset / Window(substance) * habit * dt);
                    else
                        withdrawal = Mathf.Max(ceiling, withdrawal - FadePerHour * dt);
                }
                else
                    withdrawal -= FadePerHour * dt;

                // Clamped here because the clear and fade branches can drive it below zero.
                _withdrawal[substance] = Mathf.Clamp01(withdrawal);
            }
        }

        /// <summary>Hospital treatment: scales every withdrawal down to the fraction left.</summary>
        public static void Treated(float left)
        {
            // Copies the keys first because the map is written while iterating; left is applied as
            // given, so it should be in 0-1.
            foreach (var s in _withdrawal.Keys.ToList()) _withdrawal[s] *= left;
            Plugin.Log.LogInfo($"[me] hospital: withdrawal eased, {Describe()}");
        }

        // Add a dependence step to each tracked substance and say where they
        // all stand - no waiting out a week of doses to test the loop. Once
        // any of them is at the ceiling it resets all instead of capping out.
        public static void DebugBump()
        {
            // Any substance near full habit resets every tracked one, withdrawal included, so
            // repeated presses cycle 0, 0.35, 0.70, 1, then 0.
            var saturated = Tracked.Any(s => Habit(s) >= 0.99f);
            foreach (var s in Tracked)
            {
                _habit[s] = saturated ? 0f : Mathf.Clamp01(Habit(s) + DebugStep);
                if (saturated) _withdrawal[s] = 0f;
            }
            Plugin.Log.LogInfo($"[me] addiction set: {Describe()}");
        }

        public static string Describe() => string.Join(", ",
            Tracked.Select(s => $"{s.ToString().ToLowerInvariant()} {Habit(s):F2}/{Withdrawal(s):F2}"));

        public static Saved Save() => new Saved
        {
            Habit = _habit.Where(p => p.Value > 0).ToDictionary(p => p.Key.ToString(), p => p.Value),
            Withdrawal = _withdrawal.Where(p => p.Value > 0).ToDictionary(p => p.Key.ToString(), p => p.Value),
        };

        public static void Load(Saved? saved)
        {
            // Cleared first so loading a save with no addiction data leaves nothing from the
            // previous game.
            _habit.Clear();
            _withdrawal.Clear();
            Read(saved?.Habit, _habit);
            Read(saved?.Withdrawal, _withdrawal);
        }

        private static void Read(Dictionary<string, float>? from, Dictionary<Substance, float> to)
        {
            if (from == null) return;
            foreach (var pair in from)
                if (Enum.TryParse<Substance>(pair.Key, out var s) && Tracked.Contains(s))
                    to[s] = Mathf.Clamp01(pair.Value);
        }

        public sealed class Saved
        {
            public Dictionary<string, float>? Habit { get; set; }
            public Dictionary<string, float>? Withdrawal { get; set; }
        }
    }
}
