/*
 * Holds plugin and hub name strings; the hub item's export attribute reads the plugin and hub
 * names.
 */
namespace ManagePELVOVANUpdatePL
{
    class Constant
    {
        public const string PLUGIN_LOCALIZATION_NAME = "ManagePELVOVANUpdate";
        public const string PLUGIN_NAME = "ManagePELVOVANUpdatePL";
        public const string HubName = "SOFTWARE_HUB";

    }
}
