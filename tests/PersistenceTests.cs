using BepInEx.Configuration;
using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using CreatureDiscomforts.Model;
using SOD.Common;

/// <summary>A world with saves of its own: a save's path, and a save loaded from given plug-in data.</summary>
public abstract class SaveWorld : World
{
    protected static string SavePath(string name) => Path.Combine(Root, "saves", name + ".sav");

    /// <summary>The plug-in's file beside a save, as the save hooks name it.</summary>
    protected static string DataPath(string name) => Path.Combine(Root, "saves", name + "_creaturediscomforts.json");

    /// <summary>Loads a save whose plug-in file holds the given JSON.</summary>
    protected static void LoadSaved(string json)
    {
        Directory.CreateDirectory(Path.Combine(Root, "saves"));
        File.WriteAllText(DataPath("given"), json);
        Lib.SaveGame.Load(SavePath("given"));
    }
}

/// <summary>The plug-in's state through the game's save, load and delete, and its settings file.</summary>
public class PersistenceTests : SaveWorld
{
    [Fact]
    public void SaveLoadAndDeleteCarryTheStateInAFileBesideTheSave()
    {
        // a cold caught out in the cold and wet, and a coffee
        Me.heat = 0f; Me.wet = 1f;
        Hours(1f);
        GameHost.Hold("Coffee");
        FirstPersonItemController.Instance.SetConsuming(true);
        GameHost.Run(3f);
        float ill = Illness.Level, caffeine = Substances.Level(Substance.Caffeine);
        Assert.True(ill > 0f && caffeine > 0f);

        Lib.SaveGame.Save(SavePath("slot1"));
        Assert.True(File.Exists(DataPath("slot1")));
        Lib.SaveGame.NewGame();
        Assert.Equal(0f, Illness.Level);

        Lib.SaveGame.Load(SavePath("slot1"));
        Assert.Equal(ill, Illness.Level, 4);
        Assert.Equal(caffeine, Substances.Level(Substance.Caffeine), 4);
        Assert.True(LoggedLine("[me] loaded illness"));

        Lib.SaveGame.Delete(SavePath("slot1"));
        Assert.False(File.Exists(DataPath("slot1")));
    }

    [Fact]
    public void MissingOrUnreadableFileLoadsAHealthyState()
    {
        Me.heat = 0f; Me.wet = 1f;
        Hours(1f);
        Assert.True(Illness.Level > 0f);
        Lib.SaveGame.Load(SavePath("never-saved"));
        Assert.Equal(0f, Illness.Level);

        Hours(1f);
        Assert.True(Illness.Level > 0f);
        LoadSaved("{ not json");
        Assert.Equal(0f, Illness.Level);
        Assert.True(LoggedLine("[me] unreadable save data, starting healthy"));
    }

    [Fact]
    public void SavedValuesOutOfRangeAreBroughtBack()
    {
        // an illness past full and a strapping without a sprain
        LoadSaved("""{ "Illness": 3, "Strapped": true }""");
        Assert.Equal(1f, Illness.Level);
        Assert.False(Ankle.Strapped);

        // a sprain longer than any can be is cut to the longest: SprainDays × 1.5 days and 12 h
        LoadSaved("""{ "SprainedUntil": 1000 }""");
        PlayerLoop.Frame(0.1f);
        float longest = Plugin.Cfg.SprainDays.Value * 1.5f * 24f + 12f;
        Assert.Equal(SessionData.Instance.gameTime + longest, Ankle.SprainedUntil, 1);
    }

    [Fact]
    public void ASprainShowsWithItsOwnIcon()
    {
        LoadSaved("""{ "SprainedUntil": 30 }""");
        PlayerLoop.Frame(0.1f);
        StatusPreset shown = StatusController.Instance.activeStatuses.Single(p => p.presetName == "SprainedAnkle");
        // the embedded blank PNG, 1×1, at the default scale as the game's leg icon has none here
        Assert.Equal("SprainedAnkle", shown.icon.name);
        Assert.Equal(1, shown.icon.texture.width);
        Assert.Equal(100f, shown.icon.pixelsPerUnit);
        Assert.Null(Toolbox.Instance.allStatuses.Single(p => p.name == "BrokenLeg").icon);
    }

    [Fact]
    public void SettingsFileHoldsTheDefaultsAndReadsBack()
    {
        string cfg = Path.Combine(BepInEx.Paths.ConfigPath, "melvaro.creaturediscomforts.cfg");
        string text = File.ReadAllText(cfg);
        Assert.Contains("[Pain]", text);
        Assert.Contains("DoctorFee = 100", text);
        Assert.Contains("SyncClinicFee = 200", text);
        Assert.Contains("SurveyKey = F7", text);
        Assert.Contains("IllnessKey = None", text);
        Assert.Contains("CatchingColds = true", text, StringComparison.OrdinalIgnoreCase);

        // a player's edits come back under the same keys; a value that does not parse keeps the default
        string edited = Path.Combine(Root, "edited.cfg");
        File.WriteAllText(edited, text.Replace("DoctorFee = 100", "DoctorFee = 250")
            .Replace("SurveyKey = F7", "SurveyKey = F6").Replace("SyncClinicFee = 200", "SyncClinicFee = lots"));
        var read = new Settings(new ConfigFile(edited, false));
        Assert.Equal(250, read.DoctorFee.Value);
        Assert.Equal(KeyCode.F6, read.SurveyKey.Value);
        Assert.Equal(200, read.SyncClinicFee.Value);
    }
}
