/*
 * Metric entry reporting that a diagnostic ran, with its ID, problem-set version and detected
 * result, convertible to the generic entry used for logging.
 */
using MiteVelToolkit.APIs;

namespace Solution.ServiceCore.LogEntries
{
    public class DiagnosticExecuted : TerraBaseMetricEntry
    {
        public override bool IsValid()
        {
            // Valid only with a nonblank ID, a DetectedResult declared in its enum and a version
            // above zero; an integer cast to DetectedResultType with no matching member fails the
            // middle test.
            return !string.IsNullOrWhiteSpace(DiagnosticID) &&
                   ValidEnum<DetectedResultType>(DetectedResult) &&
                   ProblemSetVersion > 0;
        }

        /// <summary>
        /// Not gated on IsValid. For example, ID "D1" with version 7 becomes Area "5", Function
        /// "D1", Action "7", and Result the numeric DetectedResult.
        /// </summary>
        public static implicit operator TerraIMetricEntry(DiagnosticExecuted logEntry)
        {
            var newEntry = CreateTerraMetricEntry(logEntry);
            newEntry.Function = logEntry.DiagnosticID;
            newEntry.Action = GetString(logEntry.ProblemSetVersion);
            // Stored as the enum's integer value, not its name.
            newEntry.Result = GetString((int)logEntry.DetectedResult);

            return Setup(newEntry);
        }

        public override EventTypeID EventID
        {
            get { return EventTypeID.DiagnosticExecuted; }
        }

        #region Properties

        public string DiagnosticID { get; set; }

        public int ProblemSetVersion { get; set; }

        public DetectedResultType DetectedResult { get; set; }

        #endregion
    }
}
