using System;
using System.IO;
using System.Xml.Schema;
using System.ServiceProcess;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace Analyzer
{
    public static class globalData
    {
        static double _Version = 6.1;
        static int _ncores;
          static string _Sid;
        static string _User;
        static List<String> _messages;
        static bool _bWillCallSummary = true;
        static bool _bOptinCheck = true;
        static bool _bCareProduct = false;
        static String _BuildDate;
        static double _VC_version = 6.0;
        static String _EsrvRegistryKey;
        static bool _bAnalyzerTaskSupport;

        static globalData()
        {
            _ncores = sysinfo.ncores;
            _Sid = sysinfo.sid.ToString();
            _User = sysinfo.username;
            _EsrvRegistryKey = "ESRV_SVC";
            _bWillCallSummary = true;
            _bOptinCheck = true;
            _bCareProduct = false;
            // The date must stay in month/day/year form; per the note on this line, changing it
            // changes the file format.
            _BuildDate = "10/08/2014 00:00:00";  // Format is mm/dd/yyyy (ie month/day/year). NEVER change this unless you change the file format.
            _bAnalyzerTaskSupport = false;
            
        }
        public static double Version
        {
            get { return _Version; }
            set
            {
                // Setting the version also picks the build date stamp: any value above 6.0 uses
                // the newer date, and 6.0 or below uses the older one.
                _Version = value;
                if (_Version > 6.0)
                    _BuildDate = "10/08/2014 00:00:00";
                else
                    _BuildDate = "12/25/2011 12:00:00";
            }
        }
        public static double VC_version
        {
            get { return _VC_version; }
            set { _VC_version = value; }
        }

        public static string EsrvRegistryPath
        {
            get { return @"SYSTEM\CurrentControlSet\services\";}
        }

        public static string EsrvRegistryKey
        {
            get { return _EsrvRegistryKey; }
            set { _EsrvRegistryKey = value; }
        }

        public static int ncores
        {
            get { return _ncores; }
            set { _ncores = value; }
        }
        public static string Sid
        {
            get { return _Sid; }
            set { _Sid = value; }
        }
        public static string user
        {
            get { return _User; }
        }
        public static List<String> messages
        {
            get
            {
                if (_messages == null)
                    _messages = new List<String>(32);
                return _messages;
            }
        }
        public static string BuildDate
        {
            get { return _BuildDate; }
            set { _BuildDate = value; }
        }

        /// <summary>
        /// Creates the list on first use, the same way the messages getter does, so either one may
        /// be called first.
        /// </summary>
        internal static void addmsg(String s)
        {
            if (_messages == null)
                _messages = new List<String>(32);
            _messages.Add(s);
        }

        public static bool bWillCallSummary
        {
            get { return _bWillCallSummary; }
            set { _bWillCallSummary = value; }
        }

        public static bool bOptinCheck
        {
            get { return _bOptinCheck; }
            set { _bOptinCheck = value; }
        }
        public static bool bCareProduct
        {
            get { return _bCareProduct; }
            set { _bCareProduct = value; }
        }

        public static bool bAnalyzerTaskSupport
        {
            get { return _bAnalyzerTaskSupport; }
            set { _bAnalyzerTaskSupport = value; }
        }
    }

    /*
     * Apparently, there is an indexing bug that can cause Windows sentence case to be changed to all lower case.
     * This force us to use culture more explicitly.  We will switch to the invariant culture to do processing, then leave
     * it in that state.  Some methods require (expect) that the locale be changed to the local culture in order to work
     * properly or they generate errors.  I'm documenting that here so it will be clear what is going on.  Basically,
     * when you switch the language of the OS, you get a "message catalog" in the new language to replace the "built-in"
     * (eg, en-US) messages.  But when you set invariant for processing (ie not looking at message catalog), you get the
     * built-in message.  But when the message catalog is in the non-local language, we need it translated.  So we have
     * to switch methods back while leaving the rest of the app still using the non-local language.  That's my rationale
     * and method anyway :)
     */
    public struct CultureOps
    {
        /// <summary>
        /// The first call saves the thread's culture, and later calls never overwrite it, so
        /// SwitchToLocalCulture always returns to the culture that was in effect before the first
        /// switch.
        /// </summary>
        static public void SwitchToInvariantCulture()
        {
            if (LocalCulture == null)
                LocalCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }
        
        static public void SwitchToLocalCulture()
        {
            // Does nothing if SwitchToInvariantCulture was never called on any thread, because no
            // local culture has been recorded.
            if (LocalCulture != null)
                Thread.CurrentThread.CurrentCulture = LocalCulture;

        }
        static public CultureInfo LocalCulture = null;
        static public CultureInfo InstalledLocalCulture = CultureInfo.InstalledUICulture;
    }

    public struct SampleTime
    {
        public DateTime StartTime;
        public DateTime EndTime;
        internal string pathname;
        internal bool file_is_summary;

        internal void SetSampleTime(DateTime s, DateTime e)
        {
            // Throws when the start is later than the end; equal times are allowed and give a
            // zero-length interval.
            if (s.CompareTo(e) > 0)
                throw new Exception("SampleTime starts before it ends");
            StartTime = s;
            EndTime = e;
        }

        // Does this SampleTime contain "other" completely.
        internal bool Contains(SampleTime other)
        {
            // Both ends are inclusive, so a span always contains itself.
            if (StartTime.CompareTo(other.StartTime) <= 0 && EndTime.CompareTo(other.EndTime) >= 0)
                return true;
            return false;
        }
        internal bool Disjoint(SampleTime other)
        {
            // Spans that only share an end point count as overlapping, not disjoint.
            if (EndTime.CompareTo(other.StartTime) < 0 || StartTime.CompareTo(other.EndTime) > 0)
                return true;
            return false;
        }
        internal bool OverlapBefore(SampleTime other)
        {
            // True when this span starts strictly before other and ends within it; ending exactly
            // on other's start counts.
            if (StartTime.CompareTo(other.StartTime) < 0 &&
                EndTime.CompareTo(other.StartTime) >= 0 &&
                EndTime.CompareTo(other.EndTime) <= 0)
                return true;
            return false;
        }
    }

    public class SampleModuleInstance
    {
        internal DateTime _FileTime;
        internal long _FileSize;
        internal string _FileVersion;
        internal string _ProductVersion;
        internal DateTime _TimeSeen;
        public DateTime FileTime { get { return _FileTime; } }
        public long FileSize { get { return _FileSize; } }
        public string FileVersion { get { return _FileVersion; } }
        public string ProductVersion { get { return _ProductVersion; } }
        public DateTime TimeSeen { get { return _TimeSeen; } }

        internal void save(BinaryWriter bw)
        {
            // Times are stored as Windows file times converted to UTC; restore converts them back
            // to local time, so the value read back depends on the machine's time zone.
            bw.Write(_FileTime.ToFileTime());
            bw.Write(_FileSize);
            bw.Write(_FileVersion);
            bw.Write(_ProductVersion);
            bw.Write(_TimeSeen.ToFileTime());
        }
        internal void restore(BinaryReader br)
        {
            long l = br.ReadInt64();
            _FileTime = DateTime.FromFileTime(l);
            _FileSize = br.ReadInt64();
            _FileVersion = br.ReadString();
            _ProductVersion = br.ReadString();
            l = br.ReadInt64();
            _TimeSeen = DateTime.FromFileTime(l);
        }
        internal bool Equals(SampleModuleInstance other)
        {
            // Ignores TimeSeen; throws if either side's version strings are null.
            return other.FileTime == this.FileTime && other.FileSize == FileSize && other.FileVersion.Equals(FileVersion) && other.ProductVersion.Equals(ProductVersion);
        }
        internal bool Equals(DateTime filetime, long filesize, string fileversion, string productversion)
        {
            return filetime == this.FileTime && filesize == FileSize && fileversion.Equals(FileVersion) && productversion.Equals(ProductVersion);
        }
    }

    public class SampleModule
    {
        internal string _Name;
        internal string _FileName;
        internal bool _IsExe;
        internal int modidx;
        internal List<SampleModuleInstance> _Instances;
        public string Name { get { return _Name; } }
        public string FileName { get { return _FileName; } }
        public bool IsExe { get { return _IsExe; } }
        public SampleModuleInstance[] Instances()
        {
            SampleModuleInstance[] ret = new SampleModuleInstance[_Instances.Count];
            _Instances.CopyTo(ret, 0);
            return ret;
        }
        internal void save(BinaryWriter bw)
        {
            bw.Write(_Name);
            bw.Write(this._FileName);
            int size = _Instances.Count;
            // The instance count comes before the instances so restore can size its list; _IsExe
            // and modidx are not written.
            bw.Write(size);
            for (int i = 0; i < size; i++)
                _Instances[i].save(bw);
        }
        internal void restore(BinaryReader br)
        {
            _Name = br.ReadString();
            _FileName = br.ReadString();
            int size = br.ReadInt32();
            _Instances = new List<SampleModuleInstance>(size);
            for (int i = 0; i < size; i++)
            {
                SampleModuleInstance mod = new SampleModuleInstance();
                mod.restore(br);
                _Instances.Add(mod);
            }
        }
    }


    public class SampleProcess
    {
        internal class datecomparer : IComparer<procDuration>
        {
            public int Compare(procDuration d1, procDuration d2)
            {
                return d1.proctime.StartTime.CompareTo(d2.proctime.StartTime);
            }
        }
        internal class mycomparer : IComparer<SampleModule>
        {
            public int Compare(SampleModule p1, SampleModule p2)
            {
                return p1._Name.CompareTo(p2._Name);
            }
        }
        List<procDuration> _times;
        Hashtable _modhash;
        internal SampleProcess()
        {
            
        }

        SampleModule _MainModule;
        int _MainModuleIndex;
        double _KernelTime;
        double _UserTime;
        ulong _IORead;
        ulong _IOWrite;
        ulong _IOOther;
        ulong _PageFaults;
        int _nInvocations;
        TimeSpan _runTime;
        processType _ProcessType;
        processTypeAlgorithm _ProcessAlgorithm;
        string _ProcessDescription;
        string _Sid;

        internal struct procDuration
        {
            internal SampleTime proctime;
            internal int fileidx;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal SampleProcess(SampleModule mod)
        {
            _times = new List<procDuration>(10);
            _modhash = new Hashtable(100);
            _ProcessType = processType.processUnknown;
            _MainModule = mod;
            // modidx is copied so the process can be saved by index and relinked after a restore.
            _MainModuleIndex = mod.modidx;
            try
            {
                // Any failure reading version information, such as a missing file, leaves an empty
                // description instead of throwing.
                FileVersionInfo f = FileVersionInfo.GetVersionInfo(mod.FileName);
                _ProcessDescription = f.FileDescription;
            }
            catch
            {
                _ProcessDescription = "";
            }
        }

        public SampleModule MainModule
        {
            get { return _MainModule; }
        }
        public double ProcessorTime
        {
            get { return _KernelTime + _UserTime; }
        }
        public double IOBytes
        {
            // Only reads and writes count; other I/O is stored but left out of this total.
            get { return _IORead + _IOWrite; }
        }
        public int nInvocations
        {
            get { return _nInvocations; }
        }
        public TimeSpan Runtime
        {
            get { return _runTime; }
        }
        public processType ProcessType
        {
            get { return _ProcessType; }
        }
        public string ProcessDescription
        {
            get { return _ProcessDescription; }
        }
        internal void SetProcessType(processType t)
        {
            _ProcessType = t;
        }

        // We need this to be string so it can be serialized.
        internal string Sid
        {
            get { return _Sid; }
            set { _Sid = value; }
        }

        internal processTypeAlgorithm Algorithm
        {
            get { return _ProcessAlgorithm; }
            set { _ProcessAlgorithm = value; }
        }

        private void addTime(long starttime, long endtime, int fileidx)
        {
            // Both times zero means nothing is known about this run, so the sample is skipped; a
            // single zero is stored as DateTime.MinValue and filled in later by
            // ComputeInvocations.
            if (starttime == 0 && endtime == 0)
                return;
            procDuration pt = new procDuration();
            pt.fileidx = fileidx;
            if (starttime == 0)
                pt.proctime.StartTime = DateTime.MinValue;
            else
                pt.proctime.StartTime = DateTime.FromFileTime(starttime);
            pt.proctime.pathname = null;
            pt.proctime.file_is_summary = false;
            if (endtime == 0)
                pt.proctime.EndTime = DateTime.MinValue;
            else
                pt.proctime.EndTime = DateTime.FromFileTime(endtime);
            _times.Add(pt);
        }

        internal void addProcMod(int modidx)
        {
            if (!_modhash.ContainsKey(modidx))
                _modhash.Add(modidx, null);
        }

        internal bool ContainsModule(int modidx)
        {
            return _modhash.ContainsKey(modidx);
        }


        internal void updateStats(ref procinfo_t p, int fileidx)
        {
            // Kernel and user times arrive in 100-nanosecond ticks; dividing by 10,000,000 gives
            // seconds, so 25,000,000 ticks adds 2.5 s.
            _KernelTime += p.stats[(int)procStats.statProcKernel] / 10000000.0;
            _UserTime += p.stats[(int)procStats.statProcUser] / 10000000.0;
            _PageFaults += p.stats[(int)procStats.statProcPF];
            _IORead += p.stats[(int)procStats.statIORead];
            _IOWrite += p.stats[(int)procStats.statIOWrite];
            _IOOther += p.stats[(int)procStats.statIOOther];
            // Keeps only the sid of the most recent sample; the flags are ORed so a bit set in any
            // sample stays set.
            _Sid = p.sid;
            _flags |= p.flags;
            addTime(p.starttime, p.endtime, fileidx);
        }

        int nbusy;
        int nidle;
        double busytime;

        internal int Nbusy { get { return nbusy; } set { nbusy = value; } }
        internal int Nidle { get { return nidle; } set { nidle = value; } }
        public double Busytime { get { return busytime; } set { busytime = value; } }
        
 
        /*
         * Here's where we compute the number of invocations of this process in the profile
         * and the amount of time they ran.
         */
        internal void ComputeInvocations( SampleTime[] intervaltimes)
        {
            // Resets both totals, so calling this again recomputes them rather than adding to
            // them; with no samples both stay zero.
            _runTime = TimeSpan.FromSeconds(0);
            _nInvocations = 0;
            if (_times.Count == 0)
                return;
            //
            // The input data file has a "tripwire" start time and duration for each process
            // invocation.  Our start time and duration should be a subset of that.  The input
            // file may have multiple snapshots that contain start/duration for the same process
            // so we have to look for that.  Yes, it can happen, especially when processes are 
            // long-lived.
            // We commonly find that the starttime from a later snapshot is BEFORE the starttime
            // of an earlier one.  Go Figgie.

            datecomparer dc = new datecomparer();
            _times.Sort(dc);
            
            /* we have the arrays all sorted by start time now.  Now we have to clean up end times where time is unknown.
             * Now, this can happen in two ways.  First we can have never-ending processes or multi-file capture/
             * analysis, like continuous start/stop of recording.  The recording is a week long, with several
             * files with timestamps for starttime and endtime.  So it's just a matter of looking through all the intervals
             * for a process and if any ends are unknown, you use the time of the end of that interval.  
             * Same logic applies to startimes.
             */
            for (int i = 0; i < _times.Count; i++)
            {
                DateTime d = _times[i].proctime.EndTime;
                if (d.Equals(DateTime.MinValue))
                {
                    procDuration pt = _times[i];
                    // An unknown end time takes the end of the capture file this sample came from,
                    // so intervaltimes must hold an entry for every fileidx that was recorded.
                    pt.proctime.EndTime = intervaltimes[_times[i].fileidx].EndTime;
                    _times[i] = pt;
                }
                d = this._times[i].proctime.StartTime;
                if (d.Equals(DateTime.MinValue))
                {
                    procDuration pt = _times[i];
                    /*
                     * We don't know when the process started; it was alive at beginning of sampling.  So we artificially
                     * create a start time of 1 second before the actual end.  1 is a fine choice.
                     */
                    pt.proctime.StartTime = pt.proctime.EndTime - TimeSpan.FromSeconds(1);
                    _times[i] = pt;
                }
            }

            List<procDuration> nt = new List<procDuration>(_times.Count);

            // Samples with an identical start time are the same invocation seen in several
            // snapshots; after the sort they sit next to each other, and only the one with the
            // latest end is kept. For example, starts 10:00, 10:00, 10:05 with ends 10:02, 10:07,
            // 10:06 leave two invocations: 10:00 to 10:07 and 10:05 to 10:06.
            DateTime prevstart = DateTime.MinValue;
            foreach (procDuration p in _times)
            {
                procDuration nextdp = p;
                if (!prevstart.Equals(nextdp.proctime.StartTime))
                {
                    nt.Add(nextdp);
                    prevstart = nextdp.proctime.StartTime;
                }
                else
                {
                    procDuration pd = nt[nt.Count - 1];
                    Debug.Assert(pd.proctime.StartTime.Equals(prevstart));
                    DateTime d = nextdp.proctime.EndTime;
                    if (d.CompareTo(pd.proctime.EndTime) > 0)
                    {
                        nt[nt.Count - 1] = nextdp;
                    }
                }
            }
            _times = nt;
            // Each remaining entry counts as one invocation; overlapping invocations with
            // different starts are both counted in full, so Runtime can exceed wall-clock time.
            foreach(procDuration p in _times)
            {
                procDuration nextdp = p;
                DateTime d = nextdp.proctime.EndTime;
                Debug.Assert(!d.Equals(DateTime.MinValue));
                d = nextdp.proctime.EndTime;
                TimeSpan TS = d.Subtract(nextdp.proctime.StartTime);
                _runTime = _runTime.Add(TS);
                _nInvocations++;
            }
        }

        public SampleModule[] Modules(Interval s)
        {
            SampleModule[] retval = new SampleModule[_modhash.Count];
            mycomparer mc = new mycomparer();
            Int32 i = 0;
            foreach (object k in _modhash.Keys)
            {
                Int32 ki = (Int32)k;
                // Keys are indexes into s.Modules, so the Interval must be the one this process's
                // indexes were numbered against.
                retval[i++] = s.Modules[ki];
            }
            // Sorted by module name with a culture-sensitive compare, so the order can change with
            // the current thread's culture.
            Array.Sort<SampleModule>(retval, mc);
            return retval;
        }
        // Locating mods of other processes is easy because we have the idx for the SampleModule so we can look it up
        // in the global list.
        internal void save(BinaryWriter bw)
        {
            // Field order here is the file format and must match restore exactly; only the main
            // module's index is written, and SetMainModule resolves it back to an object after
            // loading.
            bw.Write(_MainModule.modidx);
            bw.Write(_KernelTime);
            bw.Write(_UserTime);
            bw.Write(_IORead);
            bw.Write(_IOWrite);
            bw.Write(_IOOther);
            bw.Write(_PageFaults);
            bw.Write(_nInvocations);
            bw.Write((double)_runTime.TotalSeconds);
            bw.Write((int)_ProcessType);
            bw.Write((int)_ProcessAlgorithm);
            bw.Write(nbusy);
            bw.Write(nidle);
            bw.Write(busytime);
            bw.Write((int)_flags);
            bw.Write(Sid);
            int size = _modhash.Count;
            bw.Write(size);
            // Module keys come out in Hashtable order, so the written list is unordered; restore
            // keeps that order as read.
            foreach (object o in _modhash.Keys)
                bw.Write((int)o);
        }

        internal void restore(BinaryReader br)
        {
            _MainModuleIndex = br.ReadInt32();
            _KernelTime = br.ReadDouble();
            _UserTime = br.ReadDouble();
            _IORead = br.ReadUInt64();
            _IOWrite = br.ReadUInt64();
            _IOOther = br.ReadUInt64();
            _PageFaults = br.ReadUInt64();
            _nInvocations = br.ReadInt32();

            _runTime = TimeSpan.FromSeconds(br.ReadDouble());

            _ProcessType = (processType)br.ReadInt32();
            _ProcessAlgorithm = (processTypeAlgorithm)br.ReadInt32();
            nbusy = br.ReadInt32();
            // Read in the same order save wrote them; the module list is read into _procmodules,
            // not _modhash, so renumberModules must run before ContainsModule, Modules or save are
            // used.
            nidle = br.ReadInt32();
            busytime = br.ReadDouble();
            _flags = (procBits)br.ReadInt32();
            Sid = br.ReadString();
            int size = br.ReadInt32();
            _procmodules = new int[size];
            for (int i = 0; i < size; i++)
                _procmodules[i] = br.ReadInt32();
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal void SetMainModule( List<SampleModule> modules)
        {
            _MainModule = modules[_MainModuleIndex];
            try
            {
                FileVersionInfo f = FileVersionInfo.GetVersionInfo(_MainModule.FileName);
                _ProcessDescription = f.FileDescription;
            }
            catch
            {
                _ProcessDescription = "";
            }

        }

        internal int[] _procmodules;


        internal int MainModuleIndex
        {
            get { return _MainModuleIndex; }
            set { _MainModuleIndex = value; }
        }
        internal procBits _flags;


        /// <summary>
        /// Each entry of modules is an old module index that modtrans maps to its new index; an
        /// index outside modtrans throws. The hashtable is created here because restore does not
        /// create one.
        /// </summary>
        internal void renumberModules(int[] modules, int[] modtrans)
        {
            if (_modhash == null)
                _modhash = new Hashtable(_procmodules.Length);
            foreach (int i in modules)
                addProcMod(modtrans[i]);
        }

        // The assumption here is that the processs contained in this file are different.
        internal void updateProc(SampleProcess p)
        {
            _KernelTime += p._KernelTime;
            _UserTime += p._UserTime;
            _IORead += p._IORead;
            _IOWrite += p._IOWrite;
            _IOOther += p._IOOther;
            _PageFaults += p._PageFaults;

            _flags |= p._flags;
            _runTime = _runTime.Add(p._runTime);
            _nInvocations += p._nInvocations;
            nbusy += p.nbusy;
            nidle += p.nidle;
            busytime += p.busytime;
        }
    }
}
