using System;
using System.Diagnostics;
using System.IO;

namespace MiteVel.Utilities
{
    /// <summary>Ends the Windows session of the machine.</summary>
    public static class SysUtils
    {
        /// <summary>Restarts (true) or shuts down (false) Windows now, through the system's shutdown program.</summary>
        public static void ShutdownOrRestart(bool restart)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), restart ? "/r /t 0" : "/s /t 0")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
