using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;

namespace MetricsPhilatelistBL
{
    /// <summary>
    /// The rules and files of the metrics upload: the machine's metrics GUID, the upload dates kept
    /// as the product's registry values, and the reports waiting to be sent (the files in the power
    /// collector's UpldReports folder, among them the telemetry store's daily files).
    /// </summary>
    public class MetricsBase
    {
        private const string METRICS_KEY = @"SOFTWARE\Sony Corporation\Metrics";
        private const string RETRY_DATE = "MetricsRetryDate";
        private const string SERVER_DISABLED_DATE = "MetricsServerDisabledDate";
        private const string FIRST_BOOT = "FirstBoot";

        /// <summary>After a failed upload the next try waits a day.</summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromDays(1);

        /// <summary>A server that said "disable" is not asked again for 30 days.</summary>
        private static readonly TimeSpan ServerDisabledPeriod = TimeSpan.FromDays(30);

        /// <summary>Metrics are sent during the machine's first three years (from its first boot).</summary>
        private const int MAX_UPLOAD_YEARS = 3;

        /// <summary>
        /// The machine's metrics GUID (HKLM SOFTWARE\&lt;maker&gt;\Metrics, value GUID); made and stored
        /// when there is none and the process may write it. Empty when it can't be had.
        /// </summary>
        public static string MetricsGUID
        {
            get
            {
                string guid = string.Empty;
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(METRICS_KEY))
                    {
                        guid = key != null ? key.GetValue("GUID") as string : null;
                    }
                }
                catch (Exception)
                {
                }
                if (string.IsNullOrEmpty(guid))
                {
                    guid = string.Empty;
                    VCCommonFunc.SetMetricsRegistryValue("GUID", ref guid);
                }
                return guid ?? string.Empty;
            }
        }

        /// <summary>The start of the uploaded files' names: the sales region, such as VOU.</summary>
        public static string GetPreName()
        {
            return VCCommonFunc.Instance.GetRegionEnumValue().ToString();
        }

        /// <summary>
        /// What the metrics server is for this region, from the setting ServerStatus&lt;region&gt; (or
        /// ServerStatus) of section "Metrics" in Configuration.xml beside the program: "disable"
        /// (the region sends nothing), "false" (not now) or, by default, "enable".
        /// </summary>
        public static string GetMetricsServerStatus()
        {
            var config = new ConfigManager();
            return config.GetConfig("Metrics", "ServerStatus" + VCCommonFunc.Instance.GetRegionEnumValue(),
                config.GetConfig("Metrics", "ServerStatus", "enable"));
        }

        public static bool RetryTimeLimitPassed(DateTime currentDateTime)
        {
            DateTime? retryDate = GetRegistryDate(RETRY_DATE);
            return !retryDate.HasValue || retryDate.Value <= currentDateTime;
        }

        public static bool CachedServerDisabledUpload(DateTime currentDateTime)
        {
            DateTime? disabledDate = GetRegistryDate(SERVER_DISABLED_DATE);
            return disabledDate.HasValue && disabledDate.Value + ServerDisabledPeriod > currentDateTime;
        }

        public static void SetServerDisabledUploadCache(string formattedDate)
        {
            VCCommonFunc.SetRegistryValue(SERVER_DISABLED_DATE, formattedDate);
        }

        /// <summary>True once the machine's first boot (kept in UTC) is more than the upload period ago.</summary>
        public static bool ExceededMaxUploadPeriod(DateTime currentDateTime)
        {
            DateTime? firstBoot = GetRegistryDate(FIRST_BOOT);
            return firstBoot.HasValue && firstBoot.Value.AddYears(MAX_UPLOAD_YEARS) < currentDateTime.ToUniversalTime();
        }

        /// <summary>The reports to send: the files of UpldReports not written today (those may still grow).</summary>
        protected FileInfo[] GetIntelFiles()
        {
            return GetReports().Where(file => file.LastWriteTime.Date < DateTime.Today).ToArray();
        }

        /// <summary>Keeps only the newest of the files.</summary>
        protected void RemoveExcessIntelFiles(FileInfo[] files)
        {
            foreach (FileInfo file in files.OrderByDescending(f => f.LastWriteTime).Skip(1))
            {
                DeleteFile(file.FullName);
            }
        }

        protected void DeleteIntelReports()
        {
            foreach (FileInfo file in GetReports())
            {
                DeleteFile(file.FullName);
            }
        }

        protected static void DeleteFile(string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception)
            {
            }
        }

        protected static void SetRegistryDate(string name, DateTime date)
        {
            VCCommonFunc.SetRegistryValue(name, MetricsUtility.FormatDate(date));
        }

        protected static DateTime? GetRegistryDate(string name)
        {
            return MetricsUtility.ParseDate(VCCommonFunc.GetRegistryValue(name));
        }

        protected void SetRetryDate(DateTime currentDateTime)
        {
            SetRegistryDate(RETRY_DATE, currentDateTime + RetryDelay);
        }

        private static FileInfo[] GetReports()
        {
            var folder = new DirectoryInfo(Path.Combine(VCPathManager.IntelDataFolderPath, "UpldReports"));
            return folder.Exists ? folder.GetFiles() : new FileInfo[0];
        }
    }
}
