/*
 * Records a failed diagnostic script download as a metric entry; it needs a nonblank diagnostic ID
 * and URL and a positive problem set version, and converts implicitly to TerraIMetricEntry with
 * those in Function, Action and Result.
 */
using System;

namespace Solution.ServiceCore.LogEntries
{
    public class DiagnosticScriptDownloadFailure : TerraBaseMetricEntry
    {
      public override EventTypeID EventID
      {
          get { return EventTypeID.DiagnosticScriptDownloadFailure; }
      }

      public string DiagnosticID { get; set; }
      public int ProblemSetVersion { get; set; }
      public string URL { get; set; }

      public override bool IsValid()
      {
          // A version of 0, the int default, fails this check.
          return !string.IsNullOrWhiteSpace(DiagnosticID) && !string.IsNullOrWhiteSpace(URL) && ProblemSetVersion > 0;
      }

      public static implicit operator TerraIMetricEntry(DiagnosticScriptDownloadFailure logEntry)
      {
          var returnValue = CreateTerraMetricEntry(logEntry);
          returnValue.Function = logEntry.DiagnosticID;
          returnValue.Action = GetString(logEntry.ProblemSetVersion);
          returnValue.Result = logEntry.URL;
          return Setup(returnValue);
      }
    }
}
