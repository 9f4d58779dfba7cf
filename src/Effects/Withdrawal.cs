/*
 * Drives craving, withdrawal and delirium tremens for a fixed table of substances. Each tick
 * derives a stage for each substance from Addiction.Withdrawal, turns the matching own status on
 * and the others off, and has the player say a line when things get worse. Then, for the game
 * hours since the last tick, per-hour effects are summed into static accumulators and handed to
 * the player once they reach a minimum portion. A prefix on StatusController.ForceStatusCheck
 * syncs every own status before each game status check. Statuses are created lazily, once the
 * game's status table is available.
 */
using System;
using System.Collections.Generic;
using CreatureDiscomforts.Model;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Coffee, tobacco, alcohol, codeine and the sleeping pills. Each has a craving and a
/// withdrawal, as statuses, ours; alcohol also has delirium tremens.
///
/// Which stage applies is decided by how close the habit is to empty now
/// (Addiction.Withdrawal), with a little hysteresis, and whether the worst stage comes
/// by how strong the habit is (Addiction.Habit).
/// </summary>
public static class Withdrawal
{
    /// <summary>
    /// One table row. Stage is 0 for none, 1 for craving, 2 for withdrawal and 3 for the worst
    /// stage, which is reachable only when Worst is set.
    /// </summary>
    sealed class Addict
    {
        public readonly Substance Substance;
        public readonly OwnStatus Craving;
        public readonly OwnStatus Withdrawal;
        public readonly OwnStatus Worst;
        public readonly string CravingLine;
        public readonly string WithdrawalLine;
        public int Stage;

        public Addict(Substance substance, OwnStatus craving, OwnStatus withdrawal, OwnStatus worst, string cravingLine, string withdrawalLine)
        {
            Substance = substance;
            Craving = craving;
            Withdrawal = withdrawal;
            Worst = worst;
            CravingLine = cravingLine;
            WithdrawalLine = withdrawalLine;
        }

        /// <summary>
        /// Worst is left out when null, so only alcohol has three statuses.
        /// </summary>
        public OwnStatus[] Statuses =>
            Worst != null ? new[] { Craving, Withdrawal, Worst } : new[] { Craving, Withdrawal };
    }

    /// <summary>
    /// Once a stage is reached, it holds until withdrawal falls this far below its threshold. For
    /// example, with WithdrawalAt 0.6, a player in withdrawal stays there at 0.57 and only drops to
    /// a lower stage below 0.55.
    /// </summary>
    const float Hysteresis = 0.05f;

    /// <summary>Habit above which alcohol withdrawal turns into delirium tremens.</summary>
    const float DangerousAbove = 0.7f;

    /// <summary>Of maximum health.</summary>
    const float TremensDamagePerHour = 0.05f;

    /// <summary>
    /// The source passed to every status this class creates.
    /// </summary>
    const string Source = "StarchAddiction";

    static readonly Addict[] All = {
        new(
            Substance.Caffeine,
            new OwnStatus("CoffeeCraving", "Coffee Craving",
                "You're used to your coffee and haven't had one in a while. You tire a little faster. Left alone, it gets worse before it gets better.",
                Source, Plain),
            new OwnStatus("CaffeineWithdrawal", "Caffeine Withdrawal",
                "Your body wants its caffeine. A pounding headache, and you tire faster. A coffee fixes it; a few days without and the habit fades.",
                Source, Plain),
            null,
            "I need a coffee.",
            "My head is pounding. I need coffee."),
        new(
            Substance.Nicotine,
            new OwnStatus("NicotineCraving", "Nicotine Craving",
                "You could really use a smoke. It's harder to stay focused.",
                Source, Plain),
            new OwnStatus("NicotineWithdrawal", "Nicotine Withdrawal",
                "You can't think straight without a cigarette, and everything gets on your nerves. Focus slips away fast. A smoke fixes it; a few days without and the habit fades.",
                Source, Plain),
            null,
            "I could really use a smoke.",
            "I can't think straight without a cigarette."),
        new(
            Substance.Alcohol,
            new OwnStatus("AlcoholCraving", "Alcohol Craving",
                "It's been a while since your last drink, and you're restless for one.",
                Source, Plain),
            new OwnStatus("AlcoholWithdrawal", "Alcohol Withdrawal",
                "Your body has got used to drink. You shake, sweat and feel sick. A drink stops it; a few dry days and the habit fades.",
                Source, Shaking(1f)),
            new OwnStatus("DeliriumTremens", "Delirium Tremens",
                "Heavy drinking for too long, then nothing. You shake badly, sweat, feel sick, health recovery is inactive and you are slowly losing health. A drink stops it; so does a doctor.",
                Source, p => { Shaking(1.5f)(p); p.stopsRecovery = true; }),
            "I need a drink.",
            "The shakes again. I need a drink."),
        new(
            Substance.Codeine,
            new OwnStatus("CodeineCraving", "Codeine Craving",
                "You've been taking a lot of painkillers. Without them, everything aches a little.",
                Source, Plain),
            new OwnStatus("CodeineWithdrawal", "Codeine Withdrawal",
                "Your body wants its painkillers. The headache comes back worse, you shake, sweat, yawn and feel sick. Another pill stops it, for a while.",
                Source, Shaking(.5f)),
            null,
            "I could take one of those pills.",
            "Everything aches. I need those pills."),
        new(
            Substance.SleepingPills,
            new OwnStatus("SleepingPillCraving", "Sleeping Pill Craving",
                "You're used to a pill at night. Falling asleep without one is harder.",
                Source, Plain),
            new OwnStatus("SleepingPillWithdrawal", "Sleeping Pill Withdrawal",
                "Your body has forgotten how to sleep on its own. You barely fall asleep, sleep badly, and you're jumpy and sweaty. A pill fixes it; a few days without and the habit fades.",
                Source, Shaking(.5f)),
            null,
            "I'd sleep better with a pill.",
            "I can't sleep without my pills."),
    };

    /// <summary>Smallest amount that is handed to the game at once.</summary>
    const float Portion = 0.01f;

    static void Plain(StatusPreset p) => p.enableProgressBar = false;

    /// <summary>
    /// Returns a setup that also gives the status the given fraction of the game's Cold
    /// shiverVision, read when the setup runs. If Cold is not found, the setup only turns off the
    /// progress bar.
    /// </summary>
    static Action<StatusPreset> Shaking(float share) => p =>
    {
        Plain(p);
        // A share of the game's own Cold shiver.
        var gameStatuses = OwnStatus.GameStatuses();
        var cold = gameStatuses?.GetValueOrDefault("Cold");
        if (cold != null) p.shiverVision = cold.shiverVision * share;
    };

    /// <summary>Game hours since the last tick; jumps back or of more than an hour count as nothing.</summary>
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
        // The first tick after a reset or a missing player gives zero, so no effects pile up
        // across a load.
        float dt = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        if (dt < 0f || dt > 1f) dt = 0f;

        bool restaged = false;
        // Stages are updated even when dt is zero, so statuses follow the habit right away; the |=
        // keeps every Restage call running.
        foreach (var a in All) restaged |= Restage(a);
        if (restaged) StatusController.Instance?.ForceStatusCheck();

        // No effects while the player is dead or knocked out, but stages still change.
        if (dt <= 0f || player.isDead || player.playerKOInProgress) return;

        foreach (var a in All) Hurt(player, a, dt);

        Flush(player);
    }

    static bool Restage(Addict a)
    {
        var cfg = Plugin.Cfg;
        float withdrawal = Addiction.Withdrawal(a.Substance);
        float cravingAt = cfg.CravingAt.Value;
        float withdrawalAt = cfg.WithdrawalAt.Value;

        // Stage 2 applies when withdrawal reaches WithdrawalAt, else stage 1 at CravingAt, else 0.
        // Each threshold is lowered by Hysteresis once the current stage is at least that high.
        int want = withdrawal >= withdrawalAt - (a.Stage >= 2 ? Hysteresis : 0) ? 2
                 : withdrawal >= cravingAt - (a.Stage >= 1 ? Hysteresis : 0) ? 1
                 : 0;

        // Having enough of it in you now keeps all of it away.
        if (Substances.Level(a.Substance) >= Addiction.CravingAt(a.Substance)) want = 0;

        // Only a substance with a Worst status escalates from 2 to 3, and only with the dangerous
        // option on and habit at 0.7 or more. The habit test has no hysteresis.
        if (want == 2 && a.Worst != null
            && cfg.AlcoholWithdrawalDangerous.Value
            && Addiction.Habit(a.Substance) >= DangerousAbove)
            want = 3;

        // An unchanged stage touches no status and says nothing.
        if (want == a.Stage) return false;

        int was = a.Stage;
        a.Stage = want;

        string why = $"at withdrawal {withdrawal:F2}, habit {Addiction.Habit(a.Substance):F2}";
        // The single | makes every Set run; at most one status of the addict ends up on.
        bool changed = a.Craving.Set(want == 1, why) | a.Withdrawal.Set(want == 2, why);
        if (a.Worst != null) changed |= a.Worst.Set(want == 3, why);

        // The craving line plays only on the step from 0 to 1. The withdrawal line plays on rising
        // into 2 or 3 from below 2, not on the step from 2 to 3 and not when easing.
        if (want == 1 && was == 0) Voice.Say(a.CravingLine);
        else if (want >= 2 && was <= 1) Voice.Say(a.WithdrawalLine);
        // True only when a Set reports a change, which triggers the status check in Tick.
        return changed;
    }

    static void Hurt(Player player, Addict a, float dt)
    {
        if (a.Stage == 0) return;

        // Stage 3 counts as full; only alcohol's values differ for it.
        bool full = a.Stage >= 2;
        float tired = 0, headache = 0, alert = 0, nausea = 0, messy = 0;

        switch (a.Substance)
        {
            case Substance.Caffeine:
                tired = full ? 0.6f : 0.25f;
                if (full) headache = 1f;
                break;
            case Substance.Nicotine:
                alert = full ? 0.8f : 0.3f;
                break;
            case Substance.Alcohol:
                if (!full) alert = 0.2f;
                else
                {
                    nausea = a.Stage == 3 ? 0.6f : 0.4f;
                    messy = a.Stage == 3 ? 0.2f : 0.15f;
                    if (a.Stage == 3)
                        _damage += TremensDamagePerHour * player.maximumHealth * dt;
                }
                break;
            case Substance.Codeine:
                if (!full) headache = 0.7f;
                else
                {
                    // The full codeine headache grows with habit: habit 0.5 gives 1.2 per hour.
                    headache = 0.8f + 0.8f * Addiction.Habit(Substance.Codeine);
                    tired = 0.5f;
                    nausea = 0.3f;
                    messy = 0.1f;
                }
                break;
            case Substance.SleepingPills:
                if (full)
                {
                    headache = 0.4f;
                    messy = 0.1f;
                }
                break;
        }

        var g = GameplayControls.Instance;
        // Extra energy loss is a multiple of the game's tiredness rate. For example, caffeine
        // withdrawal at 0.6, a rate of 0.1 and 0.05 hours adds 0.003.
        if (tired > 0 && g != null) _energy += tired * g.playerTirednessRate * dt;
        // Headache is not accumulated while a remedy relieves it.
        if (headache > 0 && !Remedies.Relieved("Headache")) _headache += headache * dt;
        _alertness += alert * dt;
        _hygiene += messy * dt;

        // Nausea goes straight to Mixing.Nausea each tick rather than through an accumulator.
        if (nausea > 0) Mixing.Nausea(player, nausea * dt);
    }

    static void Flush(Player player)
    {
        // Each accumulator is applied and zeroed only once it reaches Portion, or 0.02 for
        // headache, so tiny per-tick amounts are not sent one by one.
        if (_energy >= Portion)
        {
            player.AddEnergy(-_energy);
            _energy = 0f;
        }
        if (_headache >= 0.02f)
        {
            player.AddHeadache(_headache);
            _headache = 0f;
        }
        if (_alertness >= Portion)
        {
            // Alertness loss is capped at the current alertness.
            player.AddAlertness(-Mathf.Min(_alertness, player.alertness));
            _alertness = 0f;
        }
        if (_hygiene >= Portion)
        {
            player.AddHygiene(-_hygiene);
            _hygiene = 0f;
        }
        if (_damage >= Portion)
        {
            // Damage never takes health below HealthFloor, a fraction of maximum health clamped to
            // 0..1. For example, with 100 maximum health, a floor of 0.2, health at 20.3 and 0.5
            // pending, 0.3 is applied. The pending amount is dropped even when none of it can be
            // applied.
            float floor = Mathf.Clamp01(Plugin.Cfg.HealthFloor.Value) * player.maximumHealth;
            float damage = Mathf.Min(_damage, player.currentHealth - floor);
            _damage = 0f;
            if (damage > 0f) player.AddHealth(-damage, false, false);
        }
    }

    /// <summary>
    /// Effects summed across ticks until Flush hands them over.
    /// </summary>
    static float _headache, _energy, _alertness, _hygiene, _damage;
    static bool _created;

    /// <summary>
    /// Returns false while the game's status table is missing, so Tick retries on each tick until
    /// it succeeds.
    /// </summary>
    static bool Create()
    {
        var gameStatuses = OwnStatus.GameStatuses();
        if (gameStatuses == null) return false;

        foreach (var a in All)
            foreach (var s in a.Statuses)
                s.Create(gameStatuses);
        return true;
    }

    /// <summary>
    /// Clears the time and the accumulators but leaves stages and created statuses as they are.
    /// </summary>
    public static void Reset()
    {
        _lastGameTime = float.NaN;
        _headache = _energy = _alertness = _hygiene = _damage = 0f;
    }

    static float _lastGameTime = float.NaN;

    /// <summary>
    /// Runs before every ForceStatusCheck(bool), including the one Tick triggers. Errors are
    /// logged, so the game's own check still runs.
    /// </summary>
    [HarmonyPatch(typeof(StatusController), "ForceStatusCheck", new[] { typeof(bool) })]
    public static class StatusCheck
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            try
            {
                foreach (var a in All)
                    foreach (var s in a.Statuses)
                        s.Sync();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[me] withdrawal sync failed: {ex}");
            }
        }
    }
}
