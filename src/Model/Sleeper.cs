using UnityEngine;

namespace CreatureDiscomforts.Model;

/// <summary>What time a body sleeps by.</summary>
public enum Chronotype { Morning, Evening }

/// <summary>
/// The roll behind circadian alignment and whether TV and music help the player fall asleep. Rolled once and
/// kept in the save; an old save without one rolls on load.
/// </summary>
public static class Sleeper
{
    public static Chronotype Chronotype { get; private set; }
    public static bool TvHelps { get; private set; }
    public static bool MusicHelps { get; private set; }

    public static void Roll()
    {
        // Each of the three rolls is an independent fifty-fifty draw from Unity's shared Random.
        Chronotype = Random.value < 0.5f ? Chronotype.Morning : Chronotype.Evening;
        TvHelps = Random.value < 0.5f;
        MusicHelps = Random.value < 0.5f;
        Plugin.Log.LogInfo($"[me] sleeper: {Describe()}");
    }

    public static string Describe() =>
      $"{Chronotype.ToString().ToLowerInvariant()}, TV {(TvHelps ? "helps" : "keeps awake")}, "
      + $"music {(MusicHelps ? "helps" : "keeps awake")}";

    /// <summary>
    /// How right this is for the body to be asleep at <paramref name="hour"/>: 1 in the chronotype's good hours,
    /// -1 in its bad ones, 0 otherwise.
    /// </summary>
    public static float HourFit(float hour)
    {
        if (Chronotype == Chronotype.Morning)
        {
            // For a morning type, 20:00 to midnight is good and 6:00 to 14:00 is bad. Hour is
            // taken as 0 to 24.
            return hour >= 20f ? 1f : hour >= 6f && hour < 14f ? -1f : 0f;
        }

        // For an evening type, midnight to 5:00 is good and 19:00 onward is bad.
        return hour < 5f ? 1f : hour >= 19f ? -1f : 0f;
    }

    public static Saved Save() => new()
    {
        Chronotype = Chronotype.ToString(),
        TvHelps = TvHelps,
        MusicHelps = MusicHelps
    };

    public static void Load(Saved saved)
    {
        if (saved?.Chronotype == null || !System.Enum.TryParse(saved.Chronotype, out Chronotype chronotype))
        {
            Roll(); // An old save: pick one now, and keep it
            return;
        }

        Chronotype = chronotype;
        TvHelps = saved.TvHelps;
        MusicHelps = saved.MusicHelps;
    }

    public sealed class Saved
    {
        public string Chronotype { get; set; }
        public bool TvHelps { get; set; }
        public bool MusicHelps { get; set; }
    }
}
