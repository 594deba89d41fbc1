/*
 * Shared string constants; PLUGIN_NAME selects which plugin's localized resources the converter
 * reads.
 */
namespace ManageMySoftwarePL
{
    internal class Constants
    {
        public const string HubName = "SOFTWARE_HUB";
        public const string PLUGIN_NAME = "ManageMySoftware";
    }
}
