using BepInEx.Logging;
using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

// Adds a status by cloning one of the game's presets, clearing its effects and applying the configure action.
public sealed class OwnStatus
{
    public readonly string Name;
    public readonly string Title;
    public readonly string Description;
    public readonly string Source;
    private readonly Action<StatusPreset, StatusPreset>? _configure;

    public StatusPreset Preset { get; private set; } = null!;
    public bool Active { get; private set; }

    public OwnStatus(string name, string title, string description, string source,
        Action<StatusPreset>? configure = null)
        : this(name, title, description, source, configure == null ? null : (p, _) => configure(p)) { }

    public OwnStatus(string name, string title, string description, string source,
        Action<StatusPreset, StatusPreset>? configure)
    {
        Name = name;
        Title = title;
        Description = description;
        Source = source;
        _configure = configure;
    }

    // Returns whether the copy exists.
    public bool Create(Dictionary<string, StatusPreset> byName)
    {
        if (!byName.TryGetValue(Source, out var source))
        {
            Plugin.Log.LogWarning($"[me] no '{Source}' status to base {Name} on");
            return false;
        }

        // A copy, so changing its effects never touches the game's preset it came from.
        var p = UnityEngine.Object.Instantiate(source);
        p.name = Name;
        p.presetName = Name;
        // Keeps the copy loaded even though no scene references it.
        p.hideFlags = HideFlags.DontUnloadUnusedAsset;
        ClearEffects(p);
        // The action also gets the source preset, so it can borrow values ClearEffects just zeroed
        // on the copy.
        _configure?.Invoke(p, source);

        StatusIcons.Apply(p, Name, source);

        Preset = p;
        // Strings are added here and again on every show, keeping the text present whenever it is
        // displayed.
        AddStrings();
        return true;
    }

    // The game shows "ui.states." + the lowercased name and the same with "_description".
    private void AddStrings()
    {
        var id = Name.ToLowerInvariant();
        SOD.Common.Lib.DdsStrings.AddOrUpdate("ui.states", id, Title);
        SOD.Common.Lib.DdsStrings.AddOrUpdate("ui.states", id + "_description", Description);
    }

    public static Dictionary<string, StatusPreset>? GameStatuses()
    {
        var list = Toolbox.Instance?.allStatuses;
        if (list == null) return null;
        var byName = new Dictionary<string, StatusPreset>();
        foreach (var p in list)
            if (p != null) byName[p.name] = p;
        return byName;
    }

    // Turns the status on or off, only when the preset exists; tells whether the state changed.
    public bool Set(bool active, string why = "")
    {
        // Without a preset a status can never turn on, so callers see no change.
        active &= Preset != null;
        if (active == Active) return false;
        Active = active;
        Plugin.Log.LogInfo($"[me] {Name} {(active ? "on" : "off")}{(why.Length > 0 ? " " + why : "")}");
        return true;
    }

    public void Sync()
    {
        var states = StatusController.Instance?.activeStatuses;
        if (Preset == null || states == null) return;
        // The game dropped the status itself since it was shown.
        if (_count != null && !states.Contains(Preset) && !_justShown) _count = null;
        _justShown = false;
        var active = _count != null;
        if (Active == active) return;
        if (Active)
        {
            Plugin.Log.LogInfo($"[me] showing {Name}");
            AddStrings();
            // Creating the count is how the status is shown; the game drops it itself later, which
            // the check above notices.
            _count = new StatusController.StatusCount(new StatusController.StatusInstance { preset = Preset })
            {
                amount = 1f
            };
            _justShown = true;
        }
        else
        {
            Plugin.Log.LogInfo($"[me] hiding {Name}");
            _count!.Remove();
            states.Remove(Preset);
            _count = null;
        }
    }

    private StatusController.StatusCount? _count;
    private bool _justShown;

    public static void ClearEffects(StatusPreset p)
    {
        p.stopsSprint = p.stopsJump = p.stopsRecovery = false;
        p.maxHealthPlusMP = p.movementSpeedPlusMP = p.recoveryRatePlusMP =
            p.damageIncomingPlusMP = p.damageOutgoingPlusMP = p.temperatureGainPlusMP =
            p.tripChanceWet = p.tripChanceDrunk = p.affectHeadBob = p.drunkControls =
            p.shiverVision = p.headacheVision = p.drunkLensDistort = p.drunkVision =
            p.motionBlurPlusMP = p.chromaticAbberationAmount = p.bloomIntensityPlusMP =
            p.expsosure = p.vignetteAmount = 0f;
        p.useChannelMixer = false;
    }
}
