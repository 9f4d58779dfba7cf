// Stand-in for the BepInEx 6 mod loader (IL2CPP flavour): only the members the plug-in calls.
// ConfigFile really reads and writes a .cfg file; ManualLogSource writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
    }

    /// <summary>Where the loader keeps its files; the host sets the root.</summary>
    public static class Paths
    {
        /// <summary>
        /// Settable here so a host can choose the root; in BepInEx the loader sets it from the
        /// game's location and the setter is private.
        /// </summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        /// <summary>Every line written, so a host can show or check what was logged.</summary>
        public static event Action<string, string> Logged;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Prints straight to the console and raises the static Logged event; in BepInEx a log
        /// source instead raises its LogEvent, and registered listeners do the writing.
        /// </summary>
        private void Write(string level, object data)
        {
            var line = $"[{level,-7}:{SourceName}] {data}";
            Console.WriteLine(line);
            Logged?.Invoke(level, data?.ToString());
        }
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; protected init; }
        public string Key { get; protected init; }
        public string Description { get; protected init; }
        public Type SettingType { get; protected init; }
        public abstract object BoxedValue { get; set; }
        public object DefaultValue { get; protected init; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            _file = file; Section = section; Key = key; Description = description;
            SettingType = typeof(T); DefaultValue = defaultValue; _value = defaultValue;
        }
        public T Value
        {
            get => _value;
            // Saves on every set, even of an unchanged value, and raises no SettingChanged event;
            // BepInEx ignores an equal value, raises the event and saves only while
            // SaveOnConfigSet is on.
            set { _value = value; _file.Save(); }
        }
        public override object BoxedValue { get => _value; set => Value = (T)value; }
        internal void Load(T value) => _value = value;
    }

    /// <summary>A .cfg file of [Section] blocks with "Key = value" lines and # comments.</summary>
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> _read = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            if (saveOnInit) Save();
        }

        private void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line[1..^1]; continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            // A new entry is made on every call, so binding one section and key twice gives two
            // entries and two lines in the saved file; BepInEx returns the entry already bound
            // there.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_read.TryGetValue((section, key), out var text))
            {
                try { entry.Load((T)Parse(text, typeof(T))); }
                catch (Exception) { /* a value that does not parse keeps the default */ }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        private static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true)
            : type == typeof(string) ? text
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static string Format(object value) =>
            value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine($"[{group.Key}]").AppendLine();
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description)) sb.AppendLine("## " + e.Description);
                    sb.AppendLine($"# Setting type: {e.SettingType.Name}");
                    sb.AppendLine($"# Default value: {Format(e.DefaultValue)}");
                    sb.AppendLine($"{e.Key} = {Format(e.BoxedValue)}").AppendLine();
                }
            }
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    using BepInEx.Configuration;
    using BepInEx.Logging;

    /// <summary>The loader creates the plug-in, then calls Load.</summary>
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (info?.GUID ?? GetType().Name) + ".cfg"), false);
            if (info != null) IL2CPPChainloader.Instance.Plugins[info.GUID] = new PluginInfo { Instance = this };
        }

        public abstract void Load();
    }

    public class PluginInfo
    {
        public object Instance { get; set; }
    }

    /// <summary>The loaded plug-ins by GUID; a host adds others it pretends are installed.</summary>
    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}
