using System;
using MiteVelToolkit.APIs;

namespace MiteVelToolkit.Metrics
{
    /// <summary>
    /// Records what the user does, as usage metrics, through the metrics log the process has
    /// loaded. Without one (no metrics plug-in) nothing is recorded, and a metric that can't be
    /// recorded never stops the work that logs it.
    /// </summary>
    public static class MetricsController
    {
        public static void LogItem(string area, string function, string action = null, string result = null, params string[] extensionKeys)
        {
            Log(NewEntry(area, function, action, result, extensionKeys), false);
        }

        /// <summary>Logs the entry under another application than the program's own.</summary>
        public static void LogItem(ApplicationIDEnum applicationID, string area, string function, string action, string result, string[] extensionKeys)
        {
            BaseMetricEntry entry = NewEntry(area, function, action, result, extensionKeys);
            entry.NewApplicationID = ApplicationName(applicationID);
            Log(entry, false);
        }

        /// <summary>
        /// Logs an entry the caller built; with vcrLog it goes to the log's LogVCR, which sends an
        /// event by its first extension key only.
        /// </summary>
        public static void LogItem(IMetricEntry metricEntry, bool vcrLog)
        {
            Log(metricEntry, vcrLog);
        }

        public static void LogException(Exception exception, string area, string function)
        {
            Log(new BaseMetricEntry { Area = area, Function = function, Exception = exception }, false);
        }

        private static BaseMetricEntry NewEntry(string area, string function, string action, string result, string[] extensionKeys)
        {
            var entry = new BaseMetricEntry { Area = area, Function = function, Action = action, Result = result };
            if (extensionKeys != null)
            {
                entry.ExtensionKeys.AddRange(extensionKeys);
            }
            return entry;
        }

        private static string ApplicationName(ApplicationIDEnum applicationID)
        {
            switch (applicationID)
            {
                case ApplicationIDEnum.MITEVELONLINE_HEALTH:
                    return "PELVOVAN Care D";
                default:
                    return applicationID.ToString();
            }
        }

        private static void Log(IMetricEntry entry, bool vcrLog)
        {
            try
            {
                var service = App.AppCore.AppCore.ApplicationService;
                IMetricsLog log = service != null ? service.GetInstanceOf<IMetricsLog>() : null;
                if (log != null)
                {
                    if (vcrLog)
                    {
                        log.LogVCR(entry);
                    }
                    else
                    {
                        log.LogItem(entry);
                    }
                }
            }
            catch (Exception)
            {
                // A host without the metrics plug-in (whose container throws for a missing
                // export) or a log that fails records nothing.
            }
        }
    }
}
