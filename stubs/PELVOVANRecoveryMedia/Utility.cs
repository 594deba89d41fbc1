// Stand-in for the recovery media library (PELVOVANRecoveryMedia.Utility), which finds the computer's
// recovery partition and boots into it. Here the recovery partition is the folder that the setting
// RECOVERY_SOURCE names (an environment variable, as for the reinstall engine's stand-in); it is the
// right one for this system when its Recovery.xml has no OS attribute or the system's major.minor.
// A computer is not restarted from here: BootPERecovery marks the partition for the next start
// (BootToRecovery.flag in the folder), which is what the library does before Windows restarts.
// The log goes, at the level given, to PELVOVANRecoveryMedia.log in the temporary folder.
using System;
using System.IO;
using System.Xml.Linq;

namespace PELVOVANRecoveryMedia
{
    public enum LoggingLevel
    {
        None,
        Debug,
        Info,
        Warning,
        Error
    }

    public static class Utility
    {
        public const string SOURCE_VARIABLE = "RECOVERY_SOURCE";
        public const string BOOT_FLAG = "BootToRecovery.flag";
        private static LoggingLevel _level = LoggingLevel.None;

        public static void EnableLog(LoggingLevel level)
        {
            _level = level;
        }

        public static bool DoesRecoveryPartitionExist()
        {
            string folder = Environment.GetEnvironmentVariable(SOURCE_VARIABLE);
            bool exists = !string.IsNullOrEmpty(folder) && Directory.Exists(folder);
            Log(LoggingLevel.Info, "recovery partition " + (exists ? folder : "not found"));
            return exists;
        }

        /// <summary>Throws where the partition's Recovery.xml can't be read.</summary>
        public static bool IsRightRecoveryPartition()
        {
            string idf = Path.Combine(Environment.GetEnvironmentVariable(SOURCE_VARIABLE), "Recovery.xml");
            string os = (string)XDocument.Load(idf).Root.Attribute("OS");
            bool right = os == null || os == Environment.OSVersion.Version.ToString(2);
            Log(LoggingLevel.Info, "recovery partition for OS " + (os ?? "any") + (right ? " fits" : " does not fit"));
            return right;
        }

        public static bool BootPERecovery()
        {
            if (!DoesRecoveryPartitionExist())
            {
                Log(LoggingLevel.Error, "no recovery partition to boot");
                return false;
            }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(SOURCE_VARIABLE), BOOT_FLAG), DateTime.Now.ToString("s"));
            Log(LoggingLevel.Info, "next start boots the recovery partition");
            return true;
        }

        public static void Cleanup()
        {
            Log(LoggingLevel.Debug, "cleanup");
        }

        private static void Log(LoggingLevel level, string text)
        {
            if (_level == LoggingLevel.None || level < _level)
                return;
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "PELVOVANRecoveryMedia.log"),
                string.Format("{0:s} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine));
        }
    }
}
