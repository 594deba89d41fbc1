/*
 * Shared strings: HubName is the hub id passed to the hub view model, and two of the others form a
 * config lookup.
 */
namespace AboutPELVOVANHubPL
{
    class Constants
    {
        public const string PLUGIN_NAME = "AboutPELVOVANHub";
        public const string HubName = "ABOUT_PELVOVAN";
        public const string HotTopicsPluginName = "Message";
        public const string EnableHotTopics = "EnableHotTopics";
        public const string CheckVuMessages = "CheckVUMessages";
    }
}
