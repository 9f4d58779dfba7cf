using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Thirst runs at a set multiple of hunger instead of its vanilla rate.
///
/// We replace the rate once per <see cref="GameplayControls"/> instance with hunger times
/// the configured ratio. A ratio of zero or less puts the vanilla rate back.
/// </summary>
public static class Thirst
{
    /// <summary>
    /// NaN means the vanilla thirst rate has not been read yet; it is read once and kept, so a
    /// later instance that already carries our rate is never taken for vanilla.
    /// </summary>
    static float _vanillaThirst = float.NaN;

    static nint _appliedTo;

    /// <summary><see cref="GameplayControls"/> is per save file and so is ours.</summary>
    public static void Apply()
    {
        var g = GameplayControls.Instance;
        // Comparing native pointers lets a new save's GameplayControls get the rate again while
        // repeated calls on the same instance do nothing.
        if (g == null || g.Pointer == _appliedTo) return;
        _appliedTo = g.Pointer;

        if (float.IsNaN(_vanillaThirst)) _vanillaThirst = g.playerThirstRate;

        float hunger = g.playerHungerRate;
        Plugin.Log.LogInfo($"[me] vanilla rates: hunger {hunger}, thirst {_vanillaThirst}, "
                           + $"tiredness {g.playerTirednessRate}, energy {g.playerEnergyRate}");

        float ratio = Plugin.Cfg.ThirstToHunger.Value;
        if (ratio <= 0f)
        {
            g.playerThirstRate = _vanillaThirst;
            return;
        }

        // For example hunger 0.002 with ratio 1.5 gives thirst 0.003.
        g.playerThirstRate = hunger * ratio;
        Plugin.Log.LogInfo($"[me] thirst rate {_vanillaThirst:0.0####} -> {g.playerThirstRate:0.0####} ({ratio}x hunger)");
    }
}
