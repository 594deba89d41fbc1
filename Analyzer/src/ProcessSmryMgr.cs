/*
 * Aggregates per-process resource counters from a sequence of sample files into per-day summaries
 * and writes them as a tagged, comma-separated text file. incorporateASampleFile takes one file at
 * a time. It opens a new day bucket when a file starts after the open day's 23:59:59, rebuilds a
 * module-to-version map, and adds each process's counters to the entry for its name and version.
 * saveProcessSummary flushes the open day, writes a header and one <pList> block per day, then may
 * move the file to an upload folder. process_data_version and bETWEnabled, taken from file
 * headers, decide which columns are accumulated and written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.IO;

namespace Analyzer
{
    class ProcessSmryMgr
    {
        #region Constants
        /// <summary>
        /// Version used for a process whose main module has no entry in its sample file's
        /// module-to-version map.
        /// </summary>
        private const string DEFAULT_MODULE_VERSION = "0.0.0.0";

        /// <summary>
        /// While _startTimeCurrDay still equals this sentinel, no day bucket has been opened.
        /// </summary>
        static readonly DateTime DEFAULT_START_TIME = DateTime.MaxValue;
        private const string PROCESS_DATA_DELIM = ",";
        /// <summary>
        /// Escaped separators force literal / and : whatever the culture, giving month/day/year and
        /// a 24-hour time.
        /// </summary>
        private const string LOGFILE_DATETIME_FORMAT = @"MM\/dd\/yyyy HH\:mm\:ss";
        /// <summary>
        /// File-name stamp used by createWriterInDir; hh is the 12-hour hour.
        /// </summary>
        private const string FILE_DATETIME_FORMAT = "yyyy_MM_dd_hh_mm_ss";
        /// <summary>
        /// Columns for data versions below 6; procSmryInOutputFormat must emit values in exactly
        /// this order after name and version.
        /// </summary>
        const string PROC_SMRY_COLUMNS = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,processDesc,processCompany";
        /// <summary>
        /// Version 6 adds seven columns, hardpagefaults through UdpIpReceivebytes, which are
        /// written from stats[6] through stats[12].
        /// </summary>
        const string PROC_SMRY_COLUMNS_V6 = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,hardpagefaults,diskIObytes(read),diskIObytes(write),TcpIpSendbytes,TcpIpReceivebytes,UdpIpSendbytes,UdpIpReceivebytes,processDesc,processCompany";
        /// <summary>
        /// Versions 7 and up add avgMemory and peakMemory, written from stats[13] and stats[14].
        /// </summary>
        const string PROC_SMRY_COLUMNS_V6X = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,hardpagefaults,diskIObytes(read),diskIObytes(write),TcpIpSendbytes,TcpIpReceivebytes,UdpIpSendbytes,UdpIpReceivebytes,avgMemory,peakMemory,processDesc,processCompany";
        public const string     PLIST_FILE_POSTFIX = ".plist";
        public const string     WWAHOST_EXE = "wwahost.exe";

        //Indexes into the stats of a process
        private const int STAT_IOR_READ = 0;
        private const int STAT_IOR_WRITE = 1;
        private const int STAT_IOR_OTHER = 2;
        private const int STAT_KERNEL_TIME = 3;
        private const int STAT_USER_TIME = 4;
        private const int STAT_PAGEFAULTS = 5;
        /// <summary>
        /// Exclusive end of the counters added for ETW-enabled files, indexes 0 to 12; it shares 13
        /// with STAT_WORKINGSET_AVERAGE, so the working-set pair sits just past it.
        /// </summary>
        private const int STAT_ETW_END = 13;
        private const int STAT_WORKINGSET_AVERAGE = 13;
        private const int STAT_WORKINGSET_PEAK = 14;
        #endregion

        #region Public Methods
        /// <summary>
        /// The day still being collected is flushed into the master list first, once only, so
        /// calling this twice writes that day once.
        /// </summary>
        public void saveProcessSummary(string directory, Interval.dtSysInfo MySysInfo, FgndTimeTdtReader.FgndReports fgndReports, Interval.dtConfigInfo DTConfig)
        {
            if (_procListCurrDay != null)
            {
                addADaysDataToMasterList();
            }
            TextWriter fileWriter = null;
            try
            {
                fileWriter = createWriterInDir(directory, PLIST_FILE_POSTFIX);
                // A null writer means a missing directory or an already logged creation failure;
                // returning here also skips the move to the upload folder.
                if (fileWriter == TextWriter.Null) return;

                fileWriter.Write(createFileHeader(MySysInfo));

                foreach (DailyProcessList aDaysProcList in listOf_DailyProcList)
                {
                    // Each day opens with <pList:start,end,totalTime>, the times in month/day/year
                    // form and the span in TimeSpan's default text such as 05:30:00.
                    StringBuilder pListData = new StringBuilder("<pList:" + inProperCSV(aDaysProcList.startTimeInFile.ToString(LOGFILE_DATETIME_FORMAT)) + PROCESS_DATA_DELIM + inProperCSV(aDaysProcList.endTimeInFile.ToString(LOGFILE_DATETIME_FORMAT)) + PROCESS_DATA_DELIM + inProperCSV(aDaysProcList.totalTimeInFilesToday.ToString()) + ">\n");

                    Dictionary<ProcessNameNVer, ProcSmryData>.KeyCollection listOfProcessNames = aDaysProcList.processList.Keys;
                    foreach (ProcessNameNVer processNameVer in listOfProcessNames)
                    {
                        pListData.Append(inProperCSV(processNameVer.ProcName) + PROCESS_DATA_DELIM + inProperCSV(processNameVer.Version) + PROCESS_DATA_DELIM);
                        // The day's Date is midnight, so foreground data is found only under a key
                        // equal to that midnight value.
                        string fgndToProcType = fgndToString(processNameVer.ProcName, aDaysProcList.startTimeInFile.Date, fgndReports);
                        // The row layout depends on the highest data version seen and on whether
                        // ETW stayed enabled for every file.
                        pListData.Append(aDaysProcList.processList[processNameVer].procSmryInOutputFormat(processNameVer, fgndToProcType, this.process_data_version, this.bETWEnabled));
                        pListData.Append("\n");
                    }

                    pListData.Append("</pList>\n");
                    fileWriter.Write(pListData.ToString());
                }
                fileWriter.Close();
            }
            catch (Exception ex)
            {
                globalData.addmsg("Warning: Exception writing pList file: <" + pListFileName + "> to file: <" + DTConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + pListFileName + ">. Exception: <" + ex.Message + ">.");
            }
            finally
            {
                try
                {
                    if (fileWriter != null)
                    {
                        fileWriter.Close();
                    }
                }
                catch (Exception ex)
                {
                    globalData.addmsg("Warning: Exception closing pList file: <" + pListFileName + "> to file: <" + DTConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + pListFileName + ">. Exception: <" + ex.Message + ">.");
                }
            }

            // Runs after the file is closed, whether or not writing failed, but not when no writer
            // could be created.
            movePlistFileToUploadDir(directory, DTConfig);
        }

        /// <summary>
        /// Builds "Fgnd:&lt;total seconds&gt;:&lt;window samples&gt;": a total of 12.5 with samples
        /// 3 and 4.25 gives "Fgnd:12.50:3.00 4.25". Returns empty when the process has no
        /// foreground time that day.
        /// </summary>
        private string fgndToString(string processName, DateTime atDate, FgndTimeTdtReader.FgndReports fgndReports)
        {
            string str = "";
            if ((fgndReports.times == null) || (fgndReports.times.date_exe_timeDict == null)) return "";
            if (fgndReports.times.date_exe_timeDict.ContainsKey(atDate))
                if (fgndReports.times.date_exe_timeDict[atDate].ContainsKey(processName.ToLowerInvariant()))
                    str += fgndReports.times.date_exe_timeDict[atDate][processName]._TotSec.ToString("#.00") + ":";
            if (str == "") return "";
            // A missing window report discards the total already found and returns empty.
            if ((fgndReports.windows == null) || (fgndReports.windows.date_exe_sizeDict == null)) return "";
            if (fgndReports.windows.date_exe_sizeDict.ContainsKey(atDate))
                if (fgndReports.windows.date_exe_sizeDict[atDate].ContainsKey(processName))
                {
                    int size = fgndReports.windows.date_exe_sizeDict[atDate][processName]._Samples.Length;
                    for (int i = 0; i < size; i++)
                        str += 
                            fgndReports.windows.date_exe_sizeDict[atDate][processName]._Samples[i].ToString("#.00") + (i < size - 1 ? " " : "");
                }
            return "Fgnd:" + str;
        }

        /// <summary>
        /// Acts only when DTConfig is given and asks for upload saving. It creates DirName plus
        /// UPLOAD_DIR if needed and moves the file there; a failure, such as a file of that name
        /// already there, is logged and leaves the file in place.
        /// </summary>
        private void movePlistFileToUploadDir(string sourceDir, Interval.dtConfigInfo DTConfig)
        {
            if (DTConfig != null && DTConfig.SavePlistForUpload == Interval.dtConfigInfo.SaveForUploadFlag.Yes)
            {
                try
                {
                    //First, create a new folder
                    DirectoryInfo destDir = new DirectoryInfo(DTConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR);
                    //Check if the destination directory exists, if not create a new directory as the original ones will be deleted
                    if (!destDir.Exists)
                    {
                        destDir.Create();
                    }
                    //Now move
                    File.Move(sourceDir + @"\" + pListFileName, DTConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + @"\" + pListFileName);

                }
                catch (Exception ex)
                {
                    globalData.addmsg("Warning: Exception copying pList file: <" + pListFileName + "> to file: <" + DTConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + @"\" + pListFileName + ">. Exception: <" + ex.Message + ">.");
                }
            }
        }
        /// <summary>
        /// Doubles every quote, but wraps the value in quotes only if it contains a comma, CR or
        /// LF: a"b becomes a""b, and x,y becomes "x,y". Null or empty input is returned unchanged.
        /// </summary>
        public static string inProperCSV(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length + 10);
            bool bIsQuoted = false;
            if (s.Contains(",") || s.Contains("\r") || s.Contains("\n"))
            {
                bIsQuoted = true;                
            }
            sb.Append(s);
            sb.Replace("\"", "\"\"");

            return bIsQuoted ? ("\"" + sb.ToString() + "\"") : sb.ToString();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Returns TextWriter.Null, which the caller checks for, when the directory is null or
        /// missing or the file cannot be opened. The chosen name is stored in pListFileName, which
        /// the later move and log messages reuse, so this must run first.
        /// </summary>
        private TextWriter createWriterInDir(string directory, string filePostfix)
        {
            if (directory == null) return TextWriter.Null;

            DateTime currentTime = DateTime.Now;            
            DirectoryInfo dir = new DirectoryInfo(directory);
            if (!dir.Exists) return TextWriter.Null;
                
            pListFileName = currentTime.ToString(FILE_DATETIME_FORMAT) + 
                            (null != filePostfix ? filePostfix : "");
            try
            {
                TextWriter twtr = new StreamWriter(new FileStream(directory + "\\" + pListFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite), Encoding.UTF8);
                return twtr;
            }
            catch (Exception ex)
            {
                globalData.addmsg("Warning: Exception creating " + pListFileName + ":");
                globalData.addmsg("   " + ex.ToString());
                return TextWriter.Null;
            }
        }

        /// <summary>
        /// Builds the &lt;header&gt; block: tool versions, serial numbers, first boot date, model
        /// and CPU fields from data version 6, the BasicSystemInfo lines, and a columns line that
        /// must match procSmryInOutputFormat for the same process_data_version.
        /// </summary>
        protected string createFileHeader(Interval.dtSysInfo mySysInfo)
        {
            StringBuilder fileHeader = new StringBuilder("<header>\n");
            fileHeader.Append("DCA_version=" + globalData.Version.ToString(CultureInfo.InvariantCulture) + "\n");
            fileHeader.Append("VC_version=" + globalData.VC_version.ToString(CultureInfo.InvariantCulture) + "\n");
            if (globalData.Version > 6)
            {
                // BuildDate must be in the month/day/year 24-hour form, or ParseExact throws;
                // saveProcessSummary then logs it and writes no day blocks.
                DateTime buildDate = DateTime.ParseExact(globalData.BuildDate, LOGFILE_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                fileHeader.Append("VersionDate=" + buildDate.ToString() + "\n");
            }
            fileHeader.Append("serialNum=" + mySysInfo.SerialNum + "\n");
            if (globalData.Version > 6)
            {
                fileHeader.Append("surserialNum=" + mySysInfo.SurSerialNum + "\n");
            }


            fileHeader.Append("firstBootDate=" + mySysInfo.systemFirstBootDate.ToString(LOGFILE_DATETIME_FORMAT) + "\n");

            if (process_data_version >= 6)
            {
                fileHeader.Append("modelVendor=" + mySysInfo.ModelVendor + "\n");
                fileHeader.Append("modelName=" + mySysInfo.ModelName + "\n");
                fileHeader.Append("modelVersion=" + mySysInfo.ModelVersion + "\n");
                fileHeader.Append("cpuName=" + mySysInfo.Cpu + "\n");
                fileHeader.Append("cpuMaxClockSpeed=" + mySysInfo.MaxClockSpeed + "\n");
            }
            // Each header runs the WMI and registry queries again, and with bCareProduct set adds
            // again to the shared disk and memory totals.
            BasicSystemInfo basicSysInfo = new BasicSystemInfo();
            fileHeader.Append(basicSysInfo.ToString());

            //Generate Delta Sample Info i.e. following will change with each sample file
            fileHeader.Append("dailyHeader=startTime,endTime,totalTimeInFilesToday(sec)\n");
            if (process_data_version >= 6)
            {
                // Version 7 and up get the working-set columns, 6 gets the ETW columns only, and
                // anything below 6, including the initial 0, gets the short list.
                if (process_data_version >= 7)
                    fileHeader.Append("columns=" + PROC_SMRY_COLUMNS_V6X + "\n");
                else
                    fileHeader.Append("columns=" + PROC_SMRY_COLUMNS_V6 + "\n");
            }
            else
                fileHeader.Append("columns=" + PROC_SMRY_COLUMNS + "\n");
            fileHeader.Append("</header>\n");
            return fileHeader.ToString();
        }
        #endregion

        #region Data Collection methods
        /// <summary>
        /// Ignores a null file, one without processes, or one whose header start time is 0. A file
        /// starting after the open day's 23:59:59 closes that day and opens a new one; a file
        /// starting earlier, even on an earlier date, is merged into the open day.
        /// </summary>
        public void incorporateASampleFile(smgr aSmplFlMgr)
        {
            if (aSmplFlMgr == null || aSmplFlMgr.Procs == null || aSmplFlMgr.hdr.starttime == 0) return;
            if (_startTimeCurrDay.Equals(DEFAULT_START_TIME) || DateTime.FromFileTime(aSmplFlMgr.hdr.starttime).CompareTo(_endTimeCurrDay) > 0)
            {
                if (_procListCurrDay != null)
                {
                    addADaysDataToMasterList();
                }
                initDailyTempVars(aSmplFlMgr);
            }

            // process_data_version only rises to the highest header version seen, so one newer
            // file changes the layout used for every day at save time.
            if (aSmplFlMgr.hdr.version > process_data_version)
                process_data_version = (int)aSmplFlMgr.hdr.version;
            if (aSmplFlMgr.hdr.version >= 6.0)
            {
                // Once any version 6 or later file has ETW off, bETWEnabled stays false, and every
                // day's ETW columns are written as -1.
                if (aSmplFlMgr.hdr.flagETW == 0) 
                    bETWEnabled = false;
            }

            // Rebuilt for each file, because versions are looked up per file in
            // addProcessDataToSmry.
            createMdlNmeToVrsn(aSmplFlMgr);

            // Adds the file's own span: a file from 10:00 to 10:15 adds 15 minutes.
            _totalTimeInFilesToday += (DateTime.FromFileTime(aSmplFlMgr.hdr.endtime) - DateTime.FromFileTime(aSmplFlMgr.hdr.starttime));

            addProcessDataToSmry(aSmplFlMgr);
        }

        private void initDailyTempVars(smgr aSmplFlMgr)
        {
            // The day window runs from this file's start to 23:59:59 of its date, so a start at
            // 08:12 gives 08:12 to 23:59:59.
            _startTimeCurrDay = DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);
            _endTimeCurrDay = new DateTime(_startTimeCurrDay.Year, _startTimeCurrDay.Month, _startTimeCurrDay.Day, 23, 59, 59);
            _totalTimeInFilesToday = TimeSpan.FromSeconds(0);
            _procListCurrDay = new DailyProcessList();
        }

        private void addADaysDataToMasterList()
        {
            // Copies the running day fields into the day object, then adds it unless that same
            // object is already listed; DailyProcessList defines no Equals, so this is reference
            // equality. The open day stays referenced, so files taken in after a save still change
            // the stored day.
            _procListCurrDay.startTimeInFile = _startTimeCurrDay;
            _procListCurrDay.endTimeInFile = _endTimeCurrDay;
            _procListCurrDay.totalTimeInFilesToday = _totalTimeInFilesToday;

            if (!listOf_DailyProcList.Contains(_procListCurrDay))
                listOf_DailyProcList.Add(_procListCurrDay);
        }

        private void addProcessDataToSmry(smgr aSmplFlMgr)
        {
            // Each process that is not a dummy has its counters added to the open day's entry for
            // its name and version, found or created.
            if (aSmplFlMgr.Procs != null && aSmplFlMgr.Procs.Length != 0)
            {
                // Holds the file's start time despite its name; a process that started before it
                // was already running when the file began.
                DateTime currentSmplEndTime = DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);
                for (int i = 0; i < aSmplFlMgr.Procs.Length; i++)
                {
                    procinfo_t procInfo = aSmplFlMgr.Procs[i];
                    if ((procInfo.flags & procBits.bitDummyProc) != 0)//If this is a dummy process. Then ignore
                    {
                        continue;
                    }

                    if (procInfo.main_module < 0 || procInfo.main_module >= aSmplFlMgr.Modules.Length)
                        globalData.addmsg("Bad main_module: " + procInfo.main_module);
                    // The lowercased main module name is the process name, and its version comes
                    // from the per-file map.
                    string mainModuleName = aSmplFlMgr.Modules[procInfo.main_module].modname.ToLowerInvariant();
                    DateTime procInfoStartTime = DateTime.FromFileTime(procInfo.starttime);
                    string processFileName = aSmplFlMgr.Modules[procInfo.main_module].filename;                    
                    string moduleVersion = _mdlNmeToVrsn.ContainsKey(mainModuleName) ? _mdlNmeToVrsn[mainModuleName] : DEFAULT_MODULE_VERSION;

                    ProcessNameNVer procNNVer;
                    if (process_data_version >= 6)
                    {
                        procNNVer = new ProcessNameNVer(mainModuleName, moduleVersion);
                    }
                    else
                    {
                        //Before version 6, wwahost.exe hosts all modern apps under the same name and version.
                        //The seconds since midnight of its start time are appended to keep the instances apart.
                        procNNVer = new ProcessNameNVer(mainModuleName.StartsWith(WWAHOST_EXE) ? mainModuleName + " " + (long)procInfoStartTime.TimeOfDay.TotalSeconds :
                            mainModuleName, moduleVersion);
                    }

                    // A process with the same name and version seen earlier that day continues
                    // that entry, so counters add up across files.
                    ProcSmryData procSmryFrPname = (_procListCurrDay.processList.ContainsKey(procNNVer)) ? _procListCurrDay.processList[procNNVer] : new ProcSmryData();

                    // Process type is overwritten by every file, so the last sid seen wins.
                    procSmryFrPname.procType = procInfo.sid;
                    // Raw times are scaled by 100e-9, so a raw value of 25,000,000 adds 2.5
                    // seconds.
                    procSmryFrPname.cpuKernel_Sec += procInfo.stats[STAT_KERNEL_TIME] * 100e-9;
                    procSmryFrPname.cpuUser_Sec += procInfo.stats[STAT_USER_TIME] * 100e-9;
                    procSmryFrPname.ioBytesRead += procInfo.stats[STAT_IOR_READ];
                    procSmryFrPname.ioBytesWrite += procInfo.stats[STAT_IOR_WRITE];
                    procSmryFrPname.ioBytesOther += procInfo.stats[STAT_IOR_OTHER];

                    procSmryFrPname.pagefaults += procInfo.stats[STAT_PAGEFAULTS];
                    // Replaced by every file; only the last path is read for description and
                    // company at save time.
                    procSmryFrPname.processFileName = String.Copy(processFileName ?? "");
                    int index;
                    // The stats array is filled only once the highest version seen is 6 or more:
                    // indexes 0 to 12 for a file with ETW on, otherwise 0 to 5.
                    if (process_data_version >= 6)
                    {
                        if (aSmplFlMgr.hdr.flagETW != 0)
                        {
                            for (index = 0; index < STAT_ETW_END; index++)
                            {
                                procSmryFrPname.stats[index] += procInfo.stats[index];
                            }
                        }
                        else
                        {
                            for (index = 0; index <= STAT_PAGEFAULTS; index++)
                            {
                                procSmryFrPname.stats[index] += procInfo.stats[index];
                            }
                        }

                        if (process_data_version >= 7)
                        {
                            index = STAT_WORKINGSET_AVERAGE;
                            // This is a running mean over the sample files: with values 100, 100
                            // and 400 in turn, it gives 100, 100 and then 200.
                            procSmryFrPname.wsAvgSamples++;
                            procSmryFrPname.stats[index] = (ulong)(procSmryFrPname.stats[index] + ((double)procInfo.stats[index] - procSmryFrPname.stats[index]) / procSmryFrPname.wsAvgSamples);
                            index = STAT_WORKINGSET_PEAK;
                            // Keeps the largest working-set peak reported by any file that day.
                            if (procSmryFrPname.stats[index] < procInfo.stats[index])
                                procSmryFrPname.stats[index] = procInfo.stats[index];
                        }
                    }

                    // The earliest start wins; a start equal to DateTime.MinValue is skipped, so
                    // firstStartTime can remain DateTime.MaxValue.
                    if (!procInfoStartTime.Equals(DateTime.MinValue))
                    {
                        if (procInfoStartTime.CompareTo(procSmryFrPname.firstStartTime) < 0)
                        {
                            procSmryFrPname.firstStartTime = procInfoStartTime;
                        }
                    }

                    // Running time is from the later of process start and file start to process
                    // end, or file end if still running. In a 10:00–10:15 file, a process started
                    // at 09:50 and still running adds 15 minutes, and one started at 10:05 and
                    // ended at 10:07 adds 2.
                    procSmryFrPname.totalTimeRun += (DateTime.FromFileTime(procInfo.endtime == 0 ? aSmplFlMgr.hdr.endtime : procInfo.endtime) - (procInfoStartTime.CompareTo(currentSmplEndTime) < 0 ? currentSmplEndTime : procInfoStartTime));

                    //which is this process is not running from the previous sample file
                    if (!(procInfoStartTime.CompareTo(currentSmplEndTime) < 0))
                    {
                        // Counts a run only when the process started at or after the file's start,
                        // so one carried over from an earlier file is not counted again.
                        procSmryFrPname.numRuns++;
                    }

                    // Needed to insert new entries; for existing ones it stores the same object
                    // again.
                    _procListCurrDay.processList[procNNVer] = procSmryFrPname;
 
                }
            }
        }

        /// <summary>
        /// Maps each lowercased module name to its product version string; when a name repeats, the
        /// first module's version is kept, and modules with a null name are skipped.
        /// </summary>
        private void createMdlNmeToVrsn(smgr aSmplFlMgr)
        {
            _mdlNmeToVrsn.Clear();

            if (aSmplFlMgr.Modules == null || aSmplFlMgr.Modules.Length == 0) return; 
            for (int i = 0; i < aSmplFlMgr.Modules.Length; i++)
            {
                if (null != aSmplFlMgr.Modules[i].modname && 
                    !_mdlNmeToVrsn.ContainsKey(aSmplFlMgr.Modules[i].modname.ToLowerInvariant()))
                    _mdlNmeToVrsn[aSmplFlMgr.Modules[i].modname.ToLowerInvariant()] = utils.cvtversion(aSmplFlMgr.Modules[i].version.dwProductVersionMS, 
                                                                                                        aSmplFlMgr.Modules[i].version.dwProductVersionLS);
            }
            
        }
        #endregion

        /// <summary>
        /// Reads sample files from a fixed folder, skips summary files and feeds the rest to one
        /// manager, then writes the plist to the same folder. A read failure is logged and ends the
        /// run without saving; the null config means no upload move.
        /// </summary>
        public static void Main(string[] args)
        {
            ProcessSmryMgr psMgr = new ProcessSmryMgr();
            smgr msmgr = new smgr();
            Analyzer.smgr.summary_t[] sortedlist = msmgr.samplefiles(@"C:\COLLSVCDATA");
            Console.WriteLine("# of files read: " + sortedlist.Length);
            for (int i = 0; i < sortedlist.Length; i++)
            {
                if (sortedlist[i].is_summary_file) continue;
                smgr aSmplFlMgr = new smgr();
                Console.WriteLine("Reading file: " + sortedlist[i].path); // dump all file names as debug output
                try
                {
                    aSmplFlMgr.readfile(sortedlist[i].path);
                    psMgr.incorporateASampleFile(aSmplFlMgr);
                }
                catch (Exception ex)
                {
                    globalData.addmsg("Warning: Exception reading " + sortedlist[i].path + ":");
                    globalData.addmsg("   " + ex.ToString());
                    return;
                }
            }

            FgndTimeTdtReader.FgndReports fgndReport = new FgndTimeTdtReader.FgndReports();
            psMgr.saveProcessSummary(@"C:\COLLSVCDATA", new Interval.dtSysInfo(), fgndReport, null);

            Console.ReadKey();
        }

        
        /// <summary>
        /// Completed days in the order they were flushed; each becomes one &lt;pList&gt; block.
        /// </summary>
        private List<DailyProcessList> listOf_DailyProcList = new List<DailyProcessList>(10);

        /// <summary>
        /// ProcessList Upload Request-Response API version    
        /// </summary>
        public int      process_data_version = 0;
        /// <summary>
        /// Set by createWriterInDir, then used by the move and by log messages.
        /// </summary>
        private string  pListFileName = "";
        public bool bETWEnabled = true;

        /// <summary>
        /// State of the day being collected; _procListCurrDay stays null until the first accepted
        /// file.
        /// </summary>
        private DateTime _startTimeCurrDay = DEFAULT_START_TIME;
        private DateTime _endTimeCurrDay = DateTime.MinValue;
        private TimeSpan _totalTimeInFilesToday = TimeSpan.FromSeconds(0);
        private DailyProcessList _procListCurrDay = null;
        private Dictionary<string, string> _mdlNmeToVrsn = new Dictionary<string, string>();
        /// <summary>
        /// Running totals for one process name and version within a day, plus the code that renders
        /// them as one row.
        /// </summary>
        internal class ProcSmryData
        {
            #region Public methods and properties
            /// <summary>
            /// returns the summary of the process as comma-separated values
            /// </summary>
            public string procSmryInOutputFormat(ProcessNameNVer _processNameVer, string fgndToProcType, int process_data_version, bool bETWEnabled)
            {
                // Fields follow the header's column order: type with foreground text, first start,
                // run time, runs, CPU seconds, three I/O counts, page faults, then
                // version-dependent stats, description and company.
                StringBuilder str = new StringBuilder(1024);

                // A sid of 12 or more characters is written as "u", a shorter one as is; the
                // foreground text follows after a space in the same field.
                str.Append(inProperCSV(!String.IsNullOrEmpty(procType) && procType.Length >= NON_USER_SID_LEN_MAX ? "u" : procType) + " " + inProperCSV(fgndToProcType) + PROCESS_DATA_DELIM);
                str.Append(inProperCSV(firstStartTime.ToString(LOGFILE_DATETIME_FORMAT)) + PROCESS_DATA_DELIM);
                str.Append(inProperCSV(totalTimeRun.ToString()) + PROCESS_DATA_DELIM);
                // A zero count, from a process seen only as carried over, is written as 1.
                str.Append(inProperCSV(numRuns > 0 ? numRuns.ToString() : "1") + PROCESS_DATA_DELIM);

                str.Append(inProperCSV(cpuKernel_Sec.ToString()) + PROCESS_DATA_DELIM);
                str.Append(inProperCSV(cpuUser_Sec.ToString()) + PROCESS_DATA_DELIM);

                str.Append(inProperCSV(ioBytesRead.ToString()) + PROCESS_DATA_DELIM);
                str.Append(inProperCSV(ioBytesWrite.ToString()) + PROCESS_DATA_DELIM);
                str.Append(inProperCSV(ioBytesOther.ToString()) + PROCESS_DATA_DELIM);

                str.Append(inProperCSV(pagefaults.ToString()) + PROCESS_DATA_DELIM);

                if (process_data_version >= 6)
                {
                    if (bETWEnabled)
                    {
                        for (int index = STAT_PAGEFAULTS + 1; index < STAT_ETW_END; index++)
                        {
                            str.Append(inProperCSV(stats[index].ToString()) + PROCESS_DATA_DELIM);
                        }
                    }
                    else
                    {
                        // Without ETW the seven columns are still written, as -1, so later columns
                        // stay aligned with the header.
                        int dashValue = -1;
                        for (int index = STAT_PAGEFAULTS + 1; index < STAT_ETW_END; index++)
                        {
                            str.Append(inProperCSV(dashValue.ToString()) + PROCESS_DATA_DELIM);
                        }
                    }
                }

                if (process_data_version >= 7)
                {
                    for (int index = STAT_WORKINGSET_AVERAGE; index <= STAT_WORKINGSET_PEAK; index++)
                    {
                        str.Append(inProperCSV(stats[index].ToString()) + PROCESS_DATA_DELIM);
                    }
                }

                // Reads the executable's version resource every time a row is written.
                _setProcessDetails();

                str.Append(inProperCSV(procDesc) + PROCESS_DATA_DELIM);
                str.Append(inProperCSV(procCompany));

                return str.ToString();

            }
            #endregion

            [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
            private void _setProcessDetails()
            {
                if (processFileName != null && processFileName.Trim().Length > 0)
                {
                    try
                    {
                        FileVersionInfo fVersionInfo = FileVersionInfo.GetVersionInfo(processFileName);
                        // Description and company are cut to MAX_STR_LEN (254) characters; a
                        // missing value becomes empty.
                        this.procDesc = (fVersionInfo.FileDescription     == null) ? "" : fVersionInfo.FileDescription.Substring(0, Math.Min(fVersionInfo.FileDescription.Length, MAX_STR_LEN));
                        this.procCompany = (fVersionInfo.CompanyName      == null) ? "" : fVersionInfo.CompanyName.Substring(0, Math.Min(fVersionInfo.CompanyName.Length, MAX_STR_LEN));
                    }
                    catch
                    {
                        //Couldn't read file properties - not a big deal...
                        this.procDesc = "";
                        this.procCompany = "";
                    }
                }

            }

            public static int MAX_STR_LEN = 254;
            public static int NON_USER_SID_LEN_MAX = 12;
            /// <summary>
            /// MaxValue means no start seen yet; each earlier real start lowers it.
            /// </summary>
            internal DateTime firstStartTime = DateTime.MaxValue;
            internal TimeSpan totalTimeRun = TimeSpan.FromSeconds(0);
            internal ulong numRuns = 0;
            internal string procType = "Unknown";
            internal double cpuKernel_Sec = 0;
            internal double cpuUser_Sec = 0;

            internal ulong ioBytesRead = 0;
            internal ulong ioBytesWrite = 0;
            internal ulong ioBytesOther = 0;

            internal ulong pagefaults = 0;
            /// <summary>
            /// Fifteen slots, indexes 0 to STAT_WORKINGSET_PEAK.
            /// </summary>
            internal ulong[] stats = new ulong[STAT_WORKINGSET_PEAK + 1];
            /// <summary>
            /// Count of files averaged into stats[13], the divisor of its running mean.
            /// </summary>
            internal ulong wsAvgSamples = 0;
            internal string processFileName = "";
            internal string procDesc = "";
            internal string procCompany = "";
        }

    }

}
