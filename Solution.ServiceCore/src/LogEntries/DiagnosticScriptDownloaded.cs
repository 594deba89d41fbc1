namespace Solution.ServiceCore.LogEntries
{
    /// <summary>
    /// This metric is logged when the diagnostic script is downloaded.
    /// </summary>
    public class DiagnosticScriptDownloaded : TerraBaseMetricEntry
    {
        /// <summary>
        /// Needs a non-blank ID and a version above zero.
        /// </summary>
        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(DiagnosticID) &&
                ProblemSetVersion > 0;
        }

        /// <summary>
        /// Not gated on IsValid. No Result is set, so Setup fills it with "-"; Area is "4".
        /// </summary>
        public static implicit operator TerraIMetricEntry(DiagnosticScriptDownloaded logEntry)
        {
            var newEntry = CreateTerraMetricEntry(logEntry);
            newEntry.Function = logEntry.DiagnosticID;
            newEntry.Action = GetString(logEntry.ProblemSetVersion);

            return Setup(newEntry);
        }

        public override EventTypeID EventID
        {
            get { return EventTypeID.DiagnosticScriptDownloaded; }
        }

        #region Properties

        /// <summary>
        /// The ID of the diagnostic.
        /// </summary>
        public string DiagnosticID { get; set; }

        public int ProblemSetVersion { get; set; }

        #endregion
    }
}
