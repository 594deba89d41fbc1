using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;

using MiteVelToolkit;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.APIs;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVel.Utilities.VCUtilities;

namespace SystemSupportBL
{
    [Export(typeof(ISystemInfomation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemInformationBL : ISystemInfomation
    {
        #region Attribute
        /// <summary>
        /// MEF fills this when an export exists; AllowDefault leaves it null otherwise, and
        /// GetSystemInformation then asks ApplicationService at call time.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _commonFuncAgent;
        #endregion

        #region method
        public SystemInfomation GetSystemInformation()
        {
            //Private variables to store the values of existing system properties.
            //CPU string.
            string strPropValueCPU = string.Empty;
            //CPU max clock string.
            string strPropValueCPUMaxClock = string.Empty;
            //System memory string.
            string strPropValueMemsize = string.Empty;
            //Serial number string.
            string strPropValueSerialNum = string.Empty;
            //Service tag string.
            string strPropValueServiceTag = string.Empty;
            //Manufacturer string.
            string strPropValueMaker = string.Empty;
            //String ProductModel
            string strPropValueModelName = string.Empty;
            //String OsVersion
            string strPropValueOperatingSystem = string.Empty;
            //String SystemType
            string strPropValueSystemType = string.Empty;
            //String MeVer
            string strPropValueMeVer = string.Empty;
            //Cache memory string.
            string strPropValueCacheMem = string.Empty;
            //System BIOSVersion string.
            string strPropValueBIOSVersion = string.Empty;

            //Get System Information
            string strPropVersion = VCCommonFunc.Instance.GetVersion();
            
            // Falls back to a service lookup when no import happened, for example when the class
            // is created with new rather than composed; the result is kept for later calls.
            if (this._commonFuncAgent == null)
            {
                _commonFuncAgent = ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();   
            }
            
            // If no helper can be found, every ref output stays empty, so the caller gets "n/a"
            // for most fields and empty strings for CPU, clock and service tag.
            if (_commonFuncAgent != null)
            {
                //Generic to retrieve system information.
                _commonFuncAgent.GetProcessorInfo(ref strPropValueCPU, ref strPropValueCPUMaxClock);
                
                _commonFuncAgent.GetSystemMemory(ref strPropValueMemsize);

                _commonFuncAgent.GetCachMemory(ref strPropValueCacheMem);

                _commonFuncAgent.GetComputerSystemInfo(ref strPropValueMaker, ref strPropValueModelName);

                _commonFuncAgent.GetServiceTag(ref strPropValueServiceTag);

                _commonFuncAgent.GetOperatingSystemInfo(ref strPropValueOperatingSystem, ref strPropValueSystemType);

                _commonFuncAgent.GetMeVerInfo(ref strPropValueMeVer);

                _commonFuncAgent.GetBIOSInfo(ref strPropValueSerialNum, ref strPropValueBIOSVersion);
            }

            // Only these nine fields get the "n/a" placeholder; CPU, clock speed and service tag
            // are passed on as returned, possibly empty.
            if (string.IsNullOrEmpty(strPropValueSerialNum))
            {
                strPropValueSerialNum = "n/a";
            }

            if (string.IsNullOrEmpty(strPropValueBIOSVersion))
            {
                strPropValueBIOSVersion = "n/a";;
            }

            if (string.IsNullOrEmpty(strPropValueMaker))
            {
                strPropValueMaker = "n/a";
            }

            if (string.IsNullOrEmpty(strPropValueModelName))
            {
                strPropValueModelName = "n/a";;
            }

            if (string.IsNullOrEmpty(strPropValueCacheMem))
            {
                strPropValueCacheMem = "n/a";
            }

            if (string.IsNullOrEmpty(strPropValueMemsize))
            {
                strPropValueMemsize = "n/a";
            }

            if (string.IsNullOrEmpty(strPropValueOperatingSystem))
            {
                strPropValueOperatingSystem = "n/a";;
            }

            if (string.IsNullOrEmpty(strPropValueSystemType))
            {
                strPropValueSystemType = "n/a";
            }

            if (string.IsNullOrEmpty(strPropValueMeVer))
            {
                strPropValueMeVer = "n/a";
            }

            //Copyright
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(VCPathManager.VCProgramFilesPath + "NorlaLia.exe");
            // LegalCopyright comes from the version resource of the executable read on the line
            // above; GetVersionInfo is not wrapped in a try, so a missing file makes the whole
            // call throw.
            string strCopyRight = fileInfo.LegalCopyright;

            SystemInfomation systemInfo = new SystemInfomation()
            {
                CPU                     = strPropValueCPU,    
                CPUClockFrequency       = strPropValueCPUMaxClock,
                SystemMemory            = strPropValueMemsize,
                CacheMemory             = strPropValueCacheMem,
                Manufacturer            = strPropValueMaker,
                ModelName               = strPropValueModelName,
                ServiceTagNumber        = strPropValueServiceTag,
                SerialNumber            = strPropValueSerialNum,
                BIOSVersion             = strPropValueBIOSVersion,
                OSVersion               = strPropValueOperatingSystem,
                MEVersion               = strPropValueMeVer,
                SystemType              = strPropValueSystemType,
                VersionVC               = strPropVersion,
                Copyright               = strCopyRight            
             };

            return systemInfo;
        }

        /// <summary>
        /// Returns true only when the report file was written; any exception, including one from
        /// the scan, gives false. The path list is never cleared, so a second call on the same
        /// instance scans again and adds the same paths twice, which the dictionary in
        /// WriteAssemblyVersions then collapses.
        /// </summary>
        public bool SaveAssemblyVersions()
        {
            string strPathVersion = VCPathManager.VCProgramDataPath + "MiteVelVersionInfo.txt";

            bool result =false;
            try
            {
                // If the program files folder is missing, no paths are gathered, and on a first
                // call an empty report is still written.
                if (Directory.Exists(_strPathVC))
                {
                    GetAllPathList(_strPathVC);
                }

                result = WriteAssemblyVersions(strPathVersion);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        private bool WriteAssemblyVersions(string strPathVersion)
        {
            bool bStatus = false;
            try
            {
                // Keyed by file name, so the first path seen for a name wins; two copies of
                // XyzBL.dll in different subfolders give one line with the version of the first
                // found.
                Dictionary<string, string> listAssemblyVersions = new Dictionary<string, string>();

                // CreateText replaces any existing report at this path.
                using (StreamWriter sw = File.CreateText(strPathVersion))
                {
                    foreach (string path in _listResultPath)
                    {
                        // Splits on the last backslash only; C:\App\Sub\XyzBL.dll gives XyzBL.dll,
                        // and a path with no backslash keeps the whole path, since the index is -1
                        // and the substring starts at 0.
                        int iIndex = path.LastIndexOf('\\');

                        string strModuleName = path.Substring(iIndex + 1);

                        FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(path);

                        // FileVersion may be null for files without a version resource; the report
                        // line then has the name and an empty value.
                        string strVersion = fileInfo.FileVersion;

                        if (!listAssemblyVersions.ContainsKey(strModuleName))
                        {
                            listAssemblyVersions.Add(strModuleName, strVersion);
                        }
                    }

                    foreach (KeyValuePair<string, string> item in listAssemblyVersions)
                    {
                        // Each report line is the module name, four spaces, then its version.
                        sw.Write(item.Key + "    ");

                        sw.WriteLine( item.Value );
                    }
                    sw.Close();

                    bStatus = true;
                }
            }
            catch
            {
                bStatus = false;
            }

            return bStatus;
        }

        /// <summary>
        /// Depth-first walk that appends to _listResultPath. Files ending in .exe are taken only
        /// from the folder whose path string equals _strPathVC exactly, while names ending in
        /// bl.dll or pl.dll are taken at every depth. The test is done on the lowercased name, so
        /// SystemSupportBL.dll matches.
        /// </summary>
        private void GetAllPathList(string pathSearch)
        {
            string ExtenstionEXE = ".exe";
            string ExtenstionBL = "bl.dll";
            string ExtenstionPL = "pl.dll";

            try
            {
                DirectoryInfo Folder = new DirectoryInfo(pathSearch);

                DirectoryInfo[] SubFolders = Folder.GetDirectories();
                FileInfo[] files = Folder.GetFiles();

                foreach (FileInfo file in files)
                {
                    if (file.FullName.ToLowerInvariant().EndsWith(ExtenstionEXE) && string.Compare(pathSearch, _strPathVC) == 0)
                    {
                        _listResultPath.Add(file.FullName.Trim());
                    }

                    if (file.FullName.ToLowerInvariant().EndsWith(ExtenstionBL) || file.FullName.ToLowerInvariant().EndsWith(ExtenstionPL))
                    {
                        _listResultPath.Add(file.FullName.Trim());
                    }
                }

                foreach (DirectoryInfo subFolder in SubFolders)
                {
                    // Each recursive call has its own catch, so an unreadable subfolder is skipped
                    // without stopping its siblings; a failure in GetDirectories or GetFiles skips
                    // that whole folder.
                    GetAllPathList(subFolder.FullName);
                }
            }
            catch
            {
            }
        }

        #endregion

        #region private filed
        /// <summary>
        /// Root of the scan, and the exact string the top-level .exe test compares against.
        /// </summary>
        private string _strPathVC = VCPathManager.VCProgramFilesPath;
        /// <summary>
        /// Shared between the scan and the write, and kept for the lifetime of the instance.
        /// </summary>
        private List<string> _listResultPath = new List<string>();

        #endregion
    }
}
