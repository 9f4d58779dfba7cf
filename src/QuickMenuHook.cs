using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Unity.IL2CPP;
using CreatureDiscomforts.Effects;
using CreatureDiscomforts.Model;
using CreatureDiscomforts.Survey;
using UnityEngine;

namespace CreatureDiscomforts;

    /// <summary>Debug entries offered through the quick menu.</summary>
    internal static class QuickMenuHook
    {
        /// <summary>The quick-menu plug-in's id, as the loader lists it.</summary>
        private const string QuickMenuPlugin = "Tobrek.QuickMenu";

        /// <summary>Hands every entry to the quick-menu plug-in, when it is loaded.</summary>
        public static void Install()
        {
            if (IL2CPPChainloader.Instance.Plugins.ContainsKey(QuickMenuPlugin)) Register();
        }

        /// <summary>Kept apart, so nothing of the quick menu runs without that plug-in.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Register()
        {
            foreach (var (id, label, action) in Entries()) QuickMenu.Menu.Add(id, label, action);
            Plugin.Log.LogInfo("[me] quick menu: entries added");
        }

        /// <summary>The entry's label, shown only while the quick menu is enabled.</summary>
        private static Func<string> Debug(string label) => () =>
            Plugin.Cfg.QuickMenu.Value ? label : null!;

        /// <summary>
        /// Each entry pairs a stable id with a label callback and an action, so the label can
        /// change with the config while the id stays fixed.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<(string Id,
            Func<string> Label,
            Action Action)> Entries()
        {
            yield return ("cd.survey", Debug("CD: self survey"), SelfSurvey.Run);
            yield return ("cd.overlay", Debug("CD: needs panel"), NeedsOverlay.Toggle);
            yield return ("cd.shop", Debug("CD: shop survey"), ShopSurvey.Run);
            yield return ("cd.cold", Debug("CD: cold +0.2"), Illness.DebugBump);
            yield return ("cd.habits", Debug("CD: habits +0.35"), Addiction.DebugBump);
            // The money action does nothing while no gameplay controller exists, such as outside a
            // loaded game.
            yield return ("cd.money", Debug("CD: +10000 money"), () =>
            {
                if (GameplayController.Instance == null)
                {
                    return;
                }

                // Adds a fixed 10000; the true flag and the "debug" reason are passed straight to
                // the game.
                GameplayController.Instance.AddMoney(10_000, true, "debug");
                Plugin.Log.LogInfo("[hotkey] +10000 money");
            });
        }
    }
