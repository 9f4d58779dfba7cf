/*
 * Tracks a sprained ankle as a game-time deadline in hours, SprainedUntil, where zero means no
 * sprain. Tick runs every frame: it registers the two custom statuses once, judges landings, trims
 * an overlong loaded sprain, pulls the deadline forward while splinted, clears it once reached,
 * and pushes the no-run and limp values into the status presets. A sprain starts only in Fell,
 * reached from a judged landing or the Trip postfix. Splinting and doctor strapping change the
 * heal factor. Load resets the timing and fall tracking, so Tick starts afresh after it.
 */
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// A hard landing or a trip can sprain an ankle: no running and a limp until it heals.
// A splint lets you run again and speeds healing; a doctor's strapping speeds it more.
public static class Ankle
{
    private const float Limp = -0.15f;
    private const float LimpEased = -0.08f;
    private const float LimpBoth = -0.04f;
    private const float SplintHeals = 2f;
    private const float DoctorHeals = 3f;
    private const float MaxDrop = 40f;
    private const float SameFallSeconds = 1.5f;
    private const float WorstSprainFactor = 1.5f;
    private const float RunningDelaysPerSecond = 0.005f;
    private const float MaxDelayHours = 12f;
    private const float TripShare = 0.5f;
    private const float HurtForFullChance = 0.15f;

    private static float _healCap;
    private static bool _checkOld;
    private static bool _created;
    private static bool _shownNoRun;
    private static float _shownLimp = float.NaN;
    private static float _shownBracedLimp = float.NaN;
    private static float _healthInAir;
    private static float _peakY = float.NaN;
    private static float _lastFall = -100f;
    private static float _lastGameTime = float.NaN;
    private static StatusPreset _brokenLeg;
    private static bool _brokenLegEased;
    private static float _brokenLegSpeed = float.NaN;

    private static readonly OwnStatus Sprain = new OwnStatus("SprainedAnkle", "Sprained Ankle",
        "You can't run on it. A splint or painkillers help.", "BrokenLeg",
        p => p.movementSpeedPlusMP = Limp);

    /// <summary>
    /// Braced shares the display name and icon of Sprain. Tick sets them on mutually exclusive
    /// conditions, so at most one is active at a time.
    /// </summary>
    private static readonly OwnStatus Braced = new OwnStatus("SplintedAnkle", "Sprained Ankle",
        "Strapped up. You can run on it, and it heals faster.", "BrokenLeg",
        p =>
        {
            p.movementSpeedPlusMP = LimpEased;
            p.color = Color.white;
        })
    {
        IconName = "SprainedAnkle"
    };

    public static bool Splinted { get; private set; }
    public static bool Strapped { get; private set; }
    public static float SprainedUntil { get; private set; }

    /// <summary>
    /// Strapped always comes with Splinted (see Load and DoctorStrapped), so the factor is 3 when
    /// strapped, 2 when only splinted and 1 otherwise.
    /// </summary>
    private static float HealFactor => Strapped ? DoctorHeals : Splinted ? SplintHeals : 1f;

    public static bool Hurts => SprainedUntil > 0f && !Splinted;

    public static void Load(float? until, bool? splinted, bool? strapped)
    {
        SprainedUntil = until ?? 0f;
        _checkOld = SprainedUntil > 0f;
        // Running can push the deadline at most 12 game hours past the point set here.
        _healCap = SprainedUntil + MaxDelayHours;
        // Saved splint flags count only while a sprain is still running. Strapping implies
        // splinting.
        Strapped = SprainedUntil > 0f && strapped == true;
        Splinted = SprainedUntil > 0f && (splinted == true || Strapped);
        _lastGameTime = float.NaN;
        _peakY = float.NaN;
    }

    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null) return;

        if (!_created) _created = Create();

        WatchFall(player);

        var now = session.gameTime;

        // A sprain loaded from a save can't run longer than the worst a new one would.
        if (_checkOld && now > 0f)
        {
            _checkOld = false;
            // For example, with SprainDays at 2 the longest allowed is 2 × 1.5 × 24 + 12 = 84
            // hours from now.
            var longest = Plugin.Cfg.SprainDays.Value * WorstSprainFactor * 24f + MaxDelayHours;
            if (SprainedUntil > now + longest)
            {
                Plugin.Log.LogInfo($"[me] sprain from an old save ran to {SprainedUntil:F1}h, cut to {now + longest:F1}h");
                SprainedUntil = now + longest;
            }
            _healCap = SprainedUntil + MaxDelayHours;
        }

        // The first tick after a load counts as zero elapsed time. A jump such as a sleep is
        // capped at one hour, so a splint never gains more than one extra hour of healing per
        // tick.
        var elapsed = float.IsNaN(_lastGameTime) ? 0f : Mathf.Clamp(now - _lastGameTime, 0f, 1f);
        _lastGameTime = now;

        // Game time already heals one hour per hour, so only the extra part is subtracted.
        // Splinted for 1 hour, the deadline moves 1 hour closer, for 2 hours of healing.
        if (Splinted && SprainedUntil > 0f)
            SprainedUntil -= (HealFactor - 1f) * elapsed;

        var changed = false;
        // Reaching the deadline also drops the splint and strapping for the next sprain.
        if (SprainedUntil > 0f && now >= SprainedUntil)
        {
            SprainedUntil = 0f;
            Splinted = Strapped = false;
            Plugin.Log.LogInfo("[me] ankle healed");
            Voice.Say("Ankle's fine again.");
        }

        var sprained = SprainedUntil > 0f && Plugin.Cfg.Sprains.Value;
        changed |= Sprain.Set(sprained && !Splinted, "");
        changed |= Braced.Set(sprained && Splinted, "");

        var relieved = Remedies.Relieved("Leg");

        // Running on an unsplinted sprain delays healing, up to a cap.
        if (Sprain.Active && Running.IsRunning && session.play)
            SprainedUntil = Mathf.Min(_healCap, SprainedUntil + RunningDelaysPerSecond * Time.deltaTime);

        var noRun = !relieved;
        var limp = relieved ? LimpEased : Limp;
        // The shown values are cached so presets are rewritten and the check forced only on a
        // change. The NaN start makes the first comparison always differ.
        if (Sprain.Preset != null && (noRun != _shownNoRun || limp != _shownLimp))
        {
            _shownNoRun = noRun;
            _shownLimp = limp;
            Sprain.Preset.stopsSprint = noRun;
            Sprain.Preset.movementSpeedPlusMP = limp;
            changed = true;
        }

        // The braced limp is -0.08, or -0.04 while the leg is relieved.
        var bracedLimp = relieved ? LimpBoth : LimpEased;
        if (Braced.Preset != null && bracedLimp != _shownBracedLimp)
        {
            _shownBracedLimp = bracedLimp;
            Braced.Preset.movementSpeedPlusMP = bracedLimp;
            changed = true;
        }

        changed |= EaseBrokenLeg(relieved);

        // All changes in this tick share a single forced status check.
        if (changed) StatusController.Instance?.ForceStatusCheck();
    }

    // Tracks the highest point while airborne and judges the landing.
    private static void WatchFall(Player player)
    {
        var y = player.transform.position.y;
        if (!player.isGrounded)
        {
            // On the first airborne frame, the starting height and the health at take-off are
            // recorded.
            if (float.IsNaN(_peakY))
            {
                _peakY = y;
                _healthInAir = player.currentHealth;
                return;
            }
            if (y > _peakY) _peakY = y;
            return;
        }

        // Being grounded without a recorded flight does nothing.
        if (float.IsNaN(_peakY)) return;

        var drop = _peakY - y;
        _peakY = float.NaN;
        var threshold = Plugin.Cfg.SprainFromDrop.Value;
        // Drops under 1 m or over 40 m are ignored, and a threshold of zero or less turns drop
        // sprains off.
        if (drop < 1f || drop > MaxDrop || threshold <= 0f) return;

        var lost = _healthInAir - player.currentHealth;
        if (Plugin.Cfg.DebugLogging.Value)
            Plugin.Log.LogInfo($"[me] landed after a {drop:F1} m drop, health -{lost:F1}");

        // With a threshold of 4, a 6 m drop gives (6 − 4) / 4 + 0.2 = 0.7 and a 4 m drop gives
        // 0.2. Losing 10% of maximum health gives 0.1 / 0.15 ≈ 0.67 from hurt. The larger of the
        // two is used.
        var fromDrop = drop >= threshold ? Mathf.Clamp01((drop - threshold) / threshold + 0.2f) : 0f;
        var fromHurt = Mathf.Clamp01(lost / player.maximumHealth / HurtForFullChance);
        var share = Mathf.Max(fromDrop, fromHurt);
        if (share > 0f) Fell(share, $"a {drop:F1} m drop");
    }

    private static void Fell(float share, string what)
    {
        // The time is stored before the chance roll, so any second fall within 1.5 s, even after a
        // failed roll, is not judged.
        if (!Plugin.Cfg.Sprains.Value || Time.time - _lastFall < SameFallSeconds) return;
        _lastFall = Time.time;

        var chance = Plugin.Cfg.SprainChance.Value * share;
        if (Random.value >= chance) return;

        var session = SessionData.Instance;
        if (session == null) return;

        var days = Plugin.Cfg.SprainDays.Value * Random.Range(1f, WorstSprainFactor);
        // Max keeps a longer existing sprain, so a new sprain never shortens one.
        SprainedUntil = Mathf.Max(SprainedUntil, session.gameTime + days * 24f);
        _healCap = SprainedUntil + MaxDelayHours;
        Plugin.Log.LogInfo($"[me] sprained ankle after {what} (chance {chance:F2}), heals at {SprainedUntil:F1}h");
        Voice.Say("Ugh. Twisted my ankle.");
    }

    public static float HoursLeft()
    {
        var now = SessionData.Instance?.gameTime ?? 0f;
        if (SprainedUntil <= 0f) return 0f;
        // Remaining time runs faster under a splint. Twelve hours left while splinted reads as 6.
        return Mathf.Max(0f, SprainedUntil - now) / HealFactor;
    }

    public static void DoctorStrapped()
    {
        // Without a sprain, strapping has no effect.
        if (SprainedUntil <= 0f) return;

        Strapped = Splinted = true;
        Plugin.Log.LogInfo($"[me] ankle strapped by a doctor, heals in ~{HoursLeft():F1}h");
        StatusController.Instance?.ForceStatusCheck();
    }

    public static void SplintApplied()
    {
        // A second splint, or a splint after strapping, changes nothing.
        if (SprainedUntil <= 0f || Splinted) return;

        Splinted = true;
        var now = SessionData.Instance?.gameTime ?? 0f;
        Plugin.Log.LogInfo($"[me] ankle splinted, heals at ~{now + (SprainedUntil - now) / SplintHeals:F1}h");
        Voice.Say("That's better. I can walk on it.");
    }

    // Painkillers for the leg halve the game's own broken leg slowdown.
    private static bool EaseBrokenLeg(bool relieved)
    {
        if (_brokenLeg == null) return false;

        // The game's own value is captured once, so halving never compounds.
        if (float.IsNaN(_brokenLegSpeed)) _brokenLegSpeed = _brokenLeg.movementSpeedPlusMP;

        if (relieved == _brokenLegEased) return false;

        _brokenLegEased = relieved;
        _brokenLeg.movementSpeedPlusMP = relieved ? _brokenLegSpeed * 0.5f : _brokenLegSpeed;
        return true;
    }

    private static bool Create()
    {
        var statuses = OwnStatus.GameStatuses();
        // Returning false leaves _created unset, so Tick retries on the next frame.
        if (statuses == null) return false;

        Sprain.Create(statuses);
        Braced.Create(statuses);
        statuses.TryGetValue("BrokenLeg", out _brokenLeg);
        return true;
    }

    [HarmonyPatch(typeof(Player), "Trip")]
    public static class Tripped
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            // A trip always has share 0.5, half of SprainChance.
            Fell(TripShare, "tripping");
        }
    }

    [HarmonyPatch(typeof(StatusController), "ForceStatusCheck", new[] { typeof(bool) })]
    public static class StatusCheck
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            try
            {
                // The statuses are synced before the game's check runs. Errors are logged and
                // swallowed so the game's check still goes ahead.
                Sprain.Sync();
                Braced.Sync();
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[me] sprain sync failed: {e}");
            }
        }
    }
}
