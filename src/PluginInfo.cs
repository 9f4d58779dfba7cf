/*
 * Holds the plugin's identifier, display name and version as constants.
 */
namespace CreatureDiscomforts;

public static class PluginInfo
{
    public const string Guid = "melvaro.creaturediscomforts";
    public const string Name = "Creature Discomforts";
    public const string Version = "1.4.0";
}
