/*
 * Collects a snapshot of machine facts in the constructor: UTC offset, locale, OS version, service
 * pack with the graphics adapter, installed RAM and default browser. ToString renders them as
 * key=value lines. Most values come from WMI queries and the registry. When
 * globalData.bCareProduct is set, the constructor also runs GetDiskData and GetMemoryData, which
 * fill static fields shared by all instances, and ToString then appends those figures. One
 * exception in the constructor is logged and leaves every field not yet assigned at its initial
 * value.
 */
using System;
using System.Management;
using System.Text;

using Microsoft.Win32;

namespace Analyzer
{
    class BasicSystemInfo
    {
        #region Private member data
        /// <summary>
        /// Bytes in 2^20, the divisor for disk sizes, so 2,147,483,648 bytes becomes 2048 MB.
        /// </summary>
        internal const double MegaByte = 1048576.0;

        /// <summary>
        /// These static figures are added to, never assigned, by GetDiskData and GetMemoryData, and
        /// nothing in this class resets them, so each call adds onto the totals already held.
        /// </summary>
        internal static double DiskSizeinMB;
        internal static double FreeDiskSizeinMB;
        internal static double PercentDiskTime;
        internal static double PhysicalMemorySize;
        internal static double FreeMemorySize;
        internal static double MemoryPagesPerSec;
        internal static double MemoryCacheByes;
        internal static double MemoryCacheByesPeak;

        internal String baseUTCOffset_sec = "";
        internal String locale = "";
        internal String OS_version = "";
        internal String OS_servicePack = "";
        internal UInt64 RAM_installed = 0;
        internal String defaultBrowser = "n/a";


        #endregion
        #region Public methods and properties
        #region Constructors
        public BasicSystemInfo()
        {
            // A single try covers every step, so a failure partway, for example in the graphics
            // query, skips all later assignments; those fields keep their defaults, such as
            // defaultBrowser staying "n/a".
            try
            {
                TimeSpan baseUTCOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now.ToLocalTime());
                // The offset is written in seconds, so a zone one hour behind UTC gives "-3600".
                baseUTCOffset_sec = baseUTCOffset.TotalSeconds.ToString();
                locale = CultureOps.InstalledLocalCulture.ToString();
                OS_version = Environment.OSVersion.Version.ToString();
                // The service-pack field also carries the graphics adapter, as "GFX:<description>
                // SP:<service pack>".
                OS_servicePack = "GFX:" + getGraphicsCard() + " SP:" + Environment.OSVersion.ServicePack.ToString();
                RAM_installed = countPhysicalMemory();
                defaultBrowser = getDefaultBrowser();
                if (globalData.bCareProduct)
                {
                    GetDiskData();
                    GetMemoryData();
                }
            }
            catch (Exception ex)
            {
                globalData.addmsg("Warning: Exception inside BasicSystemInfo(): ");
                globalData.addmsg("   " + ex.ToString());
            }
        }
        #endregion
        #region Overridden methods
        /// <summary>
        /// Emits one line per field, each ending in \n. The disk and memory lines appear only when
        /// bCareProduct is set, with disk values at two decimals and memory values at none, both
        /// formatted in the current culture.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("baseUTCOffset_sec=" + baseUTCOffset_sec.ToString() + "\n");
            sb.Append("locale=" + locale + "\n");
            sb.Append("OS_version=" + OS_version + "\n");
            sb.Append("OS_servicePack=" + OS_servicePack + "\n");
            sb.Append("RAM_installed=" + RAM_installed.ToString() + "\n");
            sb.Append("default_browser=" + defaultBrowser.ToString() + "\n");
            if (globalData.bCareProduct)
            {
                string diskFormat = "F2";
                string memoryFormat = "F0";
                sb.Append("DiskSizeinMB=" + DiskSizeinMB.ToString(diskFormat) + "\n");
                sb.Append("FreeDiskSizeinMB=" + FreeDiskSizeinMB.ToString(diskFormat) + "\n");
                sb.Append("PercentDiskTime=" + PercentDiskTime.ToString(diskFormat) + "\n");
                sb.Append("PhysicalMemorySize=" + PhysicalMemorySize.ToString(memoryFormat) + "\n");
                sb.Append("FreeMemorySize=" + FreeMemorySize.ToString(memoryFormat) + "\n");
                sb.Append("MemoryPagesPerSec=" + MemoryPagesPerSec.ToString(memoryFormat) + "\n");
                sb.Append("MemoryCacheByes=" + MemoryCacheByes.ToString(memoryFormat) + "\n");
                sb.Append("MemoryCacheByesPeak=" + MemoryCacheByesPeak.ToString(memoryFormat) + "\n");
            }

            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Sums every row of two WMI classes: raw memory performance counters into the page,
        /// available, cache and peak-cache fields, then each module's Capacity into
        /// PhysicalMemorySize. Each value is unboxed to its unsigned type before widening to
        /// double, so a property of another runtime type throws to the caller.
        /// </summary>
        public static void GetMemoryData()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher())
            {
                searcher.Query.QueryString = "select * from Win32_PerfRawData_PerfOS_Memory";
                foreach (ManagementBaseObject memory in searcher.Get())
                {
                    MemoryPagesPerSec += (uint)memory["PagesPersec"];
                    FreeMemorySize += (ulong)memory["AvailableBytes"];
                    MemoryCacheByes += (ulong)memory["CacheBytes"];
                    MemoryCacheByesPeak += (ulong)memory["CacheBytesPeak"];
                }

                searcher.Query.QueryString = "select * from Win32_PhysicalMemory";
                foreach (ManagementBaseObject memory in searcher.Get())
                {
                    PhysicalMemorySize += (ulong)memory["Capacity"];
                }
                if (PhysicalMemorySize < 0)
                    PhysicalMemorySize = 0;
            }
        }

        /// <summary>
        /// Totals free and full size, in MB, over rows whose DriveType is 3, the local disks, then
        /// reads the busy percentage from the formatted counters. Two local disks of 1024 MB and
        /// 2048 MB add 3072 to DiskSizeinMB.
        /// </summary>
        public static void GetDiskData()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher())
            {
                searcher.Query.QueryString = "select * from Win32_LogicalDisk";
                foreach (ManagementBaseObject disk in searcher.Get())
                {
                    uint driveType = (uint)disk["DriveType"];
                    //Local disks only
                    if (driveType == 3)
                    {
                        FreeDiskSizeinMB += (ulong)disk["FreeSpace"] / MegaByte;
                        DiskSizeinMB += (ulong)disk["Size"] / MegaByte;
                    }
                }
                if (FreeDiskSizeinMB < 0)
                    FreeDiskSizeinMB = 0;
                if (DiskSizeinMB < 0)
                    DiskSizeinMB = 0;

                searcher.Query.QueryString = "select * from Win32_PerfFormattedData_PerfDisk_LogicalDisk";
                foreach (ManagementBaseObject disk in searcher.Get())
                {
                    string diskName = (string)disk["Name"];
                    // Only the aggregate "_Total" row is used, and the loop stops there; without
                    // such a row PercentDiskTime keeps its previous value.
                    if (diskName == "_Total")
                    {
                        PercentDiskTime = (ulong)disk["PercentDiskTime"];
                        break;
                    }
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Sums Capacity in bytes over every memory module row, so two 8 GiB modules give
        /// 17,179,869,184, and no rows gives 0.
        /// </summary>
        private static UInt64 countPhysicalMemory()
        {

            ManagementObjectSearcher mcMemory = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
            ManagementObjectCollection mcMemoryCol = mcMemory.Get();

            UInt64 ram = 0;

            foreach (ManagementObject strt in mcMemoryCol)
            {
                ram += (System.UInt64)strt["Capacity"];
            }

            return ram;
        }

        /// <summary>
        /// Keeps the Description of the last display configuration row seen, so with several rows
        /// only the final one is reported; it is empty when none is found.
        /// </summary>
        private static String getGraphicsCard()
        {
            ManagementObjectSearcher mcMemory = new ManagementObjectSearcher("SELECT * FROM Win32_DisplayConfiguration");
            string gfxCard = string.Empty;
            foreach (ManagementObject currentObject in mcMemory.Get())
            {
                foreach (PropertyData pd in currentObject.Properties)
                {
                    if (pd.Name == "Description")
                    {
                        gfxCard = pd.Value.ToString();
                    }
                }
            }
            return gfxCard;
        }

        /// <summary>
        /// Prefers the per-user Progid under HKEY_CURRENT_USER, falling back to the default http
        /// open command under HKEY_CLASSES_ROOT. Any exception, including a missing value, is
        /// logged and leaves the result "n/a".
        /// </summary>
        private static string getDefaultBrowser()
        {
            string default_browser = "n/a";

            RegistryKey val = null;
            const string REG_PATH0 = "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";
            const string REG_PATH2 = "http\\shell\\open\\command";
            try
            {
                val = Registry.CurrentUser.OpenSubKey(REG_PATH0, false);
                if (val == null)
                {
                    val = Registry.ClassesRoot.OpenSubKey(REG_PATH2);
                    default_browser = val.GetValue(null, null).ToString();
                }
                else
                {
                    default_browser = val.GetValue("Progid", null).ToString();
                }
            }
            catch (Exception ex)
            {
                globalData.addmsg("ERROR: An exception of type: " + ex.GetType() + " occurred in method: " +ex.TargetSite);
            }
            finally
            {
                // The key is closed on every path, including after an exception.
                if (val != null)
                    val.Close();
            }
           
            // Quotes are stripped, so a command "\"browser.exe\" \"%1\"" is returned as
            // browser.exe %1.
            return default_browser.Replace("\"", "");

        }
        #endregion
    }
}
