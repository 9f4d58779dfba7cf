// Stand-in for the host game's own types: only the members the plug-in calls, as plain state.
// The methods the plug-in patches are real, non-inlined methods so Harmony can patch them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Actor : MonoBehaviour
{
    public Actor(IntPtr ptr) : base(ptr) { }
    public bool isPlayer;
    public bool isDead;
    public NewNode currentNode;
    public NewRoom currentRoom;
    public NewGameLocation currentGameLocation;
}

public class Human : Actor
{
    public Human(IntPtr ptr) : base(ptr) { }
    public float nourishment = 1f, hydration = 1f, energy = 1f, alertness = 1f, hygiene = 1f, heat = 1f, bladder;
    public float sick, wet, headache, drunk, starchAddiction, numb, poisoned, blinded, bleeding, bruised, blackEye, brokenLeg;
    public float wellRested;
    public float currentHealth = 1f, maximumHealth = 1f;
    public Occupation job;
    public string GetCitizenName() => name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddWellRested(float addVal) => wellRested = Mathf.Clamp01(wellRested + addVal);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddHealth(float amount, bool affectedByGameDifficulty = true, bool displayDamageIndicator = false) =>
        currentHealth = Mathf.Clamp(currentHealth + amount, 0f, maximumHealth);
}

public class Citizen : Human
{
    public Citizen(IntPtr ptr) : base(ptr) { }
}

/// <summary>The player, with the needs the game keeps between 0 and 1.</summary>
public class Player : Human
{
    public Player(IntPtr ptr) : base(ptr) { Instance = this; isPlayer = true; }
    public static Player Instance;
    public bool playerKOInProgress, spendingTimeMode, transitionActive;
    public void StatusCheckEndOfFrame() => StatusController.Instance?.ForceStatusCheck();
    public bool isRunning, isMoving, isGrounded = true;

    private static float Need(float value, float addVal) => Mathf.Clamp01(value + addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddNourishment(float addVal) => nourishment = Need(nourishment, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddHydration(float addVal) => hydration = Need(hydration, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddEnergy(float addVal) => energy = Need(energy, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddAlertness(float addVal) => alertness = Need(alertness, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddHygiene(float addVal) => hygiene = Need(hygiene, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddHeat(float addVal) => heat = Need(heat, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddSick(float addVal) => sick = Need(sick, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddWet(float addVal) => wet = Need(wet, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddHeadache(float addVal) => headache = Need(headache, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddDrunk(float addVal) => drunk = Need(drunk, addVal);
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddStarchAddiction(float addVal) => starchAddiction = Need(starchAddiction, addVal);

    /// <summary>A fall: the damage comes off the player's health.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Trip(float damage, bool forwards = false, bool playSound = true) => AddHealth(-damage);

    /// <summary>Knocks the player out; the host clears playerKOInProgress when they come to.</summary>
    public void TriggerPlayerKO(Vector3 direction, float forcedDuration, bool forceDirection = false) => playerKOInProgress = true;
}

public class StatusPreset : UnityEngine.Object
{
    public string presetName;
    public Sprite icon;
    public Sprite alternateIcon;
    public Color color;
    public bool stopsSprint, stopsJump, stopsRecovery, useChannelMixer, enableProgressBar, alertWhenNewCountIsAdded;
    public float maxHealthPlusMP, movementSpeedPlusMP, recoveryRatePlusMP, damageIncomingPlusMP, damageOutgoingPlusMP, temperatureGainPlusMP;
    public float tripChanceWet, tripChanceDrunk, affectHeadBob, drunkControls;
    public float shiverVision, headacheVision, drunkLensDistort, drunkVision;
    public float motionBlurPlusMP, chromaticAbberationAmount, bloomIntensityPlusMP, expsosure, vignetteAmount;
    public bool autoNotificationMessage;
}

/// <summary>The game's status list and the multipliers its status check works out.</summary>
public class StatusController : MonoBehaviour
{
    public StatusController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static StatusController Instance;
    public Il2CppSystem.Collections.Generic.HashSet<StatusPreset> activeStatuses = new();
    public readonly List<StatusCount> counts = new();
    public float temperatureGainMultiplier = 1f, tripChanceDrunk, movementSpeedMultiplier = 1f, maxHealthMultiplier = 1f,
        damageIncomingMultiplier = 1f;
    public bool disabledRecovery;

    public class StatusInstance { public StatusPreset preset; }

    /// <summary>One count of a status; while any is held, its preset stays in activeStatuses.</summary>
    public class StatusCount
    {
        public StatusInstance statusInstance;
        public float amount;
        public StatusCount(StatusInstance instance)
        {
            statusInstance = instance;
            if (Instance == null) return;
            Instance.counts.Add(this);
            Instance.activeStatuses.Add(instance.preset);
        }
        public void Remove() => Instance?.counts.Remove(this);
    }

    /// <summary>Works the shown statuses' effects into the multipliers.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ForceStatusCheck(bool forceUpdate = false)
    {
        foreach (StatusCount c in counts) activeStatuses.Add(c.statusInstance.preset);
        float heat = 1f, speed = 1f, health = 1f, damage = 1f, trip = 0f;
        bool noRecovery = false;
        foreach (StatusPreset p in activeStatuses)
        {
            heat += p.temperatureGainPlusMP; speed += p.movementSpeedPlusMP; health += p.maxHealthPlusMP;
            damage += p.damageIncomingPlusMP; trip += p.tripChanceDrunk; noRecovery |= p.stopsRecovery;
        }
        temperatureGainMultiplier = heat; movementSpeedMultiplier = speed; maxHealthMultiplier = health;
        damageIncomingMultiplier = damage; tripChanceDrunk = trip; disabledRecovery = noRecovery;
    }
}

public class RetailItemPreset : UnityEngine.Object
{
    public bool isConsumable;
    public float nourishment, hydration, alertness, energy, wellRested, excitement, chores, hygiene, bladder, heat, drunk, sick,
        headache, wet, brokenLeg, bruised, blackEye, blackedOut, numb, bleeding, breath, starchAddiction, poisoned, health;
    public string brandName;
    public int menuCategory;
}

public class InteractablePreset : UnityEngine.Object
{
    public enum SpecialCase { none, bed, sleepPosition, sink, toilet }
    public string presetName;
    public Vector2 value;
    public RetailItemPreset retailItem;
    public SpecialCase specialCaseFlag;
    public class IfSwitchStateSFX { public bool isMusicPlayer, isBroadcast; }
    public Il2CppSystem.Collections.Generic.List<IfSwitchStateSFX> switchSFX = new();
    public bool isConsumable, isComputer;
    public float consumableAmount;
}

public class Interactable : Il2CppSystem.Object
{
    public InteractablePreset preset;
    public Actor isActor;
    public string name;
    public Vector3 wPos;
    public bool sw0;
    public float cs;
}

public class NewNode : Il2CppSystem.Object { public Il2CppSystem.Collections.Generic.List<Interactable> interactables = new(); }

public class NewRoom : Il2CppSystem.Object
{
    public string name;
    public bool mainLightStatus, musicPlaying;
    public Il2CppSystem.Collections.Generic.List<Interactable> secondaryLights = new();
    public Il2CppSystem.Collections.Generic.HashSet<NewNode> nodes = new();
}
public class NewGameLocation : Il2CppSystem.Object { public NewAddress thisAsAddress; }
public class AddressPreset : UnityEngine.Object { }
public class NewAddress : NewGameLocation
{
    public NewAddress() { thisAsAddress = this; } // as the game's addresses are
    public string name; public AddressPreset addressPreset; public Company company;
}
public class OccupationPreset : UnityEngine.Object { }
public class Occupation : Il2CppSystem.Object { public Company employer; public OccupationPreset preset; public string name; }

public class CompanyPreset : UnityEngine.Object { }

public class Company : Il2CppSystem.Object
{
    public string name;
    public CompanyPreset preset;
    public NewAddress address;
    public Il2CppSystem.Collections.Generic.Dictionary<InteractablePreset, int> prices = new();
}

public class CityData : MonoBehaviour
{
    public CityData(IntPtr ptr) : base(ptr) { Instance = this; }
    public static CityData Instance;
    public Il2CppSystem.Collections.Generic.List<Company> companyDirectory = new();
}

public class SideJob : Il2CppSystem.Object { }
public class Chapter : Il2CppSystem.Object { }
public class SpatterPatternPreset : UnityEngine.Object { public Material heavyMaterial, mediumMaterial, lightMaterial; }

/// <summary>A spatter thrown from one point towards another; Execute marks it done.</summary>
public class SpatterSimulation : Il2CppSystem.Object
{
    public enum EraseMode { none, useDespawnTime, ErasePreviousOnCollision }
    public static readonly List<SpatterSimulation> Executed = new();
    public Vector3 from, to;
    public SpatterPatternPreset pattern;
    public bool isExecuted;
    public SpatterSimulation(Vector3 from, Vector3 to, SpatterPatternPreset pattern, EraseMode erase, float volume, bool stickToActors)
    { this.from = from; this.to = to; this.pattern = pattern; }
    public void Execute() { isExecuted = true; Executed.Add(this); }
}

public class CitizenControls : MonoBehaviour
{
    public CitizenControls(IntPtr ptr) : base(ptr) { Instance = this; }
    public static CitizenControls Instance;
    public SpatterPatternPreset vomitSpatter;
}

/// <summary>The game clock: gameTime counts hours.</summary>
public class SessionData : MonoBehaviour
{
    public enum TimeSpeed { slow, normal, fast, veryFast, simulation }
    public SessionData(IntPtr ptr) : base(ptr) { Instance = this; }
    public static SessionData Instance;
    public float gameTime;
    public bool play = true;
    public float decimalClock;
    public TimeSpeed currentTimeSpeed = TimeSpeed.normal;
    public float currentTimeMultiplier = 1f;

    /// <summary>At x1 a real second is a game minute.</summary>
    private void Update()
    {
        if (play) gameTime += Time.deltaTime * currentTimeMultiplier / 60f;
    }
    public void SetTimeSpeed(TimeSpeed speed)
    {
        currentTimeSpeed = speed;
        var speeds = GameplayControls.Instance?.timeMultipliers;
        if (speeds != null && (int)speed < speeds.Count) currentTimeMultiplier = speeds[(int)speed];
    }
}

public class GameplayControls : MonoBehaviour
{
    public GameplayControls(IntPtr ptr) : base(ptr) { Instance = this; }
    public static GameplayControls Instance;
    public float playerHungerRate = 0.02f, playerThirstRate = 0.03f, playerTirednessRate = 0.02f, playerEnergyRate = 0.01f;
    public Il2CppSystem.Collections.Generic.List<float> timeMultipliers = new() { 0.5f, 1f, 2f, 4f, 8f };
}

public class GameplayController : MonoBehaviour
{
    public GameplayController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static GameplayController Instance;
    public int money;
    public void AddMoney(int amount, bool updateUI, string reason) => money += amount;
}

public class Game : MonoBehaviour
{
    public Game(IntPtr ptr) : base(ptr) { Instance = this; }
    public static Game Instance;
    public bool disableSurvivalStatusesInStory;
    public bool coldStatusEnabled = true, smellyStatusEnabled = true, headacheStatusEnabled = true, injuryStatusEnabled = true,
        tiredStatusEnabled = true, hungerStatusEnabled = true, hydrationStatusEnabled = true, numbStatusEnabled = true,
        bleedingStatusEnabled = true, wetStatusEnabled = true, sickStatusEnabled = true, drunkStatusEnabled = true,
        starchAddictionEnabled = true, poisonStatusEnabled = true, blindedStatusEnabled = true, energizedStatusEnabled = true,
        hydratedStatusEnabled = true, focusedStatusEnabled = true, wellRestedStatusEnabled = true;
}

/// <summary>The game's preset tables.</summary>
public class Toolbox : MonoBehaviour
{
    public Toolbox(IntPtr ptr) : base(ptr) { Instance = this; }
    public static Toolbox Instance;
    public Il2CppSystem.Collections.Generic.List<StatusPreset> allStatuses = new();
    public Il2CppSystem.Collections.Generic.Dictionary<string, InteractablePreset> objectPresetDictionary = new();
    public Il2CppSystem.Collections.Generic.Dictionary<string, DDSSaveClasses.DDSMessageSave> allDDSMessages = new();
    public bool storyMissionActive;
    public bool IsStoryMissionActive(out Chapter chapter, out int part) { chapter = null; part = 0; return storyMissionActive; }
}

public static class DDSSaveClasses
{
    public class DDSBlockCondition { public string blockID; }
    public class DDSMessageSave { public string id; public Il2CppSystem.Collections.Generic.List<DDSBlockCondition> blocks = new(); }
}

public class InteractionController : MonoBehaviour
{
    public InteractionController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static InteractionController Instance;
    public Interactable lockedInInteraction;
    public bool activeInteractionAction;
    public string interactionActionName;
}

public class ActionController : MonoBehaviour
{
    public ActionController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static ActionController Instance;
    /// <summary>Ends the player's time passing and lets go of what they were locked into.</summary>
    public void CancelPassTime(Interactable what, NewNode where, Actor who)
    {
        if (Player.Instance != null) Player.Instance.spendingTimeMode = false;
        if (InteractionController.Instance != null) InteractionController.Instance.lockedInInteraction = null;
    }
}

public class InventorySquare : Il2CppSystem.Object
{
    public Interactable interactable;
    public Interactable GetInteractable() => interactable;
}

public class BioScreenController : MonoBehaviour
{
    public BioScreenController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static BioScreenController Instance;
    public InventorySquare selectedSlot;
}

public class FirstPersonItemController : MonoBehaviour
{
    public FirstPersonItemController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static FirstPersonItemController Instance;
    public bool isConsuming, takeOneActive;
    public int smokingActive;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetConsuming(bool val) => isConsuming = val;
    public const float UnitsPerSecond = 0.5f;

    /// <summary>Takes a single unit of the held item.</summary>
    public void TakeOne() { takeOneActive = true; SetConsuming(true); }

    /// <summary>While consuming, the held item's units go down and its effects go to the player.</summary>
    private void Update()
    {
        Interactable item = BioScreenController.Instance?.selectedSlot?.GetInteractable();
        Player p = Player.Instance;
        if (!isConsuming || item?.preset == null || p == null) return;
        float portion = Mathf.Min(item.cs, takeOneActive ? 1f : Time.deltaTime * UnitsPerSecond);
        item.cs -= portion;
        float share = item.preset.consumableAmount > 0f ? portion / item.preset.consumableAmount : 1f;
        RetailItemPreset r = item.preset.retailItem;
        if (r != null)
        {
            p.AddNourishment(r.nourishment * share); p.AddHydration(r.hydration * share);
            p.AddAlertness(r.alertness * share); p.AddEnergy(r.energy * share); p.AddDrunk(r.drunk * share);
            p.AddSick(r.sick * share); p.AddHeadache(r.headache * share); p.AddHeat(r.heat * share);
        }
        if (item.cs <= 0f || takeOneActive) { takeOneActive = false; SetConsuming(false); }
    }
}

public class CitizenBehaviour : MonoBehaviour
{
    public CitizenBehaviour(IntPtr ptr) : base(ptr) { Instance = this; }
    public static CitizenBehaviour Instance;
    public float timeOnLastGameWorldUpdate;

    private void Update() => GameWorldCheck();

    /// <summary>The world tick: drains the player's needs for the hours since the last one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GameWorldCheck()
    {
        float now = SessionData.Instance?.gameTime ?? 0f, hours = now - timeOnLastGameWorldUpdate;
        timeOnLastGameWorldUpdate = now;
        Player p = Player.Instance;
        GameplayControls g = GameplayControls.Instance;
        if (p == null || g == null || hours <= 0f) return;
        p.AddNourishment(-g.playerHungerRate * hours);
        p.AddHydration(-g.playerThirstRate * hours);
        p.AddEnergy(-g.playerTirednessRate * hours);
        p.AddAlertness(-g.playerTirednessRate * hours);
    }
}

public class TelephoneController : MonoBehaviour
{
    public enum CallState { Dialing, Ringing, Started, Ended }
    public TelephoneController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static TelephoneController Instance;
    public class PhoneCall : Il2CppSystem.Object { public CallState state; public Telephone toNS; }
    public Il2CppSystem.Collections.Generic.List<PhoneCall> activeCalls = new();
}

public class Telephone : Il2CppSystem.Object { public NewGameLocation location; }

public class EvidenceWitness : Il2CppSystem.Object
{
    public class DialogOption : Il2CppSystem.Object { public DialogPreset preset; }
}

public class AIActionPreset : UnityEngine.Object { }

public class DialogPreset : UnityEngine.Object
{
    public class DialogResponse { public string ddsMessageID; }
    public int ranking;
    public string msgID;
    public Il2CppSystem.Collections.Generic.List<DialogResponse> responses = new();
}

public class DialogController : MonoBehaviour
{
    public enum ForceSuccess { none, FORCE_SUCCESS, FORCE_FAIL }
    public DialogController(IntPtr ptr) : base(ptr) { Instance = this; }
    public static DialogController Instance;
    public readonly List<string> Executed = new();

    /// <summary>Runs a dialog option against whom it is said to.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExecuteDialog(EvidenceWitness.DialogOption dialog, Interactable saysTo, NewNode where, Actor saidBy,
        ForceSuccess forceSuccess = ForceSuccess.none) => Executed.Add(dialog?.preset?.name);

    /// <summary>The hospital's bill: the fee comes off the player's money.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PayMedicalFees()
    {
        if (GameplayController.Instance != null) GameplayController.Instance.money = Math.Max(0, GameplayController.Instance.money - 200);
    }
}
