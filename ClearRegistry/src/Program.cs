/*
 * Runs as a one-shot cleanup: when the first argument is "-clear" in any letter case, it deletes
 * its own scheduled task through schtasks.exe and then removes the reboot-or-shutdown flag value
 * from a key under HKEY_LOCAL_MACHINE. Both steps swallow every exception, so the process ends
 * quietly whether or not either worked.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace ClearRegistry
{
    class Program
    {
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        public const string NEEDRESTARTORSHOTDOWN = "NeedRebootOrShutDown";

        /// <summary>
        /// Runs schtasks.exe with no window and the given arguments; its output is discarded and
        /// its exit code is never checked.
        /// </summary>
        private static void ExecuteWinSchtasksExe(string arguments)
        {
            Process process = new Process();
            process.StartInfo.FileName = "schtasks.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Arguments = arguments;

            process.Start();
            // Blocks until schtasks finishes; its output is read first so that it can't fill the pipe.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
        }


        private static void DeleteTaskscheduler()
        {
            try
            {
                // /F deletes without prompting, and the task path is quoted because it contains
                // spaces.
                string cmd = @"/Delete /TN ""Sony Corporation\PELVOVAN Care\ClearRegistry"" /F";
                ExecuteWinSchtasksExe(cmd);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns true only when the key opens for writing and DeleteValue succeeds; a missing
        /// value or denied access yields false.
        /// </summary>
        public static bool DeleteRegistryValue(string strItem)
        {
            bool ret = false;

            if (!string.IsNullOrEmpty(strItem))
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);
                    if (key != null)
                    {
                        key.DeleteValue(strItem);
                        ret = true;
                    }
                    key.Close();
                }
                catch
                {
                }
            }

            return ret;
        }

        static void Main(string[] args)
        {
            // Any other argument, or none, leaves both the task and the value untouched.
            if ((args.Length != 0) && (args[0].ToLower().Equals("-clear")))
            {
                DeleteTaskscheduler();
                DeleteRegistryValue(NEEDRESTARTORSHOTDOWN);
            }
        }
    }
}
