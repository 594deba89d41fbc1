using System;
using MiteVelToolkit.APIs;

namespace MiteVelToolkit.Metrics
{
    /// <summary>
    /// Records what the user does, as usage metrics, through the metrics log the process has
    /// loaded. Without one (no metrics plug-in) nothing is recorded.
    /// </summary>
    public static class MetricsController
    {
        public static void LogItem(string area, string function, string action = null, string result = null, params string[] extensionKeys)
        {
            var entry = new BaseMetricEntry { Area = area, Function = function, Action = action, Result = result };
            if (extensionKeys != null)
            {
                entry.ExtensionKeys.AddRange(extensionKeys);
            }
            Log(entry);
        }

        /// <summary>An application's own entry, with its keys already set.</summary>
        public static void LogItem(ApplicationIDEnum applicationId, string area, string function, string action, string result, string[] extensionKeys)
        {
            var entry = new BaseMetricEntry { ApplicationID = applicationId.ToString(), Area = area, Function = function, Action = action, Result = result };
            if (extensionKeys != null)
            {
                entry.ExtensionKeys.AddRange(extensionKeys);
            }
            Log(entry);
        }

        /// <summary>An entry made by the caller; a VCR entry goes to the log's VCR list.</summary>
        public static void LogItem(IMetricEntry entry, bool isVCR)
        {
            Log(entry, isVCR);
        }

        public static void LogException(Exception exception, string area, string function)
        {
            Log(new BaseMetricEntry { Area = area, Function = function, Exception = exception });
        }

        private static void Log(IMetricEntry entry, bool isVCR = false)
        {
            var service = App.AppCore.AppCore.ApplicationService;
            IMetricsLog log = service != null ? service.GetInstanceOf<IMetricsLog>() : null;
            if (log != null && isVCR)
            {
                log.LogVCR(entry);
            }
            else if (log != null)
            {
                log.LogItem(entry);
            }
        }
    }
}
