/*
 * Connects the analyzer to the sample collector service. mmap opens the named shared memory that
 * the service publishes and copies its header into ipchdr. sysinfo gathers, once per process, the
 * user identity, processor names from the registry, and per-executable rules from a CSV file
 * beside the analyzer assembly. controller wraps a ServiceController to query, start with
 * arguments, stop and signal the service. Its collstatus combines the service state with the
 * mapped header.
 */
namespace Analyzer {
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Security.Principal;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Win32;

    public class mmap
    {
        /// <summary>
        /// Sequential layout and the fixed-size arrays and string make this struct match the native
        /// header field for field, so the field order and the maxwindows, maxsessions and 1024
        /// sizes must change together with the native definition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct ipchdr {   // mirror in service/ipc.h
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            internal struct session {
                internal int listener;           // non-zero value means listener
                internal int number;             // only valid for listeners
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxwindows)]
                internal int[] pids;
            }
            internal int sample;                  // no. of samples
            internal double timestamp;            // time since last sample (sec.)
            internal int starttimelo;
            internal int starttimehi;             // fields for System.DateTime
            internal int seqno;
            internal int proc_interval;
            internal int mod_interval;
            internal int sample_interval;
            internal int sample_bufsize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            internal string dirname;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxsessions)]
            internal session[] sessions;
        };
        
        internal const int maxwindows = 256;
        internal const int maxsessions = 10;
        /// <summary>
        /// Static, so the mapping handle and view are opened once per process and shared by every
        /// instance, while lasterr belongs to each instance.
        /// </summary>
        static IntPtr pmem = IntPtr.Zero, hfile = IntPtr.Zero;
        int lasterr;
        internal int Lasterr {
            get { return lasterr; }
        }

        internal mmap() {
            lasterr = 0;
            // If OpenFileMapping fails, hfile stays zero and the next instance tries again; once a
            // handle is held, later instances skip this block and keep Lasterr at 0.
            if (hfile.Equals(IntPtr.Zero)) {
                hfile = OpenFileMapping(4, false, "Global\\IntelSampleCollectorMem");
                if (hfile.Equals(IntPtr.Zero)) { // check again - enough time may have elapsed
                    lasterr = Marshal.GetLastWin32Error();
                    return;
                }
                // Maps only Marshal.SizeOf(ipchdr) bytes from offset 0, which covers the header.
                pmem = MapViewOfFile(hfile, 4, 0, 0, Marshal.SizeOf(typeof(ipchdr)));
                if (pmem.Equals(IntPtr.Zero)) {
                    lasterr = Marshal.GetLastWin32Error();
                }
            }
        }

        /// <summary>
        /// Each call copies a fresh snapshot of the header out of shared memory; without a view it
        /// returns a zeroed struct, whose sample_interval of 0 collstatus reads as not initialised.
        /// </summary>
        internal ipchdr getipchdr() {
            if (!pmem.Equals(IntPtr.Zero)) {
                return (ipchdr)Marshal.PtrToStructure(pmem, typeof(ipchdr));
            } else {
                return new ipchdr();
            }
        }

        [DllImport("Kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall,
           CharSet = CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(int DesiredAccess,
           bool InheritHandle, string Name);

        [DllImport("Kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall,
           CharSet = CharSet.Auto)]
        public static extern IntPtr MapViewOfFile(IntPtr FileMappingObject,
           int DesiredAccess, int FileOffsetHigh, int FileOffsetLow, int NumberOfBytesToMap);
    }

    static class sysinfo {
        internal static int ncores;
        internal static string[] processors;  // one for each core, names should all be the same
        internal static SecurityIdentifier sid; // user's ID
        internal static string username;        // user's name
        internal static Dictionary<string, procTableEntry> procTable;  // default type/aggr rules for process
        
        /// <summary>
        /// Each line is read as name,type[,yes]. The name is lower-cased. "bg" gives processSystem,
        /// "fg" gives processApplication and anything else gives processUnknown; a third field
        /// "yes" in any case sets stop_aggregation. For example, "Tool.exe,FG,yes" yields key
        /// "tool.exe", an application with aggregation stopped. For a repeated name, the first
        /// entry wins. A line without a comma throws on vals[1]; the catch then logs a warning and
        /// stops reading, keeping the entries added so far.
        /// </summary>
        private static void readProcTable(string filename) {
            // Created before the existence check, so procTable is empty rather than null when the
            // file is missing.
            procTable = new Dictionary<string, procTableEntry>();
            if (!File.Exists(filename)) {
                Interval.globalData.addmsg("Warning: Application table "+filename+" does not exist.");
                return;
            }
            try {
                StreamReader procTableReader = new StreamReader(filename);
                while (!procTableReader.EndOfStream) {
                    string line = procTableReader.ReadLine();
                    string[] vals = line.Split(new char[] { ',' });
                    procTableEntry ote;
                    ote.exename = vals[0].ToLowerInvariant();
                    if (vals[1].Equals("bg", StringComparison.InvariantCultureIgnoreCase)) {
                        ote.type = processType.processSystem;
                    } else if (vals[1].Equals("fg", StringComparison.InvariantCultureIgnoreCase)) {
                        ote.type = processType.processApplication;
                    } else {
                        ote.type = processType.processUnknown;
                    }
                    ote.stop_aggregation = false;
                    if (vals.Length > 2 && vals[2].Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ote.stop_aggregation = true;
                    }
                    if (! procTable.ContainsKey(ote.exename)) {
                        procTable.Add(ote.exename, ote);
                    }
                }
            } catch (Exception e)  {
                Interval.globalData.addmsg("Warning: Could not read Application table "+filename+": Exception "+e.ToString());
            }
        }

        /// <summary>
        /// Runs once, before sysinfo is first used. A module path such as "dir\\bin\\analyzer.dll"
        /// is matched regardless of case and cut at its last backslash to "dir\\bin", so the table
        /// is read from "dir\\bin\\apptable.csv".
        /// </summary>
        static sysinfo() {
            RegistryKey rk = Registry.LocalMachine, rkmp, rkc;
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            string path = null;
            System.Diagnostics.Process ThisProcess = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.ProcessModule mp in ThisProcess.Modules) {
                if (mp.ModuleName.ToLowerInvariant().Equals("analyzer.dll")) {
                    path = mp.FileName;
                    break;
                }
            }
            if (path != null) {
                // strip the filename part and append "\\apptable.csv"
                int lastslash = path.LastIndexOf('\\');
                path = path.Substring(0, lastslash);
            } else {
                // we are debugging this program, so our current working directory contains what we want
                path = ".";
            }
            readProcTable(path + "\\apptable.csv");
            sid = wi.User;
            username = wi.Name;
            rkmp = rk.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor");
            if (rkmp != null) {
                // ncores is the subkey count, and subkeys are opened by the names 0 to ncores-1; a
                // processor without ProcessorNameString is named "NONE".
                ncores = rkmp.SubKeyCount;
                processors = new string[ncores];
                for (int i = 0; i < ncores; i++) {
                    rkc = rkmp.OpenSubKey(i.ToString());
                    processors[i] = (string)rkc.GetValue("ProcessorNameString", "NONE");
                }
            } else {
                ncores = 0;
            }
        }
    }

    /* controller class to allow user to start and stop the service
     * owned by .Net windows security context.
     */

    public class controller {

        ServiceController svcCtl;

        public controller() {
            svcCtl = new ServiceController("SampleCollector");
        }

        /// <summary>
        /// Returns false and reports Stopped when the status cannot be read, for example when no
        /// such service is installed.
        /// </summary>
        public bool status(out ServiceControllerStatus s) {
            try {
                svcCtl.Refresh();
                s = svcCtl.Status;
                return true;
            } catch {
                s = ServiceControllerStatus.Stopped;
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the header shows a running, initialised collector, the mapping error (or -1
        /// if there is none) when it is not initialised, and -1 when the service is not running or
        /// cannot be queried.
        /// </summary>
        public int collstatus(out mmap.ipchdr s) {
            // A new mmap is made on every call, but because its handles are static, only the first
            // successful open does any mapping work.
            s = new mmap.ipchdr();
            try {
                svcCtl.Refresh();
                if (svcCtl.Status == ServiceControllerStatus.Running) {
                    mmap m = new mmap();
                    s = m.getipchdr();
                    if (s.sample_interval == 0) {   // means service never initialized
                        return m.Lasterr != 0 ? m.Lasterr : -1;
                    } else {
                        return 0;
                    }
                } else {
                    return -1;
                }
            } catch {
                return -1;
            }
        }

        /// <summary>
        /// Starts a stopped service or resumes a paused one, then waits up to five seconds for
        /// Running; a timeout or any service error is swallowed, so callers must check the status
        /// afterwards.
        /// </summary>
        public void start() {
            try {
                svcCtl.Refresh();
                if (svcCtl.Status == ServiceControllerStatus.Stopped) {
                    svcCtl.Start();
                } else if (svcCtl.Status == ServiceControllerStatus.Paused) {
                    svcCtl.Continue();
                }
                svcCtl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
            } catch {
            }
        }

        /// <summary>
        /// A running service is stopped and awaited first, since Start fails on a service that is
        /// not stopped. The eight arguments are the data directory, the sample count, three
        /// intervals and three performance-counter paths, each path followed by ":1".
        /// </summary>
        public void start(string dirname, int nsamples, int proc_interval, int mod_interval, int sample_interval) {
            try {
                svcCtl.Refresh();
                if (svcCtl.Status == ServiceControllerStatus.Running) {
                    svcCtl.Stop();
                }
                svcCtl.Refresh();
                svcCtl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 5));

                string[] serviceargs = new string[8];
                serviceargs[0] = "/directory=" + dirname;
                serviceargs[1] = "/nsamples=" + nsamples.ToString();
                serviceargs[2] = "/sampleinterval=" + sample_interval.ToString();
                serviceargs[3] = "/dllinterval=" + mod_interval.ToString();
                serviceargs[4] = "/procinterval=" + proc_interval.ToString();
                serviceargs[5] = "/counter=\\Processor(_Total)\\% Processor Time:1";
                serviceargs[6] = "/counter=\\PhysicalDisk(_Total)\\Disk Bytes/sec:1";
                serviceargs[7] = "/counter=\\Network Interface(*)\\Bytes Total/sec:1";

                svcCtl.Start(serviceargs);
                svcCtl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
            } catch {
            }
        }

        public void stop() {
            try {
                svcCtl.Refresh();
                if (svcCtl.Status == ServiceControllerStatus.Running || svcCtl.Status == ServiceControllerStatus.Paused) {
                    svcCtl.Stop();
                }
                svcCtl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 5));
            } catch {
            }
        }

        /// <summary>
        /// Sends the save command only while the service runs; otherwise nothing happens, and
        /// errors are swallowed.
        /// </summary>
        public void saveNow() {
            try {
                svcCtl.Refresh();
                if (svcCtl.Status == ServiceControllerStatus.Running) {
                    svcCtl.ExecuteCommand(128);   // save data file now
                }
            } catch {
            }
        }
    }
}
