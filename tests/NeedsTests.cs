/*
 * Drives the player's needs through frames and game hours and checks what the plug-in changes: the
 * thirst rate derived from hunger, the edited shop presets, retching, the debug probe's log lines,
 * food taken back after smoking, and the parched effects. A test saves any setting it alters and
 * restores it in finally. NewSave swaps in a fresh GameplayControls for the span of its body, then
 * puts the previous one back and runs a frame, so the plug-in sees the old controls again before
 * the next test.
 */
using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using SOD.Common;

/// <summary>
/// Hunger, thirst and the stomach, as Heartbeat and the patched Player.Add* calls drive them:
/// the thirst rate, the edited shelf, retching, the needs log, smoking and the reserves.
/// </summary>
public class NeedsTests : World
{
    private static Settings Cfg => Plugin.Cfg;

    /// <summary>A new save's GameplayControls for the span of <paramref name="body"/>.</summary>
    private static void NewSave(Action<GameplayControls> body)
    {
        // The current controls are kept so they can be put back once the body has run.
        var old = GameplayControls.Instance;
        var go = new GameObject("Save");
        var g = go.AddComponent<GameplayControls>();
        // The new save's own rates: hunger 0.04 and thirst 0.05.
        g.playerHungerRate = 0.04f; g.playerThirstRate = 0.05f;
        // After the body, the frame run in finally lets the plug-in pick up the restored controls.
        try { body(g); }
        finally { Object.Destroy(go); GameplayControls.Instance = old; PlayerLoop.Frame(0.1f); }
    }

    [Fact]
    public void ThirstFollowsHungerOnANewSave() => NewSave(g =>
    {
        // One frame lets the plug-in notice the new controls and rewrite their thirst rate.
        PlayerLoop.Frame(0.1f);
        // Thirst becomes hunger times the ratio; at a ratio of 1.5, for example, 0.04 gives 0.06.
        Assert.Equal(0.04f * Cfg.ThirstToHunger.Value, g.playerThirstRate, 5);
        Assert.True(LoggedLine("[me] thirst rate"));
    });

    [Fact]
    public void ThirstRatioOfZeroPutsTheFirstVanillaRateBack()
    {
        float ratio = Cfg.ThirstToHunger.Value;
        // A ratio of 0 disables the derivation, so thirst must fall back to the first rate the
        // plug-in read.
        Cfg.ThirstToHunger.Value = 0f;
        // The stand-in's vanilla thirst, read once at load; the new save's own 0.05 is not vanilla.
        try { NewSave(g => { PlayerLoop.Frame(0.1f); Assert.Equal(0.03f, g.playerThirstRate, 5); }); }
        finally { Cfg.ThirstToHunger.Value = ratio; }
    }

    [Fact]
    public void ShelfWasEditedOnceAndAStrongDrinkDehydrates()
    {
        var shelf = Toolbox.Instance.objectPresetDictionary;
        // A strong drink has its hydration and energy set to the negatives of the two settings.
        Assert.Equal(-Cfg.StrongDrinkThirst.Value, shelf["Whiskey"].retailItem.hydration);
        Assert.Equal(-Cfg.StrongDrinkTiring.Value, shelf["Whiskey"].retailItem.energy);
        Assert.Equal(0.2f, shelf["Beer"].retailItem.hydration);      // not strong
        Assert.Equal(0f, shelf["Water"].retailItem.numb);            // no longer cancels painkillers
        Assert.Equal(0f, shelf["Coffee"].retailItem.alertness);      // the caffeine focuses instead
        // The coffee's alertness before the edit is still readable here, even though the shelf now
        // shows 0.
        Assert.Equal(0.6f, Shelf.OriginalAlertness(shelf["Coffee"]));

        GameHost.Hold("Whiskey");
        FirstPersonItemController.Instance.SetConsuming(true);
        GameHost.Run(3f);
        Assert.True(Me.hydration < 0.75f);
    }

    [Fact]
    public void HighSicknessEndsInARetch()
    {
        float rate = Cfg.RetchPerHour.Value;
        Cfg.RetchPerHour.Value = 1e6f; // a certain retch on the first step
        Lib.GameMessage.Spoken.Clear();
        // The count is taken first, so the test can check that exactly one spatter was added.
        int spatters = SpatterSimulation.Executed.Count;
        try
        {
            // Sickness at 0.95 is above the retch threshold; the drunkenness is there to show it
            // drops.
            Me.sick = 0.95f; Me.drunk = 0.5f;
            GameHost.Run(2f);
        }
        finally { Cfg.RetchPerHour.Value = rate; }
        // A retch clears sickness, sets hygiene to 0.5, lowers drunkenness and leaves one vomit
        // spatter.
        Assert.Equal(0f, Me.sick);
        Assert.Equal(0.5f, Me.hygiene, 3);
        Assert.True(Me.drunk < 0.5f);                                  // sobered a little
        Assert.Equal(spatters + 1, SpatterSimulation.Executed.Count);
        Assert.Equal("Vomit(Clone)", SpatterSimulation.Executed[^1].pattern.name);
        Assert.Contains("Oh no...", Lib.GameMessage.Spoken);
        Assert.True(LoggedLine("[me] retching where you stand"));
    }

    [Fact]
    public void NoRetchAtTheThresholdOrInBed()
    {
        float rate = Cfg.RetchPerHour.Value;
        Cfg.RetchPerHour.Value = 1e6f;
        try
        {
            // Sickness exactly at the threshold does not retch, so the value must be strictly
            // above it.
            Me.sick = Cfg.RetchAbove.Value;
            GameHost.Run(1f);
            Assert.Equal(Cfg.RetchAbove.Value, Me.sick);

            Me.sick = 0.95f;
            // Lying in bed blocks a retch even at 0.95.
            InteractionController.Instance.lockedInInteraction = new Interactable
            { preset = new InteractablePreset { specialCaseFlag = InteractablePreset.SpecialCase.bed } };
            GameHost.Run(1f);
            Assert.Equal(0.95f, Me.sick);
        }
        finally { Cfg.RetchPerHour.Value = rate; }
        Assert.False(LoggedLine("[me] retching"));
    }

    [Fact]
    public void DrinkingPastTheCapTurnsToSickness()
    {
        Me.drunk = 0.9f;
        // 0.9 plus 0.3 passes the cap of 1 by 0.2, and that 0.2 becomes sickness at the
        // OverdrinkNausea rate.
        Me.AddDrunk(0.3f);
        Assert.Equal(Cfg.OverdrinkNausea.Value * 0.2f, Me.sick, 4);
    }

    [Fact]
    public void SelfProbeLogsJumpsAndSumsTheDrain()
    {
        // The probe writes its lines only while debug logging is on.
        Cfg.DebugLogging.Value = true;
        try
        {
            Me.hydration = 0.3f;
            GameHost.Hold("Water");
            FirstPersonItemController.Instance.TakeOne();
            Hours(0.5f);
        }
        finally { Cfg.DebugLogging.Value = false; }
        // Hydration 0.3 plus the water's 0.5 is logged as a jump to 0.80.
        Assert.True(LoggedLine("[me] jump water +0.50 -> 0.80"));
        Assert.Contains(Logged(), l => l.StartsWith("[me] flow") && l.Contains("food -0.0"));
    }

    [Fact]
    public void SelfProbeIsSilentWithDebugLoggingOff()
    {
        GameHost.Hold("Water");
        FirstPersonItemController.Instance.TakeOne();
        Hours(0.5f);
        Assert.DoesNotContain(Logged(), l => l.StartsWith("[me] jump") || l.StartsWith("[me] flow"));
    }

    [Fact]
    public void FoodFromSmokingIsTakenBack()
    {
        // Food added while smoking is active is recorded as a debt of 0.1.
        FirstPersonItemController.Instance.smokingActive = 1;
        try { Me.nourishment = 0.5f; Me.AddNourishment(0.1f); }
        finally { FirstPersonItemController.Instance.smokingActive = 0; }
        Assert.Equal(0.1f, SmokingHunger.Debt, 3);
        // Over two hours the debt is paid back out of nourishment: 0.6 falls below 0.52 once the
        // 0.1 and the game's own hunger are taken.
        Hours(2f);
        Assert.True(SmokingHunger.Debt < 0.01f);
        Assert.True(Me.nourishment < 0.52f); // the 0.1 went back, beside the game's own hunger
    }

    [Fact]
    public void ParchedHurtsAndStopsRecovery()
    {
        float loss = Cfg.WaterLossPerHour.Value;
        // At 2 an hour the reserve runs out within the first of the two hours.
        Cfg.WaterLossPerHour.Value = 2f; // the reserve runs low within the hour
        try { Me.hydration = 0f; Hours(2f); }
        finally { Cfg.WaterLossPerHour.Value = loss; }
        Assert.True(Shown("Parched"));
        Assert.True(StatusController.Instance.disabledRecovery);
        Assert.True(Me.currentHealth < 1f);
        Assert.True(Me.headache > 0f); // thirst headache
    }

    [Fact]
    public void ParchedNeverTakesHealthBelowTheFloorNorDoesATrip()
    {
        float loss = Cfg.WaterLossPerHour.Value, damage = Cfg.ParchedDamage.Value;
        Cfg.WaterLossPerHour.Value = 2f; Cfg.ParchedDamage.Value = 5f;
        try
        {
            Me.hydration = 0f;
            Hours(2f);
            // Even with damage at 5, health stops at HealthFloor times maximum health.
            float floor = Cfg.HealthFloor.Value * Me.maximumHealth;
            Assert.Equal(floor, Me.currentHealth, 4);
            // A trip cannot take health below the same floor.
            Me.Trip(0.5f);
            Assert.Equal(floor, Me.currentHealth, 4);
        }
        finally { Cfg.WaterLossPerHour.Value = loss; Cfg.ParchedDamage.Value = damage; }
        Assert.True(LoggedLine("(health floor)"));
    }
}
