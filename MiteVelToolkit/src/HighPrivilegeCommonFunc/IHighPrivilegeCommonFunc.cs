using System.Collections.Generic;

namespace MiteVelToolkit.HighPrivilegeCommonFunc
{
    /// <summary>
    /// The work a part can't do with the user's rights: registry values under the product's key,
    /// scheduled tasks, programs started in the console session, hardware and battery facts. The
    /// common plug-in exports it; in the console hosts it runs in process, elsewhere it goes to
    /// the high-privilege agent over WCF.
    /// </summary>
    public interface IHighPrivilegeCommonFunc
    {
        void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist);
        void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID);
        string LaunchProgramWithLowerPrivilege(string command, string cmdLine, string startupPath, bool waitForWindow);
        void ExecuteWinSchtasksExe(string arguments);

        bool SetRegistryValue(string strItem, string strValue);
        bool SelfhealSetRegistry(string strKey);

        bool GetModelName(ref string strModelName);
        bool GetServiceTag(ref string strServiceTag);
        void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed);
        void GetSystemMemory(ref string strInstalledMemory);
        void GetCachMemory(ref string strCacheMemory);
        void GetComputerSystemInfo(ref string strManufacturer, ref string strModel);
        void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer);
        void GetOperatingSystemInfo(ref string strOS, ref string strSystemType);
        void GetMeVerInfo(ref string strOemInfo);
        void GetOSCaption(ref string strOSCaption);

        /// <summary>1 when the Windows 7 recovery partition is there, 8 when none is found.</summary>
        int CheckWin7RecoveryPartition();

        object BatteryModule(string method);
        bool IsBatteryExist();
        bool IsSupportBCF();
        bool IsEnableBCF();
        bool GetBatteryDriverNum(ref int batteryDriverNum);
        Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth();
        Dictionary<BatteryType, double> GetEstimatedChargeRemaining();
    }

    /// <summary>
    /// Which battery a value is about. The parts call the main battery bat1 or Internal and the
    /// second (sheet) battery bat2 or External; in this order of the names, ToString gives bat1
    /// and bat2, as the battery program prints them.
    /// </summary>
    public enum BatteryType
    {
        Internal,
        bat1 = Internal,
        bat2,
        External = bat2
    }

    /// <summary>
    /// A battery's health as the battery program reports it: OK, or a status this contract doesn't
    /// name, which counts as not OK.
    /// </summary>
    public enum BatterHealthStatusEnum
    {
        BATTERYSTATUSOK,
        BATTERYSTATUSUNKNOWN
    }
}
