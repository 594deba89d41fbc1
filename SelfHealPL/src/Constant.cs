namespace SelfHealPL
{
    /// <summary>
    /// Shared names for this plugin; HubName places the tile on its hub.
    /// </summary>
    class Constant
    {
        /// <summary>
        /// Plugin localization
        /// </summary>
        public const string PLUGIN_LOCALIZATION_NAME = "SelfHeal";

        /// <summary>
        /// Hub name
        /// </summary>
        public const string HubName = "SOFTWARE_HUB";
    }
}
