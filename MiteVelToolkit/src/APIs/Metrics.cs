using System;
using System.Collections.Generic;

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// The usage-metrics log: entries are stored and later uploaded by the metrics plug-in.
    /// </summary>
    public interface IMetricsLog
    {
        void LogItem(IMetricEntry metricEntry);
        void LogVCR(IMetricEntry metricEntry);

        /// <summary>Writes what has been logged so far to the metrics file.</summary>
        void UpdateMetricsFile();
    }

    /// <summary>How the entries of one key are added up.</summary>
    public enum AggregationType
    {
        Undefined,
        Unknown = Undefined,
        None,
        NoAgg = None,
        Count,
        MinMax,
        Event
    }

    /// <summary>
    /// One usage metric: what was used (Area, Function, Action), how it came out (Result), and
    /// when.
    /// </summary>
    public interface IMetricEntry
    {
        string ApplicationID { get; set; }
        string Area { get; set; }
        string Function { get; set; }
        string Action { get; set; }
        string Result { get; set; }
        Exception Exception { get; set; }
        List<string> ExtensionKeys { get; }
        AggregationType AggregationType { get; set; }
        long StartTicks { get; set; }
        long? EndTicks { get; set; }
        double? Value { get; set; }
    }

    /// <summary>The applications whose health metrics are logged under their own ID.</summary>
    /// <summary>The applications, other than the program's own, that entries can be logged for.</summary>
    public enum ApplicationIDEnum
    {
        /// <summary>The power collector's health data, logged as "PELVOVAN Care D".</summary>
        MITEVELONLINE_HEALTH
    }

    public class BaseMetricEntry : IMetricEntry
    {
        private List<string> _extensionKeys = new List<string>();

        public BaseMetricEntry()
        {
            ApplicationID = "PELVOVAN Care";
            AggregationType = AggregationType.Event;
            StartTicks = DateTime.Now.Ticks;
        }

        public virtual string ApplicationID { get; set; }

        /// <summary>
        /// Puts the entry under another application than the program's own, as the collector's
        /// data entries do; the same as setting ApplicationID.
        /// </summary>
        public string NewApplicationID
        {
            get { return ApplicationID; }
            set { ApplicationID = value; }
        }

        public string Area { get; set; }
        public string Function { get; set; }
        public string Action { get; set; }
        public string Result { get; set; }
        public Exception Exception { get; set; }

        public List<string> ExtensionKeys
        {
            get { return _extensionKeys; }
            set { _extensionKeys = value ?? new List<string>(); }
        }

        public AggregationType AggregationType { get; set; }
        public long StartTicks { get; set; }
        public long? EndTicks { get; set; }
        public double? Value { get; set; }
    }
}

namespace MiteVelToolkit.APIs
{
    /// <summary>Uploads the stored usage metrics once an upload is due.</summary>
    public interface IMetricsSaveUpload
    {
        bool TimeToUpload(DateTime currentDateTime);
        void UploadMetrics(DateTime currentDateTime);
    }
}
