using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace CommonPluginBL
{
    public static class Utilities
    {
        /// <summary>The power and performance collector's service, and its installer beside the program.</summary>
        private const string PERF_SERVICE = "ESRV_SVC";
        private const string PERF_SERVICE_INSTALLER = "svc_install.bat";

        /// <summary>
        /// Registers the performance collector's service with Windows when it isn't registered:
        /// runs its installer ("svc_install.bat S", as the collector switch does) and waits for it.
        /// </summary>
        public static void RegisterService()
        {
            try
            {
                if (ServiceController.GetServices().Any(s => s.ServiceName == PERF_SERVICE))
                {
                    return;
                }
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(folder, PERF_SERVICE_INSTALLER), "S")
                {
                    WorkingDirectory = folder,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process installer = Process.Start(startInfo))
                {
                    installer.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
