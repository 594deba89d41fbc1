/*
 * Builds the list of hardware diagnostic tools to show and runs the one the user picks.
 * GetHardwareDiagnosticTools calls GetAllHWDiagTools, which locates the diagnostic executable
 * folder, reads its INI files, registry and configuration, and sets paths in fields (command,
 * workPath, vhdlog, initest, the CPU fan install path). ExecuteHWDiagTool depends on those fields,
 * so the list must be built before a tool is run. ExecuteHardwareDiagnosticTool runs the tool on a
 * background thread under a state-manager lock, reads the result XML into overallresult, and
 * raises HWDiagFinishEvent on the UI dispatcher. A separate path starts the external disk
 * diagnostic through a WCF proxy and reports failure through SeagateFinishEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using System.IO;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;
using System.Runtime.InteropServices;
using System.Diagnostics;
using MiteVel.Utilities.KeyUtilities;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Threading;
using SeagateToolsDriver;

namespace AdvancedToolsBL
{
	/// <summary>
	/// Exported both as the interface and as the concrete type with a Shared policy, so the
	/// container hands every importer one instance, and they all share its path and result fields.
	/// </summary>
	[Export(typeof(IHardwareDiagnostic))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(HardwareDiagnosticBLPlugin))]
	public class HardwareDiagnosticBLPlugin:IHardwareDiagnostic
	{
		/// <summary>
		/// Static, so the folder found by GetVHDFolder is seen by every instance; it stays empty
		/// until GetAllHWDiagTools runs.
		/// </summary>
		static string VHDpath="";
		private string initest = string.Empty;
		private string command = "";
		/// <summary>
		/// Field initializers read VHDpath at construction, when it is usually still empty, so
		/// workPath and vhdlog only hold real paths once GetAllHWDiagTools overwrites them.
		/// </summary>
		private string workPath = VHDpath;
		private VCCommonFunc VCComm = VCCommonFunc.Instance;
		private string _strPragramDataPath = string.Empty;
		private string _oddFilePath = string.Empty;
		const string REGISTRY_KEY_CPUFANDIAGNOSTICS = @"SOFTWARE\Sony Corporation\PELVOVAN System Diagnostic\CPU Fan Diagnostic";
		const string LOGFILENAMENEW = @"\Sony Corporation\PELVOVAN Hardware Diagnostics\VHDlog\vhd_result.xml";
		const string LOGFILENAME = @"\VHDlog\vhd_result.xml";
		const string VHDFILENAME = @"\vhd.exe";
		const string MEDIACHECKFILENAME = @"\vhdMediachk.exe";
		const string OVERALLRESULT = "OverallResult";
		const string TESTNODENAME = "Test";
		const int DRIVE_CDROM = 5;
		/// <summary>
		/// Starts as the relative "\VHDlog\vhd_result.xml" when VHDpath is empty; ExecuteHWDiagTool
		/// may later replace it with the ProgramData log path, and that replacement persists for
		/// later runs.
		/// </summary>
		private string vhdlog = (VHDpath + "\\VHDlog\\vhd_result.xml");
		/// <summary>
		/// Result text of the last run ("Pass", "Fail", "Stopped", "N/A" or null), read by the
		/// finish handler and the metrics log.
		/// </summary>
		private string overallresult = null;
		private string _strCPUFanDiagInstallPath = string.Empty;
		private const string _strCPUFanDiagResultxmlPartPath = "\\Sony Corporation\\PELVOVAN System Diagnostic\\CPU Fan Diagnostic\\cfd_log.xml";

		/// <summary>
		/// AllowDefault means the import stays null when no export is available; the launch paths
		/// dereference it without a check.
		/// </summary>
		[Import(AllowRecomposition = true, AllowDefault = true)]
		private MiteVelToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc _highCommonFunc = null;

		#region API

		[DllImport("kernel32.dll")]
		public static extern uint GetDriveType(
		[MarshalAs(UnmanagedType.LPStr)] string lpRootPathName);

		[DllImport("KERNEL32")]
		private static extern int GetPrivateProfileString(
			   string section,
			   string key,
			   string def,
			   StringBuilder retVal,
			   int size,
			   string filePath);

		[DllImport("kernel32.dll")]
		private static extern bool GetDiskFreeSpaceEx(
   string lpDirectoryName,
   out ulong lpFreeBytesAvailable,
   out ulong lpTotalNumberOfBytes,
   out ulong lpTotalNumberOfFreeBytes);

		[DllImport("user32", CharSet = CharSet.Auto)]
		static extern bool SystemParametersInfo(
			int uAction,
			bool uParam,
			int lpvParam,
			int fuWinIni);

		// Sets the thread's execution requirements
		[DllImport("kernel32.dll")]
		static extern uint SetThreadExecutionState(uint esFlags);
		const int SPI_SETSCREENSAVEACTIVE = 17;
		const int SPI_GETSCREENSAVEACTIVE = 16;

		#endregion

		/// <summary>
		/// Abort Current Hardware Test
		/// </summary>
		public bool AbortCurrentHWTest()
		{
			var ret = false;
			// Forwards the abort request to the WCF agent's tool instance and returns its answer
			// unchanged.
			ret = AdvancedToolsBL.WcfAgent.AgentToolInstance.ToolInstance.AbortCurrentHWTest();
			return ret;
		} 

		#region IHardwareDiagnostic Members
		
		public Dictionary<MiteVelToolkit.HighPrivilegeCommonFunc.BatteryType, MiteVelToolkit.HighPrivilegeCommonFunc.BatterHealthStatusEnum> GetBatteryHealth()
		{
			// Resolves the privileged helper from the application service locator rather than
			// using the imported _highCommonFunc field.
			MiteVelToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc commonFunc = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();

			Dictionary<MiteVelToolkit.HighPrivilegeCommonFunc.BatteryType, MiteVelToolkit.HighPrivilegeCommonFunc.BatterHealthStatusEnum> health = commonFunc.GetBatteryHealth();

			return health;
		}

		public List<HWDiagName> GetHardwareDiagnosticTools()
		{
			// Rebuilds the full 19-entry table on every call, which also refreshes all path fields
			// as a side effect; names come back in enum order, filtered to the visible ones.
			HardwareDiagnosticTool[] allDiag = GetAllHWDiagTools();
			List<HWDiagName> visibleDiag = new List<HWDiagName>();
			for (int i = 0; i < allDiag.Length; i++)
			{
				if (allDiag[i].isVisible)
				{
					visibleDiag.Add(allDiag[i].name);
				}
			}

			return visibleDiag;
		}

		public event HWDiagFinishEventHandle HWDiagFinishEvent;
		public void ExecuteHardwareDiagnosticTool(HWDiagName tool)
		{
			// Runs on a background thread so the UI stays responsive; IsBackground lets process
			// exit end a test that is still running.
			Thread th = new Thread(() =>
				{
				  // If another diagnostic already holds the lock, the request is dropped silently
				  // and no finish event is raised.
				  if (!MiteVelToolkit.App.AppCore.AppCore.StateManager.RequestLock(this, MiteVelToolkit.StateManager.LockType.HardwareDiagnosticLock))
				  {
					  return;
				  }
				  ExecuteHWDiagTool(tool);
				  // Logs the raw overallresult string, which can be null when the tool never wrote
				  // one (for example, the branches that return early in ExecuteHWDiagTool).
				  MiteVelToolkit.Metrics.MetricsController.LogItem("Diagnostic", tool.ToString(), this.overallresult, null);
				  if (this.HWDiagFinishEvent != null)
				  {
					  // Invoke blocks this worker until the UI thread has run the handler, so the
					  // lock below is released only after subscribers have seen the result.
					  MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke(new Action(()=>
						  {
							  HWDiagTestResult result = HWDiagTestResult.Fail;
							  // Any unknown or null result falls through to default and keeps the
							  // initial Fail.
							  switch (this.overallresult)
							  {
								  case "Stopped":
									  result = HWDiagTestResult.Aborted;
									  break;
								  case "Pass":
									  result = HWDiagTestResult.Pass;
									  break;
								  case "Fail":
								  case "N/A":
									  result = HWDiagTestResult.Fail;
									  break;
								  default:
									  break;
							  }
							  // These three tools either launch an external program without
							  // reading a result, or are not handled in ExecuteHWDiagTool, so they
							  // are always reported as Pass.
							  if (tool == HWDiagName.MediaCheckTool || tool == HWDiagName.SystemMemoryTest || tool == HWDiagName.BatteryPackTest)
							  {
								  result = HWDiagTestResult.Pass;
							  }
							  if (this.HWDiagFinishEvent != null)
							  {
								  this.HWDiagFinishEvent(result);
							  }
						  }), DispatcherPriority.DataBind);
					  // The lock is released here after the handler runs, provided it is still
					  // held.
					  if (MiteVelToolkit.App.AppCore.AppCore.StateManager.IsLocked(MiteVelToolkit.StateManager.LockType.HardwareDiagnosticLock))
					  {
						  MiteVelToolkit.App.AppCore.AppCore.StateManager.ReleaseLock(MiteVelToolkit.StateManager.LockType.HardwareDiagnosticLock);
					  }
				  }
				  
			  });
			th.IsBackground = true;
			th.Start();
		}

		private void GetProgramDataPath()
		{
			try
			{
				MiteVelToolkit.KnownPath.KnownPathManager kpm = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.KnownPath.KnownPathManager>();
				_strPragramDataPath = kpm.GetKnownPath(MiteVelToolkit.KnownPath.KnownPathManager.PathEnum.ProgramData);
			}
			catch
			{
				// Fallback used when the known-path service cannot be resolved or throws.
				_strPragramDataPath = @"C:\ProgramData";
			}
			
		}

		private string GetVHDFolder()
		{
			string path1 = "c:\\program files\\sony\\pelvovan recovery\\plugins\\vhd.exe";
			string path2 = "c:\\program files (x86)\\sony\\pelvovan recovery\\plugins\\vhd.exe";
			string path3 = "c:\\windows\\sonysys\\pelvovan recovery\\plugins\\vhd.exe";
			string vhdpath = string.Empty;
			// The checks do not stop at the first match, so a later existing path overrides an
			// earlier one; if all three exist, path3 wins.
			if (File.Exists(path1))
			{
				vhdpath = path1;
			}
			if (File.Exists(path2))
			{
				vhdpath = path2;
			}
			if (File.Exists(path3))
			{
				vhdpath = path3;
			}
			// Returns the containing folder of vhd.exe, or an empty string when none of the three
			// exists.
			if (vhdpath != string.Empty)
			{
				FileInfo fileinfo = new FileInfo(vhdpath);
				vhdpath = fileinfo.Directory.ToString();
			}
			return vhdpath;
		}


		private string IniReadValue(string Section, string Key)
		{
			try
			{
				StringBuilder temp = new StringBuilder(255);
				// Reads from whatever file initest points to at call time; the buffer holds 255
				// characters, so longer values come back truncated, and a missing key yields "".
				int i = GetPrivateProfileString(Section, Key, "", temp, 255, initest);
				return temp.ToString();
			}
			catch (Exception ex)
			{
				string errmsg = ex.Message;
				return "";
			}
		}

		private void SetVHDandSeagate(bool advance, ref HardwareDiagnosticTool[] tools)
		{
			string OS = string.Empty;
			// Major.Minor string, e.g. 6.2 or 10.0; only a string containing "6.2" takes the first
			// branch.
			OS = System.Environment.OSVersion.Version.Major.ToString() + "." + System.Environment.OSVersion.Version.Minor.ToString();
			if (OS.Contains("6.2")) //win8
			{
				SetVHDandSeagateForWIN8(advance, ref tools);
			}
			else
			{
				SetVHDandSeagateNormal(advance, ref tools);
			}
		}

		private void SetVHDandSeagateForWIN8(bool advance, ref HardwareDiagnosticTool[] tools)
		{   

			// Both entries are hidden first, so at most one of 12 and 13 ends up visible.
			tools[12].isVisible = false;
			tools[13].isVisible = false;

			// Entry 13 needs both the configuration flag and either the region enum value 5388 or
			// the advanced setting; otherwise entry 12 falls back to vhd.exe existing.
			if (LaunchFeatureIsEnbale("AdvancedTools", "EnableSeagate") && (5388 == (int)VCComm.GetRegionEnumValue() || advance))
			{
				tools[13].isVisible = true;
			}
			else
			{
                try
                {
                    if (File.Exists(VHDpath + VHDFILENAME))
                    {
                        tools[12].isVisible = true;
                    }                
                }
                catch (Exception)
                {
                    tools[12].isVisible = false;
                    tools[13].isVisible = false;
                }				
			}
			
		}

		private void SetVHDandSeagateNormal(bool advance, ref HardwareDiagnosticTool[] tools)
		{
			// Region value 5388 or the advanced setting always selects entry 13; otherwise entry
			// 12 is shown only if vhd.exe exists, and neither is shown if it does not.
			if (5388 == (int)VCComm.GetRegionEnumValue())
			{
				tools[12].isVisible = false;
				tools[13].isVisible = true;
			}
			else
			{
				if (advance)
				{
					tools[12].isVisible = false;
					tools[13].isVisible = true;
				}
				else
				{
					try
					{
						if (File.Exists(VHDpath + VHDFILENAME))
						{
							tools[12].isVisible = true;
							tools[13].isVisible = false;
						}
						else
						{
							tools[12].isVisible = false;
							tools[13].isVisible = false;
						}
					}
					catch (Exception)
					{
						tools[12].isVisible = false;
						tools[13].isVisible = false;
					}
				}

			}
		}

		private void SetHWTest(ref HardwareDiagnosticTool[] tools)
		{
			try
			{
				// Reads module count NUM, then MODULE_0 through MODULE_(NUM-1); an empty or
				// non-numeric NUM makes Convert.ToInt32 throw, the catch swallows it, and no
				// module entries become visible.
				string NUMS;
				NUMS = IniReadValue("INDIVINUM", "NUM");
				int num = Convert.ToInt32(NUMS);

				for (int i = 0; i < num; i++)
				{

					string TESTFILE = IniReadValue("MODULE_" + i.ToString(), "TESTFILE");
					// Each known TESTFILE name turns on its fixed table index; unknown names are
					// ignored and duplicates only set the same flag again.
					switch (TESTFILE)
					{
						case "cpu.dll":
						{
							tools[0].isVisible = true;
							break;
						}
						case "video.dll":
						{
							tools[1].isVisible = true;
							break;
						}
						case "cdrom.dll":
						{
							tools[2].isVisible = true;
							break;
						}
						case "dvdrom.dll":
						{
							tools[3].isVisible = true;
							break;
						}
						case "lan.dll":
						{
							tools[7].isVisible = true;
							break;
						}
						case "usb.dll":
						{
							tools[5].isVisible = true;
							break;
						}
						case "pcmcia.dll":
						{

							tools[6].isVisible = true;
							break;
						}
						case "memorystick.dll":
						{
							tools[4].isVisible = true;
							break;
						}
						case "bdrom.dll":
						{
							tools[9].isVisible = true;
							break;
						}
						case "odd.dll":
						{
							// The optical disc entry needs SupportODD to return exactly 1;
							// GetAllHWDiagTools hides it again when advanced diagnostics are off.
							if (1 == SupportODD())
							{
								tools[15].isVisible = true;
							}
							break;
						}
						case "sd.dll":
						{
							tools[17].isVisible = true;
							break;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// get value from reg
		/// </summary>
		private string GetRegValue(string strSubKey, string strItem)
		{
			string ret = string.Empty;
			if (!string.IsNullOrEmpty(strSubKey) && !string.IsNullOrEmpty(strItem))
			{
				try
				{
					// Opens HKLM read-only; a missing key leaves the result empty, and a value
					// that is not a string comes back as null through the "as" cast.
					RegistryKey subKey = Registry.LocalMachine.OpenSubKey(
					strSubKey, false);
					if (subKey != null)
					{
						ret = subKey.GetValue(strItem) as string;
						subKey.Close();
					}
				}
				catch (Exception)
				{
					ret = string.Empty;
				}
			}

			return ret;
		}

		private void LaunchProgram(string strCmdLine)
		{
			// Quotes the executable path and appends the switch, e.g. "...\plugins\vhd.exe" /cpu,
			// with command set by GetAllHWDiagTools.
			string cmd = "\"" + command + "\"" + " " + strCmdLine;
			MiteVel.Utilities.VCUtilities.FileSecurity.FileSecurityManager fsmanager = new MiteVel.Utilities.VCUtilities.FileSecurity.FileSecurityManager();
			// A decrypted copy of the launcher batch file runs the command in the console session
			// with workPath as its directory and this process's id, then the copy is deleted.
			string CmdProgramPath = fsmanager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
			_highCommonFunc.CreateProcessInConsoleSession(CmdProgramPath, cmd, workPath,true,Process.GetCurrentProcess().Id);
			fsmanager.DeleteDecryptFile(CmdProgramPath);
		}

		public bool LaunchFeatureIsEnbale(string FeatureName, string ConfigValue)
		{
			bool ret = false;
			string strFlag = string.Empty;
			MiteVelToolkit.App.IConfigManager configmanager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.App.IConfigManager>();
			if (null != configmanager)
			{
				// The default is "false"; if the config manager cannot be resolved, strFlag stays
				// empty and the result is false.
				strFlag = configmanager.GetConfig(FeatureName, ConfigValue, "false");
			}
			// Case-insensitive, so "TRUE" or "True" also enable the feature; any other value
			// disables it.
			if (string.Equals(strFlag.ToLowerInvariant(), "true"))
			{
				ret = true;
			}

			return ret;
		}
		private HardwareDiagnosticTool[] GetAllHWDiagTools()
		{
			// Index i holds enum value i, so the fixed indices used below are enum values, and the
			// table assumes HWDiagName has at least 19 members starting at 0.
			HardwareDiagnosticTool[] tools = new HardwareDiagnosticTool[19];
			for (int i = 0; i < 19; i++)
			{
				tools[i] = new HardwareDiagnosticTool();
				tools[i].name = (HWDiagName)i;
				tools[i].isVisible = false;
			}

			// These assignments are what later launches and log reads depend on, so
			// ExecuteHWDiagTool must not run before this method.
			VHDpath = GetVHDFolder();
			_oddFilePath = string.Format("{0}{1}", VHDpath, "\\ODDDiagchk.exe");
			command = string.Format("{0}{1}", VHDpath, VHDFILENAME);
			workPath = VHDpath;
			vhdlog = string.Format("{0}{1}", VHDpath, LOGFILENAME);
			GetProgramDataPath();
			// initest points at the module list while SetHWTest runs; it is repointed to
			// diagpcmcia.ini afterwards, so this order matters.
			initest = string.Format("{0}{1}", VHDpath, "\\vhdlang\\ENU\\initest.ini");

			string diagpcmcia = string.Format("{0}{1}", VHDpath, "\\diagpcmcia.ini");
			SetHWTest(ref tools);

			// Entry 8 is always shown.
			tools[8].isVisible = true;

			if ((!MiteVelToolkit.PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale()) && (!MiteVelToolkit.PELVOVANUpdateCheckMgr.LaunchPELVOVANUpdateAppIsEnbale()))
			{
				tools[18].isVisible = true;
			}
			string diagpcmciaPath;

			// When diagpcmcia.ini exists, it overrides entry 6: nController "0" hides it, and any
			// other value, including a missing key (""), shows it.
			if (File.Exists(diagpcmcia) == true)
			{
				initest = diagpcmcia;
				diagpcmciaPath = IniReadValue("Settings", "nController");
				if (diagpcmciaPath == "0")
					tools[6].isVisible = false;
				else
					tools[6].isVisible = true;
			}


			MiteVelToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc commonFunc = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();
			// Battery Check tool is visible only when a battery exists
			if ((commonFunc.IsBatteryExist() == true))
			{
				tools[10].isVisible = true;

			}
			else
			{
				tools[10].isVisible = false;
			}
			bool advance = false;
			 
			AdvancedToolsAPI.IHDDConfigSettingManager imanager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<AdvancedToolsAPI.IHDDConfigSettingManager>();
			advance = imanager.GetConfigSetting().ShowAdvancedDiagnostics;

			//check cpu fan diag path in registor
			_strCPUFanDiagInstallPath = GetRegValue(REGISTRY_KEY_CPUFANDIAGNOSTICS, "InstallPath");
			// Entry 11 needs an InstallPath registry value naming an existing file and the
			// advanced setting.
			if (!string.IsNullOrEmpty(_strCPUFanDiagInstallPath))
			{
				if (File.Exists(_strCPUFanDiagInstallPath) && advance)
				{
					tools[11].isVisible = true;
				}
			}

			SetVHDandSeagate(advance, ref tools);

			tools[14].isVisible = VCCommonFunc.IsFeatureAvailable("ESupportSearch");
			// Overrides any visibility SetHWTest gave entry 15.
			if (!advance)
			{
				tools[15].isVisible = false;
			}
			if (File.Exists(VHDpath + MEDIACHECKFILENAME))
			{
				tools[16].isVisible = true;
			}
			return tools;
		}

		private bool ExecuteHWDiagTool(HWDiagName tool)
		{
			// Each switch value names the module vhd.exe should run; branches that return early
			// skip the launch and the log read below.
			string parameter = "/cpu";
			bool ret = false;
			bool bvhdlogreturn = false;
			overallresult = null;
			switch (tool)
			{
				case HWDiagName.CPUTest://"CPU Test":
				{
					parameter = "/cpu";
					break;
				}

				case HWDiagName.HardDiskDriveTest://"HDD Test"
				{
					parameter = "/hdd";
					break;
				}

				case HWDiagName.VideoTest://"Video Test"
				{
					parameter = "/video";
					break;
				}

				case HWDiagName.CDDriveTest://"CD-ROM Drive Test":
				{
					parameter = "/cdrom";
					break;
				}
				case HWDiagName.DVDDriveTest://"DVD-ROM Drive Test")
				{
					parameter = "/dvdrom";
					break;
				}
				case HWDiagName.MemoryStickTest://"Memory Stick Test"
				{
					parameter = "/memorystick";
					break;
				}
				case HWDiagName.USBTest://"USB Test")
				{
					parameter = "/usb";
					break;
				}
				case HWDiagName.PCCardTest://"PC Card Test"
				{
					parameter = "/pcmcia";
					break;
				}
				case HWDiagName.LANTest://"LAN Test")
				{
					parameter = "/lan";
					break;
				}
				case HWDiagName.SystemMemoryTest://"System Memory Test")
				{
					// The system memory test runs the Windows scheduler directly and returns true
					// without reading any result, leaving overallresult null.
					string strMdshedFilePath = @"c:\windows\System32\MdSched.exe";
					string strMdshedFileDir = @"c:\windows\System32";
					string stdshed = strMdshedFilePath;
					MiteVel.Utilities.VCUtilities.FileSecurity.FileSecurityManager fsmanager = new MiteVel.Utilities.VCUtilities.FileSecurity.FileSecurityManager();
					string CmdProgramPath = fsmanager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
					_highCommonFunc.CreateProcessInConsoleSession(CmdProgramPath, stdshed, strMdshedFileDir, true);
					fsmanager.DeleteDecryptFile(CmdProgramPath);
					return true;
				}
				case HWDiagName.BluRayTest://"Blu-ray Drive Test"
				{
					parameter = "/bdrom";
					break;
				}
				case HWDiagName.CpuFanDiagnostic://"CPU Fan Diagnostic":
				{
					return LaunchCPUFD();
				}
				case HWDiagName.OpticalDiscConvirmationTool://"OpticalDiscConvirmationTool":
					{
						parameter = "/odd";
						break;
					}
				case HWDiagName.MediaCheckTool://"MediaCheckTool":
				{
					// Launched at lower privilege with no arguments; no result is read.
					_highCommonFunc.LaunchProgramWithLowerPrivilege(VHDpath + MEDIACHECKFILENAME, "", "", true);
					return true;
				}
				case HWDiagName.SdMmcDiagTest:
					{
						parameter = "/sd";
						break;
					}
				default:
					{
						return false;
					}
			}

			LaunchProgram(parameter);

			XMLWrapper xmlReader = new XMLWrapper();
			// The ProgramData log takes priority over the log under the tool folder, and once
			// found it replaces vhdlog for later runs.
			string path = _strPragramDataPath + LOGFILENAMENEW;
			if (File.Exists(path))
			{
				vhdlog = path;
				bvhdlogreturn = true;
			}
			else if (File.Exists(vhdlog))
			{
				bvhdlogreturn = true;
			}

			// Reads OverallResult from the document's last child; only "Pass" returns true, and a
			// missing, unloadable or empty log records "N/A".
			if (bvhdlogreturn && xmlReader.LoadXmlFile(vhdlog))
			{
				bool isHasNode = xmlReader.LastChild2();
				if (isHasNode)
				{
					overallresult = xmlReader.GetAttrValue(OVERALLRESULT);

					if (overallresult == "Pass")
					{
						ret = true;
					}
					else
					{
						ret = false;
					}
				}
				else
				{
					ret = false;
					overallresult = "N/A";
				}
			}
			else
			{
				ret = false;
				overallresult = "N/A";
			}

			return ret;
		}

		/// <summary>
		/// if launch cpu fan diagnostic is successfull, return true
		/// </summary>
		private bool LaunchCPUFD()
		{
			bool isSuccessful = false;
			string workDir = Directory.GetParent(_strCPUFanDiagInstallPath).ToString();
			string strArg = @"""" + _strCPUFanDiagInstallPath + @"""";

			// The external flag is set only for the duration of the launch and cleared right after
			// it.
			MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(true);
			_highCommonFunc.LaunchProgramWithLowerPrivilege(_strCPUFanDiagInstallPath, "", "", true);
			MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(false);

			string strPragramDataPath = string.Empty;
			try
			{
				MiteVelToolkit.KnownPath.KnownPathManager kpm = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.KnownPath.KnownPathManager>();
				strPragramDataPath = kpm.GetKnownPath(MiteVelToolkit.KnownPath.KnownPathManager.PathEnum.ProgramData);
			}
			catch
			{
				strPragramDataPath = "C:\\ProgramData";
			}

			string cpufandiaglogpath = strPragramDataPath + _strCPUFanDiagResultxmlPartPath;
			// Success means the fan log exists, not that the test passed; its verdict goes into
			// overallresult from the first child node.
			if (File.Exists(cpufandiaglogpath))
			{
				XMLWrapper xmlReader = new XMLWrapper();
				xmlReader.LoadXmlFile(cpufandiaglogpath);
				overallresult = xmlReader.FirstChild().GetAttrValue(OVERALLRESULT);
				isSuccessful = true;
			}

			return isSuccessful;
		}

		private int SupportODD()
		{
			int ret = 0;
			if (!string.IsNullOrEmpty(_oddFilePath))
			{
				if (File.Exists(_oddFilePath))
				{
					// Runs the checker hidden and blocks until it exits; its exit code is the
					// answer, and SetHWTest treats only 1 as supported.
					ProcessStartInfo info = new ProcessStartInfo(_oddFilePath);
					info.WindowStyle = ProcessWindowStyle.Hidden;
					var vProcess = Process.Start(info);
					while (!vProcess.HasExited)
					{
						vProcess.WaitForExit();
					}
					ret = vProcess.ExitCode;
				}
				else
				{
					// A missing checker counts as supported (1); an empty path returns 0.
					ret = 1;
				}
			}
			return ret;
		}

		public bool IsEnoughSpace()
		{
			bool ret = true;
			ulong FreeBytesAvailable = 0;
			ulong TotalNumberOfBytes = 0;
			ulong TotalNumberOfFreeBytes = 0;
			ulong freespace = 1024 * 1024;
			// Takes the drive of the current directory, e.g. "D:\work" becomes "D:\".
			string strdrv = System.Environment.CurrentDirectory.Split(':')[0] + @":\";
			GetDiskFreeSpaceEx(strdrv, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
			// Threshold is 1 MiB (1024 * 1024 = 1048576 bytes) of space available to the caller.
			if (FreeBytesAvailable < freespace)
			{
				ret = false;
			}
			return ret;
		}
		#endregion

		#region Seagate Diagnostic

		public void StartSeagateHDDDiag(bool isShortTest)
		{
			AdvancedToolsBL.HardwareDiagnostic.SeagateWcf.SeagateProxy proxy = new AdvancedToolsBL.HardwareDiagnostic.SeagateWcf.SeagateProxy();
			// The proxy wait is attempted only after the admin service opens; failure of either
			// reports SERVICE_EXCEPTION with an empty report number.
			if (VCCommonFunc.Instance.OpenVCAdminServic()
				&& AdvancedToolsBL.HardwareDiagnostic.SeagateWcf.SeagateProxy.WaitForWcf(ref proxy))
			{
				proxy.StartSeagateHDDDiag(isShortTest);
				// The proxy is aborted right after the start call rather than closed.
				proxy.Abort();
			}
			else
			{
				PublishSeagateFinishEvent(FinishStatus.SERVICE_EXCEPTION, "");
			}
		}

		public void AbortSeagateDiagnostic()
		{
		}

		public bool ExportSeagateReportToHTML(int seagateReport, string fileName)
		{
			return false;
		}

		public event SeagateFinishEventHandle SeagateFinishEvent;

		public event ProgressbarEventHandle SetProgressbarEvent;

		public event StatusTextEventHandle SetStatusTextEvent;

		public event ShowDlgBoxEventHandle ShowDlgBoxEvent;

		SeageteTool seagate = null;

		public void PublishSeagateFinishEvent(FinishStatus status, string reportFileNum)
		{
			if (SeagateFinishEvent != null)
			{
				// Invoke runs the handler synchronously on the UI thread, and any exception it
				// throws is swallowed there.
				MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke(new Action(()=>{
					try
					{
						SeagateFinishEvent(status, reportFileNum);
					}
					catch
					{
					}
				
				}), System.Windows.Threading.DispatcherPriority.DataBind);
				
			}
		}
		private bool IsSeageteCancel = false;
		#endregion
	}
}
