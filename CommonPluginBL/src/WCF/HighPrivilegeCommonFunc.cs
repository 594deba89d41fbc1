using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;
using MiteVel.Utilities.VCUtilities;
using System.Diagnostics;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.App;
using MiteVelToolkit.StateManager;
using System.Management;
using System.IO;
using System.Net.NetworkInformation;
namespace CommonPluginBL.WCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class HighPrivilegeCommonFunc : IHighPrivilegeCommonFuncServiceContract
    {
        /// <summary>
        /// Wait for the specified process to exit.
        /// </summary>
        /// <param name="ProcessID">Process ID to be waited.It should never be 0</param>
        /// <param name="HostProcessID">Host Process ID that is host this Service.</param>

        public void WaitForProcessExit(int ProcessID, int HostProcessID)
        {
            bool valid = true;
            Process p = null;
            try
            {
                p = Process.GetProcessById(ProcessID);
            }
            catch
            {
                valid = false;
            }
            
            if (p != null)
            {
                if (valid)
                {
                    p.WaitForExit();
                }
            }
     
            // Release State manager LockType.Task after process exit.
               if (AppCore.StateManager.IsLocked(LockType.Task))
               {
                    AppCore.StateManager.ReleaseLock(LockType.Task);
               }
        }

        /// <summary>
        /// launch new application in remote session (support windows XP, VISTA and windows 7)
        /// </summary>
        /// <param name="fileName">executable file name</param>
        /// <param name="commandLine">the commandLine parameter if any</param>
        /// <param name="workDirecotry">the working Directory of the new executable</param>
        /// <param name="waitExist">wait this process exit</param>
        /// <param name="HostProcessID">Host Process ID that is host this Service.</param>
        public void CreateProcessInConsoleSessionEx(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID)
        {
            VCCommonFunc.Instance.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);

            // Release State manager LockType.Task after process exit.
            if (AppCore.StateManager.IsLocked(LockType.Task))
            {
                AppCore.StateManager.ReleaseLock(LockType.Task);
            }        
        }
        /// <summary>
        /// launch new application in remote session (support windows XP, VISTA and windows 7)
        /// </summary>
        /// <param name="fileName">executable file name</param>
        /// <param name="commandLine">the commandLine parameter if any</param>
        /// <param name="workDirecotry">the working Directory of the new executable</param>
        /// <param name="waitExist">wait this process exit</param>
        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            VCCommonFunc.Instance.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
        }
        /// <summary>
        /// Get model name of the machine
        /// </summary>
        public bool GetModelName(ref string strModelName)
        {
            return SystemInformationWrapper.Instance.GetModelName(ref strModelName);
        }
        /// <summary>
        /// check if the current PC is Connecintted to Internet
        /// </summary>
        public bool IsInternertConnected()
        {
            return SystemInformationWrapper.IsInternertConnected();
        }
        /// <summary>
        /// get the information of HDD information for OCC(HDD and SSD)
        /// </summary>
        public string[] GetHDDInfoForOCC()
        {
            return SystemInformationWrapper.GetHDDInfoForOCC();
        }
        /// <summary>
        /// Get GetSerialNumber of the machine
        /// </summary>
        public bool GetSerialNumber(ref string strSerialNumber)
        {
            return SystemInformationWrapper.GetSerialNumber(ref strSerialNumber);
        }

        /// <summary>
        /// Get Service Tag of the mahcine
        /// </summary>
        public bool GetServiceTag(ref string strServiceTag)
        {
            return SystemInformationWrapper.GetServiceTag(ref strServiceTag);
        }

        /// <summary>
        /// Get IP Address of the system
        /// </summary>
        public bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC)
        {
            return SystemInformationWrapper.GetIPAddress(ref strIP, ref strGateway, ref strPing, ref strMAC);
        }

        /// <summary>
        /// Set registry
        /// </summary>
        public bool SetRegistryValue(string strItem,string strValue)
        {
            return VCCommonFunc.SetRegistryValue(strItem, strValue);
        }

        /// <summary>
        /// Gets or creates the REG_SZ registry value.
        /// </summary>
        /// <param name="strItem">The name of the registry key where strValue will be written.</param>
        /// <param name="GUID">The value to write to the registry key.</param>
        public bool SetMetricsRegistryValue(string strItem, ref string GUID)
        {
            return VCCommonFunc.SetMetricsRegistryValue(strItem, ref GUID);
        }

        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            BatteryStatusFunction manager = new BatteryStatusFunction();
            return manager.GetBatteryHealth();
        }

        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining()
        {
            BatteryStatusFunction manager = new BatteryStatusFunction();
            return manager.GetEstimatedChargeRemaining();
        }

        public List<string> GetBatteryInstanceName()
        {
            BatteryStatusFunction manager = new BatteryStatusFunction();
            return manager.GetBatteryInstanceName();
        }

        #region GetSystemInfo

        /// <summary>
        /// Get the processor (type and speed) information.
        /// </summary>
        public void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
                SystemInformationWrapper.GetProcessorInfo(ref cpuInfo, ref clockSpeed);
        }

        /// <summary>
        /// Get system memory information.
        /// </summary>
        public void GetSystemMemory(ref string strInstalledMemory)
        {
                SystemInformationWrapper.GetSystemMemory(ref strInstalledMemory);
        }

        /// <summary>
        /// Get the Cache Memory Size.
        /// </summary>
        public void GetCachMemory(ref string strCacheMemory)
        {
                SystemInformationWrapper.GetCachMemory(ref strCacheMemory);
        }

        /// <summary>
        /// Get the Computer System Information.
        /// </summary>
        public void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
                SystemInformationWrapper.GetComputerSystemInfo(ref strManufacturer, ref strModel);
        }

        /// <summary>
        /// Get the BIOS version information.
        /// </summary>
        public void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer)
        {
                SystemInformationWrapper.GetBIOSInfo(ref strSerialNumber, ref strBIOSVer);
        }

        /// <summary>
        /// Get the Operating System version information.
        /// </summary>
        public void GetOperatingSystemInfo(ref string strOS, ref string strSystemType)
        {
                SystemInformationWrapper.GetOperatingSystemInfo(ref strOS, ref strSystemType);
        }
        /// <summary>
        /// Get Me Version info
        /// </summary>
        public void GetMeVerInfo(ref string strOemInfo)
        {
                SystemInformationWrapper.GetMeVerInfo(ref strOemInfo);
        }

        /// <summary>
        /// Get OS Caption
        /// </summary>
        public void GetOSCaption(ref string strOSCaption)
        {
                SystemInformationWrapper.GetOSCaption(ref strOSCaption);
        }

        #endregion

        #region (windows/system32)Schtasks . exe operation
        public void ExecuteWinSchtasksExe(string arguments)
        {
            VCCommonFunc.Instance.ExecuteWinSchtasksExe(arguments);
        }

        public int ExecuteWinSchtasksExeWithExitCode(string arguments)
        {
            int processExitCode = -1;
            VCCommonFunc.Instance.ExecuteWinSchtasksExe(arguments, ref processExitCode);
            return processExitCode;
        }
        #endregion

        #region common registry operation
        public bool DeleteRegistryValue(string strValue)
        {
            return VCCommonFunc.DeleteRegistryValue(strValue);
        }

        public bool DeleteRegistrySubKeyTree(string strValue)
        {
            return VCCommonFunc.DeleteRegistrySubKeyTree(strValue);
        }
        #endregion

        #region launch program operation
        /// <summary>
        /// Launch a program that corresponds to the parameter passed and wait for it to exit if 
        /// the waitExist is true
        /// </summary>
        /// <param name="fileName">the application file path</param>
        /// <param name="commandLine">arguments</param>
        /// <param name="workDirecotry">Working directory</param>
        /// <param name="waitExist">wait for exit</param>
        public string LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            return VCCommonFunc.Instance.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
        }
        #endregion

        #region file & folder operation
        public bool DeleteFile(string strFilePath)
        {
            return VCCommonFunc.DeleteFile(strFilePath);
        }

        public bool DeleteFiles(string strFilePath)
        {
            return VCCommonFunc.DeleteFiles(strFilePath);
        }
        #endregion

        #region selfheal set registry
        public bool SelfhealSetRegistry(string strKey)
        {
            return VCCommonFunc.Instance.SelfhealSetRegistry(strKey);
        }
        #endregion

        #region Control all.

        private const int RecoveryPartitionNotInitialized = 8;

        /// <summary>
        /// To check the recovery partition is Win7 or not
        /// </summary>
        int _recoveryPartitionState = RecoveryPartitionNotInitialized;
        object _p1Object = new object();

        public int CheckWin7RecoveryPartition()
        {
            lock (_p1Object)
            {
                if (_recoveryPartitionState == RecoveryPartitionNotInitialized)
                {
                    _recoveryPartitionState = VCCommonFunc.Instance.GetWin7RecoveryPartition();
                }

                if (VCCommonFunc.IsCheckP1Exist() == false)  // check P1 exist
                {
                    return RecoveryPartitionNotInitialized;
                }
            }
            return _recoveryPartitionState;
        }

        public bool IsSSD(UInt32 index, ref bool bIsSSD)
        {
            return VCCommonFunc.Instance.IS_SSD(index, ref bIsSSD);
        }

        public List<string> GetAndSendBatteryInformation()
        {
            BatteryStatusFunction manager = new BatteryStatusFunction();
            return manager.GetAndSendBatteryInformation();
        }

        #region Switch Function Operation

        /// <summary>
        /// Battery information
        /// </summary>
        public object BatteryModule(string method)
        {
            BatteryManage manager = new BatteryManage();
            return manager.BatteryModule(method);
        }
        #endregion
        #endregion

        #region register perf service

        public void RegisterPerfService()
        {
            Utilities.RegisterService();
        }

        #endregion
    }
}
