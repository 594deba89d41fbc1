/*
 * Runs an external BatteryModule.exe from the application base directory with a caller-given
 * argument and collects its standard output, and separately asks Windows for the power status to
 * tell whether a battery is present. The external run is bracketed by
 * ExternalStatus.SetExternalFlag(true) and SetExternalFlag(false), on both the normal and the
 * exception path. The two methods share nothing except the executable path built in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

using MiteVelToolkit.ExternalStatus;

namespace CommonPluginBL
{
    public class BatteryManage
    {
        /// <summary>
        /// Filled by the native GetSystemPowerStatus call, which receives it by reference; only
        /// BatteryFlag is read afterwards.
        /// </summary>
        private struct SystemPowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public UInt64 BatteryLifeTime;
            public UInt64 BatteryFullLifeTime;
        }

        [DllImport("kernel32", EntryPoint = "GetSystemPowerStatus")]
        private static extern void GetSystemPowerStatus(ref SystemPowerStatus stSystemPowerStatus);

        private String BATTERY_EXE_PATH { get; set; }
        private const String SPACE = " ";

        public BatteryManage()
        {
            // BaseDirectory ends with a directory separator, so plain concatenation yields a full
            // file path.
            BATTERY_EXE_PATH = AppDomain.CurrentDomain.BaseDirectory.ToString() + "BatteryModule.exe";
        }

        /// <summary>
        /// Returns the argument string itself when it is null or empty, when the executable is
        /// missing, when the argument is "Show", or when an exception occurs before the list is
        /// assigned; otherwise it returns a List&lt;string&gt; of output lines, e.g. "Info" with
        /// the exe present gives one entry per line the child printed.
        /// </summary>
        public object BatteryModule(string method)
        {
            object obj = method;
            string arg = string.Empty;

            if (string.IsNullOrEmpty(method))
            {
                return obj;
            }

            arg = method;

            try
            {
                if (File.Exists(BATTERY_EXE_PATH))
                {
                    // Set before launch and cleared after WaitForExit or in the catch, so the flag
                    // does not stay raised after a failed run.
                    ExternalStatus.SetExternalFlag(true);

                    Process proc = new Process();
                    proc.StartInfo.FileName = BATTERY_EXE_PATH;
                    proc.StartInfo.Arguments = arg;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    proc.StartInfo.UseShellExecute = false;
                    // Output is drained before WaitForExit, because waiting first could stall once
                    // the child fills the redirected pipe.
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.Start();

                    StreamReader reader = proc.StandardOutput;
                    if (!arg.Equals("Show"))
                    {
                        List<string> li = new List<string>();
                        if (null != reader)
                        {
                            while (!reader.EndOfStream)
                            {
                                li.Add(reader.ReadLine());
                            }
                        }

                        obj = li;
                    }
                    else
                    {
                        // For "Show", output is still read and discarded so the child is never
                        // blocked on a full pipe, and obj keeps the argument string.
                        reader.ReadToEnd();
                    }
                    proc.WaitForExit();

                    ExternalStatus.SetExternalFlag(false);     
                }
            }
            catch (Exception)
            {
                ExternalStatus.SetExternalFlag(false);
            }

            return obj;
        }

        public bool IsBatteryExist()
        {
            bool result = false;
            SystemPowerStatus stSystemPowerStatus = new SystemPowerStatus();
            try
            {
                GetSystemPowerStatus(ref stSystemPowerStatus);
                // Bit 128 of BatteryFlag means no system battery: flag 9 gives 128 & 9 = 0 and so
                // true, while 136 or 255 (unknown) gives 128 and so false.
                if (128 != (128 & stSystemPowerStatus.BatteryFlag))
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            // Any exception from the native call leaves the result false.
            return result;
        }
    }
}
