using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using SOD.Common;

/// <summary>
/// The body in motion and in pain, as Heartbeat and the patched game calls drive it: breath,
/// ankles, headaches, a drink's relief and the voice that speaks for the player.
/// </summary>
public class BodyTests : World
{
    private static Settings Cfg => Plugin.Cfg;

    /// <summary>Runs with a sprain certain on any fall, then puts the chance back.</summary>
    private static void SureSprain(Action body)
    {
        float chance = Cfg.SprainChance.Value;
        Cfg.SprainChance.Value = 10f;
        GameHost.Run(2f); // past the last test's fall, so this one is not taken for the same fall
        try { body(); }
        finally { Cfg.SprainChance.Value = chance; }
    }

    [Fact]
    public void AHealthyRunnerRunsOutOfBreathAfterBreathSeconds()
    {
        Lib.GameMessage.Spoken.Clear();
        Me.isRunning = Me.isMoving = true;
        GameHost.Run(Cfg.BreathSeconds.Value - 1f); // the default, Flat: whole lungs, BreathSeconds of breath
        Assert.False(Shown("OutOfBreath"));
        GameHost.Run(2f);
        Assert.Equal(0f, Running.Breath);
        Assert.True(Shown("OutOfBreath"));
        Assert.Contains("Need to... catch my breath.", Lib.GameMessage.Spoken);
        Assert.True(Me.hydration < 0.98f); // running makes thirsty

        Me.isRunning = false;
        GameHost.Run(8f); // half the breath back
        Assert.False(Shown("OutOfBreath"));
    }

    [Fact]
    public void ConditionsSparesWholeLungsAndOffNeverRunsOut()
    {
        var mode = Cfg.BreathMode.Value;
        Me.isRunning = Me.isMoving = true;
        try
        {
            Cfg.BreathMode.Value = BreathMode.Conditions;
            GameHost.Run(40f); // a whole body has endless breath
            Assert.Equal(1f, Running.Breath);

            Me.energy = 0f; // worn out: lungs x0.7, about 33 s of breath
            GameHost.Run(30f);
            Assert.True(Running.Breath > 0f);
            GameHost.Run(5f);
            Assert.Equal(0f, Running.Breath);

            Cfg.BreathMode.Value = BreathMode.Off;
            GameHost.Run(1f);
            Assert.Equal(1f, Running.Breath);
            Assert.False(Shown("OutOfBreath"));
        }
        finally { Cfg.BreathMode.Value = mode; }
    }

    /// <summary>A frame in the air at the given height, then a frame landed on the ground.</summary>
    private void Fall(float metres, float? healthOnLanding = null)
    {
        Me.isGrounded = false;
        Me.transform.position = new Vector3(0, metres, 0);
        PlayerLoop.Frame(0.1f);
        Me.transform.position = Vector3.zero;
        if (healthOnLanding is float health) Me.currentHealth = health;
        Me.isGrounded = true;
        PlayerLoop.Frame(0.1f);
    }

    [Fact]
    public void AHardLandingSprainsTheAnkle() => SureSprain(() =>
    {
        Fall(5f);

        float now = SessionData.Instance.gameTime;
        Assert.InRange(Ankle.SprainedUntil, now + 24f * Cfg.SprainDays.Value, now + 36f * Cfg.SprainDays.Value);
        Assert.True(Shown("SprainedAnkle"));
        Assert.True(StatusController.Instance.movementSpeedMultiplier < 1f);
        Assert.True(LoggedLine("[me] sprained ankle after a 5.0 m drop"));
    });

    [Fact]
    public void NoSprainFromAShortDropOrWithSprainsOff() => SureSprain(() =>
    {
        Fall(0.8f, healthOnLanding: 0.8f); // hurt in the air, but a hop under a metre is no fall

        Cfg.Sprains.Value = false;
        try { Me.Trip(0.1f); PlayerLoop.Frame(0.1f); }
        finally { Cfg.Sprains.Value = true; }
        Assert.Equal(0f, Ankle.SprainedUntil);
        Assert.False(Shown("SprainedAnkle"));
    });

    [Fact]
    public void ALineSaidWhileBusyWaitsUntilThePlayerIsFree() => SureSprain(() =>
    {
        Lib.GameMessage.Spoken.Clear();
        Me.transitionActive = true;
        Me.Trip(0.1f); // the trip sprains, and the player says so
        GameHost.Run(1f);
        Assert.Empty(Lib.GameMessage.Spoken);

        Me.transitionActive = false;
        GameHost.Run(1f);
        Assert.Empty(Lib.GameMessage.Spoken); // not free long enough yet
        GameHost.Run(1f);
        Assert.Equal(new[] { "Ugh. Twisted my ankle." }, Lib.GameMessage.Spoken);
    });

    [Fact]
    public void LongAwakeBringsAHeadache()
    {
        float grace = Cfg.SleeplessHeadacheAfter.Value;
        Cfg.SleeplessHeadacheAfter.Value = 1f;
        try
        {
            Hours(0.9f);
            Assert.Equal(0f, Me.headache);
            Hours(1.5f);
            Assert.True(Me.headache > 0.02f);
        }
        finally { Cfg.SleeplessHeadacheAfter.Value = grace; }
    }

    [Fact]
    public void TheGamesSmallHeadacheDropsAreSlowedButNotWhileConsuming()
    {
        Me.headache = 0.5f;
        Me.AddHeadache(-0.04f);
        Assert.Equal(0.5f - 0.04f * Cfg.HeadacheFade.Value, Me.headache, 5);
        Me.AddHeadache(-0.1f); // larger than a fade step: left alone
        Assert.Equal(0.39f, Me.headache, 5);
        FirstPersonItemController.Instance.isConsuming = true;
        Me.AddHeadache(-0.04f);
        Assert.Equal(0.35f, Me.headache, 5);
    }

    [Fact]
    public void ADrinkOrTwoDullsPain()
    {
        Me.drunk = 0.3f; Me.headache = 0.5f;
        Hours(0.5f);
        Assert.Equal(0.75f, StatusController.Instance.damageIncomingMultiplier, 4);
        Assert.True(Me.headache < 0.3f);
    }

    [Fact]
    public void MoreThanThatDoesNotHelp()
    {
        Me.drunk = 0.6f; Me.headache = 0.5f;
        Hours(0.5f);
        Assert.Equal(1f, StatusController.Instance.damageIncomingMultiplier, 4);
        Assert.Equal(0.5f, Me.headache);
    }
}
