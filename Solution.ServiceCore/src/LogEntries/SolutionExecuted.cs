/*
 * Records that a solution ran, with a diagnostic detect date; validity needs a nonblank solution
 * ID and positive version, and the conversion places ID, version and date in Function, Action and
 * Result.
 */
using System;

namespace Solution.ServiceCore.LogEntries
{
    public class SolutionExecuted : TerraBaseMetricEntry
    {
      public override EventTypeID EventID
      {
          get { return EventTypeID.SolutionExecuted; }
      }

      public string SolutionID { get; set; }
      public int ProblemSetVersion { get; set; }
      public DateTime DiagnosticDetectDate { get; set; }

      public override bool IsValid()
      {
          // DiagnosticDetectDate is not checked, so default(DateTime) still passes and is
          // converted as is.
          return !string.IsNullOrWhiteSpace(SolutionID) && ProblemSetVersion > 0;
      }

      public static implicit operator TerraIMetricEntry(SolutionExecuted logEntry)
      {
          var returnValue = CreateTerraMetricEntry(logEntry);
          returnValue.Function = logEntry.SolutionID;
          returnValue.Action = GetString(logEntry.ProblemSetVersion);
          returnValue.Result = GetString(logEntry.DiagnosticDetectDate);
          return Setup(returnValue);
      }
    }
}
