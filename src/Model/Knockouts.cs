using CreatureDiscomforts.Effects;
using UnityEngine;

namespace CreatureDiscomforts.Model;

/// <summary>
/// What knocked the player out, for the causes the mod adds.
/// </summary>
public static class Knockouts
{
    public const string CodeineOverdose = "codeine-overdose";
    public const string SleepingPillsOverdose = "sleeping-pills-overdose";
    public const string AlcoholAndSleepingPills = "alcohol-and-sleeping-pills";

    /// <summary>The cause behind the knockout in progress.</summary>
    public static string Cause { get; private set; } = "";

    /// <summary>The game time at which it happened.</summary>
    public static float At { get; private set; } = float.NaN;

    /// <summary>
    /// Overwrites any earlier cause. Nothing here clears it, so Cause and At keep the last recorded
    /// knockout.
    /// </summary>
    public static void Record(string cause, float gameTime)
    {
        Cause = cause;
        At = gameTime;
        Plugin.Log.LogInfo($"[me] knocked out: {cause} at {gameTime:F2}h");
    }
}
