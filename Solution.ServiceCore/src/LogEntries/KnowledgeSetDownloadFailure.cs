namespace Solution.ServiceCore.LogEntries
{
    /// <summary>
    /// Metric entry for a knowledge set that could not be downloaded.
    /// </summary>
    public class KnowledgeSetDownloadFailure : TerraBaseMetricEntry
    {
        public override EventTypeID EventID
        {
            get { return EventTypeID.KnowledgeSetDownloadFailure; }
        }

        public string URL { get; set; }

        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(URL);
        }

        /// <summary>Result holds the URL.</summary>
        public static implicit operator TerraIMetricEntry(KnowledgeSetDownloadFailure logEntry)
        {
            var returnValue = CreateTerraMetricEntry(logEntry);
            returnValue.Result = logEntry.URL;
            return Setup(returnValue);
        }
    }
}
