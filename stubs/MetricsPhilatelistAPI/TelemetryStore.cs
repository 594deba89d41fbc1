// Stand-in for the usage-telemetry SDK that the metrics plug-in (PhilatelistWrapper) and the
// connection wizard's logging (PELVOVANImprovement) hand their entries to. It keeps what they
// submit as lines of a local file, one file per application and day, in the folder of reports
// that the metrics upload sends: the product's IntelData\UpldReports (VCPathManager, where the
// installer points the SDK). It takes entries only while the user takes
// part in the improvement program: the opt-in value CollectData (a DWORD, not 0) under
// HKLM\SOFTWARE\<maker> Corporation\PELVOVAN Improvement. Nothing is sent from here; the upload is
// PhilatelistWrapper.MiteVelIntelUpload.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace MetricsPhilatelistAPI
{
    internal static class TelemetryStore
    {
        private const string OPT_IN_KEY = @"SOFTWARE\Sony Corporation\PELVOVAN Improvement";
        private const string OPT_IN_VALUE = "CollectData";
        private static readonly object FileLock = new object();

        /// <summary>True while the user takes part in the improvement program.</summary>
        public static bool OptedIn()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OPT_IN_KEY))
                {
                    object value = key != null ? key.GetValue(OPT_IN_VALUE) : null;
                    return value is int && (int)value != 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string Folder
        {
            get { return Path.Combine(MiteVel.Utilities.VCUtilities.VCPathManager.IntelDataFolderPath, "UpldReports"); }
        }

        /// <summary>
        /// Appends one entry: the time, the application, the kind of entry and its fields, separated
        /// by tabs. Without the user's consent the entry is dropped.
        /// </summary>
        public static void Add(string application, string kind, params object[] fields)
        {
            if (!OptedIn())
            {
                return;
            }
            string line = string.Join("\t", new object[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), application, kind }
                .Concat(fields).Select(f => Convert.ToString(f, CultureInfo.InvariantCulture).Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ')));
            string name = string.Concat((application ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
            lock (FileLock)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, name + "_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"), line + Environment.NewLine);
            }
        }
    }
}
