/*
 * Stops the game's own update from changing the player's energy, alertness and well rested, and
 * applies its own tiredness instead, unless the plugin named by QoL is loaded. The prefix on
 * CitizenBehaviour.GameWorldCheck records the three values and the elapsed game time. The postfix
 * writes them back, then adds or drains them once for that span.
 */
using System;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// With SOD.QoL installed, this does nothing: QoL fixes tiredness itself.
///
/// CitizenBehaviour.GameWorldCheck changes the player's energy, alertness and well rested.
/// Every one of those numbers is read before and written back after, which is how QoL
/// does it. Then the drain is re-applied once: sleeping in bed restores energy and, when
/// rested enough, well rested; awake, alertness and energy drain at playerTirednessRate.
/// </summary>
public static class Tiredness
{
    const string QoL = "Venomaus.SOD.QoL";

    static bool? _ours;

    static bool Ours
    {
        get
        {
            if (!_ours.HasValue)
            {
                try
                {
                    _ours = !IL2CPPChainloader.Instance.Plugins.ContainsKey(QoL);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"[me] could not check for SOD.QoL: {ex.Message}");
                    // If the plugin list can't be read, the fix stays off, as if the other plugin
                    // were present.
                    _ours = false;
                }
                Plugin.Log.LogInfo(_ours == true
                    ? "[me] SOD.QoL not loaded: fixing tiredness ourselves"
                    : "[me] SOD.QoL found: it fixes tiredness");
            }
            return _ours == true;
        }
    }

    /// <summary>
    /// The default value has Valid false, which tells the postfix to do nothing.
    /// </summary>
    public readonly struct Before
    {
        public readonly bool Valid;
        public readonly float Energy;
        public readonly float Alertness;
        public readonly float WellRested;
        public readonly float Dt;

        public Before(float energy, float alertness, float wellRested, float dt)
        {
            Valid = true;
            Energy = energy;
            Alertness = alertness;
            WellRested = wellRested;
            Dt = dt;
        }
    }

    [HarmonyPatch(typeof(CitizenBehaviour), "GameWorldCheck")]
    public static class FixTiredness
    {
        [HarmonyPrefix]
        public static void Prefix(CitizenBehaviour __instance, ref Before __state)
        {
            // Cleared first so that every early return leaves Valid false.
            __state = default;
            Player player = Player.Instance;
            SessionData session = SessionData.Instance;
            if (player == null || session == null || !Ours) return;

            // Dt is the game time since this citizen's last world update.
            __state = new Before(player.energy, player.alertness, player.wellRested,
                session.gameTime - __instance.timeOnLastGameWorldUpdate);
        }

        [HarmonyPostfix]
        public static void Postfix(Before __state)
        {
            if (!__state.Valid) return;

            Player player = Player.Instance;
            if (player == null) return;

            try
            {
                // Undo what the game did to these three during GameWorldCheck.
                player.energy = __state.Energy;
                player.alertness = __state.Alertness;
                player.wellRested = __state.WellRested;
                float dt = __state.Dt;

                Interactable locked = InteractionController.Instance?.lockedInInteraction;
                // In bed while passing time, well rested grows by dt/2 only if energy is already
                // 0.8 or more, and then energy grows by dt/4. For example, dt 0.4 at energy 0.85
                // gives +0.2 well rested and +0.1 energy, with no drain and no decay.
                if (player.spendingTimeMode && locked?.preset != null
                    && locked.preset.specialCaseFlag == InteractablePreset.SpecialCase.bed)
                {
                    if (player.energy >= 0.8f) player.AddWellRested(dt / 2f);
                    player.AddEnergy(dt / 4f);
                    return;
                }

                // Awake, alertness and energy each drop by playerTirednessRate times dt. For
                // example, a rate of 0.1 over dt 0.5 takes 0.05 from each.
                if (!StoryPausesNeeds())
                {
                    float rate = GameplayControls.Instance != null ? GameplayControls.Instance.playerTirednessRate : 0f;
                    player.alertness = Mathf.Clamp01(player.alertness - rate * dt);
                    player.StatusCheckEndOfFrame();
                    player.AddEnergy(-rate * dt);
                }

                // Outside bed, well rested decays by dt/2 even while the story pauses needs.
                player.AddWellRested(-dt / 2f);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[me] tiredness fix failed: {ex}");
            }
        }

        static bool StoryPausesNeeds()
        {
            // Needs pause only when the game disables survival statuses in story and a story
            // mission is active.
            if (Game.Instance == null || !Game.Instance.disableSurvivalStatusesInStory || Toolbox.Instance == null)
                return false;

            return Toolbox.Instance.IsStoryMissionActive(out Chapter _, out int _);
        }
    }
}
