/*
 * Builds a per-day summary of process activity from sample files and writes it to a .plist text
 * file. Each read sample file goes to incorporateASampleFile. That method opens a new
 * DailyProcessList when a file starts after 23:59:59 of the current day, rebuilds the
 * module-to-version map for that file, and adds each process's CPU, I/O, page fault and run-time
 * figures under a key of lowercase name plus version. saveProcessSummary closes the open day,
 * writes a system header and one <pList> block per day, and may copy the file to an upload
 * directory. The day fields are instance state shared by these calls.
 */
namespace Analyzer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Management;
	using Microsoft.Win32;
	using System.Threading;
	
	//
	//------------------------------------------------------------------------------
	// <summary>
	//  Summarized the Process info (.plist file output) per day based on .sample files
	// </summary>
	//------------------------------------------------------------------------------
	//

	class ProcessSmryMgr
	{
		/// <summary>
		/// Version used in the key for a process whose main module name is not in the current
		/// file's version map.
		/// </summary>
		private const string DEFAULT_MODULE_VERSION = "0.0.0.0";
		private const string PROCESS_DATA_DELIM = ",";
		/// <summary>
		/// Column order in which saveProcessSummary and procSmryInOutputFormat write each process
		/// line; createFileHeader writes the same text literally.
		/// </summary>
		private const string PROC_SMRY_COLUMNS = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,processDesc,processCompany";

		/// <summary>
		/// Sentinel for _startTimeCurrDay meaning no day has been opened yet;
		/// incorporateASampleFile tests for it to start the first day.
		/// </summary>
		private static readonly DateTime DEFAULT_START_TIME = DateTime.MaxValue;
		/// <summary>
		/// Extension appended to the time-based name of the summary file.
		/// </summary>
		public const string PLIST_FILE_POSTFIX = ".plist";

		/// <summary>
		/// Class to hold the process summary of each process
		/// Key: Process name+Version of process
		/// Value: Other details
		/// </summary>
		internal class ProcSmryData{ 
			/// <summary>
			/// Longest description or company string kept; longer values from the file version
			/// resource are cut to this many characters.
			/// </summary>
			public static int MAX_STR_LEN = 254;
			/// <summary>
			/// Starts at MaxValue so that the first accepted start time is earlier and replaces it;
			/// a process whose start is never accepted keeps MaxValue in the output.
			/// </summary>
			internal DateTime firstStartTime = DateTime.MaxValue;
			internal TimeSpan totalTimeRun = TimeSpan.FromSeconds(0);
			/// <summary>
			/// Counts only runs that began inside a sample file; the output prints 1 when this
			/// stays 0.
			/// </summary>
			internal ulong numRuns = 0;
			/// <summary>
			/// Overwritten with the sid of the latest occurrence of this key.
			/// </summary>
			internal string procType = "Unknown";
			internal double cpuKernel_Sec = 0; // 1 count of the kernel time entry in the stat-array of each process in .sample file is of 100ns (i.e:0.0000001 sec)
			internal double cpuUser_Sec = 0; // 1 count of the user time entry in the stat-array of each process in .sample file is of 100ns (i.e:0.0000001 sec)
			/// <summary>
			/// Byte and page fault totals are sums of stats[0], stats[1], stats[2] and stats[5]
			/// over every occurrence of the process in every file of the day.
			/// </summary>
			internal ulong ioBytesRead = 0;
			internal ulong ioBytesWrite = 0;
			internal ulong ioBytesOther = 0;
			internal ulong pagefaults = 0;
			/// <summary>
			/// Path of the main module file, read again at output time to fetch description and
			/// company.
			/// </summary>
			internal string processFileName = "";
			internal string procDesc = "";
			internal string procCompany = "";
			
			/// <summary>
			/// Produces the columns from processType to processCompany as one CSV fragment; the
			/// caller writes name and version in front. Every value passes through inProperCSV. The
			/// date format escapes its separators, so the slash and colon stay literal under any
			/// culture.
			/// </summary>
			public string procSmryInOutputFormat(ProcessNameNVer _processNameVer) {
				StringBuilder outputBuilder = new StringBuilder(1024);
				outputBuilder
					.Append(ProcessSmryMgr.inProperCSV(this.procType)).Append(",") 
					.Append(ProcessSmryMgr.inProperCSV(this.firstStartTime.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"))).Append(",")  
					.Append(ProcessSmryMgr.inProperCSV(this.totalTimeRun.ToString())).Append(",")  
					.Append(this.numRuns > 0 ? ProcessSmryMgr.inProperCSV(this.numRuns.ToString()):"1").Append(",") 
					.Append(ProcessSmryMgr.inProperCSV(this.cpuKernel_Sec.ToString())).Append(",")  
					.Append(ProcessSmryMgr.inProperCSV(this.cpuUser_Sec.ToString())).Append(","); 
				outputBuilder
					.Append(ProcessSmryMgr.inProperCSV(this.ioBytesRead.ToString())).Append(",") 
					.Append(ProcessSmryMgr.inProperCSV(this.ioBytesWrite.ToString())).Append(",")  
					.Append(ProcessSmryMgr.inProperCSV(this.ioBytesOther.ToString())).Append(",") 
					.Append(ProcessSmryMgr.inProperCSV(this.pagefaults.ToString())).Append(","); 
				// Reads the executable's version resource here, at write time, so description and
				// company describe the file as it exists when the summary is saved.
				_setProcessDetails();
				outputBuilder
					.Append(ProcessSmryMgr.inProperCSV(procDesc)).Append(",") // procDesc
					.Append(ProcessSmryMgr.inProperCSV(procCompany));
				return outputBuilder.ToString();
			}
			
			/// <summary>
			/// method that extracts process details from actual file process
			/// </summary>
			private void _setProcessDetails()
			{
				// A blank or missing path skips the lookup and leaves description and company as
				// they were.
				if(this.processFileName!=null && this.processFileName.Trim().Length>0)
				{
					try
					{
						// Any failure here, such as a missing file, is caught below and blanks
						// both fields instead of stopping the summary.
						FileVersionInfo __actFileVersionInfo = FileVersionInfo.GetVersionInfo(this.processFileName);
						// A null resource string becomes empty; otherwise it is cut to
						// MAX_STR_LEN, so a 300-character description keeps its first 254
						// characters.
						this.procDesc = __actFileVersionInfo.FileDescription==null?"":__actFileVersionInfo.FileDescription.Substring(0, Math.Min(__actFileVersionInfo.FileDescription.Length, MAX_STR_LEN));
						this.procCompany = __actFileVersionInfo.CompanyName==null?"":__actFileVersionInfo.CompanyName.Substring(0, Math.Min(__actFileVersionInfo.CompanyName.Length, MAX_STR_LEN));
					}
					catch
					{
						this.procDesc = "";
						this.procCompany ="";						
					}
				}
			}
		}
		
		/// <summary>
		/// Class to hold the daily process list after processing
		/// </summary>
		internal class DailyProcessList{
			internal DateTime startTimeInFile;
			internal DateTime endTimeInFile;
			internal TimeSpan totalTimeInFilesToday;
			/// <summary>
			/// Keyed by lowercase main module name plus product version, so two versions of one
			/// executable get separate rows.
			/// </summary>
			internal Dictionary<ProcessNameNVer, ProcSmryData> processList = new Dictionary<ProcessNameNVer, ProcSmryData>();
		}
		/// <summary>
		/// Day currently being filled; null until the first sample file is incorporated.
		/// </summary>
		private DailyProcessList _procListCurrDay;
		/// <summary>
		/// Finished days in the order they were closed; saveProcessSummary writes one block per
		/// entry.
		/// </summary>
		private List<DailyProcessList> listOf_DailyProcList = new List<DailyProcessList>(10);
		
		/// <summary>
		/// Set by createWriterInDir and reused by copyPlistFileToUploadDir to find the file just
		/// written.
		/// </summary>
		private string pListFileName = "";
		//
		//------------------------------------------------------------------------------
		// <summary>
		//  Class to represent Process name and Process Version combination
		// </summary>
		//------------------------------------------------------------------------------
		//
		internal class ProcessNameNVer
		{
			private string procName;
			private string version;
			/// <summary>
			/// Cached hash, recomputed whenever a field changes, because GetHashCode returns this
			/// field directly and dictionary lookups depend on it.
			/// </summary>
			private int hash = 17;

			public ProcessNameNVer(string procName, string version)
			{
				this.procName = procName;
				this.version = version;
				updateHash();
			}
			
			public string getProcName() {
				return this.procName;
			}
			
			public string getVersion() {
				return this.version;
			}
			
			private void setProcName(string procName) {
				this.procName = procName;
				updateHash();
			}
					
			private void setVersion(string version) {
				this.version = version;
				updateHash();
			}
			
			private void updateHash() {
				hash = 17;
				// Combines the parts as 17*23+hash(name), then that value *23+hash(version). A
				// null name resets the value to 0 before the version is mixed in, and a null
				// version makes the final hash 0.
				hash = procName != null ? hash*23 + procName.GetHashCode() : 0; 
				hash = version != null ? hash*23 + version.GetHashCode() : 0;
			}

			public override bool Equals(object other)
			{
				if (other == null) return false;
				ProcessNameNVer otherObj = (ProcessNameNVer) other;
				// Equality compares both strings by value, matching the hash built from the same
				// two strings.
				return ((this.procName == otherObj.procName) && (this.version == otherObj.version));
			}

			public override int GetHashCode()
			{
				return hash;
			}
			
		}
		
		/// <summary>
		/// Bounds of the open day: the start is the first file's start time, and the end is
		/// 23:59:59 of that date.
		/// </summary>
		private DateTime _startTimeCurrDay = DEFAULT_START_TIME;
		private DateTime _endTimeCurrDay = DateTime.MinValue;
		private TimeSpan _totalTimeInFilesToday = TimeSpan.FromSeconds(0); // total time in the files that fall in the current day
		/// <summary>
		/// Maps lowercase module name to product version string for the file being processed;
		/// rebuilt for each file.
		/// </summary>
		private Dictionary<string, String> _mdlNmeToVrsn = new Dictionary<string, String>();
		
		//
		//------------------------------------------------------------------------------
		// <summary>
		//  Class to represent all the essential basic system information. This becomes the header of the file that
		//  is sent to the server for each plist file.
		// </summary>
		//------------------------------------------------------------------------------
		//
		internal class BasicSystemInfo {
			/// <summary>
			/// Sum of the capacities of the installed memory modules as reported by WMI, in bytes.
			/// </summary>
			internal ulong RAM_installed;
			internal string baseUTCOffset_sec = "";
			internal string locale = "";
			internal string OS_version = "";
			internal string OS_servicePack = "";
			internal string defaultBrowser = "n/a";
							
			/// <summary>
			/// Fills the fields in turn. If any step throws, the fields after it keep their
			/// defaults and a warning is logged, so the header is still written.
			/// </summary>
			public BasicSystemInfo()
			{
				try	{
					// UTC offset of the current local time in seconds; for example, an offset of
					// +5:30 gives 19800.
					TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now.ToLocalTime());
					baseUTCOffset_sec = offset.TotalSeconds.ToString();
					locale = Thread.CurrentThread.CurrentCulture.ToString();
					OS_version = Environment.OSVersion.Version.ToString();
					OS_servicePack = Environment.OSVersion.ServicePack.ToString();
					RAM_installed = countPhysicalMemory();
					defaultBrowser = getDefaultBrowser();
				}catch(Exception ex) {
					globalData.addmsg("Warning: Exception inside BasicSystemInfo(): "); 
					globalData.addmsg("   "+ex.ToString());
				}
			}
					
			public override string ToString()
			{
				StringBuilder outputBuilder = new StringBuilder();
				outputBuilder.Append("baseUTCOffset_sec="+this.baseUTCOffset_sec.ToString()+"\n");
				outputBuilder.Append("locale="+this.locale+"\n");
				outputBuilder.Append("OS_version="+this.OS_version+"\n");
				outputBuilder.Append("OS_servicePack="+this.OS_servicePack+"\n");
				outputBuilder.Append("RAM_installed="+this.RAM_installed.ToString()+"\n");
				outputBuilder.Append("default_browser="+this.defaultBrowser.ToString()+"\n");
				return outputBuilder.ToString();
			}
			
			private static ulong countPhysicalMemory()
			{
				// Queries WMI for each physical memory module and sums their capacities; the
				// result is 0 if none are returned.
				ManagementObjectSearcher mgmtSeacher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
				ManagementObjectCollection moCollection = mgmtSeacher.Get();
				ulong totalCapacity = 0;
				foreach (ManagementObject mo in moCollection) {
					totalCapacity += ((ulong)(mo["Capacity"]));
				}
				return totalCapacity;
			}
			
			private static string getDefaultBrowser() {
				string browser = "n/a";
				RegistryKey key = null;
				try
				{
					// Tries the per-user choice key first; its Progid value names the chosen
					// handler.
					key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice",false);
			 
					//if the path is invalid, use another method
					if (key == null)
					{
						// Fallback: the default value of the http open command line under the
						// classes root.
						key = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command");
						browser = key.GetValue(null, null).ToString();
					}
					else {
						browser = key.GetValue("Progid", null).ToString();
					}
				}
		        catch (Exception ex)
		        {
		        	// On failure browser stays n/a, and the finally block still closes the key.
		        	globalData.addmsg("ERROR: An exception of type: " + ex.GetType() + " occurred in method: " + ex.TargetSite);
		        }
		        finally {
		        	if (key != null) key.Close();
		        }
				
				//remove quotes
				return browser.Replace("\"", "");
			}
			
		}
		
		/// <summary>
		/// Closes the open day, writes the header, then one &lt;pList:start,end,total&gt; block per
		/// day with one CSV line per process, and closes the file. If no writer can be created it
		/// returns without writing, so nothing is copied either. A second call without new input
		/// does not duplicate the last day, because addADaysDataToMasterList checks membership
		/// first.
		/// </summary>
		public void saveProcessSummary(string directory, string pcSerialNum, string systemFirstBootDate, Interval.dtConfigInfo DTConfig)
		{
			if(this._procListCurrDay!=null) {
				addADaysDataToMasterList();
			}
			TextWriter writer = createWriterInDir(directory, PLIST_FILE_POSTFIX);
			// createWriterInDir signals failure by returning the shared TextWriter.Null instance,
			// so a reference comparison is enough.
			if(writer == TextWriter.Null)
				return;
				
			StringBuilder dailyDataBuilder;
			
			#region HEADER
			writer.Write(createFileHeader(pcSerialNum, systemFirstBootDate));
			#endregion

			foreach(DailyProcessList dailyProcList in this.listOf_DailyProcList){
				// The opening line of each block carries the day's start, its 23:59:59 end and the
				// summed clock time of its files.
				dailyDataBuilder = new StringBuilder("<pList:"+ inProperCSV(dailyProcList.startTimeInFile.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"))+","+inProperCSV(dailyProcList.endTimeInFile.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"))+","+inProperCSV(dailyProcList.totalTimeInFilesToday.ToString())+">\n");
				#region Internal INFO for each process
				Dictionary<ProcessNameNVer, ProcSmryData>.KeyCollection keys = dailyProcList.processList.Keys;
				foreach(ProcessNameNVer pnamenver in keys) {
					dailyDataBuilder.Append(inProperCSV(pnamenver.getProcName()) + "," + inProperCSV(pnamenver.getVersion()) + ",");
					dailyDataBuilder.Append(dailyProcList.processList[pnamenver].procSmryInOutputFormat(pnamenver));
					dailyDataBuilder.Append("\n");
				}
				#endregion
				dailyDataBuilder.Append("</pList>\n");
				
				writer.Write(dailyDataBuilder.ToString());
			}
			
			writer.Close();

			// Runs after Close so that the copy sees the complete file.
			copyPlistFileToUploadDir(directory, DTConfig);
		}

		
		/// <summary>
		/// Copies only when a config is given and upload saving is on. The upload folder under
		/// DirName is created if needed, and an existing copy is overwritten. Failures are logged,
		/// not thrown.
		/// </summary>
		private void copyPlistFileToUploadDir(string sourceDir, Interval.dtConfigInfo DTConfig)
		{
			if (DTConfig != null && DTConfig.SavePlistForUpload == Interval.dtConfigOption.dtIsON)
			{
				try
				{
					DirectoryInfo uploadDir = new DirectoryInfo(DTConfig.DirName + globalData.UPLOAD_DIR);
					if (!uploadDir.Exists)
						uploadDir.Create();
				
					// Copy the plist file to the upload directory.
					File.Copy(sourceDir + "\\" + this.pListFileName, DTConfig.DirName + globalData.UPLOAD_DIR + "\\" + this.pListFileName, true);
				}
				catch(Exception ex)
				{
					globalData.addmsg("Warning: Exception copying pList file: <" + this.pListFileName + "> to file: <" + DTConfig.DirName + globalData.UPLOAD_DIR + "\\" + this.pListFileName+  ">. Exception: <" + ex.Message + ">.");
				}
			}
		}
		/// <summary>
		/// Doubles any double quotes in the value and wraps it in double quotes
		/// if it contains a comma or a line break.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string inProperCSV(string s)
		{
			// Null and empty values pass through unchanged.
			if (string.IsNullOrEmpty(s))
				return s;
				
			StringBuilder sb = new StringBuilder(s.Length + 10);
			bool firstAndLastCharDoubleQuotes = false;
			
			// Only commas and line breaks cause wrapping. A value with only quotes gets them
			// doubled but stays unwrapped. Example: say "hi", ok becomes "say ""hi"", ok".
			if (s.Contains(",")
				|| s.Contains("\r")
				|| s.Contains("\n")
				) {
				firstAndLastCharDoubleQuotes  = true;
			}
			
			sb.Append(s);
			
			// double-up any double-quote characters
       		sb.Replace("\"", "\"\"");
       		
       		if (!firstAndLastCharDoubleQuotes){
       			return sb.ToString();// return immediately without quoting from the top
       		}
       		return "\"" + sb.ToString() +"\"";
		}
		
		
		/// <summary>
		/// Returns TextWriter.Null when the directory is null or missing or when the file cannot be
		/// created; on success the caller owns the writer and must close it.
		/// </summary>
		private TextWriter createWriterInDir(string directory, string filePostfix) {
			if(directory == null) {
				return TextWriter.Null;
			};// no writer gets returned if directory retrieval is not possible
					
			#region FILE_CREATION
		
			DateTime plDateTimeStr = DateTime.Now;
			
			DirectoryInfo dirInfo = new DirectoryInfo(directory);
			if (!dirInfo.Exists)
				return TextWriter.Null;

			// The file name is the current time in yyyy_MM_dd_hh_mm_ss form plus the postfix; hh
			// is the 12-hour hour.
			this.pListFileName = plDateTimeStr.ToString("yyyy_MM_dd_hh_mm_ss") + (filePostfix != null ? filePostfix : "");
			try
			{
				TextWriter plfWriter = new StreamWriter(directory + @"\" + this.pListFileName);
				return plfWriter;
			}
			catch(Exception ex)
			{
				globalData.addmsg("Warning: Exception creating " + this.pListFileName + ":"); 
				globalData.addmsg("   "+ex.ToString());
 
				return TextWriter.Null;
			}
			#endregion
		}
		
		/// <summary>
		/// Header lines use key=value form, and the columns line matches the field order written
		/// for each process.
		/// </summary>
		private string createFileHeader(string pcSerialNum, string systemFirstBootDate) {
			StringBuilder outputBuilder 
				= new StringBuilder("<header>\n");
			 
			outputBuilder.Append("serialNum="+pcSerialNum+"\n");
			outputBuilder.Append("firstBootDate="+systemFirstBootDate+"\n");
			// System details are gathered at save time, so they describe the machine producing the
			// summary.
			BasicSystemInfo systemInfo = new BasicSystemInfo();
			outputBuilder.Append(systemInfo.ToString());
			outputBuilder.Append("dailyHeader=startTime,endTime,totalTimeInFilesToday(sec)"+"\n");
			outputBuilder.Append("columns=processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,processDesc,processCompany"+"\n");
			outputBuilder.Append("</header>\n");
			return outputBuilder.ToString();
		}
		
		
		
		
		
		/// <summary>
		/// Adds the data of a read sample file to the summary of the day the file belongs to.
		/// </summary>
		public void incorporateASampleFile(smgr aSmplFlMgr) {
			// Ignores a missing reader, a reader without process data and a file with a zero start
			// time.
			if(aSmplFlMgr==null || aSmplFlMgr.Procs == null||aSmplFlMgr.hdr.starttime == 0)
				return;
			
			// A new day opens on the first file or when a file starts after the current day's
			// 23:59:59, and the finished day is saved first. Example: a day opened at 10:15 ends
			// at 23:59:59 that date, so a file starting at 00:05 the next date opens a new day. A
			// file starting before that end joins the current day.
			if(_startTimeCurrDay.Equals(DEFAULT_START_TIME) ||
				DateTime.FromFileTime(aSmplFlMgr.hdr.starttime).CompareTo(this._endTimeCurrDay)>0) {
					
				// A New Day has begun, so initialise the new Daily Process List
				if(this._procListCurrDay!=null) {
					addADaysDataToMasterList();
				}
				initDailyTempVars(aSmplFlMgr);
			}
					
			// Must run before addProcessDataToSmry, which looks up versions in the map built here.
			createMdlNmeToVrsn(aSmplFlMgr);
			
			// Clock time covered by the file is added to the total so far in the current day 
			this._totalTimeInFilesToday += DateTime.FromFileTime(aSmplFlMgr.hdr.endtime).Subtract(DateTime.FromFileTime(aSmplFlMgr.hdr.starttime));
			
			addProcessDataToSmry(aSmplFlMgr);
		}
		
		private void initDailyTempVars(smgr aSmplFlMgr) {
			this._startTimeCurrDay = DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);
			// A file starting at 10:15 gives an end of 23:59:59 on the same date.
			this._endTimeCurrDay = new DateTime(_startTimeCurrDay.Year, _startTimeCurrDay.Month, _startTimeCurrDay.Day, 23, 59, 59);
			
			this._totalTimeInFilesToday = TimeSpan.FromSeconds(0);
			this._procListCurrDay = new DailyProcessList();
		}
		
		/// <summary>
		/// Copies the day fields into the list object and appends it once; the reference check
		/// stops a repeated call from adding the same day twice.
		/// </summary>
		private void addADaysDataToMasterList() {
			// update total time on last day
			_procListCurrDay.startTimeInFile = this._startTimeCurrDay;
			this._procListCurrDay.endTimeInFile = this._endTimeCurrDay;
			this._procListCurrDay.totalTimeInFilesToday = this._totalTimeInFilesToday;
					
			// save last day data
			if(!this.listOf_DailyProcList.Contains(_procListCurrDay))
				this.listOf_DailyProcList.Add(_procListCurrDay);
		}
		
		/// <summary>
		/// Adds the process statistics of a sample file to the current day's summary.
		/// NOTE: Currently considering only File's Product Version.
		/// </summary>
		/// <param name="aSmplFlMgr"></param>
		private void addProcessDataToSmry(smgr aSmplFlMgr) {
			if(aSmplFlMgr.Procs==null || aSmplFlMgr.Procs.Length==0)
				return;
			
			DateTime filestart = DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);
			
			for(int i = 0;i<aSmplFlMgr.Procs.Length;i++) {
				procinfo_t actProcInfo = aSmplFlMgr.Procs[i];
				
				if((actProcInfo.flags & procBits.bitDummyProc)!=0) //skip dummy proc
					continue;
				
				// getting information about the module of the process
				if(actProcInfo.main_module<0||actProcInfo.main_module>=aSmplFlMgr.Modules.Length) {
					// A process whose main_module index is outside Modules is logged and skipped.
					globalData.addmsg("Bad main_module: " + actProcInfo.main_module);
					continue;
				}
				string __xActProcNme = aSmplFlMgr.Modules[actProcInfo.main_module].modname.ToLowerInvariant();
				string __xActProcFlNme = aSmplFlMgr.Modules[actProcInfo.main_module].filename;
				// The version comes from the current file's map; a name not found there uses
				// 0.0.0.0.
				string __xActProcVer = this._mdlNmeToVrsn.ContainsKey(__xActProcNme) ? _mdlNmeToVrsn[__xActProcNme] : DEFAULT_MODULE_VERSION;
				ProcessNameNVer procNmeNVer = new ProcessNameNVer(__xActProcNme, __xActProcVer);
 
 				
 				// Reuses the day's entry for this key or starts a new one; a new entry is stored
 				// by the assignment at the end of the loop.
 				ProcSmryData __xActProcData = _procListCurrDay.processList.ContainsKey(procNmeNVer)? _procListCurrDay.processList[procNmeNVer]: new ProcSmryData();
				
				__xActProcData.procType = actProcInfo.sid;
				// Kernel and user stats are counts of 100 ns, so 25,000,000 counts add 2.5
				// seconds.
				__xActProcData.cpuKernel_Sec += actProcInfo.stats[3]*0.0000001;
				__xActProcData.cpuUser_Sec +=  actProcInfo.stats[4]*0.0000001;
				__xActProcData.ioBytesRead += (ulong)actProcInfo.stats[0];
				__xActProcData.ioBytesWrite += (ulong)actProcInfo.stats[1];
				__xActProcData.ioBytesOther += (ulong)actProcInfo.stats[2];
				__xActProcData.pagefaults += (ulong)actProcInfo.stats[5];
				__xActProcData.processFileName = (__xActProcFlNme == null)?(""):(__xActProcFlNme);
				
				// Analyzing the recent time values of the process
				DateTime processStart, processEnd;
				// getting the start time of the process
				processStart = DateTime.FromFileTime(actProcInfo.starttime);
				if(!processStart.Equals(DateTime.MinValue)&&processStart.CompareTo(__xActProcData.firstStartTime)<0) {
					__xActProcData.firstStartTime = processStart;
				}
				// Derive the process end time and the time(in seconds) that the process was run
				processEnd = DateTime.FromFileTime((actProcInfo.endtime==0)?(long)(aSmplFlMgr.hdr.endtime):actProcInfo.endtime);
				// Only time inside the file is counted. Example: for a file covering 10:00 to
				// 11:00, a process started at 09:30 with endtime 0 adds 60 minutes, and one
				// running from 10:40 to 10:50 adds 10 minutes.
				if(processStart.CompareTo(filestart)<0){
					// Process was started before this sample file
					__xActProcData.totalTimeRun += (processEnd.Subtract(filestart));
				}else {
					__xActProcData.totalTimeRun += (processEnd.Subtract(processStart));
				}
				// Only starts at or after the file start count as runs, so a process seen again in
				// later files is not counted again.
				if(processStart.CompareTo(filestart)>=0)
					__xActProcData.numRuns++;
				this._procListCurrDay.processList[procNmeNVer] = __xActProcData;
			}
		}
		
		/// <summary>
		/// Cleared for each file. The first module with a given lowercase name wins, and names are
		/// lowered so the lookups in addProcessDataToSmry match regardless of case.
		/// </summary>
		private void createMdlNmeToVrsn(smgr aSmplFlMgr) {		
			this._mdlNmeToVrsn.Clear();
			// getting all module's version details
			if(aSmplFlMgr.Modules != null && aSmplFlMgr.Modules.Length!=0){
				for(int i = 0;i<aSmplFlMgr.Modules.Length;i++) {					
					if(aSmplFlMgr.Modules[i].modname!=null && !this._mdlNmeToVrsn.ContainsKey(aSmplFlMgr.Modules[i].modname.ToLowerInvariant())) {
						this._mdlNmeToVrsn[aSmplFlMgr.Modules[i].modname.ToLowerInvariant()] 
							= utils.cvtversion((uint)aSmplFlMgr.Modules[i].version.dwProductVersionMS,(uint)aSmplFlMgr.Modules[i].version.dwProductVersionLS);
					}
				}
				
			}
		}
		
		#region UT_CODE
		/// <summary>
		/// Console harness. It reads each non-summary sample file from a fixed folder in listed
		/// order and stops at the first read failure. It then saves with no config, so no upload
		/// copy is made.
		/// </summary>
		public static void Main(string[] args) {
			ProcessSmryMgr procSmryMgr = new ProcessSmryMgr();
			smgr smplMgr = new smgr();
			smgr.summary_t[] __xsmryTs = smplMgr.samplefiles(@"C:\COLLSVCDATA");
			Console.WriteLine("# of files read: "+__xsmryTs.Length);
			for(int __xI = 0;__xI<__xsmryTs.Length;__xI++) {
				if(!__xsmryTs[__xI].is_summary_file) {
					smgr tmpSmpMgr = new smgr();
					Console.WriteLine("Reading file: "+__xsmryTs[__xI].path);
					try {
						tmpSmpMgr.readfile(__xsmryTs[__xI].path);
						procSmryMgr.incorporateASampleFile(tmpSmpMgr);
					}catch(Exception ex) {
						globalData.addmsg("Warning: Exception reading " + __xsmryTs[__xI].path + ":"); 
						globalData.addmsg("   "+ex.ToString());
						return;
					}
				}
			}
			procSmryMgr.saveProcessSummary(@"C:\COLLSVCDATA", "", "01/01/2010 12:00:00", null);
			// Just added for keeping the console open after program exit
			Console.ReadKey();
		}
		#endregion UT_CODE
	}
}
