/*
 * Keeps the native pointers of calls that have woken the player, and checks whether a call in a
 * list is still ringing.
 */
using System.Collections.Generic;
using CreatureDiscomforts.Model;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Phone calls that wake the player.
/// </summary>
public static class PhoneWakes
{
    /// <summary>
    /// While the player sleeps or passes time, a call ringing where they are wakes them, once per
    /// call. Calls that stopped ringing are forgotten.
    /// </summary>
    public static void Tick()
    {
        var calls = TelephoneController.Instance?.activeCalls;
        if (calls == null) return;
        _wokeFor.RemoveWhere(p => !Ringing(calls, p));
        Player player = Player.Instance;
        if (!Plugin.Cfg.PhoneWakesYou.Value || player == null || !player.spendingTimeMode) return;
        var here = player.currentGameLocation;
        foreach (TelephoneController.PhoneCall c in calls)
        {
            if (c == null || c.state != TelephoneController.CallState.Ringing || _wokeFor.Contains(c.Pointer)) continue;
            if (here == null || c.toNS?.location?.Pointer != here.Pointer) continue;
            _wokeFor.Add(c.Pointer);
            Wake.StopPassingTime(player, "the phone is ringing");
            return;
        }
    }

    /// <summary>
    /// Matches by native pointer, so only the same game call object counts.
    /// </summary>
    private static bool Ringing(Il2CppSystem.Collections.Generic.List<TelephoneController.PhoneCall> calls,
        nint which)
    {
        foreach (TelephoneController.PhoneCall c in calls)
            if (c != null && c.Pointer == which && c.state == TelephoneController.CallState.Ringing) return true;
        return false;
    }

    // the calls the player has been woken for
    private static readonly HashSet<nint> _wokeFor = new HashSet<nint>();
}
