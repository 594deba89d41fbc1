using System;
using System.IO;

namespace MiteVelToolkit
{
    /// <summary>
    /// Whether the maker's separate update program is installed. It installs beside the suite,
    /// in the maker's folder of Program Files: "PELVOVAN Update 5\PELVOVANUpdt.exe". Where it is,
    /// the shell hands software updates to it.
    /// </summary>
    public static class PELVOVANUpdateCheckMgr
    {
        public static string StartPath
        {
            get
            {
                string suiteFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string makerFolder = Path.GetDirectoryName(suiteFolder) ?? suiteFolder;
                return Path.Combine(Path.Combine(makerFolder, "PELVOVAN Update 5"), "PELVOVANUpdt.exe");
            }
        }

        public static bool PELVOVANUpdateIsEnbale()
        {
            return File.Exists(StartPath);
        }

        /// <summary>True when the software hub is to launch the update program instead of its own page.</summary>
        public static bool LaunchPELVOVANUpdateAppIsEnbale()
        {
            return PELVOVANUpdateIsEnbale();
        }
    }
}
