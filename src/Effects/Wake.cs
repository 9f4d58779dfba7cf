/*
 * Cancels the player's time passing and, on success, sets Abrupt and logs the reason. It returns
 * false when the player isn't passing time or when the cancel call throws.
 */
using System;
using HarmonyLib;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Ends the player's time passing early through ActionController.CancelPassTime.
/// </summary>
public static class Wake
{
    /// <summary>
    /// Set to true only here; nothing in this class clears it.
    /// </summary>
    public static bool Abrupt;

    public static bool StopPassingTime(Player player, string why)
    {
        if (!player.spendingTimeMode) return false;

        var locked = InteractionController.Instance?.lockedInInteraction;
        try
        {
            ActionController.Instance?.CancelPassTime(locked, player.currentNode, player);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"[me] could not wake you ({why}): {ex.Message}");
            return false;
        }
        Abrupt = true;

        Plugin.Log.LogInfo($"[me] woke up: {why}");
        return true;
    }
}
