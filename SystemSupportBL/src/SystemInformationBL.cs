/*
 * Gathers hardware, product and OS details through a high-privilege helper into a SystemInfomation
 * object, persists it as XML through SystemInformationXML, writes a text list of file versions
 * found under the program files folder, and creates or deletes scheduled tasks through schtasks.
 * The helper comes from MEF but may be null; GetSystemInformation resolves it from AppCore when
 * empty and caches it, and the other members skip their helper calls while it is null.
 * GetAllPathList fills the shared _listResultPath and WriteAssemblyVersions reads it, so the scan
 * must run before the write. Failures are swallowed: methods return false or keep their defaults.
 */
namespace SystemSupportBL
{

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;

    using MiteVel.Utilities.VCUtilities;
    using MiteVel.Utilities.VCUtilities.FileSecurity;
    using MiteVel.Utilities.KeyUtilities;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.App;
    using MiteVelToolkit.HighPrivilegeCommonFunc;

    /// <summary>
    /// This class holding all actual implementing of SystemSupportBL Module
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(ISystemInfomation))]
    public class SystemInformationBL : ISystemInfomation
    {
        #region MEF IMPORTS

        /// <summary>
        /// AllowDefault lets composition succeed with this field left null when no export exists;
        /// AllowRecomposition lets a later export replace it.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _commonFuncAgent = null;

        #endregion

        #region Implement Method from Interface

        /// <summary>
        /// Get information PC/Laptop
        /// </summary>
        public SystemInfomation GetSystemInformation()
        {
            // Each value starts empty and the helper fills it through ref parameters; a skipped or
            // failed call leaves it empty.
            string strCPU = string.Empty;
            string strCPUClockFrequency = string.Empty;
            string strServiceTagNumber = string.Empty;
            string strSerialNumber = string.Empty;
            string strOSVersion = string.Empty;
            string strSystemType = string.Empty;
            string strMEVersion = string.Empty;
            string strSystemMemory = string.Empty;
            string strManufacturer = string.Empty;
            string strModelName = string.Empty;
            string strBiosVersion = string.Empty;
            string strCacheMemory = string.Empty;
            // Read outside the try, so an exception here reaches the caller instead of being
            // swallowed.
            string strVCVersion = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetVersion();
            string strCopyRight = string.Empty;

            // If any helper call throws, the remaining calls and the "n/a" defaults are skipped,
            // but the object below is still built from whatever was gathered.
            try
            {
              // Once resolved, the helper stays in the field, so later calls such as
              // CreateTaskScheduler on the same instance can use it.
              if (_commonFuncAgent == null)
              {
                _commonFuncAgent = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
              }
              
              // With no helper, every value stays empty and the checks below turn most of them
              // into "n/a".
              if (_commonFuncAgent != null)
              {
                _commonFuncAgent.GetProcessorInfo(ref strCPU, ref strCPUClockFrequency);
                _commonFuncAgent.GetSystemMemory(ref strSystemMemory);
                _commonFuncAgent.GetCachMemory(ref strCacheMemory);
                _commonFuncAgent.GetComputerSystemInfo(ref strManufacturer, ref strModelName);
                _commonFuncAgent.GetServiceTag(ref strServiceTagNumber);
                _commonFuncAgent.GetOperatingSystemInfo(ref strOSVersion, ref strSystemType);
                _commonFuncAgent.GetMeVerInfo(ref strMEVersion);
                _commonFuncAgent.GetBIOSInfo(ref strSerialNumber, ref strBiosVersion);
              }

              // Nine values get "n/a" when empty; CPU, CPUClockFrequency and ServiceTagNumber get
              // no default and can reach the result as empty strings.
              if (string.IsNullOrEmpty(strBiosVersion))
              {
                strBiosVersion = "n/a";
              }

              if (string.IsNullOrEmpty(strSerialNumber))
              {
                strSerialNumber = "n/a";
              }

              if (string.IsNullOrEmpty(strManufacturer))
              {
                strManufacturer = "n/a";
              }

              if (string.IsNullOrEmpty(strModelName))
              {
                strModelName = "n/a";
              }

              if (string.IsNullOrEmpty(strCacheMemory))
              {
                strCacheMemory = "n/a";
              }

              if (string.IsNullOrEmpty(strSystemMemory))
              {
                strSystemMemory = "n/a";
              }

              if (string.IsNullOrEmpty(strOSVersion))
              {
                strOSVersion = "n/a";
              }

              if (string.IsNullOrEmpty(strSystemType))
              {
                strSystemType = "n/a";
              }

              if (string.IsNullOrEmpty(strMEVersion))
              {
                strMEVersion = "n/a";
              }

              // The path is built by plain concatenation, so it is correct only when
              // VCProgramFilesPath ends in a separator.
              FileVersionInfo info = FileVersionInfo.GetVersionInfo(VCPathManager.VCProgramFilesPath + "NorlaLia.exe");
              strCopyRight = info.LegalCopyright;
            }
           catch
           {
           }

            // Built whether or not the try block completed.
            SystemInfomation systemInformation = new SystemInfomation()
            {
                CPU = strCPU,
                CPUClockFrequency = strCPUClockFrequency,
                SystemMemory = strSystemMemory,
                CacheMemory = strCacheMemory,
                Manufacturer = strManufacturer,
                ModelName = strModelName,
                ServiceTagNumber = strServiceTagNumber,
                SerialNumber = strSerialNumber,
                BIOSVersion = strBiosVersion,
                OSVersion = strOSVersion,
                MEVersion = strMEVersion,
                SystemType = strSystemType,
                VersionVC = strVCVersion,
                Copyright = strCopyRight
            };

            return systemInformation;
        }

        /// <summary>
        /// Save all assembly version to file
        /// </summary>
        public bool SaveAssemblyVersions()
        {
            string strVCProgramDataPath = VCPathManager.VCProgramDataPath;
            // The file name is appended without a separator, so VCProgramDataPath is expected to
            // end in one.
            string strFilePath = strVCProgramDataPath + @"MiteVelVersionInfo.txt";
            bool bSaveSuccess = false;
            try
            {
                // When the program folder is missing, the scan is skipped but the write still runs
                // with whatever the list already holds, so the result can be true for an empty
                // file.
                if (Directory.Exists(_strPathVC))
                {
                    GetAllPathList(_strPathVC);
                }
                bSaveSuccess = WriteAssemblyVersions(strFilePath);
            }
            catch
            {
                bSaveSuccess = false;
            }

            return bSaveSuccess;
        }

        /// <summary>
        /// Save System Information To Xml File 
        /// </summary>
        public void SaveSystemInformationFile()
        {
            // Collects a fresh snapshot on every call; the save result is discarded.
            SystemInfomation sysInformation = GetSystemInformation();

            _systemInformationXML.SaveSystemInformationFile(sysInformation);
        }

        /// <summary>
        /// Register the scheduled task that checks the system information
        /// </summary>
        public void CreateTaskScheduler()
        {
            string strFile = string.Empty;

            FileSecurityManager fileSecurityManager;
            try
            {
                // Path.Combine with a single argument just returns that string, so this is a plain
                // concatenation.
                strFile = Path.Combine(VCPathManager.VCProgramDataPath + "CheckSystemInfo.xml");

                // Without the task definition file no task is created, but the old one-shot task
                // is still deleted below.
                if (File.Exists(strFile))
                {
                    fileSecurityManager = new FileSecurityManager();

                    // The definition is stored encrypted; schtasks gets a decrypted copy, which is
                    // deleted once the command returns.
                    var decryptFilePath = fileSecurityManager.GetDecryptFilePath(strFile);

                    // Produces /Create /TN "<task folder>\CheckSystemInfo" /xml "<decrypted
                    // path>"; the quotes keep paths containing spaces intact.
                    var parameters = new StringBuilder(@"/Create /TN ""Sony Corporation\PELVOVAN Care\CheckSystemInfo""" +
                                                       @" /xml ").Append("\"").Append(decryptFilePath).Append("\"").ToString();

                    if (_commonFuncAgent != null)
                    {
                        _commonFuncAgent.ExecuteWinSchtasksExe(parameters);
                    }

                    fileSecurityManager.DeleteDecryptFile(decryptFilePath);
                }

                // Runs after the create step, replacing the one-shot GetSystemInfo task with the
                // recurring CheckSystemInfo task.
                DeleteFirstTaskscheduler();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delete the scheduled task that first got the system info
        /// </summary>
        public void DeleteFirstTaskscheduler()
        {
            string strParamltes = string.Empty;
            try
            {

                // /F makes schtasks delete the task without asking for confirmation.
                strParamltes = @"/Delete /TN ""Sony Corporation\PELVOVAN Care\GetSystemInfo"" /F";
                if (_commonFuncAgent != null)
                {
                    _commonFuncAgent.ExecuteWinSchtasksExe(strParamltes);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        ///  Write the version of all assemplies to file
        /// </summary>
        private bool WriteAssemblyVersions(string strPathVersion)
        {
            bool bResult = false;
            try
            {
                // Keyed by bare file name, so a name found in several folders is written once,
                // with the version from the first path in scan order.
                Dictionary<string, string> listVersions = new Dictionary<string, string>();
                using (StreamWriter sw = File.CreateText(strPathVersion))
                {
                    foreach (string filePath in _listResultPath)
                    {
                        // LastIndexOf returns -1 when there is no backslash, and Substring(0) then
                        // keeps the whole path; "C:\P\Sub\CoreBL.dll" gives "CoreBL.dll".
                        int iTmp = filePath.LastIndexOf('\\');
                        string sFileName = filePath.Substring(iTmp + 1);
                        // FileVersion is null for files without a version resource; WriteLine then
                        // writes only the line break.
                        FileVersionInfo fileVerInfo = FileVersionInfo.GetVersionInfo(filePath);
                        string fileVersion = fileVerInfo.FileVersion;

                        if (!listVersions.ContainsKey(sFileName))
                        {
                            listVersions.Add(sFileName, fileVersion);
                        }
                    }

                    foreach (KeyValuePair<string, string> keyValue in listVersions)
                    {
                        sw.Write(keyValue.Key + "    ");
                        sw.WriteLine(keyValue.Value);
                    }

                    sw.Close();

                    // File.CreateText overwrites any earlier file, so true means the file holds
                    // exactly this run's list.
                    bResult = true;
                }
            }
            catch
            {
                bResult = false;
            }
            
            return bResult;
        }

        /// <summary>
        /// Get File Path (.exe .dll) in Folder
        /// </summary>
        private void GetAllPathList(string pathSearch)
        {
            // Suffixes are tested on the lowercased full name: ".exe" only in the top folder,
            // "bl.dll" and "pl.dll" at any depth; "P\Sub\CoreBL.dll" matches, "P\Sub\Tool.exe"
            // does not.
            string strEXE = ".exe";
            string strDLL = "bl.dll";
            string strSDK = "pl.dll";

            try
            {
                DirectoryInfo directoryinfo = new DirectoryInfo(pathSearch);

                DirectoryInfo[] sunDirectory = directoryinfo.GetDirectories();
                FileInfo[] fileNames = directoryinfo.GetFiles();
                foreach (FileInfo fileInfo in fileNames)
                {
                    // Only the first call is passed _strPathVC itself; recursive calls pass
                    // subfolder paths, which fail this comparison.
                    if ((fileInfo.FullName.ToLowerInvariant()).EndsWith(strEXE) &&
                        (string.Compare(pathSearch, _strPathVC) == 0))
                    {
                        _listResultPath.Add(fileInfo.FullName.Trim());
                    }

                    if ((fileInfo.FullName.ToLowerInvariant()).EndsWith(strDLL) ||
                        (fileInfo.FullName.ToLowerInvariant()).EndsWith(strSDK))
                    {
                        _listResultPath.Add(fileInfo.FullName.Trim());
                    }
                }

                // Recursion is depth-first after the folder's own files; an exception in a
                // subfolder ends only that call, and the caller's loop moves on to the next
                // sibling.
                foreach (DirectoryInfo itemDirectory in sunDirectory)
                {
                    GetAllPathList(itemDirectory.FullName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Save the given time as the last system info check in the registry
        /// </summary>
        private void SaveNextTrigerTime(DateTime currentTime)
        {
            try
            {
                // Year, then month, day, hour, minute and second padded to two digits, so month 3
                // becomes "03"; Hour is 0–23, giving 24-hour time.
                string strtempDate = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", currentTime.Year,
                                                           currentTime.Month, currentTime.Day, currentTime.Hour,
                                                           currentTime.Minute, currentTime.Second);
                if (_commonFuncAgent != null)
                {
                    _commonFuncAgent.SetRegistryValue(Constants.REG_KEY_LASTVAUCHECK, strtempDate);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region VARIABLES
        /// <summary>
        /// Root of the version scan, also the marker GetAllPathList compares against to accept .exe
        /// files only at the top level.
        /// </summary>
        private string _strPathVC = VCPathManager.VCProgramFilesPath;
        /// <summary>
        /// SaveSystemInformationFile forwards to this instance, which keeps its wrapper state
        /// between calls.
        /// </summary>
        private SystemInformationXML _systemInformationXML = new SystemInformationXML();  
        /// <summary>
        /// Nothing here clears it, so a second SaveAssemblyVersions on the same instance appends
        /// the same paths again; the name-keyed dictionary in WriteAssemblyVersions drops the
        /// repeats.
        /// </summary>
        private List<String> _listResultPath = new List<String>();
       
        #endregion
    }
}
