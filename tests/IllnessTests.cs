using CreatureDiscomforts;
using CreatureDiscomforts.Model;

/// <summary>
/// Catching a cold and getting over it, frame by frame through Heartbeat: exposure, immunity,
/// the body's reserves, and the symptoms shown as statuses.
/// </summary>
public class IllnessTests : World
{
    private static void Take(string preset)
    {
        GameHost.Hold(preset);
        FirstPersonItemController.Instance.SetConsuming(true);
        PlayerLoop.Frame(0.1f);
    }

    [Fact]
    public void ColdAndWetBringOnSymptomsPastTheirThresholds()
    {
        Me.heat = 0f;
        Me.wet = 1f; // 0.1 + 0.05 + 0.1 a game hour
        Hours(1f);
        Assert.InRange(Illness.Level, 0.2f, 0.25f); // the first frame only starts the clock
        Assert.True(Shown("StuffyNose")); // from 0.15
        Assert.False(Shown("Fever"));     // from 0.5
        Hours(2f);
        Assert.InRange(Illness.Level, 0.7f, 0.75f);
        Assert.True(Shown("Fever"));
        Assert.True(Shown("Chills"));     // from 0.7
        Assert.True(Me.headache >= 0.45f);
        Assert.True(LoggedLine("[me] showing Fever"));
    }

    [Fact]
    public void ColdHoldsInBetweenWearsOffWhenWarmAndFasterAsleep()
    {
        try
        {
            Plugin.Cfg.IllnessKey.Value = KeyCode.F10;
            for (int i = 0; i < 3; i++) Press(KeyCode.F10); // 0.6
        }
        finally { Plugin.Cfg.IllnessKey.Value = KeyCode.None; }
        Me.heat = 0.4f; // above ColdThreshold, below RecoverAboveHeat
        Hours(1f);
        Assert.Equal(0.6f, Illness.Level, 3);
        Me.heat = 1f;
        Hours(2f);
        Assert.Equal(0.54f, Illness.Level, 2); // 0.03 an hour
        InteractionController.Instance.lockedInInteraction = new Interactable
        { preset = new InteractablePreset { specialCaseFlag = InteractablePreset.SpecialCase.bed } };
        Hours(1f);
        Assert.Equal(0.45f, Illness.Level, 2); // three times as fast in bed
        InteractionController.Instance.lockedInInteraction = null;
    }

    [Fact]
    public void WornDownBodyCatchesAColdFaster()
    {
        Me.nourishment = Me.hydration = Me.energy = 0.1f;
        Hours(10f); // 0.01 an hour for each of hungry, thirsty, tired
        Assert.Equal(0.7f, Immunity.Level, 2);
        Me.wet = 1f;
        Hours(1f);
        // A fit body picks up 0.05 here; at 0.7 resistance the rate is x1.3 and rising.
        Assert.InRange(Illness.Level, 0.06f, 0.07f);
    }

    [Fact]
    public void BodyReserveDrainsWithoutFoodAndRefillsWhenFed()
    {
        Me.nourishment = 0f;
        Hours(4f);
        Assert.Equal(1f - 4f * Plugin.Cfg.BodyLossPerHour.Value, Reserves.Body, 2);
        Me.nourishment = 1f;
        Hours(4f);
        Assert.Equal(1f - 4f * (Plugin.Cfg.BodyLossPerHour.Value - Plugin.Cfg.BodyGainPerHour.Value), Reserves.Body, 2);
    }

    [Fact]
    public void RemedyHidesTheSymptomsItRelievesOnly()
    {
        Me.heat = 0f;
        Me.wet = 1f;
        Hours(3f);
        Take("CoughMedicine");
        Assert.False(Shown("Fever"));
        Assert.False(Shown("StuffyNose"));
        Assert.True(Shown("Chills"));
        Assert.True(LoggedLine("[me] hiding Fever"));
    }

    [Fact]
    public void TurningColdsOffEndsTheCold()
    {
        Me.heat = 0f;
        Me.wet = 1f;
        Hours(1f);
        Assert.True(Shown("StuffyNose"));
        try
        {
            Plugin.Cfg.CatchingColds.Value = false;
            Hours(1f);
            Assert.Equal(0f, Illness.Level);
            Assert.False(Shown("StuffyNose"));
        }
        finally { Plugin.Cfg.CatchingColds.Value = true; }
    }
}
