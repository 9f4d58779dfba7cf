/*
 * Turns excess drink, food and drunkenness into sickness, and lets high sickness end in retching.
 * Tick measures the game time since its last call, adds nausea for drunkenness above a threshold,
 * then lets MaybeRetch roll for Retch. Retch clears sickness, costs hygiene and paints a
 * bile-tinted copy of the vanilla vomit spatter. Harmony prefixes on AddDrunk and AddNourishment
 * add sickness for the part that goes past a cap of 1. A postfix on AddSick passes sickness lost
 * during the vanilla Vomiting interaction to Aftermath, which Retch also calls with a full share.
 */
using CreatureDiscomforts.Model;
using HarmonyLib;
using SOD.Common;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Nausea from drinking or eating past the limit, and retching on the spot once sickness runs high.
public static class Stomach
{
    private const string Vomiting = "Vomiting";

    // Longest game-time step still treated as a normal tick; larger jumps are skipped.
    private const float MaxStep = 1f;

    private const float DrunkCap = 1f;
    private const float FoodCap = 1f;

    /// <summary>
    /// NaN means there is no previous sample, so the first tick after a reset gets a zero step and
    /// does nothing.
    /// </summary>
    private static float _lastGameTime = float.NaN;

    private static readonly Color Bile = new Color(0.62f, 0.55f, 0.22f, 1f);

    public static void Tick()
    {
        SessionData s = SessionData.Instance;
        Player p = Player.Instance;
        if (s == null || p == null)
        {
            _lastGameTime = float.NaN; // no session or player yet
            return;
        }
        float now = s.gameTime;
        float dt = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;
        // Skips first samples and paused or rewound time; steps over MaxStep are dropped so a long
        // jump adds no nausea all at once.
        if (dt <= 0f || dt > MaxStep)
        {
            return;
        }
        float from = Plugin.Cfg.NauseaFromDrunk.Value;
        if (from > 0)
        {
            // The 0.95 cap keeps the divisor below at least 0.05; a shift that pushes the
            // threshold to zero or less turns drunk nausea off at the next check.
            from = Mathf.Min(from + Substances.OverdoseShift(Substance.Alcohol), 0.95f);
        }
        if (from > 0 && from < 1f && p.drunk > from)
        {
            // Example: threshold 0.6 and drunk 0.8 give 0.2 / 0.4 = 0.5; at 0.3 per hour over a
            // 0.1 step that adds 0.015 sickness.
            float amount = Mathf.Clamp01((p.drunk - from) / (1f - from));
            p.AddSick(Plugin.Cfg.DrunkNauseaPerHour.Value * amount * dt);
        }
        MaybeRetch(p, dt);
    }

    // The chance to retch grows with how far sickness is above the configured threshold.
    private static void MaybeRetch(Player player, float dt)
    {
        float above = Plugin.Cfg.RetchAbove.Value;
        float rate = Plugin.Cfg.RetchPerHour.Value;
        // A threshold of 1 or more also keeps the division below from getting a zero or negative
        // span.
        if (rate <= 0 || above >= 1f || player.sick <= above)
        {
            return;
        }
        InteractionController controller = InteractionController.Instance;
        if (controller == null || controller.activeInteractionAction)
        {
            return; // already busy with an interaction
        }
        // Not while asleep; other locked-in interactions, such as sitting, still allow retching.
        InteractablePreset lockedIn = controller.lockedInInteraction?.preset;
        if (lockedIn != null && lockedIn.specialCaseFlag == InteractablePreset.SpecialCase.bed)
        {
            return;
        }
        float amount = Mathf.Clamp01((player.sick - above) / (1f - above));
        // Chance of at least one retch at a steady rate, so splitting the same time into more
        // ticks keeps the same odds. Example: rate 2, amount 0.5 and step 0.1 give 1 − e^−0.1 ≈
        // 0.095.
        float chance = 1 - Mathf.Exp(-rate * amount * dt);
        if (Random.value >= chance)
        {
            return;
        }
        Retch(player);
    }

    // Retching on the spot: clears sickness, costs hygiene and leaves a bile spatter in front of the player.
    private static void Retch(Player player)
    {
        Plugin.Log.LogInfo($"[me] retching where you stand: sick {player.sick:F2}, drunk {player.drunk:F2}");
        player.AddSick(-1f);
        player.AddHygiene(-0.5f);
        // A full share, the same total that VomitProgress spreads over a whole vanilla throw-up.
        Aftermath(player, 1f);
        // Spatter failures are logged and swallowed; the effects above stand and the voice line
        // still plays.
        try
        {
            SpatterPatternPreset pattern = VomitSpatter();
            Transform head = Camera.main?.transform;
            if (pattern != null && head != null)
            {
                // From head height onto the floor just ahead.
                Vector3 origin = head.position;
                // Flattened so that looking up or down does not tilt the aim; looking straight
                // down gives a zero vector, and the spatter lands beneath the head.
                Vector3 fwd = Vector3.ProjectOnPlane(head.forward, Vector3.up).normalized;
                SpatterSimulation spatter = new SpatterSimulation(origin, origin + fwd * 0.6f + Vector3.down * 1.6f,
                    pattern, SpatterSimulation.EraseMode.ErasePreviousOnCollision, 1f, true);
                if (!spatter.isExecuted)
                {
                    spatter.Execute();
                }
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning($"[me] no vomit on the floor: {e.Message}");
        }
        Voice.Say("Oh no...");
    }

    // A bile-tinted copy of the vanilla vomit spatter, made once.
    private static SpatterPatternPreset _vomit;

    /// <summary>
    /// Returns null without caching while the vanilla preset is missing, so the next retch tries
    /// again.
    /// </summary>
    private static SpatterPatternPreset VomitSpatter()
    {
        if (_vomit != null)
        {
            return _vomit;
        }
        SpatterPatternPreset vanilla = CitizenControls.Instance?.vomitSpatter;
        if (vanilla == null)
        {
            return null;
        }
        SpatterPatternPreset bile = Object.Instantiate(vanilla);
        bile.heavyMaterial = Tint(vanilla.heavyMaterial);
        bile.mediumMaterial = Tint(vanilla.mediumMaterial);
        bile.lightMaterial = Tint(vanilla.lightMaterial);
        _vomit = bile;
        return bile;
    }

    // Colour properties recoloured on the copied materials, where the shader has them.
    private static readonly string[] ColorProps = { "_BaseColor", "_Color", "_TintColor", "_MainColor" };

    // The shared vanilla material is never modified; a copy is tinted instead.
    private static Material Tint(Material vanilla)
    {
        if (vanilla == null)
        {
            return null;
        }
        Material m = new Material(vanilla);
        string was = "none";
        // Keeps each colour's alpha; was records only the last match, or stays none when the
        // shader has none of these properties.
        foreach (string prop in ColorProps)
        {
            if (m.HasProperty(prop))
            {
                Color c = m.GetColor(prop);
                m.SetColor(prop, new Color(Bile.r, Bile.g, Bile.b, c.a));
                was = $"{prop} was {c}";
            }
        }
        Plugin.Log.LogInfo($"[me] vomit material {vanilla.name} ({vanilla.shader?.name}): {was}");
        return m;
    }

    /// <summary>
    /// Example: sobering 0.4 with part 0.25 takes 0.1 drunkenness. The negative AddDrunk value
    /// makes Overdrink return at once, and no AddSick call happens here, so VomitProgress is not
    /// re-entered.
    /// </summary>
    private static void Aftermath(Player player, float part)
    {
        float sobering = Plugin.Cfg.VomitSobers.Value;
        float tiring = Plugin.Cfg.VomitTiring.Value;
        if (sobering > 0 && player.drunk > 0)
        {
            player.AddDrunk(-sobering * part);
        }
        if (tiring > 0)
        {
            player.AddEnergy(-tiring * part);
        }
    }

    // Drinking past the limit adds sickness for the part that goes over.
    [HarmonyPatch(typeof(Player), "AddDrunk")]
    public static class Overdrink
    {
        /// <summary>
        /// Runs before AddDrunk, so drunk is still the old value. Min counts only this addition:
        /// 0.9 plus 0.3 counts 0.2, while 1.2 plus 0.3 counts 0.3.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix(Player __instance, float addVal)
        {
            if (addVal <= 0)
            {
                return;
            }
            float rate = Plugin.Cfg.OverdrinkNausea.Value;
            if (rate <= 0)
            {
                return;
            }
            float over = __instance.drunk + addVal - DrunkCap;
            if (over > 0)
            {
                __instance.AddSick(rate * Mathf.Min(over, addVal));
            }
        }
    }

    // Eating past full adds sickness for the part that goes over.
    [HarmonyPatch(typeof(Player), "AddNourishment")]
    public static class Overeat
    {
        [HarmonyPrefix]
        public static void Prefix(Player __instance, float addVal)
        {
            if (addVal <= 0)
            {
                return;
            }
            float rate = Plugin.Cfg.OvereatingNausea.Value;
            // A missing item controller compares as not true, so it also returns.
            if (rate <= 0 || FirstPersonItemController.Instance?.isConsuming != true)
            {
                return;
            }
            float over = __instance.nourishment + addVal - FoodCap;
            if (over > 0)
            {
                __instance.AddSick(rate * Mathf.Min(over, addVal));
            }
        }
    }

    // Sickness lost during the vanilla vomiting interaction also sobers and tires, in proportion.
    [HarmonyPatch(typeof(Player), "AddSick")]
    public static class VomitProgress
    {
        /// <summary>
        /// Each 0.1 of sickness removed during Vomiting gives a tenth of the full sobering and
        /// tiring.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(Player __instance, float addVal)
        {
            if (addVal >= 0)
            {
                return;
            }
            InteractionController c = InteractionController.Instance;
            if (c == null || c.interactionActionName != Vomiting)
            {
                return;
            }
            // Logged once; the static flag is never cleared.
            if (!_reportedVomit)
            {
                _reportedVomit = true;
                Plugin.Log.LogInfo($"[me] throwing up: sobers {Plugin.Cfg.VomitSobers.Value}, " +
                    $"tires {Plugin.Cfg.VomitTiring.Value} per full throw-up");
            }
            Aftermath(__instance, -addVal);
        }
    }

    private static bool _reportedVomit;
}
