/*
 * Client side of the agent's high-privilege helper. Each call is sent over a named pipe to the
 * service the agent hosts, and its reply, including any ref arguments, comes back to the caller. A
 * caller gets a connected instance from WaitForWcf, which keeps trying to open the pipe for at
 * least fifty seconds, and then uses the pass-through methods. Those methods do nothing beyond
 * forwarding to Channel. Timeouts are unlimited, so a call blocks for as long as the helper takes
 * to answer.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.WcfHelper;

namespace CommonPluginBL.WCF
{
    /// <summary>Named-pipe client of the agent's high-privilege helper, with infinite timeouts like the other proxies.</summary>
    public class HighPrivilegeCommonFuncProxy : ClientBase<IHighPrivilegeCommonFuncServiceContract>, IHighPrivilegeCommonFuncServiceContract
    {
        /// <summary>
        /// The address comes from the host type's EndpointAddress, built on the same generic pair
        /// as the agent's host, so client and service use one pipe address. MaxValue timeouts mean
        /// neither sending a call nor waiting for its reply ever times out, so long-running helper
        /// calls are not cut off.
        /// </summary>
        public HighPrivilegeCommonFuncProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                   AgentWcfHost<HighPrivilegeCommonFunc, IHighPrivilegeCommonFuncServiceContract>.EndpointAddress())
        {
        }

        /// <summary>
        /// Makes up to 50 attempts one second apart to open the channel; a proxy that failed to
        /// open is aborted and replaced. False when the agent never answered.
        /// </summary>
        public static bool WaitForWcf(out HighPrivilegeCommonFuncProxy instance)
        {
            // Only failed opens are counted. A success breaks out before the increment, so a
            // tryCount below 50 means the channel opened. For example, two failures and then a
            // success leave tryCount at 2 and return true.
            int tryCount = 0;
            instance = new HighPrivilegeCommonFuncProxy();
            while (tryCount < 50)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    // A ClientBase that failed to open is faulted and can't be opened again, so it
                    // is aborted and a fresh one is built for the next try. The one-second sleep
                    // spaces the attempts, so fifty failures take at least fifty seconds plus the
                    // time of the failed opens.
                    instance.Abort();
                    instance = new HighPrivilegeCommonFuncProxy();
                    System.Threading.Thread.Sleep(1000);
                }
                tryCount++;
            }
            // After 50 failures the out parameter still holds a freshly built, unopened proxy, so
            // callers must check the returned bool rather than the instance.
            return tryCount != 50;
        }

        /// <summary>
        /// Every member from here down forwards to the contract operation of the same name on
        /// Channel. Ref arguments travel to the helper, and its values are written back when the
        /// reply arrives. A failed or faulted channel surfaces as an exception from the call.
        /// </summary>
        public void WaitForProcessExit(int ProcessID, int HostProcessID) { Channel.WaitForProcessExit(ProcessID, HostProcessID); }
        public void CreateProcessInConsoleSessionEx(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID) { Channel.CreateProcessInConsoleSessionEx(fileName, commandLine, workDirecotry, waitExist, HostProcessID); }
        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist) { Channel.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist); }
        public bool GetModelName(ref string strModelName) { return Channel.GetModelName(ref strModelName); }
        public bool IsInternertConnected() { return Channel.IsInternertConnected(); }
        public string[] GetHDDInfoForOCC() { return Channel.GetHDDInfoForOCC(); }
        public bool GetSerialNumber(ref string strSerialNumber) { return Channel.GetSerialNumber(ref strSerialNumber); }
        public bool GetServiceTag(ref string strServiceTag) { return Channel.GetServiceTag(ref strServiceTag); }
        public bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC) { return Channel.GetIPAddress(ref strIP, ref strGateway, ref strPing, ref strMAC); }
        public bool SetRegistryValue(string strItem, string strValue) { return Channel.SetRegistryValue(strItem, strValue); }
        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth() { return Channel.GetBatteryHealth(); }
        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining() { return Channel.GetEstimatedChargeRemaining(); }
        public void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed) { Channel.GetProcessorInfo(ref cpuInfo, ref clockSpeed); }
        public void GetSystemMemory(ref string strInstalledMemory) { Channel.GetSystemMemory(ref strInstalledMemory); }
        public void GetCachMemory(ref string strCacheMemory) { Channel.GetCachMemory(ref strCacheMemory); }
        public void GetComputerSystemInfo(ref string strManufacturer, ref string strModel) { Channel.GetComputerSystemInfo(ref strManufacturer, ref strModel); }
        public void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer) { Channel.GetBIOSInfo(ref strSerialNumber, ref strBIOSVer); }
        public void GetOperatingSystemInfo(ref string strOS, ref string strSystemType) { Channel.GetOperatingSystemInfo(ref strOS, ref strSystemType); }
        public void GetMeVerInfo(ref string strOemInfo) { Channel.GetMeVerInfo(ref strOemInfo); }
        public void ExecuteWinSchtasksExe(string arguments) { Channel.ExecuteWinSchtasksExe(arguments); }
        public int ExecuteWinSchtasksExeWithExitCode(string arguments) { return Channel.ExecuteWinSchtasksExeWithExitCode(arguments); }
        public bool DeleteRegistryValue(string strValue) { return Channel.DeleteRegistryValue(strValue); }
        public bool DeleteRegistrySubKeyTree(string strValue) { return Channel.DeleteRegistrySubKeyTree(strValue); }
        public string LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist) { return Channel.LaunchProgram(fileName, commandLine, workDirecotry, waitExist); }
        public bool DeleteFiles(string strFilePath) { return Channel.DeleteFiles(strFilePath); }
        public bool DeleteFile(string strFilePath) { return Channel.DeleteFile(strFilePath); }
        public bool SetMetricsRegistryValue(string strItem, ref string GUID) { return Channel.SetMetricsRegistryValue(strItem, ref GUID); }
        public bool SelfhealSetRegistry(string strKey) { return Channel.SelfhealSetRegistry(strKey); }
        public int CheckWin7RecoveryPartition() { return Channel.CheckWin7RecoveryPartition(); }
        public bool IsSSD(uint index, ref bool bIsSSD) { return Channel.IsSSD(index, ref bIsSSD); }
        public void GetOSCaption(ref string strOSCaption) { Channel.GetOSCaption(ref strOSCaption); }
        public List<string> GetBatteryInstanceName() { return Channel.GetBatteryInstanceName(); }
        public List<string> GetAndSendBatteryInformation() { return Channel.GetAndSendBatteryInformation(); }
        public object BatteryModule(string method) { return Channel.BatteryModule(method); }
        public void RegisterPerfService() { Channel.RegisterPerfService(); }
    }
}
