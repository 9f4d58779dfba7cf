using CreatureDiscomforts.Effects;
using SOD.Common;
using SOD.Common.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace CreatureDiscomforts.Model;

public static class Illness
{
    private const string FileName = "creaturediscomforts.json";
    private const float MaxStep = 1f; // In-game hours per update. A larger step means a loading stall or a jump in
                                      // the clock, and catching illness in one of those would be a bug rather than
                                      // a consequence.

    private static float _lastGameTime = float.NaN;
    private static float _nextReport = float.NaN; // The in-game hour of the next debug report, so the log is hourly

    /// <summary>Severity of the current illness, from 0 (healthy) to 1 (full-blown cold).</summary>
    public static float Level { get; private set; }

    /// <summary>Wires up the save/load hooks. The mod keeps its state in a file beside each save.</summary>
    public static void Install()
    {
        Lib.SaveGame.OnBeforeSave += OnBeforeSave;
        Lib.SaveGame.OnAfterLoad += OnAfterLoad;
        Lib.SaveGame.OnBeforeNewGame += (_, _) =>
        {
            Reset(0f);  // New game: healthy
            Remedies.Load(null, null);  // ...with no remedies taken
            Substances.Load(null, null);  // ...nothing in anyone's body
            Addiction.Load(null);  // ...and a clean withdrawal history
            Mixing.Reset();
            Overdose.Reset();
            Withdrawal.Reset();
            SmokingHunger.Reset();
            Pain.Load(null);
            Ankle.Load(null, null, null);
            Running.Reset();
            FallingAsleep.Reset();
            Sleeper.Roll();  // ...and their sleep rolls again, as a new save is a new person
        };
        Lib.SaveGame.OnBeforeDelete += OnBeforeDelete;
    }

    /// <summary>How cold the player is right now, from 0 (warm) to 1 (as cold as it gets).</summary>
    public static float Coldness(Human player)
    {
        float threshold = Plugin.Cfg.ColdThreshold.Value;
        // A threshold of zero or less turns coldness off rather than dividing by it. With
        // threshold 0.4 and heat 0.1, coldness is 0.75. Heat above the threshold clamps to 0.
        return threshold <= 0f ? 0f : Mathf.Clamp01(1f - player.heat / threshold);
    }

    /// <summary>True while the player is locked into a bed.</summary>
    public static bool Asleep()
    {
        Interactable locked = InteractionController.Instance?.lockedInInteraction;
        return locked?.preset != null && locked.preset.specialCaseFlag == InteractablePreset.SpecialCase.bed;
    }

    /// <summary>
    /// Advances the illness, and the body's need reserves, by the game time that has passed since the last call.
    /// Called every frame, so the in-game wall time of a real frame determines the step.
    /// </summary>
    public static void Tick()
    {
        SessionData session = SessionData.Instance;
        Player player = Player.Instance;
        if (session == null || player == null)
        {
            _lastGameTime = float.NaN;  // A new game or a load: one step must not straddle the two
            return;
        }

        float now = session.gameTime;
        // The first step after a reset covers no time, so nothing is caught or recovered across a
        // load or a new game.
        float dt = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        // A negative or oversized step is dropped rather than clamped to MaxStep: a backward clock
        // or a loading stall of, say, 3 hours counts as 0, not as 1.
        if (dt < 0f || dt > MaxStep)
        {
            dt = 0f;
        }

        // Hunger and immunity advance even with colds turned off and on a zero step; each returns
        // early itself when dt is zero or less.
        Starvation.Apply(player, dt);
        Immunity.Tick(player, dt);

        if (!Plugin.Cfg.CatchingColds.Value)
        {
            Level = 0f; // Turning the illness off mid-cold ends the cold
        }
        else if (dt > 0f)
        {
            float cold = Coldness(player);
            float wet = Mathf.Clamp01(player.wet);  // `wet` can momentarily exceed 1 when soaked
            // The three terms add, so cold and wet together get CatchFromBoth on top of each
            // alone. With cold 0.5 and wet 1, that is 0.5 of the cold rate, the full wet rate and
            // 0.5 of the both rate.
            float exposure = Plugin.Cfg.CatchFromCold.Value * cold + Plugin.Cfg.CatchFromWet.Value * wet + Plugin.Cfg.CatchFromBoth.Value * cold * wet;

            exposure *= Immunity.CatchMultiplier;

            // Any exposure at all blocks recovery. Recovery also needs heat at or above
            // RecoverAboveHeat, so between the two the level holds steady.
            if (exposure > 0f)
            {
                Level = Mathf.Clamp01(Level + exposure * dt);
            }
            else if (player.heat >= Plugin.Cfg.RecoverAboveHeat.Value)
            {
                // Sleeping off a cold speeds recovery.
                float sleepBonus = Asleep() ? Plugin.Cfg.SleepRecovery.Value : 1f;

                Level = Mathf.Clamp01(Level - Plugin.Cfg.RecoveryPerHour.Value * dt * sleepBonus * Immunity.RecoveryMultiplier);
            }
        }

        Symptoms.Apply(player, Level, dt);
        Hourly(player, now);
    }

    private static void Hourly(Player player, float now)
    {
        if (!Plugin.Cfg.DebugLogging.Value)
        {
            return;
        }

        // Suppresses a report only while now lies in the 2-hour window before _nextReport. With
        // _nextReport at 15, a time of 14.3 stays quiet, while 12.5 after a load reports at once.
        if (!float.IsNaN(_nextReport) && now < _nextReport && now > _nextReport - 2f)  // The 2f lets a clock that
                                                                                       // went back, as on a load,
                                                                                       // report again at once
        {
            return;
        }

        // Aligns reports to whole hours: a report at 14.3 schedules the next for 15.0, not 15.3.
        _nextReport = Mathf.Floor(now) + 1f;

        StatusController statuses = StatusController.Instance;
        Plugin.Log.LogInfo(
            $"[me] hourly {now:F1}h: illness {Level:F2}, immunity {Immunity.Level:F2}, "
              + $"heat {player.heat:F2}, wet {player.wet:F2}, health {player.currentHealth:F2}/{player.maximumHealth:F2}, "
              + $"drunk {player.drunk:F2}, food {player.nourishment:F2}, water {player.hydration:F2}, energy {player.energy:F2}, sick {player.sick:F2}, "
              + $"body {Reserves.Body:F2}, water balance {Reserves.Water:F2}, "
              + $"caffeine {Substances.Level(Substance.Caffeine):F2}, codeine {Substances.Level(Substance.Codeine):F2}, "
              + $"pills {Substances.Level(Substance.SleepingPills):F2}, nicotine {Substances.Level(Substance.Nicotine):F2}, "
              + $"habit/withdrawal: {Addiction.Describe()}, smoking debt {SmokingHunger.Debt:F2}, "
              + $"heat loss x{statuses?.temperatureGainMultiplier ?? 1f:F2}, "
              + $"recovery {(statuses != null && statuses.disabledRecovery ? "off" : "on")}"
              + (Asleep() ? ", asleep" : ""));
    }

    /// <summary>Debug: cycles the illness through its stages, 0.0 then up in 20% steps to 1.0.</summary>
    public static void DebugBump()
    {
        // Level 0.8 goes to 1.0 and level 1.0 goes to 0, so repeated presses run 0, 0.2, 0.4, 0.6,
        // 0.8, 1.0 and then back to 0.
        Level = Level >= 0.99f ? 0f : Mathf.Clamp01(Level + 0.2f);
        Plugin.Log.LogInfo($"[me] illness set to {Level:F2}");
    }

    private static void Reset(float level)
    {
        Level = level;
        _lastGameTime = float.NaN;
        Immunity.Reset(1f);
        Reserves.Reset(1f, 1f); // Full reserves
    }

    private static void OnBeforeSave(object sender, SaveGameArgs e)
    {
        try
        {
            // Runs before the game writes its own save; any failure is logged and the game's save
            // goes ahead regardless.
            string json = JsonSerializer.Serialize(new Saved
            {
                Illness = Level,
                Immunity = Immunity.Level,
                Body = Reserves.Body,
                WaterBalance = Reserves.Water,
                Relieved = Remedies.SaveRelief(),
                Doses = Remedies.SaveDoses(),
                Blood = Substances.Save(),
                Addiction = Addiction.Save(),
                Awake = Pain.Awake,
                SprainedUntil = Ankle.SprainedUntil,
                Splinted = Ankle.Splinted,
                Strapped = Ankle.Strapped,
                Sleeper = Sleeper.Save()
            });

            File.WriteAllText(PathFor(e), json);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"[me] failed to save: {ex.Message}");
        }
    }

    private static void OnAfterLoad(object sender, SaveGameArgs e)
    {
        // Everything is reset before the file is read, so a missing or unreadable file still
        // leaves a healthy, empty state and never keeps the previous save's.
        Reset(0f);  // No save file just means no illness
        Remedies.Load(null, null);  // ...and no remedies taken
        Substances.Load(null, null);  // ...and nothing in anyone's body
        Addiction.Load(null);  // ...and a clean withdrawal history
        Mixing.Reset();
        Overdose.Reset();
        Withdrawal.Reset();
        SmokingHunger.Reset();
        Pain.Load(null);
        Ankle.Load(null, null, null);
        Running.Reset();
        FallingAsleep.Reset();

        string path = PathFor(e);
        if (!File.Exists(path))
        {
            Sleeper.Roll(); // An old save with no roll of our own: pick one now and keep it
            return;
        }

        try
        {
            Saved saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(path));
            // Reset also resets immunity and reserves to full, so the saved values must be applied
            // after it, as the next lines do.
            Reset(Mathf.Clamp01(saved?.Illness ?? 0f));

            Immunity.Reset(saved?.Immunity ?? 1f);
            Reserves.Reset(saved?.Body ?? 1f, saved?.WaterBalance ?? 1f);
            Remedies.Load(saved?.Relieved, saved?.Doses);
            // Saved.Substances is passed alongside Blood, so either field may be what a save file
            // holds.
            Substances.Load(saved?.Blood, saved?.Substances);
            Addiction.Load(saved?.Addiction);
            Pain.Load(saved?.Awake);
            Ankle.Load(saved?.SprainedUntil, saved?.Splinted, saved?.Strapped);
            // Sleeper.Load rolls again when the saved chronotype is missing or unparsable.
            Sleeper.Load(saved?.Sleeper);
            Mixing.Reset();

            Plugin.Log.LogInfo($"[me] loaded illness {Level:F2}, immunity {Immunity.Level:F2}, "
              + $"habit/withdrawal: {Addiction.Describe()}, sleeper: {Sleeper.Describe()}");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"[me] unreadable save data, starting healthy: {ex.Message}");
            Sleeper.Roll(); // ...and as a new sleeper, not the last game's
        }
    }

    private static void OnBeforeDelete(object sender, SaveGameArgs e)
    {
        string path = PathFor(e);
        if (File.Exists(path))
        {
            // The state file belongs to one save, so deleting the save removes it too.
            File.Delete(path);
        }
    }

    private static string PathFor(SaveGameArgs args) => Lib.SaveGame.GetSaveGameDataPath(args, FileName);

    /// <summary>What the mod adds to a save. A missing field falls back to a default on load.</summary>
    private sealed class Saved
    {
        /// <summary>
        /// Illness alone is not nullable, so a file without it loads as 0.
        /// </summary>
        public float Illness { get; set; }
        public float? Immunity { get; set; }
        public float? Body { get; set; }
        public float? WaterBalance { get; set; }
        public Dictionary<string, float> Relieved { get; set; }
        public Dictionary<string, List<float>> Doses { get; set; }
        public Dictionary<string, List<Substances.SavedDose>> Substances { get; set; }
        public Substances.Saved Blood { get; set; }
        public Addiction.Saved Addiction { get; set; }
        public float? Awake { get; set; }
        public float? SprainedUntil { get; set; }
        public bool? Splinted { get; set; }
        public bool? Strapped { get; set; }
        public Sleeper.Saved Sleeper { get; set; }
    }
}
