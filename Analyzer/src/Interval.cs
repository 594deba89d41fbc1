/*
 * Reads a time range of collector sample files from a directory and decodes each one into
 * per-sample counter values, process and module records, and optional C-state, P-state and wifi
 * readings. From these it derives bandwidth, busy, idle and background-load statistics. The public
 * constructors switch to the invariant culture, may ask the collector service to summarize first,
 * and run IntervalHelper through IntervalMediumHelper, which copies the caller's dtConfigInfo and
 * dtSysInfo in before the work and copies the config back out afterwards. IntervalHelper picks the
 * files that overlap the requested range, merges raw and summary files into the shared module and
 * process lists, and then runs several SampleIterator passes, each walking every sample through a
 * small sliding Window, before writing the reports the config flags enable. After construction the
 * query methods sort the merged processes and compare this interval with a second one for changed
 * modules and slowdowns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using System.Xml.Serialization;

namespace Analyzer {
    /// <summary>
    /// Each instance covers one analysis run. IntervalHelper rebuilds the module and process lists,
    /// their lookup dictionaries, the statistics and filesamples, and the query methods read them
    /// afterwards. They therefore hold data only once a constructor has reached IntervalHelper and
    /// found files.
    /// </summary>
    public class Interval {
        /// <summary>
        /// Value type holding machine identity. Each constructor assigns every field before calling
        /// dtSysInfoMainConstructor, because C# lets a struct constructor call an instance method
        /// only after all fields are definitely assigned. Being a struct, it is copied on
        /// assignment and when passed; Interval fills its own MySysInfo field through CopySysInfo.
        /// </summary>
        public struct dtSysInfo {
            /// <summary>
            /// Model comes from one of three places: the non-empty constructor argument, the
            /// lowercased text of a /sysinfo/model= option, or, after the WMI query in
            /// dtSysInfoMainConstructor, the vendor and product name joined as "Vendor |Name |"
            /// with an empty version part.
            /// </summary>
            public string Model;
            public string ModelVendor;
            public string ModelName;
            public string ModelVersion;
            public string SerialNum;
            /// <summary>
            /// SurSerialNum stays empty unless globalData.Version is above 6; in that case
            /// dtSysInfoMainConstructor fills it from InternalGuid.GetOrSetGUID.
            /// </summary>
            public string SurSerialNum;
            public string Stag;
            public string Cpu;
            /// <summary>
            /// MaxClockSpeed is kept as text. CPStateSummary.SaveSummaries converts it back to an
            /// int with Convert.ToInt32, so it needs to hold digits only, such as "2400", whenever
            /// C/P-state summaries are written.
            /// </summary>
            public string MaxClockSpeed;
            // this is not a normalized UTC date
            internal DateTime systemFirstBootDate;
            /// <summary>
            /// All option tokens share the "/sysinfo" prefix and are lowercase, because
            /// SetFromOptions lowercases each argument before matching. For example
            /// "/SysInfo/SerialNum=X1" is matched by serialNumToken and stored as "x1".
            /// </summary>
            static string pre = "/sysinfo";
            static string modelToken = pre + "/model=";
            static string serialNumToken = pre + "/serialnum=";
            static string stagToken = pre + "/stag=";
            static string cpuToken = pre + "/cpu=";
            static string maxClockSpeedToken = pre + "/maxclockspeed=";
            static string systemFirstBootDateToken = pre + "/systemfirstbootdate=";
            /// <summary>
            /// Full constructor: blanks every field, then lets dtSysInfoMainConstructor apply the
            /// arguments and fill any gaps from WMI.
            /// </summary>
            public dtSysInfo(string Model, string SerialNum, string Stag, string Cpu, string MaxClockSpeed, string systemFirstBootDate) {
                this.Model = String.Empty;
                this.ModelVersion = String.Empty;
                this.ModelVendor = String.Empty;
                this.ModelName = String.Empty;
                this.SerialNum = String.Empty;
                this.SurSerialNum = String.Empty;
                this.Stag = String.Empty;
                this.Cpu = String.Empty;
                this.MaxClockSpeed = String.Empty;
                this.systemFirstBootDate = DateTime.MinValue;
                dtSysInfoMainConstructor(Model, SerialNum, Stag, Cpu, MaxClockSpeed, systemFirstBootDate);
            }
            /// <summary>
            /// Short constructor for callers that know only the serial number, Stag and first boot
            /// date. Model, Cpu and MaxClockSpeed are passed as empty strings, so the WMI queries
            /// in dtSysInfoMainConstructor supply them.
            /// </summary>
            public dtSysInfo(string SerialNum, string Stag, string systemFirstBootDate) {
                this.Model = String.Empty;
                this.ModelVersion = String.Empty;
                this.ModelVendor = String.Empty;
                this.ModelName = String.Empty;
                this.SerialNum = String.Empty;
                this.SurSerialNum = String.Empty;
                this.Stag = String.Empty;
                this.Cpu = String.Empty;
                this.MaxClockSpeed = String.Empty;
                this.systemFirstBootDate = DateTime.MinValue;
                dtSysInfoMainConstructor(String.Empty, SerialNum, Stag, String.Empty, String.Empty, systemFirstBootDate);
            }
            /// <summary>
            /// Shared body of both constructors. It stores the arguments and parses the boot date,
            /// then queries WMI in a fixed order: processor name and speed when either is missing
            /// or "unknown", then the product model, then the install date when no boot date was
            /// parsed. Each WMI step overwrites the field it reads, so a value supplied by the
            /// caller survives only where the guarding test skips that step.
            /// </summary>
            internal void dtSysInfoMainConstructor(string Model, string SerialNum, string Stag, string Cpu, string MaxClockSpeed, string systemFirstBootDate) {
                // An empty or null Model argument leaves the String.Empty placed by the
                // constructor, so later checks never see null in Model.
                if (!String.IsNullOrEmpty(Model)) this.Model = Model;
                // SerialNum and Stag are copied without a null check, so a null argument stays
                // null in the struct.
                this.SerialNum = SerialNum;
                this.Stag = Stag;
                // Below version 6 the caller's processor name and clock speed are kept when
                // non-empty. From version 6 on they are still empty at this point, so the
                // Win32_Processor query below always runs.
                if (globalData.Version < 6) {
                    if (!String.IsNullOrEmpty(Cpu)) this.Cpu = Cpu;
                    if (!String.IsNullOrEmpty(MaxClockSpeed)) this.MaxClockSpeed = MaxClockSpeed;
                }
                // Only versions above 6 receive a SurSerialNum. At exactly 6 neither this branch
                // nor the one above applies.
                if (globalData.Version > 6) {
                    SurSerialNum = InternalGuid.GetOrSetGUID();
                }

                bool bParsed = false;
                DateTime DtParsed = new DateTime();
                // TryParse uses the current culture and returns false for null, empty or
                // unreadable text. In that case the date falls back to MinValue, which triggers
                // the install-date query below.
                bParsed = DateTime.TryParse(systemFirstBootDate, out DtParsed);
                if (bParsed) this.systemFirstBootDate = DtParsed;
                else this.systemFirstBootDate = DateTime.MinValue;

                // Only NotImplementedException is caught. A ManagementException, or a cast failure
                // from an unexpected property type, propagates to whoever constructed the struct.
                try {
                    // One searcher serves three queries: its QueryString is replaced before each
                    // Get call. Disposing it at the end of the using block releases the WMI
                    // resources for all of them.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher()) {
                        //-If CPU speed and CPU are not set, set them
                        if (String.IsNullOrEmpty(this.Cpu) || String.IsNullOrEmpty(this.MaxClockSpeed)
                            || this.Cpu == "unknown" || this.MaxClockSpeed == "unknown") {
                            searcher.Query.QueryString = "select * from Win32_Processor";
                            // With more than one processor row the loop overwrites on each pass,
                            // so the last row returned wins. MaxClockSpeed is unboxed as UInt32
                            // and turned into decimal text; for example 2400 becomes "2400".
                            foreach (ManagementObject queryObj in searcher.Get()) {
                                this.Cpu = (string)queryObj["Name"];
                                this.MaxClockSpeed = Convert.ToString((UInt32)queryObj["MaxClockSpeed"]);
                            }
                            // Trimming happens once, after the loop. If the query returns no rows,
                            // the caller's values, possibly empty or "unknown", are what gets
                            // trimmed.
                            this.Cpu = this.Cpu.Trim();
                            this.MaxClockSpeed = this.MaxClockSpeed.Trim();
                        }
                        //-If Model is not set, create Model from Vendor, Name and Version
                        if (String.IsNullOrEmpty(Model) || Model != "unknown") {
                            // Win32_ComputerSystemProduct supplies the vendor, name and version
                            // strings. As with the processor query, the last returned row wins.
                            searcher.Query.QueryString = "select * from Win32_ComputerSystemProduct";
                            foreach (ManagementObject queryObj in searcher.Get()) {
                                ModelVendor = (string)queryObj["Vendor"];
                                ModelName = (string)queryObj["Name"];
                                ModelVersion = (string)queryObj["Version"];
                            }
                            // Only vendor and name are kept. The version is cleared on the
                            // following lines, so the composed model always ends in " |".
                            ModelVendor = ModelVendor.Trim();
                            ModelName = ModelName.Trim();
                            //remove the property values for version for now, since version wql enumeration is unreliable...
                            ModelVersion.Trim();
                            ModelVersion = "";
                            // Example: vendor "V" and name "N" yield "V |N |", replacing whatever
                            // Model held before.
                            this.Model = ModelVendor + " |" + ModelName + " |" + ModelVersion;
                        }

                        //-Set the OS installation Date
                        //-If not already set, we set the System First Bootup Date from OS installation date
                        if (this.systemFirstBootDate == DateTime.MinValue) {
                            //-Get the OS Installation Date
                            searcher.Query.QueryString = "select * from Win32_OperatingSystem";
                            // InstallDate is a DMTF datetime string.
                            // ManagementDateTimeConverter.ToDateTime turns it into a local
                            // DateTime, in line with the non-UTC note on the field.
                            foreach (ManagementObject __queryObj in searcher.Get()) {
                                string strDtConv = __queryObj.GetPropertyValue("InstallDate").ToString();
                                this.systemFirstBootDate = ManagementDateTimeConverter.ToDateTime(strDtConv);
                            }
                        }
                    }
                } catch (NotImplementedException) {
                    // A runtime without WMI leaves the given or empty values.
                    globalData.addmsg("Warning: WMI is not available; system info taken from the options only.");
                }
            }
            /// <summary>
            /// Copies every field from another instance into this one. IntervalMediumHelper calls
            /// it on Interval.MySysInfo, so the struct field itself is updated rather than a
            /// temporary copy.
            /// </summary>
            internal void CopySysInfo(dtSysInfo FromSysInfo) {
                this.Model = FromSysInfo.Model;
                this.ModelName = FromSysInfo.ModelName;
                this.ModelVendor = FromSysInfo.ModelVendor;
                this.ModelVersion = FromSysInfo.ModelVersion;
                this.SerialNum = FromSysInfo.SerialNum;
                this.SurSerialNum = FromSysInfo.SurSerialNum;
                this.Stag = FromSysInfo.Stag;
                this.Cpu = FromSysInfo.Cpu;
                this.MaxClockSpeed = FromSysInfo.MaxClockSpeed;
                this.systemFirstBootDate = FromSysInfo.systemFirstBootDate;
            }
            /// <summary>
            /// Consumes the /sysinfo options it recognizes and returns the rest. It starts with a
            /// copy of every argument and removes each one it matches, so the result keeps the
            /// original text and order of all arguments it did not recognize. Matching uses a
            /// lowercased copy with trailing commas and spaces trimmed, so every stored value is
            /// lowercase.
            /// </summary>
            public List<string> SetFromOptions(List<string> argList) {
                List<string> unknownOptions = new List<string>();
                unknownOptions.AddRange(argList);
                char[] delimStr = { ',', ' ' };
                foreach (string currentarg in argList) {
                    //-Remove trailing delimiters (e.g. comma, space)
                    string argLower = currentarg.TrimEnd(delimStr).ToLower();

                    // Tokens end with '=', so "/sysinfo/model" without '=' is not matched.
                    // "/sysinfo/model=" with nothing after it sets Model to the empty string.
                    if (argLower.StartsWith(modelToken)) {
                        this.Model = argLower.Remove(0, modelToken.Length);
                        // ModelVersion gets the same text as Model here, while the WMI path leaves
                        // ModelVersion empty.
                        this.ModelVersion = this.Model;
                        // Remove takes out the first argument equal to the original, untrimmed
                        // text. A repeated identical option is therefore removed once on each of
                        // its passes through the loop.
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(serialNumToken)) {
                        this.SerialNum = argLower.Remove(0, serialNumToken.Length);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(stagToken)) {
                        this.Stag = argLower.Remove(0, stagToken.Length);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(cpuToken)) {
                        this.Cpu = argLower.Remove(0, cpuToken.Length);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(maxClockSpeedToken)) {
                        this.MaxClockSpeed = argLower.Remove(0, maxClockSpeedToken.Length);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(systemFirstBootDateToken)) {
                        // DateTime.Parse runs on the lowercased value with the current culture and
                        // throws FormatException on unreadable text; nothing here catches it.
                        this.systemFirstBootDate = DateTime.Parse(argLower.Remove(0, systemFirstBootDateToken.Length));
                        unknownOptions.Remove(currentarg);
                    } else {
                        //-Do nothing
                    }
                }
                // Arguments not matched here are returned for other option handling; an empty
                // input gives an empty list.
                return unknownOptions;
            }
        }
        /// <summary>
        /// Reference type holding the output flags and file names for one analysis run. Interval
        /// builds one with default values, CopyConfigInfo overlays the caller's object on it, and
        /// after analysis the same method copies the results back to the caller.
        /// </summary>
        public class dtConfigInfo {
            /// <summary>
            /// Same token scheme as dtSysInfo: a lowercase "/configinfo" prefix, a key and '=',
            /// matched against lowercased arguments.
            /// </summary>
            static string pre = "/configinfo";
            static string SaveForUploadToken = pre + "/saveforupload=";
            static string SaveDtForUploadToken = pre + "/savedtforupload=";
            static string SaveUrForUploadToken = pre + "/saveurforupload=";
            static string SavePlistForUploadToken = pre + "/saveplistforupload=";
            static string SaveTdtForUploadToken = pre + "/savetdtforupload=";
            static string SaveV5TdtForUploadToken = pre + "/savev5tdtforupload=";
            static string SaveDatForUploadToken = pre + "/savedatforupload=";
            static string FileBaseNameToken = pre + "/filebasename=";
            /// <summary>
            /// Each enum gives one member a second name, so NoDtree equals No, NotForUpload equals
            /// No and MakePrevious equals Yes; code may test either name with the same result. Yes
            /// is the first member of these three enums, so an unassigned field of those types
            /// reads as Yes.
            /// </summary>
            public enum SaveDtreeFlag { Yes, No, NoDtree = No };
            public enum SaveForUploadFlag { Yes, No, NotForUpload = No };
            public enum SaveAsPreviousFlag { Yes, No, MakePrevious = Yes };
            /// <summary>
            /// Three-state flags: NoGrant is -1, Request 0 and Grant 1, so an unassigned field of
            /// these types reads as Request. IntervalHelper sets SaveDatForUpload to Request after
            /// writing log.txt when an exception escapes report writing.
            /// </summary>
            public enum SaveDatForUploadFlag { NoGrant = -1, Request = 0, Grant = 1 };
            public enum RequestPeerReptFlag { NoGrant = -1, Request = 0, Grant = 1 };

            public SaveDtreeFlag SaveDtrees;

            // Set Save Flag for Upload
            // => if value is Yes all five sSave Flags are set.
            //    otherwise each save flag has to be set separately
            public SaveForUploadFlag SaveForUpload;
            // but can still be individually disabled
            public SaveForUploadFlag SaveDtForUpload;
            public SaveForUploadFlag SaveUrForUpload;
            public SaveForUploadFlag SavePlistForUpload;
            public SaveForUploadFlag SaveTdtForUpload;
            public SaveForUploadFlag SaveV5TdtForUpload;
            public SaveAsPreviousFlag SaveAsPrevious;
            /// <summary>
            /// SaveDatForUpload decides whether IntervalHelper writes its message log to the upload
            /// directory after a top-level exception. Any value other than NoGrant allows it.
            /// </summary>
            public SaveDatForUploadFlag SaveDatForUpload;
            public RequestPeerReptFlag RequestPeerRept;
            /// <summary>
            /// FileBaseName and the file name fields hold plain names. FullPathname and
            /// CPStateSummary.SaveSummaries join them to DirName with a backslash.
            /// </summary>
            public string FileBaseName;
            /// <summary>
            /// DirName is the output directory. The upload directory is formed by appending
            /// DtScpWifiConfigSetup.UPLOAD_DIR to it directly, with no separator added here.
            /// </summary>
            public string DirName;
            public string DtreeReptFileName;
            public string UserReptFileName;
            public string PeerReptFileName;
            /// <summary>
            /// SCPStatesFileName names the state summary that CPStateSummary.SaveSummaries writes
            /// into DirName and then moves into the upload directory.
            /// </summary>
            public string SCPStatesFileName;
            public string WifiFileName;
            public string BattFileName;
            public string ThermFileName;
            public string FgndFileName; // We do this only for v6 and later
            public string DiskTraceFileName;
            public string DeviceUseFileName;
            public string QnRFileName;
            public string ProcHotPLogFileName;
            public string FindWifiFiles;
            public string FindBattFiles;
            public string FindThermFiles;
            public string FindFgndFiles; // We do this only for v6 and later
            public string FindDiskTraceFiles;
            public string FindDeviceUseFiles;
            public string FindQnRFiles;
            public string FindProcHotPLogFiles;
            /// <summary>
            /// ApFileName is the one name with a non-empty default, "AP.td5", set in
            /// SetdtConfigInfo.
            /// </summary>
            public string ApFileName;

            /// <summary>
            /// VersionDate is written as the first section of the C/P-state summary file, in
            /// AnalyzerStandardDateTimeFormat.
            /// </summary>
            public DateTime VersionDate;
            /// <summary>
            /// The initializer runs for every constructor, including the parameterless one. It
            /// parses globalData.BuildDate with ParseExact in the invariant culture; text not in
            /// the month/day/year hour:minute:second form makes construction throw FormatException.
            /// </summary>
            internal DateTime BuildDate = DateTime.ParseExact(globalData.BuildDate, AnalyzerStandardDateTimeFormat, CultureInfo.InvariantCulture);

            // default constuctor
            public dtConfigInfo() { }
            /// <summary>
            /// Full constructor. All the work is done in SetdtConfigInfo, so both constructors
            /// share one initialization path.
            /// </summary>
            public dtConfigInfo(SaveDtreeFlag __SaveDtrees, SaveForUploadFlag __SaveForUpload, SaveAsPreviousFlag __SaveAsPrevious, SaveDatForUploadFlag __SaveDatForUpload, RequestPeerReptFlag __RequestPeerRept, string __FileBaseName) {
                SetdtConfigInfo(__SaveDtrees, __SaveForUpload, __SaveAsPrevious, __SaveDatForUpload, __RequestPeerRept, __FileBaseName);
            }
            // constructor with default values for __SaveDatForUpload and __RequestPeerRept
            public dtConfigInfo(SaveDtreeFlag __SaveDtrees, SaveForUploadFlag __SaveForUpload, SaveAsPreviousFlag __SaveAsPrevious, string __FileBaseName) {
                // These defaults are stored in the fields first and then passed on, so
                // SetdtConfigInfo writes the same Grant values back.
                this.SaveDatForUpload = SaveDatForUploadFlag.Grant;
                this.RequestPeerRept = RequestPeerReptFlag.Grant;
                SetdtConfigInfo(__SaveDtrees, __SaveForUpload, __SaveAsPrevious, this.SaveDatForUpload, this.RequestPeerRept, __FileBaseName);
            }
            /// <summary>
            /// Initializes every flag and resets the file names. SaveForUpload acts as a master
            /// switch here: Yes sets all five per-file upload flags to Yes, and anything else sets
            /// them to No. The SaveForUpload field itself is not assigned, so it keeps its default
            /// of Yes. The names reset below become empty strings rather than null.
            /// </summary>
            internal void SetdtConfigInfo(SaveDtreeFlag __SaveDtrees, SaveForUploadFlag __SaveForUpload, SaveAsPreviousFlag __SaveAsPrevious, SaveDatForUploadFlag __SaveDatForUpload, RequestPeerReptFlag __RequestPeerRept, string __FileBaseName) {
                this.SaveDtrees = __SaveDtrees;

                // Set Save Flag for Upload files
                // if value is Yes all five sSave Flags are set.
                // otherwise each ssave flag has to be set separately
                if (__SaveForUpload == SaveForUploadFlag.Yes) {
                    // The five per-file flags can still be changed one at a time afterwards
                    // through SetFromOptions, so a single upload file can be switched off while
                    // the rest stay on.
                    this.SaveDtForUpload = SaveForUploadFlag.Yes;
                    this.SaveUrForUpload = SaveForUploadFlag.Yes;
                    this.SavePlistForUpload = SaveForUploadFlag.Yes;
                    this.SaveTdtForUpload = SaveForUploadFlag.Yes;
                    this.SaveV5TdtForUpload = SaveForUploadFlag.Yes;
                } else {
                    this.SaveDtForUpload = SaveForUploadFlag.No;
                    this.SaveUrForUpload = SaveForUploadFlag.No;
                    this.SavePlistForUpload = SaveForUploadFlag.No;
                    this.SaveTdtForUpload = SaveForUploadFlag.No;
                    this.SaveV5TdtForUpload = SaveForUploadFlag.No;
                }
                this.SaveAsPrevious = __SaveAsPrevious;
                this.SaveDatForUpload = __SaveDatForUpload;
                this.RequestPeerRept = __RequestPeerRept;
                // Both constructors pass the base name straight through; Interval's own instance
                // gets an empty name.
                this.FileBaseName = __FileBaseName;

                // Init all the Filenames to an empty string to avoid NULL
                DirName = "";
                DtreeReptFileName = "";
                UserReptFileName = "";
                PeerReptFileName = "";
                SCPStatesFileName = "";
                WifiFileName = "";
                BattFileName = "";
                FindWifiFiles = "";
                FindBattFiles = "";
                ThermFileName = "";
                FindThermFiles = "";
                // Default name for the AP file; SetAllFileNamesUnknown replaces it with
                // UnknownName.
                ApFileName = "AP.td5";
                // VersionDate is taken from the build date, so every config object created by the
                // same build carries the same stamp.
                this.VersionDate = BuildDate;

                // Reset v6 file names as well.
                DeviceUseFileName = "";
                // Names used from version 6 on are cleared together with the older names, so one
                // call puts all of them in a known state.
                DiskTraceFileName = "";
                QnRFileName = "";
                ProcHotPLogFileName = "";
                FindDiskTraceFiles = "";
                FindDeviceUseFiles = "";
                FindQnRFiles = "";
                FindProcHotPLogFiles = "";
            }
            /// <summary>
            /// Copies flags and file names from another object into this one. IntervalMediumHelper
            /// calls it twice: into Interval.DtConfigInfo before analysis, and from it back into
            /// the caller's object afterwards. That way changes made during the run reach the
            /// caller, such as SaveDatForUpload becoming Request or the names becoming UnknownName.
            /// </summary>
            internal void CopyConfigInfo(dtConfigInfo __DtConfigInfo) {
                // Flags
                this.SaveDtrees = __DtConfigInfo.SaveDtrees;
                // The five per-file upload flags are copied one by one, so any combination set
                // through SetFromOptions survives the copy.
                this.SaveDtForUpload = __DtConfigInfo.SaveDtForUpload;
                this.SaveUrForUpload = __DtConfigInfo.SaveUrForUpload;
                this.SaveTdtForUpload = __DtConfigInfo.SaveTdtForUpload;
                this.SaveV5TdtForUpload = __DtConfigInfo.SaveV5TdtForUpload;
                this.SavePlistForUpload = __DtConfigInfo.SavePlistForUpload;
                this.SaveAsPrevious = __DtConfigInfo.SaveAsPrevious;
                this.SaveDatForUpload = __DtConfigInfo.SaveDatForUpload;
                this.RequestPeerRept = __DtConfigInfo.RequestPeerRept;

                // Filenames
                this.FileBaseName = __DtConfigInfo.FileBaseName;
                // DirName travels with the names, because every output path is built from it.
                this.DirName = __DtConfigInfo.DirName;
                this.DtreeReptFileName = __DtConfigInfo.DtreeReptFileName;
                this.UserReptFileName = __DtConfigInfo.UserReptFileName;
                this.PeerReptFileName = __DtConfigInfo.PeerReptFileName;
                this.SCPStatesFileName = __DtConfigInfo.SCPStatesFileName;
                this.WifiFileName = __DtConfigInfo.WifiFileName;
                this.BattFileName = __DtConfigInfo.BattFileName;
                this.ThermFileName = __DtConfigInfo.ThermFileName;
                this.FgndFileName = __DtConfigInfo.FgndFileName;
                this.FindWifiFiles = __DtConfigInfo.FindWifiFiles;
                this.FindBattFiles = __DtConfigInfo.FindBattFiles;
                this.FindThermFiles = __DtConfigInfo.FindThermFiles;
                this.FindFgndFiles = __DtConfigInfo.FindFgndFiles;
                this.ApFileName = __DtConfigInfo.ApFileName;
                this.FindDiskTraceFiles = __DtConfigInfo.FindDiskTraceFiles;
                this.FindDeviceUseFiles = __DtConfigInfo.FindDeviceUseFiles;
            }

            /// <summary>
            /// Same consume-and-return pattern as dtSysInfo.SetFromOptions: each recognized
            /// /configinfo option updates this object and is removed from a copy of the list, which
            /// is returned. Values are matched and stored lowercased.
            /// </summary>
            public List<string> SetFromOptions(List<string> argList) {
                List<string> unknownOptions = new List<string>();
                unknownOptions.AddRange(argList);
                char[] delimStr = { ',', ' ' };
                foreach (string currentarg in argList) {
                    //-Remove trailing delimiters (e.g. comma, space)
                    string argLower = currentarg.TrimEnd(delimStr).ToLower();

                    // The master saveforupload option changes only SaveForUpload here. The five
                    // per-file flags keep whatever SetdtConfigInfo or earlier options gave them.
                    if (argLower.StartsWith(SaveForUploadToken)) {
                        // SetFlagYesNo writes the field through ref, so each branch changes
                        // exactly the field it names.
                        SetFlagYesNo(ref SaveForUpload, argLower, SaveForUploadToken);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(SaveDtForUploadToken)) {
                        SetFlagYesNo(ref SaveDtForUpload, argLower, SaveDtForUploadToken);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(SaveUrForUploadToken)) {
                        SetFlagYesNo(ref SaveUrForUpload, argLower, SaveUrForUploadToken);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(SavePlistForUploadToken)) {
                        SetFlagYesNo(ref SavePlistForUpload, argLower, SavePlistForUploadToken);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(SaveTdtForUploadToken)) {
                        SetFlagYesNo(ref SaveTdtForUpload, argLower, SaveTdtForUploadToken);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(SaveV5TdtForUploadToken)) {
                        SetFlagYesNo(ref SaveV5TdtForUpload, argLower, SaveV5TdtForUploadToken);
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(SaveDatForUploadToken)) {
                        // The text after '=' is read directly. "yes" or "y" grants; anything else,
                        // including an empty value, becomes NoGrant. This option can never produce
                        // Request.
                        string s = argLower.Remove(0, SaveDatForUploadToken.Length);
                        if (s == "yes" || s == "y") SaveDatForUpload = SaveDatForUploadFlag.Grant;
                        else SaveDatForUpload = SaveDatForUploadFlag.NoGrant;
                        unknownOptions.Remove(currentarg);
                    } else if (argLower.StartsWith(FileBaseNameToken)) {
                        // The base name is stored lowercased, like every value parsed here.
                        FileBaseName = argLower.Remove(0, FileBaseNameToken.Length);
                        unknownOptions.Remove(currentarg);
                    } else {
                        //-Do nothing
                    }
                }
                return unknownOptions;
            }
            /// <summary>
            /// Strips the token and sets the flag to Yes only for "yes" or "y" (already lowercased
            /// by the caller); values such as "true" or "1" give No. Returns the stripped text.
            /// </summary>
            private string SetFlagYesNo(ref SaveForUploadFlag flag, string arg, string token) {
                string s = arg.Remove(0, token.Length);
                if (s == "yes" || s == "y") flag = SaveForUploadFlag.Yes;
                else flag = SaveForUploadFlag.No;
                return s;
            }
            /// <summary>
            /// Copies only DirName, the base name and the file names from newConf, leaving every
            /// flag of this object unchanged.
            /// </summary>
            internal void SetFileNames(dtConfigInfo newConf) {
                this.DirName = newConf.DirName;
                this.FileBaseName = newConf.FileBaseName;
                this.DtreeReptFileName = newConf.DtreeReptFileName;
                this.UserReptFileName = newConf.UserReptFileName;
                this.SCPStatesFileName = newConf.SCPStatesFileName;
                this.WifiFileName = newConf.WifiFileName;
                this.BattFileName = newConf.BattFileName;
                this.ThermFileName = newConf.ThermFileName;
                this.FgndFileName = newConf.FgndFileName;
                this.FindWifiFiles = newConf.FindWifiFiles;
                this.FindBattFiles = newConf.FindBattFiles;
                this.FindThermFiles = newConf.FindThermFiles;
                this.FindFgndFiles = newConf.FindFgndFiles;
                this.ApFileName = newConf.ApFileName;
                // v6 file names
                this.DeviceUseFileName = newConf.DeviceUseFileName;
                this.DiskTraceFileName = newConf.DiskTraceFileName;
                this.ProcHotPLogFileName = newConf.ProcHotPLogFileName;
                this.QnRFileName = newConf.QnRFileName;
                this.FindDiskTraceFiles = newConf.FindDiskTraceFiles;
                this.FindDeviceUseFiles = newConf.FindDeviceUseFiles;
                this.FindProcHotPLogFiles = newConf.FindProcHotPLogFiles;
                this.FindQnRFiles = newConf.FindQnRFiles;
            }
            //-Set all filenames to unknown if sampling data is missing
            internal const string UnknownName = "UnknownName";
            /// <summary>
            /// Sets the directory and every file name listed here to UnknownName. IntervalHelper
            /// calls it when the directory reported by smgr is null or does not exist; the marker
            /// then reaches the caller's config through CopyConfigInfo.
            /// </summary>
            internal void SetAllFileNamesUnknown() {
                this.DirName = UnknownName;
                this.FileBaseName = UnknownName;
                this.DtreeReptFileName = UnknownName;
                this.UserReptFileName = UnknownName;
                this.SCPStatesFileName = UnknownName;
                this.WifiFileName = UnknownName;
                this.BattFileName = UnknownName;
                this.FgndFileName = UnknownName;
                this.ThermFileName = UnknownName;
                this.FindBattFiles = UnknownName;
                this.FindWifiFiles = UnknownName;
                this.FindFgndFiles = UnknownName;
                this.FindThermFiles = UnknownName;
                this.ApFileName = UnknownName;
                // v6 file names
                this.FindDiskTraceFiles = UnknownName;
                this.FindDeviceUseFiles = UnknownName;
                this.FindProcHotPLogFiles = UnknownName;
                this.FindQnRFiles = UnknownName;
            }
            /// <summary>
            /// Joins DirName and fileName with a single backslash and no checks. "C:\d" and "a.td5"
            /// give "C:\d\a.td5", an empty DirName gives "\a.td5", and a DirName already ending in
            /// a backslash gives a doubled one.
            /// </summary>
            public string FullPathname(string fileName) {
                return this.DirName + "\\" + fileName;
            }
        }

        //-Collect energy/power data and support FGroup report
        public class CStateData : IComparable<CStateData> {
            /// <summary>
            /// One CStateData holds the running totals for a single (day, instance, state) triple.
            /// ComputeSummaries finds or creates it by that triple, and SaveSummaries prints its
            /// average and histogram.
            /// </summary>
            internal DateTime _Date;
            internal string _InstanceName;
            internal cpstateTypes _State;
            /// <summary>
            /// _Sum and _nrSamples together give the average that SaveSummaries prints as Sum /
            /// nrSamples.
            /// </summary>
            internal double _Sum;
            /// <summary>
            /// Histogram of sample values in equal-width buckets across 0..100. Its length must
            /// match CPStateSummary.CHistSz, which sets the number of header columns.
            /// </summary>
            internal double[] _HistArr;
            internal int _HistSz;
            /// <summary>
            /// Bucket width: 100 / 10 = 10, so bucket 0 covers 0 up to 10, bucket 1 covers 10 up to
            /// 20, and so on.
            /// </summary>
            internal int _HistMod;
            /// <summary>
            /// Kept as double because it is printed and used as a divisor next to the double sum.
            /// </summary>
            internal double _nrSamples;

            public DateTime Date {
                get { return _Date; }
            }
            public String InstanceName {
                get { return _InstanceName; }
            }
            public cpstateTypes State {
                get { return _State; }
            }
            public double Sum {
                get { return _Sum; }
            }
            public double nrSamples {
                get { return _nrSamples; }
            }
            public double[] HistArr {
                get { return _HistArr; }
            }

            #region " IComparable<T> members"
            /// <summary>
            /// Orders by date, then instance name, then state in enum declaration order. CData.Sort
            /// uses it, so the output rows are grouped by day and instance. Instance names compare
            /// with the culture-aware String.CompareTo.
            /// </summary>
            public int CompareTo(CStateData other) {
                if (_Date != other.Date) return (_Date.CompareTo(other.Date));
                else if (_InstanceName != other.InstanceName) return (_InstanceName.CompareTo(other.InstanceName));
                else if (_State != other.State) return (_State.CompareTo(other.State));
                // Same date, instance and state compare equal. ComputeSummaries never creates two
                // records with the same triple, because it looks one up first.
                return 0;
            }
            #endregion

            /// <summary>
            /// Default record: MinValue date, empty instance, cpUnknown state and an all-zero
            /// histogram. Real records come from the three-argument constructor.
            /// </summary>
            public CStateData() {
                _Date = DateTime.MinValue;
                _InstanceName = "";
                _State = cpstateTypes.cpUnknown;
                _Sum = 0;
                _nrSamples = 0;
                // we calculate the histograms of C State idel time, to identify the dominant power state.
                // eg: we cannot distinguish C1 vs C2 vs C3 ; but we look at the distribution of Idle time to
                // identify which state predominates.
                _HistSz = 10;
                // Integer division: 100 / 10 gives a bucket width of 10.
                _HistMod = 100 / _HistSz;
                _HistArr = new double[_HistSz];
                for (int i = 0; i < _HistArr.Length; i++)
                    _HistArr[i] = 0;
            }
            /// <summary>
            /// Constructor used by ComputeSummaries. Sum, count and every bucket start at zero
            /// before the first AddSample.
            /// </summary>
            public CStateData(DateTime SummaryDate, string Name, cpstateTypes cpType) {
                _Date = SummaryDate;
                _InstanceName = Name;
                _State = cpType;
                _Sum = 0;
                _nrSamples = 0;
                // We calculate the histograms of C State idel time, to identify the dominant power state.
                // eg: we cannot distinguish C1 vs C2 vs C3 ; but we look at the distribution of Idle time to
                // identify which state predominates.
                _HistSz = 10;
                _HistMod = (100 / _HistSz);
                _HistArr = new double[_HistSz];
                for (int i = 0; i < _HistArr.Length; i++)
                    _HistArr[i] = 0;
            }
            /// <summary>
            /// Adds one reading, taken as a percentage, to the sum, the count and the histogram.
            /// Worked example with width 10: 37.6 is truncated to 37 and lands in bucket 3; 100 or
            /// 250 are clamped to bucket 9; -5 is clamped to bucket 0.
            /// </summary>
            public void AddSample(double val) {
                _Sum += val;
                _nrSamples++;
                // we create histograms of C-State i.e. Idle Time %.
                int index = ((int)val) / _HistMod;
                if (val >= 100) index = _HistArr.Length - 1;
                if (val < 0) index = 0;
                if (index >= 0 && index < _HistArr.Length)
                    _HistArr[index]++;
                else
                    globalData.addmsg("Warning: CState:AddSample: Invalid Hist Index. Ignoring. val=" + val + " index=" + index);
            }
        }
        /// <summary>
        /// Per (day, instance) histogram of exact P-state readings: each pstatenode counts how many
        /// samples carried one distinct value. ComputeSummaries creates one node per day and
        /// instance, and SaveSummaries turns them into the PStateHistograms rows.
        /// </summary>
        internal class PStateHistNode : IComparable<PStateHistNode> {
            internal DateTime _Date;
            internal string _InstanceName;
            internal cpstateTypes _State;
            /// <summary>
            /// List of distinct readings, kept in insertion order until ComputeSummaries sorts each
            /// list by value.
            /// </summary>
            internal List<pstatenode> _PNodes;

            public DateTime Date {
                get { return _Date; }
            }
            public String InstanceName {
                get { return _InstanceName; }
            }
            public cpstateTypes State {
                get { return _State; }
            }
            public List<pstatenode> PNodes {
                get { return _PNodes; }
            }

            /// <summary>
            /// One distinct P-state value and its sample count. CompareTo by value lets PNodes.Sort
            /// put the values in ascending order.
            /// </summary>
            internal class pstatenode : IComparable<pstatenode> {
                private double _PState;
                private double _nrSamples;

                public double PState {
                    get { return _PState; }
                }
                public double nrSamples {
                    get { return _nrSamples; }
                }
                #region "IComparable<T> Members"
                public int CompareTo(pstatenode other) {
                    return _PState.CompareTo(other.PState);
                }
                #endregion
                public pstatenode() {
                    _PState = 0;
                    _nrSamples = 0;
                }
                public pstatenode(double p) {
                    _PState = p;
                    _nrSamples = 0;
                }
                public void AddSample() {
                    _nrSamples++;
                }
            }

            #region "IComparable<T> Members"
            /// <summary>
            /// Same ordering rule as CStateData: date, then instance, then state.
            /// </summary>
            public int CompareTo(PStateHistNode other) {
                if (_Date != other.Date) return (_Date.CompareTo(other.Date));
                else if (_InstanceName != other.InstanceName) return (_InstanceName.CompareTo(other.InstanceName));
                else if (_State != other.State) return (_State.CompareTo(other.State));
                return 0;
            }
            #endregion 
            public PStateHistNode() {
                _Date = DateTime.MinValue;
                _InstanceName = "";
                _State = cpstateTypes.cpUnknown;
                // Left null here. AddSample creates the list on first use, while getNrSamples and
                // getPStateVal call Find on it without a null check.
                _PNodes = null;
            }
            /// <summary>
            /// The only constructor ComputeSummaries uses. It accepts nothing but cpP, and logs and
            /// throws for any other type.
            /// </summary>
            public PStateHistNode(DateTime pdatetime, string instance, cpstateTypes cpT) {
                if (cpT != cpstateTypes.cpP) {
                    globalData.addmsg("PStateHistNode: Invalid State Type.");
                    throw (new Exception("PStateHistNode: Invalid State type."));
                }
                _Date = pdatetime;
                _InstanceName = instance;
                _State = cpT;
                _PNodes = new List<pstatenode>();
            }
            /// <summary>
            /// Creates a node that already holds one value, with a count of zero. _State is not
            /// set, so it keeps the enum default cpBusy, the first member.
            /// </summary>
            public PStateHistNode(DateTime pdatetime, string instance, double pname) {
                pstatenode newP = new pstatenode(pname);
                _Date = pdatetime;
                _InstanceName = instance;
                _PNodes = new List<pstatenode>();
                _PNodes.Add(newP);
            }
            /// <summary>
            /// Counts one sample of value pname. Date and instance must match this node's;
            /// otherwise the sample is logged and dropped. Values are matched with exact double
            /// equality, so 1600 and 1600.0000001 become two separate nodes.
            /// </summary>
            public void AddSample(DateTime SampleDate, string instance, double pname) {
                //let's find if there is already a node with pname;
                //if not append one to end of this list.
                pstatenode P;
                if (SampleDate != _Date) {
                    globalData.addmsg("Warning: PState:AddSample: Invalid Sample Date. Ignoring.");
                    return;
                }
                if (instance != _InstanceName) {
                    globalData.addmsg("Warning: PState:AddSample: Invalid Instance Name. Ignoring.");
                    return;
                }
                // Covers nodes built by the parameterless constructor.
                if (_PNodes == null) _PNodes = new List<pstatenode>();
                P = _PNodes.Find(delegate(pstatenode p) { return p.PState == pname; });
                // The first sighting of a value appends a new node with count 0, and the shared
                // call below brings it to 1.
                if (P == null) {
                    P = new pstatenode(pname);
                    _PNodes.Add(P);
                }
                P.AddSample();
                return;
            }
            /// <summary>
            /// Count for one exact value, or 0 when that value never occurred for this node.
            /// </summary>
            public double getNrSamples(double pstate_val) {
                pstatenode P;
                P = _PNodes.Find(delegate(pstatenode p) { return p.PState == pstate_val; });
                if (P == null) return 0;
                return P.nrSamples;
            }
            /// <summary>
            /// Returns the stored value itself, or 0 when it is absent. SaveSummaries treats 0 as
            /// absent, so a genuine reading of 0 is counted as missing.
            /// </summary>
            public double getPStateVal(double pstate_val) {
                pstatenode P;
                P = _PNodes.Find(delegate(pstatenode p) { return p.PState == pstate_val; });
                if (P == null) return 0;
                return P.PState;
            }
        }

        /// <summary>
        /// Gathers the C1, C2 and C3 readings taken at one timestamp, so ComputeSummaries can
        /// derive C0 for each instance once all three have arrived. It holds one timestamp at a
        /// time and must be cleared before readings from another timestamp can be stored.
        /// </summary>
        public class c1c2c3samples {
            /// <summary>
            /// 0 means empty; 1 means SampleDatetime was fixed by the first reading since the last
            /// Clear.
            /// </summary>
            int Valid;
            public DateTime SampleDatetime;
            /// <summary>
            /// One entry per processor instance seen at the current timestamp.
            /// </summary>
            public List<c1c2c3internal> S;

            public c1c2c3samples() {
                Valid = 0;
                SampleDatetime = DateTime.MinValue;
                S = new List<c1c2c3internal>();
            }
            /// <summary>
            /// Returns 0 when date differs from the stored timestamp, and stores nothing. Returns 1
            /// when the reading is stored but some instance still lacks a value, and 2 when every
            /// instance seen so far has all three. Only instances already present count: with
            /// instances "0" and "1", the call that completes "0" returns 2 if "1" has not appeared
            /// yet.
            /// </summary>
            public int AddCSample(DateTime date, string inst, cpstateTypes state, double value) {
                c1c2c3internal InstS;
                if (Valid == 1) {
                    if (SampleDatetime != date) return 0;
                }
                if (Valid == 0) {
                    Valid = 1;
                    SampleDatetime = date;
                }
                // Linear search by instance name; a new instance gets an entry with all three
                // values at -1.
                InstS = S.Find(delegate(c1c2c3internal cst) { return (cst.InstanceName == inst); });
                if (InstS == null) {
                    InstS = new c1c2c3internal(inst);
                    S.Add(InstS);
                }
                InstS.AddSample(inst, state, value);
                // Every instance is scanned after each reading, so the result reflects the whole
                // set, not just the instance just updated.
                bool C0complete = true;
                for (int index = 0; index < S.Count; index++) {
                    if (S[index].nrC != 3) C0complete = false;
                }
                if (C0complete) return 2;
                return 1;
            }
            /// <summary>
            /// Resets the timestamp and empties the list. The null test guards only the list; Valid
            /// and the date are reset regardless.
            /// </summary>
            public void Clear() {
                Valid = 0;
                SampleDatetime = DateTime.MinValue;
                if (S == null) return;
                S.Clear();
            }
            /// <summary>
            /// Per-instance slots for the three readings, with -1 marking an empty slot.
            /// </summary>
            public class c1c2c3internal {
                public string InstanceName;
                /// <summary>
                /// Counts filled slots. A slot is filled only while it is -1, so a repeated reading
                /// for the same state is ignored and nrC never exceeds 3.
                /// </summary>
                public int nrC;
                public double C1val;
                public double C2val;
                public double C3val;
                public c1c2c3internal() {
                    InstanceName = "";
                    nrC = 0;
                    C1val = -1;
                    C2val = -1;
                    C3val = -1;
                }
                public c1c2c3internal(string inst) {
                    InstanceName = inst;
                    nrC = 0;
                    C1val = -1;
                    C2val = -1;
                    C3val = -1;
                }
                /// <summary>
                /// Ignores readings for another instance and for any state other than C1, C2 or C3.
                /// </summary>
                public void AddSample(string inst, cpstateTypes state, double val) {
                    if (inst != InstanceName) return;
                    if (state == cpstateTypes.cpC1 && C1val == -1) {
                        C1val = val;
                        nrC++;
                    }
                    if (state == cpstateTypes.cpC2 && C2val == -1) {
                        C2val = val;
                        nrC++;
                    }
                    if (state == cpstateTypes.cpC3 && C3val == -1) {
                        C3val = val;
                        nrC++;
                    }
                }
            }
        }


        /// <summary>
        /// Builds per-day C-state averages and P-state histograms from decoded samples and writes
        /// them, with a header and appended S-state events, to the file named by SCPStatesFileName.
        /// ComputeSummaries must run before SaveSummaries, which only reads the lists filled there.
        /// </summary>
        public class CPStateSummary {
            /// <summary>
            /// All C-type records, including the C0 records derived from C1 + C2 + C3.
            /// </summary>
            internal List<CStateData> CData;
            /// <summary>
            /// One histogram node per day and instance for P-state readings.
            /// </summary>
            internal List<PStateHistNode> PData;

            /// <summary>
            /// Distinct instance names, sorted at the end of ComputeSummaries.
            /// </summary>
            internal List<string> C_InstanceNames;
            /// <summary>
            /// Distinct P-state values across every instance and day. SaveSummaries uses this list
            /// as the column set, so every histogram row has the same columns.
            /// </summary>
            internal List<double> P_States;
            internal List<string> P_InstanceNames;

            /// <summary>
            /// Number of histogram columns in the CStateAverages header. It must equal the bucket
            /// count in CStateData, or header and rows would differ in width.
            /// </summary>
            internal int CHistSz;
            public CPStateSummary() {
                CData = new List<CStateData>();
                PData = new List<PStateHistNode>();
                C_InstanceNames = new List<string>();
                P_States = new List<double>();
                P_InstanceNames = new List<string>();
                CHistSz = 10; // set the number of buckets for idle time to 10. Logic takes care of rest.
            }
            /// <summary>
            /// Walks every raw file's samples in order. Each sample time is the file start plus the
            /// sample's offset in seconds, and its calendar date is the grouping key. Busy, Idle,
            /// C1, C2 and C3 readings go into CData; C1 to C3 readings also pass through S123 to
            /// derive a C0 reading per instance; P readings go into PData. All lists are sorted at
            /// the end so SaveSummaries can write them in order.
            /// </summary>
            internal void ComputeSummaries(List<filesamples_t> filesamples) {
                // One accumulator serves the whole walk. It only ever holds readings of a single
                // timestamp, as AddCSample enforces.
                c1c2c3samples S123 = new c1c2c3samples();
                S123.Clear();
                int nfiles = filesamples.Count;
                for (int fidx = 0; fidx < nfiles; fidx++) {
                    // Summary files carry no samples, so they contribute nothing here.
                    if (filesamples[fidx].file_is_summary) continue;
                    for (int sidx = 0; sidx < filesamples[fidx].samples.Count; sidx++) {
                        Sample S = filesamples[fidx].samples[sidx];
                        // Example: a file starting at 23:59:50 with a sample at offset 20 s gives
                        // 00:00:10 of the next day, so that sample is grouped under the next date.
                        DateTime SampleDateTime = filesamples[fidx].starttime;
                        SampleDateTime = SampleDateTime.AddSeconds(S.timestamp);
                        DateTime SummaryDateTime = SampleDateTime.Date;
                        // Samples without C/P readings have a null list and are passed over.
                        for (int cidx = 0; S.cpstates_ctrvals != null && cidx < S.cpstates_ctrvals.Count; cidx++) {
                            CStateData newC;
                            PStateHistNode newP;
                            cpstate_ctrSample cpCtr = S.cpstates_ctrvals[cidx];
                            // Only these five types become CStateData records. cpP is handled in
                            // the else branch, and other types are ignored.
                            if (cpCtr.cpType == cpstateTypes.cpBusy || cpCtr.cpType == cpstateTypes.cpIdle || cpCtr.cpType == cpstateTypes.cpC1 || cpCtr.cpType == cpstateTypes.cpC2 || cpCtr.cpType == cpstateTypes.cpC3) {
                                if (CData == null) CData = new List<CStateData>();
                                // Linear search over all records for the same day, instance and
                                // state; each new combination gets a record of its own.
                                newC = CData.Find(delegate(CStateData csd) { return ((csd.Date == SummaryDateTime) && (csd.InstanceName == cpCtr.cpInstance) && (csd.State == cpCtr.cpType)); });
                                if (newC == null) {
                                    newC = new CStateData(SummaryDateTime, cpCtr.cpInstance, cpCtr.cpType);
                                    CData.Add(newC);
                                }
                                newC.AddSample(cpCtr.val);
                                if (!C_InstanceNames.Contains(cpCtr.cpInstance)) C_InstanceNames.Add(cpCtr.cpInstance);
                                //C1, C2 and C3 will not be seperated out by the system. It comes across as C0. Infact we need to divide
                                //the sample into 3 distinct samples at the C0 level which the Analyzer consumes. So we need to do this
                                //step here.
                                if (cpCtr.cpType == cpstateTypes.cpC1 || cpCtr.cpType == cpstateTypes.cpC2 || cpCtr.cpType == cpstateTypes.cpC3) {
                                    // A return code of 0 from AddCSample means this reading
                                    // belongs to a different timestamp than the ones held.
                                    int rval = S123.AddCSample(SampleDateTime, cpCtr.cpInstance, cpCtr.cpType, cpCtr.val);
                                    // The held readings are discarded and continue moves on to the
                                    // next counter, so the reading that caused the mismatch is not
                                    // stored in S123 either.
                                    if (rval == 0) {
                                        S123.Clear();
                                        continue;
                                    }
                                    // Every held instance has its three readings, so a C0 value is
                                    // emitted for each of them.
                                    if (rval == 2) { //This means that the sample is ready to be emitted.
                                        for (int lidx = 0; lidx < S123.S.Count; lidx++) {
                                            // C0 is what is left of 100 percent: C1 10, C2 20 and
                                            // C3 30 give C0 40.
                                            double C0val = (100 - (S123.S[lidx].C1val + S123.S[lidx].C2val + S123.S[lidx].C3val));
                                            if (CData == null) CData = new List<CStateData>();
                                            CStateData newCb;
                                            // C0 records are keyed by the date of the held
                                            // timestamp, which equals the current sample's date
                                            // because AddCSample accepts only one timestamp.
                                            newCb = CData.Find(delegate(CStateData csd) {
                                                return ((csd.Date == S123.SampleDatetime.Date) && (csd.InstanceName == S123.S[lidx].InstanceName) && (csd.State == cpstateTypes.cpC0));
                                            });
                                            if (newCb == null) {
                                                newCb = new CStateData(S123.SampleDatetime.Date, S123.S[lidx].InstanceName, cpstateTypes.cpC0);
                                                CData.Add(newCb);
                                            }
                                            newCb.AddSample(C0val);
                                            if (!C_InstanceNames.Contains(cpCtr.cpInstance)) C_InstanceNames.Add(cpCtr.cpInstance);
                                        }
                                        // Cleared after emitting, so the next timestamp starts
                                        // empty.
                                        S123.Clear();
                                    }
                                }
                            } else if (cpCtr.cpType == cpstateTypes.cpP) {
                                if (PData == null) PData = new List<PStateHistNode>();
                                // P nodes are keyed by day and instance only; their state is
                                // always cpP.
                                newP = PData.Find(delegate(PStateHistNode psh) { return ((psh.Date == SummaryDateTime) && (psh.InstanceName == cpCtr.cpInstance)); });
                                if (newP == null) {
                                    // The constructor throws unless the type is cpP, which the
                                    // enclosing test guarantees.
                                    newP = new PStateHistNode(SummaryDateTime, cpCtr.cpInstance, cpCtr.cpType);
                                    PData.Add(newP);
                                }
                                // The arguments repeat the node's own date and instance, so the
                                // mismatch checks in AddSample pass.
                                newP.AddSample(SummaryDateTime, cpCtr.cpInstance, cpCtr.val);
                                if (!P_InstanceNames.Contains(cpCtr.cpInstance)) P_InstanceNames.Add(cpCtr.cpInstance);
                                // Values are compared exactly, so each distinct double becomes its
                                // own column in the output.
                                if (!P_States.Contains(cpCtr.val)) P_States.Add(cpCtr.val);
                            }
                        }
                    }
                }
                // Sorting runs only after all files are read, because SaveSummaries writes rows in
                // list order.
                C_InstanceNames.Sort();
                P_InstanceNames.Sort();
                P_States.Sort();
                CData.Sort();
                PData.Sort();
                // Each node's values are sorted ascending. P nodes here come from the cpP
                // constructor, so PNodes is never null.
                for (int ix = 0; ix < PData.Count; ix++) {
                    PData[ix].PNodes.Sort();
                }
            }
            /// <summary>
            /// Writes the summary file in sections: VersionDate; a Header line with serial number,
            /// model, clock speed and the requested interval; CStateAverages rows; PStateHistograms
            /// rows; and the raw contents of sstates.sdt. Any exception while writing is logged and
            /// the file closed. Then, when SaveTdtForUpload is Yes, the file is moved into the
            /// upload directory.
            /// </summary>
            public void SaveSummaries(Interval.dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd) {
                // The path is DirName, a backslash and the configured name, the same form
                // FullPathname builds.
                string sstatesfile = DtConfig.DirName + "\\" + DtConfig.SCPStatesFileName;
                System.IO.StreamWriter f = null;
                try {
                    f = new System.IO.StreamWriter(new System.IO.FileStream(sstatesfile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite), System.Text.Encoding.UTF8);
                    f.WriteLine("[VersionDate]");
                    f.WriteLine("{0}", DtConfig.VersionDate.ToString(AnalyzerStandardDateTimeFormat));
                    f.WriteLine("[Header]");
                    f.WriteLine("{0},{1},{2},{3},{4}", "Num", "Model", "MaxClockSpeed", "IntervalStart", "IntervalEnd");
                    // Interval bounds are printed in AnalyzerStandardDateTimeFormat, so the header
                    // does not depend on the current culture's separators.
                    f.WriteLine("{0},{1},{2},{3},{4}", MySysInfo.SerialNum, MySysInfo.Model, MySysInfo.MaxClockSpeed,
                                RequestedIntervalStart.ToString(AnalyzerStandardDateTimeFormat), RequestedIntervalEnd.ToString(AnalyzerStandardDateTimeFormat));
                    f.WriteLine("[CStateAverages]");
                    // Column header: five fixed columns, then one nrS column per bucket, nrS0 to
                    // nrS9 for ten buckets.
                    f.Write("{0},{1},{2},{3},{4}", "Date", "Instance", "State", "nrSamples", "Average");
                    for (int i = 0; i < CHistSz; i++)
                        f.Write(",{0}{1}", "nrS", i);
                    f.WriteLine("");
                    // Example row: 150 summed over 3 samples prints nrSamples 3 and Average 50,
                    // followed by the ten bucket counts.
                    for (int i = 0; i < CData.Count; i++) {
                        f.Write("{0},{1},{2},{3},{4}", CData[i].Date.ToString("MM/dd/yyyy"), CData[i].InstanceName, CData[i].State,
                                CData[i].nrSamples, CData[i].Sum / CData[i].nrSamples);
                        for (int j = 0; j < CData[i].HistArr.Length; j++)
                            f.Write(",{0}", CData[i].HistArr[j]);
                        f.WriteLine("");
                    }

                    // Thirty columns is the limit for writing every distinct P-state value; more
                    // values switch to the condensed layout in the else branch.
                    int n_PSTATE_SUPPORTED = 30;
                    // Convert.ToInt32 throws FormatException for empty or non-numeric text. That
                    // exception lands in the outer catch, which logs it, leaving the file with
                    // only the sections already written.
                    int nfreq = System.Convert.ToInt32(MySysInfo.MaxClockSpeed);
                    // Full layout: the header lists every value twice as "value,value", and each
                    // row lists "value,count" pairs in the same order, so header and rows line up
                    // column for column.
                    if (P_States.Count <= n_PSTATE_SUPPORTED) {
                        f.WriteLine("[PStateHistograms]");
                        f.Write("{0},{1},{2}", "Date", "Instance", "State");
                        for (int i = 0; i < P_States.Count; i++)
                            f.Write(",{0},{1}", P_States[i], P_States[i]);
                        f.WriteLine("");

                        for (int i = 0; i < PData.Count; i++) {
                            f.Write("{0},{1},{2}", PData[i].Date.ToString("MM/dd/yyyy"), PData[i].InstanceName, PData[i].State);
                            for (int j = 0; j < P_States.Count; j++) {
                                // Count and value come from the node for this day and instance;
                                // values absent from it come back as 0.
                                double t = PData[i].getNrSamples(P_States[j]);
                                double pval = PData[i].getPStateVal(P_States[j]);
                                if ((pval != 0) && (pval != P_States[j])) {
                                    globalData.addmsg("Warning: P_STATE value mismatch ignoring");
                                    t = 0;
                                }
                                // A missing value forces the count to 0, giving a "value,0" pair,
                                // so every row still has one pair per column.
                                if (pval == 0) t = 0;
                                f.Write(",{0},{1}", P_States[j], t);
                            }
                            f.WriteLine("");
                        }
                    } else {
                        // Condensed layout. minpval is the lowest value, and maxpval the lower of
                        // the rated clock speed and the highest value. Values strictly between
                        // them are grouped so that about 27 columns remain between the two ends,
                        // and values above maxpval fold into one last column.
                        double curval, minpval, maxpval;
                        int nbelow = 0;
                        int scaling = 1;

                        // P_States is sorted, so index 0 is the lowest reading and the last index
                        // the highest. At least 31 values exist in this branch.
                        minpval = P_States[0];
                        maxpval = nfreq;
                        // Clamps the upper end to the highest reading seen, so maxpval is never
                        // above it.
                        if (maxpval > P_States[P_States.Count - 1]) maxpval = P_States[P_States.Count - 1];

                        //first see how many p_state are below maxpval
                        for (int j = 0; j < P_States.Count; j++) {
                            // Counts values strictly between the two ends; the ends themselves
                            // always get their own columns.
                            if ((P_States[j] > minpval) && (P_States[j] < maxpval)) nbelow++;
                        }
                        // Scaling is the group size. With 58 values in between, 58 / 27 gives 2 by
                        // integer division, so every second value starts a group; 27 or fewer
                        // leave the scaling at 1.
                        if (nbelow > (n_PSTATE_SUPPORTED - 3)) {
                            scaling = (nbelow / (n_PSTATE_SUPPORTED - 3));
                        }
                        f.WriteLine("[PStateHistograms]");
                        f.Write("{0},{1},{2}", "Date", "Instance", "State");
                        // Header rules: both ends are written; an inner value is written when (i -
                        // 1) is a multiple of the scaling; and the first value above maxpval
                        // writes the highest reading as a single closing column before the loop
                        // stops.
                        for (int i = 0; i < P_States.Count; i++) {
                            if ((P_States[i] == minpval) || (P_States[i] == maxpval))
                                f.Write(",{0},{1}", P_States[i], P_States[i]);
                            else if (P_States[i] < maxpval) {
                                // Example with scaling 2: indexes 1, 3 and 5 start groups, and
                                // indexes 2, 4 and 6 are folded into the group before them.
                                if ((i - 1) % scaling == 0)
                                    f.Write(",{0},{1}", P_States[i], P_States[i]);
                            } else {
                                f.Write(",{0},{1}", P_States[P_States.Count-1], P_States[P_States.Count-1]);
                                break;
                            }
                        }
                        f.WriteLine("");
                        // Rows follow the same grouping. sum holds the counts of the current
                        // group, prevval is the value that started it, and prevpstate is the last
                        // group already written, which keeps a group from being written twice.
                        for (int i = 0; i < PData.Count; i++) {
                            f.Write("{0},{1},{2}", PData[i].Date.ToString("MM/dd/yyyy"), PData[i].InstanceName, PData[i].State);
                            // prevval and prevpstate both start at 0, so the first group start
                            // finds nothing to flush.
                            double sum = 0;
                            double prevval = 0;
                            double prevpstate = 0;
                            for (int j = 0; j < P_States.Count; j++) {
                                double t = PData[i].getNrSamples(P_States[j]);
                                double pval = PData[i].getPStateVal(P_States[j]);
                                if ((pval != 0) && (pval != P_States[j])) {
                                    globalData.addmsg("Warning: P_STATE value mismatch ignoring");
                                    t = 0;
                                }
                                if (pval == 0) t = 0;
                                // The lowest value is always written alone, with its own count.
                                if (P_States[j] == minpval)  //just write the minimum pstate
                                    f.Write(",{0},{1}", P_States[j], t);
                                else if (P_States[j] < maxpval)  //scale the number if lower than maxpval
                                {
                                    // A value that starts a group first flushes the previous group
                                    // if it has not been written yet, then starts a new sum with
                                    // its own count. Example with scaling 2 and counts 4, 5 and 6
                                    // at indexes 1, 2 and 3: index 3 writes the pair (value at
                                    // index 1, 9) and starts a new sum of 6.
                                    if ((j - 1) % scaling == 0) {
                                        if (prevpstate != prevval) {
                                            f.Write(",{0},{1}", prevval, sum);
                                            prevpstate = prevval;
                                        }
                                        sum = t;
                                        prevval = P_States[j];
                                    }
                                    else sum += t;
                                }
                                else if (P_States[j] == maxpval) { // we are almost at the end, so last write the previous state and total, and finally this state
                                    // Reaching maxpval flushes the pending group and then writes
                                    // maxpval with its own count, matching the header's column for
                                    // it.
                                    if (prevpstate != prevval) {
                                        f.Write(",{0},{1}", prevval, sum);
                                        prevpstate = prevval;
                                    }
                                    f.Write(",{0},{1}", P_States[j], t);
                                }
                                else {  // we have gone above maxpval now, so just add the states and let it thru
                                    // Above maxpval every count goes into one trailing group. The
                                    // first such value starts it, since the previous group has
                                    // been written, and later ones add to it while prevval moves
                                    // to the latest value.
                                    if (prevpstate == prevval) {
                                        sum = t;
                                    }
                                    else sum += t;
                                    prevval = P_States[j];
                                }
                            }
                            // Writes the last pending group. For the trailing group this is the
                            // highest value with the summed counts, matching the header's closing
                            // column.
                            if (prevpstate != prevval) {
                                f.Write(",{0},{1}", prevval, sum);
                            }
                            f.WriteLine("");
                        }
                    }
                    // sstates.sdt in the same directory is appended verbatim under the
                    // SStatesEvents header. A missing or unreadable file only logs a warning, and
                    // the header line written just before remains.
                    string sstatesfilesummary = DtConfig.DirName + "\\sstates.sdt";
                    try {
                        f.WriteLine("[SStatesEvents]");
                        System.IO.StreamReader t = System.IO.File.OpenText(sstatesfilesummary);
                        if (t != null) {
                            string currLine = "";
                            while ((currLine = t.ReadLine()) != null) {
                                f.WriteLine(currLine);
                            }
                            t.Close();
                        }
                    } catch (Exception e) {
                        globalData.addmsg("Warning: Exception while appending S-State summary. Src: <" + sstatesfile + ">; Dst:<" + sstatesfilesummary + ">: " + e.Message);
                    }
                    // The finally block closes the writer again. A second Close on a StreamWriter
                    // has no effect, so that call only matters when an exception skipped this one.
                    f.Close();
                } catch (Exception e) {
                    globalData.addmsg("Warning: Exception writing S, C, P States Summary to file: <" + sstatesfile + ">. Exception: <" + e.Message + ">.");
                } finally {
                    if (f != null) {
                        try {
                            f.Close();
                        } catch (Exception e) {
                            globalData.addmsg("Warning: Exception in closing S, C, P States Summary file: <" + sstatesfile + ">. Exception: <" + e.Message + ">.");
                        }
                    }
                }
                // The move runs whenever the flag is set, even if writing failed above. File.Move
                // throws when the target name already exists in the upload directory, and that is
                // logged like any other failure.
                if (DtConfig.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
                    try {
                        // DirectoryInfo.Create also makes any missing parent directories.
                        DirectoryInfo d1 = new DirectoryInfo(DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR);
                        if (!d1.Exists) d1.Create();
                        System.IO.File.Move(sstatesfile, DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + DtConfig.SCPStatesFileName);
                    } catch (Exception e) {
                        globalData.addmsg("Warning: Exception copying S, C, P States Summary file: <" + sstatesfile + "> to file: <" + DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + DtConfig.SCPStatesFileName + ">. Exception: <" + e.Message + ">.");
                    }
                }
            }
        }

        /// <summary>
        /// Orders file entries by start time. IntervalHelper sorts with it after summary entries
        /// have been appended to the end of the list.
        /// </summary>
        internal class mycomparer1 : IComparer<filesamples_t> {
            public int Compare(filesamples_t d1, filesamples_t d2) {
                return d1.starttime.CompareTo(d2.starttime);
            }
        }

        /// <summary>
        /// Run-wide statistics; rates are bytes per second and times are seconds, as the field
        /// notes say. save and restore use the same fixed order and widths, 13 doubles and 2 Int32
        /// values for 112 bytes in all, so any change to one must be mirrored in the other.
        /// </summary>
        internal struct statistics_t {
            internal double DeliveredNetBandwidth;  //bytes/sec
            internal double DeliveredDiskBandwidth; //bytes/sec
            internal int NetBandwidthConfidence;    //number of times seen
            internal int DiskBandwidthConfidence;   //number of times seen
            internal double MaxNetBandwidth;        //bytes/sec
            internal double MaxDiskBandwidth;       //bytes/sec
            internal double BusyTime;               //seconds
            internal double IdleTime;               //seconds
            internal double BusyNet;                //seconds
            internal double BusyDisk;               //seconds
            internal double BusyProc;               //seconds
            internal double BackgroundLoad;         //fraction of machine doing background-s
            internal double MaxProcIORate;          //bytes/second
            internal double RealTime;               //seconds (different from EndTime-StartTime due to missing samples)
            internal double ProcessorIdleTime;      //seconds
            /// <summary>
            /// The order of these writes defines the binary layout that restore reads back.
            /// </summary>
            internal void save(BinaryWriter bw) {
                bw.Write(DeliveredNetBandwidth);
                bw.Write(DeliveredDiskBandwidth);
                bw.Write(NetBandwidthConfidence);
                bw.Write(DiskBandwidthConfidence);
                bw.Write(MaxNetBandwidth);
                bw.Write(MaxDiskBandwidth);
                bw.Write(BusyTime);
                bw.Write(IdleTime);
                bw.Write(BusyNet);
                bw.Write(BusyDisk);
                bw.Write(BusyProc);
                bw.Write(BackgroundLoad);
                bw.Write(MaxProcIORate);
                bw.Write(RealTime);
                bw.Write(ProcessorIdleTime);
            }
            internal void restore(BinaryReader br) {
                DeliveredNetBandwidth = br.ReadDouble();
                DeliveredDiskBandwidth = br.ReadDouble();
                NetBandwidthConfidence = br.ReadInt32();
                DiskBandwidthConfidence = br.ReadInt32();
                MaxNetBandwidth = br.ReadDouble();
                MaxDiskBandwidth = br.ReadDouble();
                BusyTime = br.ReadDouble();
                IdleTime = br.ReadDouble();
                BusyNet = br.ReadDouble();
                BusyDisk = br.ReadDouble();
                BusyProc = br.ReadDouble();
                BackgroundLoad = br.ReadDouble();
                MaxProcIORate = br.ReadDouble();
                RealTime = br.ReadDouble();
                ProcessorIdleTime = br.ReadDouble();
            }
            /// <summary>
            /// Keeps the delivered bandwidth with the higher confidence; on a tie the higher
            /// bandwidth wins. Example: held (3, 5e6) is replaced by offered (3, 6e6) but kept
            /// against offered (2, 9e6). The maximum is merged independently of confidence.
            /// </summary>
            internal void MergeNet(double newnetbw, int newnetconf, double newmax) {
                if ((newnetconf > NetBandwidthConfidence) || ((newnetconf == NetBandwidthConfidence) && (newnetbw > DeliveredNetBandwidth))) {
                    NetBandwidthConfidence = newnetconf;
                    DeliveredNetBandwidth = newnetbw;
                }
                MaxNetBandwidth = Math.Max(MaxNetBandwidth, newmax);
            }
            /// <summary>
            /// Same rule as MergeNet, applied to the disk fields.
            /// </summary>
            internal void MergeDisk(double newdiskbw, int newdiskconf, double newmax) {
                if ((newdiskconf > DiskBandwidthConfidence) || ((newdiskconf == DiskBandwidthConfidence) && (newdiskbw > DeliveredDiskBandwidth))) {
                    DiskBandwidthConfidence = newdiskconf;
                    DeliveredDiskBandwidth = newdiskbw;
                }
                MaxDiskBandwidth = Math.Max(MaxDiskBandwidth, newmax);
            }
            /// <summary>
            /// Real time is additive across files.
            /// </summary>
            internal void MergeRealTime(double newtime) {
                RealTime += newtime;
            }
            internal void MergeProcessorIdleTime(double newtime) {
                ProcessorIdleTime += newtime;
            }
            /// <summary>
            /// Busy and idle durations are additive. IntervalHelper passes the net, disk and
            /// processor busy parts in that order.
            /// </summary>
            internal void MergeSampleTimes(double newbusy, double newidle, double newbusynet, double newbusydisk, double newbusyproc) {
                BusyTime += newbusy;
                IdleTime += newidle;
                BusyNet += newbusynet;
                BusyDisk += newbusydisk;
                BusyProc += newbusyproc;
            }
            /// <summary>
            /// Background load keeps the larger fraction; IntervalHelper then caps it at 1.
            /// </summary>
            internal void MergeLoad(double newbgload) {
                BackgroundLoad = Math.Max(BackgroundLoad, newbgload);
            }
            /// <summary>
            /// Keeps the highest per-process IO rate seen.
            /// </summary>
            internal void MergeIORate(double newiorate) {
                MaxProcIORate = Math.Max(MaxProcIORate, newiorate);
            }
            /// <summary>
            /// Merges a complete set, as read from a summary file, using each field's own rule:
            /// confidence-based for bandwidths, sums for times, maxima for load and IO rate.
            /// </summary>
            internal void Merge(statistics_t newstats) {
                MergeNet(newstats.DeliveredNetBandwidth, newstats.NetBandwidthConfidence, newstats.MaxNetBandwidth);
                MergeDisk(newstats.DeliveredDiskBandwidth, newstats.DiskBandwidthConfidence, newstats.MaxDiskBandwidth);
                MergeRealTime(newstats.RealTime);
                MergeSampleTimes(newstats.BusyTime, newstats.IdleTime, newstats.BusyNet, newstats.BusyDisk, newstats.BusyProc);
                MergeLoad(newstats.BackgroundLoad);
                MergeIORate(newstats.MaxProcIORate);
                MergeProcessorIdleTime(newstats.ProcessorIdleTime);
            }
        }

        /// <summary>
        /// Declaration order matters: CStateData and PStateHistNode sort by it, SaveSummaries
        /// prints the member names, and cpBusy, the first member, is the default for unassigned
        /// fields.
        /// </summary>
        public enum cpstateTypes {
            cpBusy,
            cpIdle,
            cpC0,
            cpC1,
            cpC2,
            cpC3,
            cpP,
            cpUnknown
        };

        /// <summary>
        /// Classification used by create_wifiCtr_Samples. wifiUnknown is assigned first and kept
        /// when no subpath matches.
        /// </summary>
        public enum wifiSampleTypes {
            wifiState,
            wifiError,
            wifiConnBssid,
            wifiConnInterfaceGuid,
            wifiConnInterfaceCard,
            wifiConnLinkSpeed,
            wifiConnLevel,
            wifiConnSecurity,
            wifiConnCypher,
            wifiConnAuthentication,
            wifiConnProfile,
            wifiApBssid,
            wifiApFrequency,
            wifiApLevel,
            wifiUnknown
        };

        //-Collect energy/power data and support FGroup report
        internal struct cpstate_ctrSample {
            /// <summary>
            /// One C- or P-state reading. idx is the counter's position in the file's counter path
            /// table, cpInstance is the text between the parentheses of the counter path, and val
            /// is the reading.
            /// </summary>
            internal int idx;
            internal cpstateTypes cpType;
            internal string cpInstance;
            internal double val;
        }
        /// <summary>
        /// One wifi counter reading. wifiString is set only for string samples; val holds the state
        /// code, the integer value or the truncated double.
        /// </summary>
        public struct wifi_ctrSample {
            internal int idx;
            internal wifiSampleTypes wifiType;
            internal string wifiString;
            internal int val;
        }
        /// <summary>
        /// A counter reading that is not one of the three fixed counters; idx indexes
        /// filesamples_t.ctrpaths.
        /// </summary>
        internal struct ctrSample {
            internal int idx;
            internal double dval;
        }
        /// <summary>
        /// Per-process figures for one sample: IO and page-fault counts, processor time, and each
        /// of them divided by the time since the process's previous sample.
        /// </summary>
        internal struct procSample {
            /// <summary>
            /// Index into Interval._Processes after aggregation and translation; MarkProcSamples
            /// uses it to update that process.
            /// </summary>
            internal int procidx;
            internal UInt64 IORead;
            internal UInt64 IOWrite;
            internal UInt64 IOOther;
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
        /// One decoded sample. timestamp is in seconds from the file start, and each optional list
        /// stays null when the sample has no entries of that kind.
        /// </summary>
        internal class Sample {
            internal double timestamp;
            /// <summary>
            /// Always three entries, indexed by ctrNet 0, ctrDisk 1 and ctrProc 2; a counter absent
            /// from the sample leaves 0.
            /// </summary>
            internal double[] ctrvals;
            internal List<ctrSample> other_ctrvals;
            internal List<procSample> procs;
            internal List<cpstate_ctrSample> cpstates_ctrvals;
            internal List<wifi_ctrSample> wifi_ctrvals;
        }

        /// <summary>
        /// One input file: either a raw sample file with decoded samples, or a summary file with an
        /// empty sample list and file_is_summary set.
        /// </summary>
        public struct filesamples_t {
            public string path;
            public bool file_is_summary;
            /// <summary>
            /// Empty for summary files. SampleIterator skips any file with fewer samples than the
            /// window size, which includes these.
            /// </summary>
            internal List<Sample> samples;
            public UInt64 pcFrequency;
            public DateTime starttime;
            public DateTime endtime;
            public string[] ctrpaths;
            public string[] samplestrings;
            public TimeSpan duration;
        }

        /// <summary>
        /// Per-counter working state shared between passes. divisor and confidence come from
        /// ComputeRateCounters or the caller; val is the current reading; busy and nbusy collect
        /// the time credited to the counter; ratio is used by ComputeNewTimes; cutoff is the busy
        /// threshold on pct.
        /// </summary>
        internal struct CtrData {
            internal int ctr;
            internal double maxval;
            internal double divisor;
            internal int confidence;
            internal double val;
            internal double busy;
            internal int nbusy;
            internal double ratio;
            internal double cutoff;
            /// <summary>
            /// Fraction of the counter's delivered rate: val 150 with divisor 200 gives 0.75. A
            /// confidence of 0 means no delivered rate was found, so pct is 0 and the counter can
            /// never mark a sample busy.
            /// </summary>
            internal double pct {
                get {
                    return (confidence > 0) ? val / divisor : 0;
                }
            }
            internal CtrData(int name) {
                ctr = name;
                divisor = 0;
                confidence = 0;
                val = 0;
                busy = 0;
                nbusy = 0;
                ratio = 0;
                // Default busy threshold: a sample counts as busy for this counter at half of its
                // delivered rate.
                cutoff = 0.5;
                maxval = 0;
            }
            /// <summary>
            /// Constructor with a known divisor and confidence.
            /// </summary>
            internal CtrData(int name, double d, int c) {
                ctr = name;
                divisor = d;
                confidence = c;
                val = 0;
                busy = 0;
                nbusy = 0;
                ratio = 0;
                cutoff = 0.5;
                maxval = 0;
            }
            /// <summary>
            /// Constructor used by AppSlowdownPct; it adds the speed ratio and the cutoff.
            /// </summary>
            internal CtrData(int name, double d, int c, double r, double cut) {
                ctr = name;
                divisor = d;
                confidence = c;
                ratio = r;
                val = 0;
                busy = 0;
                nbusy = 0;
                cutoff = cut;
                maxval = 0;
            }
        }
        /// <summary>
        /// Shared 0.5 threshold for the disk and network counters.
        /// </summary>
        const double BusyCutoff = 0.5;

        /// <summary>
        /// Indexes into Sample.ctrvals; IncorporateSampleFile stores the three fixed counters at
        /// these positions.
        /// </summary>
        private const int ctrNet = 0;
        private const int ctrDisk = 1;
        private const int ctrProc = 2;

        /// <summary>
        /// Fixed-size circular window over samples. Its size is odd, so a middle position exists.
        /// firstidx marks the oldest element and the indexer counts from it; curidx is a cursor
        /// measured the same way, which climbs to the middle and stays there while new samples are
        /// pushed.
        /// </summary>
        internal class Window<T> {
            /// <summary>
            /// Backing array. Elements are overwritten in place and never cleared.
            /// </summary>
            private T[] elements;
            /// <summary>
            /// Next slot to write; during prefill it equals the number of filled slots.
            /// </summary>
            private int lastidx;
            private int firstidx;
            private int curidx;
            /// <summary>
            /// Middle position: size 3 gives 1, size 1 gives 0.
            /// </summary>
            private int mididx;
            private int size;
            internal int Size {
                get {
                    return size;
                }
            }
            /// <summary>
            /// item counts from the oldest element. Example: with size 3 and firstidx 2, item 0
            /// maps to slot 2, item 1 to slot 0 and item 2 to slot 1.
            /// </summary>
            internal T this[int item] {
                get {
                    if ((item < 0) || (item >= size)) throw new Exception("Window index out of range");
                    int t = (firstidx + item) % size;
                    return elements[t];
                }
            }
            /// <summary>
            /// Element under the cursor. Before the first Advance the cursor is -1, and the indexer
            /// throws.
            /// </summary>
            internal T CurElem {
                get {
                    return this[curidx];
                }
            }
            internal int Current {
                get {
                    return curidx;
                }
            }
            internal int Middle {
                get {
                    return mididx;
                }
            }
            /// <summary>
            /// Rejects zero, negative and even sizes.
            /// </summary>
            internal Window(int wsize) {
                if ((wsize < 1) || ((wsize & 1) == 0)) throw new Exception("Window size error");
                size = wsize;
                elements = new T[wsize];
                lastidx = 0;
                firstidx = 0;
                curidx = -1;
                mididx = wsize >> 1;
            }
            /// <summary>
            /// Appends during prefill, before any Advance call, in oldest-to-newest order.
            /// </summary>
            internal void Fill(ref T elem) {
                if (lastidx > size) throw new Exception("Window overflow");
                elements[lastidx++] = elem;
            }
            /// <summary>
            /// Pushes a new element over the oldest slot and moves firstidx forward, so the window
            /// slides by one. Example for size 1: lastidx wraps to 0, firstidx stays 0, and the
            /// cursor moves from -1 to 0 on the first call and then stays there.
            /// </summary>
            internal void Advance(ref T elem) {
                // After a full prefill lastidx equals size; wrapping it here makes the first push
                // land in slot 0, which holds the oldest element.
                lastidx %= size;
                elements[lastidx] = elem;
                lastidx++;
                firstidx++;
                firstidx %= size;
                // The cursor stops at the middle, so once the window is sliding the element under
                // it has Middle neighbours on each side.
                if (curidx < mididx) curidx++;
            }
            /// <summary>
            /// Moves only the cursor. isamples uses it at the start and end of a file, when no new
            /// sample is pushed.
            /// </summary>
            internal void Advance() {
                if (curidx >= size) throw new Exception("Window index out of range");
                curidx++;
            }
            /// <summary>
            /// Element contents stay; Fill or Advance overwrite them before they are read again.
            /// </summary>
            internal void Clear() {
                lastidx = 0;
                firstidx = 0;
                curidx = -1;
            }
        }

        /// <summary>
        /// Base class for passes over all samples. isamples walks each file, keeps a Window of
        /// neighbouring samples, and calls AtSample once per sample with that sample under the
        /// cursor. Windows never span files: they are cleared at each file start, and files with
        /// fewer samples than the window size are skipped entirely.
        /// </summary>
        internal abstract class SampleIterator {
            /// <summary>
            /// True only during the first AtSample call of each file.
            /// </summary>
            internal bool newFile;
            internal DateTime filestart;
            internal Window<welem> window;

            internal abstract void AtSample();

            /// <summary>
            /// The size must be odd; ComputeRateCounters uses 3.
            /// </summary>
            internal SampleIterator(int wsize) {
                window = new Window<welem>(wsize);
            }
            /// <summary>
            /// Size-1 window: each sample is seen on its own.
            /// </summary>
            internal SampleIterator() {
                window = new Window<welem>(1);
            }
            internal void isamples(List<filesamples_t> filesamples) {
                int nfiles = filesamples.Count;
                for (int findex = 0; findex < nfiles; findex++) {
                    window.Clear();
                    newFile = true;
                    filestart = filesamples[findex].starttime;
                    List<Sample> s = filesamples[findex].samples;
                    // A file shorter than the window contributes nothing to any pass.
                    if (s.Count < window.Size) continue;
                    double oldtime = s[0].timestamp;
                    double oldproctime = s[0].timestamp;
                    int i;
                    welem w;
                    // Prefill for wider windows: the first Size samples are loaded, with their
                    // durations, before any AtSample call.
                    if (window.Size > 1) {
                        for (i = 0; i < window.Size; i++) {
                            // ctrDuration is the gap since the previous sample, 0 for the first
                            // sample of a file. procDuration is the gap since the last sample that
                            // carried process entries.
                            w.ctrDuration = s[i].timestamp - oldtime;
                            w.procDuration = s[i].timestamp - oldproctime;
                            w.sample = s[i];
                            window.Fill(ref w);
                            oldtime = s[i].timestamp;
                            if (s[i].procs != null)
                                oldproctime = s[i].timestamp;
                        }
                    }
                    // oldtime restarts at the first sample for the size-1 path; oldproctime is not
                    // reset here.
                    oldtime = s[0].timestamp;
                    if (window.Size == 1) {
                        for (i = 0; i < s.Count; i++) {
                            w.ctrDuration = s[i].timestamp - oldtime;
                            w.procDuration = s[i].timestamp - oldproctime;
                            w.sample = s[i];
                            // Size-1 path: push, process, then move the time markers, so each
                            // sample's durations refer to the sample before it.
                            window.Advance(ref w);
                            AtSample();
                            oldtime = s[i].timestamp;
                            if (s[i].procs != null)
                                oldproctime = s[i].timestamp;
                            newFile = false;
                        }
                    } else {
                        // Worked example with size 3, Middle 1 and five samples s0 to s4. Steps i
                        // 0 and 1 only move the cursor onto s0 and s1. Step i 2 pushes s3, and the
                        // cursor, held at 1, now shows s2. Step i 3 pushes s4 and shows s3. At
                        // step i 4, since 4 ≥ 5 − 1, the cursor moves to 2 and shows s4.
                        for (i = 0; i < s.Count; i++) {
                            // In a window larger than one, only the cursor moves for the first
                            // Middle + 1 and the last Middle samples of a file, as the window was
                            // pre-filled with the first Size samples; otherwise the sample Middle
                            // ahead is pushed. Every sample becomes CurElem exactly once.
                            if ((i <= window.Middle) || (i >= s.Count - window.Middle)) {
                                window.Advance();
                                // On cursor-only steps oldtime is kept at the newest sample in the
                                // window, so the next pushed sample's duration is measured from
                                // it.
                                oldtime = window[window.Size - 1].sample.timestamp;
                            } else {
                                // Pushed samples run Middle positions ahead of the current one, so
                                // their durations are measured against the previously pushed
                                // sample.
                                w.ctrDuration = s[i + window.Middle].timestamp - oldtime;
                                w.procDuration = s[i + window.Middle].timestamp - oldproctime;
                                oldtime = s[i + window.Middle].timestamp;
                                if (s[i + window.Middle].procs != null)
                                    oldproctime = s[i + window.Middle].timestamp;
                                w.sample = s[i + window.Middle];
                                window.Advance(ref w);
                            }
                            // Every position gets exactly one AtSample call, including the first
                            // and last Middle samples, which have fewer neighbours on one side.
                            AtSample();
                            newFile = false;
                        }
                    }
                }
            }
            /// <summary>
            /// Window element: the sample plus the two gaps computed for it when it was loaded.
            /// </summary>
            internal struct welem {
                internal Sample sample;
                internal double ctrDuration;
                internal double procDuration;
            }
        }

        /// <summary>
        /// Size-1 pass over process entries. It totals read plus write bytes and the time covered
        /// by samples that carry process entries, and tracks the highest per-process rate within
        /// one sample.
        /// </summary>
        private class ComputeProcIO : SampleIterator {
            private UInt64 _IObytes;
            private double duration;
            private double IOmaxrate;
            private int ctrdisk;
            private int ctrnet;
            /// <summary>
            /// Average over all files. With no process samples the duration is 0, and the division
            /// yields infinity or NaN.
            /// </summary>
            internal double AveIORate {
                get {
                    return _IObytes / duration;
                }
            }
            /// <summary>
            /// IntervalHelper merges this into the statistics as MaxProcIORate, which
            /// MarkProcSamples then uses as the reference for IO busy.
            /// </summary>
            internal double MaxIORate {
                get {
                    return IOmaxrate;
                }
            }
            internal ComputeProcIO(int ctrd, int ctrn) {
                ctrdisk = ctrd;
                ctrnet = ctrn;
            }
            /// <summary>
            /// Example: a process with 3,000,000 bytes read and written over a 2 s gap gives a rate
            /// of 1,500,000 bytes per second.
            /// </summary>
            internal override void AtSample() {
                Sample s = window.CurElem.sample;
                if (window.CurElem.sample.procs != null) {
                    duration += window.CurElem.procDuration;
                    for (int i = 0; i < s.procs.Count; i++) {
                        UInt64 IObytes = s.procs[i].IORead + s.procs[i].IOWrite;
                        _IObytes += IObytes;
                        // Zero gaps, as for the first sample of a file, add bytes but no rate.
                        if (window.CurElem.procDuration > 0)
                            IOmaxrate = Math.Max(IOmaxrate, IObytes / window.CurElem.procDuration);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every process entry in every sample as busy or idle and adds the results to the
        /// SampleProcess objects in Interval._Processes. An entry is busy when its IO rate is at
        /// least 30 percent of the run's maximum rate, or when its processor time is at least 30
        /// percent of one core's share of the sample.
        /// </summary>
        private class MarkProcSamples : SampleIterator {
            private double MaxIORate;
            private const double IObusyThreshold = 0.3;
            private const double SingleProcBusyThreshold = 0.3;
            private List<SampleProcess> _procs;
            private double procBusyThreshold;
            private int _nprocessors;

            internal MarkProcSamples(double rate, List<SampleProcess> procs, int ncores) {
                MaxIORate = rate;
                _procs = procs;
                _nprocessors = ncores;
                // The processor threshold is divided by the core count. Example: 4 cores give
                // 0.075; a 2 s sample offers 8 s of processor time, so 0.8 s used is 0.1 and
                // counts as busy.
                procBusyThreshold = IObusyThreshold / _nprocessors;
            }
            internal override void AtSample() {
                Sample s = window.CurElem.sample;
                if (window.CurElem.sample.procs != null) {
                    for (int i = 0; i < s.procs.Count; i++) {
                        double duration = window.CurElem.procDuration;
                        // Zero-length samples, such as the first of a file, are skipped, so they
                        // count as neither busy nor idle.
                        if (duration <= 0) continue;
                        // procidx was translated to a _Processes index during decoding, so it
                        // indexes _procs directly.
                        int procid = s.procs[i].procidx;
                        UInt64 IObytes = s.procs[i].IORead + s.procs[i].IOWrite;
                        double proctime = s.procs[i].ProcKernel + s.procs[i].ProcUser;
                        double iorate = IObytes / duration;
                        double possibletime = duration * _nprocessors;
                        double iofrac = iorate / MaxIORate;
                        double proctimefrac = proctime / possibletime;
                        if ((iofrac >= IObusyThreshold) || (proctimefrac >= procBusyThreshold)) {
                            _procs[procid].Nbusy += 1;
                            _procs[procid].Busytime += duration;
                        } else
                            _procs[procid].Nidle += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Finds, for each counter, a delivered rate and how confidently it was seen, in three
        /// passes over the same samples. Pass one records each counter's maximum and the total real
        /// time. Pass two builds a 20-bucket histogram of values relative to that maximum and picks
        /// the highest bucket, bucket 6 or above, that holds two or more samples. Pass three slides
        /// the window over the samples; where a window's peak reaches that bucket, it counts the
        /// neighbours within 90 percent of the peak, and the longest such run sets confidence while
        /// its peak sets divisor.
        /// </summary>
        private class ComputeRateCounters : SampleIterator {

            /// <summary>
            /// Per-counter histogram and the bounds of the chosen bucket.
            /// </summary>
            private struct ctrdata {
                internal int[] histogram;
                internal int maxbucket;
                internal double bottom;
                internal double top;
            }
            /// <summary>
            /// The caller's array. CtrData is a struct, so results are written into the array slots
            /// themselves, and the caller reads them after docompute.
            /// </summary>
            private CtrData[] _ctrs;
            /// <summary>
            /// 20 buckets, each 5 percent of the maximum.
            /// </summary>
            private const int nbuckets = 20;
            /// <summary>
            /// Buckets below 6, under 30 percent of the maximum, are never chosen.
            /// </summary>
            private const int minbucket = 6;
            private ctrdata[] d;
            private double realtime;
            private List<filesamples_t> filesamples;
            /// <summary>
            /// One handler per phase. AtSample dispatches on computephase, so each isamples call
            /// runs exactly one phase.
            /// </summary>
            private samplefunc[] samplefuncs;
            private phase computephase;

            private enum phase {
                findmax = 0,
                computehistogram = 1,
                findbest = 2,
                nphases = 3,
            }
            private delegate void samplefunc();

            internal double RealTime {
                get {
                    return realtime;
                }
            }
            internal ComputeRateCounters(List<filesamples_t> fs, CtrData[] ctrs, int wsize)
                : base(wsize) {
                filesamples = fs;
                _ctrs = ctrs;
                int nCtrs = ctrs.Length;
                d = new ctrdata[nCtrs];
                for (int i = 0; i < nCtrs; i++) {
                    d[i].histogram = new int[nbuckets];
                    // Confidence and divisor start at 0, so the first qualifying run in pass three
                    // always replaces them.
                    _ctrs[i].confidence = 0;
                    _ctrs[i].divisor = 0;
                }
                samplefuncs = new samplefunc[(int)phase.nphases];
                samplefuncs[(int)phase.findmax] = new samplefunc(AtSampleMax);
                samplefuncs[(int)phase.computehistogram] = new samplefunc(AtSampleHist);
                samplefuncs[(int)phase.findbest] = new samplefunc(AtSampleBest);
            }
            /// <summary>
            /// Runs the three passes in order; each depends on the previous one's results, so they
            /// cannot be reordered.
            /// </summary>
            internal void docompute() {
                computephase = phase.findmax;
                isamples(filesamples);
                for (int i = 0; i < d.Length; i++) {
                    // A counter that never rose above 0 gets a maximum of 1, keeping the histogram
                    // division finite.
                    if (_ctrs[i].maxval == 0) _ctrs[i].maxval = 1;
                }
                computephase = phase.computehistogram;
                isamples(filesamples);
                for (int i = 0; i < d.Length; i++) {
                    // Searches down from bucket 19. If no bucket from 6 up holds two samples, j
                    // ends at 5 and pass three skips the counter.
                    int j = nbuckets - 1;
                    for (; (j >= minbucket); j--)
                        if (d[i].histogram[j] >= 2)
                            break;
                    d[i].maxbucket = j;
                    // Example with maximum 1000 and bucket 14: bottom 700 and top 750.
                    d[i].bottom = _ctrs[i].maxval / nbuckets * j;
                    d[i].top = _ctrs[i].maxval / nbuckets * (j + 1);
                }
                computephase = phase.findbest;
                isamples(filesamples);
            }
            internal override void AtSample() {
                samplefuncs[(int)computephase]();
            }
            /// <summary>
            /// Pass one: real time is summed here only, once per sample.
            /// </summary>
            private void AtSampleMax() {
                realtime += window.CurElem.ctrDuration;
                for (int i = 0; i < d.Length; i++) {
                    _ctrs[i].maxval = Math.Max(window.CurElem.sample.ctrvals[_ctrs[i].ctr], _ctrs[i].maxval);
                }
            }
            private void AtSampleHist() {
                for (int i = 0; i < d.Length; i++) {
                    double ctrval = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
                    // Example with maximum 1000: 730 gives 14.6, rounded up to 15 and lowered to
                    // bucket 14; 1000 gives 20 and bucket 19; 0 stays in bucket 0.
                    double privbucket = (ctrval / _ctrs[i].maxval) * nbuckets;
                    if (privbucket != 0) privbucket = Math.Ceiling(privbucket) - 1;
                    int bucket = (int)privbucket;
                    d[i].histogram[bucket]++;
                }
            }
            private void AtSampleBest() {
                for (int i = 0; i < d.Length; i++) {
                    // Counters without a chosen bucket keep confidence and divisor at 0.
                    if (d[i].maxbucket < minbucket) continue;
                    int ctr = _ctrs[i].ctr;
                    double max = -1;
                    int maxidx = -1;
                    // Finds the highest value in the window; on ties the earliest position wins.
                    for (int j = 0; j < window.Size; j++) {
                        if (window[j].sample.ctrvals[ctr] > max) {
                            max = window[j].sample.ctrvals[ctr];
                            maxidx = j;
                        }
                    }
                    // Peaks below the chosen bucket are ignored, so low bursts never set the
                    // delivered rate.
                    if (max < d[i].bottom) continue;
                    int n = 1;
                    // Counts the run of neighbours on each side within 90 percent of the peak,
                    // stopping at the first one that falls below. Example: 900, 1000, 850 give a
                    // peak of 1000 and n = 2, since 850 is below 900.
                    for (int j = maxidx - 1; j >= 0; j--) {
                        double c = window[j].sample.ctrvals[ctr];
                        if (c < 0.9 * max) break;
                        n++;
                    }
                    for (int j = maxidx + 1; j < window.Size; j++) {
                        double c = window[j].sample.ctrvals[ctr];
                        if (c < 0.9 * max) break;
                        n++;
                    }
                    // Longer runs win, and equal runs keep the higher peak, the same rule MergeNet
                    // and MergeDisk apply between intervals.
                    if (n > _ctrs[i].confidence) {
                        _ctrs[i].confidence = n;
                        _ctrs[i].divisor = max;
                    } else if (n == _ctrs[i].confidence)
                        if (max > _ctrs[i].divisor)
                            _ctrs[i].divisor = max;
                }
            }
        }

        /// <summary>
        /// Size-1 pass that labels each sample busy or idle and credits busy time to the counter
        /// with the highest pct. A sample is busy when any counter's pct reaches its cutoff; its
        /// gap then goes to the run's busy time and to that counter, otherwise to idle time.
        /// </summary>
        private class ComputeTimes : SampleIterator {
            private CtrData[] _ctrs;
            private double busytime, idletime, realtime;
            private int nbusy, nidle, nsamples;

            internal double BusyTime {
                get {
                    return busytime;
                }
            }
            internal double IdleTime {
                get {
                    return idletime;
                }
            }
            /// <summary>
            /// Resets the busy accumulators in the caller's array, which IntervalHelper reads after
            /// the pass.
            /// </summary>
            internal ComputeTimes(CtrData[] ctrs) {
                _ctrs = ctrs;
                for (int i = 0; i < ctrs.Length; i++) {
                    _ctrs[i].busy = 0;
                    _ctrs[i].nbusy = 0;
                }
                busytime = 0;
                realtime = 0;
                idletime = 0;
                nbusy = 0;
                nidle = 0;
                nsamples = 0;
            }
            /// <summary>
            /// Example with cutoffs 0.5, 0.5 and 0.72: disk 0.6, net 0.2 and processor 0.3 make the
            /// sample busy through disk, so disk receives its duration.
            /// </summary>
            internal override void AtSample() {
                for (int i = 0; i < _ctrs.Length; i++) {
                    _ctrs[i].val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
                }
                realtime += window.CurElem.ctrDuration;
                nsamples++;
                bool busy = false;
                for (int i = 0; i < _ctrs.Length; i++) {
                    // A single counter is enough; the loop keeps checking but cannot turn busy
                    // back off.
                    busy = busy || (_ctrs[i].pct >= _ctrs[i].cutoff);
                }
                if (busy) {
                    busytime += window.CurElem.ctrDuration;
                    nbusy++;
                    double maxpct = 0;
                    int maxidx = -1;
                    for (int i = 0; i < _ctrs.Length; i++)
                        if (_ctrs[i].pct > maxpct) {
                            maxpct = _ctrs[i].pct;
                            maxidx = i;
                        }
                    // A busy sample has a pct at or above a positive cutoff, so some pct exceeds 0
                    // and maxidx is set. IntervalHelper raises a non-positive processor cutoff to
                    // 0.01.
                    _ctrs[maxidx].busy += window.CurElem.ctrDuration;
                    _ctrs[maxidx].nbusy += 1;
                } else {
                    idletime += window.CurElem.ctrDuration;
                    nidle++;
                }
            }
        }

        /// <summary>
        /// Re-times another interval's busy samples as if each counter ran at the speed given by
        /// its ratio, and credits the stretched time to the counter that dominates it.
        /// AppSlowdownPct runs it over the second interval and compares the results with that
        /// interval's own busy times.
        /// </summary>
        private class ComputeNewTimes : SampleIterator {
            private CtrData[] _ctrs;
            private double busytime;
            internal double NewBusy {
                get {
                    return busytime;
                }
            }

            internal ComputeNewTimes(CtrData[] ctrs) {
                _ctrs = ctrs;
                busytime = 0;
            }
            internal override void AtSample() {
                for (int i = 0; i < _ctrs.Length; i++)
                    _ctrs[i].val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
                bool busy = false;
                for (int i = 0; i < _ctrs.Length; i++)
                    busy = busy || (_ctrs[i].pct >= _ctrs[i].cutoff);
                // Idle samples contribute nothing, so only busy time is re-timed.
                if (!busy) return;
                // Zero-length samples are skipped, which also keeps sampbusy above 0 for the
                // division below.
                if (window.CurElem.ctrDuration == 0) return;
                double sampbusy = -1;
                for (int i = 0; i < _ctrs.Length; i++) {
                    // Stretch for one counter: duration × (1 + pct × (ratio − 1)). Example over 2
                    // s: disk pct 0.8 with ratio 1.5 gives 2.8 s, net pct 0.1 with ratio 2 gives
                    // 2.2 s, and processor pct 0.5 with ratio 1 gives 2 s, so the sample counts as
                    // 2.8 s.
                    double newincrement = window.CurElem.ctrDuration * (1 + (_ctrs[i].pct * (_ctrs[i].ratio - 1)));
                    sampbusy = Math.Max(newincrement, sampbusy);
                }
                busytime += sampbusy;
                double maxpct = -1;
                int maxidx = -1;
                for (int i = 0; i < _ctrs.Length; i++) {
                    // Share of the stretched time each counter would take; the counter with the
                    // largest share receives the whole stretched duration.
                    double p = _ctrs[i].pct * _ctrs[i].ratio * (window.CurElem.ctrDuration / sampbusy);
                    if (p > maxpct) {
                        maxpct = p;
                        maxidx = i;
                    }
                }
                _ctrs[maxidx].busy += sampbusy;
                _ctrs[maxidx].nbusy++;
            }
        }

        /// <summary>
        /// Comparer for SampleProcess arrays. ByInvocations and ByName sort ascending; ByIO,
        /// ByProcessorTime and ByBusyTime swap the operands and sort descending, largest first.
        /// </summary>
        internal class mycomparer : IComparer<SampleProcess> {
            ProcessSortType _sort;
            internal mycomparer(ProcessSortType sort) { _sort = sort; }
            public int Compare(SampleProcess p1, SampleProcess p2) {
                switch (_sort) {
                    case ProcessSortType.ByInvocations:
                        return p1.nInvocations.CompareTo(p2.nInvocations);
                    case ProcessSortType.ByIO:
                        return p2.IOBytes.CompareTo(p1.IOBytes);
                    case ProcessSortType.ByName:
                        // Names compare with the culture-aware String.CompareTo.
                        return p1.MainModule.Name.CompareTo(p2.MainModule.Name);
                    case ProcessSortType.ByProcessorTime:
                        return p2.ProcessorTime.CompareTo(p1.ProcessorTime);
                    case ProcessSortType.ByBusyTime:
                        return p2.Busytime.CompareTo(p1.Busytime);
                    // An unlisted sort type asserts in debug builds and compares everything as
                    // equal.
                    default:
                        Debug.Assert(false);
                        return 0;
                }
            }
        }

        /// <summary>
        /// Orders modules by file name without regard to case. ChangedModules sorts both intervals
        /// with it and uses the same lowercase comparison in its merge walk.
        /// </summary>
        internal class modcomparer : IComparer<SampleModule> {
            public int Compare(SampleModule p1, SampleModule p2) {
                return p1.FileName.ToLowerInvariant().CompareTo(p2.FileName.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Backslashes escape '/' and ':' so they print literally instead of as the culture's date
        /// and time separators. The result is a two-digit month, day, hour, minute and second with
        /// a four-digit year.
        /// </summary>
        public const string AnalyzerStandardDateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
        public const string AnalyzerStandardDateFormat = "MM\\/dd\\/yyyy";
        /// <summary>
        /// Run statistics, merged from summary files during incorporation and from the passes in
        /// IntervalHelper.
        /// </summary>
        private statistics_t _Statistics;
        /// <summary>
        /// Every distinct module across all files, indexed by modidx; SampleModuleInstance entries
        /// record the distinct builds.
        /// </summary>
        private List<SampleModule> _Modules;
        public List<SampleProcess> _Processes;
        /// <summary>
        /// Maps a lowercased module file name to its index in _Modules, so the same module from
        /// different files, in any letter case, maps to one entry.
        /// </summary>
        private Dictionary<string, int> modhash;
        /// <summary>
        /// Maps a main module index to an index in _Processes; processes sharing a main module are
        /// merged into one SampleProcess.
        /// </summary>
        private Dictionary<int, int> prochash;
        /// <summary>
        /// One entry per input file, in the order of filesamples, with path, summary flag and time
        /// range.
        /// </summary>
        private SampleTime[] _SampleIntervals;
        /// <summary>
        /// Receives every raw sample file when plist output is enabled, and writes the per-process
        /// summary.
        /// </summary>
        private ProcessSmryMgr procSmryMgr = new ProcessSmryMgr();
        /// <summary>
        /// Highest core count from any file header; falls back to globalData.ncores when every file
        /// reports 0.
        /// </summary>
        internal int ncores;
        public dtSysInfo MySysInfo;
        /// <summary>
        /// Total decoded samples across raw files, reported in the info message.
        /// </summary>
        private int nsamples;

        /// <summary>
        /// Start of the first and end of the last selected file, passed to the summary writers.
        /// </summary>
        public DateTime intervalstart;
        public DateTime intervalend;
        /// <summary>
        /// Decoded files in the selected range, sorted by start time once summary files are added.
        /// </summary>
        public List<filesamples_t> filesamples;
        /// <summary>
        /// Cache for ChangedModules; null until the first call.
        /// </summary>
        internal List<SampleModule> changedModules;

        //-Collect energy/power data and support FGroup report
        public dtConfigInfo DtConfigInfo = new dtConfigInfo(
                                    dtConfigInfo.SaveDtreeFlag.Yes,
                                    dtConfigInfo.SaveForUploadFlag.Yes,
                                    dtConfigInfo.SaveAsPreviousFlag.No,
                                    dtConfigInfo.SaveDatForUploadFlag.Grant,
                                    dtConfigInfo.RequestPeerReptFlag.Grant,
                                    ""/*FileBaseName*/);
        /// <summary>
        /// C/P-state summary builder, filled and written only when SaveTdtForUpload is Yes.
        /// </summary>
        public CPStateSummary CPSum = new CPStateSummary();
        public WifiSummary wifiSummary = new WifiSummary();
        /// <summary>
        /// Foreground reports. They are read before sample files are decoded, so
        /// aggregate_processes can treat executables listed in them as applications.
        /// </summary>
        private FgndTimeTdtReader.FgndReports fgndReports = new FgndTimeTdtReader.FgndReports();

        //-Analyze data (esrv*.dat) files in a specified directory, without deleting the data
        public Interval(string Directory, DateTime StartTime, DateTime EndTime, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
            // Switches to the invariant culture, so parsing and formatting during the run do not
            // depend on the user's locale; the last line switches back.
            CultureOps.SwitchToInvariantCulture();
            ParticipationController pc = new ParticipationController();
            // Analysis runs only when the machine is enrolled or the opt-in check is turned off.
            // Otherwise the object is left empty, with its list fields null.
            if (pc.IsEnrolled() || !globalData.bOptinCheck) {
                // At this point DtConfigInfo still holds the defaults from its field initializer;
                // the DtConfig argument is copied in later by IntervalMediumHelper.
                if (globalData.Version >= 5.0) {
                    if (!globalData.bAnalyzerTaskSupport)
                        ESRVCollectorSummarize(Directory, DtConfigInfo);
                }
                try {
                    // Aggregation is on for this constructor. Exceptions from the run are logged,
                    // leaving whatever had been filled in before the failure.
                    IntervalMediumHelper(Directory, StartTime, EndTime, true, DtConfig, DtSysInfo);
                } catch (Exception e) {
                    globalData.addmsg("Exception below Interval: " + e.ToString());
                    // Switches back here as well; the final line switches again, which leaves the
                    // local culture in place either way.
                    CultureOps.SwitchToLocalCulture();
                }
            }
            CultureOps.SwitchToLocalCulture();
        }
        //-Same as above, but force aggregation off with the bool false in the second argument
        //  This is intended for use with md/sstates, original power profile data not for systems
        //  but for individual processes
        public Interval(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
            // Same as the first constructor, except that the caller chooses whether child
            // processes are folded into their parents.
            CultureOps.SwitchToInvariantCulture();
            ParticipationController pc = new ParticipationController();
            if (pc.IsEnrolled() || !globalData.bOptinCheck) {
                if (globalData.Version >= 5.0) {
                    if (!globalData.bAnalyzerTaskSupport)
                        ESRVCollectorSummarize(Directory, DtConfigInfo);
                }
                try {
                    IntervalMediumHelper(Directory, StartTime, EndTime, aggregate, DtConfig, DtSysInfo);
                } catch (Exception e) {
                    globalData.addmsg("Exception below Interval: " + e.ToString());
                    CultureOps.SwitchToLocalCulture();
                }
            }
            CultureOps.SwitchToLocalCulture();
        }
        /// <summary>
        /// Copies the caller's config and system info into this object's fields, runs the analysis,
        /// then copies the config back, so the caller sees changes made during the run. The system
        /// info is not copied back.
        /// </summary>
        private void IntervalMediumHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
            this.DtConfigInfo.CopyConfigInfo(DtConfig);
            // MySysInfo is a struct field, so calling CopySysInfo on it updates the field in
            // place.
            this.MySysInfo.CopySysInfo(DtSysInfo);
            IntervalHelper(Directory, StartTime, EndTime, aggregate);
            DtConfig.CopyConfigInfo(this.DtConfigInfo);
        }
        //-Make copies of the data (esrv*.dat) files in one directory into a new one
        //-and analyze them, but do not remove the data files in the given directory. 
        public Interval(string DataDirectory, string TargetDirectory, DateTime StartTime, DateTime EndTime, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
            // Copies the data files into TargetDirectory and analyzes the copies, leaving the
            // source directory untouched.
            CultureOps.SwitchToInvariantCulture();
            ParticipationController pc = new ParticipationController();
            if (pc.IsEnrolled() || !globalData.bOptinCheck) {
                if (globalData.Version >= 5.0) {
                    if (!globalData.bAnalyzerTaskSupport)
                        ESRVCollectorSummarize(DataDirectory, DtConfigInfo);
                }
                // Returns false, and nothing is analyzed, when the target drive lacks room for the
                // files plus a margin.
                if (CopyCollectedData(DataDirectory, TargetDirectory, StartTime, EndTime)) {
                    try {
                        IntervalMediumHelper(TargetDirectory, StartTime, EndTime, true, DtConfig, DtSysInfo);
                    } catch (Exception e) {
                        globalData.addmsg("Exception below Interval: " + e.ToString());
                        CultureOps.SwitchToLocalCulture();
                    }
                    // The copies are deleted whether or not the analysis threw, since the
                    // exception is caught just above.
                    DeleteCollectedData(TargetDirectory);
                }
            }
            CultureOps.SwitchToLocalCulture();
        }
        /// <summary>
        /// These properties return the live lists, not copies.
        /// </summary>
        internal List<SampleModule> Modules {
            get {
                return this._Modules;
            }
        }
        internal List<SampleProcess> Procs {
            get {
                return this._Processes;
            }
        }
        internal statistics_t Statistics {
            get {
                return this._Statistics;
            }
        }
        /// <summary>
        /// Array rebuilt by IntervalHelper; empty when no files matched.
        /// </summary>
        public SampleTime[] SampleIntervals {
            get {
                return this._SampleIntervals;
            }
        }
        public static void ESRVCollectorSummarize(string Directory, dtConfigInfo DTConfigInfo) {
            // We need to PreSummarize only for v5 and above.
            if (globalData.Version >= 5.0) {
                // Processing is only needed if we are going to save the v5 specific files.
                if (DTConfigInfo.SaveV5TdtForUpload == Interval.dtConfigInfo.SaveForUploadFlag.Yes) {
                    Analyzer.CollectorInterface ci = new Analyzer.CollectorInterface();
                    // We need global port and dirs.
                    Analyzer.EsrvRegistryReader regInfo = new Analyzer.EsrvRegistryReader(); ;
                    Analyzer.CollectorStatusObject globalCso = new Analyzer.CollectorStatusObject(regInfo);
                    globalCso.cmdArgs = "--device_control SUMMARIZE --address 127.0.0.1 --port " + regInfo.ExtractPort();
                    if (!ci.RequestESRVCommand(ref globalCso))
                        globalData.addmsg("Warning: Esrv interface requesting summarize failed. Code=" + globalCso.exitCode);
                    Analyzer.CollectorStatusObject userCso = new Analyzer.CollectorStatusObject(regInfo);
                    userCso.ports = ci.GetRegistrySubKeys();
                    foreach (string port in userCso.ports) {
                        userCso.cmdArgs = "--device_control SUMMARIZE --address 127.0.0.1 --port " + port;
                        if (!ci.RequestESRVCommand(ref userCso))
                            globalData.addmsg("Warning: User Esrv interface requesting summarize failed. Code=" + userCso.exitCode);
                    }
                    globalCso.fileTypes = new List<string>();
                    globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_WIFI_FILES);
                    globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_BATT_FILES);
                    globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_THERM_FILES);
                    // We do additional stuff in v6 and above.
                    if (globalData.Version >= 6.0) {
                        globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_DISKTRACE_FILES);
                        globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_DEVICEUSE_FILES);
                        globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_PROCESS_V6_FILES);
                        globalCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_QNR_FILES);
                    }
                    if (!ci.WaitForProcessFiles(Directory, globalCso))
                        globalData.addmsg("Warning: Analyzer Esrv_Svc interface did not find enough files and timed-out.");

                    userCso.fileTypes = new List<string>();
                    userCso.fileTypes.Add(DtScpWifiConfigSetup.FIND_FGND_FILES);
                    if (!ci.WaitForProcessFiles(Directory + DtScpWifiConfigSetup.USERLOGS_DIR, userCso))
                        globalData.addmsg("Warning: Analyzer Esrv_User interface did not find enough files and timed-out.");
                }
            }
        }
        private void IntervalHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate) {
            int i;

            if (StartTime.CompareTo(EndTime) > 0) {
                _SampleIntervals = new SampleTime[0];
                return;
            }
            smgr m_smgr = new smgr();
            smgr.summary_t[] SampFiles = m_smgr.samplefiles(Directory);
            if (SampFiles.Length == 0) {
                _SampleIntervals = new SampleTime[0];
                return;
            }
            SampleTime FileInterval;
            FileInterval = new SampleTime();
            SampleTime RequestedInterval;
            RequestedInterval = new SampleTime();
            FileInterval.SetSampleTime(SampFiles[0].starttime, SampFiles[SampFiles.Length - 1].endtime);
            RequestedInterval.SetSampleTime(StartTime, EndTime);
            if (RequestedInterval.Disjoint(FileInterval)) {
                _SampleIntervals = new SampleTime[0];
                return;
            }
            int start, end;
            if (RequestedInterval.Contains(FileInterval)) {
                start = 0;
                end = SampFiles.Length - 1;
            } else {
                if (RequestedInterval.StartTime.CompareTo(FileInterval.StartTime) > 0) {
                    start = 0;
                    for (; start < SampFiles.Length; start++)
                        if (RequestedInterval.StartTime.CompareTo(SampFiles[start].endtime) < 0)
                            break;
                } else
                    start = 0;
                if (RequestedInterval.EndTime.CompareTo(SampFiles[SampFiles.Length - 1].endtime) < 0) {
                    end = SampFiles.Length - 1;
                    for (; end >= 0; end--)
                        if (RequestedInterval.EndTime.CompareTo(SampFiles[end].starttime) > 0)
                            break;
                } else
                    end = SampFiles.Length - 1;
                Debug.Assert(start < SampFiles.Length);
            }

            int n = end - start + 1;

            if (n <= 0) {
                _SampleIntervals = new SampleTime[0];
                return;
            }

            intervalstart = SampFiles[start].starttime;
            intervalend = SampFiles[end].endtime;

            filesamples = new List<filesamples_t>(n);
            List<smgr> o = new List<smgr>(n);

            modhash = new Dictionary<string, int>(500);
            _Modules = new List<SampleModule>(500);
            prochash = new Dictionary<int, int>(100);
            _Processes = new List<SampleProcess>(100);
            ncores = 0;
            nsamples = 0;

            DtScpWifiConfigSetup SCP = new DtScpWifiConfigSetup(Directory, DtConfigInfo);

            if (globalData.Version >= 6.0) {
                FgndTimeTdtReader t1 = new FgndTimeTdtReader();
                this.fgndReports = t1.ReadFile(DtConfigInfo);
            }


            for (i = start; i <= end; i++) {
                if (!SampFiles[i].is_summary_file) {
                    IncorporateSampleFile(SampFiles[i], aggregate);
                }
            }

            n = filesamples.Count;
            _SampleIntervals = new SampleTime[n];
            for (i = 0; i < n; i++) {
                _SampleIntervals[i].pathname = filesamples[i].path;
                _SampleIntervals[i].file_is_summary = filesamples[i].file_is_summary;
                _SampleIntervals[i].SetSampleTime(filesamples[i].starttime, filesamples[i].endtime);
            }

            for (int j = 0; j < _Processes.Count; j++)
                _Processes[j].ComputeInvocations(this._SampleIntervals);

            for (i = start; i <= end; i++)
                if (SampFiles[i].is_summary_file)
                    IncorporateSummaryFile(SampFiles[i]);

            n = filesamples.Count;
            _SampleIntervals = new SampleTime[n];
            if (n == 0) return;

            mycomparer1 c1 = new mycomparer1();
            filesamples.Sort(c1);

            for (i = 0; i < n; i++) {
                _SampleIntervals[i].pathname = filesamples[i].path;
                _SampleIntervals[i].file_is_summary = filesamples[i].file_is_summary;
                _SampleIntervals[i].SetSampleTime(filesamples[i].starttime, filesamples[i].endtime);
            }

            if (ncores == 0) ncores = Math.Max(ncores, globalData.ncores);
            globalData.ncores = ncores;

            globalData.addmsg("Info: read " + n.ToString() + " files, " + nsamples.ToString() + " samples, " +
                      ncores.ToString() + " cores, Starttime: " + _SampleIntervals[0].StartTime.ToString() +
                      " Endtime: " + _SampleIntervals[n - 1].EndTime.ToString());


            //-Collect energy/power data and support FGroup report
            if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
                CPSum.ComputeSummaries(filesamples);
            }

            CtrData[] ctrdata = new CtrData[2] { new CtrData(1), new CtrData(0) };
            ComputeRateCounters cr = new ComputeRateCounters(filesamples, ctrdata, 3);
            cr.docompute();

            _Statistics.MergeDisk(ctrdata[0].divisor, ctrdata[0].confidence, ctrdata[0].maxval);
            _Statistics.MergeNet(ctrdata[1].divisor, ctrdata[1].confidence, ctrdata[1].maxval);
            _Statistics.MergeRealTime(cr.RealTime);
            ComputeProcIO ci = new ComputeProcIO(1, 0);
            ci.isamples(filesamples);
            _Statistics.MergeIORate(ci.MaxIORate);
            MarkProcSamples cc = new MarkProcSamples(_Statistics.MaxProcIORate, _Processes, ncores);
            cc.isamples(filesamples);
            double ProcessorTime = 0;
            SampleProcess P;
            foreach (SampleProcess v in _Processes) {
                P = v;
                if (P.ProcessType == processType.processSystem) ProcessorTime += P.ProcessorTime;
            }
            foreach (SampleProcess v in _Processes) {
                P = v;
                if ((P.Nidle == 0) && (P.Nbusy == 0)) P.SetProcessType(processType.processIgnore);
            }
            _Statistics.MergeLoad(ProcessorTime / (_Statistics.RealTime * ncores));
            if (_Statistics.BackgroundLoad > 1) _Statistics.BackgroundLoad = 1;
            CtrData[] combinedctrlist = new CtrData[3];
            ctrdata.CopyTo(combinedctrlist, 0);
            combinedctrlist[0].cutoff = BusyCutoff;
            combinedctrlist[1].cutoff = BusyCutoff;
            combinedctrlist[2].ctr = ctrProc;
            combinedctrlist[2].confidence = 3;
            combinedctrlist[2].divisor = 100;
            combinedctrlist[2].cutoff = 0.9 * (1 - _Statistics.BackgroundLoad);
            // We need this check when system is idling or mostly running background
            if (combinedctrlist[2].cutoff <= 0)
                combinedctrlist[2].cutoff = 0.01;
            ComputeTimes csamples = new ComputeTimes(combinedctrlist);
            csamples.isamples(filesamples);
            _Statistics.MergeSampleTimes(csamples.BusyTime, csamples.IdleTime, combinedctrlist[1].busy, combinedctrlist[0].busy, combinedctrlist[2].busy);
            string dirname = m_smgr.directory;
            if (dirname != null) {
                DirectoryInfo DirInfo = new DirectoryInfo(dirname);
                if (DirInfo.Exists) {
                    try {
                        if (dirname == null) { throw new ArgumentNullException(); }
                        //-Print per-process data 
                        //  -For v6 and later, generate plist in the background, not summarized in GUI
                        if (DtConfigInfo.SavePlistForUpload == Interval.dtConfigInfo.SaveForUploadFlag.Yes) {
                            if (globalData.Version >= 5.0) {
                                FgndTimeTdtReader t1 = new FgndTimeTdtReader();
                                this.fgndReports = t1.ReadFile(DtConfigInfo);
                            }
                            procSmryMgr.saveProcessSummary(dirname, MySysInfo, fgndReports, DtConfigInfo);
                        }
                        //-Collect energy/power data and support FGroup report
                        if (DtConfigInfo.SaveTdtForUpload == Interval.dtConfigInfo.SaveForUploadFlag.Yes) {
                            CPSum.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, intervalend);
                        }
                        if (globalData.Version >= 5.0) {
                            if (DtConfigInfo.SaveV5TdtForUpload == Interval.dtConfigInfo.SaveForUploadFlag.Yes) {
                                DateTime actSampleTime = wifiSummary.ComputeSummaries(filesamples, DtConfigInfo);
                                if (actSampleTime > intervalend)
                                    globalData.addmsg("Actual file sample came after interval end" + actSampleTime + ", " + intervalend);
                                wifiSummary.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, actSampleTime);
                            }
                        }
                        if (globalData.Version < 6) {
                            //-Print main dtree report
                            DateTime dtStartTime = DateTime.Now;
                            BuildDtreeReport t = new BuildDtreeReport(DtConfigInfo, MySysInfo,
                                        filesamples, intervalstart, intervalend, _Processes);
                            DateTime dtEndTime = DateTime.Now;
                            //-Write common D-treport into doctab xml file
                            DtreeUserReptWriter t3 = new DtreeUserReptWriter(DtConfigInfo);
                            t3.WriteDtreeUserRept(DtConfigInfo, MySysInfo, dtStartTime, dtEndTime);
                        }
                    } catch (Exception e) {
                        globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
                        globalData.addmsg("   " + e.ToString());
                        if (DtConfigInfo.SaveDatForUpload != dtConfigInfo.SaveDatForUploadFlag.NoGrant) {
                            StreamWriter ftemp = null;
                            try {
                                ftemp = File.CreateText(DtConfigInfo.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\log.txt");
                                foreach (string m9 in globalData.messages)
                                    ftemp.WriteLine(m9);
                                ftemp.Close();
                            } catch (Exception e1) {
                                globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
                                globalData.addmsg("   " + e1.ToString());
                            } finally {
                                if (ftemp != null) {
                                    try {
                                        ftemp.Close();
                                    } catch (Exception e3) {
                                        globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
                                        globalData.addmsg("   " + e3.ToString());
                                    }
                                }
                            }
                            DtConfigInfo.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
                        }
                    }

                } else // unresolved pathname
                    DtConfigInfo.SetAllFileNamesUnknown();
            } else // path not resolvable
                DtConfigInfo.SetAllFileNamesUnknown();
        }
        private double GetFileSizeForOneTypeData(string SourceDirectory, string TargetDirectory, string Extension, bool bCheckTime, DateTime StartTime, DateTime EndTime) {
            double totalFilesSize = 0;
            double TotalMb = 1024 * 1024;
            try {
                string[] fileEntries = System.IO.Directory.GetFiles(SourceDirectory, Extension);
                foreach (string fileName in fileEntries) {
                    try {
                        String NewName = fileName.Substring(SourceDirectory.Length + 1);
                        String SrcFileName = Path.Combine(SourceDirectory, NewName);
                        if (bCheckTime) {
                            DateTime LastWriteTime = File.GetCreationTime(SrcFileName);
                            if (LastWriteTime >= StartTime)
                                totalFilesSize += (new FileInfo(SrcFileName).Length / TotalMb);
                        } else {
                            totalFilesSize += (new FileInfo(SrcFileName).Length / TotalMb);
                        }
                    } catch (Exception e) {
                        globalData.addmsg("Warning: Failed on get file size " + fileName.ToString() + " in GetFileSizeForOneTypeData with msg " + e.Message);
                    }
                }
            } catch (Exception e) {
                globalData.addmsg("Warning: Failed on copy files " + Extension + " in GetFileSizeForOneTypeData with msg " + e.Message);
            }
            return totalFilesSize;
        }
        private double GetDriveFreeSpaceFromPath(string TargetDirectory) {
            double freefree = 0;
            double TotalMb = 1024 * 1024;
            try {
                string strRoot = System.IO.Path.GetPathRoot(TargetDirectory);
                if (strRoot != null) {
                    foreach (System.IO.DriveInfo d in System.IO.DriveInfo.GetDrives()) {
                        if (d.IsReady && string.Equals(d.Name, strRoot, StringComparison.CurrentCultureIgnoreCase)) {
                            freefree = (d.TotalFreeSpace / TotalMb);
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                globalData.addmsg("Warning: Failed on getting drive free space in GetDriveFreeSpaceFromPath with msg " + e.Message);
            }
            return freefree;
        }

        private bool CopyCollectedData(string SourceDirectory, string TargetDirectory, DateTime StartTime, DateTime EndTime) {
            double totalFilesSize = 0;
            totalFilesSize += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
            totalFilesSize += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
            totalFilesSize += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.da5", true, StartTime, EndTime);
            totalFilesSize += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.td5", true, StartTime, EndTime);
            totalFilesSize += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "sstates.sdt", false, StartTime, EndTime);

            double drivefreespacesize = 0;
            drivefreespacesize = GetDriveFreeSpaceFromPath(TargetDirectory);
            double Extraroomsize = 10;
            if (drivefreespacesize < (totalFilesSize + Extraroomsize)) {
                return false;
            }

            CopyOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
            CopyOneTypeData(SourceDirectory, TargetDirectory, "*.da5", true, StartTime, EndTime);
            CopyOneTypeData(SourceDirectory, TargetDirectory, "*.td5", true, StartTime, EndTime);
            CopyOneTypeData(SourceDirectory, TargetDirectory, "sstates.sdt", false, StartTime, EndTime);

            //-Copy superior's performance data
            string SrcSubDirectory = "userlogs";
            string SuperiorDirPath = Path.Combine(SourceDirectory, SrcSubDirectory);
            string TargetSuperiorDirPath = Path.Combine(TargetDirectory, SrcSubDirectory);
            try {
                if (System.IO.Directory.Exists(SuperiorDirPath)) {
                    if (!System.IO.Directory.Exists(TargetSuperiorDirPath)) System.IO.Directory.CreateDirectory(TargetSuperiorDirPath);
                }
                CopyOneTypeData(SuperiorDirPath, TargetSuperiorDirPath, "*.td5", true, StartTime, EndTime);
            } catch (Exception e) {
                globalData.addmsg("Warning: Failed on copy files from UserLogs in CopyCollectedData with msg " + e.Message);
            }
            return true;
        }
        private void CopyOneTypeData(string SourceDirectory, string TargetDirectory, string Extension, bool bCheckTime, DateTime StartTime, DateTime EndTime) {
            try {
                string[] fileEntries = System.IO.Directory.GetFiles(SourceDirectory, Extension);
                foreach (string fileName in fileEntries) {
                    try {
                        String NewName = fileName.Substring(SourceDirectory.Length + 1);
                        String SrcFileName = Path.Combine(SourceDirectory, NewName);
                        if (bCheckTime) {
                            DateTime LastWriteTime = File.GetLastWriteTime(SrcFileName);
                            if (LastWriteTime >= StartTime)
                                File.Copy(SrcFileName, Path.Combine(TargetDirectory, NewName), true);
                        } else {
                            File.Copy(SrcFileName, Path.Combine(TargetDirectory, NewName), true);
                        }
                    } catch (Exception e) {
                        globalData.addmsg("Warning: Failed on copy file " + fileName.ToString() + " in CopyOneTypeData with msg " + e.Message);
                    }
                }
            } catch (Exception e) {
                globalData.addmsg("Warning: Failed on copy files " + Extension + " in CopyOneTypeData with msg " + e.Message);
            }
        }
        private void DeleteCollectedData(string TargetDirectory) {
            DeleteOneTypeData(TargetDirectory, "*.dat");
            DeleteOneTypeData(TargetDirectory, "*.da5");
            DeleteOneTypeData(TargetDirectory, "*.td5");
            DeleteOneTypeData(TargetDirectory, "sstates.sdt");

            //-Superior's performance data
            string SrcSubDirectory = "userlogs";
            string SuperiorDirPath = Path.Combine(TargetDirectory, SrcSubDirectory);
            DeleteOneTypeData(SuperiorDirPath, "*.td5");

            if (globalData.Version <= 5.0) {
                //-Delete UR*/DT* (decoded by GUI). TDT files should be deleted
                DeleteOneTypeData(TargetDirectory, "UR*.xml");
                DeleteOneTypeData(TargetDirectory, "DT*.xml");
            }
            //-Delete per-proc summary
            DeleteOneTypeData(TargetDirectory, "*.TDT");
            DeleteOneTypeData(TargetDirectory, "*.plist");
        }
        private void DeleteOneTypeData(string TargetDirectory, string Extension) {
            try {
                string[] fileEntries = System.IO.Directory.GetFiles(TargetDirectory, Extension);
                foreach (string fileName in fileEntries) {
                    try {
                        String NewName = fileName.Substring(TargetDirectory.Length + 1);
                        File.Delete(Path.Combine(TargetDirectory, NewName));
                    } catch (Exception e) {
                        globalData.addmsg("Warning: Failed on delte file " + fileName.ToString() + " in DeleteOneTypeData with msg " + e.Message);
                    }
                }
            } catch (Exception e) {
                globalData.addmsg("Warning: Failed on delete files " + Extension + " in DeleteOneTypeData with msg " + e.Message);
            }
        }
        private int UploadSamples(List<filesamples_t> filesamples, string uploadDir) {
            DirectoryInfo idirectory = new DirectoryInfo(uploadDir);
            if (!idirectory.Exists) idirectory.Create();
            int nsamples = 0;
            filesamples_t s; // Available samples

            // Get nsamples from the latest file
            int latestfileIndex = filesamples.Count - 1;
            s = filesamples[latestfileIndex];
            nsamples += s.samples.Count;
            string sourcefile = s.path;
            string tfilename = sourcefile.Substring(sourcefile.LastIndexOf("\\"));
            File.Copy(sourcefile, uploadDir + tfilename, true);
            return nsamples;
        }
        private void IncorporateSummaryFile(smgr.summary_t file) {
            Summarize s = new Summarize();
            try {
                s.readfile(file.path);
            } catch (Exception e) {
                globalData.addmsg("Warning: Exception reading " + file.path + ":");
                globalData.addmsg("   " + e.ToString());
                return;
            }

            filesamples_t fs = new filesamples_t();
            fs.file_is_summary = true;
            fs.samples = new List<Sample>();
            fs.pcFrequency = 1;
            fs.starttime = DateTime.FromFileTime((long)s.hdr.starttime);
            fs.endtime = DateTime.FromFileTime((long)s.hdr.endtime);
            fs.ctrpaths = new string[0];
            fs.samplestrings = new string[0];
            fs.duration = fs.endtime.Subtract(fs.starttime);
            fs.path = file.path;
            filesamples.Add(fs);

            ncores = Math.Max(s.hdr.ncores, ncores);

            int[] modtranslate = new int[s.modules.Length];
            for (int i = 0; i < s.modules.Length; i++) {
                SampleModule m = s.modules[i];
                int modidx;
                if (modhash.ContainsKey(m._FileName.ToLowerInvariant())) {
                    // module found in another file, replace module with 'original' copy
                    modidx = modhash[m._FileName.ToLowerInvariant()];
                } else {
                    m.modidx = _Modules.Count;
                    _Modules.Add(m);
                    modidx = m.modidx;
                    modhash[m._FileName.ToLowerInvariant()] = modidx;
                }
                modtranslate[i] = modidx;
                foreach (SampleModuleInstance newinstance in m._Instances) {
                    bool add = true;
                    foreach (SampleModuleInstance oldinstance in this._Modules[modidx]._Instances) {
                        if (oldinstance.Equals(newinstance)) {
                            add = false;
                            break;
                        }
                    }
                    if (add) this._Modules[modidx]._Instances.Add(newinstance);
                }
            }

            for (int i = 0; i < s.procs.Length; i++) {
                SampleProcess oldp = s.procs[i];
                int modidx = modtranslate[oldp.MainModuleIndex];
                oldp.MainModuleIndex = modidx;
                oldp.SetMainModule(this._Modules);
                int procidx;
                if (prochash.ContainsKey(modidx)) {
                    procidx = prochash[modidx];
                    this._Processes[procidx].updateProc(oldp);
                } else {
                    this._Processes.Add(oldp);
                    procidx = this._Processes.Count - 1;
                    prochash[modidx] = procidx;
                }
                this._Processes[procidx].renumberModules(oldp._procmodules,modtranslate);
            }

            this._Statistics.Merge(s.statistics);
        }
        //-Collect energy/power data and support FGroup report
        private void create_cpState_CTRSamples(string ctrpath, int idx, Sample s, double dval) {
            if (ctrpath.Contains("\\Processor(")) {
                cpstate_ctrSample temp = new cpstate_ctrSample();
                temp.idx = idx;
                if (ctrpath.Contains("\\% Processor Time")) temp.cpType = cpstateTypes.cpBusy;
                else if (ctrpath.Contains("\\% Idle Time")) temp.cpType = cpstateTypes.cpIdle;
                else if (ctrpath.Contains("\\% C1 Time")) temp.cpType = cpstateTypes.cpC1;
                else if (ctrpath.Contains("\\% C2 Time")) temp.cpType = cpstateTypes.cpC2;
                else if (ctrpath.Contains("\\% C3 Time")) temp.cpType = cpstateTypes.cpC3;
                else {
                    globalData.addmsg("Warning: Ignoring Unknown C State Counter type.");
                    return;
                }
                int bidx = ctrpath.IndexOf("\\Processor(");
                if (bidx < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                string stemp = ctrpath.Substring(++bidx);
                bidx = stemp.IndexOf("(");
                if (bidx < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                ++bidx;
                int eidx = stemp.IndexOf(")");
                if (eidx < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                temp.cpInstance = stemp.Substring(bidx, eidx - bidx);
                temp.val = dval;
                if (s.cpstates_ctrvals == null)
                    s.cpstates_ctrvals = new List<cpstate_ctrSample>();
                s.cpstates_ctrvals.Add(temp);
            } else if (ctrpath.Contains("\\ProcessorPerformance(") || ctrpath.Contains("\\Processor Information(")) {
                cpstate_ctrSample temp = new cpstate_ctrSample();
                temp.idx = idx;
                if (ctrpath.Contains("\\Processor Frequency") || ctrpath.Contains("\\frequency")) temp.cpType = cpstateTypes.cpP;
                else {
                    globalData.addmsg("Warning: Ignoring Unknown P State Counter type.");
                    return;
                }
                int bidx;
                if (ctrpath.Contains("\\ProcessorPerformance(")) bidx = ctrpath.IndexOf("\\ProcessorPerformance(");
                else if (ctrpath.Contains("\\Processor Information(")) bidx = ctrpath.IndexOf("\\Processor Information(");
                else bidx = -1;
                if (bidx < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                string stemp = ctrpath.Substring(++bidx);
                bidx = stemp.IndexOf("(");
                if (bidx < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                ++bidx;
                int eidx = stemp.IndexOf(")");
                if (eidx < 0) {
                    globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
                    return;
                }
                temp.cpInstance = stemp.Substring(bidx, eidx - bidx);
                //for cpP the instance has a comma. let us replace it with an underscore
                temp.cpInstance = temp.cpInstance.Replace(',', '_');
                temp.val = dval;
                if (s.cpstates_ctrvals == null)
                    s.cpstates_ctrvals = new List<cpstate_ctrSample>();
                s.cpstates_ctrvals.Add(temp);
            }
        }
        private void create_wifiCtr_Samples(smgr s1, string ctrpath, int idx, Sample s, sample_t s_t) {
            string ctrpathLower = ctrpath.ToLower();
            if (ctrpathLower.Contains("wifi")) {
                wifi_ctrSample temp = new wifi_ctrSample();
                temp.idx = idx;
                temp.wifiType = wifiSampleTypes.wifiUnknown;
                if (ctrpathLower.Contains("wifi_state")) temp.wifiType = wifiSampleTypes.wifiState;
                else if (ctrpathLower.Contains("wifi_errorstr")) temp.wifiType = wifiSampleTypes.wifiError;
                else if (ctrpathLower.Contains("ap\\connected")) {
                    if (ctrpathLower.Contains(@"\bssid")) temp.wifiType = wifiSampleTypes.wifiConnBssid;
                    else if (ctrpathLower.Contains(@"\linkspeed")) temp.wifiType = wifiSampleTypes.wifiConnLinkSpeed;
                    else if (ctrpathLower.Contains(@"\level")) temp.wifiType = wifiSampleTypes.wifiConnLevel;
                    else if (ctrpathLower.Contains("\\interfaceguid")) temp.wifiType = wifiSampleTypes.wifiConnInterfaceGuid;
                    else if (ctrpathLower.Contains("\\interfacenamestr")) temp.wifiType = wifiSampleTypes.wifiConnInterfaceCard;
                    else if (ctrpathLower.Contains("\\security")) temp.wifiType = wifiSampleTypes.wifiConnSecurity;
                    else if (ctrpathLower.Contains("\\cypheralgo")) temp.wifiType = wifiSampleTypes.wifiConnCypher;
                    else if (ctrpathLower.Contains("\\authalgo")) temp.wifiType = wifiSampleTypes.wifiConnAuthentication;
                    else if (ctrpathLower.Contains("\\profile")) temp.wifiType = wifiSampleTypes.wifiConnProfile;
                } else if (ctrpathLower.Contains("wifi_ap\\scan")) {
                    if (ctrpathLower.Contains(@"\bssid")) temp.wifiType = wifiSampleTypes.wifiApBssid;
                    else if (ctrpathLower.Contains(@"\frequency")) temp.wifiType = wifiSampleTypes.wifiApFrequency;
                    else if (ctrpathLower.Contains(@"\level")) temp.wifiType = wifiSampleTypes.wifiApLevel;
                } else {
                    globalData.addmsg("Warning: Ignoring Unknown Wifi Counter State type.");
                    return;
                }
                temp.wifiString = null;
                if (s_t.type == sampleTypes.sampleString) temp.wifiString = s1.SampleStrings[s_t.ival];
                if (temp.wifiType == wifiSampleTypes.wifiState) {
                    WifiState t = new WifiState(s1.SampleStrings[s_t.ival].ToLower());
                    temp.val = (int)t.state;
                } else {
                    temp.val = (int)s_t.ival;
                    if ((temp.val == 0) && (s_t.dval != 0)) temp.val = (int)s_t.dval;
                }

                if (s.wifi_ctrvals == null)
                    s.wifi_ctrvals = new List<wifi_ctrSample>();
                s.wifi_ctrvals.Add(temp);
            }
            return;
        }

        private void IncorporateSampleFile(smgr.summary_t file, bool aggregate) {
            smgr s = new smgr();
            try {
                s.readfile(file.path);
            } catch (Exception e) {
                globalData.addmsg("Warning: Exception reading " + file.path + ":");
                globalData.addmsg("   " + e.ToString());
                return;
            }

            filesamples_t fs = new filesamples_t();
            try {
                //-Collect energy/power data and support FGroup report
                //  -Collect all per-minute per-process summary for generating .plist files
                //  -Per-process info saved for our "services/process-summary" reporting service
                if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
                    procSmryMgr.incorporateASampleFile(s);
                }
                fs.file_is_summary = false;
                fs.samples = new List<Sample>((int)s.hdr.nsamples);
                fs.pcFrequency = s.hdr.pcFrequency;
                fs.starttime = DateTime.FromFileTime(s.hdr.starttime);
                fs.endtime = DateTime.FromFileTime(s.hdr.endtime);
                fs.ctrpaths = s.Ctrpaths;
                fs.samplestrings = s.SampleStrings;
                fs.path = file.path;
                ncores = Math.Max(ncores, s.hdr.ncores);

                int[] modtranslate = new int[s.Modules.Length];
                for (int i = 0; i < s.Modules.Length; i++) {
                    modinfo_t m = s.Modules[i];
                    string fileversion = utils.cvtversion(m.version.dwFileVersionMS, m.version.dwFileVersionLS);
                    string productversion = utils.cvtversion(m.version.dwProductVersionMS, m.version.dwProductVersionLS);
                    DateTime filetime = DateTime.FromFileTime(m.filetime);
                    int modidx;
                    //-We should compare file name and module name together without case sensitive.
                    if (modhash.ContainsKey(m.filename.ToLowerInvariant())) {
                        // module found in another file, replace module temp/s with 'original' copy
                        modidx = modhash[m.filename.ToLowerInvariant()];
                    } else {
                        SampleModule thismod = new SampleModule();
                        thismod._Instances = new List<SampleModuleInstance>(5);
                        thismod._FileName = m.filename;
                        thismod._Name = m.modname;
                        thismod._IsExe = thismod._Name.EndsWith(".exe", true, null);
                        thismod.modidx = this._Modules.Count;
                        this._Modules.Add(thismod);
                        modidx = thismod.modidx;
                        modhash[m.filename.ToLowerInvariant()] = modidx;
                    }
                    modtranslate[i] = modidx;
                    bool add = true;
                    foreach (SampleModuleInstance oldinstance in this._Modules[modidx]._Instances) {
                        if (oldinstance.Equals(filetime, m.filesize, fileversion, productversion)) {
                            add = false;
                            break;
                        }
                    }
                    if (add) {
                        SampleModuleInstance newinstance = new SampleModuleInstance();
                        newinstance._FileSize = m.filesize;
                        newinstance._FileTime = filetime;
                        newinstance._FileVersion = fileversion;
                        newinstance._ProductVersion = productversion;
                        newinstance._TimeSeen = fs.starttime;
                        this._Modules[modidx]._Instances.Add(newinstance);
                    }
                }
                int[] translateproc = new int[s.Procs.Length];
                {
                    for (int i = 0; i < s.Procs.Length; i++)
                        translateproc[i] = i;
                }

                aggregate_processes(s, translateproc, aggregate);

                int[] ipidtables = new int[s.Procs.Length];

                for (int i = 0; i < s.Procs.Length; i++) {
                    procinfo_t pr = s.Procs[i];

                    if ((pr.flags & procBits.bitIdleProc) != 0) {
                        _Statistics.MergeProcessorIdleTime((pr.stats[3] + pr.stats[4]) * 0.0000001);
                        continue;
                    }

                    if ((pr.flags & procBits.bitDummyProc) != 0) continue;
                    if (pr.type == processType.processIgnore) continue;
                    int modidx = modtranslate[pr.main_module];
                    int procidx;
                    SampleProcess p;
                    if (prochash.ContainsKey(modidx)) {
                        procidx = prochash[modidx];
                        p = this._Processes[procidx];
                    } else {
                        p = new SampleProcess(this._Modules[modidx]);
                        this._Processes.Add(p);
                        p.SetProcessType(pr.type);
                        p.Algorithm = pr.alg;
                        procidx = this._Processes.Count - 1;
                        prochash[modidx] = procidx;
                    }
                    p.updateStats(ref pr, filesamples.Count);
                    ipidtables[i] = procidx;
                    foreach (pmodinfo_t pm in pr.modules.Values) {
                        this._Processes[procidx].addProcMod(modtranslate[pm.module]);
                    }
                }
                //-pid to main module translation for v6 and later files
                Dictionary<int, int> pidTranslate = new Dictionary<int, int>(s.Procs.Length);
                if (s.hdr.version >= 6) {
                    for (int i = 0; i < s.Procs.Length; i++) {
                        procinfo_t pr = s.Procs[i];
                        pidTranslate[pr.pid] = pr.main_module;
                    }
                }
                Dictionary<int, int> modifiedprocidx = new Dictionary<int, int>();
                int iSamples = 0;
                int szSamples = 0;
                while (iSamples < s.Samples.Length) {
                    Sample m = new Sample();
                    if (s.Samples[iSamples].type != sampleTypes.sampleHdr) {
                        int c = iSamples++;
                        //-Skip until a sample header
                        while ((iSamples < s.Samples.Length) && (s.Samples[iSamples].type != sampleTypes.sampleHdr))
                            iSamples++;
                        int q = iSamples - c;
                        globalData.addmsg("File " + file.path + " sample " + c.ToString() + " not header; skipped " + q.ToString());
                        continue;
                    }
                    Debug.Assert(s.Samples[iSamples].type == sampleTypes.sampleHdr);
                    UInt32 ucount = s.Samples[iSamples].index;
                    UInt64 tstamp = s.Samples[iSamples].ival;
                    m.timestamp = (double)tstamp / (double)fs.pcFrequency;
                    m.ctrvals = new double[3];
                    if (ucount == 0) {
                        int c = iSamples++;
                        while ((iSamples < s.Samples.Length) && (s.Samples[iSamples].type != sampleTypes.sampleHdr))
                            iSamples++;
                        int q = iSamples - c;
                        globalData.addmsg("File " + file.path + " sample " + c.ToString() + " bad count; skipped " + q.ToString());
                        continue;
                    }

                    Debug.Assert(ucount != 0);
                    while (--ucount != 0) {
                        iSamples++;
                        int such = (int)s.Samples[iSamples].index;
                        if (s.hdr.version >= 6) {
                            such = pidTranslate[such];
                        }
                        if ((s.Samples[iSamples].type == sampleTypes.sampleCtr) ||
                            (s.Samples[iSamples].type == sampleTypes.sampleIntCtr) ||
                            (s.Samples[iSamples].type == sampleTypes.sampleString)) {
                            if (such >= fs.ctrpaths.Length) continue;
                            if (fs.ctrpaths[such].Equals("\\Processor(_Total)\\% Processor Time")) {
                                m.ctrvals[ctrProc] = s.Samples[iSamples].dval;
                            } else if (fs.ctrpaths[such].Equals("\\PhysicalDisk(_Total)\\Disk Bytes/sec")) {
                                m.ctrvals[ctrDisk] = s.Samples[iSamples].dval;
                            } else if (fs.ctrpaths[such].Equals("\\Network Interface(*)\\Bytes Total/sec")) {
                                m.ctrvals[ctrNet] = s.Samples[iSamples].dval;
                            } else {
                                if (m.other_ctrvals == null) m.other_ctrvals = new List<ctrSample>();
                                ctrSample cs;
                                cs.idx = such;
                                if (s.Samples[iSamples].type == sampleTypes.sampleIntCtr) cs.dval = s.Samples[iSamples].ival;
                                else cs.dval = s.Samples[iSamples].dval;
                                m.other_ctrvals.Add(cs);
                            }
                            //-Collect energy/power data and support FGroup report
                            // Additional C and P State Samples need to be captured for summaries. This is only a v6 event.
                            if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
                                create_cpState_CTRSamples(fs.ctrpaths[such], such, m, (double)s.Samples[iSamples].dval);
                            }
                            // Additional Wifi Samples need to be captured for summaries. We capture all wifi Counter samples as windows may have different wifi counter names. This is only a v5 event.
                            if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) { // SaveTdtForUploadFlag is V6 and newer. Wifi summary Data is savevd in TDT file. is v5 compatible.
                                create_wifiCtr_Samples(s, fs.ctrpaths[such], such, m, s.Samples[iSamples]);
                            }
                        } else {
                            int procix = such;
                            while (translateproc[procix] != procix) {
                                procix = translateproc[procix];
                            }
                            procix = ipidtables[procix];
                            if (!modifiedprocidx.ContainsKey(such))
                                modifiedprocidx[such] = procix;
                            ulong v6dur = tstamp - s.Procs[such].lasttime;
                            double duration = (double)v6dur / (double)fs.pcFrequency;
                            if (duration == 0) duration = 1;
                            int k = -1;
                            procSample tp = new procSample();
                            if (m.procs == null)
                                m.procs = new List<procSample>(3);
                            for (int j = 0; j < m.procs.Count; j++)
                                if (m.procs[j].procidx == procix) {
                                    k = j;
                                    tp = m.procs[j];
                                    break;
                                }
                            if (k == -1) {
                                tp.procidx = procix;
                            }
                            switch (s.Samples[iSamples].type) {
                                case sampleTypes.sampleProcIORead:
                                    tp.IORead = tp.IORead + s.Samples[iSamples].ival;
                                    tp.IOReadRate = tp.IOReadRate + s.Samples[iSamples].ival / duration;
                                    break;
                                case sampleTypes.sampleProcIOWrite:
                                    tp.IOWrite = tp.IOWrite + s.Samples[iSamples].ival;
                                    tp.IOWriteRate = tp.IOWriteRate + s.Samples[iSamples].ival / duration;
                                    break;
                                case sampleTypes.sampleProcIOOther:
                                    tp.IOOther = tp.IOOther + s.Samples[iSamples].ival;
                                    tp.IOOtherRate = tp.IOOtherRate + s.Samples[iSamples].ival / duration;
                                    break;
                                case sampleTypes.sampleProcKernel:
                                    tp.ProcKernel = tp.ProcKernel + s.Samples[iSamples].ival * 0.0000001;
                                    tp.ProcKernelRate = tp.ProcKernelRate + (s.Samples[iSamples].ival * 0.0000001) / duration;
                                    break;
                                case sampleTypes.sampleProcUser:
                                    tp.ProcUser = tp.ProcUser + s.Samples[iSamples].ival * 0.0000001;
                                    tp.ProcUserRate = tp.ProcUserRate + (s.Samples[iSamples].ival * 0.0000001) / duration;
                                    break;
                                case sampleTypes.sampleProcPF:
                                    tp.ProcPF = tp.ProcPF + s.Samples[iSamples].ival;
                                    tp.ProcPFRate = tp.ProcPFRate + s.Samples[iSamples].ival / duration;
                                    break;
                                case sampleTypes.sampleIntCtrV6:
                                    //-Already done above
                                    break;
                                default:
                                    Debug.Assert(false);
                                    break;
                            }
                            if (k == -1)
                                m.procs.Add(tp);
                            else
                                m.procs[k] = tp;
                        }
                    }
                    foreach (int procix in modifiedprocidx.Keys) {
                        s.Procs[procix].lasttime = tstamp;
                    }
                    modifiedprocidx.Clear();
                    iSamples++;
                    fs.samples.Add(m);
                    szSamples++;
                }
                if (szSamples != (int)file.hdr.nsamples)
                    globalData.addmsg("File " + file.path + " nsamples was " + szSamples.ToString() +
                          " should have been " + file.hdr.nsamples.ToString());
                Debug.Assert(szSamples == (int)file.hdr.nsamples);

                nsamples += szSamples;
                if (szSamples > 0) {
                    DateTime d = fs.starttime;
                    TimeSpan ts = TimeSpan.FromSeconds(fs.samples[szSamples - 1].timestamp);
                    d = d.Add(ts);
                    TimeSpan enddiff = fs.endtime.Subtract(d);
                    //-Don't modify the timestamp if it is a difference of seconds 
                    if (enddiff.TotalSeconds >= 60 || fs.endtime.CompareTo(fs.starttime) < 0) {
                        globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + d.ToString());
                        fs.endtime = d;
                    }
                } else {
                    if (fs.endtime.CompareTo(fs.starttime) < 0) {
                        DateTime d = fs.starttime;
                        globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + d.ToString());
                        fs.endtime = d;
                    }
                }
                fs.duration = fs.endtime.Subtract(fs.starttime);
                filesamples.Add(fs);
            } catch (Exception e) {
                globalData.addmsg("Warning: Exception Incorporating Sample File " + file.path + ":");
                globalData.addmsg("   " + e.ToString());
            }
        }
        private void aggregate_processes(smgr s, int[] proctrans, bool aggregate) {
            int i;

            for (i = 0; i < s.Procs.Length; i++) {
                if ((s.Procs[i].flags & procBits.bitDummyProc) != 0) {
                    s.Procs[i].stop_aggregation = true; //don't aggregate the dummy process
                    s.Procs[i].type = processType.processUnknown;
                    continue;
                }
                if ((s.Procs[i].flags & procBits.bitDummyProc) != 0) continue;

                string modname = s.Modules[s.Procs[i].main_module].modname.ToLowerInvariant();
                if (sysinfo.procTable.ContainsKey(modname)) {
                    procTableEntry pte = sysinfo.procTable[modname];
                    s.Procs[i].type = pte.type;
                    s.Procs[i].stop_aggregation = pte.stop_aggregation;
                    s.Procs[i].alg = processTypeAlgorithm.algorithmTable;
                } else if ((s.Procs[i].flags & procBits.bitAppProc) != 0 ||
                    (globalData.Version >= 6.0 && (s.Procs[i].flags & procBits.bitStoreAppProc) != 0) ||
                    (this.fgndReports.times != null && this.fgndReports.times.exe_Dict.ContainsKey(modname))) {
                    s.Procs[i].type = processType.processApplication;
                    s.Procs[i].stop_aggregation = false;
                    s.Procs[i].alg = processTypeAlgorithm.algorithmWindow;
                } else if (!IsUserSid(s.Procs[i].sid)) {
                    s.Procs[i].type = processType.processSystem;
                    s.Procs[i].stop_aggregation = false;
                    s.Procs[i].alg = processTypeAlgorithm.algorithmSID;
                } else {
                    s.Procs[i].type = processType.processUnknown;
                    s.Procs[i].stop_aggregation = false;
                    s.Procs[i].alg = processTypeAlgorithm.algorithmNone;
                }
                if (s.Procs[i].parent != 0) s.Procs[s.Procs[i].parent].nchildren++;
            }

            //-Collect energy/power data and support FGroup report
            if (!aggregate) return;
            bool moreWork = true;
            while (moreWork) {
                moreWork = false;
                for (i = 0; i < s.Procs.Length; i++) {
                    if ((s.Procs[i].flags & (procBits.bitIdleProc | procBits.bitDummyProc)) != 0) continue;
                    if (s.Procs[i].nchildren > 0) continue;
                    if (s.Procs[i].processed) continue;
                    s.Procs[i].processed = true;
                    int p = s.Procs[i].parent;
                    if (p == 0) continue;
                    moreWork = true;
                    s.Procs[p].nchildren--;
                    if (s.Procs[i].type != processType.processUnknown) continue;
                    if (s.Procs[p].stop_aggregation == false) {
                        proctrans[i] = p;
                        for (int j = 0; j < s.Procs[p].stats.Length; j++)
                            s.Procs[p].stats[j] += s.Procs[i].stats[j];
                        s.Procs[i].type = processType.processIgnore;
                        foreach (int key in s.Procs[i].modules.Keys)
                            if (!s.Procs[p].modules.ContainsKey(key))
                                s.Procs[p].modules.Add(key, s.Procs[i].modules[key]);
                    } else if ((s.Procs[p].type == processType.processApplication) ||
                           (s.Procs[p].type == processType.processSystem))
                        s.Procs[i].type = s.Procs[p].type;
                }
            }
        }
        private bool IsUserSid(string p) {
            //-A SID starting with S-1-5-21 belongs to a user account
            return p.StartsWith("S-1-5-21-");
        }
        public SampleProcess[] MostIntenseProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType != processType.processApplication)
                    continue;
                if (v.Nbusy > 0) newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByBusyTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        public SampleProcess[] Processes(ProcessSortType sort) {
            SampleProcess[] ourprocs = new SampleProcess[_Processes.Count];
            mycomparer c1 = new mycomparer(sort);
            _Processes.CopyTo(ourprocs, 0);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        public SampleProcess[] ApplicationProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType != processType.processApplication) continue;
                newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        public SampleProcess[] BackgroundProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType != processType.processSystem) continue;
                newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        public SampleProcess[] UnknownProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType != processType.processUnknown) continue;
                newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        public SampleProcess[] IntenseProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType != processType.processApplication)
                    continue;
                if (v.Nbusy > 0) newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByBusyTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        public SampleProcess[] AllIntenseProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType == processType.processSystem)
                    continue;
                if (v.Nbusy > 0) newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByBusyTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }
        internal SampleProcess[] DtreeProcesses() {
            List<SampleProcess> newprocs = new List<SampleProcess>(_Processes.Count);
            foreach (SampleProcess v in _Processes) {
                if (v.ProcessType != processType.processApplication)
                    continue;
                if (v.Nbusy > 0) newprocs.Add(v);
            }
            SampleProcess[] ourprocs = new SampleProcess[newprocs.Count];
            newprocs.CopyTo(ourprocs, 0);
            mycomparer c1 = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(ourprocs, c1);
            return ourprocs;
        }

        public void SystemTimes(out double BusyTime, out double BackgroundTime) {
            BusyTime = _Statistics.BusyTime;
            BackgroundTime = _Statistics.IdleTime;
        }
        public void BusyTimes(out double NetTime, out double DiskTime, out double ProcTime) {
            ProcTime = _Statistics.BusyProc;
            DiskTime = _Statistics.BusyDisk;
            NetTime = _Statistics.BusyNet;
        }
        public SampleModule[] ChangedModules(Interval SecondInterval) {
            if (changedModules != null) {
                SampleModule[] r1 = new SampleModule[changedModules.Count];
                changedModules.CopyTo(r1, 0);
                return r1;
            } else
                changedModules = new List<SampleModule>(10);

            SampleModule[] t1 = new SampleModule[_Modules.Count];
            SampleModule[] t2 = new SampleModule[SecondInterval._Modules.Count];
            modcomparer t3 = new modcomparer();

            _Modules.CopyTo(t1, 0);
            SecondInterval._Modules.CopyTo(t2, 0);
            Array.Sort(t1, t3);
            Array.Sort(t2, t3);
            var p1 = 0;
            var p2 = 0;
            while (p1 < t1.Length) {
                if (p2 >= t2.Length) break;
                int i = t1[p1].FileName.ToLowerInvariant().CompareTo(t2[p2].FileName.ToLowerInvariant());
                if (i == 0) {
                    List<SampleModuleInstance> rInstances = new List<SampleModuleInstance>(10);
                    foreach (SampleModuleInstance rinstance1 in t1[p1]._Instances) {
                        SampleModuleInstance rinstance = rinstance1;
                        rInstances.Add(rinstance);
                    }
                    foreach (SampleModuleInstance rinstance2 in t2[p2]._Instances) {
                        bool Get = false;
                        foreach (SampleModuleInstance rinstance1 in rInstances) {
                            SampleModuleInstance rinstance = rinstance1;
                            if (rinstance.Equals(rinstance2)) { Get = true; break; }
                        }
                        if (!Get) rInstances.Add(rinstance2);
                    }
                    if (rInstances.Count > 1) {
                        SampleModule Mod = new SampleModule();
                        Mod._FileName = t1[p1]._FileName;
                        Mod._Instances = rInstances;
                        Mod._IsExe = t1[p1]._IsExe;
                        Mod._Name = t1[p1]._Name;
                        Mod.modidx = t1[p1].modidx;
                        changedModules.Add(Mod);
                    }
                    p1++;
                    p2++;
                } else if (i < 0) {
                    p1++;
                } else if (i > 0) {
                    if (t2[p2]._Instances.Count > 1) changedModules.Add(t2[p2]);
                    p2++;
                }
            }
            while (p2 < t2.Length) {
                if (t2[p2]._Instances.Count > 1) changedModules.Add(t2[p2]);
                p2++;
            }
            SampleModule[] r = new SampleModule[changedModules.Count];
            changedModules.CopyTo(r, 0);
            return r;
        }
        public SampleModule[] ChangedModules(Interval SecondInterval, SampleProcess Process) {
            if (changedModules == null) ChangedModules(SecondInterval);

            string modname = Process.MainModule.FileName.ToLowerInvariant();
            int procidx = -1;
            if (SecondInterval.modhash.ContainsKey(modname)) {
                int modidx = SecondInterval.modhash[modname];
                if (SecondInterval.prochash.ContainsKey(modidx)) procidx = SecondInterval.prochash[modidx];
            }

            List<SampleModule> alteredmodules = new List<SampleModule>(changedModules.Count);
            bool found;
            foreach (SampleModule tmod in changedModules) {
                found = false;
                string t2modname = tmod.FileName.ToLowerInvariant();
                if ((procidx >= 0) && SecondInterval.modhash.ContainsKey(t2modname)) {
                    int modidx = SecondInterval.modhash[t2modname];
                    found = SecondInterval._Processes[procidx].ContainsModule(modidx);
                }
                if (found) alteredmodules.Add(tmod);
            }
            SampleModule[] ra = new SampleModule[alteredmodules.Count];
            alteredmodules.CopyTo(ra, 0);
            return ra;
        }
        public double MaximumDiskBW {
            get {
                return _Statistics.MaxDiskBandwidth;
            }
        }
        public double MaximumNetBW {
            get {
                return _Statistics.MaxNetBandwidth;

            }
        }
        public double DeliveredDiskBW(out int confidence) {
            confidence = _Statistics.DiskBandwidthConfidence;
            return _Statistics.DeliveredDiskBandwidth;
        }
        public double DeliveredNetBW(out int confidence) {
            confidence = _Statistics.NetBandwidthConfidence;
            return _Statistics.DeliveredNetBandwidth;       // bytes/sec
        }
        public double BackgroundLoad {
            get {
                return _Statistics.BackgroundLoad;
            }
        }
        public void SlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc) {
            int disk_confidence, net_confidence;
            double net_d = SecondInterval.DeliveredNetBW(out net_confidence);
            double disk_d = SecondInterval.DeliveredDiskBW(out disk_confidence);
            double bg_other = SecondInterval.BackgroundLoad;
            if (_Statistics.NetBandwidthConfidence < 1 || net_confidence < 1 || _Statistics.DeliveredNetBandwidth == 0)
                Net = 0;
            else
                Net = (_Statistics.DeliveredNetBandwidth - net_d) / _Statistics.DeliveredNetBandwidth;
            if (_Statistics.DiskBandwidthConfidence < 1 || disk_confidence < 1 || _Statistics.DeliveredDiskBandwidth == 0)
                Disk = 0;
            else
                Disk = (_Statistics.DeliveredDiskBandwidth - disk_d) / _Statistics.DeliveredDiskBandwidth;
            Proc = (1 - _Statistics.BackgroundLoad - (1 - bg_other)) / (1 - _Statistics.BackgroundLoad);
        }
        public void AppSlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc, out double All) {
            int disk_confidence, net_confidence;
            double net_r, disk_r, proc_r;
            double net_d = SecondInterval.DeliveredNetBW(out net_confidence);
            double disk_d = SecondInterval.DeliveredDiskBW(out disk_confidence);
            double bg_other = SecondInterval.BackgroundLoad;
            if (_Statistics.NetBandwidthConfidence < 1 || net_confidence < 1 || _Statistics.DeliveredNetBandwidth == 0)
                net_r = 1;
            else
                net_r = net_d / _Statistics.DeliveredNetBandwidth;
            if (_Statistics.DiskBandwidthConfidence < 1 || disk_confidence < 1 || _Statistics.DeliveredDiskBandwidth == 0)
                disk_r = 1;
            else
                disk_r = disk_d / _Statistics.DeliveredDiskBandwidth;
            proc_r = (1 - bg_other) / (1 - _Statistics.BackgroundLoad);
            CtrData[] ctridata = new CtrData[3]{
                new CtrData(ctrDisk, disk_d, disk_confidence, disk_r, BusyCutoff),
                new CtrData(ctrNet, net_d, net_confidence, net_r, BusyCutoff),
                new CtrData(ctrProc, 100, 3, proc_r, 0.9 * (1 - _Statistics.BackgroundLoad))
            };
            ComputeNewTimes newStamp_obj = new ComputeNewTimes(ctridata);
            newStamp_obj.isamples(SecondInterval.filesamples);
            double diskbusy, netbusy, procbusy, All_Busy;
            SecondInterval.BusyTimes(out netbusy, out diskbusy, out procbusy);
            double idlebusy, profileBusy;
            SecondInterval.SystemTimes(out profileBusy, out idlebusy);
            All_Busy = newStamp_obj.NewBusy;
            if (netbusy == 0) Net = 0;
            else Net = (ctridata[1].busy - netbusy) / netbusy;
            if (diskbusy == 0) Disk = 0;
            else Disk = (ctridata[0].busy - diskbusy) / diskbusy;
            if (procbusy == 0) Proc = 0;
            else Proc = (ctridata[ctrProc].busy - procbusy) / procbusy;
            if (profileBusy == 0) All = 0;
            else All = (All_Busy - profileBusy) / profileBusy;
        }
    }
}
