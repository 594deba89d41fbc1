namespace Solution.ServiceCore.LogEntries
{
    /// <summary>
    /// This metric is logged when the solution script is downloaded.
    /// </summary>
    public class SolutionScriptDownloaded : TerraBaseMetricEntry
    {
        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(SolutionID) && ProblemSetVersion > 0;
        }

        /// <summary>
        /// Function holds the solution ID and Action the version, as for a diagnostic script.
        /// </summary>
        public static implicit operator TerraIMetricEntry(SolutionScriptDownloaded logEntry)
        {
            var newEntry = CreateTerraMetricEntry(logEntry);
            newEntry.Function = logEntry.SolutionID;
            newEntry.Action = GetString(logEntry.ProblemSetVersion);

            return Setup(newEntry);
        }

        public override EventTypeID EventID
        {
            get { return EventTypeID.SolutionScriptDownloaded; }
        }

        public string SolutionID { get; set; }

        public int ProblemSetVersion { get; set; }
    }
}
