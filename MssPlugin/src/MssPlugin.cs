/*
 * Wraps an external security-scanner executable and a companion console program behind
 * integer-returning calls whose results are the APIErrorCode constants. MssPlugin is the entry
 * layer: it catches every exception, refuses work while its _isScanRunning flag is set, and runs
 * scans on a worker thread that reports back through a ScanCallback. CMssInterface starts the
 * scanner process with command-line switches and reads the saved scan result, while CMsc finds the
 * console program through the registry and starts it with a page argument. SetMssAppDir should
 * come first, since it configures the install directory and the scan-result path used by the later
 * queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Threading;
namespace MssPlugin
{
	/// <summary>
	/// Holds the scanner objects and the id of the last process it started, which AbortScan uses to
	/// kill that process.
	/// </summary>
	internal class CMssInterface
	{
		public bool IsGood {
			get {
				return m_mss.IsGood();
			}
		}
		/// <summary>
		/// Because m_processid is static, building any new instance, as SetMssAppDir does on every
		/// call, resets the id that all instances share to -1.
		/// </summary>
		public CMssInterface()
		{
			m_mss = new CMssv3();
			m_msc = new CMsc();
			m_mssScanResult = new CMssv3ScanResult();
			resetProcesId();
		}
		
		/// <summary>
		/// Builds an unstarted, windowless process; UseShellExecute must stay false, or redirecting
		/// standard output and error is not allowed.
		/// </summary>
		protected Process getProcessInfo(string appPath)
		{
			Process p = new Process();
			p.StartInfo.FileName = appPath;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.EnableRaisingEvents = true;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.UseShellExecute = false;
			return p;
		}
		protected void resetProcesId()
		{
			m_processid = -1;
		}
		
		/// <summary>
		/// Returns ERROR_MSS_SUCCESS as soon as the process starts when isWaitForExit is false;
		/// otherwise it blocks until exit and returns the process exit code, which callers read as
		/// an APIErrorCode value.
		/// </summary>
		private int launchMSS(string cmdline, bool isWaitForExit)
		{
			if ( !this.m_mss.IsGood() )
				return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
			Process proc = getProcessInfo(this.m_mss.GetMssAppPath());
			// The startup DLL always comes first, so Scan builds "<dll> /nosplash /silentscan" and
			// LauncMss builds "<dll> " with an empty switch list.
			proc.StartInfo.Arguments = this.m_mss.GetStartupDll() + " " + cmdline;
			proc.Start();
			// Asynchronous reads drain both redirected streams, so the child does not stall on a
			// full pipe while WaitForExit blocks.
			proc.BeginOutputReadLine();
			proc.BeginErrorReadLine();
			// The id is recorded even for launches that are not waited on, so AbortScan can also
			// kill a GUI started by FixIssues or LauncMss.
			m_processid = proc.Id;
			if ( !isWaitForExit )
				return APIErrorCode.ERROR_MSS_SUCCESS;
			proc.WaitForExit();
			// Only a launch that was waited on clears the id; otherwise it keeps pointing at the
			// last process started.
			resetProcesId();
			return proc.ExitCode;
		}
		
		/// <summary>
		/// The scan-result path is copied from the configured installation whether Configure
		/// succeeds or not, and QuerySecurityStatus and GetThreatCount read their results from it.
		/// </summary>
		public int SetMssInstallDir(string dir)
		{
			int ret = this.m_mss.Configure(dir);
			this.m_mssScanResult.ScanResultXMLPath = this.m_mss.GetScanXMlPath();
			return ret;
		}
		//Perform scan
		public int Scan()
		{
			//Hide GUI while scanning.
			return launchMSS("/nosplash /silentscan", true);
		}
		/*
		 * Update MSS virus def files
		 */
		public int Update()
		{
			//Hide GUI while updating.
			return launchMSS("/nosplash /silentUpdate", true);
		}
		
		// Abort the scan
		public int AbortScan()
		{
			// -1 means no launch is on record, either because none happened or because the last
			// waited launch has exited.
			if( m_processid == -1 )
				return APIErrorCode.ERROR_MSS_INVALID_PARAMETER;
			try {
				// If the scan is being waited on in BeginScan, killing it releases that
				// WaitForExit, and the killed process's exit code then runs through BeginScan's
				// switch.
				Process p = Process.GetProcessById(m_processid);
				p.Kill();
				p.WaitForExit();
			} catch( Win32Exception ) {
				return APIErrorCode.ERROR_MSS_INVALID_PARAMETER;
			} catch( InvalidOperationException ) {
				return APIErrorCode.ERROR_MSS_INVALID_PARAMETER;
			}
			return APIErrorCode.ERROR_MSS_SUCCESS;
		}
		
		// Get Machine Security Status
		public int QuerySecurityStatus(out int machineStatus)
		{
			machineStatus = 0;
			if( !this.m_mss.IsGood() )
				return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
			
			// The result is read again on every query, so a scan finished since the last call is
			// picked up.
			this.m_mssScanResult.ReadOfflineResult();
			if ( !this.m_mssScanResult.IsFileExists )
				return APIErrorCode.ERROR_MSS_SCAN_NEEDED;
			
			if( this.m_mssScanResult.IsGood ) {
				//only for MSS plugin, did not check for EULA
				machineStatus = this.m_mssScanResult.SecurityStatus;
				return APIErrorCode.ERROR_MSS_SUCCESS;
			}
			else
				return APIErrorCode.ERROR_MSS_INTERNAL;
		}
		
		//Setting the language from the managed code
		public int SetMssLang(int localeID)
		{
			if( !this.m_mss.IsGood() )
				return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
			// SetMssLang(1033), for example, finds "en-us" and stores RequestedLanguage=en-us and
			// LanguageID=1033; an id not in the map, such as 1064, returns
			// ERROR_MSS_INVALID_PARAMETER with nothing saved.
			MSSLanguageMap lanmap = new MSSLanguageMap();
			if ( !lanmap.Map.ContainsKey(localeID) )
				return APIErrorCode.ERROR_MSS_INVALID_PARAMETER;
			String isolang = lanmap.Map[localeID];
			return this.m_mss.SaveUserSetting("RequestedLanguage", isolang.ToString(), "LanguageID", localeID.ToString());
		}
		
		/// <summary>
		/// Chooses a program to start from the status bits. For 0x00000108
		/// (AVMultiple|FWIsZenleRen) the multiple-product test wins, and the scanner opens its
		/// result view. For 0x00000101 (both IsZenleRen bits, with no account or out-of-date bits)
		/// the console desktop opens.
		/// </summary>
		public int FixIssues(int securityStatus)
		{
			if( !this.m_mss.IsGood() )
				return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
			
			//Multiple AV or firewall products: show the scan result
			if(((securityStatus & SecurityStatusMasks.AVMultiple) != 0) ||
				((securityStatus & SecurityStatusMasks.FWMultiple) != 0)) {
				return launchMSS("/SilentScanShowResult", false);//Launch Mss GUI
			}
			// These flags only gate the account and update checks below; an expired or out-of-date
			// bit without either IsZenleRen bit still goes to the scan result.
			bool bAV = false, bFw = false;
			if((securityStatus & SecurityStatusMasks.AVIsZenleRen) != 0) {
				bAV = true;
			}
			if((securityStatus & SecurityStatusMasks.FWIsZenleRen) != 0) {
				bFw = true;
			}
			
			// Account problems come before out-of-date. 0x00000011 (AVIsZenleRen|AVOutOfDate)
			// opens the update check, and 0x00000031 opens the account page. A status with neither
			// IsZenleRen bit falls through to the scan result.
			if((bAV == true) || (bFw == true)) {
				if((securityStatus & SecurityStatusMasks.AVExpired) != 0 ||	//Subscription expired
					(securityStatus & SecurityStatusMasks.AVDeactivated) != 0 ||	//AV-Deactivated
					(securityStatus & SecurityStatusMasks.AVOutOfGrace) != 0 ||	//Subscription Out of grace
					(securityStatus & SecurityStatusMasks.FWExpired) != 0 ||		//Subscription expired
					(securityStatus & SecurityStatusMasks.FWDeactivated) != 0 ||	//Firewall not activated
					(securityStatus & SecurityStatusMasks.FWOutOfGrace) != 0)	//Subscription Out of grace
				{
					//Launch MSC with activation wizard
					return m_msc.LaunchSubscription();
				}
				else
				{
					//Launch MSC with update wizard
					if((securityStatus & SecurityStatusMasks.AVOutOfDate) != 0 || (securityStatus & SecurityStatusMasks.FWOutOfDate) != 0)
						return m_msc.LaunchUpdate();
					else
						return m_msc.LaunchMSCDesktop();
				}
			}
			else
				return launchMSS("/SilentScanShowResult", false);//Launch Mss GUI
		}
		// Get number of threats in the machine
		public int GetThreatCount(out int virusCount, out int webCount)
		{
			// The counts are zeroed first, so any early return leaves both out values at 0.
			virusCount = 0;
			webCount = 0;
			
			if( !this.m_mss.IsGood() )
				return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
			
			this.m_mssScanResult.ReadOfflineResult();
			if ( !this.m_mssScanResult.IsFileExists )
				return APIErrorCode.ERROR_MSS_SCAN_NEEDED;
			
			if( this.m_mssScanResult.IsGood ) {
				//only for MSS plugin, did not check for EULA
				virusCount = this.m_mssScanResult.VirusCount;
				webCount = this.m_mssScanResult.WebThreatCount;
				return APIErrorCode.ERROR_MSS_SUCCESS;
			}
			else
				return APIErrorCode.ERROR_MSS_INTERNAL;
		}
		
		/// <summary>
		/// Opens the scanner with only the startup DLL as its argument and does not wait for it.
		/// </summary>
		public int LauncMss()
		{
			return launchMSS("", false);
		}
		/// <summary>
		/// Receives its XML path from SetMssInstallDir and is refilled by ReadOfflineResult on each
		/// query.
		/// </summary>
		protected CMssv3ScanResult m_mssScanResult;
		protected IMcMss m_mss;
		protected IMcMsc m_msc;
		/// <summary>
		/// Static, so every CMssInterface reads and overwrites the same process id.
		/// </summary>
		private static int m_processid;
	}
	/// <summary>
	/// Maps Windows locale ids to the language strings that SetMssLang stores. Dictionary.Add
	/// throws on a repeated key, so each id may appear only once, though two ids may share a
	/// string, as 2074 and 3098 do.
	/// </summary>
	public class MSSLanguageMap {
		public MSSLanguageMap()
		{
			mss_LanguageMap = new Dictionary<int, string>();
			this.mss_LanguageMap.Add(0 , "Neutral");
			this.mss_LanguageMap.Add(1025 , "ar");
			this.mss_LanguageMap.Add(1026 , "bg");
			this.mss_LanguageMap.Add(1027, "ca");
			this.mss_LanguageMap.Add(1028 , "zh-tw");
			this.mss_LanguageMap.Add(1029 , "cs");
			this.mss_LanguageMap.Add(1030 , "da");
			this.mss_LanguageMap.Add(1031 , "de");
			this.mss_LanguageMap.Add(1032 , "el");
			this.mss_LanguageMap.Add(1033 , "en-us");
			this.mss_LanguageMap.Add(1034 , "es");
			this.mss_LanguageMap.Add(1035 , "fi");
			this.mss_LanguageMap.Add(1036 , "fr");
			this.mss_LanguageMap.Add(1037 , "he");
			this.mss_LanguageMap.Add(1038 , "hu");
			this.mss_LanguageMap.Add(1039 , "is");
			this.mss_LanguageMap.Add(1040 , "it");
			this.mss_LanguageMap.Add(1041 , "ja");
			this.mss_LanguageMap.Add(1042 , "ko");
			this.mss_LanguageMap.Add(1043 , "nl");
			this.mss_LanguageMap.Add(1044 , "no");
			this.mss_LanguageMap.Add(1045 , "pl");
			this.mss_LanguageMap.Add(1046 , "pt-br");
			this.mss_LanguageMap.Add(1047 , "rm");
			this.mss_LanguageMap.Add(1048 , "ro");
			this.mss_LanguageMap.Add(1049 , "ru");
			this.mss_LanguageMap.Add(1050 , "hr");
			this.mss_LanguageMap.Add(1051 , "sk");
			this.mss_LanguageMap.Add(1052 , "sq");
			this.mss_LanguageMap.Add(1053 , "sv");
			this.mss_LanguageMap.Add(1054 , "th");
			this.mss_LanguageMap.Add(1055 , "tr");
			this.mss_LanguageMap.Add(1056 , "ur");
			this.mss_LanguageMap.Add(1057 , "in");
			this.mss_LanguageMap.Add(1058 , "uk");
			this.mss_LanguageMap.Add(1059 , "be");
			this.mss_LanguageMap.Add(1060 , "sl");
			this.mss_LanguageMap.Add(1061 , "et");
			this.mss_LanguageMap.Add(1062 , "lv");
			this.mss_LanguageMap.Add(1063 , "lt");
			this.mss_LanguageMap.Add(1065 , "fa");
			this.mss_LanguageMap.Add(1066 , "vi");
			this.mss_LanguageMap.Add(1069 , "eu");
			this.mss_LanguageMap.Add(1070,  "sb");
			this.mss_LanguageMap.Add(1071 , "mk");
			this.mss_LanguageMap.Add(1072 , "sx");
			this.mss_LanguageMap.Add(1073 , "ts");
			this.mss_LanguageMap.Add(1074 , "tn");
			this.mss_LanguageMap.Add(1076 , "xh");
			this.mss_LanguageMap.Add(1077 , "zu");
			this.mss_LanguageMap.Add(1078 , "af");
			this.mss_LanguageMap.Add(1080 , "fo");
			this.mss_LanguageMap.Add(1081 , "hi");
			this.mss_LanguageMap.Add(1082 , "mt");
			this.mss_LanguageMap.Add(1084 , "gd");
			this.mss_LanguageMap.Add(1085 , "ji");
			this.mss_LanguageMap.Add(1086 ,"ms");
			this.mss_LanguageMap.Add(2049 , "ar-iq");
			this.mss_LanguageMap.Add(2052 , "zh-cn");
			this.mss_LanguageMap.Add(2055 , "de-ch");
			this.mss_LanguageMap.Add(2057 , "en-gb");
			this.mss_LanguageMap.Add(2058 , "es-mx");
			this.mss_LanguageMap.Add(2060 , "fr-be");
			this.mss_LanguageMap.Add(2064 , "it-ch");
			this.mss_LanguageMap.Add(2067 , "nl-be");
			this.mss_LanguageMap.Add(2070 , "pt");
			this.mss_LanguageMap.Add(2072 , "ro-mo");
			this.mss_LanguageMap.Add(2073 , "ru-mo");
			this.mss_LanguageMap.Add(2074 , "sr-sp");
			this.mss_LanguageMap.Add(2077 , "sv-fi");
			this.mss_LanguageMap.Add(3073 , "ar-eg");
			this.mss_LanguageMap.Add(3076 , "zh-hk");
			this.mss_LanguageMap.Add(3079 , "de-at");
			this.mss_LanguageMap.Add(3081 , "en-au");
			this.mss_LanguageMap.Add(3082 , "es-es");
			this.mss_LanguageMap.Add(3084 , "fr-ca");
			this.mss_LanguageMap.Add(3098 , "sr-sp");
			this.mss_LanguageMap.Add(4097 , "ar-ly");
			this.mss_LanguageMap.Add(4100 ,"zh-sg");
			this.mss_LanguageMap.Add(4103 , "de-lu");
			this.mss_LanguageMap.Add(4105 , "en-ca");
			this.mss_LanguageMap.Add(4106 , "es-gt");
			this.mss_LanguageMap.Add(4108 , "fr-ch");
			this.mss_LanguageMap.Add(5121 , "ar-dz");
			this.mss_LanguageMap.Add(5127 , "de-li");
			this.mss_LanguageMap.Add(5129,  "en-nz");
			this.mss_LanguageMap.Add(5130 , "es-cr");
			this.mss_LanguageMap.Add(5132 , "fr-lu");
			this.mss_LanguageMap.Add(6145 , "ar-ma");
			this.mss_LanguageMap.Add(6153,  "en-ie");
			this.mss_LanguageMap.Add(6154 , "es-pa");
			this.mss_LanguageMap.Add(7169 , "ar-tn");
			this.mss_LanguageMap.Add(7177,  "en-za");
			this.mss_LanguageMap.Add(7178 , "es-do");
			this.mss_LanguageMap.Add(8193 , "ar-om");
			this.mss_LanguageMap.Add(8201,  "en-jm");
			this.mss_LanguageMap.Add(8202 , "es-ve");
			this.mss_LanguageMap.Add(9217 , "ar-ye");
			this.mss_LanguageMap.Add(9226, "es-co");
			this.mss_LanguageMap.Add(10241 , "ar-sy");
			this.mss_LanguageMap.Add(10249 , "en-bz");
			this.mss_LanguageMap.Add(10250 , "es-pe");
			this.mss_LanguageMap.Add(11265 , "ar-jo");
			this.mss_LanguageMap.Add(11273 , "en-tt");
			this.mss_LanguageMap.Add(11274 , "es-ar");
			this.mss_LanguageMap.Add(12289 , "ar-lb");
			this.mss_LanguageMap.Add(12298 , "es-ec");
			this.mss_LanguageMap.Add(13313 , "ar-kw");
			this.mss_LanguageMap.Add(13322 , "es-cl");
			this.mss_LanguageMap.Add(14337 , "ar-ae");
			this.mss_LanguageMap.Add(14346 , "es-uy");
			this.mss_LanguageMap.Add(15361 , "ar-bh");
			this.mss_LanguageMap.Add(15370 , "es-py");
			this.mss_LanguageMap.Add(16385 , "ar-qa");
			this.mss_LanguageMap.Add(16394 , "es-bo");
			this.mss_LanguageMap.Add(17418 , "es-sv");
			this.mss_LanguageMap.Add(18442 , "es-hn");
			this.mss_LanguageMap.Add(19466 , "es-ni");
			this.mss_LanguageMap.Add(20490 , "es-pr");
		}
		public Dictionary<int, string> Map {
			get {
				return this.mss_LanguageMap;
			}
		}
		private Dictionary<int, string> mss_LanguageMap;
	}
	/**
	 * Utility functions for MSS Plug-in
	 */
	static class Utility
	{
		/// <summary>
		/// Turns a full path such as "HKEY_LOCAL_MACHINE\SOFTWARE\..." into an opened key, or
		/// returns null. Null comes back for an empty path, a path with no backslash, any root
		/// other than HKEY_LOCAL_MACHINE, or any subkey that fails to open.
		/// </summary>
		internal static RegistryKey GetRegistryKey(string registryPath)
		{
			RegistryKey rKey = null;
			try {
				if (!String.IsNullOrEmpty(registryPath) && registryPath.Contains(@"\")) {
					String[] keys = registryPath.Split(new String[] { @"\" }, StringSplitOptions.None);
					if (keys.Length > 0) {
						switch (keys[0]) {
							case "HKEY_LOCAL_MACHINE":
								// A path naming Wow6432Node starts from the 64-bit view of the
								// hive, and the Wow6432Node segment is then opened as an ordinary
								// subkey in the loop below.
								if (registryPath.Contains("Wow6432Node")) {
									rKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
								} else {
									rKey = Registry.LocalMachine;	
								}
								break;
							default:
								break;
						}
						if (rKey != null) {
							// A missing subkey makes OpenSubKey return null, and the next step
							// then throws; the catch turns that into a null result. For
							// "HKEY_LOCAL_MACHINE\SOFTWARE\ZenleRen\MSC" the split gives 4 parts,
							// and SOFTWARE, ZenleRen and MSC are opened in turn.
							for (int i = 1; i < keys.Length; i++) {
								// OpenSubKey with a name alone opens the key read-only, so the
								// returned key can be read but not written.
								rKey = rKey.OpenSubKey(keys[i]);
							}
						}
					}
				}
			} catch (Exception) {
				//Eat the exception and pass a null value
				rKey = null;
			}
			return rKey;
		}
		/**
		 * Returns True if sucessful,
		 */
		internal static bool SetFstateValue(string fstateFilePath, string iniKey1, string iniValue1, string iniKey2, string iniValue2)
		{
			// Both values go into the "SecurityScan" section, and Flush runs only after both are
			// set; any exception along the way returns false.
			bool ret = true;
			try {
				INIFile fstate = new INIFile(fstateFilePath);
				fstate.SetValue("SecurityScan", iniKey1, iniValue1);
				fstate.SetValue("SecurityScan", iniKey2, iniValue2);
				fstate.Flush();
			} catch (Exception) {
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Maps the reported version to a WinOS value. On NT, 5.0 is Windows2000 and other 5.x is
		/// WindowsXP, and 6.0 is WindowsVista while any other 6.x, such as 6.1 or 6.2, is Windows7.
		/// Major versions above 6, and 9x minors other than 0, 10 or 90, stay UnKnown.
		/// </summary>
		public static WinOS CurrentOS {
			get {
				WinOS winops;
				try {
					OperatingSystem os = System.Environment.OSVersion;
					Version winver = os.Version;
					winops = WinOS.UnKnown;
					if (os.Platform == System.PlatformID.Win32Windows) {
						switch (winver.Minor) {
							case 0:
								winops = WinOS.Windows95;
								break;
							case 10:
								winops = WinOS.Windows98;
								break;
							case 90:
								winops = WinOS.WindowsMe;
								break;
						}
					} else if (os.Platform == System.PlatformID.Win32NT) {
						switch (winver.Major) {
							case 3:
							case 4:
								winops = WinOS.WindowsNT;
								break;
							case 5:
								if (winver.Minor == 0)
									winops = WinOS.Windows2000;
								else
									winops = WinOS.WindowsXP;
								break;
							case 6:
								if (winver.Minor == 0)
									winops = WinOS.WindowsVista;
								else
									winops = WinOS.Windows7;
								break;
						}
					}
				} catch (Exception) {
					winops = WinOS.UnKnown;
				}
				return winops;
			}
		}
	}
	//Security status bits
	public class SecurityStatusMasks
	{
		/// <summary>
		/// The low byte holds antivirus bits and the next byte holds firewall bits in the same
		/// order, so each FW mask is its AV mask shifted left by 8 (AVMultiple 0x8, FWMultiple
		/// 0x800).
		/// </summary>
		public const int AVIsZenleRen = 0x00000001;
		public const int AVInstalled = 0x00000002;
		public const int AVDisabled = 0x00000004;
		public const int AVMultiple = 0x00000008;
		public const int AVOutOfDate = 0x00000010;
		public const int AVExpired = 0x00000020;
		public const int AVOutOfGrace = 0x00000040;
		public const int AVDeactivated = 0x00000080;
		
		public const int FWIsZenleRen = 0x00000100;
		public const int FWInstalled = 0x00000200;
		public const int FWDisabled = 0x00000400;
		public const int FWMultiple = 0x00000800;
		public const int FWOutOfDate = 0x00001000;
		public const int FWExpired = 0x00002000;
		public const int FWOutOfGrace = 0x00004000;
		public const int FWDeactivated = 0x00008000;
		
		public const int SAInstalled = 0x00010000;
		public const int SADontCare = 0x00020000;
		
		public const int AvInfection = 0x00040000;
		public const int SAInfection = 0x00080000;
		public const int SSReserved = 0x00100000;
	}
	//Error code from API
	public class APIErrorCode
	{
		/// <summary>
		/// Return codes for every public call; no constant has the value 4.
		/// </summary>
		public const int ERROR_MSS_SUCCESS = 0;
		public const int ERROR_MSS_SCAN_NEEDED = 1;
		public const int ERROR_MSS_UPDATE_NEEDED = 2;
		public const int ERROR_MSS_NO_INTERNET = 3;
		public const int ERROR_MSS_INSTALL_CORRUPT = 5;
		public const int ERROR_MSS_UPDATE_FAILED = 6;
		public const int ERROR_MSS_INVALID_PARAMETER = 7;
		public const int ERROR_MSS_SCAN_RUNNING = 8;
		public const int ERROR_MSS_INTERNAL = 9;
		public const int ERROR_NO_ISSUES_TOFIX = 10;
		public const int ERROR_MSS_NO_EULA = 11;
		public const int ERROR_MSS_ALREADY_RUNNING = 12;
		public const int ERROR_MSS_NOTSUPPORTED = 13;
		public const int ERROR_MSS_WINDOWS = 14;
	}
	
	/// <summary>
	/// Public surface of the plugin. Each call turns any exception into ERROR_MSS_INTERNAL, and
	/// every call except SetMssAppDir, SetLocale and AbortScan returns ERROR_MSS_SCAN_RUNNING while
	/// a scan or update is in progress.
	/// </summary>
	public class MssPlugin
	{
		public MssPlugin()
		{
			m_Mss = new CMssInterface();
		}
		// Set MSS's installation directory
		public int SetMssAppDir(string appDirName)
		{
			try {
				// The interface is replaced before the argument is checked, so even an empty name
				// discards earlier configuration; a null name throws on Length and returns
				// ERROR_MSS_INTERNAL.
				m_Mss = new CMssInterface();
				if( appDirName.Length == 0 )
					return APIErrorCode.ERROR_MSS_INVALID_PARAMETER;
				return m_Mss.SetMssInstallDir(appDirName);
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		public int SetLocale(int localeID)
		{
			try {
				return m_Mss.SetMssLang(localeID);
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		
		//Get Machine Security Status
		public int QuerySecurityStatus(out int securityStatus)
		{
			securityStatus = 0;
			try {
				//Check if we are scanning
				if (this._isScanRunning == true) {
					return APIErrorCode.ERROR_MSS_SCAN_RUNNING;
				}
				return m_Mss.QuerySecurityStatus(out securityStatus);
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		
		public int Scan(ScanCallback scanCallBack)
		{
			try {
				//Check if we are scanning
				if (this._isScanRunning == true) {
					return APIErrorCode.ERROR_MSS_SCAN_RUNNING;
				}
				if ( !this.m_Mss.IsGood )
					return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
				// The flag is set on the caller's thread before the worker starts, so a second
				// Scan made right after this one returns ERROR_MSS_SCAN_RUNNING.
				this._isScanRunning = true;
				this._scanCallBack = scanCallBack;
				// Scan returns ERROR_MSS_SUCCESS as soon as the thread starts, and the outcome
				// arrives only through the callback. _isScanRunning is set here before the thread
				// starts, and again inside BeginScan.
				System.Threading.Thread scanThreadItem = new Thread(BeginScan);
				scanThreadItem.Start();
			} catch (Exception) {
				// Clears the flag only if starting the thread fails; otherwise BeginScan owns
				// clearing it.
				this._isScanRunning = false;
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
			return APIErrorCode.ERROR_MSS_SUCCESS;
		}
		
		//Stop running scan
		public int AbortScan()
		{
			try {
				// Needs no scan-running check, since killing the running scan is its purpose; any
				// exception thrown inside the interface becomes ERROR_MSS_INTERNAL here.
				return this.m_Mss.AbortScan();
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		
		//Fix Issues based on the SystemSecurityStatus
		public int FixIssues(int securityStatus)
		{
			try {
				//Check if we are scanning
				if (this._isScanRunning == true) {
					return APIErrorCode.ERROR_MSS_SCAN_RUNNING;
				}
				return this.m_Mss.FixIssues(securityStatus);
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		
		//Update MSS V3
		public int Update()
		{
			try {
				if (this._isScanRunning == true) {
					return APIErrorCode.ERROR_MSS_SCAN_RUNNING;
				}
				if ( !this.m_Mss.IsGood )
					return APIErrorCode.ERROR_MSS_INSTALL_CORRUPT;
				// Update blocks the calling thread until the scanner exits, and the flag keeps
				// other calls out until then.
				this._isScanRunning = true;
				int retval = this.m_Mss.Update();
				this._isScanRunning = false;
				return retval;
			} catch (Exception) {
				this._isScanRunning = false;
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		//GetScanResults
		public int GetThreatCount(out int virusCount, out int webCount)
		{
			virusCount = webCount = 0;
			try {
				//Check if we are scanning
				if (this._isScanRunning == true) {
					return APIErrorCode.ERROR_MSS_SCAN_RUNNING;
				}
				return this.m_Mss.GetThreatCount(out virusCount, out webCount);
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		//Lanuch MSS
		public int LauncMss()
		{
			try {
				//Check if we are scanning
				if (this._isScanRunning == true) {
					return APIErrorCode.ERROR_MSS_SCAN_RUNNING;
				}
				return this.m_Mss.LauncMss();
			} catch (Exception) {
				return APIErrorCode.ERROR_MSS_INTERNAL;
			}
		}
		
		
		/// <summary>
		/// Does nothing when no callback was given, and always returns ERROR_MSS_SUCCESS whether a
		/// callback ran or not.
		/// </summary>
		protected int CallBackParent(int errorcode)
		{
			if (_scanCallBack != null) {
				_scanCallBack(errorcode);
			}
			return APIErrorCode.ERROR_MSS_SUCCESS;
		}
		
		/// <summary>
		/// Runs on the worker thread, and again on that same thread after a successful update. It
		/// maps the scanner's exit code to the value passed to the callback. Exit codes not listed
		/// in the switch, including ERROR_MSS_INSTALL_CORRUPT from an install that has gone bad,
		/// are reported as ERROR_MSS_SCAN_NEEDED.
		/// </summary>
		protected void BeginScan()
		{
			try {
				_isScanRunning = true;
				//Notify parent of starting scan
				this.CallBackParent(3);
				int scanstat = this.m_Mss.Scan();
				// The flag must be cleared before the switch, because BeginUpdateAndScan calls
				// Update, which would otherwise return ERROR_MSS_SCAN_RUNNING and report an update
				// failure.
				_isScanRunning = false;
				switch (scanstat) {
					case APIErrorCode.ERROR_MSS_SUCCESS:
						CallBackParent(APIErrorCode.ERROR_MSS_SUCCESS);
						break;
					case APIErrorCode.ERROR_MSS_UPDATE_NEEDED:
						this.BeginUpdateAndScan();
						break;
					case APIErrorCode.ERROR_MSS_NO_INTERNET:
						CallBackParent(5);
						break;
					case APIErrorCode.ERROR_MSS_NO_EULA:
						CallBackParent(7);
						break;
					default:
						CallBackParent(APIErrorCode.ERROR_MSS_SCAN_NEEDED);
						break;
				}
			} catch (Exception) {
				_isScanRunning = false;
				this.CallBackParent(APIErrorCode.ERROR_MSS_SCAN_NEEDED);
			}
		}
		
		/// <summary>
		/// Runs on the scan thread. After a successful update it waits 6000 ms and calls BeginScan
		/// again. If that scan again exits with ERROR_MSS_UPDATE_NEEDED, the update-and-scan cycle
		/// repeats.
		/// </summary>
		protected void BeginUpdateAndScan()
		{
			//notify parent we started updating
			this.CallBackParent(4);
			//call the update
			int updstat = this.Update();
			// Any code other than success, including ERROR_MSS_SCAN_RUNNING or an update exit
			// code, is reported to the callback as ERROR_MSS_UPDATE_FAILED.
			if (updstat == APIErrorCode.ERROR_MSS_SUCCESS) {
				System.Threading.Thread.Sleep(6000);
				this.BeginScan();
			} else {
				CallBackParent(APIErrorCode.ERROR_MSS_UPDATE_FAILED);
			}
		}
		private CMssInterface m_Mss;
		protected ScanCallback _scanCallBack;
		/// <summary>
		/// Shared by the caller's thread and the scan thread; it is set by Scan, BeginScan and
		/// Update and cleared when each of them finishes.
		/// </summary>
		private bool _isScanRunning;
	}
	
	
	/// <summary>
	/// Starts the console program with one argument naming the page to open, and never waits for it
	/// to exit.
	/// </summary>
	public class CMsc : IMcMsc
	{
		/// <summary>
		/// Same windowless, non-shell process settings as CMssInterface.getProcessInfo.
		/// </summary>
		protected Process GetMscProcessInfo(string appPath)
		{
			Process p = new Process();
			p.StartInfo.FileName = appPath;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.EnableRaisingEvents = true;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.UseShellExecute = false;
			return p;
		}
		//returns APIErrorCode
		protected int launchMSC(string cmdline)
		{
			// An empty path means the registry lookup failed, and no process is started.
			string appPath = this.GetMscAppPath();
			if (appPath.Length == 0)
				return (APIErrorCode.ERROR_MSS_INTERNAL);
			Process proc = GetMscProcessInfo(appPath);
			proc.StartInfo.Arguments = cmdline;
			// Success means only that the process started; its exit is not tracked.
			proc.Start();
			return (APIErrorCode.ERROR_MSS_SUCCESS);
		}
		/*
			Get MSC registry location which contains the agent directory
		*/
		public string GetMscRegLocation()
		{
			return @"HKEY_LOCAL_MACHINE\SOFTWARE\ZenleRen\MSC";
		}
		
		/// <summary>
		/// The path is cached after the first successful lookup. A failed lookup returns "" and
		/// caches nothing, so the next call reads the registry again.
		/// </summary>
		public string GetMscAppPath()
		{
			if (String.IsNullOrEmpty(m_AppPath)) {
				RegistryKey MSCKey = Utility.GetRegistryKey(GetMscRegLocation());
				if (MSCKey == null) {
					return "";//Should not happen
				}
				object agentdir = MSCKey.GetValue("Agent Dir");
				if ((agentdir == null) || String.IsNullOrEmpty(agentdir.ToString())) {
					return "";//Should not happen
				}
				// Builds the executable path from the "Agent Dir" registry value, so a value of
				// "C:\Agent" gives "C:\Agent\mcagent.exe".
				m_AppPath = Path.Combine(agentdir.ToString(), "mcagent.exe");
			}
			return m_AppPath;
		}//GetMscAppPath
		
		/// <summary>
		/// Passes the same "my_account" argument as LaunchSubscription.
		/// </summary>
		public int LaunchActivation()
		{
			return launchMSC("my_account");
		}
		public int LaunchUpdate()
		{
			return launchMSC("update_check");
		}
		public int LaunchSubscription()
		{
			return launchMSC("my_account");
		}
		public int LaunchMSCHome()
		{
			return launchMSC("home");
		}
		public int LaunchMSCDesktop()
		{
			return launchMSC("/desktopicon");
		}
		protected string m_AppPath;
	}
	
}
