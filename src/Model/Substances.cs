using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Model;

/// <summary>
/// What CD says you've been eating and drinking. SOD keeps caffeine in one lump,
/// so this keeps its own amount per substance and lets it wear off at a
/// half-life you choose.
/// </summary>
public static partial class Substances
{
    private const float CaffeineAlertness = 0.5f;
    private const float DoseActive = 0.5f;
    private const float NicotineHalfLife = 2f;
    private const float AntidepressantsHalfLife = 24f;
    private const float Trace = 0.001f;
    private static float _spent;
    private static float _cleared;
    private const float TiredFrom = 0.3f;
    private const float TiredRaise = 0.5f;
    private const string HospitalWard = "HospitalWard";
    private static bool _inWard;
    private const float SafeShareOfOverdose = 0.8f;
    private static nint _held;
    private static float _lastCs;
    private static int _lastSmoking;

    private static readonly Dictionary<string, Substance[]> ByName = new()
    {
        ["Painkillers"] = new[] { Substance.Codeine },
        ["CoughMedicine"] = new[] { Substance.Codeine },
        ["Sleeping Pills"] = new[] { Substance.SleepingPills },
        ["Antidepressants"] = new[] { Substance.Antidepressants },
    };

    private static readonly HashSet<string> Medicines = new()
    {
        "Painkillers", "CoughMedicine", "Sleeping Pills", "Antispasmodics", "Antidepressants", "CharcoalTablets",
    };

    private static readonly Dictionary<Substance, float> _levels = new();
    private static float _lastGameTime = float.NaN;

    /// <summary>What is going away right now, and how fast -- for addiction.</summary>
    private static readonly Dictionary<Substance, float> _exposure = new();
    private static string _heldName = "";
    private static readonly Dictionary<Substance, float> _session = new();

    public static bool IsSmoked(InteractablePreset preset) =>
        preset.presetName is not null && preset.presetName.StartsWith("Cigar", System.StringComparison.Ordinal);

    public static bool IsMedicine(InteractablePreset preset) =>
        preset.presetName is not null && Medicines.Contains(preset.presetName);

    public static List<Substance> Classify(InteractablePreset preset)
    {
        var found = new List<Substance>();
        // Smoked things are not classified here; smoking is tracked on its own.
        if (IsSmoked(preset)) return found;

        var retail = preset.retailItem;
        if (retail is not null)
        {
            if (CreatureDiscomforts.Effects.Shelf.OriginalAlertness(preset) >= CaffeineAlertness) found.Add(Substance.Caffeine);
            if (retail.drunk > 0f) found.Add(Substance.Alcohol);
        }

        if (preset.presetName is not null && ByName.TryGetValue(preset.presetName, out var list))
            foreach (var s in list) if (!found.Contains(s)) found.Add(s);
        return found;
    }

    private static float HalfLife(Substance s) => s switch
    {
        Substance.Caffeine => Plugin.Cfg.CaffeineHalfLife.Value,
        Substance.Codeine => Plugin.Cfg.CodeineHalfLife.Value,
        Substance.SleepingPills => Plugin.Cfg.SleepingPillsHalfLife.Value,
        Substance.Nicotine => NicotineHalfLife,
        Substance.Antidepressants => AntidepressantsHalfLife,
        _ => 0f,
    };

    public static float Level(Substance s)
    {
        if (s == Substance.Alcohol) return Player.Instance?.drunk ?? 0f;
        return _levels.TryGetValue(s, out var a) ? a : 0f;
    }

    public static float CaffeineLevel() => Level(Substance.Caffeine);

    public static float Stimulation() =>
        Mathf.Max(0f, CaffeineLevel() - Plugin.Cfg.SedationWeight.Value * Level(Substance.SleepingPills));

    /// <summary>
    /// Positive makes effects start sooner, as addiction sets in.
    /// </summary>
    public static float EffectShift(Substance s) => Addiction.EffectShift(s);

    /// <summary>Tolerance for overdosing: this far over the limit lives.</summary>
    public static float OverdoseShift(Substance s) => Addiction.OverdoseShift(s);

    /// <summary>
    /// The level at which a substance's effects begin, shifted by addiction.
    /// </summary>
    public static float ActiveAt(Substance s) => EffectShift(s) + s switch
    {
        Substance.Caffeine => Plugin.Cfg.CaffeineWiredAbove.Value,
        Substance.Alcohol => Plugin.Cfg.MixingDrunkAbove.Value,
        _ => DoseActive,
    };

    /// <summary>
    /// The caffeine level above which it keeps you from sleeping. With falling
    /// asleep enabled, the bar rises as energy drops below TiredFrom.
    /// </summary>
    public static float CaffeineNoSleepAt()
    {
        var a = ActiveAt(Substance.Caffeine);
        if (!Plugin.Cfg.FallingAsleep.Value) return a;
        var energy = Player.Instance ? Player.Instance.energy : 1f;
        // Energy of 0.3 or more gives no tiredness; at 0.15 it is 0.5, and at 0 it is 1, so the
        // bar rises by up to TiredRaise. Without a player, energy counts as 1.
        var tired = Mathf.Clamp01((TiredFrom - energy) / TiredFrom);
        // Never below ActiveAt, so the sleep bar cannot sit under the level where caffeine starts
        // acting at all.
        return Mathf.Max(a, Plugin.Cfg.CaffeineNoSleepAbove.Value + EffectShift(Substance.Caffeine) + TiredRaise * tired);
    }

    /// <summary>
    /// How much caffeine makes it easier to keep the focus up.
    /// </summary>
    public static float CaffeineFocusAt() => Plugin.Cfg.CaffeineFocusAbove.Value + EffectShift(Substance.Caffeine);

    /// <summary>
    /// Caffeine is judged on Stimulation, net of sleeping pills, while every other substance is
    /// judged on its raw level.
    /// </summary>
    public static bool Active(Substance s) => (s == Substance.Caffeine ? Stimulation() : Level(s)) >= ActiveAt(s);

    /// <summary>
    /// Caffeine cleared since the last call, handed over once.
    /// </summary>
    public static float TakeClearedCaffeine()
    {
        var a = _cleared;
        _cleared = 0f;
        return a;
    }

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null)
        {
            // No save loaded. Forget the last game time too, so the gap is not
            // counted as one giant dt, and forget what was held.
            _lastGameTime = float.NaN;
            _lastSmoking = 0;
            Forget();
            return;
        }

        var gameTime = session.gameTime;
        // The first frame after loading a save has no baseline, so it measures
        // nothing rather than the last session's leftovers.
        var dt = float.IsNaN(_lastGameTime) ? 0f : gameTime - _lastGameTime;
        _lastGameTime = gameTime;

        // Decay runs before Addiction.Tick because it fills _exposure, and the clear must follow
        // Addiction.Tick so that each decay is seen exactly once.
        if (dt > 0f) Decay(dt);
        Addiction.Tick(dt, _exposure, player);
        _exposure.Clear();

        // Intake is counted after decay, so a dose taken this frame starts at its full amount.
        TrackIntake();
        TrackSmoking();
        StabiliseInWard(player);
    }

    private static void Cap(Substance s, float overdoseAt)
    {
        // A limit of zero or below means the substance has no overdose, and the level is left
        // alone.
        if (overdoseAt <= 0f) return;
        // Held to 80% of the lethal level.
        var safe = SafeShareOfOverdose * (overdoseAt + OverdoseShift(s));
        if (Level(s) > safe) _levels[s] = safe;
    }

    /// <summary>
    /// Paid at the hospital: down to a fraction of what was in there, and
    /// addiction eased by the same share.
    /// </summary>
    public static void TreatmentPaid()
    {
        var keep = Mathf.Clamp01(Plugin.Cfg.HospitalClearsTo.Value);
        // The keys are copied first because the dictionary is written to while looping.
        foreach (var s in new List<Substance>(_levels.Keys)) _levels[s] *= keep;
        // Caffeine still waiting to clear is cut by the same share, so treatment does not release
        // a burst of cleared caffeine.
        _spent *= keep;
        Plugin.Log.LogInfo($"[me] hospital: treated, substances down to {keep:P0} of what they were");
        Addiction.Treated(keep);
    }

    /// <summary>
    /// Runs after the game takes the medical fees.
    /// </summary>
    [HarmonyPatch(typeof(DialogController), nameof(DialogController.PayMedicalFees))]
    public static class FeesPaid
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            // An exception is logged and swallowed so it cannot break the game's own fee payment.
            try { TreatmentPaid(); }
            catch (System.Exception ex) { Plugin.Log.LogWarning($"[me] hospital treatment: {ex.Message}"); }
        }
    }

    private static void Decay(float dt)
    {
        foreach (var s in new List<Substance>(_levels.Keys))
        {
            var half = HalfLife(s);
            if (half <= 0f) continue;
            var before = _levels[s];
            // Exponential decay by half-life: after one half-life 1.0 becomes 0.5, and after two
            // it becomes 0.25.
            var after = before * Mathf.Exp(-Mathf.Log(2f) * dt / half);
            // Caffeine that wears off goes into _spent, which drains later into _cleared for
            // TakeClearedCaffeine.
            if (s == Substance.Caffeine) _spent += before - after;
            // This is the decayed amount times half/ln 2, which scales the loss by the mean
            // lifetime. Addiction.Tick reads it on the next Tick, after which it is cleared.
            _exposure[s] = (before - after) * half / Mathf.Log(2f);
            // Levels under Trace are snapped to zero so they do not linger as tiny floats forever.
            _levels[s] = after < Trace ? 0f : after;
        }

        // Spent caffeine drains at the caffeine half-life into what
        // TakeClearedCaffeine hands over.
        var caffeineHalf = Plugin.Cfg.CaffeineHalfLife.Value;
        // A half-life of zero or less is skipped here, because it would divide by zero in the
        // exponent.
        if (_spent > 0f && caffeineHalf > 0f)
        {
            var removed = _spent * (1f - Mathf.Exp(-Mathf.Log(2f) * dt / caffeineHalf));
            _spent -= removed;
            _cleared += removed;
            // The last sub-Trace crumb is handed over whole, so _cleared ends up holding
            // everything that was spent.
            if (_spent < Trace) { _cleared += _spent; _spent = 0f; }
        }
    }

    private static void Add(Substance s, float amount, bool logged = true)
    {
        // Alcohol is read from Player.drunk and never stored here; non-positive amounts are
        // ignored.
        if (s == Substance.Alcohol || amount <= 0f) return;   // the game owns its alcohol
        _levels[s] = Level(s) + amount;
        // Smokes are logged on their own, so they stay out of the session list.
        if (logged) _session[s] = (_session.TryGetValue(s, out var a) ? a : 0f) + amount;
    }

    /// <summary>
    /// <c>take</c> is true for consuming whole and false for sipping
    /// <paramref name="amount"/> units.
    /// </summary>
    private static void Credit(InteractablePreset preset, float amount, bool take)
    {
        foreach (var s in Classify(preset))
        {
            float a;
            if (s == Substance.Caffeine)
            {
                var maxUnits = preset.consumableAmount;
                // A sip from an item without unit counts cannot be scaled, so it adds no caffeine.
                if (!take && maxUnits <= 0f) continue;
                // A sip is the preset's alertness times the share of units taken: 1 of 4 units at
                // 0.8 alertness adds 0.2.
                a = CreatureDiscomforts.Effects.Shelf.OriginalAlertness(preset) * (take ? 1f : amount / maxUnits);
            }
            else a = take ? 1f : amount;
            Add(s, a);
        }
    }


    private static void Flush()
    {
        if (_session.Count == 0) return;
        Plugin.Log.LogInfo($"[me] intake ({_heldName}): " +
            string.Join(", ", System.Linq.Enumerable.Select(_session, p => $"{p.Key} +{p.Value:F2} -> {Level(p.Key):F2}")));
        _session.Clear();
    }

    private static void Forget()
    {
        Flush();
        _held = System.IntPtr.Zero;
        _heldPreset = null;
        _lastCs = 0f;
    }

    private static void TrackSmoking()
    {
        var hands = FirstPersonItemController.Instance;
        if (hands == null) { _lastSmoking = 0; return; }
        var now = hands.smokingActive;
        // Nicotine is credited only on the rising edge of smokingActive, so one cigarette adds 1
        // however long it burns.
        if (now > 0 && _lastSmoking <= 0)
        {
            Add(Substance.Nicotine, 1f, false);
            if (Plugin.Cfg.DebugLogging.Value) Plugin.Log.LogInfo($"[me] intake (cigarette): Nicotine -> {Level(Substance.Nicotine):F2}");
        }
        _lastSmoking = now;
    }

    public sealed class Saved
    {
        public Dictionary<string, float>? Levels { get; set; }
        public float? CaffeineSpent { get; set; }
    }

    public sealed class SavedDose
    {
        public float T { get; set; }
        /// <summary>Absent in old saves, meaning one normal dose.</summary>
        public float? A { get; set; }
        public string Item { get; set; } = "";
    }

    public static Saved Save() => new()
    {
        Levels = new Dictionary<string, float>(System.Linq.Enumerable.Select(
            System.Linq.Enumerable.Where(_levels, p => p.Value > 0f),
            p => new KeyValuePair<string, float>(p.Key.ToString(), p.Value))),
        CaffeineSpent = _spent,
    };

    public static void Load(Saved? saved, Dictionary<string, List<SavedDose>>? legacy)
    {
        _levels.Clear();
        _session.Clear();
        _exposure.Clear();
        _spent = _cleared = 0f;
        // Reset to NaN so the first Tick after loading measures no gap.
        _lastGameTime = float.NaN;
        _lastSmoking = 0;
        _held = System.IntPtr.Zero;
        _lastCs = 0f;
        if (saved?.Levels is not null)
        {
            foreach (var (name, value) in saved.Levels)
                if (System.Enum.TryParse<Substance>(name, out var s) && s != Substance.Alcohol && value > 0f) _levels[s] = value;
            _spent = Mathf.Max(0f, saved.CaffeineSpent ?? 0f);
            // New-format data wins, and legacy doses are converted only when there are no saved
            // levels.
            return;
        }
        if (legacy is not null) Convert(legacy);
    }

    /// <summary>
    /// Old saves stored every dose; the new ones store the sum.
    /// </summary>
    private static void Convert(Dictionary<string, List<SavedDose>> legacy)
    {
        var now = SessionData.Instance?.gameTime ?? float.NaN;
        // Without a running session the dose times cannot be compared, so nothing is converted.
        if (float.IsNaN(now)) return;   // the dose times are in this clock
        foreach (var (name, doses) in legacy)
        {
            if (!System.Enum.TryParse<Substance>(name, out var s) || s == Substance.Alcohol || doses is null) continue;
            var half = HalfLife(s);
            if (half <= 0f) continue;
            var k = Mathf.Log(2f) / half;
            var total = 0f;
            foreach (var d in doses)
            {
                var dt = now - d.T;
                // Doses stamped after the current time are skipped rather than counted at more
                // than full strength.
                if (dt < 0f) continue;
                // A missing or non-positive amount counts as one dose.
                var a = d.A is > 0f ? d.A.Value : 1f;
                total += a * Mathf.Exp(-k * dt);
                // What each legacy dose left in the pot: a·k·t·exp(-k·t).
                if (s == Substance.Caffeine) _spent += a * k * dt * Mathf.Exp(-k * dt);
            }
            // Totals below Trace are left out, in the same way as Decay zeroes them.
            if (total >= Trace) _levels[s] = total;
        }
        Plugin.Log.LogInfo($"[me] converted the old dose list: {string.Join(", ", System.Linq.Enumerable.Select(_levels, p => $"{p.Key} {p.Value:F2}"))}");
    }
}
