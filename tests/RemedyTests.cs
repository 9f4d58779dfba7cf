using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using CreatureDiscomforts.Model;

/// <summary>
/// Medicines and the splint, pressed as the player presses use: the relief a dose gives, how
/// recent doses and habit shorten it, one dose per press, and the splint on a sprain.
/// </summary>
public class RemedyTests : World
{
    private static FirstPersonItemController Hands => FirstPersonItemController.Instance;

    /// <summary>Hours of relief one use of the preset gives the symptom, from the press on.</summary>
    private static float Relief(string preset, string symptom)
    {
        float pressed = SessionData.Instance.gameTime;
        SubstanceTests.Use(preset);
        return Remedies.SaveRelief()[symptom] - pressed;
    }

    [Fact]
    public void PainkillersRelieveHeadacheForHours()
    {
        Assert.False(Remedies.Relieved("Headache"));
        SubstanceTests.Use("Painkillers");
        Assert.True(Remedies.Relieved("Headache"));
        Assert.True(Remedies.Relieved("Leg"));
        Hours(3.5f);
        Assert.True(Remedies.Relieved("Headache"));
        Hours(1f); // four hours are up
        Assert.False(Remedies.Relieved("Headache"));
    }

    [Fact]
    public void OneDosePerPress()
    {
        var pills = SubstanceTests.Use("Painkillers");
        Assert.Equal(7f, pills.cs); // one of eight
        Assert.Equal(1f, Substances.Level(Substance.Codeine), 0.01f);

        var setting = Plugin.Cfg.OneDosePerPress.Value;
        try
        {
            Plugin.Cfg.OneDosePerPress.Value = false; // the game's own continuous use
            GameHost.Hold("Painkillers");
            Hands.SetConsuming(true);
            for (int i = 0; i < 30; i++) PlayerLoop.Frame(0.1f);
            Assert.True(Hands.isConsuming);
            Assert.False(Hands.takeOneActive);
        }
        finally
        {
            Hands.SetConsuming(false);
            Plugin.Cfg.OneDosePerPress.Value = setting;
        }
    }

    [Fact]
    public void SplintOnASprainLetsItHealFaster()
    {
        SubstanceTests.Use("Splint"); // nothing to splint yet
        Assert.False(Ankle.Splinted);

        var chance = Plugin.Cfg.SprainChance.Value;
        try
        {
            Plugin.Cfg.SprainChance.Value = 2f; // a trip always sprains
            Me.Trip(0f);
        }
        finally { Plugin.Cfg.SprainChance.Value = chance; }
        PlayerLoop.Frame(0.1f);
        Assert.True(Shown("SprainedAnkle"));
        float left = Ankle.HoursLeft();

        SubstanceTests.Use("Splint");
        Assert.True(Ankle.Splinted);
        Assert.True(Shown("SplintedAnkle"));
        Assert.False(Shown("SprainedAnkle"));
        Assert.Equal(left / 2f, Ankle.HoursLeft(), 0.1f);
    }

    [Fact]
    public void EarlierDosesShortenReliefDownToAQuarter()
    {
        // A heat pack gives two hours; each earlier dose in 24h takes a third off, floor 0.5 h.
        foreach (float expected in new[] { 2f, 1.34f, 0.8978f, 0.6015f, 0.5f, 0.5f })
            Assert.Equal(expected, Relief("HeatPack", "Chills"), 0.001f);

        var before = Remedies.SaveRelief();
        SubstanceTests.Use("Water"); // not a remedy: nothing changes
        Assert.Equal(before, Remedies.SaveRelief());

        SessionData.Instance.gameTime += 25f; // the doses are out of the window
        Assert.Equal(2f, Relief("HeatPack", "Chills"), 0.001f);
        SessionData.Instance.gameTime -= 5f; // a dose after now does not count either
        Assert.Equal(2f, Relief("HeatPack", "Chills"), 0.001f);
    }

    [Fact]
    public void CodeineHabitCutsPainkillerRelief()
    {
        var key = Plugin.Cfg.AddictionKey.Value;
        try
        {
            Plugin.Cfg.AddictionKey.Value = KeyCode.F10;
            Press(KeyCode.F10); // a step of habit on everything
        }
        finally { Plugin.Cfg.AddictionKey.Value = key; }
        float habit = Addiction.Habit(Substance.Codeine);
        Assert.True(habit > 0.3f);
        Assert.Equal(4f * (1f - 0.4f * habit), Relief("Painkillers", "Headache"), 0.01f);
    }
}
