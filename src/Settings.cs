/*
 * Declares the mod's user-tunable settings as BepInEx config entries and binds them all in one
 * constructor. Each field holds a ConfigEntry whose Value other code reads, so the constructor
 * must run with a ConfigFile before any field is touched; until then every field is null. Each
 * Bind call gives a section, a key, a default and help text. A value already saved in the file
 * under that section and key replaces the default given here, while the help text comes from these
 * strings. The enum after the class picks how running spends breath and is stored through the
 * BreathMode entry.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace CreatureDiscomforts;

/// <summary>
/// Holds no logic: it only gathers the entries so one object can be passed around. The readonly
/// fields fix which entry each field points to, not the entry's Value, which stays settable on the
/// ConfigEntry.
/// </summary>
public class Settings
{
    public readonly ConfigEntry<float> ThirstToHunger;
    public readonly ConfigEntry<float> SleepNeedsRate;
    public readonly ConfigEntry<float> SleepHoursToRest;
    public readonly ConfigEntry<float> WellRestedAfterHours;
    public readonly ConfigEntry<float> SleepTimeScale;
    public readonly ConfigEntry<bool> PhoneWakesYou;
    public readonly ConfigEntry<bool> Starving;
    /// <summary>
    /// Stored under the key StarvingReserves rather than the field's name. Renaming this field
    /// leaves saved values in place, but changing the key string would stop the saved value from
    /// being found.
    /// </summary>
    public readonly ConfigEntry<float> StarvingBelow;
    public readonly ConfigEntry<float> StarvingDamage;
    public readonly ConfigEntry<bool> Parched;
    /// <summary>
    /// Stored under ParchedReserves, the same split between field name and key as StarvingBelow.
    /// </summary>
    public readonly ConfigEntry<float> ParchedBelow;
    public readonly ConfigEntry<float> ParchedDamage;
    public readonly ConfigEntry<float> HealthFloor;
    public readonly ConfigEntry<float> StumbleChance;
    public readonly ConfigEntry<float> BodyLossPerHour;
    public readonly ConfigEntry<float> BodyGainPerHour;
    public readonly ConfigEntry<float> WaterLossPerHour;
    public readonly ConfigEntry<float> WaterGainPerHour;
    public readonly ConfigEntry<float> ThirstHeadachePerHour;
    public readonly ConfigEntry<float> ThirstHeadacheBelow;
    public readonly ConfigEntry<bool> CatchingColds;
    public readonly ConfigEntry<float> ColdThreshold;
    public readonly ConfigEntry<float> CatchFromCold;
    public readonly ConfigEntry<float> CatchFromWet;
    public readonly ConfigEntry<float> CatchFromBoth;
    public readonly ConfigEntry<float> RecoveryPerHour;
    public readonly ConfigEntry<float> RecoverAboveHeat;
    public readonly ConfigEntry<float> SleepRecovery;
    public readonly ConfigEntry<bool> Immunity;
    public readonly ConfigEntry<float> ImmunityLossPerHour;
    public readonly ConfigEntry<float> ImmunityLossStarving;
    public readonly ConfigEntry<float> ImmunityGainPerHour;
    public readonly ConfigEntry<float> ImmunityBaseGain;
    public readonly ConfigEntry<float> LowImmunityCatch;
    public readonly ConfigEntry<float> LowImmunityRecovery;
    public readonly ConfigEntry<float> AlcoholHeatLoss;
    public readonly ConfigEntry<bool> RealisticDrinks;
    public readonly ConfigEntry<float> StrongDrinkThirst;
    public readonly ConfigEntry<float> StrongDrinkTiring;
    public readonly ConfigEntry<float> NauseaFromDrunk;
    public readonly ConfigEntry<float> DrunkNauseaPerHour;
    public readonly ConfigEntry<float> OverdrinkNausea;
    public readonly ConfigEntry<float> RetchAbove;
    public readonly ConfigEntry<float> RetchPerHour;
    public readonly ConfigEntry<float> VomitSobers;
    public readonly ConfigEntry<float> VomitTiring;
    public readonly ConfigEntry<bool> CaffeineKeepsAwake;
    public readonly ConfigEntry<float> SedationWeight;
    public readonly ConfigEntry<float> HospitalClearsTo;
    public readonly ConfigEntry<float> CaffeineHalfLife;
    public readonly ConfigEntry<float> CaffeineWiredAbove;
    public readonly ConfigEntry<float> CaffeineNoSleepAbove;
    public readonly ConfigEntry<float> CaffeineDebt;
    public readonly ConfigEntry<float> EmptyStomachNausea;
    public readonly ConfigEntry<float> OvereatingNausea;
    public readonly ConfigEntry<bool> CaffeineFocus;
    public readonly ConfigEntry<float> CaffeineFocusAbove;
    public readonly ConfigEntry<float> CaffeineOverdoseAbove;
    public readonly ConfigEntry<float> MixingDrunkAbove;
    public readonly ConfigEntry<float> AlcoholCodeineNauseaPerHour;
    public readonly ConfigEntry<float> AlcoholCodeineTiringPerHour;
    public readonly ConfigEntry<bool> AlcoholAndSleepingPills;
    public readonly ConfigEntry<bool> AlcoholPainkiller;
    public readonly ConfigEntry<bool> OneDosePerPress;
    public readonly ConfigEntry<float> CodeineHalfLife;
    public readonly ConfigEntry<float> SleepingPillsHalfLife;
    public readonly ConfigEntry<float> CodeineOverdoseAbove;
    public readonly ConfigEntry<float> CodeineKnockoutAbove;
    public readonly ConfigEntry<float> SleepingPillsKnockoutAbove;
    public readonly ConfigEntry<bool> Addictions;
    public readonly ConfigEntry<float> HabitDecayPerDay;
    public readonly ConfigEntry<float> CaffeineHabitRate;
    public readonly ConfigEntry<float> NicotineHabitRate;
    public readonly ConfigEntry<float> AlcoholHabitRate;
    public readonly ConfigEntry<float> CodeineHabitRate;
    public readonly ConfigEntry<float> SleepingPillsHabitRate;
    public readonly ConfigEntry<bool> FallingAsleep;
    public readonly ConfigEntry<float> FallAsleepMinutes;
    public readonly ConfigEntry<float> CantSleepAfterHours;
    public readonly ConfigEntry<float> HookedAbove;
    public readonly ConfigEntry<float> CravingAt;
    public readonly ConfigEntry<float> WithdrawalAt;
    public readonly ConfigEntry<bool> Tolerance;
    public readonly ConfigEntry<bool> AlcoholWithdrawalDangerous;
    public readonly ConfigEntry<bool> SmokingHungerDebt;
    public readonly ConfigEntry<float> HeadacheFade;
    public readonly ConfigEntry<float> SleeplessHeadacheAfter;
    public readonly ConfigEntry<float> SleeplessHeadachePerHour;
    public readonly ConfigEntry<float> WokenHeadache;
    public readonly ConfigEntry<float> OversleepAfter;
    public readonly ConfigEntry<bool> Sprains;
    public readonly ConfigEntry<float> SprainChance;
    public readonly ConfigEntry<float> SprainFromDrop;
    public readonly ConfigEntry<float> SprainDays;
    public readonly ConfigEntry<float> RunningThirst;
    public readonly ConfigEntry<float> RunningTiring;
    public readonly ConfigEntry<float> RunningWarmth;
    /// <summary>
    /// Stored under the key SweatPerMinute, not RunningSweat.
    /// </summary>
    public readonly ConfigEntry<float> RunningSweat;
    public readonly ConfigEntry<float> BreathSeconds;
    public readonly ConfigEntry<float> BreathRecovery;
    /// <summary>
    /// In this type argument, lookup finds the enum declared after this class. In an expression
    /// inside this class, the simple name BreathMode means this field instead.
    /// </summary>
    public readonly ConfigEntry<BreathMode> BreathMode;
    public readonly ConfigEntry<int> DoctorFee;
    public readonly ConfigEntry<int> SyncClinicFee;
    public readonly ConfigEntry<bool> DebugLogging;
    /// <summary>
    /// KeyCode.None, the default of IllnessKey, MoneyKey and AddictionKey, leaves that action with
    /// no key.
    /// </summary>
    public readonly ConfigEntry<KeyCode> SurveyKey;
    public readonly ConfigEntry<KeyCode> OverlayKey;
    public readonly ConfigEntry<KeyCode> ShopKey;
    public readonly ConfigEntry<KeyCode> IllnessKey;
    public readonly ConfigEntry<KeyCode> MoneyKey;
    public readonly ConfigEntry<KeyCode> AddictionKey;
    public readonly ConfigEntry<bool> QuickMenu;

    /// <summary>
    /// No Bind call here reads another entry, so the calls don't depend on each other's order. No
    /// acceptable-value range is attached to any entry, so the file can hold numbers outside the
    /// 0..1 spans named in the help texts, and readers get whatever is stored.
    /// </summary>
    public Settings(ConfigFile config)
    {
        // Worked example: at 1.5, a need the game would drain by 0.1 per hour as hunger drains by
        // 0.15 as thirst.
        ThirstToHunger = config.Bind("Needs", "ThirstToHunger", 1.5f,
            "How fast thirst drains compared to hunger. 1.5 means you get thirsty 1.5 times as fast as " +
            "you get hungry. 0 keeps the game's own rate.");

        Starving = config.Bind("Needs", "Starving", true,
            "Running out of food entirely makes you Starving: no health recovery, unsteady on your feet, and " +
            "slowly losing health. Never down to a hospital visit, see HealthFloor.");
        // With BodyLossPerHour at 0.025 and reserves starting full, 1.0 falls to 0.4 after 0.6 /
        // 0.025 = 24 hours with no food at all.
        StarvingBelow = config.Bind("Needs", "StarvingReserves", 0.4f,
            "You are Starving once your body's reserves are this low (0..1): you stumble and slowly lose health.");
        // A share of maximum health: at 0.1 with 100 maximum health that is 10 per hour. It stops
        // at HealthFloor 0.25, that is 25, so starving from full health reaches the floor after 75
        // / 10 = 7.5 hours.
        StarvingDamage = config.Bind("Needs", "StarvingDamage", 0.1f,
            "How much health you lose per game hour while starving, as a share of your maximum health. " +
            "0 turns the damage off.");
        Parched = config.Bind("Needs", "Parched", true,
            "Running out of water entirely makes you Parched: the same as Starving, a little harsher.");
        ParchedBelow = config.Bind("Needs", "ParchedReserves", 0.4f,
            "You are Parched once your water balance is this low (0..1): you stumble and slowly lose health.");
        // At 0.15 with 100 maximum health, that is 15 per hour, so parched from full health
        // reaches the 25 floor in 75 / 15 = 5 hours.
        ParchedDamage = config.Bind("Needs", "ParchedDamage", 0.15f,
            "How much health you lose per game hour while parched, as a share of your maximum health. " +
            "0 turns the damage off.");
        // Applies to Starving, Parched, their stumbles and, per AlcoholWithdrawalDangerous,
        // Delirium Tremens damage, so raising it softens all of them at once.
        HealthFloor = config.Bind("Needs", "HealthFloor", 0.25f,
            "Starving and parched never take your health below this share of the maximum, and neither do " +
            "stumbles while you are starving or parched.");
        BodyLossPerHour = config.Bind("Needs", "BodyLossPerHour", 0.025f,
            "Your body's reserves (hidden, 0..1) shrink this much per game hour with no food left at all, " +
            "less while only Hungry. Food runs out in about eight hours; at 0.025 you are Starving about a " +
            "day after that.");
        // At 0.01, reserves at the Starving line of 0.4 need 0.6 / 0.01 = 60 fed hours to reach
        // 1.0 again.
        BodyGainPerHour = config.Bind("Needs", "BodyGainPerHour", 0.01f,
            "How fast your body's reserves come back per game hour while you are fed (food at least half). " +
            "At 0.01 it takes a couple of days to recover from starving: one meal doesn't undo it.");
        // Starting full, 1.0 falls to the Parched line of 0.4 in 0.6 / 0.05 = 12 hours.
        WaterLossPerHour = config.Bind("Needs", "WaterLossPerHour", 0.05f,
            "Your body's water balance (hidden, 0..1) drops this much per game hour with no water left at " +
            "all, less while only Thirsty. At 0.05 you are Parched about twelve hours after water runs out.");
        // At 0.1, water goes from 0.4 back to 1.0 in 6 hours, ten times as fast as BodyGainPerHour
        // refills reserves.
        WaterGainPerHour = config.Bind("Needs", "WaterGainPerHour", 0.1f,
            "How fast your water balance comes back per game hour once you have had enough to drink " +
            "(water at least half).");
        // A factor on the most-drunk stumble rate: at 0.25, and with the help text's one step in
        // fifty, that is about one step in two hundred. Starving and parched together add to 0.5,
        // about one in a hundred.
        StumbleChance = config.Bind("Needs", "StumbleChance", 0.25f,
            "How often you stumble and fall while starving or parched, compared to being as drunk as you can " +
            "get (1 = just as often, about one step in fifty). Both at once add up. 0 turns this off. " +
            "Takes effect after restarting the game.");
        ThirstHeadachePerHour = config.Bind("Needs", "ThirstHeadachePerHour", 1.2f,
            "Going thirsty for long gives you a headache: this much per game hour when you are completely dry, " +
            "less while only a little thirsty. The game eases a headache by about 0.5-0.75 per hour, so it " +
            "creeps in slowly. Painkillers stop it for a while. 0 turns this off.");
        // This stays below the 0.2 at which the game shows Thirsty. At 0.2 or more, the headache
        // would begin no later than the status does.
        ThirstHeadacheBelow = config.Bind("Needs", "ThirstHeadacheBelow", 0.1f,
            "The headache only starts below this much water (0..1). You get the Thirsty status at 0.2, so the " +
            "first sign of thirst doesn't hurt yet.");
        // Unlike ThirstToHunger and SleepHoursToRest, the value that keeps the game's rate here is
        // 0.5, not 0. At 0.25, eight hours in bed drain as much as two waking hours.
        SleepNeedsRate = config.Bind("Needs", "SleepNeedsRate", 0.25f,
            "How fast hunger and thirst go while you sleep in a bed, compared to awake. The game's own is 0.5, " +
            "which with this mod leaves you parched after a night's sleep; 0.25 means a night of eight hours " +
            "costs about a quarter of your food and water. 0.5 keeps the game's own.");
        // At 7, and read as an even rate, four hours of sleep take an exhausted detective a little
        // over half way, 4 / 7 ≈ 0.57.
        SleepHoursToRest = config.Bind("Needs", "SleepHoursToRest", 7f,
            "Game hours of sleep to go from exhausted to fully rested. The game's own is 4. 0 keeps the game's own.");
        // With the defaults, energy is full after 7 hours but Well Rested starts only at 8. A
        // sleep between the two ends fully rested yet without Well Rested.
        WellRestedAfterHours = config.Bind("Needs", "WellRestedAfterHours", 8f,
            "You only start getting Well Rested after sleeping this many game hours in one go. A nap " +
            "restores energy but doesn't make you well rested.");
        // Multiplies the game's fast-forward while in bed: at 2 a night passes in half the real
        // time it otherwise would.
        SleepTimeScale = config.Bind("Needs", "SleepTimeScale", 2f,
            "Time passes this many times faster than the game's own fast-forward while you sleep in a bed, " +
            "so a full night doesn't drag. 1 keeps the game's own.");
        // Pairs with WokenHeadache, which charges a headache when this wakes you soon after you
        // fall asleep.
        PhoneWakesYou = config.Bind("Needs", "PhoneWakesYou", true,
            "A phone ringing where you are sleeping (or waiting) wakes you up, so you can answer it. " +
            "Each call wakes you only once.");

        CatchingColds = config.Bind("Illness", "CatchingColds", true,
            "Being out in the cold or soaking wet can give you a cold, with a stuffy nose, a headache, fever and chills.");
        // Together with RecoverAboveHeat 0.5, this splits body heat into three bands. Below 0.25 a
        // cold can be caught, from 0.25 up to 0.5 nothing changes, and from 0.5 up it wears off.
        // Keeping this at or below RecoverAboveHeat keeps the middle band from vanishing.
        ColdThreshold = config.Bind("Illness", "ColdThreshold", 0.25f,
            "Below this body heat (0..1) you count as freezing.");
        CatchFromCold = config.Bind("Illness", "CatchFromCold", 0.1f,
            "How much of a cold you pick up per game hour when completely frozen but dry.");
        CatchFromWet = config.Bind("Illness", "CatchFromWet", 0.05f,
            "How much of a cold you pick up per game hour when soaked but warm.");
        // Frozen and soaked with the defaults: 0.1 + 0.05 + 0.1 = 0.25 per hour. With no
        // resistance left and LowImmunityCatch 2, that becomes 0.5.
        CatchFromBoth = config.Bind("Illness", "CatchFromBoth", 0.1f,
            "Extra per game hour on top of the two above when you are frozen AND soaked. With the defaults " +
            "that makes 0.25: fever in about two hours.");
        // Worked example: a cold of 0.6 at 0.03 per hour takes 20 waking hours to pass.
        RecoveryPerHour = config.Bind("Illness", "RecoveryPerHour", 0.03f,
            "How fast a cold wears off per game hour while you are warm and dry and awake. At 0.03 a bad " +
            "cold takes about a day to pass.");
        RecoverAboveHeat = config.Bind("Illness", "RecoverAboveHeat", 0.5f,
            "A cold only wears off when your body heat is at least this. Between this and ColdThreshold it " +
            "neither gets worse nor better.");
        // At 3, bed recovery is 0.09 per hour, so the same 0.6 cold passes in about 6.7 hours of
        // sleep.
        SleepRecovery = config.Bind("Illness", "SleepRecovery", 3f,
            "How many times faster a cold wears off while you sleep in a bed.");
        Immunity = config.Bind("Illness", "Immunity", true,
            "Going hungry, thirsty or without sleep wears down your resistance, and eating, drinking and " +
            "sleeping well build it back up. It is never shown: you only notice it in how easily you catch a " +
            "cold and how long it takes to pass.");
        // Hungry, thirsty and tired together lose 0.03 per hour. With Starving and Parched on top,
        // ImmunityLossStarving raises that to 0.05.
        ImmunityLossPerHour = config.Bind("Illness", "ImmunityLossPerHour", 0.01f,
            "How much resistance (0..1) you lose per game hour for each of Hungry, Thirsty and Tired.");
        ImmunityLossStarving = config.Bind("Illness", "ImmunityLossStarving", 0.01f,
            "Extra resistance lost per game hour for each of Starving and Parched. With the defaults, a whole " +
            "day without food or water takes it from full to about 0.4.");
        // Each good state alone regains more than three times ImmunityBaseGain, and all three
        // together regain 0.15 per hour.
        ImmunityGainPerHour = config.Bind("Illness", "ImmunityGainPerHour", 0.05f,
            "Resistance regained per game hour for each of Energized, Hydrated and Well Rested.");
        ImmunityBaseGain = config.Bind("Illness", "ImmunityBaseGain", 0.015f,
            "Resistance regained per game hour while you are neither hungry, thirsty nor tired.");
        // Scaling evenly means at half resistance the factor sits halfway, 1.5, turning the
        // frozen-and-soaked 0.25 into 0.375 per hour.
        LowImmunityCatch = config.Bind("Illness", "LowImmunityCatch", 2f,
            "How many times faster you catch a cold with no resistance left. In between it scales evenly; 1 " +
            "means resistance doesn't affect catching a cold.");
        // At half resistance the factor is 0.75, so the waking 0.03 per hour becomes 0.0225.
        LowImmunityRecovery = config.Bind("Illness", "LowImmunityRecovery", 0.5f,
            "How fast a cold wears off with no resistance left, compared to full resistance (0.5 = half as " +
            "fast). 1 means resistance doesn't affect getting better.");

        
        // A fraction added to the loss rate: 0.5 gives one and a half times and 1 would double it.
        AlcoholHeatLoss = config.Bind("Alcohol", "AlcoholHeatLoss", 0.5f,
            "While drunk you lose body heat this much faster (0.5 = one and a half times), and you don't feel " +
            "the cold: no shivering, no chills. 0 turns this off. Takes effect after restarting the game.");
        RealisticDrinks = config.Bind("Alcohol", "RealisticDrinks", true,
            "Spirits dry you out instead of quenching thirst, and coffee or tea no longer sober you up or " +
            "cancel painkillers. Takes effect after restarting the game.");
        StrongDrinkThirst = config.Bind("Alcohol", "StrongDrinkThirst", 0.3f,
            "How much thirst a glass of spirits (bourbon, vodka) costs instead of quenching it. Beer, cider " +
            "and wine are unchanged. Takes effect after restarting the game.");
        StrongDrinkTiring = config.Bind("Alcohol", "StrongDrinkTiring", 0.15f,
            "How much energy a glass of spirits costs. Takes effect after restarting the game.");
        // A threshold of 0 is read as off, not as sick at any drunkenness.
        NauseaFromDrunk = config.Bind("Alcohol", "NauseaFromDrunk", 0.7f,
            "Above this drunkenness (0..1) you start feeling sick. 0 turns this off.");
        // At 1.5 per hour from no nausea, RetchAbove 0.8 is reached after 0.8 / 1.5 ≈ 32 minutes,
        // before the game's own easing is counted.
        DrunkNauseaPerHour = config.Bind("Alcohol", "DrunkNauseaPerHour", 1.5f,
            "How fast nausea builds per game hour when completely drunk. The game eases nausea on its own, " +
            "so a little over the line passes and a lot does not.");
        // Worked example: 0.6 of drunkenness that doesn't fit adds 0.6 × 0.5 = 0.3 nausea.
        OverdrinkNausea = config.Bind("Alcohol", "OverdrinkNausea", 0.5f,
            "Once you are as drunk as you can get, whatever more you drink turns into nausea instead: this " +
            "much per unit of drunkenness that doesn't fit. A second bottle of vodka will come back up. " +
            "0 turns this off.");
        // Bound to the Needs section, as are RetchPerHour and VomitTiring, although the entries
        // around them here are in Alcohol. In the file, entries are grouped by this section
        // string, not by their place in this constructor.
        RetchAbove = config.Bind("Needs", "RetchAbove", 0.8f,
            "Above this nausea (0..1) you may throw up wherever you are, not just over a toilet.");
        // A rate, not a chance, so values above 1 are meaningful: 12 per hour averages one
        // throw-up every 60 / 12 = 5 minutes at full nausea.
        RetchPerHour = config.Bind("Needs", "RetchPerHour", 12f,
            "How likely that is per game hour at full nausea (12 = usually within five minutes). Less likely " +
            "when only just past RetchAbove. 0 turns this off.");
        VomitSobers = config.Bind("Alcohol", "VomitSobers", 0.6f,
            "How much a full throw-up sobers you. 0 turns this off.");
        VomitTiring = config.Bind("Needs", "VomitTiring", 0.15f,
            "How much energy throwing up costs. 0 turns this off.");
        // The 0.05 to 0.4 band overlaps MixingDrunkAbove 0.3. Between 0.3 and 0.4, drink both
        // dulls pain and starts mixing with codeine.
        AlcoholPainkiller = config.Bind("Alcohol", "AlcoholPainkiller", true,
            "A drink or two dulls pain: while only a little drunk (about 0.05 to 0.4) you take a quarter less " +
            "damage and headaches ease faster. Any drunker and it stops helping.");
        // Uses CaffeineNoSleepAbove as its line, so that entry has to stay meaningful while this
        // is on.
        CaffeineKeepsAwake = config.Bind("Mixing", "CaffeineKeepsAwake", true,
            "Caffeine keeps you from sleeping (see CaffeineNoSleepAbove): you get straight back up, with no " +
            "energy back and no Well Rested.");
        // At 1, one sleeping pill exactly cancels one coffee's strength of 1. At 0.5, it takes two
        // pills to cancel one coffee.
        SedationWeight = config.Bind("Mixing", "SedationWeight", 1f,
            "Sleeping pills cancel out coffee: each pill counts against this much caffeine when deciding " +
            "whether you are Focused or Wired. Whichever is stronger in your blood wins. 0 turns this off.");
        // A share of what remains: at 0.1, codeine of 3 left after stabilising is cut to 0.3. At 1
        // the share keeps everything.
        HospitalClearsTo = config.Bind("Medicine", "HospitalClearsTo", 0.1f,
            "In hospital you are first stabilised (drugs brought below an overdose), and once you pay the " +
            "medical fees, whatever is left in your blood is cleared down to this share (alcohol wears off on " +
            "its own). 1 keeps them.");
        // Read as a half-life, one coffee's 1 is 0.5 after 2.5 hours and 0.25 after 5. Two
        // coffees' 2 need three halvings, 7.5 hours, to reach 0.25.
        CaffeineHalfLife = config.Bind("Mixing", "CaffeineHalfLife", 2.5f,
            "Game hours for half the caffeine in you to wear off. Each drink adds its own strength (coffee 1, " +
            "Starch Kola 0.85, tea 0.6) for as much of it as you actually drink, so two coffees keep you up " +
            "longer than one, and tea less.");
        // A tea's 0.6 needs log2(0.6 / 0.25) ≈ 1.26 half-lives, about 3.2 hours, to fall to this
        // line.
        CaffeineWiredAbove = config.Bind("Mixing", "CaffeineWiredAbove", 0.25f,
            "You are Wired while the caffeine in you is above this: you fall asleep slowly and sleep badly. " +
            "With the defaults one coffee lasts about five hours, a tea about three, two coffees about seven and " +
            "a half.");
        // A coffee's 1 sits above 0.5 for 2.5 hours and then above the Wired 0.25 for 2.5 more,
        // the as-long-again in the help text. Doubled to 1.0 when exhausted, a single fresh coffee
        // at exactly 1 is not above it.
        CaffeineNoSleepAbove = config.Bind("Mixing", "CaffeineNoSleepAbove", 0.5f,
            "Above this much caffeine you can't fall asleep at all and get straight back up. Between " +
            "CaffeineWiredAbove and this you can, but it takes long and you sleep badly. A coffee keeps you up for " +
            "about two and a half hours, then makes sleep hard for as long again. When you're worn out (energy " +
            "below 0.3) this goes up, to twice as much when exhausted: a coffee can't keep a dead-tired detective " +
            "up, only make the sleep worse. Without Sleep.FallingAsleep this isn't used and Wired keeps you up " +
            "throughout.");
        CaffeineFocus = config.Bind("Mixing", "CaffeineFocus", true,
            "Coffee, tea and Starch Kola make you Focused through the caffeine in you rather than all at once: " +
            "Focused lasts while caffeine is above CaffeineFocusAbove. False keeps the game's own one-off " +
            "boost. Takes effect after restarting the game.");
        // A coffee's 1 takes log2(1 / 0.65) ≈ 0.62 half-lives, about 1.55 hours, to drop to 0.65.
        // Starch Kola's 0.85 takes about 0.39 half-lives, near one hour. Tea's 0.6 starts below
        // the line.
        CaffeineFocusAbove = config.Bind("Mixing", "CaffeineFocusAbove", 0.65f,
            "You stay Focused while the caffeine in you is above this. With the defaults a coffee keeps you " +
            "focused for about an hour and a half, Starch Kola about an hour, and a tea alone not at all.");
        // Counted per cup, two coffees borrow 0.2 energy, which comes back off the energy bar as
        // their caffeine wears off.
        CaffeineDebt = config.Bind("Mixing", "CaffeineDebt", 0.1f,
            "Caffeine borrows energy (0..1): this much per cup of coffee, less for tea, taken back as the " +
            "caffeine wears off, most of it two to six game hours later. 0 turns this off.");
        // Three coffees at once give 3, which is over the line, and two give 2, which is under it.
        // Two coffees an hour old sit at about 2 × 0.76 ≈ 1.52, so a third one then reaches about
        // 2.52 and just crosses.
        CaffeineOverdoseAbove = config.Bind("Mixing", "CaffeineOverdoseAbove", 2.5f,
            "Above this much caffeine you are Jittery: shaky vision and a turning stomach. That's about " +
            "three coffees in a row. 0 turns this off.");
        EmptyStomachNausea = config.Bind("Mixing", "EmptyStomachNausea", 0.25f,
            "Nausea from coffee, tea or Starch Kola while you are Hungry. 0 turns this off.");
        // Worked example: 0.5 of food that doesn't fit adds 0.5 × 0.6 = 0.3 nausea.
        OvereatingNausea = config.Bind("Mixing", "OvereatingNausea", 0.6f,
            "Eating when you are full: whatever doesn't fit goes to your stomach as nausea, this much per " +
            "unit of food, and it builds with every bite. A whole meal on a full stomach will come back up. " +
            "0 turns this off.");

        // One line shared by codeine and sleeping pills, so raising it delays both kinds of mixing
        // together.
        MixingDrunkAbove = config.Bind("Mixing", "MixingDrunkAbove", 0.3f,
            "Drink only mixes with painkillers, cough syrup or sleeping pills once you are this drunk " +
            "(0..1): about three beers or most of a bottle of wine. One spoon of cough syrup stays below it.");
        // A quarter of the worst case, the help text's few drinks and one pill, is about 1 nausea
        // per hour.
        AlcoholCodeineNauseaPerHour = config.Bind("Mixing", "AlcoholCodeineNauseaPerHour", 4f,
            "Nausea per game hour while you are drunk and painkillers or cough syrup are still in you. This " +
            "is the worst case, very drunk on two doses; a few drinks and one pill is about a quarter of it. " +
            "0 turns this off.");
        // A quarter of this worst case is 0.15 energy per hour.
        AlcoholCodeineTiringPerHour = config.Bind("Mixing", "AlcoholCodeineTiringPerHour", 0.6f,
            "Energy (0..1) lost per game hour to the same mix, worst case. 0 turns this off.");
        // With SleepingPillsHalfLife 4, one pill's 1 falls to the 0.5 mixing line after 4 hours,
        // which gives the four-hour window.
        AlcoholAndSleepingPills = config.Bind("Mixing", "AlcoholAndSleepingPills", true,
            "Drunk while a sleeping pill is still working (about four game hours), you black out a couple of " +
            "minutes later, like losing a fight: you may wake up in hospital, with the bill to match.");
        // With this off, a ten-dose painkiller bottle counts as 10 codeine at once, twice
        // CodeineKnockoutAbove's 5.
        OneDosePerPress = config.Bind("Medicine", "OneDosePerPress", true,
            "Pills and cough syrup are taken one dose per press, using the game's own 'take one', instead of " +
            "the whole bottle in one go. A bottle of painkillers holds ten doses, sleeping pills two. With " +
            "this off a bottle goes down at once and counts as every dose in it.");
        // At 3, one dose's 1 stays above the 0.5 mixing line for 3 hours.
        CodeineHalfLife = config.Bind("Medicine", "CodeineHalfLife", 3f,
            "Game hours for half the codeine (painkillers, cough syrup) in you to wear off. Each dose " +
            "adds 1; it mixes with drink while above 0.5.");
        SleepingPillsHalfLife = config.Bind("Medicine", "SleepingPillsHalfLife", 4f,
            "Game hours for half a sleeping pill to wear off. It mixes with drink while above 0.5.");
        CodeineOverdoseAbove = config.Bind("Medicine", "CodeineOverdoseAbove", 3f,
            "Above this much codeine you have a Codeine Overdose: dizzy, slower and sick. That's three doses " +
            "within an hour or two. 0 turns this off.");
        CodeineKnockoutAbove = config.Bind("Medicine", "CodeineKnockoutAbove", 5f,
            "Above this much codeine you pass out, like losing a fight. 0 turns this off.");
        // With each pill adding 1 and a 4-hour half-life, a second pill taken t hours after the
        // first gives 1 + 2^(-t/4). That is above 1.8 while t is under about 1.3 hours.
        SleepingPillsKnockoutAbove = config.Bind("Medicine", "SleepingPillsKnockoutAbove", 1.8f,
            "Above this many sleeping pills in you you pass out on the spot, like losing a fight: two pills " +
            "within about an hour. 0 turns this off.");

        // Master switch for this section: with it false, Tolerance and AlcoholWithdrawalDangerous
        // don't apply either.
        Addictions = config.Bind("Addiction", "Addictions", true,
            "Coffee, cigarettes, drink and codeine (painkillers, cough syrup) can become a habit if you have a " +
            "lot of them for days. Hooked, you get a Craving once one wears off, then Withdrawal if you hold " +
            "out: a headache, the shakes, nausea and so on. A dose fixes it; a few days without and the habit " +
            "fades. False turns habits, withdrawal and tolerance off.");
        // A per-day rate, unlike the per-hour rates elsewhere in these settings.
        HabitDecayPerDay = config.Bind("Addiction", "HabitDecayPerDay", 0.1f,
            "How much of a habit (hidden, 0..1) fades per game day, all the time. At 0.1 a strong habit takes " +
            "about four days without to stop causing withdrawal.");
        CaffeineHabitRate = config.Bind("Addiction", "CaffeineHabitRate", 0.02f,
            "How fast caffeine becomes a habit. At 0.02 a coffee a day never does; three a day get you hooked in " +
            "two or three days, two a day in about a week.");
        NicotineHabitRate = config.Bind("Addiction", "NicotineHabitRate", 0.02f,
            "How fast smoking becomes a habit. At 0.02 a cigarette or two a day never does; five a day get you " +
            "hooked in a day or two, ten in less than a day.");
        AlcoholHabitRate = config.Bind("Addiction", "AlcoholHabitRate", 0.25f,
            "How fast drinking becomes a habit. At 0.25 a glass or two in the evening never does; getting " +
            "properly drunk every night gets you hooked in about three days, drinking yourself under the table " +
            "in less than two.");
        CodeineHabitRate = config.Bind("Addiction", "CodeineHabitRate", 0.015f,
            "How fast painkillers and cough syrup become a habit. At 0.015 one dose a day never does; three a " +
            "day get you hooked in about three days.");
        // Measured on the habit value, while CravingAt and WithdrawalAt below are measured on the
        // withdrawal value. The equal 0.3 defaults are two separate lines.
        HookedAbove = config.Bind("Addiction", "HookedAbove", 0.3f,
            "Below this habit (0..1) there is no withdrawal at all.");
        // Kept below WithdrawalAt so a Craving comes before Withdrawal: at full caffeine habit,
        // about 6 hours to the first and 12 to the second.
        CravingAt = config.Bind("Addiction", "CravingAt", 0.3f,
            "Withdrawal (hidden, 0..1) at which you get a Craving. It builds once a dose wears off: at full " +
            "habit in about 6 game hours for caffeine, 3 for nicotine, 11 for alcohol, 5.5 for codeine; slower " +
            "with a weaker habit.");
        WithdrawalAt = config.Bind("Addiction", "WithdrawalAt", 0.65f,
            "Withdrawal at which the Craving turns into Withdrawal proper: at full habit about 12 game hours " +
            "without caffeine, 6 without nicotine, 24 without drink, 12 without codeine. A weak habit never " +
            "gets this far.");
        Tolerance = config.Bind("Addiction", "Tolerance", true,
            "The stronger the habit, the more it takes: coffee focuses you less and keeps you awake for less, " +
            "drink dulls pain only once you are drunker, painkillers wear off sooner. Overdoses move up much " +
            "less, so a habit brings you closer to one.");
        // Its damage stops at HealthFloor, the same floor as Starving and Parched.
        AlcoholWithdrawalDangerous = config.Bind("Addiction", "AlcoholWithdrawalDangerous", true,
            "With a strong drinking habit, withdrawal turns into Delirium Tremens: no health recovery and " +
            "slowly losing health, never below HealthFloor. False keeps it to the shakes, sweat and nausea.");
        SmokingHungerDebt = config.Bind("Addiction", "SmokingHungerDebt", true,
            "With ImprovedSmoking: the food a cigarette gives you is only a dulled appetite, and the hunger " +
            "comes back over the next couple of game hours. Does nothing without ImprovedSmoking.");

        // A factor on the game's easing: 0.25 × 0.75 ≈ 0.19 per hour, so a headache of 1 lasts
        // over five hours without a painkiller.
        HeadacheFade = config.Bind("Pain", "HeadacheFade", 0.25f,
            "How fast a headache wears off by itself, compared to the game's own (about 0.75 per game hour). " +
            "0.25 keeps a hangover with you all morning unless you take a painkiller; while a painkiller works, " +
            "it wears off at the game's own pace. 1 keeps the game's own.");
        // Paying back three times as fast means 24 hours awake are cleared by 8 hours in bed.
        SleeplessHeadacheAfter = config.Bind("Pain", "SleeplessHeadacheAfter", 18f,
            "After this many game hours without sleep your head starts to ache, worse every hour. Sleep in a " +
            "bed pays the hours back three times as fast as they build up. Coffee doesn't help. 0 turns this off.");
        // With SleeplessHeadacheAfter at 18, the worst rate is reached at 28 hours awake.
        SleeplessHeadachePerHour = config.Bind("Pain", "SleeplessHeadachePerHour", 0.8f,
            "How fast that headache grows at its worst, ten hours past the start, per game hour.");
        WokenHeadache = config.Bind("Pain", "WokenHeadache", 0.5f,
            "Woken up by the phone soon after falling asleep: this much headache, less the longer you slept. " +
            "0 turns this off.");
        // At 10 and with WellRestedAfterHours at 8, a sleep between 8 and 10 hours earns Well
        // Rested with no oversleep headache.
        OversleepAfter = config.Bind("Pain", "OversleepAfter", 10f,
            "Sleeping longer than this many game hours in one go leaves you with a headache. 0 turns this off.");
        Sprains = config.Bind("Pain", "Sprains", true,
            "A fall can twist your ankle: you limp, and running on it hurts (slower, a little health) until a " +
            "painkiller or a day or two of healing.");
        // Tripping over halves this, 0.3 with the default.
        SprainChance = config.Bind("Pain", "SprainChance", 0.6f,
            "Chance to twist your ankle in a bad fall (0..1): one from about the second floor, or one that " +
            "costs 15% of your health. Tripping over is half as likely to do it.");
        // At 3, the chance starts at 3 metres and reaches the full SprainChance at 6.
        SprainFromDrop = config.Bind("Pain", "SprainFromDrop", 3f,
            "Landing from this many metres or more can twist your ankle; the full SprainChance at twice that.");
        // At 1, a sprain lasts between one and one and a half game days before running on it adds
        // more.
        SprainDays = config.Bind("Pain", "SprainDays", 1f,
            "A sprain heals in this many game days, up to half as long again. Running on it makes it longer.");

        // Counted in real minutes while running, unlike the game-hour rates in the other sections.
        RunningThirst = config.Bind("Running", "RunningThirst", 0.1f,
            "Water lost per real minute of running (0..1 of the scale). 0 turns this off.");
        RunningTiring = config.Bind("Running", "RunningTiring", 0.06f,
            "Energy lost per real minute of running. 0 turns this off.");
        RunningWarmth = config.Bind("Running", "RunningWarmth", 0.4f,
            "Body heat gained per real minute of running. 0 turns this off.");
        RunningSweat = config.Bind("Running", "SweatPerMinute", 0.05f,
            "Running long enough to get out of breath makes you sweat: this much hygiene per real minute of " +
            "it. A short dash doesn't. 0 turns this off.");

        // Shortened further for smokers, worn-out or drunk runners, so 20 is the most a Flat
        // runner gets.
        BreathSeconds = config.Bind("Running", "BreathSeconds", 20f,
            "Real seconds you can run without a break before you are Out of Breath and have to slow down. " +
            "Less for a smoker, when worn out or drunk. 0 turns this off.");
        // Getting back half the breath from empty takes 12 / 2 = 6 seconds, after which running is
        // allowed again.
        BreathRecovery = config.Bind("Running", "BreathRecovery", 12f,
            "Real seconds to get your breath back from nothing while walking or standing. You can run again at half.");
        // The enum is named through its namespace because, inside this class, the bare name
        // BreathMode refers to the field.
        BreathMode = config.Bind("Running", "BreathMode", CreatureDiscomforts.BreathMode.Flat,
            "Off: never out of breath. Flat: BreathSeconds, less for smoker's, worn-out or drunk lungs. " +
            "Conditions: whole lungs never run out of breath; the worse your lungs, the sooner they do.");
        // An int whose sign carries meaning: 0 is free and any negative value removes the option.
        // Bound in the Pain section along with SyncClinicFee.
        DoctorFee = config.Bind("Pain", "DoctorFee", 100,
            "Crows a hospital doctor asks to strap a sprained ankle. 0: free; below 0: no such option.");
        SyncClinicFee = config.Bind("Pain", "SyncClinicFee", 200,
            "Crows a clinic doctor asks to strap a sprained ankle. 0: free; below 0: no such option.");

        // Bound after the Running and Pain entries but in the Addiction section, so it still
        // appears with the other habit rates in the file.
        SleepingPillsHabitRate = config.Bind("Addiction", "SleepingPillsHabitRate", 0.03f,
            "How fast sleeping pills become a habit. At 0.03 a pill every other night never does; one every " +
            "night gets you hooked in four or five days.");

        // When false, CaffeineNoSleepAbove is not used and FallAsleepMinutes and
        // CantSleepAfterHours have nothing to time.
        FallingAsleep = config.Bind("Sleep", "FallingAsleep", true,
            "You don't drop off the moment you lie down. Caffeine, pain, hunger, thirst, cold, wet clothes, " +
            "withdrawal, light and noise make it take longer; being tired, a drink or a sleeping pill " +
            "shorten it. You only rest once asleep, and pain, drink, cold and noise make the sleep lighter. " +
            "False: asleep at once.");
        FallAsleepMinutes = config.Bind("Sleep", "FallAsleepMinutes", 15f,
            "Game minutes to fall asleep with nothing keeping you up and not especially tired.");
        // With the defaults, giving up comes after 90 minutes, six times the 15-minute base time
        // to fall asleep.
        CantSleepAfterHours = config.Bind("Sleep", "CantSleepAfterHours", 1.5f,
            "Lying awake this many game hours, you give up and get up. 0: you lie there until you fall asleep.");

        
        DebugLogging = config.Bind("Debug", "DebugLogging", false,
            "Logs every change to your own condition, and what the game has switched on.");
        SurveyKey = config.Bind("Debug", "SurveyKey", KeyCode.F7,
            "Logs which survival statuses the game has enabled and how you are doing right now.");
        OverlayKey = config.Bind("Debug", "OverlayKey", KeyCode.F8,
            "Toggles an on-screen panel with your current needs and how fast they change per game hour.");
        // Writes the table to a fixed path under the BepInEx folder as well as logging it.
        ShopKey = config.Bind("Debug", "ShopKey", KeyCode.F9,
            "Logs every item sold in shops and what it does to your needs, and writes the same as a table to " +
            "BepInEx/CreatureDiscomforts-shop.tsv.");
        IllnessKey = config.Bind("Debug", "IllnessKey", KeyCode.None,
            "Makes your cold 0.2 worse each press; past the worst it cures you. For testing; unbound by " +
            "default (F10 is handy).");
        MoneyKey = config.Bind("Debug", "MoneyKey", KeyCode.None,
            "Gives you 10000 money. For testing; unbound by default (F11 is handy).");

        // A single press already gives 0.35, above the default HookedAbove of 0.3.
        AddictionKey = config.Bind("Debug", "AddictionKey", KeyCode.None,
            "Adds 0.35 habit to coffee, cigarettes, drink and codeine each press; past full it clears them. " +
            "For testing; unbound by default.");
        QuickMenu = config.Bind("Debug", "QuickMenu", false,
            "Lists the actions above (survey, overlay, shop survey, cold, money, habits) in Tobrek's Quick Menu " +
            "(G or D-pad Down), if you have it. For testing; Quick Menu isn't required.");
    }
}

/// <summary>How running spends breath: not at all, by the runner's condition, or the same for all.</summary>
public enum BreathMode { Off, Conditions, Flat }
