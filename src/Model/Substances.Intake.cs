using CreatureDiscomforts.Effects;
using UnityEngine;

namespace CreatureDiscomforts.Model;

/// <summary>
/// What the player is consuming right now: the item in hand is followed while its units go down,
/// and each unit gone is credited as intake. Entering the hospital ward caps what is in the body.
/// </summary>
public static partial class Substances
{
    /// <summary>
    /// Consuming has begun on <paramref name="item"/>: it becomes the held item, Mixing hears of
    /// it, and an item without units counts as taken whole at once.
    /// </summary>
    public static void Consumed(Interactable item)
    {
        var preset = item.preset;
        // Smoked things are tracked by TrackSmoking.
        if (preset == null || IsSmoked(preset)) return;
        Forget();
        _held = item.Pointer;
        _heldName = preset.presetName ?? "";
        _lastCs = item.cs;
        var player = Player.Instance;
        if (player != null) Mixing.OnConsumed(player, item, preset, Classify(preset));
        if (preset.consumableAmount <= 0f) Credit(preset, 1f, true);
    }

    /// <summary>
    /// Credits the units the held item lost since the last frame; once the hands stop consuming,
    /// or the item is gone, the intake is logged and the item forgotten.
    /// </summary>
    private static void TrackIntake()
    {
        if (_held == System.IntPtr.Zero) return;
        var hands = FirstPersonItemController.Instance;
        var item = BioScreenController.Instance?.selectedSlot?.GetInteractable();
        bool consuming = hands != null && (hands.isConsuming || hands.takeOneActive);
        if (item == null || item.Pointer != _held)
        {
            // Finished while still at it: the item is used up, so the rest of it went down too.
            if (consuming && _lastCs > 0f && _heldPreset != null) Credit(_heldPreset, _lastCs, false);
            Forget();
            return;
        }
        _heldPreset = item.preset;
        var drop = _lastCs - item.cs;
        if (drop > 0f) Credit(item.preset, drop, false);
        _lastCs = item.cs;
        if (!consuming) Forget();
    }

    private static InteractablePreset? _heldPreset;

    /// <summary>
    /// On entering the hospital ward the player is stabilised: what is in the body is brought
    /// below its overdose or knockout level.
    /// </summary>
    private static void StabiliseInWard(Player player)
    {
        bool inWard = player.currentGameLocation?.thisAsAddress?.addressPreset?.name == HospitalWard;
        if (inWard == _inWard) return;
        _inWard = inWard;
        if (!inWard) return;
        Cap(Substance.Caffeine, Plugin.Cfg.CaffeineOverdoseAbove.Value);
        Cap(Substance.Codeine, Plugin.Cfg.CodeineOverdoseAbove.Value);
        Cap(Substance.SleepingPills, Plugin.Cfg.SleepingPillsKnockoutAbove.Value);
        Plugin.Log.LogInfo($"[me] hospital: stabilised, caffeine {Level(Substance.Caffeine):F2}, " +
            $"codeine {Level(Substance.Codeine):F2}, sleeping pills {Level(Substance.SleepingPills):F2}");
    }
}
