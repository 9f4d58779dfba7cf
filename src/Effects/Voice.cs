using System.Collections.Generic;
using CreatureDiscomforts.Model;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Speech bubbles. Thought balloons do not exist for the player, so the game speaks
/// for the player.
///
/// Lines said while the player is passing time or in a transition are not shown then;
/// they wait until the player has been free for a moment.
/// </summary>
public static class Voice
{
    /// <summary>
    /// How long each bubble stays on screen, in real seconds.
    /// </summary>
    const float Seconds = 3.5f;
    /// <summary>
    /// Real seconds the player must be free before queued lines show.
    /// </summary>
    const float AfterWaking = 1.5f;

    static readonly Dictionary<string, float> _said = new();
    static readonly List<string> _pending = new();
    static float _freeSince = float.NaN;

    /// <summary>One line, said again no sooner than <paramref name="cooldown"/> seconds later.</summary>
    public static void SayNowAndThen(string line, float cooldown = 90f)
    {
        float now = Time.realtimeSinceStartup;
        // Keyed by the exact text, so two different lines keep separate cooldowns.
        if (_said.TryGetValue(line, out float said) && now - said < cooldown) return;

        _said[line] = now;
        Say(line);
    }

    public static void Say(string line)
    {
        float now = Time.realtimeSinceStartup;
        // A non-empty queue sends new lines to the queue too, so lines keep their order.
        if (Busy(Player.Instance) || _pending.Count > 0 || float.IsNaN(_freeSince) || now - _freeSince < AfterWaking)
        {
            // Duplicates are dropped, so a line repeated while busy is said once.
            if (!_pending.Contains(line)) _pending.Add(line);
            return;
        }
        Show(line);
    }

    static bool Busy(Player player) =>
        player != null && (player.spendingTimeMode || player.transitionActive);

    public static void Tick()
    {
        Player player = Player.Instance;
        if (player == null || Busy(player))
        {
            // NaN marks busy or no player; the free-time clock starts over on the next free tick.
            _freeSince = float.NaN;
            return;
        }

        float now = Time.realtimeSinceStartup;
        if (float.IsNaN(_freeSince)) _freeSince = now;
        if (_pending.Count == 0 || now - _freeSince < AfterWaking) return;

        foreach (string line in _pending) Show(line);
        _pending.Clear();
    }

    static void Show(string line)
    {
        try
        {
            SOD.Common.Lib.GameMessage.ShowPlayerSpeech(line, Seconds, true);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"[me] could not say \"{line}\": {ex.Message}");
        }
    }
}
