namespace VCRescueMetricsBL
{
    /// <summary>
    /// Holds values shared across the plugin; the plugin name also serves as the system-wide mutex
    /// name.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// Short name of the plugin
        /// </summary>
        public const string PLUGIN_NAME = "VCRescueMetrics";
    }
}
