using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// The machine's facts, read from WMI (Windows Management Instrumentation), and its network
    /// state. A fact that can't be read leaves the caller's value as it was and the call returns
    /// false. Where the runtime has no WMI, MachineFacts reads the same facts from this machine.
    /// </summary>
    public class SystemInformationWrapper
    {
        private static readonly SystemInformationWrapper _instance = new SystemInformationWrapper();

        public static SystemInformationWrapper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The model, as Win32_ComputerSystem gives it; where WMI can't answer, the firmware's
        /// product name that Windows keeps in HKLM\HARDWARE\DESCRIPTION\System\BIOS.
        /// </summary>
        public bool GetModelName(ref string strModelName)
        {
            if (Read("SELECT Model FROM Win32_ComputerSystem", "Model", ref strModelName))
            {
                return true;
            }
            try
            {
                using (RegistryKey bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    string model = bios != null ? bios.GetValue("SystemProductName") as string : null;
                    if (string.IsNullOrEmpty(model))
                    {
                        return false;
                    }
                    strModelName = model.Trim();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The serial number of the BIOS.</summary>
        public static bool GetSerialNumber(ref string strSerialNumber)
        {
            return Read("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber", ref strSerialNumber);
        }

        /// <summary>The service tag: the Version of Win32_ComputerSystemProduct, as the shell reads it.</summary>
        public static bool GetServiceTag(ref string strServiceTag)
        {
            return Read("SELECT Version FROM Win32_ComputerSystemProduct", "Version", ref strServiceTag);
        }

        public static void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
            Read("SELECT Manufacturer FROM Win32_ComputerSystem", "Manufacturer", ref strManufacturer);
            Read("SELECT Model FROM Win32_ComputerSystem", "Model", ref strModel);
        }

        public static void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer)
        {
            Read("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber", ref strSerialNumber);
            Read("SELECT SMBIOSBIOSVersion FROM Win32_BIOS", "SMBIOSBIOSVersion", ref strBIOSVer);
        }

        /// <summary>The processor's name and its highest clock, such as "2400 MHz".</summary>
        public static void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
            Read("SELECT Name FROM Win32_Processor", "Name", ref cpuInfo);
            string speed = null;
            if (Read("SELECT MaxClockSpeed FROM Win32_Processor", "MaxClockSpeed", ref speed))
            {
                clockSpeed = speed + " MHz";
            }
        }

        /// <summary>The installed memory, such as "8 GB".</summary>
        public static void GetSystemMemory(ref string strInstalledMemory)
        {
            List<object> capacities = Query("SELECT Capacity FROM Win32_PhysicalMemory", "Capacity");
            if (capacities.Count > 0)
            {
                ulong bytes = capacities.Aggregate(0UL, (sum, capacity) => sum + Convert.ToUInt64(capacity));
                strInstalledMemory = (bytes / (1024UL * 1024 * 1024)).ToString(CultureInfo.InvariantCulture) + " GB";
            }
        }

        /// <summary>The processor's largest cache, such as "6144 KB".</summary>
        public static void GetCachMemory(ref string strCacheMemory)
        {
            string l3 = null, l2 = null;
            Read("SELECT L3CacheSize FROM Win32_Processor", "L3CacheSize", ref l3);
            Read("SELECT L2CacheSize FROM Win32_Processor", "L2CacheSize", ref l2);
            string cache = !string.IsNullOrEmpty(l3) && l3 != "0" ? l3 : l2;
            if (!string.IsNullOrEmpty(cache))
            {
                strCacheMemory = cache + " KB";
            }
        }

        /// <summary>The Windows edition with its version, and the system type, such as "x64-based PC".</summary>
        public static void GetOperatingSystemInfo(ref string strOS, ref string strSystemType)
        {
            string caption = null, version = null;
            if (Read("SELECT Caption FROM Win32_OperatingSystem", "Caption", ref caption)
                && Read("SELECT Version FROM Win32_OperatingSystem", "Version", ref version))
            {
                strOS = caption.Trim() + " " + version;
            }
            Read("SELECT SystemType FROM Win32_ComputerSystem", "SystemType", ref strSystemType);
        }

        public static void GetOSCaption(ref string strOSCaption)
        {
            Read("SELECT Caption FROM Win32_OperatingSystem", "Caption", ref strOSCaption);
        }

        /// <summary>The version of the Intel Management Engine Interface's driver.</summary>
        public static void GetMeVerInfo(ref string strOemInfo)
        {
            Read("SELECT DriverVersion FROM Win32_PnPSignedDriver WHERE DeviceName LIKE '%Management Engine Interface%'",
                "DriverVersion", ref strOemInfo);
        }

        /// <summary>The fixed disks, one line each: "model, size in GB, media type".</summary>
        public static string[] GetHDDInfoForOCC()
        {
            var disks = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Model, Size, MediaType FROM Win32_DiskDrive"))
                {
                    foreach (ManagementBaseObject disk in searcher.Get())
                    {
                        ulong size = disk["Size"] != null ? Convert.ToUInt64(disk["Size"]) : 0;
                        disks.Add(string.Format(CultureInfo.InvariantCulture, "{0}, {1} GB, {2}",
                            disk["Model"], size / 1000000000UL, disk["MediaType"]));
                    }
                }
            }
            catch (Exception)
            {
            }
            return disks.ToArray();
        }

        /// <summary>
        /// The address, gateway and MAC address of the first working network adapter that has a
        /// gateway, and how the gateway answers a ping ("12 ms", or the failure).
        /// </summary>
        public static bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC)
        {
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    GatewayIPAddressInformation gateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
                    UnicastIPAddressInformation address = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (gateway == null || address == null)
                    {
                        continue;
                    }
                    strIP = address.Address.ToString();
                    strGateway = gateway.Address.ToString();
                    strMAC = string.Join("-", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                    using (Ping ping = new Ping())
                    {
                        PingReply reply = ping.Send(gateway.Address, 3000);
                        strPing = reply.Status == IPStatus.Success ? reply.RoundtripTime + " ms" : reply.Status.ToString();
                    }
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>True when a network adapter other than loopback or a tunnel has a gateway.</summary>
        public static bool IsInternertConnected()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && n.GetIPProperties().GatewayAddresses.Count > 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Restarts Windows now, through the system's shutdown program.</summary>
        public static void RestartSystem()
        {
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), "/r /t 0")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The property of the query's last row, when it has a value.</summary>
        private static bool Read(string query, string property, ref string value)
        {
            List<object> values = Query(query, property);
            if (values.Count == 0)
            {
                return false;
            }
            value = values[values.Count - 1].ToString().Trim();
            return true;
        }

        private static List<object> Query(string query, string property)
        {
            var values = new List<object>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject row in searcher.Get())
                    {
                        if (row[property] != null)
                        {
                            values.Add(row[property]);
                        }
                    }
                }
            }
            catch (NotImplementedException)
            {
                values.AddRange(MachineFacts.Query(query, property));
            }
            catch (Exception)
            {
            }
            return values;
        }
    }
}
