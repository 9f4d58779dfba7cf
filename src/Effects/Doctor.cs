/*
 * Offers a dialog option to doctors at a hospital ward or a clinic while the player's ankle is
 * sprained and not yet strapped, and choosing it charges a configured fee and straps the ankle.
 * Install builds one option per place with the SOD.Common dialog builder and stores it in Lines.
 * PlaceInMenus later passes those options to two optional dialog mods through reflection, once
 * every option has a preset. IsDialogShown matches the citizen's workplace to the option's place.
 * The ExecuteDialog prefix finds the option by preset name, forces success, runs Treat and writes
 * the reply into DDS block strings.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;

namespace CreatureDiscomforts.Effects
{
    // A conversation option that lets a hospital or clinic doctor strap a sprained ankle,
    // for a fee.
    public class Doctor : SOD.Common.Helpers.DialogObjects.IDialogLogic
    {
        /// <summary>
        /// Builder names and the keys of Lines. Guard finds an option by matching the executed
        /// dialog's preset name against these keys.
        /// </summary>
        public const string Name = "cd_doctor_ankle";
        public const string SyncName = "cd_doctor_ankle_sync";
        /// <summary>
        /// Registered as the option's persistent response text. It is also used as the reply when
        /// Treat throws.
        /// </summary>
        const string Fallback = "Let me see. Hm. Keep off it for a day.";
        /// <summary>
        /// The address preset name that WorksAt checks for a hospital ward.
        /// </summary>
        const string WardPreset = "HospitalWard";

        /// <summary>
        /// None is what WorksAt returns for any other employer. FeeAt gives -1 for it, so no option
        /// is registered for None.
        /// </summary>
        public enum Place
        {
            None,
            Hospital,
            SyncClinic,
        }

        /// <summary>
        /// The workplace whose doctors see this instance's option.
        /// </summary>
        readonly Place _place;

        Doctor(Place place)
        {
            _place = place;
        }

        /// <summary>
        /// Registered options by builder name, shared by PlaceInMenus and Guard. It stays empty
        /// until Install runs, and it leaves out any place whose fee is negative.
        /// </summary>
        static readonly Dictionary<string, SOD.Common.Helpers.DialogObjects.DialogObject> Lines =
            new Dictionary<string, SOD.Common.Helpers.DialogObjects.DialogObject>();

        public static void Install()
        {
            Register(Name, Place.Hospital);
            Register(SyncName, Place.SyncClinic);
        }

        static void Register(string name, Place place)
        {
            // A negative configured fee means that place gets no option. A fee of 0 gives the
            // plain text, and a fee of 50 gives "(50 crows)".
            int fee = FeeAt(place);
            if (fee < 0)
            {
                return;
            }

            var text = fee > 0 ? $"Could you look at my ankle? ({fee} crows)" : "Could you look at my ankle?";
            Lines[name] = SOD.Common.Lib.Dialogs.Builder(name)
                .SetText(text)
                .SetDialogLogic(new Doctor(place))
                .AddResponse(Fallback, persistent: true, triggersCombat: false)
                .ModifyDialogOptions(p => p.ranking = 40)
                .CreateAndRegister();
        }

        // crows asked for strapping the ankle at each kind of place
        public static int FeeAt(Place place) =>
            place == Place.Hospital ? Plugin.Cfg.DoctorFee.Value
            : place == Place.SyncClinic ? Plugin.Cfg.SyncClinicFee.Value
            : -1;

        /// <summary>
        /// Set once placement is attempted, so later calls do nothing.
        /// </summary>
        static bool _placed;

        // Adds the options to the menus of DialogUIRework and Dialog Framework when
        // either is installed. Nothing is placed until every option has its preset.
        public static void PlaceInMenus()
        {
            // Returns without placing while any preset is still null, so this can be called
            // repeatedly until the presets exist.
            if (_placed || Lines.Count == 0 || System.Linq.Enumerable.Any(Lines.Values, l => l.Preset == null))
            {
                return;
            }

            // Set before the reflection calls, so a failed or partial placement is not retried.
            _placed = true;

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            try
            {
                // Matched by assembly simple name. If the mod is absent, ui and add stay null and
                // this block does nothing.
                var ui = System.Linq.Enumerable.FirstOrDefault(assemblies,
                    a => a.GetName().Name == "DialogUIRework")?.GetType("DialogUIRework.TabbedDialogUI");
                // Only a public static AddIDs taking exactly (string, string[]) is accepted.
                var add = ui?.GetMethod("AddIDs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                    null, new[] { typeof(string), typeof(string[]) }, null);
                // Collects the message IDs of the option presets and drops null or empty ones.
                var ids = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Where(
                        System.Linq.Enumerable.Select(Lines.Values, l => l.Preset.msgID),
                        i => !string.IsNullOrEmpty(i)));
                if (add != null && ids.Length > 0)
                {
                    add.Invoke(null, new object[] { "Medical", ids });
                    Plugin.Log.LogInfo("[me] doctor: placed in DialogUIRework's Medical tab");
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[me] doctor: DialogUIRework placement failed: {e.Message}");
            }

            // Uses its own try, so a failure with the first mod does not skip this one.
            try
            {
                var framework = System.Linq.Enumerable.FirstOrDefault(assemblies, a => a.GetName().Name == "DialogFramework");
                var topics = framework?.GetType("DialogFramework.Topics");
                var pins = framework?.GetType("DialogFramework.PinPriority");
                if (topics != null)
                {
                    // This mod receives the option names, not the message IDs that DialogUIRework
                    // gets.
                    topics.GetMethod("Place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                        ?.Invoke(null, new object[] { "money", System.Linq.Enumerable.ToArray(Lines.Keys) });

                    var pin = topics.GetMethod("Pin", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (pin != null && pins != null)
                    {
                        foreach (var n in Lines.Keys)
                        {
                            // The int is converted to the mod's PinPriority enum, because Invoke
                            // needs an argument of that type.
                            pin.Invoke(null, new object[] { n, Enum.ToObject(pins, 1) });
                        }
                    }

                    // Logged whenever the Topics type is found, even if Place or Pin was missing.
                    Plugin.Log.LogInfo("[me] doctor: placed in Dialog Framework (Money and items, pinned)");
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[me] doctor: Dialog Framework placement failed: {e.Message}");
            }
        }

        // Where the citizen's employer is: the hospital ward, a clinic (matched by preset
        // or company name), or neither.
        public static Place WorksAt(Citizen c)
        {
            // A null citizen, job or employer gives None.
            var employer = c?.job?.employer;
            if (employer == null)
            {
                return Place.None;
            }

            // The ward check comes first, so a ward employer whose name contains "Clinic" still
            // counts as Hospital.
            if (employer.address?.addressPreset?.name == WardPreset)
            {
                return Place.Hospital;
            }

            // Pointer compares the underlying game objects rather than their managed wrappers.
            var here = c.currentGameLocation?.thisAsAddress;
            if (here?.addressPreset?.name == WardPreset && employer.address != null &&
                here.Pointer == employer.address.Pointer)
            {
                return Place.Hospital;
            }

            // A case-insensitive match on either string gives SyncClinic. For example, an employer
            // named "north clinic" matches.
            var p = employer.preset?.name ?? "";
            var n = employer.name ?? "";
            return p.Contains("Clinic", StringComparison.OrdinalIgnoreCase) ||
                   n.Contains("Clinic", StringComparison.OrdinalIgnoreCase)
                ? Place.SyncClinic
                : Place.None;
        }

        public bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef)
        {
            try
            {
                // A SprainedUntil of 0 or less means no sprain, which is the same test Treat uses.
                // Any exception hides the option.
                if (!Plugin.Cfg.Sprains.Value || Ankle.SprainedUntil <= 0f || Ankle.Strapped || saysTo == null ||
                    saysTo.isPlayer)
                {
                    return false;
                }

                // Each registered option appears only for doctors at its own place.
                return WorksAt(saysTo) == _place;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[me] doctor option: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Always succeeds. Guard also forces success on the same options.
        /// </summary>
        public DialogController.ForceSuccess ShouldDialogSucceedOverride(
            DialogController instance, EvidenceWitness.DialogOption dialog, Citizen saysTo, NewNode where, Actor saidBy) =>
            DialogController.ForceSuccess.FORCE_SUCCESS;

        /// <summary>
        /// Does nothing here. Treatment happens in Guard, before the game runs the dialog.
        /// </summary>
        public void OnDialogExecute(DialogController instance, Citizen saysTo, Interactable saysToInteractable,
            NewNode where, Actor saidBy, bool success, NewRoom roomRef, SideJob jobRef)
        {
        }

        // Treats the ankle when one of the doctor's options is chosen and puts the
        // doctor's reply into the response text before the game shows it.
        [HarmonyPatch(typeof(DialogController), nameof(DialogController.ExecuteDialog))]
        public static class Guard
        {
            /// <summary>
            /// Runs ahead of other prefixes, so the fee is taken and the reply text is set before
            /// the game builds its response.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPriority(HarmonyLib.Priority.First)]
            public static void Prefix(EvidenceWitness.DialogOption dialog, Interactable saysTo,
                ref DialogController.ForceSuccess forceSuccess)
            {
                try
                {
                    // Any dialog that is not one of these options passes through untouched.
                    var name = dialog?.preset?.name;
                    if (name == null || !Lines.TryGetValue(name, out var doctorLine))
                    {
                        return;
                    }

                    forceSuccess = DialogController.ForceSuccess.FORCE_SUCCESS;
                    string reply;
                    try
                    {
                        // If the actor is not a Citizen, Treat gets null, WorksAt returns None and
                        // the fee becomes 0.
                        reply = Treat(saysTo?.isActor?.TryCast<Citizen>());
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogError($"[me] doctor: {e}");
                        reply = Fallback;
                    }

                    // The reply goes both into the option's own response blocks and into
                    // the blocks of every DDS message its responses refer to.
                    foreach (var r in doctorLine.Responses)
                    {
                        // Overwrites the "dds.blocks" string of each block the builder created for
                        // this option.
                        SOD.Common.Lib.DdsStrings.AddOrUpdate("dds.blocks", r.BlockId, reply);
                    }

                    // If the preset or the game's message table is not available yet, only the
                    // builder's blocks were updated above.
                    var responses = doctorLine.Preset?.responses;
                    var messages = Toolbox.Instance?.allDDSMessages;
                    if (responses == null || messages == null)
                    {
                        return;
                    }

                    // Entries with no message ID, an unknown ID or no blocks are skipped. Every
                    // block of each remaining message gets the same reply.
                    for (int i = 0; i < responses.Count; i++)
                    {
                        var rp = responses[i];
                        if (rp == null || string.IsNullOrEmpty(rp.ddsMessageID) ||
                            !messages.TryGetValue(rp.ddsMessageID, out var msg))
                        {
                            continue;
                        }

                        if (msg?.blocks == null)
                        {
                            continue;
                        }

                        for (int b = 0; b < msg.blocks.Count; b++)
                        {
                            if (!string.IsNullOrEmpty(msg.blocks[b]?.blockID))
                            {
                                SOD.Common.Lib.DdsStrings.AddOrUpdate("dds.blocks", msg.blocks[b].blockID, reply);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"[me] doctor guard: {e.Message}");
                }
            }
        }

        // He takes the fee, then straps the ankle. Turning up short straps nothing and
        // takes nothing, and says what it would cost.
        static string Treat(Citizen doctor)
        {
            // The place comes from the doctor, not from the option, so the fee matches the
            // employer at the time of treatment.
            var place = WorksAt(doctor);
            // FeeAt returns -1 for None, which Math.Max turns into 0.
            int fee = Math.Max(0, FeeAt(place));
            bool sync = place == Place.SyncClinic;
            var gc = GameplayController.Instance;
            // Nothing is charged when no sprain is active.
            if (gc == null || Ankle.SprainedUntil <= 0f)
            {
                return "There's nothing wrong with it, as far as I can see.";
            }

            // Nothing is charged or strapped when money is short. For example, with a fee of 50
            // and 30 crows, the reply only quotes the price.
            if (gc.money < fee)
            {
                Plugin.Log.LogInfo($"[me] doctor: can't afford {fee} (have {gc.money})");
                return sync
                    ? $"We fit neural implants here, not ankles. I could strap it, but it's {fee} crows. " +
                      "The hospital ward does it cheaper. Until then, keep off it, or take a painkiller."
                    : $"It's a sprain. I can strap it properly, but that's {fee} crows. Come back when you have it. " +
                      "Until then, keep off it, or take a painkiller.";
            }

            // Read before DoctorStrapped, so the reply describes the splint as it was before
            // treatment.
            bool redo = Ankle.Splinted;
            // With a fee of 0, AddMoney is skipped.
            if (fee > 0)
            {
                gc.AddMoney(-fee, true, sync ? "sync clinic" : "hospital");
            }

            Ankle.DoctorStrapped();
            Plugin.Log.LogInfo($"[me] doctor {doctor?.GetCitizenName() ?? "?"} strapped the ankle for {fee} ({place})");
            // The reply is an opener chosen by place and splint, then the fixed middle, then
            // WhenHealed's phrase for the hours left.
            return (sync
                ? "Not what we usually do here, but an ankle is simpler than a spine. Sit down."
                : redo ? "Whoever put this splint on meant well. Let me redo it." : "Nothing broken, just a bad sprain. Let me strap it.") +
                " There. You can walk and run on it, " + WhenHealed(Ankle.HoursLeft()) +
                ". If it aches, a painkiller. Don't jump off anything.";
        }

        /// <summary>
        /// For example, 2.5 hours gives "a couple of hours", 12 gives "by tomorrow" and 25 gives "a
        /// day or so".
        /// </summary>
        static string WhenHealed(float hours) =>
            hours < 3 ? "it'll be fine in a couple of hours"
            : hours < 10 ? "it'll be fine by tonight"
            : hours < 20 ? "it'll be fine by tomorrow"
            : "give it a day or so";
    }
}
