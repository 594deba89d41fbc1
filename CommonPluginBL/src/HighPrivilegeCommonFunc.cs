/*
 * Implements the shared high-privilege helper contract as a single MEF export, and nearly every
 * method follows one pattern keyed on AppCore.HostProcess. When the current host is VCGUIConsole
 * or VCCoreServiceConsole, the request is served in-process by VCCommonFunc,
 * SystemInformationWrapper or the battery helpers. Any other host first asks VCCommonFunc to open
 * the agent service. Only if that succeeds and HighPrivilegeCommonFuncProxy.WaitForWcf hands back
 * a proxy does it forward the same arguments over WCF and close the proxy. If either step fails,
 * nothing is done and the method's starting default comes back: false, null, -1, an empty
 * collection, or ref arguments left as passed. A few members skip the host check, the
 * recovery-partition check keeps a lock-guarded cache, and RegisterPerfService runs locally only
 * in the core service console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using CommonPluginBL.WCF;
using System.ComponentModel.Composition;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;

namespace CommonPluginBL
{
    /// <summary>
    /// CreationPolicy.Shared makes the MEF container hand the same instance to every importer of
    /// IHighPrivilegeCommonFunc, so the cached recovery-partition state and its lock further down
    /// are shared by all of them within that container.
    /// </summary>
    [Export(typeof(IHighPrivilegeCommonFunc))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HighPrivilegeCommonFunc : IHighPrivilegeCommonFunc
    {
        #region IHighPrivilegeCommonFunc Members
        /// <summary>
        /// Starts fileName with commandLine in workDirecotry, and waitExist is passed through
        /// unchanged to whichever side runs it. Nothing is returned, so a failure to open the agent
        /// or obtain a proxy goes unreported to the caller.
        /// </summary>
        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            // The two console hosts do the work themselves, while every other host must delegate
            // through the agent service; this same two-value test opens most methods below.
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                VCCommonFunc.Instance.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
            }
            else
            {
                // Opening the agent service comes before any proxy is built; when it returns false
                // the method ends without starting anything.
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    // WaitForWcf assigns client through its out parameter, so the value it leaves
                    // there replaces the instance constructed above, and the forwarded call is
                    // made only when it returns true.
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        client.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
                        client.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as the four-argument overload, but HostProcessID is used only on the agent
        /// path, where it goes to CreateProcessInConsoleSessionEx; the in-process branch calls the
        /// four-argument VCCommonFunc method and does not pass it on.
        /// </summary>
        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                VCCommonFunc.Instance.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        client.CreateProcessInConsoleSessionEx(fileName, commandLine, workDirecotry, waitExist, HostProcessID);
                        client.Close();
                    }
                }
            }
        }

        /// <summary>
        /// strModelName is written only by whichever call runs; if the agent cannot be opened or
        /// reached, it keeps its incoming value and false is returned.
        /// </summary>
        public bool GetModelName(ref string strModelName)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                // This branch goes through the SystemInformationWrapper instance, while the other
                // system queries below call it statically.
                result = SystemInformationWrapper.Instance.GetModelName(ref strModelName);
            }
            else
            {
                bool isOpened = VCCommonFunc.Instance.OpenVCAgentServic();
                if (isOpened)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetModelName(ref strModelName);
                        client.Close();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Has no host check, so the help request always runs in the calling process whatever the
        /// host is.
        /// </summary>
        public void LaunchWindowsHelp(string title, int style)
        {
            VCCommonFunc.Instance.LaunchWindowsHelp(title, style);
        }
        /// <summary>
        /// Returns false both when the check itself reports no connection and when the agent path
        /// cannot be completed, so the result alone does not tell the two apart.
        /// </summary>
        public bool IsInternertConnected()
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = SystemInformationWrapper.IsInternertConnected();
            }
            else
            {
                bool isOpened = VCCommonFunc.Instance.OpenVCAgentServic();
                if (isOpened)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.IsInternertConnected();
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the array produced by whichever side runs; when the agent route fails, the
        /// result stays null, so callers must test for null before indexing.
        /// </summary>
        public string[] GetHDDInfoForOCC()
        {
            string[] hddInfo = null;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                hddInfo = SystemInformationWrapper.GetHDDInfoForOCC();
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        hddInfo = client.GetHDDInfoForOCC();
                        client.Close();
                    }
                }
            }
            return hddInfo;
        }

        /// <summary>
        /// Same pattern as GetModelName: false, with strSerialNumber untouched, when the agent
        /// cannot be opened or reached.
        /// </summary>
        public bool GetSerialNumber(ref string strSerialNumber)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = SystemInformationWrapper.GetSerialNumber(ref strSerialNumber);
            }
            else
            {
                bool result2 = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result2)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetSerialNumber(ref strSerialNumber);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// strServiceTag is written only by the call that runs; an unreachable agent leaves it as
        /// passed and yields false.
        /// </summary>
        public bool GetServiceTag(ref string strServiceTag)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = SystemInformationWrapper.GetServiceTag(ref strServiceTag);
            }
            else
            {
                bool result2 = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result2)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetServiceTag(ref strServiceTag);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// All four ref strings travel together in one call, so on the agent path they are filled
        /// from a single reply. If the route fails, all four keep their incoming values and false
        /// is returned.
        /// </summary>
        public bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = SystemInformationWrapper.GetIPAddress(ref strIP, ref strGateway, ref strPing, ref strMAC);
            }
            else
            {
                bool result2 = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result2)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetIPAddress(ref strIP, ref strGateway, ref strPing, ref strMAC);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes strValue under strItem through the static VCCommonFunc helper in-process, or
        /// through the agent otherwise. False covers both a failure reported by that call and an
        /// agent that could not be reached.
        /// </summary>
        public bool SetRegistryValue(string strItem, string strValue)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.SetRegistryValue(strItem, strValue);
            }
            else
            {
                bool result2 = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result2)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.SetRegistryValue(strItem, strValue);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// GUID is a ref argument, so whatever the called side writes back replaces the caller's
        /// value; on a failed agent route it is left as passed in.
        /// </summary>
        public bool SetMetricsRegistryValue(string strItem, ref string GUID)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.SetMetricsRegistryValue(strItem, ref GUID);
            }
            else
            {
                bool result2 = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result2)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.SetMetricsRegistryValue(strItem, ref GUID);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the other methods, the agent path does not call WaitForWcf. It constructs the
        /// proxy and calls it directly.
        /// </summary>
        public void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                // The in-process branch has no exception handling, so a failure here reaches the
                // caller, unlike the guarded agent branch.
                MiteVel.Utilities.KeyUtilities.SystemInformationWrapper.GetProcessorInfo(ref cpuInfo, ref clockSpeed);
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    // The empty catch discards any exception from building, calling or closing the
                    // proxy, leaving cpuInfo and clockSpeed as passed.
                    try
                    {
                        HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                        client.GetProcessorInfo(ref cpuInfo, ref clockSpeed);
                        client.Close();
                    }
                    catch { }

                }
            }
        }
        /// <summary>
        /// The in-process branch returns early with no exception handling. The whole agent path
        /// sits in a try whose empty catch swallows any failure, including from opening the agent,
        /// and leaves strInstalledMemory unchanged.
        /// </summary>
        public void GetSystemMemory(ref string strInstalledMemory)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetSystemMemory(ref strInstalledMemory);
                return;
            }
            try
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        client.GetSystemMemory(ref strInstalledMemory);
                        client.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// strCacheMemory is written only by whichever side runs; an agent that cannot be opened or
        /// reached leaves it unchanged, and nothing reports which happened.
        /// </summary>
        public void GetCachMemory(ref string strCacheMemory)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetCachMemory(ref strCacheMemory);
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        client.GetCachMemory(ref strCacheMemory);
                        client.Close();
                    }
                }
            }
        }
        /// <summary>
        /// An early return replaces the else branch used elsewhere. Both ref strings come back from
        /// one call, or stay as passed when the agent route fails.
        /// </summary>
        public void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetComputerSystemInfo(ref strManufacturer, ref strModel);
                return;
            }
            bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
            if (ret)
            {
                HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                {
                    client.GetComputerSystemInfo(ref strManufacturer, ref strModel);
                    client.Close();
                }
            }
        }
        /// <summary>
        /// Here strSerialNumber is filled together with the BIOS version by one call, separately
        /// from GetSerialNumber above. Both keep their incoming values when the agent cannot be
        /// reached.
        /// </summary>
        public void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetBIOSInfo(ref strSerialNumber, ref strBIOSVer);
                return;
            }
            bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
            if (ret)
            {
                HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                {
                    client.GetBIOSInfo(ref strSerialNumber, ref strBIOSVer);
                    client.Close();
                }
            }
        }
        /// <summary>
        /// Both ref strings are written only by the call that runs; a failed agent route leaves
        /// strOS and strSystemType as passed.
        /// </summary>
        public void GetOperatingSystemInfo(ref string strOS, ref string strSystemType)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetOperatingSystemInfo(ref strOS, ref strSystemType);
                return;
            }
            bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
            if (ret)
            {
                HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                {
                    client.GetOperatingSystemInfo(ref strOS, ref strSystemType);
                    client.Close();
                }
            }
        }
        /// <summary>
        /// strOemInfo is filled in-process or by the agent; an unreachable agent leaves it
        /// untouched with no indication.
        /// </summary>
        public void GetMeVerInfo(ref string strOemInfo)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetMeVerInfo(ref strOemInfo);
                return;
            }
            bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
            if (ret)
            {
                HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                {
                    client.GetMeVerInfo(ref strOemInfo);
                    client.Close();
                }
            }
        }
        /// <summary>
        /// Passes arguments unchanged to ExecuteWinSchtasksExe on either side and reports no
        /// outcome; ExecuteWinSchtasksExeWithExitCode below is the variant that returns one.
        /// </summary>
        public void ExecuteWinSchtasksExe(string arguments)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                VCCommonFunc.Instance.ExecuteWinSchtasksExe(arguments);
                return;
            }
            bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
            if (ret)
            {
                HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                {
                    client.ExecuteWinSchtasksExe(arguments);
                    client.Close();
                }
            }
        }
        public int ExecuteWinSchtasksExeWithExitCode(string arguments)
        {
            // -1 is what the caller gets when the agent cannot be opened or reached. The
            // in-process overload receives exitCode by ref, so -1 also remains unless that call
            // writes it.
            int exitCode = -1;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                VCCommonFunc.Instance.ExecuteWinSchtasksExe(arguments, ref exitCode);
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        // On the agent path the code comes back as the return value rather than
                        // through a ref argument.
                        exitCode = client.ExecuteWinSchtasksExeWithExitCode(arguments);
                        client.Close();
                    }
                }
            }
            return exitCode;
        }
        /// <summary>
        /// Deletes strValue via the static VCCommonFunc helper in-process, or via the agent
        /// otherwise. False means either that call reported failure or the agent route did not
        /// complete.
        /// </summary>
        public bool DeleteRegistryValue(string strValue)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.DeleteRegistryValue(strValue);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.DeleteRegistryValue(strValue);
                        client.Close();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same routing as DeleteRegistryValue, with strValue passed unchanged to
        /// DeleteRegistrySubKeyTree on whichever side runs.
        /// </summary>
        public bool DeleteRegistrySubKeyTree(string strValue)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.DeleteRegistrySubKeyTree(strValue);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.DeleteRegistrySubKeyTree(strValue);
                        client.Close();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns whatever string the launching side produces, and string.Empty when the agent
        /// cannot be opened or reached. Unlike LaunchProgramWithLowerPrivilege, this method hands
        /// the launch itself to the agent on non-console hosts.
        /// </summary>
        public string LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            string res = string.Empty;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                res = VCCommonFunc.Instance.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        res = client.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
                        client.Close();
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Deletes through the static VCCommonFunc helper in-process, or through the agent; false
        /// also covers an agent that could not be reached.
        /// </summary>
        public bool DeleteFile(string strFilePath)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.DeleteFile(strFilePath);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.DeleteFile(strFilePath);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same routing as DeleteFile, but calls the DeleteFiles member on each side with
        /// strFilePath unchanged.
        /// </summary>
        public bool DeleteFiles(string strFilePath)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.DeleteFiles(strFilePath);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.DeleteFiles(strFilePath);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// strKey is passed unchanged to SelfhealSetRegistry on the VCCommonFunc instance or on the
        /// agent, and false also covers an unreachable agent.
        /// </summary>
        public bool SelfhealSetRegistry(string strKey)
        {
            bool result = false;
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                result = VCCommonFunc.Instance.SelfhealSetRegistry(strKey);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.SelfhealSetRegistry(strKey);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Serves both as the value reported when the partition is not found and as the marker for
        /// an unfilled cache: while the cached state equals it, the next call queries the agent
        /// again.
        /// </summary>
        private const int RecoveryPartitionNotFoundState = 8;
        /// <summary>
        /// Cached agent answer, starting at the sentinel; because the export is Shared, every
        /// importer sees the same cached value.
        /// </summary>
        private int _recoveryPartitionState = RecoveryPartitionNotFoundState;
        /// <summary>
        /// Lock object that serialises the check-and-fill of the cache, so concurrent callers do
        /// not query the agent at the same time.
        /// </summary>
        private Object _p1Object = new Object();
        /// <summary>
        /// Always goes to the agent, with no in-process branch for the console hosts. Example: on
        /// the first call the agent answers 3, so 3 is cached, and later calls skip the agent and
        /// return 3 while IsCheckP1Exist is true. If the agent answers 8 or cannot be reached, the
        /// cache stays 8 and the next call asks again.
        /// </summary>
        public int CheckWin7RecoveryPartition()
        {
            lock (_p1Object)
            {
                if (_recoveryPartitionState == RecoveryPartitionNotFoundState)
                {
                    bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                    if (result)
                    {
                        HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                        if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                        {
                            _recoveryPartitionState = client.CheckWin7RecoveryPartition();
                            client.Close();
                        }
                    }

                }
                // This check runs on every call, even with a cached answer, and forces 8 without
                // clearing the cache; so a cached 3 is returned again once IsCheckP1Exist reports
                // true.
                if (!VCCommonFunc.IsCheckP1Exist())
                {
                    return RecoveryPartitionNotFoundState;
                }
            }
            return _recoveryPartitionState;
        }

        /// <summary>
        /// bIsSSD is written through ref on both paths. When the agent cannot be reached it keeps
        /// its incoming value and the method returns false.
        /// </summary>
        public bool IsSSD(uint index, ref bool bIsSSD)
        {
            bool result = false;

            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                // Both branches pass index and bIsSSD straight through; the returned bool comes
                // from the called side and is distinct from the flag written into bIsSSD.
                result = VCCommonFunc.Instance.IS_SSD(index, ref bIsSSD);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.IsSSD(index, ref bIsSSD);
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// strOSCaption keeps its incoming value when the agent route fails, and no return value
        /// reports whether it was filled.
        /// </summary>
        public void GetOSCaption(ref string strOSCaption)
        {
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                SystemInformationWrapper.GetOSCaption(ref strOSCaption);
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        client.GetOSCaption(ref strOSCaption);
                        client.Close();
                    }
                }
            }
        }

        public List<string> GetAndSendBatteryInformation()
        {
            // Starting with an empty list means a failed agent route returns an empty list rather
            // than null; either successful branch replaces it with the list from the called side.
            List<string> result = new List<string>();
            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
                // A new BatteryStatusFunction is created for each call; no battery helper is kept
                // between calls.
                result = batteryStatus.GetAndSendBatteryInformation();
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetAndSendBatteryInformation();
                        client.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// No host check: a new BatteryManage is created on every call, method is passed to it
        /// unchanged, and the object it returns is handed back as is.
        /// </summary>
        public object BatteryModule(string method)
        {
            object result = null;
            BatteryManage batteryManage = new BatteryManage();
            result = batteryManage.BatteryModule(method);
            return result;
        }

        /// <summary>
        /// IsSupportBCF and IsEnableBCF below always run in-process on a fresh
        /// BatteryStatusFunction, whatever the host.
        /// </summary>
        public bool IsSupportBCF()
        {
            BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
            return batteryStatus.IsSupportBCF();
        }

        public bool IsEnableBCF()
        {
            BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
            return batteryStatus.IsEnableBCF();
        }

        #region BCF2.0
        /// <summary>
        /// Always in-process, on a new BatteryManage each call, regardless of host.
        /// </summary>
        public bool IsBatteryExist()
        {
            BatteryManage batteryManage = new BatteryManage();
            return batteryManage.IsBatteryExist();
        }

        /// <summary>
        /// Also in-process only; batteryDriverNum is written by BatteryStatusFunction, and the bool
        /// comes from the same call.
        /// </summary>
        public bool GetBatteryDriverNum(ref int batteryDriverNum)
        {
            BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
            return batteryStatus.GetBatteryDriverNum(ref batteryDriverNum);
        }

        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            // Starting with an empty dictionary lets callers enumerate the result even when the
            // agent cannot be reached. A successful branch replaces it with the called side's
            // dictionary, which holds at most one entry per BatteryType because the type is the
            // key.
            Dictionary<BatteryType, BatterHealthStatusEnum> result = new Dictionary<BatteryType, BatterHealthStatusEnum>();

            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
                result = batteryStatus.GetBatteryHealth();
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetBatteryHealth();
                        client.Close();
                    }
                }
            }
            return result;
        }

        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining()
        {
            // Same empty-default pattern, mapping each BatteryType present to a double; an
            // unreachable agent yields an empty map rather than zero values.
            Dictionary<BatteryType, double> result = new Dictionary<BatteryType, double>();

            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
                result = batteryStatus.GetEstimatedChargeRemaining();
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetEstimatedChargeRemaining();
                        client.Close();
                    }
                }
            }

            return result;
        }

        public List<string> GetBatteryInstanceName()
        {
            // Returns an empty list, never null, when the agent route does not complete; otherwise
            // it returns the list produced by the side that ran.
            List<string> result = new List<string>();

            if (AppCore.HostProcess == VCHostProcess.VCGUIConsole || AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                BatteryStatusFunction batteryStatus = new BatteryStatusFunction();
                result = batteryStatus.GetBatteryInstanceName();
            }
            else
            {
                bool ret = VCCommonFunc.Instance.OpenVCAgentServic();
                if (ret)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        result = client.GetBatteryInstanceName();
                        client.Close();
                    }
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Starts the program directly from the calling process regardless of host, with no window
        /// and standard output redirected; only the optional wait involves the agent. The return
        /// value is string.Empty on every path, and the empty catch swallows any exception from
        /// starting the process or talking to the agent.
        /// </summary>
        public string LaunchProgramWithLowerPrivilege(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            string res = string.Empty;
            try
            {
                // The using block disposes the Process object on every exit, including when Start
                // throws; disposing releases the object but does not end the started program.
                using (Process process = new Process())
                {
                    ProcessStartInfo processMonitor = new ProcessStartInfo(command);
                    // A null or empty startupPath falls back to this process's current directory,
                    // read at the moment of the call.
                    if (String.IsNullOrEmpty(startupPath))
                    {
                        processMonitor.WorkingDirectory = Directory.GetCurrentDirectory().ToString();
                    }
                    else
                    {
                        processMonitor.WorkingDirectory = startupPath;
                    }
                    processMonitor.Arguments = cmdLine;
                    // Redirecting standard output requires UseShellExecute to be false. The output
                    // stream is drained and discarded only while waiting for the child to exit.
                    processMonitor.UseShellExecute = false;

                    processMonitor.RedirectStandardOutput = true;
                    processMonitor.CreateNoWindow = true;
                    processMonitor.WindowStyle = ProcessWindowStyle.Hidden;

                    process.StartInfo = processMonitor;
                    process.Start();

                    // With waitForWindow set, this thread waits for the agent's WaitForProcessExit
                    // call to return; if the agent cannot be opened or reached, the method returns
                    // at once without waiting.
                    if (waitForWindow)
                    {
                        // BeginOutputReadLine must come after Start; it begins the asynchronous
                        // read of the redirected stream before the agent wait starts.
                        process.BeginOutputReadLine();
                        bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                        if (result)
                        {
                            HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                            if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                            {
                                // Both the child's id and this process's id go to the agent;
                                // process.Id is read while the Process object is still alive
                                // inside the using block.
                                client.WaitForProcessExit(process.Id, Process.GetCurrentProcess().Id);
                                client.Close();
                            }
                        }
                    }
                    else
                    {
                        res = string.Empty;
                    }
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// Unlike the other methods, only VCCoreServiceConsole registers locally through
        /// Utilities.RegisterService; the GUI console host is routed through the agent like every
        /// other host.
        /// </summary>
        public void RegisterPerfService()
        {
            if (AppCore.HostProcess == VCHostProcess.VCCoreServiceConsole)
            {
                Utilities.RegisterService();
            }
            else
            {
                bool result = VCCommonFunc.Instance.OpenVCAgentServic();
                if (result)
                {
                    HighPrivilegeCommonFuncProxy client = new HighPrivilegeCommonFuncProxy();
                    if (HighPrivilegeCommonFuncProxy.WaitForWcf(out client))
                    {
                        client.RegisterPerfService();
                        client.Close();
                    }
                }
            }
        }
        #endregion
    }

}
