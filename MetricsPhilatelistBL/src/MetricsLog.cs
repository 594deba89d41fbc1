/*
 * Turns metric entries into key lists and submits them through PhilatelistWrapper, either as
 * events or as aggregated statistics. Both public log methods first record the first application
 * id seen in a static field, then call InitializeLogging. On its first call in the process,
 * InitializeLogging logs a one-time batch of machine and version information through a fresh
 * instance, and it initializes the wrapper until that succeeds. The logging flag, the wrapper flag
 * and the application id are static, so every instance shares them. Dispose finalizes the wrapper
 * and clears its flag, so a later log call initializes it again.
 */
using MetricsPhilatelistAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Metrics;
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities.Password;

namespace MetricsPhilatelistBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMetricsLog))]
    public class MetricsLog: IMetricsLog, IDisposable
    {
        private const int ResolutionSeconds = 0;
        /// <summary>
        /// Taken from the first entry logged and kept after that. It is the id passed to Initialize
        /// and Finalize, and LogItem falls back to it.
        /// </summary>
        private static String _ApplicationId = null;
        static bool _LogInitialized = false;
        static bool _PhilatelistInitialized = false;
        private bool _isDisposing = false;
        /// <summary>
        /// Unlike LogItem, an Event entry here sends only its first extension key, and sends
        /// nothing when there are none. Every submit uses the entry's own ApplicationID, with no
        /// static fallback. For other types a null EndTicks becomes StartTicks and a null Value
        /// becomes 0, so a point-in-time stat has equal start and end ticks.
        /// </summary>
        public void LogVCR(IMetricEntry metricEntry)
        {   
            if (_ApplicationId == null)
            {
                _ApplicationId = metricEntry.ApplicationID;
            }
            if (InitializeLogging())
            {
                List<string> keyList = GetKeyList( metricEntry );

                switch (metricEntry.AggregationType)
                {
                    case AggregationType.Event:
                        if (metricEntry.ExtensionKeys.Count > 0)
                        {
                            PhilatelistWrapper.SubmitEventAsync(metricEntry.ApplicationID , metricEntry.ExtensionKeys[0]);
                        }
                        break;
                    default:
                        PhilatelistWrapper.SubmitStatAsync(metricEntry.ApplicationID, keyList.Count, keyList.ToArray(), (uint)ConvertAggregationType(metricEntry.AggregationType), ResolutionSeconds, metricEntry.StartTicks, metricEntry.EndTicks ?? metricEntry.StartTicks, metricEntry.Value ?? 0d);
                        break;
                }
            }
        }

        /// <summary>
        /// Events go out as the full key list through SubmitEventMAIAsync, and other types as a
        /// stat with the same null defaults as LogVCR. If the wrapper cannot be initialized, the
        /// entry is dropped without any error.
        /// </summary>
        public void LogItem(IMetricEntry metricEntry)
        {
            if (_ApplicationId == null)
            {
                _ApplicationId = metricEntry.ApplicationID;
            }
            if ( InitializeLogging() )
            {
                List<string> keyList = GetKeyList( metricEntry );
                // An entry with a null or empty id is submitted under the first id recorded rather
                // than with no id.
                string applicationId = string.IsNullOrEmpty(metricEntry.ApplicationID) ? _ApplicationId : metricEntry.ApplicationID;

                switch (metricEntry.AggregationType)
                {
                    case AggregationType.Event:
                        PhilatelistWrapper.SubmitEventMAIAsync(applicationId, keyList.Count, keyList.ToArray(), ResolutionSeconds);
                        break;
                    default:
                        PhilatelistWrapper.SubmitStatAsync(applicationId, keyList.Count, keyList.ToArray(), (uint)ConvertAggregationType(metricEntry.AggregationType), ResolutionSeconds, metricEntry.StartTicks, metricEntry.EndTicks ?? metricEntry.StartTicks, metricEntry.Value ?? 0d);
                        break;
                }   
            }
        }

        /// <summary>
        /// Event and any value without its own case map to Unknown. Both callers only reach this
        /// from their default branches, where Event never arrives.
        /// </summary>
        private static PhilatelistWrapper.AggregationType ConvertAggregationType(AggregationType sourceAggregationType)
        {
            PhilatelistWrapper.AggregationType retType;

            switch (sourceAggregationType)
            {
                case AggregationType.Count:
                    retType = PhilatelistWrapper.AggregationType.Count;
                    break;
                case AggregationType.MinMax:
                    retType = PhilatelistWrapper.AggregationType.MinMax;
                    break;
                case AggregationType.None:
                    retType = PhilatelistWrapper.AggregationType.None;
                    break;
                case AggregationType.Event:
                default:
                    retType = PhilatelistWrapper.AggregationType.Unknown;
                    break;
            }
            return retType;
        }

        /// <summary>
        /// Keys come in a fixed order: Area, Function, Action, Result, exception text, then the
        /// non-blank extension keys. Blank fields are skipped, so the positions shift. For example,
        /// Area Information, Function Version and Action 6.0 with nothing else gives three keys,
        /// and the count passed with the array is 3.
        /// </summary>
        private static List<string> GetKeyList(IMetricEntry metricEntry)
        {
            List<string> keyList = new List<string>();

            if (!string.IsNullOrWhiteSpace(metricEntry.Area))
                keyList.Add(metricEntry.Area);
            if (!string.IsNullOrWhiteSpace(metricEntry.Function))
                keyList.Add(metricEntry.Function);
            if (!string.IsNullOrWhiteSpace(metricEntry.Action))
                keyList.Add(metricEntry.Action);
            if (!string.IsNullOrWhiteSpace(metricEntry.Result))
                keyList.Add(metricEntry.Result);
            if (metricEntry.Exception != null)
                keyList.Add(metricEntry.Exception.ToString());
            if (metricEntry.ExtensionKeys.Count > 0)
                keyList.AddRange(metricEntry.ExtensionKeys.Where(e => !string.IsNullOrWhiteSpace(e)));

            return keyList;
        }

        /// <summary>
        /// Runs the one-time information logging before wrapper initialization. The nested LogItem
        /// calls made by that logging reach InitializePhilatelist themselves, so they initialize
        /// the wrapper before they submit.
        /// </summary>
        private bool InitializeLogging()
        {
            CreateInitialLogEntries();
            return InitializePhilatelist();
        }

        private void CreateInitialLogEntries()
        {
            if (_LogInitialized)
                return;
            
            // The flag is set before any logging because the entries below go through LogItem on a
            // new instance, which calls back into this method. Setting it first makes that nested
            // call return at once instead of recursing, and it also means a failure below is never
            // retried.
            _LogInitialized = true;

            try
            {
                VCCommonFunc commonFunc = VCCommonFunc.Instance;
                string vcVersion = commonFunc.GetVersion();
                string vcMajMinVersion;
                if (!string.IsNullOrWhiteSpace(vcVersion))
                {
                    // Version needs at least a major and a minor part; for example, 6.1.2 yields
                    // 6.1. A malformed string throws, and the empty catch then abandons every
                    // information entry.
                    Version vcv = new Version(vcVersion);
                    vcMajMinVersion = String.Format("{0}.{1}",
                        vcv.Major.ToString(MetricsUtility.USCulture),
                        vcv.Minor.ToString(MetricsUtility.USCulture));
                }
                else
                {
                    vcMajMinVersion = "unknown";
                }

                string modelName = string.Empty;
                string osCaption = string.Empty;
                // When no instance is returned, Model and OS are logged with empty strings.
                // GetKeyList then drops the blank Action, which leaves only Information and the
                // function name as keys.
                IHighPrivilegeCommonFunc modulePluginFunctions = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (null != modulePluginFunctions)
                {
                    modulePluginFunctions.GetOSCaption(ref osCaption);
                    modulePluginFunctions.GetModelName(ref modelName);
                }


                OperatingSystem os = Environment.OSVersion;
                // Major.Minor.Build of the running OS, with each number formatted in the US
                // culture.
                string osVersion = String.Format("{0}.{1}.{2}",
                         os.Version.Major.ToString(MetricsUtility.USCulture),
                         os.Version.Minor.ToString(MetricsUtility.USCulture),
                         os.Version.Build.ToString(MetricsUtility.USCulture)); 


                MetricsLog log = new MetricsLog();
                BaseMetricEntry entry = null;

                entry = new BaseMetricEntry() { Area = "Information", Function = "Version", Action = vcMajMinVersion };
                log.LogItem(entry);
                TimeZone timeZone = TimeZone.CurrentTimeZone;
                // TotalHours uses the current culture, so a half-hour offset such as 5.5 may be
                // written with a comma.
                entry = new BaseMetricEntry() { Area = "Information", Function = "UTCOffset", Action = timeZone.GetUtcOffset(DateTime.Now).TotalHours.ToString() };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "Timezone", Action = timeZone.StandardName };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "Region", Action = commonFunc.GetRegionEnumValue().ToString() };
                log.LogItem(entry);
                
                entry = new BaseMetricEntry() { Area = "Information", Function = "GUID", Action = MetricsBase.MetricsGUID };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "Model", Action = modelName };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "Region", Action = commonFunc.GetRegionEnumValue().ToString() };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "Lang", Action = commonFunc.CultureFolder };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "OS", Action = osCaption };
                log.LogItem(entry);
                entry = new BaseMetricEntry() { Area = "Information", Function = "OSVersion", Action = osVersion };
                log.LogItem(entry);


            }
            catch (Exception) 
            {
            }
        }

        /// <summary>
        /// Retries Initialize on every call until it succeeds. An exception leaves the flag false,
        /// and the caller then skips submitting that entry.
        /// </summary>
        private static bool InitializePhilatelist()
        {
            if (!_PhilatelistInitialized)
            {
                try
                {
                    PhilatelistWrapper.Initialize(_ApplicationId);
                    _PhilatelistInitialized = true;
                }
                catch
                {
                }
            }
            return _PhilatelistInitialized;
        }

        /// <summary>
        /// Only a wrapper marked initialized is finalized. Clearing the shared static flag makes
        /// any other instance reinitialize on its next log call. The _isDisposing guard is per
        /// instance.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposing != true)
            {
                // avoid re-entrancy
                _isDisposing = true;

                if(_PhilatelistInitialized)
                {
                    _PhilatelistInitialized = false;
                    PhilatelistWrapper.Finalize(_ApplicationId, 2000);
                }
            }
        }

        public void UpdateMetricsFile()
        {
        }
    }
}
