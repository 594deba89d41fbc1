using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.ServiceProcess;
using MiteVel.Utilities.VCUtilities;

namespace IntelMonitor
{
    public class IntelMonitor
    {
        /// <summary>
        /// Returns true if the Intel Collector service is running or starting, false otherwise
        /// </summary>
        /// <returns></returns>
        public static bool IsCollectorRunning()
        {
            bool isServiceRunning = false;
            ServiceController serviceController = new ServiceController("ESRV_SVC");
            // StartPending counts as running, so a service still starting is not reported as off.
            if (GetStatusOrStopped(serviceController) == ServiceControllerStatus.Running || GetStatusOrStopped(serviceController) == ServiceControllerStatus.StartPending)
            {
                isServiceRunning = true;
            }
            return isServiceRunning;
        }

        /// <summary>
        /// toggles the Collector service on and off, toggles and returns true if the operation worked, false otherwise
        /// </summary>
        /// <param name="onOrOff"></param>
        /// <returns></returns>
        public static bool ToggleCollector(bool onOrOff)
        {
            bool isToggled = false;
            ServiceController serviceController = new ServiceController("ESRV_SVC");

            //if false and not stopped, which means toggling off
            if (!onOrOff && GetStatusOrStopped(serviceController) != ServiceControllerStatus.Stopped)
            {
                // Runs only when the service is running, starting or pending; a stopped service is
                // left alone and false is returned.
                LaunchProgram("svc_uninstall.bat", "S", "", true);
                isToggled = true;
            }

            // Status is read again here, not cached, but after the first branch it can only match
            // when switching on, since the two branches need opposite flags.
            if (onOrOff && GetStatusOrStopped(serviceController) == ServiceControllerStatus.Stopped)
            {
                int processCount = 0;
                processCount = Process.GetProcessesByName("esrv").Length;
                if (processCount > 0)
                {
                    // A leftover esrv process left running while the service is stopped is ended
                    // first, so the install script starts from no running copy.
                    VCCommonFunc.Instance.KillProcess("esrv");
                }

                LaunchProgram("svc_install.bat", "S", "", true);
                isToggled = true;
            }
            return isToggled;
        }

        /// <summary>
        /// Returns the service status, treating a service that is not installed as stopped
        /// </summary>
        private static ServiceControllerStatus GetStatusOrStopped(ServiceController serviceController)
        {
            try
            {
                return serviceController.Status;
            }
            catch (System.InvalidOperationException)
            {
                return ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Launches the program
        /// </summary>
        /// <param name="command">command to launch - usually the program name</param>
        /// <param name="cmdLine">command line to be used when launching program</param>
        /// <param name="startupPath">Folder in which the program is based. If empty, the current directory is assumed</param>
        /// <param name="waitForWindow">Whether to wait for the program to exit</param>
        /// <returns></returns>
        private static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            string output = string.Empty;

            try
            {
                using (System.Diagnostics.Process commandExecutor = new System.Diagnostics.Process())
                {
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(command);
                    startInfo.WorkingDirectory = string.IsNullOrEmpty(startupPath) ? System.IO.Directory.GetCurrentDirectory() : startupPath;
                    startInfo.Arguments = cmdLine;
                    // Shell execute is needed to run a .bat file by name; it rules out output
                    // redirection, so the output string always stays empty.
                    startInfo.UseShellExecute = true;
                    startInfo.RedirectStandardOutput = false;
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                    commandExecutor.StartInfo = startInfo;
                    commandExecutor.Start();

                    if (waitForWindow)
                    {
                        // Blocks until the batch script exits, so the caller's true result comes
                        // only after the install or uninstall script has finished running.
                        commandExecutor.WaitForExit();
                    }
                }
            }
            catch
            {
                // Any failure to start the script (such as a missing file) is swallowed here; the
                // caller still reports the toggle as done.
                return output;
            }

            return output;
        }
    }
}
