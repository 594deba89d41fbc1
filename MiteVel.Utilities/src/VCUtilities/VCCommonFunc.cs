using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml;
using Microsoft.Win32;
using MiteVelToolkit.APIs;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// The functions the parts share: the product's registry values, the language folder and its
    /// texts, the region, starting the suite's services and other programs. Instance is the one
    /// the program set (a program that runs in another language builds its own with the
    /// language folder); without one, it is made for the user's region and culture.
    /// </summary>
    public class VCCommonFunc
    {
        /// <summary>The product's values: HKLM\SOFTWARE\&lt;maker&gt;\PELVOVAN Care.</summary>
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        private const string REGISTRY_SUB_KEY_METRICS = @"SOFTWARE\Sony Corporation\Metrics";
        private const string DEFAULT_REGION_FOLDER = @"US\en-US";
        private const string AGENT_SERVICE = "VCAgent";
        private const string ADMIN_SERVICE = "VCAdmin";

        /// <summary>The updater's program below Program Files (the 32-bit one on a 64-bit system).</summary>
        private const string VU5_START_PATH = @"Sony\PELVOVAN Update 5\PELVOVANUpdt.exe";

        /// <summary>
        /// The recovery tools (VCR) below Program Files, among them the one that checks the
        /// recovery partition (P1), whose exit code is the state; and their registry key.
        /// </summary>
        private const string VCR_PATH = @"Sony\PELVOVAN Care Recovery";
        private const string CHECK_P1_FILE = "CheckRecoveryPartition.exe";
        private const string REGISTRY_SUB_KEY_VCR = @"SOFTWARE\Sony Corporation\PELVOVAN Care Recovery";
        private const int RECOVERY_PARTITION_NOT_FOUND = 8;

        /// <summary>Countries by the code of their sales region, as GetRegionEnumValue gives it.</summary>
        public enum CountryCode
        {
            USA = 5388
        }

        private static VCCommonFunc _instance;
        private static readonly object _instanceLock = new object();

        private readonly string _languagePath;
        private readonly Dictionary<string, XmlDocument> _resources = new Dictionary<string, XmlDocument>(StringComparer.OrdinalIgnoreCase);
        private string _cultureFolder;
        private string _regionFolder;

        /// <summary>
        /// languagePath is a language folder such as Contact\langregion\US\en-US; its name is the culture
        /// and its parent's the region unless CultureFolder and RegionFolder are set. With
        /// loadResources the language's text files are read now rather than on first use.
        /// </summary>
        public VCCommonFunc(string languagePath, bool loadResources)
        {
            _languagePath = (languagePath ?? string.Empty).TrimEnd('\\', '/');
            string[] parts = _languagePath.Split('\\', '/');
            _cultureFolder = parts[parts.Length - 1];
            if (parts.Length > 1)
            {
                _regionFolder = parts[parts.Length - 2] + "\\" + _cultureFolder;
            }
            if (loadResources && Directory.Exists(_languagePath))
            {
                foreach (string file in Directory.GetFiles(_languagePath, "*.resx"))
                {
                    GetResources(Path.GetFileNameWithoutExtension(file));
                }
            }
        }

        public static VCCommonFunc Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new VCCommonFunc(VCPathManager.LangRegionFolderPath + UserRegionFolder(), false);
                    }
                    return _instance;
                }
            }
            set
            {
                lock (_instanceLock)
                {
                    _instance = value;
                }
            }
        }

        /// <summary>The language folder, without a closing separator.</summary>
        public string LanguagePath
        {
            get { return _languagePath; }
        }

        /// <summary>The culture of the language folder, such as en-US.</summary>
        public string CultureFolder
        {
            get { return _cultureFolder; }
            set { _cultureFolder = value; }
        }

        /// <summary>The region and culture, such as US\en-US.</summary>
        public string RegionFolder
        {
            get { return _regionFolder; }
            set { _regionFolder = value; }
        }

        public string CurrentCulture
        {
            get { return _cultureFolder; }
        }

        /// <summary>The default language of the default region.</summary>
        public string DefaultLangPath
        {
            get { return VCPathManager.LangRegionFolderPath + DEFAULT_REGION_FOLDER; }
        }

        /// <summary>
        /// The default language of this region: its first language folder, or the default
        /// language when the region has none.
        /// </summary>
        public string CurRegionDefLangPath
        {
            get
            {
                try
                {
                    string regionPath = VCPathManager.LangRegionFolderPath + RegionName;
                    string first = Directory.GetDirectories(regionPath).OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault();
                    if (first != null)
                    {
                        return first;
                    }
                }
                catch (Exception)
                {
                }
                return DefaultLangPath;
            }
        }

        /// <summary>Set once the first start of the suite on this machine has been recorded.</summary>
        public bool FirstBootFlag { get; set; }

        private string RegionName
        {
            get
            {
                string region = string.IsNullOrEmpty(_regionFolder) ? DEFAULT_REGION_FOLDER : _regionFolder;
                return region.Split('\\', '/')[0];
            }
        }

        private static string UserRegionFolder()
        {
            try
            {
                string culture = CultureInfo.CurrentUICulture.Name;
                if (!string.IsNullOrEmpty(culture))
                {
                    return new RegionInfo(culture).TwoLetterISORegionName + "\\" + culture;
                }
            }
            catch (ArgumentException)
            {
            }
            return DEFAULT_REGION_FOLDER;
        }

        #region texts of the language folder
        /// <summary>
        /// The text of key in the language folder's file (resourceFile.resx, data elements by name),
        /// or an empty string when the file or the key is missing.
        /// </summary>
        public string ReadResourceValue(string resourceFile, string key)
        {
            XmlDocument resources = GetResources(resourceFile);
            if (resources == null || string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            foreach (XmlElement data in resources.GetElementsByTagName("data"))
            {
                if (data.GetAttribute("name") == key)
                {
                    XmlNode value = data.SelectSingleNode("value");
                    return value != null ? value.InnerText : string.Empty;
                }
            }
            return string.Empty;
        }

        private XmlDocument GetResources(string resourceFile)
        {
            lock (_resources)
            {
                XmlDocument resources;
                if (!_resources.TryGetValue(resourceFile ?? string.Empty, out resources))
                {
                    try
                    {
                        string file = Path.Combine(_languagePath, resourceFile + ".resx");
                        if (File.Exists(file))
                        {
                            resources = new XmlDocument { XmlResolver = null };
                            resources.Load(file);
                        }
                    }
                    catch (Exception)
                    {
                        resources = null;
                    }
                    _resources[resourceFile ?? string.Empty] = resources;
                }
                return resources;
            }
        }
        #endregion

        #region region
        /// <summary>
        /// The sales region of the region folder: VOU for the Americas, VOJ for Japan, VOC for
        /// China, VOAP for the rest of Asia and the Pacific, VOE for the rest.
        /// </summary>
        public Region GetRegionEnumValue()
        {
            switch (RegionName.ToUpperInvariant())
            {
                case "US":
                case "CA":
                case "LA":
                case "BR":
                case "MX":
                    return Region.VOU;
                case "JP":
                    return Region.VOJ;
                case "CN":
                    return Region.VOC;
                case "AP":
                case "AU":
                case "NZ":
                case "HK":
                case "TW":
                case "KR":
                case "SG":
                case "MY":
                case "TH":
                case "ID":
                case "PH":
                case "IN":
                    return Region.VOAP;
                default:
                    return Region.VOE;
            }
        }
        #endregion

        #region registry
        /// <summary>The product's value as text, or an empty string when it isn't set.</summary>
        public static string GetRegistryValue(string strItem)
        {
            return ReadValue(REGISTRY_SUB_KEY_MITEVEL, strItem);
        }

        /// <summary>A value of the recovery tools (VCR), such as InstallFlg.</summary>
        public static string GetVCRRegistryValue(string strItem)
        {
            return ReadValue(REGISTRY_SUB_KEY_VCR, strItem);
        }

        public static bool IsRegistryValueExistent(string strItem)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL))
                {
                    return key != null && key.GetValue(strItem) != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Writes the product's value as a string; needs the rights to write HKLM.</summary>
        public static bool SetRegistryValue(string strItem, string strValue)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REGISTRY_SUB_KEY_MITEVEL))
                {
                    key.SetValue(strItem, strValue ?? string.Empty, RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the value is gone afterwards (also when it wasn't there).</summary>
        public static bool DeleteRegistryValue(string strValue)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(strValue, false);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes a key below the product's key with all it holds.</summary>
        public static bool DeleteRegistrySubKeyTree(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true))
                {
                    if (key != null)
                    {
                        key.DeleteSubKeyTree(strValue, false);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or creates the metrics value strItem: a value already stored is handed back in GUID;
        /// otherwise GUID (a new one when it is empty) is stored.
        /// </summary>
        public static bool SetMetricsRegistryValue(string strItem, ref string GUID)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REGISTRY_SUB_KEY_METRICS))
                {
                    string stored = key.GetValue(strItem) as string;
                    if (!string.IsNullOrEmpty(stored))
                    {
                        GUID = stored;
                        return true;
                    }
                    if (string.IsNullOrEmpty(GUID))
                    {
                        GUID = Guid.NewGuid().ToString();
                    }
                    key.SetValue(strItem, GUID, RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Creates the key strKey under HKLM, the mark of an installed patch.</summary>
        public bool SelfhealSetRegistry(string strKey)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(strKey))
                {
                    return key != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the suite was installed over the previous version (value VA8Upgrade is 1).</summary>
        public static bool IsVA8Uupgrade()
        {
            return GetRegistryValue("VA8Upgrade") == "1";
        }

        private static string ReadValue(string keyName, string strItem)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    object value = key != null ? key.GetValue(strItem) : null;
                    return value != null ? value.ToString() : string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion

        #region features, version, accounts
        /// <summary>The edition's feature switch, as the common plug-in's IConfigurationMgr reads it.</summary>
        public static bool IsFeatureAvailable(string featureName)
        {
            var service = MiteVelToolkit.App.AppCore.AppCore.ApplicationService;
            IConfigurationMgr configuration = service != null ? service.GetInstanceOf<IConfigurationMgr>() : null;
            return configuration != null && configuration.IsFeatureAvailable(featureName);
        }

        /// <summary>The suite's product version: that of the program that runs.</summary>
        public string GetVersion()
        {
            return ProgramVersion().ProductVersion;
        }

        /// <summary>The full build number of the program that runs, such as 6.0.2.11.</summary>
        public string GetBuildVersion()
        {
            return ProgramVersion().FileVersion;
        }

        private static FileVersionInfo ProgramVersion()
        {
            System.Reflection.Assembly program = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(VCCommonFunc).Assembly;
            return FileVersionInfo.GetVersionInfo(program.Location);
        }

        /// <summary>
        /// True when the user belongs to the Administrators group, also while UAC runs the user's
        /// programs without the group's rights.
        /// </summary>
        public bool IsUserInAdminGroup()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                var administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator)
                    || (identity.Groups != null && identity.Groups.Contains(administrators));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The updater's program, or an empty string when it isn't installed.</summary>
        public string GetPELVOVANUpdateStartPath()
        {
            string programFiles = Environment.GetFolderPath(Environment.Is64BitOperatingSystem
                ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
            string path = Path.Combine(programFiles, VU5_START_PATH);
            return File.Exists(path) ? path : string.Empty;
        }

        /// <summary>
        /// The control center that holds the battery care setting: its program (value VCCPath)
        /// and the name of its page (value VCCName), as the set-up recorded them.
        /// </summary>
        public void GetVCCInfor(out string name, out string fullPath)
        {
            name = GetRegistryValue("VCCName");
            fullPath = GetRegistryValue("VCCPath");
        }
        #endregion

        #region services and processes
        /// <summary>Starts the high-privilege agent service; true once it runs.</summary>
        public bool OpenVCAgentServic()
        {
            return StartService(AGENT_SERVICE);
        }

        /// <summary>Starts the administrative service; true once it runs.</summary>
        public bool OpenVCAdminServic()
        {
            return StartService(ADMIN_SERVICE);
        }

        private static bool StartService(string name)
        {
            try
            {
                using (ServiceController service = new ServiceController(name))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        if (service.Status != ServiceControllerStatus.StartPending)
                        {
                            service.Start();
                        }
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>1 when a process of that name runs in the console session, 0 when none does, -1 on failure.</summary>
        public int IsProcessExistsInActiveSession(string processName)
        {
            try
            {
                int session = (int)WTSGetActiveConsoleSessionId();
                return Process.GetProcessesByName(processName).Any(p => p.SessionId == session) ? 1 : 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void KillProcess(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs the program hidden; when waitExist, waits for it and returns what it wrote to its
        /// standard output. An empty string when it didn't run or isn't waited for.
        /// </summary>
        public string LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, commandLine ?? string.Empty)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = waitExist,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = string.IsNullOrEmpty(workDirecotry) ? Directory.GetCurrentDirectory() : workDirecotry
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (!waitExist)
                    {
                        return string.Empty;
                    }
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>LaunchProgram under the name the back-up readers call.</summary>
        public string LaunchProgramForBackup(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            return LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
        }

        /// <summary>Starts the program elevated (the user confirms UAC); waits for it when waitExist.</summary>
        public void LaunchHighPrivilegeProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, commandLine ?? string.Empty)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    WorkingDirectory = workDirecotry ?? string.Empty
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (waitExist && process != null)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Opens Windows Help and Support on the topic, in the window style given.</summary>
        public void LaunchWindowsHelp(string title, int style)
        {
            try
            {
                string helpPane = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "HelpPane.exe");
                Process.Start(new ProcessStartInfo(helpPane, title ?? string.Empty) { WindowStyle = (ProcessWindowStyle)style });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Runs schtasks.exe of the system folder with the arguments and waits for it.</summary>
        public void ExecuteWinSchtasksExe(string arguments)
        {
            int exitCode = -1;
            ExecuteWinSchtasksExe(arguments, ref exitCode);
        }

        /// <summary>As above; exitCode is schtasks' exit code, or stays as it was when it didn't run.</summary>
        public void ExecuteWinSchtasksExe(string arguments, ref int exitCode)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "schtasks.exe"), arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region files
        public static bool DeleteFile(string strFilePath)
        {
            try
            {
                if (File.Exists(strFilePath))
                {
                    File.SetAttributes(strFilePath, FileAttributes.Normal);
                    File.Delete(strFilePath);
                }
                return !File.Exists(strFilePath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the files of a folder, or those that match the name pattern of the path (as
        /// C:\Temp\*.log); true when none is left.
        /// </summary>
        public static bool DeleteFiles(string strFilePath)
        {
            try
            {
                string folder = strFilePath;
                string pattern = "*";
                if (!Directory.Exists(strFilePath))
                {
                    folder = Path.GetDirectoryName(strFilePath);
                    pattern = Path.GetFileName(strFilePath);
                }
                bool result = true;
                foreach (string file in Directory.GetFiles(folder, pattern))
                {
                    result &= DeleteFile(file);
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the file carries an Authenticode signature that Windows trusts.</summary>
        public bool VerifyDigitalSignature(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }
            IntPtr fileInfo = IntPtr.Zero;
            IntPtr trustData = IntPtr.Zero;
            try
            {
                var file = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = filePath };
                fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(file));
                Marshal.StructureToPtr(file, fileInfo, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = 2,          // WTD_UI_NONE
                    fdwRevocationChecks = 0, // WTD_REVOKE_NONE
                    dwUnionChoice = 1,       // WTD_CHOICE_FILE
                    pFile = fileInfo,
                    dwStateAction = 0,
                    dwProvFlags = 0x10       // WTD_CACHE_ONLY_URL_RETRIEVAL
                };
                trustData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, trustData, false);
                Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
                return WinVerifyTrust(IntPtr.Zero, ref action, trustData) == 0;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (trustData != IntPtr.Zero) Marshal.FreeHGlobal(trustData);
                if (fileInfo != IntPtr.Zero) Marshal.FreeHGlobal(fileInfo);
            }
        }
        #endregion

        #region disks and recovery partition
        /// <summary>True when the recovery partition's check tool is installed.</summary>
        public static bool IsCheckP1Exist()
        {
            return File.Exists(CheckP1Path());
        }

        private static string CheckP1Path()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), VCR_PATH, CHECK_P1_FILE);
        }

        /// <summary>
        /// The recovery partition's state, the check tool's exit code: 1 when a Windows 7
        /// recovery partition is there, 8 when none is found or the tool can't run.
        /// </summary>
        public int GetWin7RecoveryPartition()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(CheckP1Path())
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception)
            {
                return RECOVERY_PARTITION_NOT_FOUND;
            }
        }

        /// <summary>Asks the SSD detector whether disk index is a solid-state drive; false when it can't tell.</summary>
        public bool IS_SSD(uint index, ref bool bIsSSD)
        {
            try
            {
                return IsSSD(index, ref bIsSSD);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region console session
        /// <summary>
        /// Starts the program in the console session as its user, from a service running as
        /// SYSTEM (the agent), and waits for it when waitExist. Nothing runs where those rights or
        /// the session functions are missing.
        /// </summary>
        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                uint session = WTSGetActiveConsoleSessionId();
                if (!WTSQueryUserToken(session, out userToken))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                var attributes = new SECURITY_ATTRIBUTES { nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)) };
                // MAXIMUM_ALLOWED, SecurityIdentification, TokenPrimary
                if (!DuplicateTokenEx(userToken, 0x02000000, ref attributes, 1, 1, out primaryToken))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                CreateEnvironmentBlock(out environment, primaryToken, false);

                var startup = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                PROCESS_INFORMATION process;
                string command = "\"" + fileName + "\"" + (string.IsNullOrEmpty(commandLine) ? string.Empty : " " + commandLine);
                const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400, CREATE_NEW_CONSOLE = 0x00000010;
                if (!CreateProcessAsUser(primaryToken, null, command, ref attributes, ref attributes, false,
                    CREATE_UNICODE_ENVIRONMENT | CREATE_NEW_CONSOLE, environment,
                    string.IsNullOrEmpty(workDirecotry) ? null : workDirecotry, ref startup, out process))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if (waitExist)
                {
                    WaitForSingleObject(process.hProcess, 0xFFFFFFFF);
                }
                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }
        #endregion

        #region native
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, ref SECURITY_ATTRIBUTES tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            ref SECURITY_ATTRIBUTES processAttributes, ref SECURITY_ATTRIBUTES threadAttributes, bool inheritHandles,
            uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, ref Guid actionId, IntPtr data);

        [DllImport("SSD_Detect.dll", EntryPoint = "IsSSD")]
        private static extern bool IsSSD(uint index, ref bool bIsSSD);

        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }
        #endregion
    }
}
