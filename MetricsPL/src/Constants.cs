/*
 * Holds the plugin's display name as a compile-time string constant.
 */
namespace MetricsPL
{
    class Constants
    {
        public const string PLUGIN_NAME = "Metrics";

    }
}
