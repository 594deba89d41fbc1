/*
 * Records an error while detecting a fix for a solution; it needs a nonblank solution ID and a
 * positive version, and converts to TerraIMetricEntry with the ID in Function and version in
 * Action.
 */
using System;
using Solution.ServiceCore.Actions;

namespace Solution.ServiceCore.LogEntries
{
    public class SolutionDetectFixError : TerraBaseMetricEntry
    {
      public override EventTypeID EventID
      {
          get { return EventTypeID.SolutionDetectFixError; }
      }

      public string SolutionID { get; set; }
      public int ProblemSetVersion { get; set; }

      public override bool IsValid()
      {
          return !string.IsNullOrWhiteSpace(SolutionID) && ProblemSetVersion > 0;
      }

      public static implicit operator TerraIMetricEntry(SolutionDetectFixError logEntry)
      {
          var returnValue = CreateTerraMetricEntry(logEntry);
          returnValue.Function = logEntry.SolutionID;
          returnValue.Action = GetString(logEntry.ProblemSetVersion);
          // Result keeps whatever CreateTerraMetricEntry set, as this entry carries no result.
          return Setup(returnValue);
      }
    }
}
