using CreatureDiscomforts.Effects;
using UnityEngine;

namespace CreatureDiscomforts.Model;

/// <summary>
/// How close the body is to having run out of food and of water. The reserves drain while a need is low and
/// refill while it is well met.
/// </summary>
public static class Reserves
{
    private const float EmptyingBelow = 0.2f;  // Below this a need drains its reserve
    /// <summary>
    /// Needs from 0.2 up to 0.5 leave the reserve unchanged.
    /// </summary>
    private const float RefillAbove = 0.5f;    // At or above this a need refills its reserve

    /// <summary>1 is a full belly, 0 is the body's fat store gone.</summary>
    public static float Body { get; private set; } = 1f;

    /// <summary>1 is a well-watered body, 0 is the body's spare water gone.</summary>
    public static float Water { get; private set; } = 1f;

    public static void Reset(float body, float water) { Body = Mathf.Clamp01(body); Water = Mathf.Clamp01(water); }

    /// <summary>
    /// Called every game-time step, with the in-game hours that step covered.
    /// </summary>
    public static void Tick(Player player, float dt)
    {
        if (dt <= 0f || player.isDead)
        {
            return;
        }

        Game game = Game.Instance;
        Settings settings = Plugin.Cfg;
        if (game != null && game.hungerStatusEnabled)
        {
            Body = Step(Body, player.nourishment, settings.BodyLossPerHour.Value, settings.BodyGainPerHour.Value, dt);
        }
        else
        {
            // Reserves snap back to full the moment the game disables the need, so it never drains
            // or shows empty.
            Body = 1f; // No hunger in the base game's own settings: this game does not consider hunger at all
        }

        if (game != null && game.hydrationStatusEnabled)
        {
            Water = Step(Water, player.hydration, settings.WaterLossPerHour.Value, settings.WaterGainPerHour.Value, dt);
        }
        else
        {
            Water = 1f;
        }
    }

    /// <summary>
    /// One step of one reserve. Drains faster the lower the need sits below the threshold.
    /// </summary>
    private static float Step(float reserve, float need, float loss, float gain, float dt)
    {
        if (need < EmptyingBelow)
        {
            // The drain scales with how far below 0.2 the need sits. A need of 0.1 drains at half
            // the loss rate, and a need of 0 drains at the full rate.
            reserve -= loss * Mathf.Clamp01((EmptyingBelow - need) / EmptyingBelow) * dt;
        }
        else if (need >= RefillAbove)
        {
            reserve += gain * dt; // Eaten well, and the stores go with it until they are full again
        }

        return Mathf.Clamp01(reserve);
    }
}
