/*
 * Declares the WCF service contract for operations that need higher privileges: starting processes
 * in the console session, reading hardware, BIOS, OS and network details, changing registry
 * values, deleting files, running schtasks and querying batteries. Most getters hand back results
 * through ref string parameters, which WCF returns to the caller, and many pair them with a bool
 * result. Battery queries return dictionaries keyed by BatteryType from
 * MiteVelToolkit.HighPrivilegeCommonFunc, so those types must be serializable by the service.
 */
using System.Collections.Generic;
using System.ServiceModel;
using MiteVelToolkit.HighPrivilegeCommonFunc;

namespace CommonPluginBL.WCF
{  
    [ServiceContract]
    public interface IHighPrivilegeCommonFuncServiceContract
    {
        /// <summary>
        /// Takes the host process ID next to the target process ID, as
        /// CreateProcessInConsoleSessionEx does.
        /// </summary>
        [OperationContract]
        void WaitForProcessExit(int ProcessID, int HostProcessID);
        /// <summary>
        /// Same as CreateProcessInConsoleSession, with the calling host's process ID added.
        /// </summary>
        [OperationContract]
        void CreateProcessInConsoleSessionEx(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID);
        [OperationContract]
        void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist);
        /// <summary>
        /// The model name comes back through the ref argument, and the bool reports whether it was
        /// obtained.
        /// </summary>
        [OperationContract]
        bool GetModelName(ref string strModelName);
        [OperationContract]
        bool IsInternertConnected();
        [OperationContract]
        string[] GetHDDInfoForOCC();
        [OperationContract]
        bool GetSerialNumber(ref string strSerialNumber);
        [OperationContract]
        bool GetServiceTag(ref string strServiceTag);
        /// <summary>
        /// All four network values come back through ref parameters in a single round trip.
        /// </summary>
        [OperationContract]
        bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC);
        [OperationContract]
        bool SetRegistryValue(string strItem, string strValue);
        [OperationContract]
        Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth();
        [OperationContract]
        Dictionary<BatteryType, double> GetEstimatedChargeRemaining();
        [OperationContract]
        void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed);
        [OperationContract]
        void GetSystemMemory(ref string strInstalledMemory);
        [OperationContract]
        void GetCachMemory(ref string strCacheMemory);
        [OperationContract]
        void GetComputerSystemInfo(ref string strManufacturer, ref string strModel);
        [OperationContract]
        void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer);
        [OperationContract]
        void GetOperatingSystemInfo(ref string strOS, ref string strSystemType);
        [OperationContract]
        void GetMeVerInfo(ref string strOemInfo);
        [OperationContract]
        void ExecuteWinSchtasksExe(string arguments);       
        [OperationContract]
        int ExecuteWinSchtasksExeWithExitCode(string arguments);
        [OperationContract]
        bool DeleteRegistryValue(string strValue);
        [OperationContract]
        bool DeleteRegistrySubKeyTree(string strValue);
        /// <summary>
        /// Unlike the CreateProcess operations, it returns a string to the caller.
        /// </summary>
        [OperationContract]
        string LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist);
        [OperationContract]
        bool DeleteFiles(string strFilePath);
        [OperationContract]
        bool DeleteFile(string strFilePath);
        [OperationContract]
        bool SetMetricsRegistryValue(string strItem, ref string GUID);
        [OperationContract]
        bool SelfhealSetRegistry(string strKey);
        [OperationContract]
        int CheckWin7RecoveryPartition();        
        /// <summary>
        /// The bool result and the ref flag are separate outputs for the disk at the given index.
        /// </summary>
        [OperationContract]
        bool IsSSD(uint index, ref bool bIsSSD);
        [OperationContract]
        void GetOSCaption(ref string strOSCaption);
        [OperationContract]
        List<string> GetBatteryInstanceName();
        [OperationContract]
        List<string> GetAndSendBatteryInformation();

        /// <summary>
        /// Same signature as BatteryManage.BatteryModule; the object result must be a type the WCF
        /// serializer can send.
        /// </summary>
        [OperationContract]
        object BatteryModule(string method);
        [OperationContract]
        void RegisterPerfService();
    }
}
