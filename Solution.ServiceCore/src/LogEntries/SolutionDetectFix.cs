/*
 * Records a fix detected for a solution, with its inferred result, as a metric entry; the implicit
 * conversion to TerraIMetricEntry puts the solution ID in Function, the version text in Action and
 * the result code in Result.
 */
using System;

namespace Solution.ServiceCore.LogEntries
{
    public class SolutionDetectFix : TerraBaseMetricEntry
    {
      public override EventTypeID EventID
      {
          get { return EventTypeID.SolutionDetectFix; }
      }

      public string SolutionID { get; set; }
      public int ProblemSetVersion { get; set; }
      public InferredResultType InferredResult { get; set; }

      public override bool IsValid()
      {
          return !string.IsNullOrWhiteSpace(SolutionID) && ValidEnum<InferredResultType>(InferredResult) && ProblemSetVersion > 0;
      }

      public static implicit operator TerraIMetricEntry(SolutionDetectFix logEntry)
      {
          var returnValue = CreateTerraMetricEntry(logEntry);
          returnValue.Function = logEntry.SolutionID;
          returnValue.Action = GetString(logEntry.ProblemSetVersion);
          // Yes becomes "1" and No "2" through the integer cast.
          returnValue.Result = GetString((int)logEntry.InferredResult);
          return Setup(returnValue);
      }
    }
}
