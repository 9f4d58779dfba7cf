/*
 * Writes a debug report to the plug-in log: which of the game's status toggles are on or off, the
 * player's current need values, and each status preset's non-zero effects, followed by
 * IconDump.Run saving the icons. Run stops with a log line when there is no game instance, and
 * again after the toggle lists when there is no player, so the preset list and icon dump need
 * both.
 */
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CreatureDiscomforts.Survey;

    /// <summary>
    /// Logs which statuses the game has enabled, the player's needs and every status preset's effects,
    /// then saves the status icons.
    /// </summary>
    public static class SelfSurvey
    {
        public static void Run()
        {
            var game = Game.Instance;
            if (game == null)
            {
                Plugin.Log.LogWarning("[me] no game instance");
                return;
            }

            // Adds the name to the On list when set and to Off otherwise; the tuple holds On first
            // and Off second, which the two log lines below read as Item1 and Item2.
            void Tally(string name, bool enabled, ref (List<string> On, List<string> Off) l) =>
                (enabled ? l.On : l.Off).Add(name);

            var flags = (new List<string>(), new List<string>());
            Tally("cold", game.coldStatusEnabled, ref flags);
            Tally("smelly", game.smellyStatusEnabled, ref flags);
            Tally("headache", game.headacheStatusEnabled, ref flags);
            Tally("injury", game.injuryStatusEnabled, ref flags);
            Tally("tired", game.tiredStatusEnabled, ref flags);
            Tally("hunger", game.hungerStatusEnabled, ref flags);
            Tally("hydration", game.hydrationStatusEnabled, ref flags);
            Tally("numb", game.numbStatusEnabled, ref flags);
            Tally("bleeding", game.bleedingStatusEnabled, ref flags);
            Tally("wet", game.wetStatusEnabled, ref flags);
            Tally("sick", game.sickStatusEnabled, ref flags);
            Tally("drunk", game.drunkStatusEnabled, ref flags);
            Tally("starch addiction", game.starchAddictionEnabled, ref flags);
            Tally("poison", game.poisonStatusEnabled, ref flags);
            Tally("blinded", game.blindedStatusEnabled, ref flags);
            Tally("energized", game.energizedStatusEnabled, ref flags);
            Tally("hydrated", game.hydratedStatusEnabled, ref flags);
            Tally("focused", game.focusedStatusEnabled, ref flags);
            Tally("well rested", game.wellRestedStatusEnabled, ref flags);
            Plugin.Log.LogInfo(
                $"[me] statuses ON  ({flags.Item1.Count}): {string.Join(", ", flags.Item1)}");
            Plugin.Log.LogInfo(
                $"[me] statuses OFF ({flags.Item2.Count}): {string.Join(", ", flags.Item2)}");

            // The player is read only as a Human; a failed cast counts the same as no player.
            var p = Player.Instance?.TryCast<Human>();
            if (p == null)
            {
                Plugin.Log.LogInfo("[me] no player to read");
                return;
            }

            Plugin.Log.LogInfo(
                $"[me] food {p.nourishment:F2}, water {p.hydration:F2}, " +
                $"energy {p.energy:F2}, alert {p.alertness:F2}, " +
                $"hygiene {p.hygiene:F2}, heat {p.heat:F2}");
            Plugin.Log.LogInfo(
                $"[me] sick {p.sick:F2}, wet {p.wet:F2}, drunk {p.drunk:F2}, " +
                $"headache {p.headache:F2}, health {p.currentHealth:F2}");

            StatusEffects();
            IconDump.Run();
        }

        /// <summary>
        /// Logs each status preset's non-zero effects, marking the currently active ones with "*".
        /// </summary>
        private static void StatusEffects()
        {
            // Null when there is no StatusController, in which case no preset gets the active
            // mark.
            var active = StatusController.Instance?.activeStatuses;
            // Presets found in memory, cast from generic objects with failed casts dropped, and
            // sorted by name for a fixed log order.
            foreach (var preset in Resources.FindObjectsOfTypeAll(Il2CppType.Of<StatusPreset>())
                .Select(o => o.TryCast<StatusPreset>())
                .Where(p => p != null)
                .OrderBy(p => p.name))
            {
                var effects = new List<string>();

                // A flag adds only its name, and only when set.
                void Flag(string name, bool on)
                {
                    if (on)
                    {
                        effects.Add(name);
                    }
                }

                // Zero values are left out; the format always shows a sign and at most two
                // decimals, so 0.5 logs as +0.5, -1.25 as -1.25, and a non-zero 0.004 still logs,
                // as +0.
                void Val(string name, float v)
                {
                    if (v != 0f)
                    {
                        effects.Add($"{name} {v:+0.##;-0.##}");
                    }
                }

                Flag("stopsRecovery", preset.stopsRecovery);
                Flag("stopsSprint", preset.stopsSprint);
                Flag("stopsJump", preset.stopsJump);
                Val("recovery", preset.recoveryRatePlusMP);
                Val("maxHealth", preset.maxHealthPlusMP);
                Val("speed", preset.movementSpeedPlusMP);
                Val("tempGain", preset.temperatureGainPlusMP);
                Val("dmgIn", preset.damageIncomingPlusMP);
                Val("dmgOut", preset.damageOutgoingPlusMP);
                Val("drunkControls", preset.drunkControls);
                Val("tripWet", preset.tripChanceWet);
                Val("tripDrunk", preset.tripChanceDrunk);
                Val("drunkVision", preset.drunkVision);
                Val("shiver", preset.shiverVision);
                Val("headacheVision", preset.headacheVision);
                Val("lens", preset.drunkLensDistort);
                Val("headBob", preset.affectHeadBob);
                Val("bloom", preset.bloomIntensityPlusMP);
                Val("blur", preset.motionBlurPlusMP);
                Val("chromatic", preset.chromaticAbberationAmount);
                Val("vignette", preset.vignetteAmount);
                Val("exposure", preset.expsosure);
                Flag("channelMixer", preset.useChannelMixer);
                // Marked only when the active list exists and contains this preset.
                var on = active != null && active.Contains(preset);
                // A preset with no set flag and no non-zero value logs as (nothing).
                var parts = effects.Count == 0 ? "(nothing)" : string.Join(", ", effects);
                // Names are padded to 22 characters to line up the effect column; PadRight does
                // not cut, so a longer name pushes its row's effects right.
                Plugin.Log.LogInfo($"[status] {(on ? "*" : " ")} {preset.name.PadRight(22)} {parts}");
            }
        }
    }
