using System;
using HarmonyLib;
using BepInEx.Logging;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// The stomach (#21/#34): nausea from drinking and overeating, retching when too sick,
/// and the after-effects of throwing up.
/// </summary>
public static class Stomach
{
    const string Vomiting = "Vomiting";
    const float MaxStep = 1f;
    const float DrunkCap = 1f;
    const float FoodCap = 1f;

    static float _lastGameTime = float.NaN;
    static bool _reportedVomit;

    /// <summary>Called on the player update: drunkenness above the threshold builds nausea, which may make you retch.</summary>
    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null)
        {
            _lastGameTime = float.NaN;
            return;
        }

        var now = session.gameTime;
        // The first tick after a reset or a missing player gives a zero step, so no nausea or
        // retching piles up across the gap.
        var dt = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        // Steps that go backwards or jump more than an hour, such as a load or a time skip, are
        // dropped instead of applied in one lump.
        if (dt <= 0f || dt > MaxStep) return;

        var threshold = Plugin.Cfg.NauseaFromDrunk.Value;
        // An alcohol overdose shifts the stomach's limit, capped at 0.95.
        if (threshold > 0f) threshold = Mathf.Min(threshold + Model.Substances.OverdoseShift(Model.Substance.Alcohol), 0.95f);
        // A threshold of 0 or less, or of 1 or more, turns drink nausea off; at 1 the division
        // below would be by zero.
        if (threshold > 0f && threshold < 1f && player.drunk > threshold)
        {
            // Nausea grows with how far past the limit you are. With a limit of 0.6 and drunk at
            // 0.8, above = 0.2 / 0.4 = 0.5.
            var above = Mathf.Clamp01((player.drunk - threshold) / (1f - threshold));
            player.AddSick(Plugin.Cfg.DrunkNauseaPerHour.Value * above * dt);
        }

        MaybeRetch(player, dt);
    }

    static void MaybeRetch(Player player, float dt)
    {
        var above = Plugin.Cfg.RetchAbove.Value;
        var perHour = Plugin.Cfg.RetchPerHour.Value;
        // A rate of zero or a threshold of 1 turns retching off. Below the threshold there is
        // never a chance to retch.
        if (perHour <= 0f || above >= 1f || player.sick <= above) return;

        var interactions = InteractionController.Instance;
        if (interactions == null || interactions.activeInteractionAction) return;   // mid vomit / something is being done
        // Not while asleep.
        InteractablePreset busyAt = interactions.lockedInInteraction?.preset;
        // Other locked-in interactions, such as sitting, still allow retching; only sleep blocks
        // it.
        if (busyAt != null && busyAt.specialCaseFlag == InteractablePreset.SpecialCase.sleeping) return;

        // 0..1 over the part of the sickness bar above the threshold
        var fraction = Mathf.Clamp01((player.sick - above) / (1f - above));
        // The chance comes from a Poisson rate, so it does not depend on frame size. At 2 per
        // hour, fraction 0.5 and dt 0.01, chance = 1 - e^-0.01 ≈ 0.01.
        var chance = 1f - Mathf.Exp(-perHour * fraction * dt);
        if (UnityEngine.Random.value >= chance) return;

        Retch(player);
    }

    /// <summary>Throw up on the spot: clears the nausea, costs hygiene, leaves a mess and says so.</summary>
    static void Retch(Player player)
    {
        Plugin.Log.LogInfo($"[me] retching where you stand: sick {player.sick:F2}, drunk {player.drunk:F2}");
        // Minus one empties the sickness bar, so the same nausea cannot set off a second retch
        // right away.
        player.AddSick(-1f);
        player.AddHygiene(-0.5f); // It also makes you feel a bit more grimy
        // A whole retch counts as one full throw-up; the vomiting action scales its part by the
        // drop in sickness.
        Aftermath(player, 1f);
        try // The mess is only for show; failing to make it must not stop the rest.
        {
            var preset = VomitSpatter();
            var head = Camera.main?.transform;
            if (preset != null && head != null)
            {
                var mouth = head.position;
                // Flattening the view direction keeps the splash landing in front, even when
                // looking up or down.
                var ahead = Vector3.ProjectOnPlane(head.forward, Vector3.up).normalized;
                // From the mouth down and a little forward.
                var leg = new SpatterSimulation(mouth, mouth + ahead * 0.6f + Vector3.down * 1.6f,
                    preset, SpatterSimulation.EraseMode.DontUse, 1f, true);
                // The spatter lands 1.6 below the head and 0.6 ahead.
                if (!leg.isExecuted) leg.Execute();
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"[me] no vomit on the floor: {e.Message}");
        }
        Voice.Say("Oh no...");
    }

    static readonly Color Bile = new Color(0.62f, 0.55f, 0.22f, 1f);
    static readonly string[] ColorProps = { "_BaseColor", "_Color", "_TintColor", "_MainColor" };
    static SpatterPatternPreset _vomit;

    /// <summary>
    /// The game's vomit spatter, in a tinted copy of it. Altering the shared asset itself
    /// would recolour it everywhere else too.
    /// </summary>
    static SpatterPatternPreset VomitSpatter()
    {
        // Built once and kept, so every retch reuses the same tinted copy and its materials.
        if (_vomit != null) return _vomit;
        var source = CitizenControls.Instance?.vomitSpatter;
        if (source == null) return null;
        // Instantiate copies the preset, but its materials are still the shared ones until they
        // are replaced just below.
        var tinted = UnityEngine.Object.Instantiate(source);
        tinted.heavyMaterial = Tint(source.heavyMaterial);
        tinted.mediumMaterial = Tint(source.mediumMaterial);
        tinted.lightMaterial = Tint(source.lightMaterial);
        return _vomit = tinted;
    }

    static Material Tint(Material vanilla)
    {
        if (vanilla == null) return null;
        // Each material is copied, so the vanilla material keeps its colour.
        var tinted = new Material(vanilla);
        // Recolour whichever colour properties the shader has, keeping their alpha.
        var recoloured = "none";
        foreach (var name in ColorProps)
        {
            if (!tinted.HasProperty(name)) continue;
            var was = tinted.GetColor(name);
            tinted.SetColor(name, new Color(Bile.r, Bile.g, Bile.b, was.a));
            // With more than one matching property, the log names only the last one recoloured.
            recoloured = $"{name} was {was}";
        }
        Plugin.Log.LogInfo($"[me] vomit material {vanilla.name} ({vanilla.shader?.name}): {recoloured}");
        return tinted;
    }

    static void Aftermath(Player player, float part)
    {
        var sober = Plugin.Cfg.VomitSobers.Value;
        var tiring = Plugin.Cfg.VomitTiring.Value;
        // Sobering is skipped when not drunk at all. Tiring always applies when its setting is
        // above zero.
        if (sober > 0f && player.drunk > 0f) player.AddDrunk(-sober * part);
        if (tiring > 0f) player.AddEnergy(-tiring * part);
    }

    /// <summary>
    /// Drinking past the cap turns the excess into nausea. Only additions count.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AddDrunk))]
    public static class Overdrink
    {
        [HarmonyPrefix]
        public static void Prefix(Player __instance, float addVal)
        {
            // Negative additions, such as sobering from vomiting, never cause nausea.
            if (addVal <= 0f) return;
            var rate = Plugin.Cfg.OverdrinkNausea.Value;
            if (rate <= 0f) return;
            // How far this pushes the stat past its cap.
            var overdo = (__instance.drunk + addVal) - DrunkCap;
            // Only the part added now counts, even if the stat was already past the cap.
            if (overdo > 0f) __instance.AddSick(rate * Mathf.Min(overdo, addVal));
        }
    }

    /// <summary>Same again for food: nausea only from eating too much and only from choosing to eat.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AddNourishment))]
    public static class Overeat
    {
        [HarmonyPrefix]
        public static void Prefix(Player __instance, float addVal)
        {
            if (addVal <= 0f) return;
            var rate = Plugin.Cfg.OvereatingNausea.Value;
            // Nourishment that is not from eating, such as from a game event, is not counted.
            if (rate <= 0f || FirstPersonItemController.Instance?.isConsuming != true) return;
            var overdo = (__instance.nourishment + addVal) - FoodCap;
            if (overdo > 0f) __instance.AddSick(rate * Mathf.Min(overdo, addVal));
        }
    }

    /// <summary>
    /// While the vomiting action runs, each drop in sickness also sobers and tires
    /// in proportion.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AddSick))]
    public static class VomitProgress
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal)
        {
            // Only a fall in sickness counts. The retch's own AddSick(-1) also lands here, but it
            // only adds tiring when the vomiting action is running.
            if (addVal >= 0f) return;
            var interactions = InteractionController.Instance;
            if (interactions == null || interactions.interactionActionName != Vomiting) return;
            // Logged only once per run, not once per drop.
            if (!_reportedVomit)
            {
                _reportedVomit = true;
                Plugin.Log.LogInfo($"[me] throwing up: sobers {Plugin.Cfg.VomitSobers.Value}, " +
                                   $"tires {Plugin.Cfg.VomitTiring.Value} per full throw-up");
            }
            // A drop of 0.25 gives a quarter of the sobering and tiring of a full throw-up.
            Aftermath(__instance, -addVal);
        }
    }
}
