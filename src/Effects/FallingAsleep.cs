using System.Collections.Generic;
using System.Linq;
using CreatureDiscomforts.Model;
using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Putting yourself to bed does not put you to sleep.
/// 
/// You get in, close your eyes, and lie there. Energy does not come back while
/// you are awake. How long falling asleep takes depends on what is keeping you
/// up: pain, hunger, thirst, cold, being wet, being wide awake, the wrong hour,
/// caffeine, a TV or a light left on, a computer screen, music playing, or
/// withdrawal aching. Being tired, being drunk, a sleeping pill and a familiar
/// sound help you under.
/// 
/// Once asleep, the night's quality scales the energy the game gives back.
/// A nap outside the bed takes only a sliver of energy.
/// </summary>
public static class FallingAsleep
{
    /// <summary>lying awake this long, it starts to feel pointless</summary>
    private const float RestlessAfterHours = 0.1f;

    /// <summary>above this energy, the body does not feel the need for sleep</summary>
    private const float RestedAbove = 0.6f;

    /// <summary>a night at least this good counts as well rested</summary>
    private const float DeepSleep = 0.7f;

    /// <summary>the floor of sleep quality</summary>
    private const float MinQuality = 0.3f;

    /// <summary>how often the bedroom is read, in real seconds</summary>
    private const float ScanSeconds = 2f;

    /// <summary>a hint is told only now and then, not every night</summary>
    private const float HintCooldown = 1800f;

    public static bool Asleep { get; private set; }

    /// <summary>how good the night in the bed was, 0.3-1.0 (1.0 is what the game would have given)</summary>
    public static float Quality { get; private set; } = 1f;

    /// <summary>Shown while you are trying to fall asleep.</summary>
    private static readonly OwnStatus Restless = new(
        "Restless",
        "Restless",
        "You can't fall asleep. Something is keeping you up, and your detective will say what. Being tired, a drink or a sleeping pill help you drop off; pain, hunger, cold, light and noise don't.",
        "Focused");

    /// <summary>a wake-up line about lying awake after this long to fall asleep</summary>
    private const float LongToFallAsleep = 0.5f;

    private static float _lastGameTime = float.NaN;

    // --- best line ------------------------------------------------------

    private static float _worstWeight;
    private static string _worstLine;

    /// <summary>the worst night so far, so the wake-up line quotes the one that bugged you most</summary>
    private static float _poorest = 1f;

    /// <summary>a sleep at least this good does not get a wake-up line about it</summary>
    private const float NoticeBelow = 0.9f;

    // --- what is in the room --------------------------------------------

    private static float _light, _tv, _screen;
    private static bool _music;
    private static float _scannedAt = -100f;
    private static string _seen = "";

    /// <summary>the best a sleep outside a bed can be</summary>
    private const float SittingQuality = 0.6f;

    // --- dozing off -----------------------------------------------------

    private static float _dozeQuality = 1f;
    private static string _dozeWorst;
    private static float _dozeEnergy;

    /// <summary>how close a thing has to be, in metres</summary>
    private const float NearMetres = 1.5f;
    private const float LampFar = 4f;
    private const float ScreenFar = 3f;
    private const float TvFar = 6f;

    private static float _awakeInBed;
    private static string _keptUpBy;
    private static string _keptUpAfter; // what is said on waking about what kept you up
    private static float _tookHours;    // how long it took, if it did
    private static string _hint;         // why it fell asleep this time, if it says

    public static void Reset()
    {
        _lastGameTime = float.NaN;
        Asleep = false;
        StopTrying();
    }

    /// <summary>
    /// Leaving the bed: says how the night went, if it is worth saying, and
    /// clears what the night kept.
    /// </summary>
    private static void StopTrying()
    {
        // Called with Asleep false from a failed attempt too, in which case nothing is said and
        // only the state is cleared.
        if (Asleep)
        {
            // Priority on waking: the worst spoiler if the night fell below NoticeBelow, else what
            // kept you up if falling asleep took half an hour or more, else the hint of what
            // helped; only the hint is rate-limited.
            string line =
                (_poorest < NoticeBelow ? _worstLine : null)
                ?? (_tookHours >= LongToFallAsleep ? _keptUpAfter ?? "Stared at the ceiling for hours." : null)
                ?? _hint;

            if (line != null)
            {
                Plugin.Log.LogInfo($"[me] woke: \"{line}\" (quality down to {_poorest:F2}, "
                                   + $"fell asleep in {_tookHours * 60f:0} min)");
                if (line == _hint) Voice.SayNowAndThen(line, HintCooldown);
                else Voice.Say(line);
            }
        }

        _worstWeight = 0f; _worstLine = null;
        _poorest = 1f;
        Asleep = false;
        Quality = 1f;
        // Clearing progress here is what keeps the next night from starting part-way to sleep.
        _progress = _awakeInBed = 0f;
        _hint = null;
        _keptUpAfter = _keptUpBy = null;
        _tookHours = 0f;

        if (Restless.Set(false)) StatusController.Instance?.ForceStatusCheck();
    }

    // --- the drift ------------------------------------------------------

    private static float _progress;
    private static bool _created;

    /// <summary>
    /// Dozing off: each tick adds the game time passed, measured against how
    /// long falling asleep would take right now.
    /// </summary>
    public static void Tick()
    {
        SessionData session = SessionData.Instance;
        Player player = Player.Instance;
        if (session == null || player == null)
        {
            _lastGameTime = float.NaN;
            return;
        }

        if (!_created) _created = Create();

        float now = session.gameTime;
        // The first tick after a reset or a missing session counts no time, so progress does not
        // jump by a gap it never saw.
        float elapsed = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        // Game time running backwards or jumping more than an hour in one tick is ignored rather
        // than counted toward falling asleep.
        if (elapsed < 0f || elapsed > 1f) elapsed = 0f; // a new day, or a reload

        if (!SleepNeeds.Sleeping(player))
        {
            // Stale progress here would hand the next night a head start.
            if (Asleep || _progress > 0f || Restless.Active) StopTrying();
            return;
        }

        // With the feature off, any time in bed counts as a full night, so the energy patch passes
        // the game's energy through unchanged.
        if (!Plugin.Cfg.FallingAsleep.Value) { Asleep = true; Quality = 1f; return; }

        // Caffeine that keeps you awake outright freezes the attempt: no progress accrues and
        // Restless is cleared, but what was already gathered stays.
        if (Mixing.KeptAwakeByCaffeine)
        {
            if (Restless.Set(false)) StatusController.Instance?.ForceStatusCheck();
            return;
        }

        Scan(player, inBed: true);

        // Once asleep, the night is measured by how it went.
        if (Asleep)
        {
            Quality = SleepQuality(player);
            _poorest = Mathf.Min(_poorest, Quality);
            return;
        }

        // How long it will take right now.
        List<Reason> why = new();
        float hours = Hours(player, session, why);
        // Progress is a fraction of the current estimate, so a changing estimate is honoured
        // mid-attempt: an hour at a 2 h estimate and then half an hour at a 1 h estimate reaches
        // 1.0.
        _progress += elapsed / hours;
        _awakeInBed += elapsed;

        if (_progress >= 1f)
        {
            Asleep = true;
            Quality = SleepQuality(player);
            // The running minimum starts from the first quality once asleep, not from 1, so the
            // wake-up check compares against real values.
            _poorest = Quality;
            Plugin.Log.LogInfo($"[me] fell asleep after {_awakeInBed * 60f:0} min "
                               + $"(would take {hours * 60f:0}), sleep quality {Quality:F2}");

            // Told on waking rather than now.
            _tookHours = _awakeInBed;
            _hint = Hint(session);

            if (Restless.Set(false)) StatusController.Instance?.ForceStatusCheck();
            return;
        }

        // Still awake, still trying: remember what weighs most.
        Reason kept = default;
        foreach (Reason r in why)
            if (r.Weight > kept.Weight) kept = r;
        _keptUpBy = kept.Line;
        _keptUpAfter = kept.After;

        // RestlessAfterHours is 0.1 h, six game minutes, before the status shows.
        if (_awakeInBed >= RestlessAfterHours)
            if (Restless.Set(true, $"(falling asleep takes {hours * 60f:0} min)"))
                StatusController.Instance?.ForceStatusCheck();

        // Giving up after CantSleepAfterHours (0 = never).
        float giveUpAt = Plugin.Cfg.CantSleepAfterHours.Value;
        if (giveUpAt > 0f && _awakeInBed >= giveUpAt)
        {
            Voice.Say(_keptUpBy ?? "I can't sleep.");
            // Set before StopTrying, which clears _keptUpBy and the elapsed hours used in the
            // message.
            Wake.StopPassingTime(player, $"can't fall asleep after {_awakeInBed:F1}h");
            StopTrying();
        }
    }

    private readonly struct Reason
    {
        public readonly float Weight;
        public readonly string Line;
        public readonly string After;
        public Reason(float weight, string line, string after) { Weight = weight; Line = line; After = after; }
    }

    /// <summary>
    /// The base time scaled by everything that is keeping you up or helping you
    /// under. Unrest multiplies, it does not subtract.
    /// </summary>
    private static float Hours(Player player, SessionData session, List<Reason> reasons)
    {
        float difficulty = Difficulty(player, session, reasons);
        float ease = Ease(player, session);
        // The base time is never below 0.01 h. Example: 30 min base, difficulty 2, ease 1.5 gives
        // 0.5 * 3 / 1.5 = 1 h. Ease is at least 1 from its first factor, so it never divides by
        // zero.
        return Mathf.Max(0.01f, Plugin.Cfg.FallAsleepMinutes.Value / 60f)
               * (1f + difficulty) / ease;
    }

    /// <summary>
    /// How long falling asleep would take right now, and what is keeping you up
    /// (or null).
    /// </summary>
    public static float EstimateMinutes(out string keptUpBy)
    {
        keptUpBy = null;
        SessionData session = SessionData.Instance;
        Player player = Player.Instance;
        if (session == null || player == null) return float.NaN;

        // Enough caffeine keeps you awake outright, so the estimate says so
        // rather than quoting a time the night never reaches.
        if (Plugin.Cfg.CaffeineKeepsAwake.Value
            && Substances.Stimulation() >= Substances.CaffeineNoSleepAt())
        { keptUpBy = "My heart's tap dancing."; return float.PositiveInfinity; }

        Scan(player, inBed: SleepNeeds.Sleeping(player));
        List<Reason> reasons = new();
        float hours = Hours(player, session, reasons);

        Reason kept = default;
        foreach (Reason r in reasons)
            if (r.Weight > kept.Weight) kept = r;
        keptUpBy = kept.Line;

        return hours * 60f;
    }

    /// <summary>
    /// A nap outside the bed: energy at the capped quality of the place, the
    /// aches of waking, and the line to say about it.
    /// </summary>
    public static string Napped(float hours, bool woken)
    {
        Player player = Player.Instance;
        if (player == null || SessionData.Instance == null || hours <= 0f || float.IsNaN(hours))
            return null;

        string worst;
        float placeQuality = PlaceQuality(player, out worst);
        float restored = Rest(player, hours, placeQuality);
        Pain.WokeUp(player, hours, woken);

        string line = WakeLine(placeQuality, worst);
        Plugin.Log.LogInfo($"[me] napped {hours * 60f:0} min outside bed{(woken ? ", woken" : "")}: "
                           + $"quality {Mathf.Min(placeQuality, SittingQuality):F2}, "
                           + $"energy +{restored:F2}, \"{line}\"");
        return line;
    }

    /// <summary>
    /// Hours spent dozing outside the bed: energy at the place's quality, and
    /// the worst place remembered for the line on waking.
    /// </summary>
    public static void Dozing(float hours)
    {
        Player player = Player.Instance;
        if (player == null || SessionData.Instance == null || hours <= 0f || float.IsNaN(hours)) return;

        string worst;
        float placeQuality = PlaceQuality(player, out worst);
        // The doze keeps its single worst place; energy adds up across every call until
        // WokeFromDoze clears it.
        if (placeQuality < _dozeQuality) { _dozeQuality = placeQuality; _dozeWorst = worst; }
        _dozeEnergy += Rest(player, hours, placeQuality);
    }

    /// <summary>
    /// Waking from a doze: the aches of waking and the line to say, then the
    /// doze's account is cleared.
    /// </summary>
    public static string WokeFromDoze(float totalHours, bool woken)
    {
        Player player = Player.Instance;
        if (player == null || SessionData.Instance == null) return null;

        if (totalHours > 0f && !float.IsNaN(totalHours)) Pain.WokeUp(player, totalHours, woken);
        string line = WakeLine(_dozeQuality, _dozeWorst);

        Plugin.Log.LogInfo($"[me] dozed {totalHours * 60f:0} min outside bed{(woken ? ", woken" : "")}: "
                           + $"quality {Mathf.Min(_dozeQuality, SittingQuality):F2}, "
                           + $"energy +{_dozeEnergy:F2}, \"{line}\"");
        _dozeQuality = 1f; _dozeWorst = null; _dozeEnergy = 0f;
        return line;
    }

    /// <summary>
    /// How good a sleep in the place you are in would be, read with the same
    /// yardstick as a night in bed, without disturbing the night's worst line.
    /// </summary>
    private static float PlaceQuality(Player player, out string worst)
    {
        // The night's worst line and weight are set aside and restored, because SleepQuality
        // writes them; a nap or an estimate must not overwrite what the night in bed will quote on
        // waking.
        float savedWeight = _worstWeight; string savedLine = _worstLine;
        _worstWeight = 0f; _worstLine = null;

        Scan(player, inBed: false);
        float quality = SleepQuality(player);
        worst = _worstLine;

        _worstWeight = savedWeight; _worstLine = savedLine;
        return quality;
    }

    /// <summary>
    /// Energy for sleeping outside a bed, at no better than SittingQuality.
    /// </summary>
    private static float Rest(Player player, float hours, float placeQuality)
    {
        float nightHours = Plugin.Cfg.SleepHoursToRest.Value;
        // With no configured night length a full hour restores a quarter of that quality; e.g. 8 h
        // configured and quality 0.6 for 2 h gives 0.6 / 8 * 2 = 0.15 energy.
        float perHour = nightHours > 0f ? 1f / nightHours : 0.25f;
        // The place's quality is capped at SittingQuality, so even a perfect spot rests at most
        // 0.6 of a bed's rate.
        float restored = Mathf.Min(placeQuality, SittingQuality) * perHour * hours;
        player.AddEnergy(restored);
        Pain.Napped(hours);
        return restored;
    }

    private static string WakeLine(float placeQuality, string worst)
    {
        // The place's own complaint is quoted only when it pulled quality below the sitting cap;
        // otherwise the generic neck line.
        return placeQuality < SittingQuality && worst != null ? worst : "My neck's killing me.";
    }

    /// <summary>
    /// Everything that is keeping you awake tonight, and how much each of them
    /// does.
    /// </summary>
    private static float Difficulty(Player player, SessionData session, List<Reason> reasons)
    {
        // Wide awake: the more rested, the longer it takes.
        if (player.energy > RestedAbove)
        {
            // k runs 0 at RestedAbove to 1 at full energy; energy 0.8 gives (0.8 - 0.6) / 0.4 =
            // 0.5, weight 3.
            float k = (player.energy - RestedAbove) / (1f - RestedAbove);
            AddReason(6f * k, "Wide awake. Great.", "Stared at the ceiling for hours.");
        }

        float caffeine = CaffeineWeight();
        if (caffeine > 0f) AddReason(caffeine, "My heart's tap dancing.", "That last coffee was a mistake.");

        // A relieved hurt does not keep you up.
        if (!Remedies.Relieved("Headache") && player.headache > 0.1f)
            AddReason(2f * Mathf.Clamp01(player.headache),
                "Feels like someone's drilling behind my eyes.", "Spent half the night counting the throbs.");
        if (!Remedies.Relieved("Leg")
            && (Ankle.SprainedUntil > 0f || player.brokenLeg > 0f))
            AddReason(1.5f, "Every time I turn over, the leg reminds me.", "My leg and I had a long night.");

        if (Starvation.IsStarving) AddReason(2f, "My stomach won't shut up.", "Dreamt about pancakes all night.");
        else if (player.nourishment < 0.2f) AddReason(1f, "My stomach won't shut up.", "Dreamt about pancakes all night.");

        if (Starvation.IsParched) AddReason(2f, "Tongue like sandpaper.", "Woke up with a mouth like a desert.");
        else if (player.hydration < 0.2f) AddReason(1f, "Tongue like sandpaper.", "Woke up with a mouth like a desert.");

        AddReason(2f * Illness.Coldness(player), "Can't feel my toes.", "Spent the night shivering.");
        if (player.wet > 0.3f) AddReason(1f, "Like sleeping in a puddle.", "Slept like a drowned rat.");

        // Withdrawal keeps you up.
        foreach (Substance s in Addiction.Tracked)
        {
            if (s == Substance.Caffeine) continue;
            float w = Addiction.Withdrawal(s);
            // Withdrawal weighs 3, a craving 1, less than that nothing; caffeine is counted once,
            // through CaffeineWeight.
            float weight = w >= Plugin.Cfg.WithdrawalAt.Value ? 3f : w >= Plugin.Cfg.CravingAt.Value ? 1f : 0f;
            AddReason(weight, s switch
            {
                Substance.Nicotine => "I'd kill for a cigarette. Figure of speech.",
                Substance.Alcohol => "One drink. Just to take the edge off.",
                Substance.Codeine => "My bones itch.",
                Substance.SleepingPills => "Where did I put those pills...",
                _ => "Can't sleep.",
            });
        }

        // Bright and blue.
        if (_light > 0f) AddReason(1.5f * _light, "Bright as an interrogation room in here.", "Lay there under a spotlight like a suspect.");
        if (_screen > 0f) AddReason(1f * _screen, "The cruncher's staring at me.", "That cruncher hummed all night.");

        // Noise: a TV or music, unless that is what helps you under.
        if (_tv > 0f && !Sleeper.TvHelps)
            AddReason(2f * _tv, "That TV won't shut up.", "Dreamt in commercials.");
        if (_music && !Sleeper.MusicHelps) AddReason(2f, "Not exactly a lullaby.", "That tune went round my head for hours.");

        // The wrong hour.
        if (Sleeper.HourFit(session.decimalClock) < 0f)
        {
            if (Sleeper.Chronotype == Chronotype.Evening) AddReason(2f, "It's barely dark.", "Stared at the ceiling for hours.");
            else AddReason(2f, "The sun's up. So am I.", "Sleeping through the day never works for me.");
        }

        float total = 0f;
        foreach (Reason r in reasons) total += r.Weight;
        return total;

        // Zero and negative weights are dropped so they never win as the reason given.
        void AddReason(float w, string line, string after = "Stared at the ceiling for hours.")
        {
            if (w > 0f) reasons.Add(new Reason(w, line, after));
        }
    }

    /// <summary>
    /// How much the caffeine in you keeps you up: a little below the active
    /// level, 4 to 8 from there up to the no-sleep level.
    /// </summary>
    private static float CaffeineWeight()
    {
        float stimulation = Substances.Stimulation();
        float caffeine = Substances.ActiveAt(Substance.Caffeine);
        if (caffeine <= 0f) return 0f;
        // Below the active level the weight rises linearly from 0 to 2, then jumps to 4 at the
        // active level and climbs to 8 at the no-sleep level.
        if (stimulation < caffeine) return 2f * stimulation / caffeine;

        // The top is kept at least 0.01 above the active level so the division never hits zero.
        float top = Mathf.Max(caffeine + 0.01f, Substances.CaffeineNoSleepAt());
        return 4f + 4f * Mathf.Clamp01((stimulation - caffeine) / (top - caffeine));
    }

    /// <summary>
    /// What helps you under: being tired, being drunk, a sleeping pill, a
    /// familiar sound and the right hour.
    /// </summary>
    private static float Ease(Player player, SessionData session)
    {
        // The more tired, the easier.
        float ease = 1f + 2f * (1f - Mathf.Clamp01(player.energy));
        ease *= 1f + 2f * Mathf.Clamp01(player.drunk);

        // A sleeping pill in you puts you out quickly.
        float active = Substances.ActiveAt(Substance.SleepingPills);
        // The pill's effect is capped at twice its active level, so it multiplies ease by at most
        // 11.
        if (active > 0f) ease *= 1f + 5f * Mathf.Clamp(Substances.Level(Substance.SleepingPills) / active, 0f, 2f);

        // A familiar sound helps you under.
        if (_tv > 0f && Sleeper.TvHelps) ease *= 1f + 0.5f * _tv;
        if (_music && Sleeper.MusicHelps) ease *= 1.5f;

        // The right hour.
        if (Sleeper.HourFit(session.decimalClock) > 0f) ease *= 1.5f;

        return ease;
    }

    /// <summary>
    /// How well you slept, 0.3 (hardly at all) to 1.0 (as the game would have
    /// given it): what is clouding your head, what hurts, and what is going on
    /// in the room.
    /// </summary>
    private static float SleepQuality(Player player)
    {
        float bad = 0f;

        void Spoil(float w, string line)
        {
            if (w <= 0f) return;
            bad += w;
            // The single largest spoiler is remembered across the whole night, not just this tick,
            // for the wake-up line.
            if (w > _worstWeight) { _worstWeight = w; _worstLine = line; }
        }

        Spoil(Mathf.Clamp01(player.drunk), "Slept like the dead. Didn't rest like it.");

        float stimulation = Substances.Stimulation();
        float caffeine = Substances.ActiveAt(Substance.Caffeine);
        // With an active level of zero this runs on any stimulation, spoiling by at least
        // MinQuality.
        if (stimulation >= caffeine)
        {
            float top = Mathf.Max(0.01f, Substances.CaffeineNoSleepAt() - caffeine);
            Spoil(MinQuality + MinQuality * Mathf.Clamp01((stimulation - caffeine) / top),
                "That last coffee was a mistake.");
        }

        if (!Remedies.Relieved("Headache"))
            Spoil(0.5f * Mathf.Clamp01(player.headache), "That headache woke me every hour.");
        if (!Remedies.Relieved("Leg")
            && (Ankle.SprainedUntil > 0f || player.brokenLeg > 0f))
            Spoil(0.5f, "The leg kept waking me.");
        Spoil(Illness.Coldness(player), "Teeth chattering all night.");

        if (_tv > 0f && !Sleeper.TvHelps) Spoil(0.5f * _tv, "That TV talked all night.");
        if (_music && !Sleeper.MusicHelps) Spoil(0.5f, "Same song, all night long.");
        if (_light > 0f) Spoil(0.3f * _light, "Woke up under a spotlight.");
        if (_screen > 0f) Spoil(0.2f * _screen, "Woke up to the cruncher humming.");

        foreach (Substance s in Addiction.Tracked)
            if (s != Substance.Caffeine && Addiction.Withdrawal(s) >= Plugin.Cfg.WithdrawalAt.Value)
                Spoil(0.5f, "Barely slept a wink.");

        // Spoilers add into one divisor: a total of 1 halves quality to 0.5; anything from about
        // 2.33 up hits the 0.3 floor.
        return Mathf.Max(MinQuality, 1f / (1f + bad));
    }

    /// <summary>
    /// What helped you fall asleep tonight, if it is worth passing on.
    /// </summary>
    private static string Hint(SessionData session)
    {
        // Hints are checked in order, so a helpful TV hides the music and the hour.
        if (_tv >= 0.5f && Sleeper.TvHelps) return "Nothing puts me out like the TV droning.";
        if (_music && Sleeper.MusicHelps) return "Music did the trick.";
        if (Sleeper.HourFit(session.decimalClock) > 0f)
            return Sleeper.Chronotype != Chronotype.Evening
                ? "Early to bed, early to rise."
                : "Slept like a log. Nights are mine.";
        return null;
    }

    // --- the room -------------------------------------------------------

    /// <summary>What kind of thing an interactable preset is, by what its SFX does.</summary>
    private enum Noisy { None, Tv, Music }

    private static readonly Dictionary<string, Noisy> _noise = new();

    /// <summary>
    /// What an interactable preset is, read from its switch SFX: a music player
    /// is music, a broadcast is the TV. The answer is cached by preset name.
    /// </summary>
    private static Noisy Noise(InteractablePreset preset)
    {
        string name = preset.presetName ?? preset.name;
        if (_noise.TryGetValue(name, out Noisy known)) return known;

        Noisy kind = Noisy.None;
        if (preset.switchSFX != null)
            foreach (InteractablePreset.IfSwitchStateSFX sw in preset.switchSFX)
            {
                if (sw == null) continue;
                if (sw.isMusicPlayer) kind = Noisy.Music;
                else if (sw.isBroadcast && kind == Noisy.None) kind = Noisy.Tv;
            }

        // Cached by name on first sight, including None, so a preset is classified once for the
        // session.
        _noise[name] = kind;
        if (kind != Noisy.None) Plugin.Log.LogInfo($"[me] {name} makes noise: {kind}");
        return kind;
    }

    /// <summary>
    /// What is on in the room you are in, and how near: the main light, lamps,
    /// computer screens, a TV and music. Read at most every ScanSeconds.
    /// </summary>
    private static void Scan(Player player, bool inBed)
    {
        if (Time.realtimeSinceStartup - _scannedAt < ScanSeconds) return;
        _scannedAt = Time.realtimeSinceStartup;

        // Readings are cleared before the room check, so with no current room the light, screen,
        // TV and music all count as off rather than keeping the previous room's values.
        _screen = _tv = _light = 0f;
        _music = false;
        bool main = false;
        float lamp = 0f;

        NewRoom room = player.currentRoom;
        if (room == null) return;

        Vector3 here = player.transform.position;
        float Near(Interactable thing, float far) =>
            Mathf.Clamp01((far - Vector3.Distance(here, thing.wPos)) / (far - NearMetres));

        try
        {
            main = room.mainLightStatus;
            _music = room.musicPlaying;

            if (room.secondaryLights != null)
                foreach (Interactable il in room.secondaryLights)
                    if (il != null && il.sw0) lamp = Mathf.Max(lamp, Near(il, LampFar));
            // A lit main light outweighs any lamp; lamps count only by the nearest one that is
            // switched on.
            _light = main ? 1f : lamp;

            foreach (NewNode node in room.nodes)
                if (node?.interactables != null)
                    foreach (Interactable io in node.interactables)
                    {
                        if (io?.preset == null || !io.sw0) continue;
                        if (io.preset.isComputer) _screen = Mathf.Max(_screen, Near(io, ScreenFar));

                        Noisy noise = Noise(io.preset);
                        if (noise == Noisy.Music) _music = true;
                        else if (noise == Noisy.Tv) _tv = Mathf.Max(_tv, 0.5f + 0.5f * Near(io, TvFar));
                    }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"[me] could not look around the room: {ex.Message}");
        }

        string now = string.Join(", ",
            new[]
            {
                main ? "main light" : null,
                lamp > 0f ? $"lamp {lamp:F2}" : null,
                _screen > 0f ? $"cruncher {_screen:F2}" : null,
                _tv > 0f ? $"TV {_tv:F2}" : null,
                _music ? "music" : null,
            }.Where(x => x != null));
        // Logged only when the room's state string changes, and only from a bed, so naps and
        // estimates do not churn the log.
        if (inBed && now != _seen)
        {
            _seen = now;
            Plugin.Log.LogInfo($"[me] in the bedroom ({room.name}): "
                               + $"{(now.Length > 0 ? now : "dark and quiet")}");
        }
    }

    /// <summary>
    /// Creates the Restless status once the game's statuses are loaded.
    /// </summary>
    private static bool Create()
    {
        Dictionary<string, StatusPreset> presets = OwnStatus.GameStatuses();
        // Returning false leaves Tick to try again next time until the game's statuses are loaded.
        if (presets == null) return false;

        Restless.Create(presets);

        return true;
    }


    // --- the game's own sleeping ------------------------------------------

    /// <summary>
    /// While sleeping, energy comes back only once you are asleep, and then at
    /// the night's quality.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AddEnergy))]
    public static class RestOnlyAsleep
    {
        [HarmonyPrefix]
        public static bool Prefix(Player __instance, ref float addVal)
        {
            if (addVal <= 0f || !SleepNeeds.Sleeping(__instance)) return true;
            // While in bed but not yet asleep the game's energy gain is dropped entirely; drains,
            // being non-positive, always pass.
            if (!Asleep) return false;

            addVal *= Quality;
            return true;
        }
    }

    /// <summary>
    /// While sleeping, the player gets well rested only from a deep enough sleep.
    /// </summary>
    [HarmonyPatch(typeof(Human), nameof(Human.AddWellRested))]
    public static class WellRestedOnlyDeep
    {
        [HarmonyPrefix]
        public static bool Prefix(Human __instance, float addVal)
        {
            if (addVal <= 0f || !__instance.isPlayer) return true;
            Player player = Player.Instance;
            if (player == null || !SleepNeeds.Sleeping(player)) return true;

            // Being well rested is blocked while awake in bed or after a night worse than 0.7.
            return Asleep && Quality >= DeepSleep;
        }
    }

    /// <summary>
    /// Every status check refreshes the Restless status first.
    /// </summary>
    [HarmonyPatch(typeof(StatusController), nameof(StatusController.ForceStatusCheck), new System.Type[] { typeof(bool) })]
    public static class StatusCheck
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            // An error is logged and swallowed so the game's own status check still runs.
            try { Restless.Sync(); }
            catch (System.Exception ex) { Plugin.Log.LogError($"[me] restless sync failed: {ex}"); }
        }
    }
}
