using MiteVelToolkit.APIs;

namespace Solution.ServiceCore.LogEntries
{
    public class SolutionFeedback : TerraBaseMetricEntry
    {
        /// <summary>
        /// Needs a non-blank solution ID, a declared Feedback value and a version above zero.
        /// </summary>
        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(SolutionID) && 
                    ValidEnum<FeedbackType>(Feedback) &&
                    ProblemSetVersion > 0;
        }

        /// <summary>
        /// Not gated on IsValid. Function is the solution ID, Action is the version and Result is
        /// the numeric Feedback; Area is "10".
        /// </summary>
        public static implicit operator TerraIMetricEntry(SolutionFeedback logEntry)
        {
            var newEntry = CreateTerraMetricEntry(logEntry);
            newEntry.Function = logEntry.SolutionID;
            newEntry.Action = GetString(logEntry.ProblemSetVersion);
            newEntry.Result = GetString((int)logEntry.Feedback);

            return Setup(newEntry);
        }


        public override EventTypeID EventID
        {
            get { return EventTypeID.SolutionFeedback; }
        }

        #region Properties

        /// <summary>
        /// The ID of the fix's solution.
        /// </summary>
        public string SolutionID { get; set; }

        public int ProblemSetVersion { get; set; }

        public FeedbackType Feedback { get; set; }

        #endregion
    }
}
