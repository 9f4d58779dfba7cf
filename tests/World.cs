using BepInEx.Logging;
using CreatureDiscomforts;
using SOD.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The loader's part once per run (installed plug-ins, Plugin.Load, a world), then per test a new player at full
/// needs, a new game for the plug-in's state, and the log of what the test did.
/// </summary>
public abstract class World
{
    protected static readonly string Root = Path.Combine(Path.GetTempPath(), "cd-tests-" + Environment.ProcessId);
    private static readonly List<string> Lines = new();

    static World()
    {
        BepInEx.Paths.BepInExRootPath = Path.Combine(Root, "BepInEx");
        ManualLogSource.Logged += (_, line) => { lock (Lines) Lines.Add(line); };
        // the companion smoking plug-in, installed beside this one
        BepInEx.Unity.IL2CPP.IL2CPPChainloader.Instance.Plugins["Sclamy.ImprovedSmoking"] = new BepInEx.Unity.IL2CPP.PluginInfo();
        // the quick menu and the two dialog add-ons, installed too
        BepInEx.Unity.IL2CPP.IL2CPPChainloader.Instance.Plugins["Tobrek.QuickMenu"] = new BepInEx.Unity.IL2CPP.PluginInfo();
        foreach (string addOn in new[] { "DialogUIRework", "DialogFramework" })
            System.Reflection.Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, addOn + ".dll"));
        new Plugin().Load();
        GameHost.Start();
        GameHost.Run(1f);
    }

    protected readonly Player Me;

    protected World()
    {
        Me = GameHost.NewPlayer();
        SessionData.Instance.gameTime = 20f;
        SessionData.Instance.currentTimeMultiplier = 1f;
        CitizenBehaviour.Instance.timeOnLastGameWorldUpdate = 20f;
        StatusController.Instance.counts.Clear();
        StatusController.Instance.activeStatuses.Clear();
        InteractionController.Instance.lockedInInteraction = null;
        FirstPersonItemController.Instance.isConsuming = false;
        GameplayController.Instance.money = 500;
        Input.Down.Clear();
        Lib.SaveGame.NewGame();
        lock (Lines) Lines.Clear();
    }

    /// <summary>What the plug-in logged since the test began.</summary>
    protected static List<string> Logged() { lock (Lines) return Lines.ToList(); }

    protected static bool LoggedLine(string part) => Logged().Any(l => l.Contains(part));

    /// <summary>Whether the game shows the named status.</summary>
    protected static bool Shown(string status) => StatusController.Instance.activeStatuses.Any(p => p.name == status);

    /// <summary>Presses a key for one frame.</summary>
    protected static void Press(KeyCode key)
    {
        Input.Down.Add(key);
        PlayerLoop.Frame(0.1f);
    }

    /// <summary>Game hours pass in frames of a tenth of a game hour.</summary>
    protected static void Hours(float hours)
    {
        float multiplier = SessionData.Instance.currentTimeMultiplier;
        SessionData.Instance.currentTimeMultiplier = 60f;
        GameHost.Run(hours, 0.1f); // at x60 a real second is a game hour
        SessionData.Instance.currentTimeMultiplier = multiplier;
    }
}
