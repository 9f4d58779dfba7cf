using System.Linq;
using CreatureDiscomforts.Effects;
using UnityEngine;

namespace CreatureDiscomforts.Model;

/// <summary>
/// How worn the body has got: resistance earned by good needs and spent by poor needs and by empty reserves.
/// "Level" scales how easily a cold is caught and how quickly it clears.
/// </summary>
public static class Immunity
{
    private const float Low = 0.2f;   // The "bad" threshold for a need
    private const float High = 0.9f;  // And the "good" one: energised and hydrated, not just not starving

    /// <summary>0 is worn out, 1 is fighting fit. A fresh save starts fit.</summary>
    public static float Level { get; private set; } = 1f;

    public static void Reset(float level) => Level = Mathf.Clamp01(level);

    /// <summary>Called every game-time step, with the in-game hours that step covered.</summary>
    public static void Tick(Player player, float dt)
    {
        Settings settings = Plugin.Cfg;
        if (!settings.Immunity.Value)
        {
            Level = 1f;
            return;
        }

        if (dt <= 0f || player.isDead || player.playerKOInProgress)
        {
            return; // A knockout advances the game clock too, and time passing is not the player living a day
        }

        Game game = Game.Instance;
        if (game == null)
        {
            return; // Nothing to say which needs are on
        }

        int poorNeeds = (game.hungerStatusEnabled && player.nourishment <= Low ? 1 : 0)
          + (game.hydrationStatusEnabled && player.hydration <= Low ? 1 : 0)
          + (game.tiredStatusEnabled && player.energy <= Low ? 1 : 0);
        // Starving and parched come from Starvation and stack on top of the poor-need count, so an
        // empty stomach can count twice.
        int hungry = (Starvation.IsStarving ? 1 : 0) + (Starvation.IsParched ? 1 : 0);
        int goodNeeds = (game.energizedStatusEnabled && player.nourishment >= High ? 1 : 0)
          + (game.hydratedStatusEnabled && player.hydration >= High ? 1 : 0)
          + (game.wellRestedStatusEnabled && player.wellRested > 0f ? 1 : 0);

        // Each met need adds the gain rate and each poor need subtracts the loss rate. With one
        // good need, one poor need and gain 0.02, loss 0.05, the rate is -0.03 per hour.
        float rate = goodNeeds * settings.ImmunityGainPerHour.Value - poorNeeds * settings.ImmunityLossPerHour.Value
          - hungry * settings.ImmunityLossStarving.Value; // ...and more for each of starving and parched

        // The base gain applies only when no need is poor, even if the player is starving, so
        // hungry can still pull the rate below zero.
        if (poorNeeds == 0)
        {
            rate += settings.ImmunityBaseGain.Value; // Living all right is what hours mostly are
        }

        Level = Mathf.Clamp01(Level + rate * dt);
    }

    /// <summary>
    /// Multiplies outside exposure by how much of the cold gets in. 1 is a healthy body; a worn-out one goes up to
    /// the configured low-immunity factor.
    /// </summary>
    public static float CatchMultiplier => Plugin.Cfg.Immunity.Value
      ? Mathf.Lerp(Mathf.Max(1f, Plugin.Cfg.LowImmunityCatch.Value), 1f, Level)
      : 1f;

    /// <summary>
    /// Multiplies the recovery rate: 1 for a healthy body, down to the configured low-immunity factor for a
    /// worn-out one.
    /// </summary>
    public static float RecoveryMultiplier => Plugin.Cfg.Immunity.Value
      ? Mathf.Lerp(Mathf.Clamp01(Plugin.Cfg.LowImmunityRecovery.Value), 1f, Level)
      : 1f;
}
