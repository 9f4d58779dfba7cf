using System.Collections.Generic;
using CreatureDiscomforts.Model;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>When what you have taken together is worse than either thing alone,
/// and what caffeine does to sleep.</summary>
/// <remarks>It runs by polling and watches <c>SessionData.gameTime</c> rather
/// than its own clock, so nothing builds while the game's time stands still.</remarks>
public static class Mixing
{
    private const float HungryBelow = 0.2f;
    private const float FullAbove = 0.95f;
    private const float BlackoutNausea = 0.5f;
    private const float SickAbove = 0.05f;
    private const float MixFullDrunk = 0.6f;
    private const float MixFullCodeine = 2f;
    private const float MixSpeakAfter = 0.05f;

    private const float BlackoutDelay = 0.03f;
    private const float FocusedAt = 0.9f;
    private const float FocusTop = 0.92f;

    /// <summary>A longer step of game time between ticks is a load or a changed
    /// clock, not time passing.</summary>
    private const float MaxStep = 1f;

    /// <summary>One notice per episode of alcohol and codeine overlapping.</summary>
    private static bool _codeineEpisode;
    private static bool _codeineTold;
    /// <summary>What the mixing has made the player feel, this episode, so the
    /// notice waits for sickness the mixing itself caused.</summary>
    private static float _codeineNausea;

    /// <summary>A flat dose of sickness, spread out at no more than
    /// QueasyPerHour.</summary>
    private static float _pendingSick;
    private const float QueasyPerHour = 6f;

    /// <summary>When a pending blackout lands, in game hours; NaN when none is
    /// pending.</summary>
    private static float _blackoutAt = float.NaN;
    private static string _blackoutCause = "";

    /// <summary>Re-armed once alcohol or the pills drop below their line, so the
    /// mix knocks the player out once per overlap.</summary>
    private static bool _pillsArmed = true;

    private static float _lastGameTime = float.NaN;

    /// <summary>Set when caffeine has refused the sleeping player rest; told once
    /// per sleep.</summary>
    private static bool _keptAwake;
    private static bool _toldAwake;

    public static void OnConsumed(Player player, Interactable item, InteractablePreset preset,
        List<Substance> doses)
    {
        var cfg = Plugin.Cfg;
        var retail = preset.retailItem;
        string what = preset.presetName;
        // A dose taken in smoke never meets the stomach, so it cannot overfill it.
        bool smoked = Substances.IsSmoked(preset);

        if (doses.Contains(Substance.Caffeine)
            && player.nourishment <= HungryBelow && cfg.EmptyStomachNausea.Value > 0f)
        {
            Queasy(cfg.EmptyStomachNausea.Value);
            Tell($"{what} on an empty stomach", "Should have eaten something first.");
        }
        if (!smoked && retail != null && retail.nourishment > 0f && player.nourishment >= FullAbove
            && cfg.OvereatingNausea.Value > 0f)
        {
            Tell($"overeating ({what})", "Too much. I'm stuffed.");
        }
    }

    /// <summary>Log it, and say the line if there is one.</summary>
    private static void Tell(string what, string? line = null)
    {
        Plugin.Log.LogInfo($"[me] mixing: {what}");
        if (line != null) Voice.Say(line);
    }

    /// <summary>Alcohol and codeine together: sickness and tiredness that build
    /// for as long as they overlap, scaled by both levels.</summary>
    private static void AlcoholAndCodeine(Player player, float dt)
    {
        var cfg = Plugin.Cfg;
        float drunk = player.drunk;
        float codeine = Substances.Level(Substance.Codeine);
        if (drunk < Substances.ActiveAt(Substance.Alcohol) || codeine < Substances.ActiveAt(Substance.Codeine))
        {
            // The episode only ends once both are below their lines and the sickness has faded to
            // SickAbove or less, so a quick dip and return still counts as one episode with one
            // notice.
            if (_codeineEpisode && player.sick <= SickAbove)
            {
                _codeineEpisode = _codeineTold = false;
                _codeineNausea = 0f;
            }
            return;
        }

        float perHour = cfg.AlcoholCodeineNauseaPerHour.Value;
        float tiring = cfg.AlcoholCodeineTiringPerHour.Value;
        if (perHour <= 0f && tiring <= 0f) return;

        if (!_codeineEpisode)
        {
            _codeineEpisode = true;
            Plugin.Log.LogInfo($"[me] mixing: alcohol and codeine (drunk {drunk:F2}, codeine {codeine:F2})");
        }

        // Scaled by how engaged the two levels are once both cross their lines,
        // rather than a flat rate: codeine just over its line and a glass of
        // wine is a warning to drink less, not a constant queasiness.
        float strength = Mathf.Clamp01(drunk / MixFullDrunk) * Mathf.Clamp01(codeine / MixFullCodeine);
        if (perHour > 0f && dt > 0f)
        {
            float step = perHour * strength * dt;
            _codeineNausea += step;
            Nausea(player, step);
        }
        if (tiring > 0f && dt > 0f) Tiring(player, tiring * strength * dt);

        // With no nausea configured there is nothing to wait for, so the notice goes out as soon
        // as the overlap starts.
        bool sickEnough = perHour <= 0f || _codeineNausea >= MixSpeakAfter && player.sick > SickAbove;
        if (!_codeineTold && sickEnough)
        {
            _codeineTold = true;
            Tell($"alcohol and codeine are making you sick (drunk {drunk:F2}, codeine {codeine:F2})",
                "Pills and booze. Bad idea.");
        }
    }

    private static void AlcoholAndPills(Player player)
    {
        if (!Plugin.Cfg.AlcoholAndSleepingPills.Value
            || player.drunk < Substances.ActiveAt(Substance.Alcohol)
            || Substances.Level(Substance.SleepingPills) < Substances.ActiveAt(Substance.SleepingPills))
        {
            _pillsArmed = true;
            return;
        }
        // Disarmed until one of the two drops below its line, so staying over both lines knocks
        // the player out only once.
        if (!_pillsArmed) return;
        _pillsArmed = false;
        KnockOut($"alcohol and sleeping pills (drunk {player.drunk:F2}, " +
                 $"pills {Substances.Level(Substance.SleepingPills):F2})",
            "The floor's tilting...", nausea: BlackoutNausea, cause: Knockouts.AlcoholAndSleepingPills);
    }

    /// <summary>Drain the player's energy, arm a blackout a little later and say
    /// why.</summary>
    /// <param name="cause">Recorded with the knockout when it lands.</param>
    /// <returns>False if a blackout is already pending or there is no player.</returns>
    public static bool KnockOut(string why, string line, float nausea, string cause)
    {
        var player = Player.Instance;
        var session = SessionData.Instance;
        // Only one blackout can be pending; a second call while one waits changes nothing.
        if (!float.IsNaN(_blackoutAt) || player == null || session == null) return false;
        // Adds minus the current energy, bringing energy to zero.
        player.AddEnergy(-player.energy);
        Queasy(nausea);
        _blackoutAt = session.gameTime + BlackoutDelay;
        _blackoutCause = cause;
        Tell($"{why}: blackout coming", line);
        return true;
    }

    /// <summary>Put the player down, once the pending blackout is due.</summary>
    private static void MaybeBlackOut(Player player, float now)
    {
        if (float.IsNaN(_blackoutAt) || now < _blackoutAt) return;
        // Cleared before the checks, so a blackout that lands while dead or already knocked out is
        // dropped, not retried.
        _blackoutAt = float.NaN;
        if (player.isDead || player.playerKOInProgress) return;

        Plugin.Log.LogInfo("[me] mixing: blacked out");
        Knockouts.Record(_blackoutCause, now);
        try
        {
            var cam = Camera.main?.transform;
            // Falls along the camera's facing flattened onto the ground, or world forward when
            // there is no main camera.
            var dir = cam != null ? Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized : Vector3.forward;
            player.TriggerPlayerKO(dir, 1f, false);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"[me] could not knock you out: {ex.Message}");
        }
    }

    private static void Queasy(float amount)
    {
        if (amount > 0f) _pendingSick += amount;
    }

    private static void Settle(Player player, float dt)
    {
        if (_pendingSick <= 0f || dt <= 0f) return;
        // Example: with 0.5 pending and a tick of 0.01 h, 0.06 is applied now and 0.44 stays
        // pending.
        float step = Mathf.Min(_pendingSick, QueasyPerHour * dt);
        _pendingSick -= step;
        Nausea(player, step);
    }

    /// <summary>Small amounts of sickness, gathered until they reach
    /// Portion.</summary>
    private static float _sickPortion;
    private const float Portion = 0.01f;

    public static void Nausea(Player player, float amount)
    {
        if (amount <= 0f) return;
        _sickPortion += amount;
        // Amounts below Portion are held back and added together; nothing is lost, only delayed.
        if (_sickPortion < Portion) return;
        player.AddSick(_sickPortion);
        _sickPortion = 0f;
    }

    /// <summary>Takes energy, gathered until it reaches Portion.</summary>
    private static void Tiring(Player player, float amount)
    {
        if (amount <= 0f) return;
        _energyPortion += amount;
        if (_energyPortion < Portion) return;
        player.AddEnergy(-_energyPortion);
        _energyPortion = 0f;
    }

    private static float _energyPortion;
    private static float _debtPortion;

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null)
        {
            _lastGameTime = float.NaN;
            return;
        }
        float now = session.gameTime;
        // The first tick after a reset or a missing session has no previous time, so it counts as
        // no time passed.
        float dt = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        // Only accumulate during real time passing: a load or a changed clock
        // is not time the player lived through.
        if (dt < 0f || dt > MaxStep) dt = 0f;

        PayCaffeineDebt(player);
        KeepFocused(player);
        // While dead or already knocked out, the mixes build nothing; settling and a due blackout
        // still run.
        if (dt > 0f && !player.isDead && !player.playerKOInProgress)
        {
            AlcoholAndCodeine(player, dt);
            AlcoholAndPills(player);
        }
        Settle(player, dt);
        MaybeBlackOut(player, now);

        ShowWired();
        // Leaving sleep re-arms the notice, so it is said at most once per sleep.
        if (!Illness.Asleep()) { _keptAwake = _toldAwake = false; }
        else if (_keptAwake && !_toldAwake)
        {
            _toldAwake = true;
            Tell("caffeine keeps you awake", "My heart's tap dancing.");
        }

        WakeIfWired(player);
    }

    /// <summary>Stops the player passing time in bed while they are too wired
    /// to sleep.</summary>
    private static void WakeIfWired(Player player)
    {
        // Only while time is being passed and caffeine is over the no-sleep line.
        if (!player.spendingTimeMode || !LyingAwake()) return;
        // Marks kept awake only when passing time was actually stopped.
        if (!Wake.StopPassingTime(player, "too wired")) return;
        _keptAwake = true;
        _toldAwake = false;
    }

    /// <summary>Caffeine that has cleared takes energy back, gathered until it
    /// reaches Portion.</summary>
    private static void PayCaffeineDebt(Player player)
    {
        // Called every tick even when the debt is off, so cleared caffeine is taken each time.
        float caffeine = Substances.TakeClearedCaffeine();
        float debt = Plugin.Cfg.CaffeineDebt.Value;
        if (debt <= 0f || caffeine <= 0f) return;
        _debtPortion += debt * caffeine;
        if (_debtPortion < Portion) return;
        player.AddEnergy(-_debtPortion);
        _debtPortion = 0f;
    }

    /// <summary>Enough caffeine holds alertness near the top.</summary>
    private static void KeepFocused(Player player)
    {
        if (!Plugin.Cfg.CaffeineFocus.Value) return;
        if (Substances.Stimulation() < Substances.CaffeineFocusAt()) return;
        // Tops alertness up to FocusTop only once it falls below FocusedAt, so between them it
        // drifts freely.
        if (player.alertness < FocusedAt) player.AddAlertness(FocusTop - player.alertness);
    }

    /// <summary>The status shown while caffeine is active.</summary>
    private static readonly OwnStatus Wired = new(
        "Wired", "Wired",
        "You've had caffeine. Right after a cup you can't sleep at all; " +
        "as it wears off you can, but it takes long and you sleep badly. " +
        "The energy it gave you will be taken back over the next few hours.",
        "Focused");

    /// <summary>Creates the status once the game's statuses exist, and keeps it
    /// in step with caffeine.</summary>
    private static void ShowWired()
    {
        if (!_wiredCreated)
        {
            var statuses = OwnStatus.GameStatuses();
            // Null until the game has built its statuses; creation is retried on a later tick.
            if (statuses == null) return;           // not late enough: ask again next second
            Wired.Create(statuses);
            _wiredCreated = true;
        }
        // A status check is forced only when Set reports a change.
        if (Wired.Set(Plugin.Cfg.CaffeineKeepsAwake.Value && Substances.Active(Substance.Caffeine), ""))
            StatusController.Instance?.ForceStatusCheck();
    }

    /// <summary>Whether caffeine is keeping the sleeping player awake right now.</summary>
    public static bool KeptAwakeByCaffeine => LyingAwake();

    private static bool _wiredCreated;

    private static bool LyingAwake()
    {
        return Plugin.Cfg.CaffeineKeepsAwake.Value
            && Illness.Asleep()
            && Substances.Stimulation() >= Substances.CaffeineNoSleepAt();
    }

    /// <summary>Clears all state.</summary>
    public static void Reset()
    {
        _lastGameTime = float.NaN;
        _keptAwake = _toldAwake = false;
        // Partial portions and pending sickness are dropped, not applied.
        _debtPortion = _energyPortion = _sickPortion = _pendingSick = 0f;
        _blackoutAt = float.NaN;
        _codeineEpisode = _codeineTold = false;
        _codeineNausea = 0f;
        _pillsArmed = true;
    }

    [HarmonyPatch(typeof(StatusController), "ForceStatusCheck", new[] { typeof(bool) })]
    public static class WiredStatus
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            try
            {
                // Runs before every status check so the game sees the current Wired state; an
                // exception is logged rather than let through into the game's check.
                Wired.Sync();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[me] wired sync failed: {ex}");
            }
        }
    }

    /// <summary>No energy is restored while caffeine keeps the player awake.</summary>
    [HarmonyPatch(typeof(Player), "AddEnergy")]
    public static class NoRestWired
    {
        [HarmonyPrefix]
        public static bool Prefix(float addVal)
        {
            // Energy losses always pass; gains are blocked only while lying awake, and a blocked
            // gain marks the player as kept awake.
            if (addVal <= 0f || !LyingAwake()) return true;
            _keptAwake = true;
            return false;
        }
    }

    /// <summary>Nor is the player's rest.</summary>
    [HarmonyPatch(typeof(Human), "AddWellRested")]
    public static class NoWellRestedWired
    {
        [HarmonyPrefix]
        public static bool Prefix(Human __instance, float addVal)
        {
            // Returning false skips the game's method; only the player's positive rest is held
            // back.
            return addVal <= 0f || !__instance.isPlayer || !LyingAwake();
        }
    }
}
