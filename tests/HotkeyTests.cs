/// <summary>Each hotkey, pressed as the player presses it, through Heartbeat.</summary>
public class HotkeyTests : World
{
    [Fact]
    public void SelfSurveyKeyLogsTheNeeds()
    {
        Press(CreatureDiscomforts.Plugin.Cfg.SurveyKey.Value);
        Assert.True(LoggedLine("[hotkey] self survey"));
        Assert.True(LoggedLine("food 1.00"));
    }
}
