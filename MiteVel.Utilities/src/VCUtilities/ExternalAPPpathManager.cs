using System;
using System.IO;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Where the programs outside the suite that its tools start are installed. The callers look
    /// for the file before they offer the tool.
    /// </summary>
    public class ExternalAPPpathManager
    {
        private static readonly ExternalAPPpathManager _instance = new ExternalAPPpathManager();

        public static ExternalAPPpathManager Instance
        {
            get { return _instance; }
        }

        /// <summary>Windows' System Restore.</summary>
        public string WindowsRestorePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "rstrui.exe"); }
        }

        /// <summary>The maker's data restore tool.</summary>
        public string PelvovanDataRestoreToolPath
        {
            get { return Path.Combine(ProgramFiles, @"Sony\PELVOVAN Data Restore Tool\DataRestoreTool.exe"); }
        }

        /// <summary>The maker's start-up settings tool.</summary>
        public string PELVOVANStartupSettingPath
        {
            get { return Path.Combine(ProgramFiles, @"Sony\PELVOVAN Startup Setting\PELVOVANStartupSetting.exe"); }
        }

        /// <summary>Program Files of 32-bit programs.</summary>
        private static string ProgramFiles
        {
            get
            {
                return Environment.GetFolderPath(Environment.Is64BitOperatingSystem
                    ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
            }
        }
    }
}
