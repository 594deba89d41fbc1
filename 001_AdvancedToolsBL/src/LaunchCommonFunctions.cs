/*
 * Shared helpers, behind a lazily created singleton, for launching the recovery tools. They map a
 * VCRExeType to its executable under Program Files and build its command line with the region
 * folder. They detect a running install or uninstall from a registry value or a flag file under
 * ProgramData. They also show task dialogs and publish cross-module commands. Every public method
 * catches its own exceptions and returns false, an empty string or nothing, so callers get no
 * exception.
 */
using System;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using AdvancedToolsAPI;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Microsoft.Win32;
using MiteVelToolkit.KnownPath;
using MiteVel.Utilities.VCUtilities;
using System.ComponentModel.Composition;

namespace AdvancedToolsBL
{
    public class LaunchCommonFunctions
    {
        /// <summary>
        /// Command-line switch published by LaunchContactAndSupport.
        /// </summary>
        private const string CONTACTSONY = "-CONTACTSONY";

        private const string INSTALLING_FLAG = "InstallFlg";
        private const string UNINSTALLING_FLAG = "UninstallFlg";
        private const string VCR_PATH = @"Sony\PELVOVAN Care Recovery\";
        private const string VCREAD_NAME = "VCREAD.exe";
        private const string VCCRM_NAME = "VCCreatRecoveryMedia.exe";
        private const string CHECKP1_NAME = "CheckRecoveryPartition.exe";
        private const string INSTALL_FILE_PATH = "install.txt";
        private const string UNINSTALL_FILE_PATH = "uninstall.txt";

        /// <summary>
        /// A flag file counts as active only when its whole text equals exactly this string, so a
        /// trailing newline makes it fail to match.
        /// </summary>
        private const string FLAG_FILE_CONTENT = "0";

        private static object _syncRoot = new Object();

        #region Singleton
        /// <summary>
        /// volatile, together with the second null check inside the lock, ensures that two threads
        /// racing on the first access create only one instance.
        /// </summary>
        private static volatile LaunchCommonFunctions _Instance;
        public static LaunchCommonFunctions Instance
        {
            get
            {
                if (_Instance == null)
                {

                    lock (_syncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new LaunchCommonFunctions();
                        }
                    }
                }

                return _Instance;
            }
            // The setter lets callers replace the instance; setting null makes the next get create
            // a new one.
            set
            {
                _Instance = value;
            }
        }
        #endregion

        /// <summary>
        /// While there is process running
        /// </summary>
        /// <param name="exeType"></param>
        /// <param name="runningType"></param>
        /// <returns></returns>
        public bool ShowVCRRunningDialog(VCRExeType exeType, VCRRunningType runningType)
        {
            bool result = false;

            string title = GetVCTitle();
            string instruction = string.Empty;

            try
            {
                // The instruction text depends on the running type and, for installs, on the
                // executable. For an unknown running type or an unmapped executable the dialog
                // shows an empty instruction.
                if (runningType == VCRRunningType.install)
                {
                    switch (exeType)
                    {
                        case VCRExeType.Crm:
                            instruction = GetLocalizedResource("18.00_CRM_Desc_02");
                            break;

                        case VCRExeType.Read:
                            instruction = GetLocalizedResource("18.00_CRM_Desc_03");
                            break;
                        case VCRExeType.CheckRecoveryPartition:
                            instruction = GetLocalizedResource("18.00_CRM_Desc_09");
                            break;

                        default:
                            instruction = string.Empty;
                            break;
                    }
                }
                else if (runningType == VCRRunningType.uninstall)
                {
                    instruction = GetLocalizedResource("18.00_CRM_Desc_04");
                }

                TaskDialogResult dialogResult = AdvancedToolsAPI.Utility.ShowDialog(title, instruction, string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);

                // Closing the dialog counts the same as pressing Ok; only an exception leaves the
                // result false.
                if (dialogResult == TaskDialogResult.Ok || dialogResult == TaskDialogResult.Close)
                {
                    result = true;
                }

            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// while the restoring process not exist
        /// </summary>
        /// <param name="guruUpgrade"></param>
        /// <param name="exeType"></param>
        /// <returns></returns>
        public bool ShowNotInstallDialog(bool guruUpgrade, VCRExeType exeType)
        {
            bool result = false;

            string titire = GetVCTitle();
            string instruction = string.Empty;

            try
            {
                switch (exeType)
                {
                    case VCRExeType.Crm:
                        instruction = GetLocalizedResource("18.00_CRM_Desc_07");

                        break;

                    case VCRExeType.Read:
                        instruction = GetLocalizedResource("18.00_CRM_Desc_12");
                        break;
                    case VCRExeType.CheckRecoveryPartition:
                        instruction = GetLocalizedResource("18.00_CRM_Desc_13");
                        break;

                    default:
                        instruction = string.Empty;
                        break;
                }

                // Only Ok returns true; Cancel or closing the dialog returns false.
                TaskDialogResult dialogResult = AdvancedToolsAPI.Utility.ShowDialog(titire, instruction, string.Empty, (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel), TaskDialogStandardIcon.Information);
                if (dialogResult == TaskDialogResult.Ok)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public string GetExePath(VCRExeType exeType)
        {
            string exePath = string.Empty;

            try
            {
                KnownPathManager manager = new KnownPathManager();
                string programFilesPath = manager.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);
                string exeName = string.Empty;
                exeName = GetNameFromType(exeType);

                if (!string.IsNullOrEmpty(exeName))
                {
                    // For example, Read resolves to the Program Files folder joined with VCR_PATH
                    // and "VCREAD.exe". An unmapped type or an exception leaves the path empty.
                    exePath = Path.Combine(programFilesPath, VCR_PATH, exeName);
                }
            }
            catch
            {

            }

            return exePath;
        }

        /// <summary>
        /// Get startup parameter for the recovery tool process.
        /// </summary>
        /// <param name="exeType"></param>
        /// <param name="cmdLine"></param>
        /// <param name="startupPath"></param>
        public void GetProcessParameter(VCRExeType exeType, ref string cmdLine, ref string startupPath)
        {
            // The default region is used when ILocalizationSupport is not registered.
            string region = @"US\en-US";
            string exeName = string.Empty;

            try
            {
                KnownPathManager manager = new KnownPathManager();
                string programFilesPath = manager.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);
                startupPath = Path.Combine(programFilesPath, VCR_PATH);

                ILocalizationSupport localSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                if (null != localSupport)
                {
                    region = localSupport.GetRegionFolder();
                }

                exeName = GetNameFromType(exeType);
                // For example, Crm with region "US\en-US" gives "VCCreatRecoveryMedia.exe
                // US\en-US". For an unmapped type, cmdLine keeps whatever value the caller passed
                // in, while startupPath is still set.
                if (!string.IsNullOrEmpty(exeName))
                {
                    cmdLine = exeName + " " + region;
                }
            }

            catch
            {
                // Any exception clears both outputs, so callers see empty strings rather than a
                // partly filled pair.
                cmdLine = string.Empty;
                startupPath = string.Empty;
            }
        }

        public bool IsEXEExist(VCRExeType exeType)
        {
            string exePath = string.Empty;
            bool result = false;

            try
            {
                exePath = GetExePath(exeType);
                // True only when the type maps to a path and the file is actually on disk.
                if (!string.IsNullOrEmpty(exePath) && File.Exists(exePath))
                {
                    result = true;
                }
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// The install check runs first and wins. The uninstall check runs only when no install was
        /// detected, so runningType stays unknown only when neither is active. An exception in one
        /// block counts as "not running" for that block only.
        /// </summary>
        public bool IsVCRecoveryRunning(out VCRRunningType runningType)
        {
            bool result = false;
            string flag = string.Empty;

            runningType = VCRRunningType.unknown;

            try
            {
                string installFlagStatus = VCCommonFunc.GetVCRRegistryValue(INSTALLING_FLAG);
                if (!string.IsNullOrEmpty(installFlagStatus))
                {
                    // The registry value must be "1"; when it is missing or different, the install
                    // flag file is checked instead.
                    result = string.Equals("1", installFlagStatus.ToLowerInvariant());
                }

                flag = GetRunningFilePath(VCRRunningType.install);
                if (!result)
                {
                    // The file path is always built, but it is read only when the registry did not
                    // already report an install.
                    if (File.Exists(flag) && File.ReadAllText(flag).Equals(FLAG_FILE_CONTENT))
                    {
                        result = true;
                    }
                }


                if (result)
                {
                    runningType = VCRRunningType.install;
                }
            }
            catch
            {
                result = false;
            }


            // Reached also when the install check threw, because its catch resets result to false.
            if (!result)
            {
                try
                {
                    string uninstallFlagStatus = VCCommonFunc.GetVCRRegistryValue(UNINSTALLING_FLAG);

                    if (!string.IsNullOrEmpty(uninstallFlagStatus))
                    {
                        result = string.Equals("1", uninstallFlagStatus.ToLowerInvariant());
                    }

                    flag = GetRunningFilePath(VCRRunningType.uninstall);
                    if (!result)
                    {
                        if (File.Exists(flag) && File.ReadAllText(flag).Equals(FLAG_FILE_CONTENT))
                        {
                            result = true;
                        }
                    }

                    if (result)
                    {
                        runningType = VCRRunningType.uninstall;
                    }

                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Types other than the three mapped ones return an empty name, which GetExePath and
        /// GetProcessParameter treat as "no executable".
        /// </summary>
        public string GetNameFromType(VCRExeType exeType)
        {
            string exeName = string.Empty;

            switch (exeType)
            {
                case VCRExeType.Read:
                    exeName = VCREAD_NAME;
                    break;

                case VCRExeType.Crm:
                    exeName = VCCRM_NAME;
                    break;
                case VCRExeType.CheckRecoveryPartition:
                    exeName = CHECKP1_NAME;
                    break;
            }

            return exeName;
        }

        public bool ShowVUNotExistDialog()
        {
            bool result = false;

            try
            {
                string title = GetVCTitle();
                string instruction = GetLocalizedResource("18.00_CRM_Desc_06");

                // Only Ok returns true; Cancel, closing the dialog or an exception returns false.
                TaskDialogResult dialogResult = AdvancedToolsAPI.Utility.ShowDialog(title, instruction, string.Empty, (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel), TaskDialogStandardIcon.Information);
                if (dialogResult == TaskDialogResult.Ok)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public void NavigateToSoftwareHub()
        {
            try
            {
                // Give command to al to go to Software
                CommandLineParametersXME crossModuleObject = new CommandLineParametersXME()
                {
                    CommandLineParameters = new string[] { "-software" }
                };

                CrossModuleCommunication<CommandLineParametersXME>.Publish(crossModuleObject);
            }
            catch
            {

            }
        }

        public bool ShowBootPEDialog()
        {
            bool result = false;
            string instructionText = string.Empty;

            try
            {
                // The message text differs for OS version 6.2 and later.
                if (IsOSWin8())
                {
                    instructionText = GetLocalizedResource("08.30_Message_1_win8");
                }
                else
                {
                    instructionText = GetLocalizedResource("08.30_Message_1");
                }

                string title = GetVCTitle();
                TaskDialogResult dialogResult = AdvancedToolsAPI.Utility.ShowDialog(title, instructionText, string.Empty, (int)(TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No), TaskDialogStandardIcon.None);

                // Only Yes returns true; No, closing the dialog or an exception returns false.
                if (dialogResult == TaskDialogResult.Yes)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public bool IsVUSoftwareExist()
        {
            bool result = false;

            try
            {
                // The path comes from VCCommonFunc; true only if it is non-empty and the file
                // exists.
                string vuStartPath = VCCommonFunc.Instance.GetPELVOVANUpdateStartPath();
                if (!string.IsNullOrEmpty(vuStartPath) && File.Exists(vuStartPath))
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public void LaunchContactAndSupport()
        {
            try
            {
                CommandLineParametersXME crossModuleObject = new CommandLineParametersXME()
                {
                    CommandLineParameters = new string[] { CONTACTSONY }
                };

                CrossModuleCommunication<CommandLineParametersXME>.Publish(crossModuleObject);
            }
            catch
            {

            }
        }

        private string GetVCTitle()
        {
            return GetLocalizedResource("02.00_Logo_A");
        }

        private bool IsOSWin8()
        {
            bool result = false;
            try
            {
                // Compared against version 6.2: for example, 6.1 gives false and 6.3 gives true.
                // An exception leaves the result false.
                Version winVersion = System.Environment.OSVersion.Version;
                Version win8 = new Version("6.2");

                if (winVersion >= win8)
                {
                    result = true;
                }
            }
            catch
            {

            }
            return result;
        }

        private string GetRunningFilePath(VCRRunningType runningType)
        {
            string flagFilePath = string.Empty;
            string fileName = string.Empty;

            try
            {
                KnownPathManager manager = new KnownPathManager();
                String programDataPath = manager.GetKnownPath(KnownPathManager.PathEnum.ProgramData);


                switch (runningType)
                {
                    case VCRRunningType.install:
                        fileName = INSTALL_FILE_PATH;
                        break;
                    case VCRRunningType.uninstall:
                        fileName = UNINSTALL_FILE_PATH;
                        break;
                    default:
                        fileName = string.Empty;
                        break;
                }

                // For an unknown running type the name is empty, so the result is the ProgramData
                // folder itself. File.Exists on that folder is false, so IsVCRecoveryRunning then
                // finds no flag.
                flagFilePath = Path.Combine(programDataPath, fileName);
            }
            catch
            {

            }

            return flagFilePath;
        }

        private string GetLocalizedResource(string resourceKey)
        {
            string result = string.Empty;

            try
            {
                // The service is resolved here when the Import below was not filled by
                // composition, so the helpers also work on an instance created through Instance.
                if (null == _localizationService)
                {
                    _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                }

                // A missing service or a lookup failure makes this return an empty string rather
                // than throw.
                result = _localizationService.GetLocalizedResource<String>(string.Empty, resourceKey);
            }
            catch (Exception)
            {

                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Filled by composition when this object is composed; otherwise GetLocalizedResource
        /// resolves it on first use.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
    }
}
