using BepInEx.Logging;
using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// An effect status owned by the mod. Built from the game's own preset for a base
/// status and adjusted, so nothing the game reads for that base is missing.
/// </summary>
public sealed class OwnStatus
{
    /// <summary>
    /// Name becomes the preset's name and presetName, the default icon and the lowercased string
    /// key.
    /// </summary>
    public readonly string Name;
    public readonly string Title;
    public readonly string Description;
    public readonly string Source;      // the base status it's copied from
    private readonly Action<StatusPreset, StatusPreset> _configure; // set what differs from Source

    /// <summary>
    /// Null until Create succeeds, and Set refuses to turn on while it is.
    /// </summary>
    public StatusPreset Preset { get; private set; }
    /// <summary>
    /// This is what the mod wants shown, and _count tracks whether the status is actually in the
    /// game's list.
    /// </summary>
    public bool Active { get; private set; }

    // the icon to use, or unset for Name
    public string IconName { get; init; }

    /// <summary>
    /// Wraps a single-preset action so both constructors store the same two-argument form.
    /// </summary>
    public OwnStatus(string name, string title, string description, string source, Action<StatusPreset> configure = null)
        : this(name, title, description, source, configure == null ? null : (p, _) => configure(p)) { }

    // this one needs the source preset, for fields better borrowed than copied values
    public OwnStatus(string name, string title, string description, string source, Action<StatusPreset, StatusPreset> configure)
    {
        Name = name; Title = title; Description = description; Source = source; _configure = configure;
    }

    // builds the preset from its source; false when the source isn't there
    public bool Create(Dictionary<string, StatusPreset> byName)
    {
        if (!byName.TryGetValue(Source, out StatusPreset source))
        {
            Plugin.Log.LogWarning($"[me] no '{Source}' status to base {Name} on");
            return false;
        }

        // Instantiate makes a separate object, so the adjustments below leave the game's own
        // source preset untouched.
        StatusPreset p = UnityEngine.Object.Instantiate(source);
        p.name = Name;
        p.presetName = Name; // what the game keys on and shows on the status icon
        // Keeps Unity from unloading a preset that no scene asset references.
        p.hideFlags = HideFlags.DontUnloadUnusedAsset;
        // Clearing must come before _configure, or the values it sets would be wiped.
        ClearEffects(p);
        _configure?.Invoke(p, source);

        StatusIcons.Apply(p, IconName ?? Name, source);

        Preset = p;
        // The strings are added here and again on each showing in Sync.
        AddStrings();
        return true;
    }

    // the status's title and description in the game's strings, keyed by the lowercased name
    private void AddStrings()
    {
        // "CodeineOverdose" gives the keys "codeineoverdose" and "codeineoverdose_description".
        string key = Name.ToLowerInvariant();
        SOD.Common.Lib.DdsStrings.AddOrUpdate("ui.states", key, Title);
        SOD.Common.Lib.DdsStrings.AddOrUpdate("ui.states", key + "_description", Description);
    }

    // the game's statuses by name, or null before they're loaded
    public static Dictionary<string, StatusPreset> GameStatuses()
    {
        Il2CppSystem.Collections.Generic.List<StatusPreset> all = Toolbox.Instance?.allStatuses;
        if (all == null) return null;

        var byName = new Dictionary<string, StatusPreset>();
        // Presets are keyed by their object name, and a later preset with the same name overwrites
        // an earlier one.
        foreach (StatusPreset p in all) if (p != null) byName[p.name] = p;
        return byName;
    }

    /// <summary>
    /// Returns true only when the state changes, and Tick uses that to force a status check.
    /// </summary>
    public bool Set(bool active, string why = "")
    {
        active &= Preset != null; // Create failed: never show a status missing from the presets
        if (active == Active) return false;
        Active = active;
        Plugin.Log.LogInfo($"[me] {Name} {(active ? "on" : "off")}{(why.Length > 0 ? " " + why : "")}");
        return true;
    }

    // the game's count for this status while it's shown
    private StatusController.StatusCount _count;

    // set for one check after showing, so the count isn't dropped before the game has it
    private bool _justShown;

    /// <summary>
    /// Called just before each game status check. It drops a count the game removed, then shows or
    /// hides the status until Active and _count agree.
    /// </summary>
    public void Sync()
    {
        Il2CppSystem.Collections.Generic.HashSet<StatusPreset> shown = StatusController.Instance?.activeStatuses;
        if (Preset == null || shown == null) return;

        // the game dropped the status on its own
        if (_count != null && !shown.Contains(Preset) && !_justShown) _count = null;
        // The grace lasts one check, because the preset may not be in activeStatuses yet on the
        // check right after showing.
        _justShown = false;

        // When the game dropped a status that is still Active, _count is now null and the status
        // is shown again below.
        if (Active == (_count != null)) return;

        if (Active)
        {
            Plugin.Log.LogInfo($"[me] showing {Name}");
            AddStrings();
            var status = new StatusController.StatusInstance { preset = Preset };
            // The count is kept so hiding can remove it later.
            _count = new StatusController.StatusCount(status) { amount = 1 };
            _justShown = true;
        }
        else
        {
            Plugin.Log.LogInfo($"[me] hiding {Name}");
            // The count is removed first and the preset then taken out of the shown set, so the
            // game keeps neither.
            _count.Remove();
            shown.Remove(Preset);
            _count = null;
        }
    }

    // the copies start without any of the source's effects; _configure sets what they should have
    public static void ClearEffects(StatusPreset p)
    {
        // Zeroes every effect field of the copy, so only what _configure sets differs from
        // neutral.
        p.stopsSprint = p.stopsJump = p.stopsRecovery = false;
        p.maxHealthPlusMP = p.movementSpeedPlusMP = p.recoveryRatePlusMP = 0;
        p.damageIncomingPlusMP = p.damageOutgoingPlusMP = p.temperatureGainPlusMP = 0;
        p.tripChanceWet = p.tripChanceDrunk = p.affectHeadBob = p.drunkControls = 0;
        p.shiverVision = p.headacheVision = p.drunkLensDistort = p.drunkVision = 0;
        p.motionBlurPlusMP = p.chromaticAbberationAmount = p.bloomIntensityPlusMP = p.expsosure = p.vignetteAmount = 0;
        p.useChannelMixer = false;
    }
}
