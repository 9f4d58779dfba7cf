/*
 * Drives the mod from one Unity component: each frame, Update first checks the configured hotkeys.
 * Each key fires a survey, a debug bump, the overlay toggle or the money quick-menu entry. Update
 * then calls every effect's per-frame step in a fixed order, and OnGUI hands drawing to the
 * overlay.
 */
using CreatureDiscomforts.Model;
using CreatureDiscomforts.Survey;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

public class Heartbeat(IntPtr pointer) : MonoBehaviour(pointer)
{
    [Il2CppInterop.Runtime.Attributes.HideFromIl2CppAttribute]
    private static bool Pressed(BepInEx.Configuration.ConfigEntry<KeyCode> key)
    {
        // A key set to KeyCode.None counts as unbound, and GetKeyDown is true only on the frame
        // the key goes down, so holding it fires once.
        return key.Value != KeyCode.None && Input.GetKeyDown(key.Value);
    }

    private void Update()
    {
        if (Pressed(Plugin.Cfg.SurveyKey)) { Plugin.Log.LogInfo("[hotkey] self survey"); SelfSurvey.Run(); }
        if (Pressed(Plugin.Cfg.ShopKey)) { Plugin.Log.LogInfo("[hotkey] shop survey"); ShopSurvey.Run(); }
        if (Pressed(Plugin.Cfg.IllnessKey)) Illness.DebugBump();
        if (Pressed(Plugin.Cfg.AddictionKey)) Addiction.DebugBump();
        if (Pressed(Plugin.Cfg.OverlayKey)) NeedsOverlay.Toggle();
        if (Pressed(Plugin.Cfg.MoneyKey)) System.Linq.Enumerable.First(QuickMenuHook.Entries(), e => e.Id == "cd.money").Action();
        // From here every step runs each frame, pressed or not, and this order decides which
        // effect sees another's changes within the same frame.
        Doctor.PlaceInMenus();
        NeedsOverlay.Tick();
        Thirst.Apply();
        Shelf.Apply();
        Stomach.Tick();
        SelfProbe.Tick();
        FallingAsleep.Tick();
        SleepNeeds.Tick();
        Pain.Tick();
        Running.Tick();
        Ankle.Tick();
        PhoneWakes.Tick();
        Booze.Tick();
        Substances.Tick();
        // right after Substances, so it reads this tick's levels
        Overdose.Tick();
        Withdrawal.Tick();
        SmokingHunger.Tick();
        Mixing.Tick();
        Illness.Tick();
        // last: everything else has had its say this frame
        Voice.Tick();
    }

    private void OnGUI() => NeedsOverlay.Draw();
}
