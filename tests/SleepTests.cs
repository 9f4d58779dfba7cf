using CreatureDiscomforts;
using CreatureDiscomforts.Effects;

/// <summary>
/// Going to bed as the game does (locked into a bed, passing time) and what the plug-in makes of
/// it frame by frame: falling asleep, waking, the pace and needs of sleep, the phone, SleepHook.
/// </summary>
public class SleepTests : World, IDisposable
{
    // 15h is neither a good nor a bad hour for either chronotype, so the sleeper's roll is moot.
    public SleepTests() => SessionData.Instance.decimalClock = 15f;

    public void Dispose()
    {
        TelephoneController.Instance.activeCalls.Clear();
        GetUp();
        SessionData.Instance.decimalClock = 0f;
    }

    private static void LieDown()
    {
        InteractionController.Instance.lockedInInteraction = new Interactable
        { preset = new InteractablePreset { specialCaseFlag = InteractablePreset.SpecialCase.bed } };
        Player.Instance.spendingTimeMode = true;
    }

    private static void GetUp()
    {
        ActionController.Instance.CancelPassTime(null, null, Player.Instance);
        PlayerLoop.Frame(0.1f);
    }

    /// <summary>Frames of six real seconds (a tenth of a game hour at x1) until <paramref name="hours"/> have passed.</summary>
    private static void For(float hours)
    {
        float until = SessionData.Instance.gameTime + hours;
        for (int i = 0; i < 2000 && SessionData.Instance.gameTime < until; i++) PlayerLoop.Frame(6f);
    }

    private static TelephoneController.PhoneCall Ring(NewGameLocation where)
    {
        var call = new TelephoneController.PhoneCall
        { state = TelephoneController.CallState.Ringing, toNS = new Telephone { location = where } };
        TelephoneController.Instance.activeCalls.Add(call);
        return call;
    }

    [Fact]
    public void TiredPlayerFallsAsleepInBedAndWakesOnGettingUp()
    {
        Me.energy = 0.2f; // 15 min eased by tiredness: under six
        LieDown();
        For(0.2f);
        Assert.True(FallingAsleep.Asleep);
        Assert.True(LoggedLine("[me] fell asleep after"));
        GetUp();
        Assert.False(FallingAsleep.Asleep);
    }

    [Fact]
    public void WideAwakeInBedTurnsRestlessThenGivesUpAndGetsUp()
    {
        LieDown(); // full energy: 15 min x 7, past the 1.5 h give-up
        For(0.5f);
        Assert.Contains(StatusController.Instance.activeStatuses, s => s.name == "Restless");
        For(1.1f);
        Assert.False(FallingAsleep.Asleep);
        Assert.False(Me.spendingTimeMode);
        Assert.Null(InteractionController.Instance.lockedInInteraction);
        Assert.True(LoggedLine("[me] woke up: can't fall asleep after 1.5h"));
        Assert.DoesNotContain(StatusController.Instance.activeStatuses, s => s.name == "Restless");
    }

    [Fact]
    public void AsleepTimeRunsFasterAndHungerSlower()
    {
        Me.energy = 0.2f;
        LieDown();
        For(0.2f);
        Assert.Equal(2f, SessionData.Instance.currentTimeMultiplier);
        Assert.True(LoggedLine("[me] sleep: time x1 -> x2"));
        float food = Me.nourishment, from = SessionData.Instance.gameTime;
        For(4f);
        float hours = SessionData.Instance.gameTime - from;
        // The game drains at its full rate here; the plug-in hands back (0.5 - 0.25) of it.
        float gameDrain = GameplayControls.Instance.playerHungerRate * hours;
        Assert.InRange(food - Me.nourishment, gameDrain * 0.7f, gameDrain * 0.8f);
        GetUp();
        Assert.Equal(1f, SessionData.Instance.currentTimeMultiplier);
    }

    [Fact]
    public void TirednessDrainsOnceAwakeAndComesBackOnlyOnceAsleep()
    {
        Me.wellRested = 0.5f;
        Hours(2f);
        // The game's tiredness rate once, not twice; well rested fades by 0.5 a game hour.
        Assert.Equal(1f - 2f * GameplayControls.Instance.playerTirednessRate, Me.energy, 2);
        Assert.Equal(0f, Me.wellRested, 2);

        Me.energy = 0.2f;
        PlayerLoop.Frame(0.1f); // the last game hour's frame ends out of bed
        LieDown();
        for (int i = 0; i < 3; i++) PlayerLoop.Frame(0.6f); // in bed, not yet asleep: no energy back
        Assert.False(FallingAsleep.Asleep);
        Assert.Equal(0.2f, Me.energy, 3);
        For(3f); // asleep, at 1/SleepHoursToRest of a bar an hour
        Assert.True(Me.energy > 0.45f, $"energy {Me.energy}");
    }

    [Fact]
    public void RingingPhoneHereWakesTheSleeperOncePerCall()
    {
        Me.energy = 0.2f;
        LieDown();
        For(0.2f);
        Assert.True(FallingAsleep.Asleep);
        Ring(Me.currentGameLocation);
        PlayerLoop.Frame(0.1f);
        Assert.False(Me.spendingTimeMode);
        Assert.True(LoggedLine("[me] woke up: the phone is ringing"));
        PlayerLoop.Frame(0.1f);
        Assert.True(Me.headache > 0.4f); // woken minutes into the night
        LieDown();
        PlayerLoop.Frame(0.1f);
        Assert.True(Me.spendingTimeMode); // the same call does not wake twice
    }

    [Fact]
    public void PhoneLeavesYouAloneWhenOffElsewhereOrNotPassingTime()
    {
        Ring(Me.currentGameLocation);
        PlayerLoop.Frame(0.1f); // awake and not passing time: nothing to end
        Assert.False(Wake.StopPassingTime(Me, "test"));
        TelephoneController.Instance.activeCalls.Clear();

        LieDown();
        Ring(new NewAddress { name = "Office" });
        PlayerLoop.Frame(0.1f);
        Assert.True(Me.spendingTimeMode);
        try
        {
            Plugin.Cfg.PhoneWakesYou.Value = false;
            Ring(Me.currentGameLocation);
            PlayerLoop.Frame(0.1f);
            Assert.True(Me.spendingTimeMode);
        }
        finally { Plugin.Cfg.PhoneWakesYou.Value = true; }
        Assert.False(LoggedLine("[me] woke up"));
    }

    [Fact]
    public void SleepHookGivesTheModelsAnswerEitherSideOfTheRestedLine()
    {
        // Full energy weighs 6 against 15 min: 105 min, for being wide awake.
        Assert.Equal(105f, SleepHook.MinutesToFallAsleep(), 1);
        Assert.Equal("Wide awake. Great.", SleepHook.KeptAwakeBy());
        // At 0.6 nothing keeps you up, and tiredness eases it: 15 / 1.8.
        Me.energy = 0.6f;
        Assert.Equal(15f / 1.8f, SleepHook.MinutesToFallAsleep(), 1);
        Assert.Null(SleepHook.KeptAwakeBy());
    }

    [Fact]
    public void WithFallingAsleepOffBedIsSleepAtOnce()
    {
        try
        {
            Plugin.Cfg.FallingAsleep.Value = false;
            LieDown(); // wide awake, and asleep all the same
            PlayerLoop.Frame(0.1f);
            Assert.True(FallingAsleep.Asleep);
        }
        finally { Plugin.Cfg.FallingAsleep.Value = true; }
    }
}
