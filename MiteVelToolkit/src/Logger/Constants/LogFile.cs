using System;
using System.Diagnostics;
using System.IO;

namespace MiteVelToolkit.Logger.Constants
{
    /// <summary>
    /// Where the logs of the suite are written: one file per process, in the user's local
    /// application data.
    /// </summary>
    public static class LogFile
    {
        public static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELVOVAN Care", "Logs");

        /// <summary>The file a process logs to until it names its own: the program's name.</summary>
        public static string DefaultName
        {
            get { return Process.GetCurrentProcess().ProcessName + ".log"; }
        }
    }
}
