using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MetricsLogging
{
    /// <summary>Keeps the process's memory small while it waits for the user.</summary>
    internal static class Diagnostics
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);

        /// <summary>Trims the working set (both limits -1); where Windows can't, nothing happens.</summary>
        public static void MinimizeMaxWorkingSet()
        {
            try
            {
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));
            }
            catch (Exception)
            {
            }
        }
    }
}
