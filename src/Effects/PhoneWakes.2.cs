/*
 * Keeps a set of call pointers and checks whether a given call in a list is still ringing.
 */
using CreatureDiscomforts.Effects;

namespace CreatureDiscomforts.Effects;

// Tracks phone calls that woke the player.
public static class PhoneWakes
{
    private static readonly HashSet<IntPtr> _wokeFor = new();

    /// <summary>
    /// Matches calls by native Pointer, not by managed wrapper.
    /// </summary>
    private static bool Ringing(Il2CppSystem.Collections.Generic.List<TelephoneController.PhoneCall> calls, IntPtr which)
    {
        foreach (var c in calls)
            if (c != null && c.Pointer == which && c.state == TelephoneController.CallState.Ringing) return true;
        return false;
    }
}
