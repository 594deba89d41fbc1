/*
 * Holds shared string constants, including the localization name the converters use for lookups.
 */
namespace ManageMyUpdatePL
{
    internal class Constant 
    {
        public const string PLUGIN_LOCALIZATION_NAME = "ManageMyUpdate";
        public const string ADVANCED_TOOLS_HUB_NAME = "ADVANCED_TOOLS";
        public const string HubName = @"SOFTWARE_HUB";
    }
}
