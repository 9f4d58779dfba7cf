/*
 * Loads the plugin under BepInEx for an IL2CPP Unity game: it exposes the logger and settings
 * through static properties, applies the assembly's Harmony patches, and creates a persistent
 * hidden object carrying the Heartbeat component before installing Illness.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace CreatureDiscomforts
{
    /// <summary>
    /// The hard dependency stops loading without that plugin; the soft one only orders loading
    /// after it when present.
    /// </summary>
    [BepInPlugin("melvaro.creaturediscomforts", "Creature Discomforts", "1.3.0")]
    [BepInDependency("Venomaus.SOD.Common", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("Venomaus.SOD.QoL", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BasePlugin
    {
        public static ManualLogSource Log { get; private set; }
        public static Settings Cfg { get; private set; }
        Harmony _harmony;

        public override void Load()
        {
            // Log and Cfg are assigned before patching and the installs below, so code reached
            // from them can read both.
            Log = base.Log;
            Cfg = new Settings(Config);

            _harmony = new Harmony("melvaro.creaturediscomforts");
            _harmony.PatchAll();

            InstallHotkeys();

            CreatureDiscomforts.Model.Illness.Install();

            Log.LogInfo($"{"Creature Discomforts"} {"1.3.0"} loaded.");
        }

        static void InstallHotkeys()
        {
            // The managed Heartbeat type must be registered with the IL2CPP runtime before
            // AddComponent can create it.
            ClassInjector.RegisterTypeInIl2Cpp<CreatureDiscomforts.Effects.Heartbeat>();

            var go = new GameObject("Creature DiscomfortsHotkeys");
            // Keeps the object alive across scene loads, and the hide flags keep it out of the
            // hierarchy and unsaved.
            Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<CreatureDiscomforts.Effects.Heartbeat>();
        }
    }
}
