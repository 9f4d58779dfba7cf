/*
 * Passes sleep queries and events straight to FallingAsleep, adding no state or logic of its own
 * beyond picking which part of the estimate each caller gets.
 */
using CreatureDiscomforts.Effects;
using UnityEngine;

namespace CreatureDiscomforts;

    /// <summary>Forwards sleep queries to the falling-asleep model.</summary>
    public static class SleepHook
    {
        public static float MinutesToFallAsleep() =>
            FallingAsleep.EstimateMinutes(out _);

        public static string KeptAwakeBy()
        {
            // The same estimate as MinutesToFallAsleep, but the minutes are thrown away and only
            // the reason set through the out parameter is returned.
            FallingAsleep.EstimateMinutes(out var why);
            return why;
        }

        public static string Napped(float hours, bool woken) => FallingAsleep.Napped(hours, woken);

        public static void Dozing(float hours) => FallingAsleep.Dozing(hours);

        public static string WokeFromDoze(float totalHours, bool woken) =>
            FallingAsleep.WokeFromDoze(totalHours, woken);

        public static bool Asleep() => FallingAsleep.Asleep;
    }
