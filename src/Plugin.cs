/*
 * Bootstraps the plugin when BepInEx loads it: publishes the logger and settings statically,
 * applies this assembly's Harmony patches, creates a persistent hidden object carrying Heartbeat,
 * then runs the illness, doctor and quick-menu installers.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using SOD.Common;

namespace CreatureDiscomforts;

[BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
[BepInDependency("Venomaus.SOD.Common", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("Venomaus.SOD.QoL", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BasePlugin
{
    public static BepInEx.Logging.ManualLogSource Log { get; private set; } = null!;
    public static Settings Cfg { get; private set; } = null!;

    private HarmonyLib.Harmony? _harmony;

    public override void Load()
    {
        // Assigned first so Log and Cfg are set before any patch or installer below runs.
        Log = base.Log;
        Cfg = new Settings(base.Config);
        _harmony = new HarmonyLib.Harmony(PluginInfo.Guid);
        _harmony.PatchAll();
        InstallHotkeys();
        Model.Illness.Install();
        Effects.Doctor.Install();
        QuickMenuHook.Install();
        Log.LogInfo($"{PluginInfo.Name} {PluginInfo.Version} loaded.");
    }

    private static void InstallHotkeys()
    {
        // Il2Cpp must know the managed type before AddComponent can attach it.
        ClassInjector.RegisterTypeInIl2Cpp<Effects.Heartbeat>();
        var go = new GameObject(PluginInfo.Name + "Hotkeys");
        // Keeps the holder alive across scene loads.
        UnityEngine.Object.DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        go.AddComponent<Effects.Heartbeat>();
    }
}
