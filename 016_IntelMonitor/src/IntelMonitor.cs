/*
 * Reports and switches the SampleCollector Windows service. Its status is read through the
 * Analyzer controller, and stopping or starting is done by running the net and sc tools through
 * LaunchProgram, which starts a hidden child process and returns its standard output.
 */
using System.Diagnostics;
using System.ServiceProcess;
using Analyzer;
using System.IO;

namespace IntelMonitor
{
    public class IntelMonitor
    {
        public static bool IsCollectorRunning()
        {
            controller ctrlr = new controller();
            ServiceControllerStatus status;
            ctrlr.status(out status);
            return (status == ServiceControllerStatus.Running) ? true : false;
        }

        public static bool ToggleCollector(bool onOrOff)
        {
            bool result = false;
            controller ctrlr = new controller();
            ServiceControllerStatus status;
            // Changes are made only when the status read succeeds and the service is in the
            // opposite settled state; a pending state leaves it untouched and returns false.
            bool success = ctrlr.status(out status);
            if (success)
            {
                if (onOrOff == false && status == ServiceControllerStatus.Running)
                {
                    LaunchProgram("net", "stop SampleCollector", "", true);
                    // Disabling after the stop keeps the service from starting again
                    // automatically.
                    LaunchProgram("sc", "config SampleCollector start= disabled", "", true);
                    // True means the commands were issued; their output and exit codes are not
                    // checked.
                    result = true;
                }

                if (onOrOff == true && status == ServiceControllerStatus.Stopped)
                {
                    // The start type is set before starting, because Windows will not start a
                    // disabled service.
                    LaunchProgram("sc", "config SampleCollector start= delayed-auto", "", true);
                    LaunchProgram("net", "start SampleCollector", "", true);
                    result = true;
                }
            }

            return result;
        }

        private static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            string result = string.Empty;
            try {
                using (Process p = new Process())
                {
                    ProcessStartInfo ps =
                        new ProcessStartInfo(command) {
                            WorkingDirectory = string.IsNullOrEmpty(startupPath) ? Directory.GetCurrentDirectory() : startupPath,
                            Arguments = cmdLine,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true,
                            WindowStyle = ProcessWindowStyle.Hidden
                        };

                    p.StartInfo = ps;
                    p.Start();
                    // The output is read to the end before waiting, so the child cannot block on a
                    // full pipe.
                    result = p.StandardOutput.ReadToEnd();
                    if (waitForWindow)
                    {
                        p.WaitForExit();
                    }
                }
            } catch {
            }

            // The result is an empty string if the process could not be started or read.
            return result;
        }
    }

}
