// Nourishment gained while smoking is recorded as a debt and taken back
// gradually once it has been gained.
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

public static class SmokingHunger
{
    private const string ImprovedSmoking = "Sclamy.ImprovedSmoking";
    /// <summary>
    /// At 1.5 per hour, about 78% of the debt is taken back within one game hour.
    /// </summary>
    private const float RepayPerHour = 1.5f;  // decay rate of the debt per game hour
    private const float Portion = 0.01f;      // below this the curve would go on asymptoting forever

    private static float _lastGameTime = float.NaN;
    private static float _debt;
    private static float _portion;
    private static bool _repaying;
    private static bool? _loaded;

    private static bool Loaded
    {
        get
        {
            if (_loaded == null)
            {
                // Checked once and cached; if the check throws, the feature stays off.
                try { _loaded = IL2CPPChainloader.Instance.Plugins.ContainsKey(ImprovedSmoking); }
                catch (System.Exception e)
                { Plugin.Log.LogWarning($"[me] could not check for ImprovedSmoking: {e.Message}"); _loaded = false; }
                Plugin.Log.LogInfo($"[me] ImprovedSmoking {(_loaded == true ? "found: smoking dulls hunger, doesn't feed" : "not loaded")}");
            }
            return _loaded == true;
        }
    }

    private static bool On => Plugin.Cfg.SmokingHungerDebt.Value && Loaded;

    // Nourishment smoking has given that is still to be taken back.
    public static float Debt => _debt;

    // Records the nourishment gained while the player is smoking, awake and not eating.
    [HarmonyPatch(typeof(Player), nameof(Player.AddNourishment))]
    public static class Record
    {
        [HarmonyPrefix]
        public static void Prefix(Player __instance, float addVal, out float __state)
        {
            __state = float.NaN;
            // Repayment goes through AddNourishment too, so without this flag it would be recorded
            // as new debt.
            if (addVal <= 0f || _repaying) return; // our own repayment is not food

            var fic = FirstPersonItemController.Instance;
            if (fic == null || fic.smokingActive <= 0 || fic.isConsuming
                || Model.Illness.Asleep() || !On) return;

            // NaN in __state tells the postfix there is nothing to record.
            __state = __instance.nourishment;
        }

        [HarmonyPostfix]
        public static void Postfix(Player __instance, float __state)
        {
            if (float.IsNaN(__state)) return;

            // Measured as the change in nourishment, so any clamping inside the game counts only
            // what was really gained.
            var gained = __instance.nourishment - __state;
            if (gained > 0f) _debt += gained;
        }
    }

    // Taken back in portions rather than all at once.
    public static void Tick()
    {
        var session = SessionData.Instance;
        var player = Player.Instance;
        if (session == null || player == null) { _lastGameTime = float.NaN; return; }

        _ = Loaded; // resolve and log the check early

        var t = session.gameTime;
        var dt = float.IsNaN(_lastGameTime) ? 0 : t - _lastGameTime;
        _lastGameTime = t;
        // Gaps over one game hour, like a load, take nothing back.
        if (dt <= 0 || dt > 1 || _debt <= 0f) return;

        // x = x0 * e^(-r*dt), applied to the remaining debt.
        var taken = _debt * (1f - Mathf.Exp(-RepayPerHour * dt));
        _debt -= taken;
        // A remainder under 0.001 is folded into this portion so the debt reaches exactly zero.
        if (_debt < 0.001f) { taken += _debt; _debt = 0f; }
        _portion += taken;

        // Small amounts gather until 0.01, but the last of the debt is always paid even below
        // that.
        if (_portion < Portion && _debt > 0f) return;

        _repaying = true;
        try { player.AddNourishment(-_portion); }
        finally { _repaying = false; }
        _portion = 0f;
    }

    public static void Reset()
    { _debt = _portion = 0f; _lastGameTime = float.NaN; }
}
