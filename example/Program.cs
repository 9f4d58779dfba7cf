// The loader's part and the game's part: create the plug-in, Load it, start a world with a
// player, then run game frames. Each argument (or line of standard input) is a key name pressed
// for one frame, e.g. F7, F8, F9, or G to open the quick menu; "-" reads keys from standard
// input. Between presses, a game hour passes.
using UnityEngine;

BepInEx.Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "cd-example", "BepInEx");
// the installed plug-ins: the quick menu, and the two dialog add-ons' assemblies
BepInEx.Unity.IL2CPP.IL2CPPChainloader.Instance.Plugins["Tobrek.QuickMenu"] = new BepInEx.Unity.IL2CPP.PluginInfo();
foreach (string addOn in new[] { "DialogUIRework", "DialogFramework" })
    System.Reflection.Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, addOn + ".dll"));
new CreatureDiscomforts.Plugin().Load();
Player player = GameHost.Start();
GameHost.Run(60f);

IEnumerable<string> keys = args.Length == 1 && args[0] == "-"
    ? Console.In.ReadToEnd().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
    : args;
foreach (string key in keys)
{
    if (!Enum.TryParse(key, true, out KeyCode code)) { Console.WriteLine($"no key {key}"); continue; }
    Console.WriteLine($"> {code}");
    Input.Down.Add(code);
    // G opens the quick menu
    if (code == KeyCode.G) Console.WriteLine($"quick menu: {string.Join(" | ", QuickMenu.Menu.Open())}");
    GameHost.Run(60f);
    // what the last frame drew, e.g. the needs overlay after F8
    if (GUI.Drawn.Count > 0) Console.WriteLine(string.Join(Environment.NewLine, GUI.Drawn));
}
Console.WriteLine($"game time {SessionData.Instance.gameTime:F2}h, nourishment {player.nourishment:F2}, " +
    $"hydration {player.hydration:F2}, energy {player.energy:F2}, money {GameplayController.Instance.money}");
