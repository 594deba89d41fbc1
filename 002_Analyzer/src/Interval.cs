/*
 * Builds a summary of one time window of recorded performance data from the sample files in a
 * directory, then answers queries about processes, modules, busy time and bandwidth. A constructor
 * calls IntervalMediumHelper, which copies the caller's configuration and system info in, runs
 * IntervalHelper, and copies the configuration back. IntervalHelper picks the files overlapping
 * the window and reads every non-summary file first, then every summary file. It sorts the
 * resulting filesamples by start time and runs several SampleIterator subclasses over them, each
 * sliding a Window across each file's samples and merging its results into _Statistics. Modules
 * and processes are shared across files through modhash and prochash, so repeated names collapse
 * into one entry. Reports and upload copies are written at the end of the build, and the public
 * query methods only read _Processes, _Modules and _Statistics afterwards.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;

#endregion

namespace Analyzer {
#region Public interfaces
    /// <summary>
    /// This module implements a class which is intended to give an expert user a programmatic access to
    /// elements of their performance data.
    /// </summary>
    public class Interval {

        /// <summary>
        /// DateTime format to be used thoughout the Analyzer SDK,
        /// e.g. when writing Csv files - <b>MM/dd/yyyy HH:mm:ss</b>
        /// </summary>
        public const string AnalyzerStandardDateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss"; // DateTime Format: "06/23/2010 11:51:58"

        /// <summary>
        /// Slot numbers inside Sample.ctrvals: IncorporateSampleFile stores the network, disk and
        /// processor total counters at these indices, and CtrData.ctr holds one of them so the
        /// iterators can pick the right value. Slot 0 is network, 1 disk and 2 processor.
        /// </summary>
        private const int ctrNet = 0;
        private const int ctrDisk = 1;
        private const int ctrProc = 2;
        /// <summary>
        /// One sampling instant of one sample file, built by IncorporateSampleFile from a config
        /// record and the counter and process records that follow it. Only ctrvals is always
        /// allocated; the three lists stay null until their first entry, and the iterators test
        /// procs for null to tell whether the sample carried process data.
        /// </summary>
        internal class Sample {
            /// <summary>
            /// Seconds since the file's start: the record's raw tick value divided by the file's
            /// pcFrequency, so adding it to filesamples_t.starttime gives the wall-clock time of
            /// the sample.
            /// </summary>
            internal double timestamp;
            /// <summary>
            /// Always length 3, indexed by ctrNet, ctrDisk and ctrProc; a slot whose counter was
            /// absent from the sample stays 0.
            /// </summary>
            internal double[] ctrvals;
            /// <summary>
            /// Every counter other than the three fixed totals, keyed by its index into the file's
            /// ctrpaths.
            /// </summary>
            internal List<ctrSample> other_ctrvals;
            /// <summary>
            /// At most one entry per _Processes index, because records of a process and of children
            /// folded into it are summed into the same entry.
            /// </summary>
            internal List<procSample> procs;
            /// <summary>
            /// Filled only while SaveTdtForUpload is Yes, by create_cpState_CTRSamples; read later
            /// by CPStateSummary.ComputeSummaries.
            /// </summary>
            internal List<cpstate_ctrSample> cpstates_ctrvals;
        }

        /// <summary>
        /// Default share of the established bandwidth at which a counter makes a sample busy;
        /// ComputeTimes and ComputeNewTimes mark a sample busy when pct is at least this cutoff.
        /// AppSlowdownPct also uses it for disk and network.
        /// </summary>
        private const double BusyCutoff = 0.5;
        /// <summary>
        /// Largest core count seen in any sample or summary file header of this interval;
        /// IntervalHelper falls back to globalData.ncores when every header reported 0, and then
        /// writes the result back to globalData.ncores.
        /// </summary>
        internal int ncores;

        /// <summary>
        /// This structure encapsulates the tests and object that hold useful system metrics that Analyzer
        /// collects for us.
        /// </summary>
        public struct dtSysInfo
        {
            /// <summary>
            /// This is the string value of the System Model grabbed by sysinfo 
            /// That is typically - WMI name of System's Model
            /// </summary>
            public string Model;

            /// <summary>
            /// This is the string value of the System's Serial Number 
            /// That is typically - WMI name of System's SerialNumber
            /// </summary>
            public string SerialNum;

            /// <summary>
            /// This is the OEM's service tag of the system.
            /// </summary>
            public string Stag;

            /// <summary>
            /// This is the short string - name of the CPU
            /// e.g. Core 2 Duo etc ..
            /// </summary>
            public string Cpu;

            /// <summary>
            /// This is the max clock speed of the system's cpu
            /// </summary>
            public string MaxClockSpeed;

            // internal so it is only seen within the SDK
            // i.e. Is not exposed to the end user.
            // We choose datetime to preserve the datetime format
            // throughout the SDK.
            internal DateTime systemFirstBootDate;

            /// <summary>
            /// Stores the strings as given and parses the boot date with DateTime.Parse under the
            /// current culture. Any exception from the parse, including the one for a null string,
            /// leaves DateTime.MaxValue as the marker for an unknown boot date.
            /// </summary>
            public dtSysInfo(string Model,            // The system Model
                             string SerialNum,        // The typical (system's) serial number
                             string Stag,             // The OEM's service tag
                             string Cpu,              // CPU Name
                             string MaxClockSpeed,    // Max Clock Speed
                             string systemFirstBootDate)
            {
                this.Model = Model;
                this.SerialNum = SerialNum;
                this.Stag = Stag;
                this.Cpu = Cpu;
                this.MaxClockSpeed = MaxClockSpeed;

                // When the parse throws, nothing else in the struct is affected because the string
                // fields were assigned above first.
                try
                {
                    // Assign the date.
                    // Once we have ascertained that the date is valid
                    this.systemFirstBootDate = DateTime.Parse(systemFirstBootDate);

                }
                catch (Exception)
                {
                    // Record an invalid date
                    this.systemFirstBootDate = DateTime.MaxValue;
                }
            }

            /// <summary>
            /// Field-by-field copy of every member, the internal boot date included. When called on
            /// the MySysInfo field, it changes that field in place, since dtSysInfo is a struct
            /// held directly by Interval.
            /// </summary>
            internal void CopySysInfo(dtSysInfo FromSysInfo)
            {
                this.Model = FromSysInfo.Model;
                this.SerialNum = FromSysInfo.SerialNum;
                this.Stag = FromSysInfo.Stag;
                this.Cpu = FromSysInfo.Cpu;
                this.MaxClockSpeed = FromSysInfo.MaxClockSpeed;
                this.systemFirstBootDate = FromSysInfo.systemFirstBootDate;
            }
        }

        /// <summary>
        /// This obejct defines the things that may be configured by the user
        /// </summary>
        public class dtConfigInfo
        {
            /// <summary>
            /// The same text is passed literally to SetFileNames in IntervalHelper when the sample
            /// directory cannot be found.
            /// </summary>
            internal const string UnknownName = "UnknownName";

            /// <summary>
            /// This flag tells you whether to save Dtree reports or not.
            /// </summary>
            public enum SaveDtreeFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// This flag tells you whether to save the files that for uploading or not.
            /// </summary>
            public enum SaveForUploadFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// If Analyzer is run multiple times over a performance data collection, 
            /// this option is used to tell Analyzer to produce new set of diagnosis by
            /// appending an incremental value to the report names.
            /// </summary>
            public enum SaveAsPreviousFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// This flag tells you whether to save certain Dtree data in a csv File that can
            /// be uploaded to the Analysis Engine or not.
            /// </summary>
            public enum SaveDtForUploadFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// This flag tells you whether the sample data may be saved for uploading.
            /// </summary>
            public enum SaveDatForUploadFlag : int { NoGrant = -1, Request = 0, Grant = 1 };

            /// <summary>
            /// This flag tells you whether to save the User educatonal report data 
            /// in a csv File that can be uploaded to the Analysis Engine or not.
            /// </summary>
            public enum SaveUrForUploadFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// This flag tells you whether to save the process summary Log.
            /// </summary>
            public enum SavePlistForUploadFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// This flag tells you whether to save the Sleep inefficiency report Log.
            /// </summary>
            public enum SaveTdtForUploadFlag : int { Yes = 0, No = 1 };

            /// <summary>
            /// This flag tells you whether Peer Reference values were requested or not.
            /// </summary>
            public enum RequestPeerReptFlag : int { NoGrant = -1, Request = 0, Grant = 1 };

            /// <summary>
            /// File and directory names used for the reports.
            /// </summary>
            public string FileBaseName;
            /// <summary>
            /// DirName and the report names below start empty in both constructors and are set
            /// through SetFileNames; SaveSummaries and the upload paths build file paths by
            /// concatenating DirName with them.
            /// </summary>
            public string DirName;
            public string DtreeReptFileName;
            public string UserReptFileName;
            public string PeerReptFileName;
            /// <summary>
            /// SaveSummaries writes the S, C and P states file under DirName with this name and
            /// copies it to the upload directory under the same name.
            /// </summary>
            public string SCPStatesFileName;

            /// <summary>
            /// The upload flags below are not set individually by the constructors; a single
            /// SaveForUploadFlag argument decides all four at once.
            /// </summary>
            public SaveDtreeFlag SaveDtrees;
            public SaveDtForUploadFlag SaveDtForUpload;
            public SaveUrForUploadFlag SaveUrForUpload;
            public SavePlistForUploadFlag SavePlistForUpload;
            public SaveTdtForUploadFlag SaveTdtForUpload;
            public SaveAsPreviousFlag SaveAsPrevious;
            /// <summary>
            /// Three states: Request makes IntervalHelper copy the last sample file to the upload
            /// directory after reporting succeeds; after a reporting exception, any value except
            /// NoGrant triggers the copy and the flag is then set to Request.
            /// </summary>
            public SaveDatForUploadFlag SaveDatForUpload;
            public RequestPeerReptFlag RequestPeerRept;
            /// <summary>
            /// Both constructors set this from BuildDate; SaveSummaries writes it as the first
            /// section of the states file, in the standard format.
            /// </summary>
            public DateTime VersionDate;

            /// <summary>
            /// Parsed with the invariant culture from fixed text, so the value does not depend on
            /// the machine's regional settings.
            /// </summary>
            internal DateTime BuildDate = DateTime.ParseExact (
                                            "06/17/2010 12:00:00",
                                            "MM\\/dd\\/yyyy HH\\:mm\\:ss",
                                            System.Globalization.CultureInfo.InvariantCulture);

            /// <summary>
            /// Expands the single SaveForUpload choice into the four per-report upload flags and
            /// stores the rest as given. All file and directory names start empty, to be filled
            /// later by SetFileNames.
            /// </summary>
            public dtConfigInfo (
                SaveDtreeFlag __SaveDtrees,
                SaveForUploadFlag __SaveForUpload,
                SaveAsPreviousFlag __SaveAsPrevious,
                SaveDatForUploadFlag __SaveDatForUpload,
                RequestPeerReptFlag __RequestPeerRept,
                string __FileBaseName)
            {
                this.SaveDtrees = __SaveDtrees;

                // For example, SaveForUploadFlag.No sets SaveDtForUpload, SaveUrForUpload,
                // SavePlistForUpload and SaveTdtForUpload all to No.
                if (__SaveForUpload == SaveForUploadFlag.Yes)
                {
                    this.SaveDtForUpload = SaveDtForUploadFlag.Yes;
                    this.SaveUrForUpload = SaveUrForUploadFlag.Yes;
                    this.SavePlistForUpload = SavePlistForUploadFlag.Yes;
                    this.SaveTdtForUpload = SaveTdtForUploadFlag.Yes;
                }
                else
                {
                    this.SaveDtForUpload = SaveDtForUploadFlag.No;
                    this.SaveUrForUpload = SaveUrForUploadFlag.No;
                    this.SavePlistForUpload = SavePlistForUploadFlag.No;
                    this.SaveTdtForUpload = SaveTdtForUploadFlag.No;
                }

                this.SaveAsPrevious = __SaveAsPrevious;
                this.SaveDatForUpload = __SaveDatForUpload;
                this.RequestPeerRept = __RequestPeerRept;

                this.FileBaseName = __FileBaseName;

                this.DirName = "";
                this.DtreeReptFileName = "";
                this.UserReptFileName = "";
                this.PeerReptFileName = "";
                this.SCPStatesFileName = "";
                this.VersionDate = BuildDate;
            }

            // Overloaded
            public dtConfigInfo (
                SaveDtreeFlag __SaveDtrees,
                SaveForUploadFlag __SaveForUpload,
                SaveAsPreviousFlag __SaveAsPrevious,
                string       __FileBaseName)
            {
                // Same expansion as the other constructor, but this overload takes no
                // sample-upload or peer-report argument and always sets both to Grant.
                this.SaveDtrees = __SaveDtrees;

                if (__SaveForUpload == SaveForUploadFlag.Yes)
                {
                    this.SaveDtForUpload = SaveDtForUploadFlag.Yes;
                    this.SaveUrForUpload = SaveUrForUploadFlag.Yes;
                    this.SaveTdtForUpload = SaveTdtForUploadFlag.Yes;
                    this.SavePlistForUpload = SavePlistForUploadFlag.Yes;
                }
                else
                {
                    this.SaveDtForUpload = SaveDtForUploadFlag.No;
                    this.SaveUrForUpload = SaveUrForUploadFlag.No;
                    this.SaveTdtForUpload = SaveTdtForUploadFlag.No;
                    this.SavePlistForUpload = SavePlistForUploadFlag.No;
                }

                this.SaveAsPrevious = __SaveAsPrevious;
                // Grant here means a successful run does not copy the last sample file, which only
                // happens for Request; a failed run still copies it, since Grant is not NoGrant.
                this.SaveDatForUpload = SaveDatForUploadFlag.Grant;
                this.RequestPeerRept = RequestPeerReptFlag.Grant;

                this.FileBaseName = __FileBaseName;
                this.DirName = "";
                this.DtreeReptFileName = "";
                this.UserReptFileName = "";
                this.SCPStatesFileName = "";
                this.PeerReptFileName = "";
                this.VersionDate = BuildDate;
            }

            /// <summary>
            /// Copies every flag and FileBaseName, DirName, DtreeReptFileName, UserReptFileName and
            /// PeerReptFileName. IntervalMediumHelper uses it in both directions: caller to
            /// interval before the build, interval to caller after it.
            /// </summary>
            internal void CopyConfigInfo(dtConfigInfo __DtConfigInfo)
            {
                this.SaveDtrees = __DtConfigInfo.SaveDtrees;
                this.SaveDtForUpload = __DtConfigInfo.SaveDtForUpload;
                this.SaveUrForUpload = __DtConfigInfo.SaveUrForUpload;
                this.SaveTdtForUpload = __DtConfigInfo.SaveTdtForUpload;
                this.SavePlistForUpload = __DtConfigInfo.SavePlistForUpload;
                this.SaveAsPrevious = __DtConfigInfo.SaveAsPrevious;
                this.SaveDatForUpload = __DtConfigInfo.SaveDatForUpload;
                this.RequestPeerRept = __DtConfigInfo.RequestPeerRept;

                this.FileBaseName = __DtConfigInfo.FileBaseName;
                this.DirName = __DtConfigInfo.DirName;
                this.DtreeReptFileName = __DtConfigInfo.DtreeReptFileName;
                this.UserReptFileName = __DtConfigInfo.UserReptFileName;
                this.PeerReptFileName = __DtConfigInfo.PeerReptFileName;
            }

            /// <summary>
            /// Replaces the directory, base and three report names in one call; PeerReptFileName is
            /// left as it was.
            /// </summary>
            internal void SetFileNames(string dirname, string filebasename, string dtfilename, string urfilename, string scpstatesfilename)
            {
                this.DirName = dirname;
                this.FileBaseName = filebasename;

                this.DtreeReptFileName = dtfilename;
                this.UserReptFileName = urfilename;
                this.SCPStatesFileName = scpstatesfilename;
            }
        }

#endregion

        // Instance data
        public dtSysInfo MySysInfo;

        /// <summary>
        /// Running total of samples read from all non-summary files, used only in the info message
        /// IntervalHelper adds.
        /// </summary>
        private int nsamples = 0;
        /// <summary>
        /// Accumulates results from the iterator passes and from each summary file's saved
        /// statistics through the Merge methods, so its fields are combinations rather than plain
        /// assignments.
        /// </summary>
        private statistics_t _Statistics;
        /// <summary>
        /// Indexed by SampleModule.modidx; each entry stands for one module file name compared
        /// without case, and it collects every distinct version instance seen for that name.
        /// </summary>
        private List<SampleModule> _Modules;
        /// <summary>
        /// Receives each sample file while SavePlistForUpload is Yes and writes the process summary
        /// at the end of IntervalHelper.
        /// </summary>
        private ProcessSmryMgr procSmryMgr = new ProcessSmryMgr();

        /// <summary>
        /// One entry per main module; prochash finds the entry, so every process launched from the
        /// same module file in any file of the interval shares one SampleProcess.
        /// </summary>
        public List<SampleProcess> _Processes;
        /// <summary>
        /// Lower-cased module file name to index in _Modules; ChangedModules with a process
        /// argument also reads another interval's copy.
        /// </summary>
        private Dictionary<string, int> modhash;
        /// <summary>
        /// Module index to index in _Processes, keyed by the process's main module.
        /// </summary>
        private Dictionary<int, int> prochash;
        /// <summary>
        /// One entry per filesamples item, rebuilt after each reading pass; the final version is
        /// ordered by start time.
        /// </summary>
        private SampleTime[] _SampleIntervals;
        /// <summary>
        /// Default settings until IntervalMediumHelper overwrites them with the caller's
        /// configuration.
        /// </summary>
        public dtConfigInfo DtConfigInfo = new dtConfigInfo ( dtConfigInfo.SaveDtreeFlag.Yes,
                                                              dtConfigInfo.SaveForUploadFlag.Yes,
                                                              dtConfigInfo.SaveAsPreviousFlag.No,
                                                              dtConfigInfo.SaveDatForUploadFlag.Grant,
                                                              dtConfigInfo.RequestPeerReptFlag.Grant, "" );

        /// <summary>
        /// Set from whole file boundaries rather than from the requested times, so they can fall
        /// outside the requested window.
        /// </summary>
        public DateTime intervalstart;
        public DateTime intervalend;
        /// <summary>
        /// Per-file data for both kinds of file; summary-file entries have empty sample lists, and
        /// the list is sorted by start time after both reading passes.
        /// </summary>
        public List<filesamples_t> filesamples;

        /// <summary>
        /// Analyzer ClockPower States (CPStates) Summary
        /// </summary>
        public CPStateSummary CPSum = new CPStateSummary ();

        /// <summary>
        /// Constructs a new interval from the performance data in the specified directory that falls in the
        /// given interval.
        /// The constructed interval shows times over that interval, and applications that were running
        /// during that interval.  If there are oets of values in the directory, the interval starttime may
        /// not be the same as StartTime; similarly, the endtime may not be EndTime.
        /// </summary>
        /// <param name="Directory">The name of the directory where the samples live</param>
        /// <param name="StartTime">The time to begin collecting data</param>
        /// <param name="EndTime">The time to end collecting data</param>
        public Interval(string Directory, DateTime StartTime, DateTime EndTime, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
            // IntervalMediumHelper runs between the two CultureOps calls; an exception it throws
            // does not leave this constructor, so the caller gets an Interval holding whatever was
            // set before the failure.
            CultureOps.SwitchToInvariantCulture();

            try {
                IntervalMediumHelper(Directory, StartTime, EndTime, true, DtConfig, DtSysInfo);
            }
            catch (Exception) {
                CultureOps.SwitchToLocalCulture();
            }
            CultureOps.SwitchToLocalCulture();
        }

        /// <summary>
        /// Overloaded constructor (plus one additional parameter) constructs a new interval from the performance
        /// data in the specified directory that falls in the given interval.
        /// This overloaded constructor takes an additional boolean parameter that tells you whether to aggregate
        /// processes or not. This parameter is useful when debugging the attribution of processes etc.
        /// </summary>
        /// <param name="Directory">The name of the directory where the samples live</param>
        /// <param name="StartTime">The time to begin collecting data</param>
        /// <param name="EndTime">The time to end collecting data</param>
        /// <param name="aggregate">Whether to aggregate processes.</param>
        public Interval(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
            // Same as the other constructor except that the caller chooses whether child processes
            // are folded into their parents; the other constructor always passes true.
            CultureOps.SwitchToInvariantCulture();

            try {
                IntervalMediumHelper(Directory, StartTime, EndTime, aggregate, DtConfig, DtSysInfo);
            }
            catch (Exception) {
                CultureOps.SwitchToLocalCulture();
            }
            CultureOps.SwitchToLocalCulture();
        }

        /// <summary>
        /// IntervalHelper reads its flags from DtConfigInfo and MySysInfo and may change
        /// DtConfigInfo's names and upload flag, so the caller's values are copied in before the
        /// build and the changed configuration is copied back into the caller's object afterwards.
        /// If IntervalHelper throws, the copy back does not happen.
        /// </summary>
        public void IntervalMediumHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate, dtConfigInfo DtConfig, dtSysInfo DtSysInfo)
        {
            DtConfigInfo.CopyConfigInfo(DtConfig);

            MySysInfo.CopySysInfo(DtSysInfo);

            IntervalHelper(Directory, StartTime, EndTime, aggregate);

            // Copy back the configuration information (like naming tags etc ...)
            DtConfig.CopyConfigInfo(DtConfigInfo);
        }

        /// <summary>
        /// Both accessors hand out the live lists, not copies; a caller that changes them changes
        /// this interval.
        /// </summary>
        internal List<SampleModule> Modules { get { return _Modules; } }
        internal List<SampleProcess> Procs { get { return _Processes; } }

        /// <summary>
        /// Private method is the one that really populates the Interval object and does all the hardwork
        /// of constructing the Interval.
        /// </summary>
        private void IntervalHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate) {
            // The smgr instance is also used at the end, through u.directory, to find where the
            // reports go.
            smgr u;
            SampleTime Requested, Have;
            int i, iStart, iEnd, intervalSize;

            // A start after the end produces no intervals; the method returns before any list or
            // statistic is created.
            if (StartTime.CompareTo(EndTime) > 0) {
                _SampleIntervals = new SampleTime[0];
                return;
            }
            // The listing is treated as ordered in time: the span checked below runs from the
            // first entry's start to the last entry's end.
            u = new smgr();
            smgr.summary_t[] samplefiles = u.samplefiles(Directory);

            /* Empty directory */
            if (samplefiles.Length == 0) {
                _SampleIntervals = new SampleTime[0];
                return;
            }

            Have = new SampleTime();
            Requested = new SampleTime();
            // Have covers everything recorded in the directory; Requested is what the caller asked
            // for.
            Have.SetSampleTime(samplefiles[0].starttime, samplefiles[samplefiles.Length - 1].endtime);
            Requested.SetSampleTime(StartTime, EndTime);

            // No overlap at all leaves the interval empty.
            if (Requested.Disjoint(Have)) {
                _SampleIntervals = new SampleTime[0];
                return;
            }

            // A request that covers all recorded data takes every file without searching.
            if (Requested.Contains(Have)) {
                /* Use all the samples */
                iStart = 0;
                iEnd = samplefiles.Length - 1;
            } else {
                /* search for the beginning one */
                if (Requested.StartTime.CompareTo(Have.StartTime) <= 0) {
                    iStart = 0;
                } else {
                    // Picks the first file that ends after the requested start. Example: files
                    // spanning 0 to 10, 10 to 20 and 20 to 30 seconds with a start of 15 give
                    // iStart 1; a start past every end leaves iStart equal to the file count.
                    for (iStart = 0; iStart < samplefiles.Length; iStart++) {
                        if (Requested.StartTime.CompareTo(samplefiles[iStart].endtime) < 0) {
                            break;
                        }
                    }
                }
                /* search for the ending one */
                if (Requested.EndTime.CompareTo(samplefiles[samplefiles.Length - 1].endtime) >= 0) {
                    iEnd = samplefiles.Length - 1;
                } else {
                    // Picks the last file that starts before the requested end. Example: with the
                    // same three files and an end of 15, the scan stops at iEnd 1 because 10 is
                    // before 15; no match leaves iEnd at -1.
                    for (iEnd = samplefiles.Length - 1; iEnd >= 0; iEnd--) {
                        if (Requested.EndTime.CompareTo(samplefiles[iEnd].starttime) > 0) {
                            break;
                        }
                    }
                }
            }
            // Both not-found cases above make the size zero or negative, and an end before the
            // chosen start does too, so all of them end here with no intervals.
            intervalSize = iEnd - iStart + 1;
            if (intervalSize <= 0) {
                _SampleIntervals = new SampleTime[0];
                return;
            }

            /*
             * First pass:
             * 
             * read in all non-summary files, to resolve 
             * all the modules and summarize processor data.
             */
            intervalstart = samplefiles[iStart].starttime;
            // Together with the line before it, these bounds come from whole files, so they can
            // reach outside the requested times; they are later passed to the report writers as
            // the interval's span.
            intervalend = samplefiles[iEnd].endtime;

            // Fresh collections for every build; the capacities are only starting sizes.
            filesamples = new List<filesamples_t>(intervalSize);
            modhash = new Dictionary<string, int>(500);
            _Modules = new List<SampleModule>(500);
            prochash = new Dictionary<int, int>(100);
            _Processes = new List<SampleProcess>(100);
            // Reset before reading because each file only raises ncores with Math.Max.
            ncores = 0;

            nsamples = 0;

            // First pass: sample files only, so that modules and processes exist before summary
            // files merge into them. A file that fails to read is logged and skipped inside
            // IncorporateSampleFile, which makes filesamples possibly shorter than the selected
            // range.
            for (i = iStart; i <= iEnd; i++) {
                if (!samplefiles[i].is_summary_file)
                    IncorporateSampleFile(samplefiles[i], aggregate);
            }

            // The size is recounted from what was actually read, not from the range chosen above.
            intervalSize = filesamples.Count;
            _SampleIntervals = new SampleTime[intervalSize];
            for (i = 0; i < intervalSize; ++i) {
                _SampleIntervals[i].pathname = filesamples[i].path;
                _SampleIntervals[i].file_is_summary = filesamples[i].file_is_summary;
                _SampleIntervals[i].SetSampleTime(filesamples[i].starttime, filesamples[i].endtime);
            }

            /* update process invocation counts */
            for (i = 0; i < _Processes.Count; ++i) {
                // Invocation counts are computed from the sample-file intervals only, before
                // summary files add entries of their own.
                _Processes[i].ComputeInvocations(_SampleIntervals);
            }

            /*
             * Second pass:
             * incorporate the summary files.
             */
            for (i = iStart; i <= iEnd; i++) {
                // Second pass: summary files add entries with no samples, merge their modules and
                // processes, and merge their saved statistics into _Statistics.
                if (samplefiles[i].is_summary_file)
                    IncorporateSummaryFile(samplefiles[i]);
            }

            /* sort samples by timestamp */
            intervalSize = filesamples.Count;
            // Rebuilt because summary entries were added; if every file failed to read, the
            // interval is left empty here.
            _SampleIntervals = new SampleTime[intervalSize];
            if (intervalSize == 0)
                return;

            mycomparer1 mycmp1 = new mycomparer1();
            // List.Sort is not stable, so files with equal start times may end up in either order.
            filesamples.Sort(mycmp1);

            for (i = 0; i < intervalSize; ++i) {
                _SampleIntervals[i].pathname = filesamples[i].path;
                _SampleIntervals[i].file_is_summary = filesamples[i].file_is_summary;
                _SampleIntervals[i].SetSampleTime(filesamples[i].starttime, filesamples[i].endtime);
            }

            // A zero core count from every header falls back to the global value; the result is
            // then written back so later code sees the same count.
            if (ncores == 0)
                ncores = Math.Max(ncores, globalData.ncores);
            globalData.ncores = ncores;
            // intervalSize is nonzero here, so the first and last entries used in the message both
            // exist.
            globalData.addmsg("Info: read " + intervalSize.ToString() + " files, "
                    + nsamples.ToString()
                    + " samples, " + ncores.ToString() + " cores, "
                    + "Starttime: " + _SampleIntervals[0].StartTime.ToString()
                    + " Endtime: " + _SampleIntervals[intervalSize-1].EndTime.ToString());

            {
                // The C and P state summaries are only built when the states file is to be saved,
                // which is also the only case in which the per-sample state counters were
                // collected.
                if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveTdtForUploadFlag.Yes)
                    CPSum.ComputeSummaries(filesamples);
            }

            /*
             * Third pass: 
             * compute delivered bandwidth for mainrate counters (network and disk).
             */
            CtrData[] ratectrs = new CtrData[] { new CtrData(ctrDisk), new CtrData(ctrNet) };
            {
                // Third pass with a 3-sample window: fills divisor, confidence and maxval of both
                // entries of ratectrs in place, since the array holds the structs themselves.
                // Entry 0 is disk and entry 1 network, matching the merges below.
                ComputeRateCounters r = new ComputeRateCounters(filesamples, ratectrs, 3);
                r.docompute();
                _Statistics.MergeDisk(ratectrs[0].divisor, ratectrs[0].confidence, ratectrs[0].maxval);
                _Statistics.MergeNet(ratectrs[1].divisor, ratectrs[1].confidence, ratectrs[1].maxval);
                // RealTime is the sum of sample-to-sample durations from the first of the three
                // passes inside docompute.
                _Statistics.MergeRealTime(r.RealTime);
            }

            /*
             * More computations:
             * using information from the proc counters, figure out which
             * processes (normally applications) are busy.
             */
            {
                // Finds the highest per-process read-plus-write rate in any sample;
                // MarkProcSamples measures IO intensity against this maximum.
                ComputeProcIO r = new ComputeProcIO(ctrDisk, ctrNet);
                r.isamples(filesamples);
                _Statistics.MergeIORate(r.MaxIORate);
            }

            /*
             * Now we can attribute IO to processes.
             */
            {
                // Counts, for each process, the samples in which it was busy or idle, and adds the
                // busy sample durations to its Busytime.
                MarkProcSamples r = new MarkProcSamples(_Statistics.MaxProcIORate, _Processes, ncores);
                r.isamples(filesamples);
            }

            /* Compute load for entire machine given process measurements */
            {
                // Background load is the processor time of system processes divided by the total
                // core time available. Example: 50 seconds of system process time over 100 seconds
                // of RealTime on 2 cores gives 50 / 200 = 0.25.
                double proctime = 0;
                foreach (SampleProcess s in this._Processes)
                    if (s.ProcessType == processType.processSystem)
                        proctime += s.ProcessorTime;
                /* After this point, only keep processes like services and applications */
                foreach (SampleProcess s in this._Processes)
                    if (s.Nidle == 0 && s.Nbusy == 0)
                        s.SetProcessType(processType.processIgnore);
                // MergeLoad keeps the larger of this value and any load merged from summary files.
                _Statistics.MergeLoad(proctime / (_Statistics.RealTime * ncores));

                // The load feeds the processor cutoff below as 1 minus the load, so it is capped
                // at 1 before that use.
                if (_Statistics.BackgroundLoad > 1) {
                    /* 
                     * should really only happen when ncores > 1, but
                     * roundoff error cannot really be ruled out.
                     */
                    _Statistics.BackgroundLoad = 1;
                }

            }

            /*
             * Fourth pass over the data: using the confidence in the BW from the earlier passes,
             * compute the remaining busy times; this turns any remaining busy samples with
             * big procidle counts into busy samples.
             */
            {
                // Fourth pass: disk and network are copied from ratectrs with their established
                // bandwidths, and a processor entry is added in slot 2. Because CopyTo copies the
                // structs, changes to ctrs below do not reach ratectrs.
                CtrData[] ctrs = new CtrData[3];
                ratectrs.CopyTo(ctrs, 0);
                ctrs[2] = new CtrData(2);

                // Disk and network count as busy at half of the delivered bandwidth found in the
                // third pass.
                ctrs[0].cutoff = 0.5;

                ctrs[1].cutoff = 0.5;

                // Confidence 3 makes pct non-zero for the processor; the divisor of 100 turns the
                // percent counter into a fraction.
                ctrs[2].confidence = 3;         /* confident proc part */
                ctrs[2].divisor = 100;
                // Example: a background load of 0.25 gives a cutoff of 0.9 * 0.75 = 0.675, so a
                // sample is processor-busy at 67.5 percent; a load of 1 would give 0, which is
                // raised to 0.01.
                ctrs[2].cutoff = 0.9 * (1 - _Statistics.BackgroundLoad);
                if (ctrs[2].cutoff <= 0)
                    ctrs[2].cutoff = 0.01;

                {
                    // BusyTime and IdleTime split all sample durations; the busy time is also
                    // attributed, sample by sample, to whichever counter had the highest pct, into
                    // ctrs[i].busy. MergeSampleTimes takes net, disk and processor busy time,
                    // hence the argument order 1, 0, 2.
                    ComputeTimes c = new ComputeTimes(ctrs);
                    c.isamples(filesamples);
                    _Statistics.MergeSampleTimes(c.BusyTime, c.IdleTime, ctrs[1].busy, ctrs[0].busy, ctrs[2].busy);
                    {
                        // The reports go into the directory the smgr listing came from; a null or
                        // missing directory sets every name to UnknownName and writes no reports.
                        string dirname = u.directory;

                        if (dirname != null) {
                            DirectoryInfo di = new DirectoryInfo(dirname);
                            if (di.Exists) {
                                try {
                                    // Instantiate the configuration manager.
                                    dtConfigManager dtCM = new dtConfigManager(dirname, DtConfigInfo);

                                    if (dirname == null) {
                                        throw new ArgumentNullException();
                                    }

                                    // The boot date is written in the standard format; an
                                    // unparsable boot date was stored as DateTime.MaxValue and is
                                    // written as that value.
                                    if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SavePlistForUploadFlag.Yes) {
                                        procSmryMgr.saveProcessSummary(dirname, MySysInfo.SerialNum, MySysInfo.systemFirstBootDate.ToString(AnalyzerStandardDateTimeFormat), DtConfigInfo);
                                    }

                                    // Save S, C, P States histograms to file.
                                    if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveTdtForUploadFlag.Yes) {
                                        // The interval bounds passed are the whole-file bounds
                                        // chosen above, not the requested times.
                                        CPSum.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, intervalend);
                                    }

                                    // Build the diagnosis report.
                                    DateTime dtreestarttime = DateTime.Now;
                                    BuildDtreeReport BDR = new BuildDtreeReport(DtConfigInfo, MySysInfo, filesamples, intervalstart, intervalend, _Processes);
                                    DateTime dtreeendtime = DateTime.Now;

                                    // Generate an user educational report.
                                    DtreeUserReptWriter dtUsrRpt = new DtreeUserReptWriter(DtConfigInfo);
                                    dtUsrRpt.WriteDtreeUserRept(DtConfigInfo, MySysInfo, dtreestarttime, dtreeendtime);

                                    // With Request, the last sample file is copied to the upload
                                    // directory once reporting has finished without an exception.
                                    if (DtConfigInfo.SaveDatForUpload == dtConfigInfo.SaveDatForUploadFlag.Request) {
                                        if (filesamples.Count != 0)
                                            UploadSamples(filesamples, DtConfigInfo.DirName + globalData.UPLOAD_DIR);
                                    }
                                }
                                catch (Exception e) {
                                    // Any exception from the reporting steps is logged. Unless
                                    // uploads are denied, the last sample file and a log.txt with
                                    // every global message are put in the upload directory, and
                                    // the flag is set to Request so the caller sees it after the
                                    // configuration is copied back.
                                    globalData.addmsg("Warning: Top-Level Exception in Dtree:");
                                    globalData.addmsg("   " + e.ToString());
                                    if (DtConfigInfo.SaveDatForUpload != dtConfigInfo.SaveDatForUploadFlag.NoGrant) {
                                        UploadSamples(filesamples, DtConfigInfo.DirName + globalData.UPLOAD_DIR);
                                        StreamWriter sr = File.CreateText(DtConfigInfo.DirName + globalData.UPLOAD_DIR + "\\log.txt");
                                        foreach (string lookup in globalData.messages) {
                                            sr.WriteLine(lookup);
                                        }
                                        sr.Close();

                                        DtConfigInfo.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
                                    }
                                }
                            }
                            else {
                                // The directory was named but does not exist, so the names are
                                // marked unknown and the method ends without reports.
                                DtConfigInfo.SetFileNames("UnknownName", 
                                                          "UnknownName", 
                                                          "UnknownName", 
                                                          "UnknownName", 
                                                          "UnknownName");
                                return;
                            }
                        }
                        else {
                            DtConfigInfo.SetFileNames("UnknownName", 
                                                      "UnknownName", 
                                                      "UnknownName", 
                                                      "UnknownName", 
                                                      "UnknownName");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private method that copies the last sample file to the upload directory.
        /// </summary>
        int UploadSamples(List<filesamples_t> filesamples, string uploadDir) {
            // Copies only the file of the last filesamples entry, which after the sort is the one
            // with the latest start time, overwriting any copy already there. It returns the
            // sample count of that entry, which is 0 when it is a summary file.
            int numRemainedSamples = 0;
            DirectoryInfo uploadDirInfo = new DirectoryInfo(uploadDir);

            if (!uploadDirInfo.Exists) {
                uploadDirInfo.Create();
            }

            // Start from the last file.
            int numFiles = filesamples.Count;
            int samplesidx = numFiles - 1;
            // The returned count covers this one file, not the whole interval.
            numRemainedSamples += filesamples[samplesidx].samples.Count;

            string sumTruncFilepath = filesamples[samplesidx].path;

            int lsidx = sumTruncFilepath.LastIndexOf("\\");
            // The name keeps its leading backslash, so it can be appended directly to uploadDir.
            // Example: a path of a\b\c gives \c, and the copy goes to uploadDir followed by \c.
            string filename = sumTruncFilepath.Substring(lsidx);

            File.Copy(sumTruncFilepath, uploadDir + filename, true);

            return (numRemainedSamples);
        }

        /// <summary>
        /// Merges one summary file: a failed read is logged and skipped. Otherwise the file adds an
        /// entry with no samples, its modules are mapped to this interval's indices through mtrans,
        /// its processes are merged by main module, and its saved statistics are merged into
        /// _Statistics.
        /// </summary>
        private void IncorporateSummaryFile(smgr.summary_t file) {
            Summarize s = new Summarize();
            int[] mtrans;
            filesamples_t fs = new filesamples_t();

            try {
                s.readfile(file.path);
            } catch (Exception e) {
                globalData.addmsg("Warning: Exception reading " + file.path + ":");
                globalData.addmsg("   " + e.ToString());
                return;
            }

            // A summary entry has no counters and no samples; a pcFrequency of 1 keeps any later
            // tick-to-second division from dividing by zero.
            fs.file_is_summary = true;
            fs.samples = new List<Sample>();
            fs.pcFrequency = 1;
            fs.starttime = DateTime.FromFileTime(s.hdr.starttime);
            fs.endtime = DateTime.FromFileTime(s.hdr.endtime);
            fs.ctrpaths = new string[0];
            fs.duration = fs.endtime.Subtract(fs.starttime);
            fs.path = file.path;

            filesamples.Add(fs);

            // Summary headers can raise the core count just as sample headers do.
            ncores = Math.Max(s.hdr.ncores, ncores);

            /* translate module indices */
            mtrans = new int[s.modules.Length];
            // mtrans maps each module index used inside the summary file to the index of the same
            // file name in _Modules, so the process data below can be renumbered.
            for (int m = 0; m < s.modules.Length; m++) {
                SampleModule mod = s.modules[m];
                int modidx;
                // File names are compared lower-cased, so names that differ only in case share one
                // module entry.
                if (modhash.ContainsKey(mod._FileName.ToLowerInvariant())) {
                    modidx = modhash[mod._FileName.ToLowerInvariant()];
                } else {
                    // For an unseen name, the summary's own SampleModule object is added and its
                    // modidx is overwritten with the new position.
                    mod.modidx = _Modules.Count;
                    _Modules.Add(mod);
                    modidx = mod.modidx;
                    modhash[mod._FileName.ToLowerInvariant()] = modidx;
                }
                mtrans[m] = modidx;

                /* now merge instances */
                bool notfound = true;
                // Adds each instance of the summary's module that the stored module does not
                // already hold, using SampleModuleInstance.Equals as the test.
                foreach (SampleModuleInstance modinst in mod._Instances) {
                    notfound = true;
                    foreach (SampleModuleInstance o in _Modules[modidx]._Instances) {
                        if (o.Equals(modinst)) {
                            notfound = false;
                            break;
                        }
                    }
                    if (notfound)
                        _Modules[modidx]._Instances.Add(modinst);
                }
            }

            /* Read in and merge processes */
            for (int p = 0; p < s.procs.Length; p++) {
                SampleProcess sp = s.procs[p];
                int modidx;
                int procidx;

                // The main module index is translated before SetMainModule, so the process
                // resolves its module against this interval's _Modules rather than the summary
                // file's numbering.
                modidx = mtrans[sp.MainModuleIndex];
                sp.MainModuleIndex = modidx;
                sp.SetMainModule(_Modules);
                // A process whose main module is already known is merged into the existing entry
                // through updateProc; otherwise the summary's SampleProcess object itself is
                // stored.
                if (prochash.ContainsKey(modidx)) {
                    procidx = prochash[modidx];
                    _Processes[procidx].updateProc(sp);
                } else {
                    _Processes.Add(sp);
                    procidx = _Processes.Count - 1;
                    prochash[modidx] = procidx;
                }
                // The module references recorded in the summary process are renumbered with the
                // same mtrans table.
                _Processes[procidx].renumberModules(sp._procmodules, mtrans);
            }

            _Statistics.Merge(s.statistics);
        }

        /// <summary>
        /// Classifies one counter path as a C-state or P-state reading and appends it to the
        /// sample's state list; paths of any other object are ignored without a message. Example:
        /// \Processor(0)\% C1 Time becomes type cpC1 with instance 0, and \Processor(_Total)\% Idle
        /// Time becomes cpIdle with instance _Total.
        /// </summary>
        private void create_cpState_CTRSamples (string ctrpath, int idx, Sample s, double dval)
        {
            // cpCtr is a struct; every field is assigned before it is added, on each path that
            // reaches an Add.
            cpstate_ctrSample cpCtr;
            string tempctrpath;
            int u, v;

            // Only paths naming the Processor object with an opening parenthesis directly after
            // the name reach this branch, so Processor Information paths go to the second branch.
            if (ctrpath.Contains("\\Processor(")) {
                cpCtr.idx = idx;

                if (ctrpath.Contains("\\% Processor Time"))
                    cpCtr.cpType = cpstateTypes.cpBusy;
                else if (ctrpath.Contains("\\% Idle Time"))
                    cpCtr.cpType = cpstateTypes.cpIdle;
                else if (ctrpath.Contains("\\% C1 Time"))
                    cpCtr.cpType = cpstateTypes.cpC1;
                else if (ctrpath.Contains("\\% C2 Time"))
                    cpCtr.cpType = cpstateTypes.cpC2;
                else if (ctrpath.Contains("\\% C3 Time"))
                    cpCtr.cpType = cpstateTypes.cpC3;
                else {
                    globalData.addmsg("Warning: Ignoring Unknown C State Counter type.");
                    return;
                }

                u = ctrpath.IndexOf("\\Processor(");
                if (u < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                // Dropping the leading backslash leaves text that begins with the object name, so
                // the next search finds the parenthesis that opens the instance name.
                tempctrpath = ctrpath.Substring(++u);

                u = tempctrpath.IndexOf("(");
                if (u < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                ++u;
                // The instance is the text between the first opening and the first closing
                // parenthesis after the object name.
                v = tempctrpath.IndexOf(")");
                if (v < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                cpCtr.cpInstance = tempctrpath.Substring(u, v - u);
                cpCtr.val = dval;

                if (s.cpstates_ctrvals == null)
                    s.cpstates_ctrvals = new List<cpstate_ctrSample>();

                s.cpstates_ctrvals.Add(cpCtr);
            }
            else
            if (ctrpath.Contains("\\ProcessorPerformance(") || ctrpath.Contains("\\Processor Information(")) {
                cpCtr.idx = idx;
                if (ctrpath.Contains("\\Processor Frequency") || ctrpath.Contains("\\frequency"))
                    cpCtr.cpType = cpstateTypes.cpP;
                else {
                    globalData.addmsg("Warning: Ignoring Unknown P State Counter type.");
                    return;
                }

                u = ctrpath.IndexOf("\\ProcessorPerformance(");
                if (u < 0)
                    u = ctrpath.IndexOf("\\Processor Information(");
                if (u < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                tempctrpath = ctrpath.Substring(++u);

                u = tempctrpath.IndexOf("(");
                if (u < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                ++u;
                v = tempctrpath.IndexOf(")");
                if (v < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                cpCtr.cpInstance = tempctrpath.Substring(u, v - u);
                // Commas in instance names become underscores, so that each instance fits in one
                // field of the comma-separated lines SaveSummaries writes. Example: an instance
                // 0,1 becomes 0_1.
                cpCtr.cpInstance = cpCtr.cpInstance.Replace (',', '_');
                cpCtr.val = dval;

                if (s.cpstates_ctrvals == null)
                    s.cpstates_ctrvals = new List<cpstate_ctrSample>();

                s.cpstates_ctrvals.Add(cpCtr);
            }

        }

        /// <summary>
        /// Reads one sample file through smgr and turns it into a filesamples_t entry. Modules and
        /// processes are merged into the shared lists, and the record stream is decoded into Sample
        /// objects, with process readings moved to the right aggregated process. A read failure is
        /// logged, and the file then adds nothing.
        /// </summary>
        private void IncorporateSampleFile(smgr.summary_t file, bool aggregate) {
            filesamples_t fs = new filesamples_t();
            smgr u = new smgr();

            try {
                u.readfile(file.path);
            } catch (Exception e) {
                globalData.addmsg("Warning: Exception reading " + file.path + ":");
                globalData.addmsg("   " + e.ToString());
                return;
            }

            // Collect the process summaries.
            if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SavePlistForUploadFlag.Yes) {
                // The process summary manager gets the raw file before any of its data is changed
                // by aggregation.
                procSmryMgr.incorporateASampleFile(u);
            }

            fs.file_is_summary = false;
            /* To save time, the following is how we want the structure to be allocated when the file is read: */
            fs.samples = new List<Sample>((int)u.hdr.nsamples);
            fs.pcFrequency = u.hdr.pcFrequency;
            fs.starttime = DateTime.FromFileTime(u.hdr.starttime);
            fs.endtime = DateTime.FromFileTime(u.hdr.endtime);
            fs.ctrpaths = u.Ctrpaths;
            fs.path = file.path;

            ncores = Math.Max(ncores, u.hdr.ncores);

            /* translate module indices */
            int[] mtrans = new int[u.Modules.Length];
            for (int m = 0; m < u.Modules.Length; m++) {
                modinfo_t modinfo = u.Modules[m];
                // Version strings are built from the high and low halves of the file and product
                // versions; together with file time and size they decide whether an instance is
                // new.
                string modulever = utils.cvtversion(modinfo.version.dwFileVersionMS, modinfo.version.dwFileVersionLS);
                string productver = utils.cvtversion(modinfo.version.dwProductVersionMS, modinfo.version.dwProductVersionLS);
                DateTime filetime = DateTime.FromFileTime(modinfo.filetime);

                int modidx;
                SampleModule mod;

                // A new name creates a module with an empty instance list; an existing name reuses
                // its index.
                if (modhash.ContainsKey(modinfo.filename.ToLowerInvariant())) {
                    modidx = modhash[modinfo.filename.ToLowerInvariant()];
                } else {
                    mod = new SampleModule();
                    mod._Instances = new List<SampleModuleInstance>(5);
                    mod._FileName = modinfo.filename;
                    mod._Name = modinfo.modname;
                    // The module counts as an executable when its name ends in .exe in any letter
                    // case.
                    mod._IsExe = mod._Name.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase);
                    mod.modidx = this._Modules.Count;
                    this._Modules.Add(mod);
                    modidx = mod.modidx;
                    modhash[modinfo.filename.ToLowerInvariant()] = modidx;
                }

                mtrans[m] = modidx;

                bool instancenotfound = true;

                // Each module keeps one instance per distinct combination of file time, size, file
                // version and product version.
                foreach (SampleModuleInstance old in this._Modules[modidx]._Instances) {
                    if (old.Equals(filetime, modinfo.filesize, modulever, productver)) {
                        instancenotfound = false;
                        break;
                    }
                }

                if (instancenotfound) {
                    SampleModuleInstance inst = new SampleModuleInstance();
                    inst._FileSize = modinfo.filesize;
                    inst._FileTime = filetime;
                    inst._FileVersion = modulever;
                    inst._ProductVersion = productver;
                    // _TimeSeen records the start of the file that first showed this instance.
                    inst._TimeSeen = fs.starttime;

                    this._Modules[modidx]._Instances.Add(inst);
                }
            }

            /* translate process indices */
            int[] ptrans = new int[u.Procs.Length];
            // ptrans starts as the identity map; aggregate_processes sets ptrans[p] to the
            // parent's index for each child folded into its parent, and the counter loop follows
            // these links.
            for (int p = 0; p < u.Procs.Length; ++p)
                ptrans[p] = p;
            aggregate_processes(u, ptrans, aggregate);

            // Maps file process indices to _Processes indices; entries for idle, dummy and ignored
            // processes are left at 0, since no sample record is expected to be redirected through
            // them.
            int[] proctrans = new int[u.Procs.Length];

            for (int p = 0; p < u.Procs.Length; p++) {
                procinfo_t s = u.Procs[p];
                int modidx;
                int procidx;

                // The idle process gets no SampleProcess; the sum of its stats[3] and stats[4],
                // each scaled by 1e-7, is added to the statistics instead.
                if ((s.flags & procBits.bitIdleProc) != 0) {
                    /*
                     * We tally the cpu time of the idle processes in the statistics structure,
                     * and do not create a sample process for them.
                     */
                    this._Statistics.MergeProcessorIdleTime((s.stats[3] * 1e-7) + (s.stats[4] * 1e-7));
                    continue;
                }
                else if ((s.flags & procBits.bitDummyProc) != 0 || s.type == processType.processIgnore) {
                    continue;
                }
                // Processes are keyed by their main module, so two processes started from the same
                // module file share one entry.
                modidx = mtrans[s.main_module];
                SampleProcess sp;
                if (prochash.ContainsKey(modidx)) {
                    procidx = prochash[modidx];
                    sp = _Processes[procidx];
                } else {
                    // Type and algorithm are taken from the first file in which this main module
                    // appears; later files only update statistics.
                    sp = new SampleProcess(_Modules[modidx]);
                    _Processes.Add(sp);
                    sp.SetProcessType(s.type);
                    sp.Algorithm = s.alg;
                    procidx = _Processes.Count - 1;
                    prochash[modidx] = procidx;
                }
                // filesamples.Count is the index this file's entry will have, because the entry is
                // appended at the end of this method.
                sp.updateStats(ref s, filesamples.Count);
                proctrans[p] = procidx;

                // The process's other modules are recorded under their translated indices.
                foreach (pmodinfo_t pmod in s.modules.Values)
                    _Processes[procidx].addProcMod(mtrans[pmod.module]);
            }

            /* iterate over the samples */
            Dictionary<int, int> procrefmap = new Dictionary<int, int>();

            // procrefmap collects the file process indices seen in the current sample group, so
            // their lasttime can be moved to the group's timestamp once the group is done.
            int nrSamples = 0;
            int sampleidx = 0; // use this during the loop 
            // Records come in groups: a config record whose index gives the group's record count,
            // itself included, and whose ival is the tick timestamp. It is followed by that count
            // minus one counter or process records.
            while (sampleidx < u.Samples.Length) {
                Sample s = new Sample();
                
                // Confirm the samples are samples else skip and warn.
                if (u.Samples[sampleidx].type != sampleTypes.sampleConfig)
                {
                    // Increment until we have located the config
                    int badStartSamples = sampleidx;
                    ++sampleidx;
                    while ((sampleidx < u.Samples.Length) && 
                           u.Samples[sampleidx].type != sampleTypes.sampleConfig)
                    {
                        ++sampleidx;
                    }
                    int skippedSamples = sampleidx - badStartSamples;
                    globalData.addmsg("File " 
                                        + file.path 
                                        + " sample " 
                                        + badStartSamples.ToString() 
                                        + " not header; skipped " 
                                        + skippedSamples.ToString());
                    continue;
                }

                uint ncounters = u.Samples[sampleidx].index;
                ulong ts = u.Samples[sampleidx].ival;

                s.timestamp = ts / (double)fs.pcFrequency;
                s.ctrvals = new double[3];

                // A count of 0 would make the unsigned decrement below wrap to its largest value,
                // so such a group is skipped up to the next config record.
                if (ncounters == 0) {
                    // Increment until we have located the next config
                    int badStartSamples = sampleidx;
                    ++sampleidx;
                    while ((sampleidx < u.Samples.Length) &&
                           u.Samples[sampleidx].type != sampleTypes.sampleConfig)
                    {
                        ++sampleidx;
                    }
                    int skippedSamples = sampleidx - badStartSamples;
                    globalData.addmsg("File "
                                        + file.path
                                        + " sample "
                                        + badStartSamples.ToString()
                                        + " bad count; skipped "
                                        + skippedSamples.ToString());
                    continue;
                }

                /* iterate over counters */
                while (--ncounters > 0) {
                    /* NOTE:
                     * this isn't the most elegant way to assign indices. Here we also
                     * do a lookup and assume that the indices don't change - if they do,
                     * we'll get bogus correlations.
                     */
                    int icSample = (int)u.Samples[++sampleidx].index;
                    // For a counter record, the index points into the file's ctrpaths; for a
                    // process record, it is the file's process index. Example: a count of 4 makes
                    // the loop read the next 3 records.
                    if (u.Samples[sampleidx].type == sampleTypes.sampleCtr) {
                        // Only these three exact paths fill the fixed slots; any other instance of
                        // the same objects goes to other_ctrvals like any other counter.
                        if (fs.ctrpaths[icSample].Equals(@"\Processor(_Total)\% Processor Time")) {
                            s.ctrvals[ctrProc] = u.Samples[sampleidx].dval;
                        } else if (fs.ctrpaths[icSample].Equals(@"\PhysicalDisk(_Total)\Disk Bytes/sec")) {
                            s.ctrvals[ctrDisk] = u.Samples[sampleidx].dval;
                        } else if (fs.ctrpaths[icSample].Equals(@"\Network Interface(*)\Bytes Total/sec")) {
                            s.ctrvals[ctrNet] = u.Samples[sampleidx].dval;
                        } else {
                            if (s.other_ctrvals == null)
                                s.other_ctrvals = new List<ctrSample>();
                            ctrSample other;
                            other.idx = icSample;
                            other.val = u.Samples[sampleidx].dval;
                            s.other_ctrvals.Add(other);
                        }
                        // Every counter record is offered to the state classifier, including the
                        // three that went into fixed slots.
                        if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveTdtForUploadFlag.Yes) {
                            create_cpState_CTRSamples (fs.ctrpaths[icSample], icSample, s, u.Samples[sampleidx].dval);
                        }
                    } else {
                        /*
                         * we want to relocate the stats to the right slot, AND
                         * attribute them to the main process of the aggregated
                         * instance in the sample file.
                         * 
                         * The correct one to use is the topmost process that wasn't aggregated;
                         * and we already computed that.
                         */

                        int origProcIdx = icSample;
                        // Follows the links set during aggregation to the topmost process that was
                        // not folded away, then maps it to its _Processes index. Example: with
                        // ptrans holding 0, 0, 1, a record for process 2 goes to 1, then to 0, and
                        // stops there since ptrans[0] is 0.
                        while (icSample != ptrans[icSample])
                            icSample = ptrans[icSample];
                        icSample = proctrans[icSample];

                        // Keyed by the original process, so each folded child's own lasttime also
                        // moves forward.
                        if (!procrefmap.ContainsKey(origProcIdx))
                            procrefmap[origProcIdx] = icSample;

                        // Time since this process's previous sample, in seconds. Example: a
                        // pcFrequency of 10,000,000 and a tick gap of 20,000,000 give 2 seconds,
                        // so 4096 bytes read add 2048 to IOReadRate.
                        ulong duration = ts - u.Procs[origProcIdx].lasttime;
                        double val = duration / (double)fs.pcFrequency;
                        if (val == 0) {
                            /* 
                             * Theoretically this means there's a sampling bug; guard
                             * against a zero duration.
                             */
                            val = 1;
                        }

                        // Several records can land on the same aggregated process in one group,
                        // for instance a child's and its parent's reads, or a read and a write, so
                        // an existing entry is looked up and its sums extended.
                        int psampl_idx = -1;
                        procSample psampl = new procSample();
                        if (s.procs == null)
                            s.procs = new List<procSample>(3);
                        for (int sidx = 0; sidx < s.procs.Count; sidx++) {
                            if (s.procs[sidx].procidx == icSample) {
                                psampl_idx = sidx;
                                psampl = s.procs[sidx];
                                break;
                            }
                        }
                        if (psampl_idx == -1)
                            psampl.procidx = icSample;

                        switch (u.Samples[sampleidx].type) {
                        case sampleTypes.sampleProcIORead: 
                            psampl.IORead += u.Samples[sampleidx].ival;
                            psampl.IOReadRate += (u.Samples[sampleidx].ival / val);
                            break;

                        case sampleTypes.sampleProcIOWrite:
                            psampl.IOWrite += u.Samples[sampleidx].ival;
                            psampl.IOWriteRate += (u.Samples[sampleidx].ival / val);
                            break;

                        case sampleTypes.sampleProcIOOther:
                            psampl.IOOther += u.Samples[sampleidx].ival;
                            psampl.IOOtherRate += (u.Samples[sampleidx].ival / val);
                            break;

                        case sampleTypes.sampleProcKernel:
                            // Kernel and user time are scaled by 1e-7; MarkProcSamples later
                            // compares their sum with sample durations in seconds.
                            psampl.ProcKernel += u.Samples[sampleidx].ival * 1e-7;
                            psampl.ProcKernelRate += (u.Samples[sampleidx].ival * 1e-7) / val;
                            break;

                        case sampleTypes.sampleProcUser: 
                            psampl.ProcUser += u.Samples[sampleidx].ival * 1e-7; 
                            psampl.ProcUserRate += (u.Samples[sampleidx].ival * 1e-7) / val;
                            break;

                        case sampleTypes.sampleProcPF: 
                            psampl.ProcPF += u.Samples[sampleidx].ival; 
                            psampl.ProcPFRate += (u.Samples[sampleidx].ival / val);
                            break;
                        }

                        // procSample is a struct, so a changed copy taken from the list must be
                        // stored back into its slot.
                        if (psampl_idx == -1)
                            s.procs.Add(psampl);
                        else
                            s.procs[psampl_idx] = psampl;
                    }
                } /* loop over counters */

                /* update process lasttime */
                foreach (int shortidx in procrefmap.Keys)
                    u.Procs[shortidx].lasttime = ts;
                // After the group, every process that had a record in it gets the group's
                // timestamp as its lasttime, and the map is emptied for the next group.
                procrefmap.Clear();

                // Moves past the group's last record, onto where the next config record is
                // expected.
                ++sampleidx;

                fs.samples.Add(s);
                nrSamples++;
            }

            // A mismatch with the header count from the directory listing is only logged; the
            // samples read are kept.
            if ((uint)nrSamples != file.hdr.nsamples)
                globalData.addmsg("File " + file.path + " nsamples was " + nrSamples + " should have been " + file.hdr.nsamples);
            nsamples += nrSamples;

            /* 
             * Adjust the file end datetime to be recalculated by the sum 
             * of last sample + delta. This guards against a bad endtime in the file.
             */
            if (nrSamples > 0) {
                // The end is recomputed as file start plus last sample timestamp and replaces the
                // header's end only when that end is at least 60 seconds later or lies before the
                // start. Example: a last timestamp of 300 seconds with a header end 20 minutes
                // after the start gives a difference of 900 seconds, so the end moves to 5 minutes
                // after the start.
                DateTime newEndTime = fs.starttime;
                TimeSpan lastsampletimeTick = TimeSpan.FromSeconds(fs.samples[nrSamples - 1].timestamp);
                newEndTime = newEndTime.Add(lastsampletimeTick);
                TimeSpan tickDiff = fs.endtime.Subtract(newEndTime);

                if (tickDiff.TotalSeconds >= 60 || fs.endtime.CompareTo(fs.starttime) < 0) {
                    globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + newEndTime.ToString());
                    fs.endtime = newEndTime;
                }
            }

            // Duration is taken after any adjustment of the end time.
            fs.duration = fs.endtime.Subtract(fs.starttime);
            filesamples.Add(fs);
        }

        /// <summary>
        /// Gives each process in the file a type, a stop_aggregation flag and an algorithm, and
        /// counts children per parent. When aggregate is true, it then folds child processes of
        /// unknown type into their parents bottom-up, recording each fold in proctrans and marking
        /// the folded child processIgnore.
        /// </summary>
        private void aggregate_processes(smgr s, int[] proctrans, bool aggregate) {
            /* assign basic process types */
            for (int p = 0; p < s.Procs.Length; p++) {
                // Dummy processes mark a boundary: they stop aggregation and are not counted as
                // anyone's child.
                if ((s.Procs[p].flags & procBits.bitDummyProc) != 0) {
                    /* treat as an internal app boundary; do not aggregate over this */
                    s.Procs[p].stop_aggregation = true;
                    s.Procs[p].type = processType.processUnknown;
                } else if ((s.Procs[p].flags & procBits.bitDummyProc) == 0) {
                    /* need real process type information here... */
                    string main = s.Modules[s.Procs[p].main_module].modname.ToLowerInvariant();
                    // A table entry for the main module name decides type and stop_aggregation
                    // before any flag is considered.
                    if (sysinfo.procTable.ContainsKey(main)) {
                        procTableEntry e = sysinfo.procTable[main];
                        s.Procs[p].type = e.type;
                        s.Procs[p].stop_aggregation = e.stop_aggregation;
                        s.Procs[p].alg = processTypeAlgorithm.algorithmTable;
                    } else {
                        // Without a table entry, the application flag wins, then a non-user
                        // account makes the process a system process, and anything left is
                        // unknown.
                        if ((s.Procs[p].flags & procBits.bitAppProc) != 0) {
                            s.Procs[p].type = processType.processApplication;
                            s.Procs[p].stop_aggregation = false;
                            s.Procs[p].alg = processTypeAlgorithm.algorithmWindow;
                        } else if (!IsUserSid(s.Procs[p].sid)) {
                            s.Procs[p].type = processType.processSystem;
                            s.Procs[p].stop_aggregation = false;
                            s.Procs[p].alg = processTypeAlgorithm.algorithmSID;
                        } else {
                            s.Procs[p].type = processType.processUnknown;
                            s.Procs[p].stop_aggregation = false;
                            s.Procs[p].alg = processTypeAlgorithm.algorithmNone;
                        }
                    }

                    /* count # of processes with this process as parent */
                    if (s.Procs[p].parent != 0) {
                        // A parent index of 0 is treated as no parent, so the process at index 0
                        // never collects children.
                        s.Procs[s.Procs[p].parent].nchildren++;
                    }
                }
            }

            // Without aggregation, types are still assigned but proctrans stays the identity map.
            if (!aggregate)
                return;

            /* aggregate process info */
            bool aggregated = true;

            // Each sweep handles processes that have no unhandled children, and decrements their
            // parent's count so the parent can be handled in a later sweep. Example: with A as
            // parent of B and B as parent of C, the first sweep folds C into B (after B's turn in
            // that sweep has passed); the next sweep folds B, which now includes C, into A.
            while (aggregated) {
                aggregated = false;
                for (int p = 0; p < s.Procs.Length; p++) {
                    if (((s.Procs[p].flags & procBits.bitIdleProc) == 0)
                        && ((s.Procs[p].flags & procBits.bitDummyProc) == 0)

                        /* processed if it has no children */
                        && s.Procs[p].nchildren <= 0

                        /* haven't processed */
                        && !s.Procs[p].processed) {
                        // processed makes each process a leaf only once; the loop ends after a
                        // sweep that handles no child with a parent.
                        s.Procs[p].processed = true;
                        int par = s.Procs[p].parent;

                        if (par != 0) {
                            aggregated = true;
                            s.Procs[par].nchildren--;

                            // Only children of unknown type are folded. A child under a stopping
                            // parent that is an application or system process takes the parent's
                            // type and stays separate.
                            if (s.Procs[p].type == processType.processUnknown) {
                                if (!s.Procs[par].stop_aggregation) {
                                    proctrans[p] = par;
                                    for (int q = 0; q < s.Procs[par].stats.Length; q++)
                                        s.Procs[par].stats[q] += s.Procs[p].stats[q];
                                    // processIgnore makes IncorporateSampleFile skip the child,
                                    // whose statistics now live in the parent's.
                                    s.Procs[p].type = processType.processIgnore;

                                    /* Merge module information */
                                    foreach (int module in s.Procs[p].modules.Keys) {
                                        // For modules the parent already has, the parent's entry
                                        // is kept.
                                        if (!s.Procs[par].modules.ContainsKey(module))
                                            s.Procs[par].modules.Add(module, s.Procs[p].modules[module]);
                                    }
                                } else if (s.Procs[par].type == processType.processApplication || s.Procs[par].type == processType.processSystem) {
                                    s.Procs[p].type = s.Procs[par].type;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SIDs starting with S-1-5-21- belong to Windows domain or local machine accounts, so
        /// processes under any other SID are typed as system processes by aggregate_processes.
        /// </summary>
        private bool IsUserSid(string p) 
        {
            return p.StartsWith("S-1-5-21-");
        }

        /// <summary>
        /// Returns a list of the most intense processes (in terms of busy time) during the interval. Only
        /// applications are considered.
        /// </summary>
        /// <returns>An array of SampleProcess objects corresponding to processes, sorted by
        /// decreasing busy time.</returns>
        public SampleProcess[] MostIntenseProcesses() {
            // Application processes with at least one busy sample, ordered by busy time, largest
            // first.
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes)
                if (s.ProcessType == processType.processApplication && s.Nbusy > 0)
                    a.Add(s);

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);

            // The ByBusyTime comparison compares the second process with the first, which gives
            // descending order.
            mycomparer c = new mycomparer(ProcessSortType.ByBusyTime);
            Array.Sort(alist, c);
            return alist;
        }

        internal statistics_t Statistics { get { return _Statistics; } }
        /// <summary>
        /// Returns the internal array itself.
        /// </summary>
        public SampleTime[] SampleIntervals { get { return _SampleIntervals; } }

        /// <summary>
        /// Returns a list of the processes in the interval.
        /// </summary>
        /// <param name="sort">The sorting algorithm to be used; appropriate fields appear in the resulting returned processes.</param>
        /// <returns>An array of SampleProcess objects corresponding to processes.</returns>
        public SampleProcess[] Processes(ProcessSortType sort) {
            // Every process is included, also those marked processIgnore after the busy marking.
            SampleProcess[] a = new SampleProcess[this._Processes.Count];
            mycomparer n = new mycomparer(sort);

            this._Processes.CopyTo(a, 0);
            Array.Sort(a, n);
            return a;
        }

        /// <summary>
        /// This function gets all the application processes in the interval.
        /// </summary>
        /// <returns>An array of SampleProcess objects corresponding to every application</returns>
        public SampleProcess[] ApplicationProcesses() {
            // Application processes in descending order of processor time, whether or not they had
            // busy samples.
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes)
                if (s.ProcessType == processType.processApplication)
                    a.Add(s);

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);
            mycomparer n = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(alist, n);
            return alist;
        }

        /// <summary>
        /// This function gets all the system processes in the interval.
        /// </summary>
        /// <returns>An array of SampleProcess objects corresponding to each system process</returns>
        public SampleProcess[] BackgroundProcesses() {
            // System processes in descending order of processor time.
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes)
                if (s.ProcessType == processType.processSystem)
                    a.Add(s);

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);
            mycomparer n = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(alist, n);
            return alist;
        }

        /// <summary>
        /// This function gets all the processes with unknown type in the interval.
        /// </summary>
        /// <returns>An array of SampleProcess objects corresponding to each unknown type process</returns>
        public SampleProcess[] UnknownProcesses() {
            // Processes of unknown type in descending order of processor time.
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes)
                if (s.ProcessType == processType.processUnknown)
                    a.Add(s);

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);
            mycomparer n = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(alist, n);
            return alist;
        }

        /// <summary>
        /// This function gets all the application processes in the interval with busy samples.
        /// </summary>
        /// <returns>An array of SampleProcess objects with busy samples</returns>
        public SampleProcess[] IntenseProcesses() {
            // Same selection as MostIntenseProcesses, ordered the same way.
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes){
                if (s.ProcessType == processType.processApplication) {
                    if (s.Nbusy > 0)
                        a.Add(s);
                }
            }

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);
            mycomparer n = new mycomparer(ProcessSortType.ByBusyTime);
            Array.Sort(alist, n);
            return alist;
        }

        // As above but for every non-system process.
        public SampleProcess[] AllIntenseProcesses() {
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes) {
                // Excludes only system processes; processes set to processIgnore after the busy
                // marking have Nbusy 0, so they never pass the busy test.
                if (s.ProcessType != processType.processSystem && s.Nbusy > 0)
                    a.Add(s);
            }

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);
            mycomparer n = new mycomparer(ProcessSortType.ByBusyTime);
            Array.Sort(alist, n);
            return alist;
        }

        internal SampleProcess[] DtreeProcesses()
        {
            // Same selection as IntenseProcesses, but ordered by processor time instead of busy
            // time.
            List<SampleProcess> a = new List<SampleProcess>(this._Processes.Count);

            foreach (SampleProcess s in this._Processes)
            {
                if (s.ProcessType == processType.processApplication && s.Nbusy > 0 )
                    a.Add(s);
            }

            SampleProcess[] alist = new SampleProcess[a.Count];
            a.CopyTo(alist, 0);
            mycomparer n = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(alist, n);
            return alist;
        }

        /// <summary>
        /// This function determines the total busy and background times.
        /// </summary>
        /// <param name="BusyTime"> The amount of mscs of time when the system was seen busy.</param>
        /// <param name="BackgroundTime">The amount of mscs of time when background activity was present in the system.</param>
        /// <returns></returns>
        public void SystemTimes(out double BusyTime, out double BackgroundTime) {
            // Both values are sums of sample durations computed from timestamps divided by
            // pcFrequency, plus whatever the summary files contributed; BackgroundTime returns the
            // time of samples no counter marked busy.
            BusyTime = this._Statistics.BusyTime;
            BackgroundTime = this._Statistics.IdleTime;
        }

        /// <summary>
        /// This function determines the time that Network,Disk and Processor were busy
        /// </summary>
        /// <param name="NetTime"> The amount of time when network was busy</param>
        /// <param name="DiskTime"> The amount of time when disk was busy</param>
        /// <param name="ProcTime"> The amount of time when the processors were busy</param>
        /// <returns></returns>
        public void BusyTimes(out double NetTime, out double DiskTime, out double ProcTime) {
            // Each value is the time of busy samples whose largest pct belonged to that counter;
            // the three add up to BusyTime, apart from merged summary data.
            ProcTime = this._Statistics.BusyProc;
            DiskTime = this._Statistics.BusyDisk;
            NetTime = this._Statistics.BusyNet;
        }

        /// <summary>
        /// Cache of the module comparison; once filled, it is returned for any later
        /// SecondInterval.
        /// </summary>
        internal List<SampleModule> changedModules = null;

        /// <summary>
        /// This function determines the module whose interval differ than that of the current module
        /// it then stores all the values in an array
        /// </summary>
        /// <param name="SecondInterval"> The second interval of the two being compared</param>
        public SampleModule[] ChangedModules(Interval SecondInterval) {
            // Walks both module lists, sorted by lower-cased file name, in step. A module in both
            // is reported when the union of its instances holds more than one version. A module
            // only in the second interval is reported when it alone holds several, and a module
            // only in this interval is never reported. Example: this interval saw a.dll in one
            // version and the second saw it in two, so the union has two and a.dll is reported.
            if (changedModules != null) {
                /* Dynamic resolution changes aren't a big concern right now */
                SampleModule[] list = new SampleModule[changedModules.Count];
                changedModules.CopyTo(list, 0);
                return list;
            }
            changedModules = new List<SampleModule>(10);
            SampleModule[] a1 = new SampleModule[this._Modules.Count];
            SampleModule[] a2 = new SampleModule[SecondInterval._Modules.Count];
            modcomparer m = new modcomparer();
            this._Modules.CopyTo(a1, 0);
            SecondInterval._Modules.CopyTo(a2, 0);
            // Sorting works on the copies, so the order of _Modules, on which modidx depends, is
            // left alone.
            Array.Sort(a1, m);
            Array.Sort(a2, m);
            int i = 0;
            int j = 0;
            while (i < a1.Length) {
                // Once the second list is exhausted, the remaining modules of this interval cannot
                // be reported, so the walk stops.
                if (j >= a2.Length) {
                    break;
                }
                int r = a1[i].FileName.ToLowerInvariant().CompareTo(a2[j].FileName.ToLowerInvariant());
                if (r == 0) {
                    /* Now compute the union of the two */
                    List<SampleModuleInstance> l = new List<SampleModuleInstance>(10);
                    // The union starts with all of this interval's instances, then adds those of
                    // the second interval that no instance in the list equals.
                    foreach (SampleModuleInstance place in a1[i]._Instances)
                        l.Add(place);
                    foreach (SampleModuleInstance place in a2[j]._Instances) {
                        bool notFound = true;
                        foreach (SampleModuleInstance place2 in l) {
                            if (place2.Equals(place)) {
                                notFound = false;
                                break;
                            }
                        }
                        if (notFound)
                            l.Add(place);
                    }
                    if (l.Count > 1) {
                        // A new SampleModule carries the union, so neither interval's module is
                        // changed.
                        SampleModule s = new SampleModule();
                        s._FileName = a1[i]._FileName;
                        s._Instances = l;
                        s._IsExe = a1[i]._IsExe;
                        s._Name = a1[i]._Name;
                        s.modidx = a1[i].modidx;
                        changedModules.Add(s);
                    }
                    i++;
                    j++;
                } else if (r < 0) {
                    /* a2 isn't defined */
                    i++;
                } else {
                    // A module the second interval has and this one lacks is reported as the
                    // second interval's object itself.
                    if (a2[j]._Instances.Count > 1) {
                        changedModules.Add(a2[j]);
                    }
                    j++;
                }
            }
            /* mutatis mutandis add rest to "changedModules" */
            for (; j < a2.Length; j++) {
                if (a2[j]._Instances.Count > 1)
                    changedModules.Add(a2[j]);
            }
            SampleModule[] list2 = new SampleModule[changedModules.Count];
            changedModules.CopyTo(list2, 0);
            return list2;
        }

        /// <summary>
        /// This function determines which module changed in the second interval and was used by the process
        /// </summary>
        /// <param name="SecondInterval"> The second interval being compared</param>
        /// <param name="Process"> the process in which we are trying to figure how it came to be</param>
        /// <returns> An array of module structures </returns>
        public SampleModule[] ChangedModules(Interval SecondInterval, SampleProcess Process) {
            // Narrows the cached changed modules to those used by the second interval's process
            // with the same main module file name. modidx here holds an index into
            // SecondInterval._Processes, or -1 when no such process exists, in which case the
            // result is empty.
            if (changedModules == null)
                ChangedModules(SecondInterval);
            string moduleFileName = Process.MainModule.FileName.ToLowerInvariant();
            int modidx = -1;
            if (SecondInterval.modhash.ContainsKey(moduleFileName)) {
                int i = SecondInterval.modhash[moduleFileName];
                if (SecondInterval.prochash.ContainsKey(i))
                    modidx = SecondInterval.prochash[i];
            }

            List<SampleModule> newmods = new List<SampleModule>(changedModules.Count);

            /* changedModules are the super set, eliminate extraneous ones here */
            foreach (SampleModule place in changedModules) {
                bool usedInSecond = false;
                string include = place.FileName.ToLowerInvariant();
                // A changed module counts only when the second interval knows its name and that
                // process lists it among its modules.
                if (modidx >= 0 && SecondInterval.modhash.ContainsKey(include)) {
                    int included = SecondInterval.modhash[include];
                    usedInSecond = SecondInterval._Processes[modidx].ContainsModule(included);
                }
                if (usedInSecond)
                    newmods.Add(place);
            }
            SampleModule[] result = new SampleModule[newmods.Count];
            newmods.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// This is used to get the Max Disk Bandwidth
        /// </summary>
        public double MaximumDiskBW { get { return this._Statistics.MaxDiskBandwidth; } }

        /// <summary>
        /// This is used to get the Max Net Bandwidth
        /// </summary>
        public double MaximumNetBW { get { return this._Statistics.MaxNetBandwidth; } }

        /// <summary>
        /// This is used to get the Disk Bandwidth and its confidence during that interval
        /// </summary>
        public double DeliveredDiskBW(out int confidence) {
            // The confidence is the number of neighbouring samples near the peak found by
            // ComputeRateCounters, or the value merged from a summary file; 0 means no bandwidth
            // was established.
            confidence = this._Statistics.DiskBandwidthConfidence;
            return this._Statistics.DeliveredDiskBandwidth;
        }

        /// <summary>
        /// This is used to get the Network Bandwidth and its confidence during that interval
        /// </summary>
        public double DeliveredNetBW(out int confidence) {
            confidence = this._Statistics.NetBandwidthConfidence;
            return this._Statistics.DeliveredNetBandwidth;
        }

        /// <summary>
        /// This is used to get the background load
        /// </summary>
        public double BackgroundLoad { get { return _Statistics.BackgroundLoad; } }

        /// <summary>
        /// This function determines the percentage of slowdown in N/W, Disk, Processor over two intervals
        /// </summary>
        /// <param name="SecondInterval">  the SecondInterval of the 2 intervals being compared</param>
        /// <param name="Net"> the N/W SlowDown Percentage</param>
        /// <param name="Disk"> the Disk SlowDown Percentage</param>
        /// <param name="Proc"> the Processor SlowDown Percentage</param>
        /// <returns></returns>
        public void SlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc) {
            // Net and disk slowdown is the fractional drop of the second interval's delivered
            // bandwidth against this one's, and 0 when either side lacks confidence or this
            // bandwidth is 0. Example: 100 here and 80 there give 0.2. The processor term reduces
            // to (second load minus this load) divided by (1 minus this load). Example: loads of
            // 0.2 here and 0.4 there give 0.2 / 0.8 = 0.25.
            int confidence0, confidence1;
            double d0net = SecondInterval.DeliveredNetBW(out confidence0);
            double d0disk = SecondInterval.DeliveredDiskBW(out confidence1);
            double p0load = SecondInterval.BackgroundLoad;

            if (this._Statistics.NetBandwidthConfidence < 1
                    || confidence0 < 1
                    || this._Statistics.DeliveredNetBandwidth == 0)
                Net = 0;
            else
                Net = (this._Statistics.DeliveredNetBandwidth - d0net) / this._Statistics.DeliveredNetBandwidth;
            if (this._Statistics.DiskBandwidthConfidence < 1
                    || confidence1 < 1
                    || this._Statistics.DeliveredDiskBandwidth == 0)
                Disk = 0;
            else
                Disk = (this._Statistics.DeliveredDiskBandwidth - d0disk) / this._Statistics.DeliveredDiskBandwidth;
            Proc = (1 - this._Statistics.BackgroundLoad - (1 - p0load)) / (1 - this._Statistics.BackgroundLoad);
        }

        /// <summary>
        /// This function determines the percentage deviation in Speed in N/W, Disk, Processor over two
        /// intervals
        /// </summary>
        /// <param name="SecondInterval">  the SecondInterval of the 2 intervals being compared</param>
        /// <param name="Net"> the N/W SlowDown Percentage</param>
        /// <param name="Disk"> the Disk SlowDown Percentage</param>
        /// <param name="Proc"> the Processor SlowDown Percentage</param>
        /// <param name="All"> average SlowDown Percentage</param>
        /// <returns></returns>
        public void AppSlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc, out double All) {
            // Replays the second interval's samples with each counter's time stretched by the
            // ratio of the second's capacity to this one's, then reports, per counter and overall,
            // the relative change of busy time against what the second interval measured.
            int confidence0, confidence1;
            double d0net = SecondInterval.DeliveredNetBW(out confidence0);
            double d0disk = SecondInterval.DeliveredDiskBW(out confidence1);
            double p0load = SecondInterval.BackgroundLoad;
            double NetBW, DiskBW, ProcB;

            // A ratio of 1 leaves that counter's sample time unstretched in ComputeNewTimes.
            if (this._Statistics.NetBandwidthConfidence < 1
                    || confidence0 < 1
                    || this._Statistics.DeliveredNetBandwidth == 0)
                /* this is bogus - this effectively means no net chatter */
                NetBW = 1;
            else
                NetBW = d0net / this._Statistics.DeliveredNetBandwidth;
            if (this._Statistics.DiskBandwidthConfidence < 1
                    || confidence1 < 1
                    || this._Statistics.DeliveredDiskBandwidth == 0)
                DiskBW = 1;
            else
                DiskBW = d0disk / this._Statistics.DeliveredDiskBandwidth;
            // Processor capacity ratio is the free share in the second interval over the free
            // share here. Example: loads of 0.4 there and 0.2 here give 0.6 / 0.8 = 0.75.
            ProcB = (1 - p0load) / (1 - this._Statistics.BackgroundLoad);
            CtrData[] ctrs = new CtrData[3];
            // The divisors are the second interval's bandwidths, so pct measures each sample
            // against the second interval's own capacity, while the processor cutoff is taken from
            // this interval's load.
            ctrs[0] = new CtrData(ctrDisk, d0disk, confidence1, DiskBW, BusyCutoff);
            ctrs[1] = new CtrData(ctrNet, d0net, confidence0, NetBW, BusyCutoff);
            ctrs[2] = new CtrData(ctrProc, 100, 3, ProcB, 0.9 * (1 - this._Statistics.BackgroundLoad));
            ComputeNewTimes c = new ComputeNewTimes(ctrs);
            // ComputeNewTimes sets busy and nbusy on the structs inside ctrs, which are read
            // below.
            c.isamples(SecondInterval.filesamples);
            double busy1, idle1, busy0net, busy0disk, busy0proc;
            // busy1 receives the second interval's network busy time and busy0net its total busy
            // time, so Net compares network time and All compares totals.
            SecondInterval.BusyTimes(out busy1, out busy0disk, out busy0proc);
            SecondInterval.SystemTimes(out busy0net, out idle1);
            double newBusy0 = c.NewBusy;
            if (busy1 == 0)
                Net = 0;
            else
                Net = (ctrs[1].busy - busy1) / busy1;
            if (busy0disk == 0)
                Disk = 0;
            else
                Disk = (ctrs[0].busy - busy0disk) / busy0disk;
            if (busy0proc == 0)
                Proc = 0;
            else
                Proc = (ctrs[2].busy - busy0proc) / busy0proc;
            if (busy0net == 0)
                All = 0;
            else
                All = (newBusy0 - busy0net) / busy0net;
        }

#region Sample Iterator
        /// <summary>
        /// This class provides a simple skeleton used to "iterate" through samples. An interator takes
        /// one or more modules and directs them to process each sample in turn.
        /// </summary>
        internal abstract class SampleIterator {
            /// <summary>
            /// Element kept in the window: the sample plus two durations, time since the previous
            /// sample and time since the previous sample that carried process data; both are 0 for
            /// a file's first sample.
            /// </summary>
            internal struct welem {
                internal Interval.Sample sample;
                internal double ctrDuration;
                internal double procDuration;
            }
            /// <summary>
            /// True until the first AtSample call of each file.
            /// </summary>
            internal bool newFile;
            internal DateTime filestart;
            internal Window<welem> window;

            /// <summary>
            /// Called once per sample with window.CurElem set to that sample; the other window
            /// elements are its neighbours.
            /// </summary>
            internal abstract void AtSample();

            /// <summary>
            /// The window size must be odd and at least 1, or Window throws.
            /// </summary>
            internal SampleIterator(int wsize) {
                window = new Window<welem>(wsize);
            }

            internal SampleIterator() {
                window = new Window<welem>(1); /* some default size */
            }

            /// <summary>
            /// Runs each file separately with an emptied window, so durations never span two files.
            /// Files with fewer samples than the window, summary entries among them, are skipped
            /// entirely.
            /// </summary>
            internal void isamples(List<filesamples_t> filesamples) {
                for (int p1 = 0; p1 < filesamples.Count; p1++) {
                    window.Clear();
                    newFile = true;
                    filestart = filesamples[p1].starttime;
                    List<Sample> s = filesamples[p1].samples;

                    if (s.Count < window.Size) {
                        /* Too few samples to fill the window - skip */
                        continue;
                    }

                    /*
                     * These initial assignments aren't computationally correct, but will be corrected
                     * after the first sample is read.
                     */
                    double endtime = s[0].timestamp;
                    // proc_endtime moves only on samples with process data, so procDuration spans
                    // the gap between such samples.
                    double proc_endtime = s[0].timestamp;

                    /* prepopulate window */
                    if (window.Size > 1) {
                        // Fills the window with the first Size samples before any of them is
                        // processed, so the first samples already have right-hand neighbours.
                        for (int icElem = 0; icElem < window.Size; ++icElem) {
                            welem elem;
                            elem.ctrDuration = (s[icElem].timestamp - endtime);
                            elem.procDuration = (s[icElem].timestamp - proc_endtime);
                            elem.sample = s[icElem];

                            window.Fill(ref elem);

                            endtime = s[icElem].timestamp;
                            if (s[icElem].procs != null)
                                proc_endtime = s[icElem].timestamp;
                        }
                    }
                    endtime = s[0].timestamp;

                    if (window.Size == 1) {
                        // With a single-element window, each sample is pushed and processed
                        // immediately, and the current index stays at 0.
                        for (int icSample = 0; icSample < s.Count; ++icSample) {
                            welem elem;
                            elem.ctrDuration = (s[icSample].timestamp - endtime);
                            elem.procDuration = (s[icSample].timestamp - proc_endtime);
                            elem.sample = s[icSample];

                            window.Advance(ref elem);
                            AtSample();
                            endtime = s[icSample].timestamp;
                            if (s[icSample].procs != null)
                                proc_endtime = s[icSample].timestamp;
                            newFile = false;
                        }
                    } else {
                        for (int p2 = 0; p2 < s.Count; ++p2) {
                            // Near the file edges no new sample is pushed (the window was
                            // prepopulated with the first Size samples); elsewhere the sample Middle
                            // ahead is pushed, so every sample becomes the current element exactly once.
                            if (p2 <= window.Middle || p2 >= s.Count - window.Middle) {
                                // Example with 5 samples and a window of 3: samples 0 and 1 are
                                // reached by moving the current index, samples 2 and 3 by pushing
                                // samples 3 and 4, and sample 4 by moving the index once more.
                                window.Advance();
                                // Keeps endtime at the newest sample in the window, so the
                                // duration of the next pushed sample is measured from it.
                                endtime = window[window.Size - 1].sample.timestamp;
                            } else {
                                welem elem;
                                elem.ctrDuration = (s[p2 + window.Middle].timestamp - endtime);
                                elem.procDuration = (s[p2 + window.Middle].timestamp - proc_endtime);
                                endtime = s[p2 + window.Middle].timestamp;
                                if (s[p2 + window.Middle].procs != null)
                                    proc_endtime = s[p2 + window.Middle].timestamp;
                                elem.sample = s[p2 + window.Middle];
                                window.Advance(ref elem);
                            }
                            AtSample();
                            newFile = false;
                        }
                    }
                }
            }
        }
#endregion

#region Sample Iterators

        /// <summary>
        /// Finds the largest read-plus-write byte rate of any single process in any sample, and
        /// also totals the bytes and durations of samples with process data.
        /// </summary>
        private class ComputeProcIO : SampleIterator {
            private ulong _IObytes;
            private double duration;
            private double IOmaxrate;
            private int ctrdisk;
            private int ctrnet;

            internal double AveIORate { get { return (_IObytes / duration); } }
            internal double MaxIORate { get { return IOmaxrate; } }

            internal ComputeProcIO(int ctrd, int ctrn) {
                ctrdisk = ctrd;
                ctrnet = ctrn;
            }

            /// <summary>
            /// Bytes of samples whose procDuration is 0, such as a file's first sample, are added
            /// to the total but cannot raise the maximum.
            /// </summary>
            internal override void AtSample() {
                Sample o0 = window.CurElem.sample;
                if (window.CurElem.sample.procs != null) {
                    duration += window.CurElem.procDuration;
                    for (int i = 0; i < o0.procs.Count; i++) {
                        ulong biobytes = o0.procs[i].IORead + o0.procs[i].IOWrite;
                        this._IObytes += biobytes;
                        if (window.CurElem.procDuration > 0)
                            IOmaxrate = Math.Max(IOmaxrate, (biobytes / window.CurElem.procDuration));
                    }
                }
            }
        }

#region Process Intensity Stuff

        /// <summary>
        /// Decides per sample and per process whether the process was busy: either its IO rate
        /// reaches 30 percent of the interval's largest process IO rate, or its CPU time reaches 30
        /// percent of one core's capacity over the sample.
        /// </summary>
        private class MarkProcSamples : SampleIterator {
            private const double IObusyThreshold = 0.3;
            private const double SingleProcBusyThreshold = 0.3;
            private double MaxIORate;
            List<SampleProcess> _procs;

            private double procBusyThreshold;
            private int _nprocessors;

            internal MarkProcSamples(double rate, List<SampleProcess> procs, int ncores) {
                MaxIORate = rate;
                _procs = procs;
                _nprocessors = ncores;
                // The CPU threshold is taken against all cores. Example: 4 cores give 0.075, so
                // 0.3 CPU seconds in a 1-second sample gives 0.3 / 4 = 0.075 and counts as busy.
                procBusyThreshold = SingleProcBusyThreshold / _nprocessors;
            }

            internal override void AtSample() {
                Sample o0 = window.CurElem.sample;
                if (window.CurElem.sample.procs != null) {
                    for (int i = 0; i < o0.procs.Count; i++) {
                        double dur = window.CurElem.procDuration;
                        // Samples without a positive duration count as neither busy nor idle.
                        if (dur <= 0)
                            continue;
                        int pidx = o0.procs[i].procidx;
                        ulong biobytes = o0.procs[i].IORead + o0.procs[i].IOWrite;
                        double cpuseconds = o0.procs[i].ProcKernel + o0.procs[i].ProcUser;
                        double rate = biobytes / dur;
                        double maxcpuseconds = dur * _nprocessors;
                        double ioBusyDegree = rate / MaxIORate;
                        double cpuBusyDegree = cpuseconds / maxcpuseconds;

                        if (ioBusyDegree >= IObusyThreshold || cpuBusyDegree >= procBusyThreshold) {
                            _procs[pidx].Nbusy += 1;
                            _procs[pidx].Busytime += dur;
                        } else {
                            _procs[pidx].Nidle += 1;
                        }
                    }
                }
            }
        }
#endregion /* Process Intensity Stuff */

#region Counter Rate Stuff

        /// <summary>
        /// Estimates the delivered bandwidth of each rate counter in three passes over all samples.
        /// The first finds the maximum, the second builds a 20-bucket histogram up to that maximum,
        /// and the third looks for a window whose peak lies in the highest well-filled bucket.
        /// </summary>
        private class ComputeRateCounters : SampleIterator {
            private const int nbuckets = 20;
            /// <summary>
            /// Only buckets 6 to 19, values of at least 30 percent of the maximum, can supply a
            /// bandwidth.
            /// </summary>
            private const int minbucket = 6;

            private struct ctrdata {
                internal int[] histogram;
                internal int maxbucket;
                internal double bottom;
                internal double top;
            }

            private enum phase { findmax, computehistogram, findbest, nphases }

            private delegate void samplefunc();

            private ctrdata[] d;
            private CtrData[] _ctrs;
            /// <summary>
            /// Accumulated only in the first pass, so each sample's duration counts once.
            /// </summary>
            private double realtime;        // wallclock time covered by samples
            private phase computephase;
            List<filesamples_t> filesamples;
            private samplefunc[] samplefuncs;


            /// <summary>
            /// Wallclock time covered by the samples.
            /// </summary>
            internal double RealTime { get { return realtime; } }

            /// <summary>
            /// Resets confidence and divisor of the caller's counters in place; maxval is not reset
            /// here, so the caller passes fresh counters.
            /// </summary>
            internal ComputeRateCounters(List<filesamples_t> fs, CtrData[] ctrs, int wsize) : base(wsize) {
                filesamples = fs;
                _ctrs = ctrs;
                int r = ctrs.Length;
                d = new ctrdata[r];
                for (int i = 0; i < r; ++i) {
                    d[i].histogram = new int[nbuckets];
                    _ctrs[i].confidence = 0;
                    _ctrs[i].divisor = 0;
                }

                /* set_function_pointers */
                samplefuncs = new samplefunc[3];
                // Table of per-phase handlers indexed by the phase value; AtSample calls the one
                // for the current phase.
                samplefuncs[(int)phase.findmax] = new samplefunc(AtSampleMax);
                samplefuncs[(int)phase.computehistogram] = new samplefunc(AtSampleHist);
                samplefuncs[(int)phase.findbest] = new samplefunc(AtSampleBest);
            }

            internal void docompute() {
                /* Pass 1: Compute Max Counter Value */
                computephase = phase.findmax;
                isamples(filesamples);
                // A maximum of 0 is raised to 1 so the histogram division in the next pass stays
                // finite.
                for (int i = 0; i < d.Length; ++i) {
                    if (_ctrs[i].maxval == 0)
                        _ctrs[i].maxval = 1;
                }

                /* Pass 2: Build Histogram and find maxes */
                computephase = phase.computehistogram;
                isamples(filesamples);
                for (int i = 0; i < d.Length; ++i) {
                    int j;
                    // Searches from the top for a bucket with at least two samples; if none is
                    // found, the loop ends at 5, below minbucket, and the third pass ignores that
                    // counter. Example: a maximum of 100 with bucket 17 as the highest filled one
                    // gives a bottom of 85 and a top of 90.
                    for (j = nbuckets - 1; j >= minbucket; --j) {
                        if (d[i].histogram[j] >= 2)
                            break;
                    }
                    d[i].maxbucket = j;
                    d[i].bottom = (_ctrs[i].maxval / nbuckets) * j;
                    d[i].top = (_ctrs[i].maxval / nbuckets) * (j + 1);
                }

                /* Pass 3: See if there's a clear max */
                computephase = phase.findbest;
                isamples(filesamples);
            }

            internal override void AtSample() {
                samplefuncs[(int)computephase]();
            }

            private void AtSampleMax() {
                realtime += window.CurElem.ctrDuration;
                for (int i = 0; i < d.Length; ++i) {
                    _ctrs[i].maxval = Math.Max(window.CurElem.sample.ctrvals[_ctrs[i].ctr], _ctrs[i].maxval);
                }
            }

            private void AtSampleHist() {
                for (int i = 0; i < d.Length; ++i) {
                    double val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
                    // Values on a bucket boundary go to the lower bucket. Example: with a maximum
                    // of 100, a value of 50 gives 10 and lands in bucket 9, 51 gives 10.2 and
                    // lands in bucket 10, and the maximum itself lands in bucket 19.
                    double where = (val / _ctrs[i].maxval) * nbuckets;

                    if (where != 0)
                        where = Math.Ceiling(where) - 1;
                    int w = (int)where;
                    d[i].histogram[w]++;
                }
            }

            /// <summary>
            /// For a counter with a usable bucket, takes the peak of the current window and counts
            /// the adjacent samples at least 90 percent of it. More such samples raise the
            /// confidence and make the peak the divisor; an equal count with a larger peak replaces
            /// the divisor. Example: a window of 95, 100, 92 with a bottom of 85 gives confidence 3
            /// and divisor 100.
            /// </summary>
            private void AtSampleBest() {
                for (int i = 0; i < d.Length; ++i) {
                    if (d[i].maxbucket >= minbucket) {
                        /* 
                         * we might have a nice candidate.
                         * 
                         * increase confidence level if there are a great many samples
                         * in the max bucket that are close together.
                         */
                        int c = _ctrs[i].ctr;
                        double max = -1;
                        int maxi = -1;
                        for (int j = 0; j < window.Size; ++j) {
                            // Strict comparison keeps the first of equal peaks.
                            if (window[j].sample.ctrvals[c] > max) {
                                max = window[j].sample.ctrvals[c];
                                maxi = j;
                            }
                        }

                        // A window whose peak is below the chosen bucket cannot change the
                        // estimate.
                        if (max < d[i].bottom)
                            continue;
                        /* find out how close other maxes are to the max */
                        int closec = 1; /* 1 == me */
                        for (int j = maxi - 1; j >= 0; --j) {
                            double next = window[j].sample.ctrvals[c];
                            if (next < (.9 * max))
                                break;
                            ++closec;
                        }
                        for (int j = maxi + 1; j < window.Size; ++j) {
                            double next = window[j].sample.ctrvals[c];
                            if (next < (.9 * max))
                                break;
                            ++closec;
                        }

                        if (closec > _ctrs[i].confidence) {
                            _ctrs[i].confidence = closec;
                            _ctrs[i].divisor = max;
                        } else if (closec == _ctrs[i].confidence && max > _ctrs[i].divisor) {
                            /*
                             * use largest value we see; possibly we missed a busy period
                             * in an earlier sample file; or the earlier measurments were
                             * guesses, and this is more "real.
                             */
                            _ctrs[i].divisor = max;
                        }
                    }
                }
            }
        }
#endregion /* Counter Rate Stuff */

#region Computing Busy/Idle Stuff
        /// <summary>
        /// Splits sample time into busy and idle: a sample is busy when any counter's pct reaches
        /// its cutoff, and its duration then goes to the counter with the largest pct.
        /// </summary>
        private class ComputeTimes : SampleIterator {
            private CtrData[] _ctrs;
            private double busytime;
            private double idletime;
            private double realtime;
            private int nbusy;
            private int nidle;
            private int nsamples;
            internal double BusyTime { get { return busytime; } }
            internal double IdleTime { get { return idletime; } }

            /// <summary>
            /// Clears busy time and counts on the caller's counters in place, since the array holds
            /// the structs.
            /// </summary>
            internal ComputeTimes(CtrData[] ctrs) {
                _ctrs = ctrs;
                for (int i = 0; i < ctrs.Length; ++i) {
                    _ctrs[i].busy = 0;
                    _ctrs[i].nbusy = 0;
                }
                busytime = idletime = 0;
                realtime = 0;
                nbusy = nidle = 0;
                nsamples = 0;
            }

            internal override void AtSample() {
                /* collect measurements */
                for (int i = 0; i < _ctrs.Length; ++i) {
                    // Loads each counter's value for this sample so pct can be read.
                    _ctrs[i].val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
                }
                realtime += window.CurElem.ctrDuration;
                ++nsamples;
                /* find a busy period */
                bool busy = false;
                for (int i = 0; i < _ctrs.Length; ++i)
                    busy = busy || (_ctrs[i].pct >= _ctrs[i].cutoff);
                if (busy) {
                    busytime += window.CurElem.ctrDuration;
                    ++nbusy;
                    /*
                     * attribute the sample remainder to the high ctr
                     * - must make sure rest of next sample is idle...
                     */
                    double altmax = 0;
                    // Every cutoff IntervalHelper sets is positive, so in a busy sample from that
                    // caller some pct is above 0 and altmaxi is found.
                    int altmaxi = -1;
                    for (int i = 0; i < _ctrs.Length; ++i) {
                        if (_ctrs[i].pct > altmax) {
                            altmax = _ctrs[i].pct;
                            altmaxi = i;
                        }
                    }
                    /*
                     * if there's no maxi, then all ctrs were set to near zero; possibly
                     * the sample file has really been corrupted?
                     */
                    _ctrs[altmaxi].busy += window.CurElem.ctrDuration;
                    ++_ctrs[altmaxi].nbusy;
                } else {
                    idletime += window.CurElem.ctrDuration;
                    ++nidle;
                }
            }
        }

        /// <summary>
        /// Replays samples with each counter's capacity scaled by its ratio and sums the stretched
        /// busy time. Each busy sample's stretched duration is also attributed to the counter with
        /// the largest scaled share.
        /// </summary>
        private class ComputeNewTimes : SampleIterator {
            private CtrData[] _ctrs;
            private double busytime;

            internal double NewBusy { get { return busytime; } }

            internal ComputeNewTimes(CtrData[] ctrs) {
                _ctrs = ctrs;
                busytime = 0;
            }

            internal override void AtSample() {
                /* collect measurements */
                for (int i = 0; i < _ctrs.Length; ++i) {
                    _ctrs[i].val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
                }
                bool busy = false;
                for (int i = 0; i < _ctrs.Length; ++i) {
                    busy = busy || (_ctrs[i].pct >= _ctrs[i].cutoff);
                }
                if (!busy)
                    return;
                /*
                 * find the limiting counter rate for this sample, if we use BW that
                 * confident
                 */
                if (window.CurElem.ctrDuration == 0)
                    return; /* chosen not to make this an error */
                // Each counter's stretched duration is the sample duration times 1 plus pct times
                // ratio minus 1, and the largest wins. Example: 1 second with disk pct 0.8 and
                // ratio 2 gives 1.8, while a counter with pct 0 gives 1, so 1.8 seconds is added.
                double minrate = -1;
                for (int i = 0; i < _ctrs.Length; ++i) {
                    double adjtime = window.CurElem.ctrDuration
                            * (1 + (_ctrs[i].pct * (_ctrs[i].ratio - 1)));
                    minrate = Math.Max(adjtime, minrate);
                }
                busytime += minrate;
                /* now allow the counters to participate */
                double altmax = -1;
                int altmaxi = -1;
                for (int i = 0; i < _ctrs.Length; ++i) {
                    // Continuing the example, disk scores 0.8 * 2 * (1 / 1.8) = 0.89 and a
                    // processor pct 0.3 with ratio 1 scores 0.17, so disk receives the 1.8
                    // seconds.
                    double opct = _ctrs[i].pct
                            * _ctrs[i].ratio
                            * (window.CurElem.ctrDuration / minrate);
                    if (opct > altmax) {
                        altmax = opct;
                        altmaxi = i;
                    }
                }
                /*
                 * if there's no maxi, then all ctrs were set to near zero; possibly
                 * the sample file has really been corrupted?
                 */
                _ctrs[altmaxi].busy += minrate;
                ++_ctrs[altmaxi].nbusy;
            }
        }
#endregion /* computing busy/idle time */
#endregion /* Sample Iterators */

        /// <summary>
        /// Interval-wide results; the Merge methods combine values from several sources, some by
        /// summing and some by keeping the maximum.
        /// </summary>
        internal struct statistics_t {
            internal double DeliveredNetBandwidth;
            internal double DeliveredDiskBandwidth;
            internal int NetBandwidthConfidence;
            internal int DiskBandwidthConfidence;
            internal double MaxNetBandwidth;
            internal double MaxDiskBandwidth;
            internal double BusyTime;
            internal double IdleTime;
            internal double BusyNet, BusyDisk, BusyProc;
            internal double BackgroundLoad;
            internal double MaxProcIORate;
            internal double RealTime;
            internal double ProcessorIdleTime;

            /// <summary>
            /// restore reads the fields in exactly the order save writes them, so a field added to
            /// one has to be added to the other at the same position.
            /// </summary>
            internal void save(System.IO.BinaryWriter bw) {
                bw.Write(this.DeliveredNetBandwidth);
                bw.Write(this.DeliveredDiskBandwidth);
                bw.Write(this.NetBandwidthConfidence);
                bw.Write(this.DiskBandwidthConfidence);
                bw.Write(this.MaxNetBandwidth);
                bw.Write(this.MaxDiskBandwidth);
                bw.Write(this.BusyTime);
                bw.Write(this.IdleTime);
                bw.Write(this.BusyNet);
                bw.Write(this.BusyDisk);
                bw.Write(this.BusyProc);
                bw.Write(this.BackgroundLoad);
                bw.Write(this.MaxProcIORate);
                bw.Write(this.RealTime);
                bw.Write(this.ProcessorIdleTime);
            }
            internal void restore(System.IO.BinaryReader br) {
                this.DeliveredNetBandwidth = br.ReadDouble();
                this.DeliveredDiskBandwidth = br.ReadDouble();
                this.NetBandwidthConfidence = br.ReadInt32();
                this.DiskBandwidthConfidence = br.ReadInt32();
                this.MaxNetBandwidth = br.ReadDouble();
                this.MaxDiskBandwidth = br.ReadDouble();
                this.BusyTime = br.ReadDouble();
                this.IdleTime = br.ReadDouble();
                this.BusyNet = br.ReadDouble();
                this.BusyDisk = br.ReadDouble();
                this.BusyProc = br.ReadDouble();
                this.BackgroundLoad = br.ReadDouble();
                this.MaxProcIORate = br.ReadDouble();
                this.RealTime = br.ReadDouble();
                this.ProcessorIdleTime = br.ReadDouble();
            }

            /// <summary>
            /// Higher confidence wins; at equal confidence the larger bandwidth wins. The maximum
            /// is kept on its own, whichever estimate wins.
            /// </summary>
            internal void MergeNet(double newnetbw, int newnetconf, double newmax) {
                if (newnetconf > this.NetBandwidthConfidence
                        || (newnetconf == this.NetBandwidthConfidence
                        && newnetbw > this.DeliveredNetBandwidth)) {
                    this.NetBandwidthConfidence = newnetconf;
                    this.DeliveredNetBandwidth = newnetbw;
                }
                this.MaxNetBandwidth = Math.Max(this.MaxNetBandwidth, newmax);
            }

            internal void MergeDisk(double newdiskbw, int newdiskconf, double newmax) {
                if (newdiskconf > this.DiskBandwidthConfidence
                        || (newdiskconf == this.DiskBandwidthConfidence
                        && newdiskbw > this.DeliveredDiskBandwidth)) {
                    this.DiskBandwidthConfidence = newdiskconf;
                    this.DeliveredDiskBandwidth = newdiskbw;
                }
                this.MaxDiskBandwidth = Math.Max(this.MaxDiskBandwidth, newmax);
            }

            /// <summary>
            /// Real time, the time sums and the processor idle time add up across sources, while
            /// load and IO rate keep the largest value.
            /// </summary>
            internal void MergeRealTime(double newtime) {
                this.RealTime += newtime;
            }

            internal void MergeProcessorIdleTime(double newtime) {
                this.ProcessorIdleTime += newtime;
            }

            internal void MergeSampleTimes(double newbusy, double newidle, double newbusynet, double newbusydisk, double newbusyproc) {
                this.BusyTime += newbusy;
                this.IdleTime += newidle;
                this.BusyNet += newbusynet;
                this.BusyDisk += newbusydisk;
                this.BusyProc += newbusyproc;
            }

            internal void MergeLoad(double newbgload) {
                this.BackgroundLoad = Math.Max(this.BackgroundLoad, newbgload);
            }

            internal void MergeIORate(double newiorate) {
                this.MaxProcIORate = Math.Max(this.MaxProcIORate, newiorate);
            }

            /// <summary>
            /// Applies every merge rule to a complete statistics record, as done for each summary
            /// file.
            /// </summary>
            internal void Merge(Interval.statistics_t newstats) {
                this.MergeNet(newstats.DeliveredNetBandwidth, newstats.NetBandwidthConfidence, newstats.MaxNetBandwidth);
                this.MergeDisk(newstats.DeliveredDiskBandwidth, newstats.DiskBandwidthConfidence, newstats.MaxDiskBandwidth);
                this.MergeRealTime(newstats.RealTime);
                this.MergeSampleTimes(newstats.BusyTime, newstats.IdleTime, newstats.BusyNet, newstats.BusyDisk, newstats.BusyProc);
                this.MergeLoad(newstats.BackgroundLoad);
                this.MergeIORate(newstats.MaxProcIORate);
                this.MergeProcessorIdleTime(newstats.ProcessorIdleTime);
            }
        }

        /// <summary>
        /// Counter types of the processor C and P states.
        /// </summary>
        public enum cpstateTypes {
            /// <summary>
            /// The numeric order is also the last sort key of CStateData and PStateHistNode.
            /// </summary>
            cpBusy = 0,
            cpIdle = 1,
            cpC0 = 2, /* Computed as 100 - (C1 + C2 + C3) */
            cpC1 = 3,
            cpC2 = 4,
            cpC3 = 5,
            cpP = 6,
            cpUnknown = 7
        }

        /// <summary>
        /// One processor state reading: the counter's index in ctrpaths, its state type, the
        /// instance name taken from the path and the counter value.
        /// </summary>
        internal struct cpstate_ctrSample {
            internal int idx;
            internal cpstateTypes cpType;
            internal string cpInstance;
            internal double val;
        }

        internal struct ctrSample {
            internal int idx;
            internal double val;
        }

        /// <summary>
        /// The samples and header data of one sample file.
        /// </summary>
        public struct filesamples_t {
            /// <summary>
            /// For summary entries, samples is empty, pcFrequency is 1 and ctrpaths is empty.
            /// </summary>
            public string path;
            public bool file_is_summary;
            internal List<Sample> samples;
            public ulong pcFrequency;
            public DateTime starttime;
            public DateTime endtime;
            public string[] ctrpaths;
            public TimeSpan duration;
        }

        /// <summary>
        /// The per process measurements of one sample.
        /// </summary>
        internal struct procSample {
            /// <summary>
            /// Totals and rates of one aggregated process in one sample. Totals cover the time
            /// since that process's previous sample, and the rates divide them by that time in
            /// seconds.
            /// </summary>
            internal int procidx;
            internal ulong IORead;
            internal ulong IOWrite;
            internal ulong IOOther;
            internal double ProcKernel;
            internal double ProcUser;
            internal double ProcPF;
            internal double IOReadRate;
            internal double IOWriteRate;
            internal double IOOtherRate;
            internal double ProcKernelRate;
            internal double ProcUserRate;
            internal double ProcPFRate;
        }

        /// <summary>
        /// Accumulator for one day, instance and state: sum and count for the average, plus a
        /// 10-bucket histogram of values, each bucket 10 wide. Ordering is by date, then instance
        /// name, then state.
        /// </summary>
        public class CStateData : IComparable<CStateData> {
            internal DateTime _Date;
            internal string _InstanceName;
            internal cpstateTypes _State;
            internal double _Sum;
            internal double[] _HistArr;
            internal double _nrSamples;
            internal int _HistSz;
            internal int _HistMod;

            public DateTime Date { get { return this._Date; } }
            public string InstanceName { get { return this._InstanceName; } }
            public cpstateTypes State { get { return this._State; } }
            public double Sum { get { return this._Sum; } }
            public double nrSamples { get { return this._nrSamples; } }
            public double[] HistArr { get { return this._HistArr; } }

            public int CompareTo(CStateData other) {
                if (this._Date != other.Date) return this._Date.CompareTo(other.Date);
                if (this._InstanceName != other.InstanceName) return this._InstanceName.CompareTo(other.InstanceName);
                if (this._State != other.State) return this._State.CompareTo(other.State);
                return 0;
            }

            public CStateData() {
                this._Date = DateTime.MinValue;
                this._InstanceName = "";
                this._State = cpstateTypes.cpUnknown;
                this._Sum = 0;
                this._nrSamples = 0;
                this._HistSz = 10;
                this._HistMod = 100 / this._HistSz; /* Integer Division - dont round off */
                this._HistArr = new double[this._HistSz];
                for (int i = 0; i < this._HistArr.Length; i++)
                    this._HistArr[i] = 0;
            }

            public CStateData(DateTime SummaryDate, string Name, cpstateTypes cpType) {
                this._Date = SummaryDate;
                this._InstanceName = Name;
                this._State = cpType;
                this._Sum = 0;
                this._nrSamples = 0;
                this._HistSz = 10;
                this._HistMod = 100 / this._HistSz; /* Integer Division - dont round off */
                this._HistArr = new double[this._HistSz];
                for (int i = 0; i < this._HistArr.Length; i++)
                    this._HistArr[i] = 0;
            }

            /// <summary>
            /// The value is truncated to an integer before division. Example: 37.9 becomes 37 and
            /// lands in bucket 3; values of 100 or more land in bucket 9 and negative values in
            /// bucket 0.
            /// </summary>
            public void AddSample(double val) {
                this._Sum = this._Sum + val;
                this._nrSamples++;

                int index = (int)val / this._HistMod; /* Integer Division - dont round off */
                if (val >= 100)
                    index = this._HistArr.Length - 1;
                if (val < 0)
                    index = 0;

                if (index >= 0 && index < this._HistArr.Length) {
                    this._HistArr[index]++;
                } else {
                    globalData.addmsg("Warning: CState:AddSample: Invalid Hist Index. Ignoring. " + "val=" + val + " index=" + index);
                }
            }
        }

        /// <summary>
        /// Per day and instance, the distinct P-state values seen and how many samples had each;
        /// values are matched by exact equality.
        /// </summary>
        internal class PStateHistNode : IComparable<PStateHistNode> {
            internal DateTime _Date;
            internal string _InstanceName;
            internal cpstateTypes _State;

            internal class pstatenode : IComparable<pstatenode> {
                private double _PState;
                private double _nrSamples;
                public double PState { get { return this._PState; } }
                public double nrSamples { get { return this._nrSamples; } }

                public int CompareTo(pstatenode other) {
                    return this._PState.CompareTo(other.PState);
                }

                public pstatenode() {
                    this._PState = 0;
                    this._nrSamples = 0;
                }

                public pstatenode(double p) {
                    this._PState = p;
                    this._nrSamples = 0;
                }

                public void AddSample() {
                    this._nrSamples++;
                }
            }

            internal List<pstatenode> _PNodes;

            public DateTime Date { get { return this._Date; } }
            public string InstanceName { get { return this._InstanceName; } }
            public cpstateTypes State { get { return this._State; } }

            public List<pstatenode> PNodes { get { return this._PNodes; } }

            public int CompareTo(PStateHistNode other) {
                if (this._Date != other.Date) return this._Date.CompareTo(other.Date);
                if (this._InstanceName != other.InstanceName) return this._InstanceName.CompareTo(other.InstanceName);
                if (this._State != other.State) return this._State.CompareTo(other.State);
                return 0;
            }

            public PStateHistNode() {
                this._Date = DateTime.MinValue;
                this._InstanceName = "";
                this._State = cpstateTypes.cpUnknown;
                this._PNodes = null;
            }

            /// <summary>
            /// Only cpP is accepted; any other state is logged and thrown as an exception.
            /// </summary>
            public PStateHistNode(DateTime pdatetime, string instance, cpstateTypes cpT) {
                if (cpT != cpstateTypes.cpP) {
                    globalData.addmsg("PStateHistNode: Invalid State Type.");
                    throw new Exception("PStateHistNode: Invalid State type.");
                }
                this._Date = pdatetime;
                this._InstanceName = instance;
                this._State = cpT;
                this._PNodes = new List<pstatenode>();
            }

            public PStateHistNode(DateTime pdatetime, string instance, double pname) {
                pstatenode pn = new pstatenode(pname);

                this._Date = pdatetime;
                this._InstanceName = instance;
                this._PNodes = new List<pstatenode>();
                this._PNodes.Add(pn);
            }

            /// <summary>
            /// Readings for another day or instance are logged and dropped, so each node only ever
            /// counts its own day and instance.
            /// </summary>
            public void AddSample(DateTime SampleDate, string instance, double pname) {
                if (SampleDate != this._Date) {
                    globalData.addmsg("Warning: PState:AddSample: Invalid Sample Date. Ignoring.");
                    return;
                }
                if (instance != this._InstanceName) {
                    globalData.addmsg("Warning: PState:AddSample: Invalid Instance Name. Ignoring.");
                    return;
                }
                if (this._PNodes == null) {
                    this._PNodes = new List<pstatenode>();
                }

                // A value not seen before starts a new entry with a count of 0 before it is
                // counted.
                pstatenode pn = this._PNodes.Find(delegate(pstatenode psn) {
                    return psn.PState == (pname);
                });

                if (pn == null) {
                    pn = new pstatenode(pname);
                    this._PNodes.Add(pn);
                }

                pn.AddSample();
            }

            /// <summary>
            /// Returns 0 for a value this node never saw.
            /// </summary>
            public double getNrSamples(double pstate_val) {
                pstatenode pn = this._PNodes.Find(delegate(pstatenode psn) {
                    return psn.PState == (pstate_val);
                });

                if (pn == null)
                    return 0;
                return pn.nrSamples;
            }

            /// <summary>
            /// Returns the value itself when present and 0 otherwise; SaveSummaries uses 0 to mean
            /// absent.
            /// </summary>
            public double getPStateVal(double pstate_val) {
                pstatenode pn = this._PNodes.Find(delegate(pstatenode psn) {
                    return psn.PState == (pstate_val);
                });

                if (pn == null)
                    return 0;
                return pn.PState;
            }
        }

        /// <summary>
        /// Collects the C1, C2 and C3 readings of one sample time for each instance, so that
        /// CPStateSummary can derive C0 once an instance has all three. Valid is 0 while empty and
        /// 1 once a sample time has been fixed.
        /// </summary>
        public class c1c2c3samples {
            private int Valid;
            public DateTime SampleDatetime;

            public class c1c2c3internal {
                public string InstanceName;
                public int nrC;
                public double C1val;
                public double C2val;
                public double C3val;

                public c1c2c3internal() {
                    this.InstanceName = "";
                    this.nrC = 0;
                    this.C1val = -1;
                    this.C2val = -1;
                    this.C3val = -1;
                }

                public c1c2c3internal(string inst) {
                    this.InstanceName = inst;
                    this.nrC = 0;
                    this.C1val = -1;
                    this.C2val = -1;
                    this.C3val = -1;
                }

                /// <summary>
                /// Only the first reading of each state is kept, and only for the matching
                /// instance; nrC counts how many of the three were filled.
                /// </summary>
                public void AddSample(string inst, cpstateTypes state, double val) {
                    if (inst != this.InstanceName)
                        return;
                    if (state == cpstateTypes.cpC1 && this.C1val == -1) {
                        this.C1val = val;
                        this.nrC++;
                    }
                    if (state == cpstateTypes.cpC2 && this.C2val == -1) {
                        this.C2val = val;
                        this.nrC++;
                    }
                    if (state == cpstateTypes.cpC3 && this.C3val == -1) {
                        this.C3val = val;
                        this.nrC++;
                    }
                }
            }

            public List<c1c2c3internal> S;

            public c1c2c3samples() {
                this.Valid = 0;
                this.SampleDatetime = DateTime.MinValue;
                this.S = new List<c1c2c3internal>();
            }

            /*
             * Return 0 - Invalid sample time.
             * Return 1 - Valid sample time so far 
             * Return 2 - Now ready To process this bunch of C1, C2, C3 samples
             */
            public int AddCSample(DateTime date, string inst, cpstateTypes state, double value) {
                // A reading with another time while collecting returns 0 without being stored; the
                // caller then clears the collector.
                if (this.Valid == 1 && this.SampleDatetime != date) {
                    return 0; /* Invalid request */
                }
                if (this.Valid == 0) {
                    this.Valid = 1;
                    this.SampleDatetime = date;
                }
                c1c2c3internal cstate = this.S.Find(delegate(c1c2c3internal cst) {
                    return (cst.InstanceName == inst);
                });
                if (cstate == null) {
                    cstate = new c1c2c3internal(inst);
                    this.S.Add(cstate);
                }
                cstate.AddSample(inst, state, value);

                // Ready as soon as every instance collected so far has all three states. Example:
                // when an instance's three readings arrive before the next instance's first one,
                // that instance is completed on its own and the collector is cleared.
                int ready = 1;
                for (int i = 0; i < this.S.Count; i++) {
                    if (this.S[i].nrC != 3) {
                        ready = 0;
                        break;
                    }
                }
                if (ready == 1)
                    return 2;
                else
                    return 1;
            }

            /// <summary>
            /// Resets to the empty state so the next reading fixes a new sample time.
            /// </summary>
            public void Clear() {
                this.Valid = 0;
                this.SampleDatetime = DateTime.MinValue;
                if (this.S == null)
                    return;
                this.S.Clear();
            }
        }

        /// <summary>
        /// Daily C-state averages and histograms, and daily P-state histograms, per processor
        /// instance, built by ComputeSummaries and written by SaveSummaries. The name and value
        /// lists hold the distinct values used as output columns.
        /// </summary>
        public class CPStateSummary {
            internal List<CStateData> CData;
            internal List<PStateHistNode> PData;
            internal List<string> C_InstanceNames;
            internal List<double> P_States;
            internal List<string> P_InstanceNames;

            internal int CHistSz;

            public CPStateSummary() {
                this.CData = new List<CStateData>();
                this.PData = new List<PStateHistNode>();
                this.C_InstanceNames = new List<string>();
                this.P_States = new List<double>();
                this.P_InstanceNames = new List<string>();
                this.CHistSz = 10;
            }

            /// <summary>
            /// Visits every state reading of every sample in the non-summary files, dating it by
            /// file start plus timestamp and grouping it by calendar day. Busy, idle and C1 to C3
            /// readings are averaged per day, instance and state; C1 to C3 are also collected to
            /// derive C0; P readings are counted per value. Everything is sorted at the end so the
            /// written file is ordered.
            /// </summary>
            internal void ComputeSummaries (List<filesamples_t> filesamples) {
                int nrSampleFiles;
                c1c2c3samples c1c2c3 = new c1c2c3samples ();

                c1c2c3.Clear ();

                nrSampleFiles = filesamples.Count;
                for (int sampleFileIdx = 0; sampleFileIdx < nrSampleFiles; sampleFileIdx++) {
                    if (filesamples[sampleFileIdx].file_is_summary)
                        continue;

                    for (int sampleIdx = 0; sampleIdx < filesamples[sampleFileIdx].samples.Count; sampleIdx++) {
                        Sample s = filesamples[sampleFileIdx].samples[sampleIdx];

                        DateTime sampleDatetime;
                        sampleDatetime = filesamples[sampleFileIdx].starttime;
                        sampleDatetime = sampleDatetime.AddSeconds(s.timestamp);
                        // Grouping uses only the calendar day, so all samples of one day share one
                        // entry per instance and state.
                        DateTime SummaryDateTime = sampleDatetime.Date;

                        for (int cpInCtrIdx = 0; s.cpstates_ctrvals != null && cpInCtrIdx < s.cpstates_ctrvals.Count; cpInCtrIdx++) {
                            cpstate_ctrSample cpCtr = s.cpstates_ctrvals[cpInCtrIdx];

                            if (cpCtr.cpType == cpstateTypes.cpBusy ||
                                cpCtr.cpType == cpstateTypes.cpIdle ||
                                cpCtr.cpType == cpstateTypes.cpC1 ||
                                cpCtr.cpType == cpstateTypes.cpC2 ||
                                cpCtr.cpType == cpstateTypes.cpC3) {
                                if (this.CData == null)
                                    this.CData = new List<CStateData>();

                                CStateData cstate =
                                    this.CData.Find(delegate(CStateData csd) {
                                        return (csd.Date == SummaryDateTime && 
                                                csd.InstanceName == cpCtr.cpInstance &&
                                                csd.State == cpCtr.cpType);
                                    }
                                    );

                                if (cstate == null) {
                                    cstate = new CStateData(SummaryDateTime, 
                                                            cpCtr.cpInstance, 
                                                            cpCtr.cpType);
                                    this.CData.Add(cstate);
                                }
                                cstate.AddSample(cpCtr.val);
                                if (!this.C_InstanceNames.Contains(cpCtr.cpInstance)) {
                                    this.C_InstanceNames.Add(cpCtr.cpInstance);
                                }

                                if (cpCtr.cpType == cpstateTypes.cpC1 ||
                                    cpCtr.cpType == cpstateTypes.cpC2 ||
                                    cpCtr.cpType == cpstateTypes.cpC3) {
                                    int pstate;

                                    // The exact sample time, not the day, ties C1, C2 and C3
                                    // readings together.
                                    pstate = c1c2c3.AddCSample(sampleDatetime, cpCtr.cpInstance, 
                                                               cpCtr.cpType, cpCtr.val);

                                    if (pstate == 0)
                                        c1c2c3.Clear();
                                    if (pstate == 2) {
                                        for (int lidx = 0; lidx < c1c2c3.S.Count; lidx++) {
                                            // Example: C1 20, C2 30 and C3 10 give a C0 of 40.
                                            double C0val = 100 - (c1c2c3.S[lidx].C1val +
                                                                  c1c2c3.S[lidx].C2val +
                                                                  c1c2c3.S[lidx].C3val);
                                            if (this.CData == null)
                                                this.CData = new List<CStateData>();

                                            CStateData cstateC0 =
                                                this.CData.Find(delegate(CStateData csd) {
                                                    return (csd.Date == c1c2c3.SampleDatetime.Date && 
                                                            csd.InstanceName == c1c2c3.S[lidx].InstanceName &&
                                                            csd.State == cpstateTypes.cpC0);
                                                }
                                            );

                                            if (cstateC0 == null) {
                                                cstateC0 = new CStateData(
                                                    c1c2c3.SampleDatetime.Date,
                                                    c1c2c3.S[lidx].InstanceName,
                                                    cpstateTypes.cpC0);
                                                this.CData.Add(cstateC0);
                                            }
                                            cstateC0.AddSample(C0val);
                                            if (!this.C_InstanceNames.Contains(cpCtr.cpInstance)) {
                                                this.C_InstanceNames.Add(cpCtr.cpInstance);
                                            }
                                        } /* for */
                                        c1c2c3.Clear();
                                    }
                                }
                            } /* Processing for Cx States */
                            else
                            if (cpCtr.cpType == cpstateTypes.cpP) {
                                if (this.PData == null)
                                    this.PData = new List<PStateHistNode>();
                                PStateHistNode pstate =
                                        this.PData.Find(delegate(PStateHistNode psh) {
                                            return (psh.Date == SummaryDateTime && 
                                                    psh.InstanceName == cpCtr.cpInstance);
                                        }
                                        );

                                if (pstate == null) {
                                    pstate = new PStateHistNode(SummaryDateTime, 
                                                                cpCtr.cpInstance, 
                                                                cpCtr.cpType);
                                    this.PData.Add(pstate);
                                }
                                // The same day and instance as the lookup above are passed, so the
                                // node's checks accept the reading.
                                pstate.AddSample(SummaryDateTime, cpCtr.cpInstance, cpCtr.val);
                                if (!this.P_InstanceNames.Contains(cpCtr.cpInstance)) {
                                    this.P_InstanceNames.Add(cpCtr.cpInstance);
                                }

                                // Distinct P values over all days and instances become the P-state
                                // columns of the output.
                                if (!this.P_States.Contains(cpCtr.val)) {
                                    this.P_States.Add(cpCtr.val);
                                }
                            } /* Processing for P States */
                        } /* for each C or P state counter */
                    } /* for each sample */
                } /* for each sample file */

                this.C_InstanceNames.Sort();
                this.P_InstanceNames.Sort();
                this.P_States.Sort();
                // CData sorts by day, instance and state, PData by day, instance and state, and
                // each node's values by size below.
                this.CData.Sort();
                this.PData.Sort();

                for (int i = 0; i < this.PData.Count; i++) {
                    this.PData[i].PNodes.Sort();
                }
            }

            /// <summary>
            /// Writes the states file as sections of comma-separated lines: version date, a system
            /// header, C-state averages with histogram counts, P-state counts per distinct value,
            /// and the S-state events copied from sstates.sdt. Afterwards, when configured, the
            /// file is copied into the upload directory. Failures are logged rather than thrown.
            /// </summary>
            public void SaveSummaries(dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd) {
                string FileName = DtConfig.DirName + "\\" + DtConfig.SCPStatesFileName;
                StreamWriter sw = null;

                try {
                    sw = File.CreateText(FileName);
                    sw.WriteLine("[VersionDate]");
                    sw.WriteLine("{0}", DtConfig.VersionDate.ToString(AnalyzerStandardDateTimeFormat));
                    sw.WriteLine("[Header]");
                    sw.WriteLine("{0},{1},{2},{3},{4},{5}", "Num", "Stag", "CPUModel", "MaxClockSpeed",
                                                            "IntervalStart", "IntervalEnd");
                    // The serial number is written under the Num column and the model under
                    // CPUModel.
                    sw.WriteLine("{0},{1},{2},{3},{4},{5}",
                                            MySysInfo.SerialNum, MySysInfo.Stag, MySysInfo.Model, MySysInfo.MaxClockSpeed,
                                            RequestedIntervalStart.ToString(AnalyzerStandardDateTimeFormat),
                                            RequestedIntervalEnd.ToString(AnalyzerStandardDateTimeFormat));

                    sw.WriteLine("[CStateAverages]");
                    sw.Write("{0},{1},{2},{3},{4}", "Date", "Instance", "State", "nrSamples", "Average");
                    // CHistSz must match the 10 buckets CStateData uses, or header and rows would
                    // have different column counts.
                    for (int i = 0; i < this.CHistSz; i++) {
                        sw.Write(",{0}{1}", "nrS", i);
                    }
                    sw.WriteLine();

                    for (int i = 0; i < this.CData.Count; i++) {
                        // The average is sum over count; every stored entry has at least one
                        // sample, since entries are created just before their first AddSample.
                        sw.Write("{0},{1},{2},{3},{4}", this.CData[i].Date.ToString("MM/dd/yyyy"),
                                                        this.CData[i].InstanceName,
                                                        this.CData[i].State,
                                                        this.CData[i].nrSamples,
                                                        (this.CData[i].Sum / this.CData[i].nrSamples));

                        for (int j = 0; j < this.CData[i].HistArr.Length; j++) {
                            sw.Write(",{0}", this.CData[i].HistArr[j]);
                        }
                        sw.WriteLine();
                    }

                    sw.WriteLine("[PStateHistograms]");
                    sw.Write("{0},{1},{2}", "Date", "Instance", "State");
                    for (int i = 0; i < this.P_States.Count; i++) {
                        // Each distinct P value appears twice in the header, matching the value
                        // and count pairs written on each row.
                        sw.Write(",{0},{1}", this.P_States[i], this.P_States[i]);
                    }
                    sw.WriteLine();
                    for (int i = 0; i < this.PData.Count; i++) {
                        sw.Write("{0},{1},{2}",
                                 this.PData[i].Date.ToString("MM/dd/yyyy"),
                                 this.PData[i].InstanceName,
                                 this.PData[i].State);
                        for (int j = 0; j < this.P_States.Count; j++) {
                            double nrSamples = this.PData[i].getNrSamples(this.P_States[j]);
                            double nrPStates = this.PData[i].getPStateVal(this.P_States[j]);
                            if (nrPStates != 0 && nrPStates != P_States[j]) {
                                globalData.addmsg("Warning: P_STATE value mismatch ignoring");
                                nrSamples = 0;
                            }
                            // A node that never saw this value reports 0, and its count is written
                            // as 0.
                            if (nrPStates == 0) {
                                nrSamples = 0;
                            }
                            sw.Write(",{0},{1}", this.P_States[j], nrSamples);
                        }
                        sw.WriteLine();
                    }

                    // The S-state events are appended verbatim; a missing or unreadable file is
                    // logged and the rest of the states file is kept.
                    string sstatefilename = DtConfig.DirName + "\\sstates.sdt";
                    try {
                        sw.WriteLine("[SStatesEvents]");
                        StreamReader src = File.OpenText(sstatefilename);
                        if (src != null) {
                            string nextLine = "";
                            while ((nextLine = src.ReadLine()) != null) {
                                sw.WriteLine(nextLine);
                            }
                            src.Close();
                        }
                    } catch (Exception e) {
                        globalData.addmsg ("Warning: Exception while appending S-State summary. Src: <" + FileName + ">; Dst:<" + sstatefilename + ">: " + e.Message);
                    }

                    sw.Close();
                }
                catch (Exception ec) {
                    globalData.addmsg("Warning: Exception writing S, C, P States Summary to file: <" + FileName +
                                        ">. Exception: <" + ec.Message + ">.");
                }

                /* Copy the S, C, P States summary to the upload directory */
                if (DtConfig.SaveTdtForUpload == dtConfigInfo.SaveTdtForUploadFlag.Yes) {
                    // The upload directory is created when missing, and an existing copy is
                    // overwritten.
                    try {
                        DirectoryInfo di = new DirectoryInfo(DtConfig.DirName + globalData.UPLOAD_DIR);
                        if (!di.Exists) {
                            di.Create();
                        }
                        File.Copy(FileName, DtConfig.DirName + globalData.UPLOAD_DIR + "\\" + DtConfig.SCPStatesFileName, true);
                    }
                    catch (Exception ec) {
                        globalData.addmsg("Warning: Exception copying S, C, P States Summary file: <" + FileName
                            + "> to file: <" + DtConfig.DirName + globalData.UPLOAD_DIR + "\\" + DtConfig.SCPStatesFileName + ">. Exception: <" + ec.Message + ">.");
                    }
                }
            }
        }

#region Comparers
        /// <summary>
        /// Ascending by invocations or name; descending by IO bytes, processor time or busy time;
        /// any other sort type treats all processes as equal.
        /// </summary>
        internal class mycomparer : IComparer<SampleProcess> {
            ProcessSortType _sort;
            internal mycomparer(ProcessSortType sort) { _sort = sort; }
            public int Compare(SampleProcess p1, SampleProcess p2) {
                switch (_sort) {
                case ProcessSortType.ByInvocations:
                    return p1.nInvocations.CompareTo(p2.nInvocations);
                case ProcessSortType.ByIO:
                    double d1 = p1.IOBytes;
                    // Negating the comparison reverses it, giving the largest value first.
                    return -d1.CompareTo(p2.IOBytes);
                case ProcessSortType.ByName:
                    return p1.MainModule.Name.CompareTo(p2.MainModule.Name);
                case ProcessSortType.ByProcessorTime:
                    double d3 = p1.ProcessorTime;
                    return -d3.CompareTo(p2.ProcessorTime);
                case ProcessSortType.ByBusyTime:
                    return p2.Busytime.CompareTo(p1.Busytime);
                default:
                    return 0;
                }
            }
        }

        /// <summary>
        /// Compares lower-cased names, the same key as modhash, which the in-step walk of
        /// ChangedModules relies on.
        /// </summary>
        internal class modcomparer : IComparer<SampleModule> {
            public int Compare(SampleModule p1, SampleModule p2) {
                return p1.FileName.ToLowerInvariant().CompareTo(p2.FileName.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Orders file entries by start time only.
        /// </summary>
        internal class mycomparer1 : IComparer<filesamples_t> {
            public int Compare(filesamples_t d1, filesamples_t d2) {
                return d1.starttime.CompareTo(d2.starttime);
            }
        }

#endregion /* Comparers */

#region CtrData
        /// <summary>
        /// This is a help structure to make descisions on whether samples are "busy" or not.
        /// </summary>
        internal struct CtrData {
            internal int ctr;                       /* how we'll find the data */
            internal double maxval;                 /* maximum counter value; for filtering */
            internal double divisor;                /* supplied bandwidth */
            internal int confidence;                /* confidence we have in the divisor value */
            internal double val;                    /* the current value; scratch */
            internal double busy;                   /* time this counter was busy only */
            internal int nbusy;                     /* number of samples this counter won out */
            internal double ratio;                  /* when contribution to busy time, how
                                                     * long should this period last relative
                        * to everything else? */
            internal double cutoff;                 /* what's the minimum pct we think is busy */

            /// <summary>
            /// A counter with no established bandwidth has pct 0 and so never marks a sample busy.
            /// Example: a value of 60 against a divisor of 120 gives 0.5, which meets BusyCutoff.
            /// </summary>
            internal double pct {
                get {
                    if (this.confidence <= 0)
                        return 0;
                    return this.val / this.divisor;
                }
            }

            /// <summary>
            /// Starts with no bandwidth and no confidence; ComputeRateCounters or the caller fills
            /// those in.
            /// </summary>
            internal CtrData(int name) {
                ctr = name;
                divisor = 0;
                confidence = 0;
                val = busy = 0;
                nbusy = 0;
                ratio = 0;
                cutoff = BusyCutoff;
                maxval = 0;
            }

            internal CtrData(int name, double d, int c) {
                ctr = name;
                divisor = d;
                confidence = c;
                val = busy = 0;
                nbusy = 0;
                ratio = 0;
                cutoff = BusyCutoff;
                maxval = 0;
            }

            /// <summary>
            /// Used where bandwidth, confidence, stretch ratio and cutoff are all known in advance,
            /// as in AppSlowdownPct.
            /// </summary>
            internal CtrData(int name, double d, int c, double r, double cut) {
                ctr = name;
                divisor = d;
                confidence = c;
                ratio = r;
                val = busy = 0;
                nbusy = 0;
                cutoff = cut;
                maxval = 0;
            }
        }
#endregion /* CtrData */

#region Window
        /// <summary>
        /// Fixed-size ring of an odd number of elements with a logical view. Logical index 0 is the
        /// oldest element, and the current element moves to the middle and stays there while new
        /// elements are pushed.
        /// </summary>
        internal class Window<T> {
            private T[] elements;
            private int lastidx;
            private int firstidx;
            private int curidx;
            private int mididx;
            private int size;

            internal int Size { get { return size; } }
            /// <summary>
            /// Logical positions are mapped onto the ring starting at firstidx. Example: with size
            /// 3 and firstidx 2, position 0 is slot 2 and position 1 is slot 0.
            /// </summary>
            internal T this[int item] { get { if (item < 0 || item >= this.size) throw new Exception("Window index out of range"); int idx = (firstidx + item) % this.size; return elements[idx]; } }
            internal T CurElem { get { return this[curidx]; } }
            internal int Current { get { return curidx; } }
            internal int Middle { get { return mididx; } }

            internal Window(int wsize) {
                // Even sizes are rejected so that exactly one middle element exists.
                if (wsize < 1 || (wsize & 1) == 0)
                    throw new Exception("Window size error");
                this.size = wsize;
                elements = new T[wsize];
                lastidx = firstidx = 0;
                curidx = -1;
                // Example: a size of 3 gives a middle of 1, and a size of 1 gives 0.
                mididx = wsize >> 1;
            }

            /// <summary>
            /// Appends in order during prefilling, without moving the oldest position or the
            /// current element.
            /// </summary>
            internal void Fill(ref T elem) {
                if (lastidx > this.size)
                    throw new Exception("Window overflow");
                elements[lastidx++] = elem;
            }

            /// <summary>
            /// Overwrites the oldest slot with the new element and shifts the logical start by one.
            /// The current index climbs until it reaches the middle and then stays, so the current
            /// element keeps its place in the window.
            /// </summary>
            internal void Advance(ref T elem) {
                lastidx %= this.size;
                elements[lastidx++] = elem;
                firstidx++;
                firstidx %= this.size;
                if (curidx < mididx)
                    curidx++;
            }

            /// <summary>
            /// Moves the current element forward without adding data, as SampleIterator does near
            /// both ends of a file.
            /// </summary>
            internal void Advance() {
                if (curidx >= this.size) {
                    throw new Exception("Window index out of range");
                }
                curidx++;
            }

            /// <summary>
            /// Only the indices are reset; old elements remain in the array until prefilling or
            /// pushing overwrites them.
            /// </summary>
            internal void Clear() {
                this.lastidx = 0;
                this.firstidx = 0;
                this.curidx = -1;
            }
        }
#endregion /* Window */
    }
}
