/*
 * Tests each hotkey as a real press through World.Press, checking the log, the shop table file,
 * model levels, drawn GUI and money. Keys that are unbound by default are bound for a single test
 * and set back to KeyCode.None in finally. The quick-menu test turns its setting on for its span
 * in the same way.
 */
using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using CreatureDiscomforts.Model;

/// <summary>Each hotkey, pressed as the player presses it, through Heartbeat.</summary>
public class HotkeyTests : World
{
    [Fact]
    public void SelfSurveyKeyLogsTheNeeds()
    {
        Press(Plugin.Cfg.SurveyKey.Value);
        Assert.True(LoggedLine("[hotkey] self survey"));
        Assert.True(LoggedLine("food 1.00"));
    }

    [Fact]
    public void ShopKeyLogsTheItemsAndWritesTheTable()
    {
        // The table is deleted first, so the rows read afterwards can only come from this press.
        string table = Path.Combine(BepInEx.Paths.BepInExRootPath, "CreatureDiscomforts-shop.tsv");
        File.Delete(table);
        Press(Plugin.Cfg.ShopKey.Value);
        Assert.True(LoggedLine("[hotkey] shop survey"));
        Assert.True(LoggedLine("[shop] 11 retail items"));
        string[] rows = File.ReadAllLines(table);
        // The header row is tab-separated and begins with the category and preset columns.
        Assert.StartsWith("category\tpreset\t", rows[0]);
        Assert.Contains(rows, r => r.Contains("\tCoffee\t"));
    }

    [Fact]
    public void IllnessKeyMakesTheColdWorse()
    {
        // unbound by default: bound for this test only
        Plugin.Cfg.IllnessKey.Value = KeyCode.F10;
        try
        {
            Press(KeyCode.F10);
            // One press raises a cold from zero to 0.2.
            Assert.Equal(0.2f, Illness.Level, 3);
        }
        finally { Plugin.Cfg.IllnessKey.Value = KeyCode.None; }
    }

    [Fact]
    public void AddictionKeyAddsHabitToEveryTrackedSubstance()
    {
        Plugin.Cfg.AddictionKey.Value = KeyCode.F6;
        try
        {
            Press(KeyCode.F6);
            // Every tracked substance gets the same 0.35 of habit from a single press.
            Assert.All(Addiction.Tracked, s => Assert.Equal(0.35f, Addiction.Habit(s), 2));
        }
        finally { Plugin.Cfg.AddictionKey.Value = KeyCode.None; }
    }

    [Fact]
    public void OverlayKeyShowsThePanelUntilPressedAgain()
    {
        try
        {
            // Drawing starts from an empty list, so whatever appears here came from the panel.
            GUI.Drawn.Clear();
            Press(Plugin.Cfg.OverlayKey.Value);
            Assert.Contains(GUI.Drawn, d => d.StartsWith("box"));
            Assert.Contains(GUI.Drawn, d => d.Contains("<b>me</b>") && d.Contains("food"));

            // The second press hides the panel; after clearing the list, one more frame must draw
            // nothing.
            Press(Plugin.Cfg.OverlayKey.Value);
            GUI.Drawn.Clear();
            PlayerLoop.Frame(0.1f);
            Assert.Empty(GUI.Drawn);
        }
        finally { if (NeedsOverlay.Visible) NeedsOverlay.Toggle(); }
    }

    [Fact]
    public void MoneyKeyGivesTenThousand()
    {
        Plugin.Cfg.MoneyKey.Value = KeyCode.F11;
        try
        {
            Press(KeyCode.F11);
            // The starting 500 plus 10,000 gives 10,500.
            Assert.Equal(10_500, GameplayController.Instance.money);
            Assert.True(LoggedLine("[hotkey] +10000 money"));
        }
        finally { Plugin.Cfg.MoneyKey.Value = KeyCode.None; }
    }

    [Fact]
    public void QuickMenuListsTheEntriesWhileOnAndChoosingMoneyGivesTenThousand()
    {
        Assert.Empty(QuickMenu.Menu.Open()); // QuickMenu is off by default
        Plugin.Cfg.QuickMenu.Value = true;
        try
        {
            // The six entries are listed in this order only while the setting is on.
            Assert.Equal(new[] { "CD: self survey", "CD: needs panel", "CD: shop survey", "CD: cold +0.2",
                "CD: habits +0.35", "CD: +10000 money" }, QuickMenu.Menu.Open());
            Assert.True(QuickMenu.Menu.Choose("CD: +10000 money"));
            Assert.Equal(10_500, GameplayController.Instance.money);
        }
        finally { Plugin.Cfg.QuickMenu.Value = false; }
    }
}
