/*
 * Tests each substance rule end to end by holding a game item, pressing use or lighting up, and
 * running frames, then reading levels from Substances and statuses from the game's status list.
 * Use and Smoke are the only ways a test takes anything in, so intake goes through the same hands
 * the player uses. Each test starts from World's new player and new game, so every level begins at
 * zero. Config values live on the shared Plugin.Cfg, so a test that changes one restores it in
 * finally before later tests run.
 */
using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using CreatureDiscomforts.Model;

/// <summary>
/// What goes into the body and what it does there: intake, the hospital ward, overdose,
/// withdrawal and mixing, each driven by holding an item, pressing use and running frames.
/// </summary>
public class SubstanceTests : World
{
    private static FirstPersonItemController Hands => FirstPersonItemController.Instance;

    /// <summary>Holds a fresh item, presses use and runs frames until the hands are done.</summary>
    internal static Interactable Use(string preset)
    {
        var item = GameHost.Hold(preset);
        Hands.SetConsuming(true);
        // The 40-frame cap stops a consume that never ends from hanging the test; the loop stops
        // as soon as the hands report they are done.
        for (int i = 0; i < 40 && Hands.isConsuming; i++) PlayerLoop.Frame(0.1f);
        PlayerLoop.Frame(0.1f); // the plug-in sees the last units go
        return item;
    }

    /// <summary>One cigarette lit and put out.</summary>
    private static void Smoke()
    {
        // Two lit frames and one put-out frame: the put-out frame ends this smoke, so the next
        // Smoke is credited as a new one.
        Hands.smokingActive = 1;
        PlayerLoop.Frame(0.1f);
        PlayerLoop.Frame(0.1f);
        Hands.smokingActive = 0;
        PlayerLoop.Frame(0.1f);
    }

    private static float Level(Substance s) => Substances.Level(s);

    [Fact]
    public void CoffeeCaffeineRisesByTheUnitsDrunk()
    {
        var cup = GameHost.Hold("Coffee");
        Hands.SetConsuming(true);
        // Ten frames of drinking, then setting consuming to false, leave the cup partly full.
        for (int i = 0; i < 10; i++) PlayerLoop.Frame(0.1f);
        Hands.SetConsuming(false); // put down half drunk
        PlayerLoop.Frame(0.1f);
        Assert.InRange(cup.cs, 0.3f, 0.7f);
        // Caffeine follows the part drunk: with cs at 0.5 the expected level is 0.6 × (1 − 0.5) =
        // 0.3.
        Assert.Equal(0.6f * (1f - cup.cs), Level(Substance.Caffeine), 0.01f);

        Hands.SetConsuming(true); // and finished
        for (int i = 0; i < 40 && Hands.isConsuming; i++) PlayerLoop.Frame(0.1f);
        PlayerLoop.Frame(0.1f);
        Assert.Equal(0.6f, Level(Substance.Caffeine), 0.01f);
        Assert.True(LoggedLine("intake (Coffee): Caffeine"));
    }

    [Fact]
    public void CigaretteCreditsNicotineOncePerSmoke()
    {
        GameHost.Hold("Cigarettes");
        try
        {
            Hands.smokingActive = 1;
            // Nicotine is still 1 after ten lit frames, however long the cigarette burns.
            for (int i = 0; i < 10; i++) PlayerLoop.Frame(0.1f); // however long it burns
            Assert.Equal(1f, Level(Substance.Nicotine), 0.01f);
            Hands.smokingActive = 0;
            PlayerLoop.Frame(0.1f);
            Smoke();
            // One credit per smoke gives 1 + 1 = 2, allowing a little decay.
            Assert.Equal(2f, Level(Substance.Nicotine), 0.02f);
        }
        finally { Hands.smokingActive = 0; }
    }

    [Fact]
    public void HospitalWardCapsLevelsOnEntry()
    {
        var home = Me.currentGameLocation;
        // The ward is made as an address whose preset is named HospitalWard.
        var ward = new NewAddress { name = "Ward", addressPreset = new AddressPreset { name = "HospitalWard" } };
        // Three painkillers of about 1 codeine each leave the level above 2.4, the cap this test
        // expects on entry.
        for (int i = 0; i < 3; i++) Use("Painkillers");
        Use("Coffee");
        float caffeine = Level(Substance.Caffeine);
        Assert.True(Level(Substance.Codeine) > 2.4f);

        Me.currentGameLocation = ward;
        PlayerLoop.Frame(0.1f);
        // Entering the ward caps codeine at 0.8 × 3 = 2.4.
        Assert.Equal(0.8f * 3f, Level(Substance.Codeine), 0.01f); // 80% of the overdose level
        Assert.Equal(caffeine, Level(Substance.Caffeine), 0.01f); // under its cap: left alone

        Use("Painkillers"); // staying in the ward caps nothing more
        // 2.4 plus about 1 more goes past 3, because the cap applies only on entering.
        Assert.True(Level(Substance.Codeine) > 3f);

        var limit = Plugin.Cfg.CodeineOverdoseAbove.Value;
        try
        {
            Plugin.Cfg.CodeineOverdoseAbove.Value = 0f; // no overdose, no cap
            Me.currentGameLocation = home;
            PlayerLoop.Frame(0.1f);
            Me.currentGameLocation = ward;
            PlayerLoop.Frame(0.1f);
            // With the overdose level at 0 there is no cap, so the re-entry leaves codeine above
            // 3.
            Assert.True(Level(Substance.Codeine) > 3f);
        }
        finally { Plugin.Cfg.CodeineOverdoseAbove.Value = limit; }

        Me.currentGameLocation = home; // leaving and coming back caps again
        PlayerLoop.Frame(0.1f);
        Me.currentGameLocation = ward;
        PlayerLoop.Frame(0.1f);
        // With the limit restored, entering again caps codeine back to 2.4.
        Assert.Equal(2.4f, Level(Substance.Codeine), 0.01f);
    }

    [Fact]
    public void EnoughCaffeineOrCodeineShowsItsOverdose()
    {
        // Five coffees at 0.6 each give about 3 caffeine, past the overdose level of 2.5.
        for (int i = 0; i < 5; i++) Use("Coffee");
        Assert.True(Shown("Jittery"));
        Assert.False(Shown("CodeineOverdose"));
        // Four painkillers at about 1 each take codeine past 3.
        for (int i = 0; i < 4; i++) Use("Painkillers");
        Assert.True(Shown("CodeineOverdose"));
    }

    [Fact]
    public void OverdoseHoldsUntilTenPercentBelowItsLevel()
    {
        for (int i = 0; i < 5; i++) Use("Coffee");
        while (Level(Substance.Caffeine) > 2.4f) Hours(0.1f); // under 2.5, over 2.25
        Assert.True(Shown("Jittery"));
        while (Level(Substance.Caffeine) >= 2.2f) Hours(0.1f);
        Assert.False(Shown("Jittery"));

        // About 2.2 plus 1.2 is back over 2.5.
        for (int i = 0; i < 2; i++) Use("Coffee"); // back over the level
        Assert.True(Shown("Jittery"));
        var limit = Plugin.Cfg.CaffeineOverdoseAbove.Value;
        try
        {
            Plugin.Cfg.CaffeineOverdoseAbove.Value = 0f; // zero: never an overdose
            PlayerLoop.Frame(0.1f);
            Assert.False(Shown("Jittery"));
        }
        finally { Plugin.Cfg.CaffeineOverdoseAbove.Value = limit; }
    }

    [Fact]
    public void LevelsHalvePerHalfLifeAndTracesClear()
    {
        Use("Coffee");
        float start = Level(Substance.Caffeine);
        Hours(2.5f); // one caffeine half-life
        // With a 2.5-hour half-life, 0.6 falls to 0.3.
        Assert.Equal(start / 2f, Level(Substance.Caffeine), 0.02f);
        Hours(30f); // below a trace it is gone, not a lingering crumb
        Assert.Equal(0f, Level(Substance.Caffeine));

        var half = Plugin.Cfg.CodeineHalfLife.Value;
        try
        {
            Plugin.Cfg.CodeineHalfLife.Value = 0f; // no half-life: it never wears off
            Use("Painkillers");
            Hours(3f);
            // One painkiller gives 1 codeine, and with no half-life it stays at 1 after three
            // hours.
            Assert.Equal(1f, Level(Substance.Codeine), 0.001f);
        }
        finally { Plugin.Cfg.CodeineHalfLife.Value = half; }
    }

    [Fact]
    public void HabitThenAbstinenceShowsCravingThenWithdrawal()
    {
        GameHost.Hold("Cigarettes");
        for (int h = 0; h < 12; h++) { Smoke(); Hours(1f); } // a pack-a-day half day
        Assert.True(Addiction.Hooked(Substance.Nicotine));
        Assert.False(Shown("NicotineCraving")); // topped up: no craving yet

        int hours = 0;
        while (!Shown("NicotineCraving") && hours++ < 24) Hours(1f);
        Assert.True(Shown("NicotineCraving"));
        while (!Shown("NicotineWithdrawal") && hours++ < 48) Hours(1f);
        Assert.True(Shown("NicotineWithdrawal"));
        Assert.False(Shown("NicotineCraving")); // one stage at a time
        float habit = Addiction.Habit(Substance.Nicotine);
        // Withdrawal must be at least the WithdrawalAt setting and at most habit / 0.7.
        Assert.InRange(Addiction.Withdrawal(Substance.Nicotine), Plugin.Cfg.WithdrawalAt.Value, habit / 0.7f + 0.001f);

        Smoke(); // enough of it puts it all away
        Assert.False(Shown("NicotineWithdrawal"));
        Assert.False(Shown("NicotineCraving"));
    }

    [Fact]
    public void CaffeineShowsWiredAndKeepsYouFromSleep()
    {
        Use("Coffee");
        Assert.True(Shown("Wired"));
        var bed = new Interactable { preset = new InteractablePreset { presetName = "Bed", specialCaseFlag = InteractablePreset.SpecialCase.bed } };
        InteractionController.Instance.lockedInInteraction = bed;
        Me.spendingTimeMode = true; // passing time in bed
        // One frame in bed while Wired is enough to end passing time.
        PlayerLoop.Frame(0.1f);
        Assert.False(Me.spendingTimeMode);
        Assert.True(LoggedLine("woke up: too wired"));

        // The bed is locked in again, so AddEnergy is called while in bed, where rest would
        // normally count.
        InteractionController.Instance.lockedInInteraction = bed;
        Me.energy = 0.5f;
        Me.AddEnergy(0.2f); // no rest while wired
        Assert.Equal(0.5f, Me.energy);
    }

    [Fact]
    public void SleepingPillsCancelCaffeinesStimulation()
    {
        Use("Coffee");
        Assert.True(Shown("Wired"));
        Use("Sleeping Pills");
        // Stimulation is exactly zero, not just lower.
        Assert.Equal(0f, Substances.Stimulation());
        Assert.False(Shown("Wired"));
    }

    [Fact]
    public void AlcoholWithSleepingPillsBlacksYouOut()
    {
        var setting = Plugin.Cfg.AlcoholAndSleepingPills.Value;
        try
        {
            Plugin.Cfg.AlcoholAndSleepingPills.Value = false;
            Use("Beer");
            Use("Beer");
            Use("Sleeping Pills");
            Hours(0.2f);
            // With the mix setting off, two beers and the pills cause no knockout in 0.2 hours.
            Assert.False(Me.playerKOInProgress);

            // Everything taken above is still in the body, so turning the setting on is enough to
            // cause the knockout within the next 0.2 hours.
            Plugin.Cfg.AlcoholAndSleepingPills.Value = true;
            Hours(0.2f);
            Assert.True(Me.playerKOInProgress);
            Assert.True(LoggedLine("alcohol and sleeping pills"));
        }
        finally { Plugin.Cfg.AlcoholAndSleepingPills.Value = setting; }
    }
}
