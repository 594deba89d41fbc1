using System;
using System.Runtime.InteropServices;

namespace Analyzer
{
    /// <summary>
    /// Read-only view of the collector's shared-memory header. The handle and view are static, so
    /// the mapping is opened once per process.
    /// </summary>
    public class mmap
    {

        //  IPC header, used to transfer basic stuffs (see ipc.cpp)
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct ipchdr
        {
            // a place to store sample collector limits for this listener
            internal int sample; 
            internal double timestamp; // time at last update (performance counter ticks/second)
            internal int starttimelo; //collector actual start/end time offset
            internal int starttimehi;
            internal int seqno; // sequence number used for logical invalidation
            // number of milliseconds between processes updates -1 default value
            internal int proc_interval;
            // number of milliseconds between modules updates -1 default value
            internal int mod_interval;
            // number of milliseconds between file system syscall sampling -1 default value
            internal int sample_interval;
            // FS sample frame buffer size mask
            internal int sample_bufsize;
            // data directory root for collections stored at the listner down to rev/*
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            internal string dirname;

            // as many active sessions as are connected to the listener
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            internal session[] sessions;

            internal struct session
            {
                internal int listener; // listener identifier e.g. port number for ifunc
                internal int number; // session number in the client list (client[])
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
                internal int[] pids;
            };            
        }

        internal const int maxwindows = 256; // limit on number of window handles per controller (arbitrary)
        internal const int maxsessions = 10; // limit on the number of sessions per listener

        private static IntPtr pmem = IntPtr.Zero;
        private static IntPtr hfile = IntPtr.Zero;

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenFileMapping(int DesiredAccess, bool InheritHandle, string Name);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr FileMappingObject, int DesiredAccess, int FileOffsetHigh, int FileOffsetLow, int NumberOfBytesToMap);

        int lasterr;
        internal int Lasterr { get { return lasterr; } }

        /// <summary>
        /// On failure lasterr holds the Win32 error and the mapping stays unset, so a later
        /// instance tries again.
        /// </summary>
        internal mmap()
        {
            lasterr = 0;

            // Only the first successful instance opens the mapping; later instances reuse it and
            // keep lasterr at 0.
            if (hfile.Equals(IntPtr.Zero))
            {
                //
                //retrieve the named file mapping object
                //
                hfile = OpenFileMapping(
                    0x0004,  //FILE_MAP_READ = 0x0004;                
                    false,
                    "Global\\IntelSampleCollectorMem");

                if (hfile.Equals(IntPtr.Zero))
                {
                    lasterr = Marshal.GetLastWin32Error();
                    return;
                }

                pmem = MapViewOfFile(
                    hfile, // handle to map object
                    0x0004, // FILE_MAP_READ = 0x0004 

                    0, 0, // offset does not matter, we only need the first page
                    Marshal.SizeOf(typeof(ipchdr)));	// number of bytes to map
                
                if (pmem.Equals(IntPtr.Zero))
                {
                    lasterr = Marshal.GetLastWin32Error();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns a zeroed header when nothing is mapped, so callers must check Lasterr to tell
        /// "no collector" from real data.
        /// </summary>
        internal ipchdr getipchdr() { return ((pmem.Equals(IntPtr.Zero)) ? new ipchdr() : (ipchdr)Marshal.PtrToStructure(pmem, typeof(ipchdr))); }
    }
}
