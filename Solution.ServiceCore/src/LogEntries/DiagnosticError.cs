namespace Solution.ServiceCore.LogEntries
{
    /// <summary>
    /// An indication that an error occurred while executing a fix's diagnostic.
    /// </summary>
    public class DiagnosticError : TerraBaseMetricEntry
    {
        /// <summary>
        /// Needs a non-blank ID and a version above zero.
        /// </summary>
        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(DiagnosticID) && ProblemSetVersion > 0;
        }

        /// <summary>
        /// Not gated on IsValid. Area is "6", Function is the ID, Action is the version, and Result
        /// becomes "-".
        /// </summary>
        public static implicit operator TerraIMetricEntry(DiagnosticError logEntry)
        {
            var newEntry = CreateTerraMetricEntry(logEntry);
            newEntry.Function = logEntry.DiagnosticID;
            newEntry.Action = GetString(logEntry.ProblemSetVersion);

            return Setup(newEntry);
        }

        public override EventTypeID EventID
        {
            get { return EventTypeID.DiagnosticError; }
        }

        #region Properties

        public string DiagnosticID { get; set; }

        public int ProblemSetVersion { get; set; }

        #endregion
    }
}
