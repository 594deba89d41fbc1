using System;
using System.ComponentModel.Composition;
using System.IO;

namespace MiteVelToolkit.KnownPath
{
    /// <summary>
    /// The machine's well-known folders, without a trailing separator.
    /// </summary>
    [Export]
    public class KnownPathManager
    {
        public enum PathEnum
        {
            ProgramData,
            ProgramDataPath = ProgramData,
            CommonApplicationData = ProgramData,
            ProgramFiles,
            ProgramFilesX86,

            /// <summary>Where 32-bit programs are installed: Program Files (x86) on a 64-bit system.</summary>
            ProgramFilesForOS32Bit,
            Windows,
            WinSystem32Path,

            /// <summary>The system folder, which holds the local web server's program folder (inetsrv).</summary>
            IISRoot
        }

        public string GetKnownPath(PathEnum path)
        {
            switch (path)
            {
                case PathEnum.ProgramData:
                    // %ProgramData% is that folder on Windows; it points the data elsewhere for runs and tests.
                    string programData = Environment.GetEnvironmentVariable("ProgramData");
                    return Trim(string.IsNullOrEmpty(programData) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : programData);
                case PathEnum.ProgramFiles:
                    return Trim(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                case PathEnum.ProgramFilesX86:
                case PathEnum.ProgramFilesForOS32Bit:
                    return Trim(Environment.GetFolderPath(Environment.Is64BitOperatingSystem
                        ? Environment.SpecialFolder.ProgramFilesX86
                        : Environment.SpecialFolder.ProgramFiles));
                case PathEnum.Windows:
                    return Trim(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                case PathEnum.WinSystem32Path:
                case PathEnum.IISRoot:
                    return Trim(Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            return string.Empty;
        }

        private static string Trim(string folder)
        {
            return folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
