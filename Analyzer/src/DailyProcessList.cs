/*
 * Holds one day of aggregated data: its start and end, time covered by sample files, and
 * per-process summaries keyed by name and version.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    class DailyProcessList
    {
        internal DateTime startTimeInFile;
        internal DateTime endTimeInFile;
        internal TimeSpan totalTimeInFilesToday;
        internal Dictionary<ProcessNameNVer, ProcessSmryMgr.ProcSmryData> processList = new Dictionary<ProcessNameNVer, ProcessSmryMgr.ProcSmryData>();
    }
}
