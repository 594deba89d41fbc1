/*
 * Records a failed solution script download as a metric entry; it needs a nonblank solution ID and
 * URL and a positive problem set version, and converts implicitly to TerraIMetricEntry with those
 * in Function, Action and Result.
 */
using System;

namespace Solution.ServiceCore.LogEntries
{
    public class SolutionScriptDownloadFailure : TerraBaseMetricEntry
    {
      public override EventTypeID EventID
      {
          get { return EventTypeID.SolutionScriptDownloadFailure; }
      }

      public string SolutionID { get; set; }
      public int ProblemSetVersion { get; set; }
      public string URL { get; set; }

      public override bool IsValid()
      {
          // A whitespace-only URL or a version of 0 makes the entry invalid.
          return !string.IsNullOrWhiteSpace(SolutionID) && !string.IsNullOrWhiteSpace(URL) && ProblemSetVersion > 0;
      }

      public static implicit operator TerraIMetricEntry(SolutionScriptDownloadFailure logEntry)
      {
          var returnValue = CreateTerraMetricEntry(logEntry);
          returnValue.Function = logEntry.SolutionID;
          returnValue.Action = GetString(logEntry.ProblemSetVersion);
          returnValue.Result = logEntry.URL;
          return Setup(returnValue);
      }
    }
}
