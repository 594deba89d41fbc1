// Stand-in for the usage-telemetry SDK's "improvement program" wrapper that the connection
// wizard's logging (MetricsLogging) calls, over the same local store as PhilatelistWrapper:
// events and settings are kept as lines of the application's file of the day, only while the user
// takes part in the improvement program.
using System.Linq;

namespace MetricsLogging
{
    public static class PELVOVANImprovement
    {
        /// <summary>0 when the SDK started; 1 when the user does not take part.</summary>
        public static int Initialize(string applicationName)
        {
            return MetricsPhilatelistAPI.TelemetryStore.OptedIn() ? 0 : 1;
        }

        public static void SubmitEventAsync(string applicationName, params string[] keys)
        {
            MetricsPhilatelistAPI.TelemetryStore.Add(applicationName, "Event", keys);
        }

        public static void SubmitSettingAsync(string applicationName, string keyOne, string keyTwo, string value, int flags)
        {
            MetricsPhilatelistAPI.TelemetryStore.Add(applicationName, "Setting", keyOne, keyTwo, value);
        }

        public static void SubmitSettingAsync(string applicationName, int keyCount, string[] keys, int flags)
        {
            MetricsPhilatelistAPI.TelemetryStore.Add(applicationName, "Setting", keys.Take(keyCount).ToArray());
        }

        /// <summary>Entries are written as they come, so there is nothing to wait for.</summary>
        public static void Finalize(string applicationName, int timeoutMs)
        {
        }
    }
}
