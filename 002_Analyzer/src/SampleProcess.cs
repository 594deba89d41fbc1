using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

//
// per-process from all files, steps are:
//
//  1. construct as modules are read
//  2. accumulate times, io and resource usage
//  3. update main module once all modules are seen
//  4. update number of invocations at the end
//


namespace Analyzer
{
    //
    // a sample process
    //
    public class SampleProcess
    {
        // the running time of a single instance
        internal struct procDuration
        {
            internal SampleTime proctime;
            internal int fileidx;
        }

        /// <summary>
        /// Entries use DateTime.MinValue for a missing start or end until ComputeInvocations fills
        /// them in.
        /// </summary>
        List<procDuration> _times;                   // start/times of all sampled instances of this process */

        Hashtable _modhash;                          // list of modules by index seen for this process over all files

        SampleModule _MainModule;                    // Module for this process
        int _MainModuleIndex;                        // index for _MainModule
        double _KernelTime;                          // Kernel and User times for all runtime intervals
        double _UserTime;                            //
        UInt64 _IORead;                              //
        UInt64 _IOWrite;                             //
        UInt64 _IOOther;                             //
        UInt64 _PageFaults;                          //
        int _nInvocations;                           // number of invocations
        TimeSpan _runTime;                           // running time of all instances
        processType _ProcessType;                    // driver or service or user process
        processTypeAlgorithm _ProcessAlgorithm;      // classifier to use.
        String _ProcessDescription;
        String _Sid;
        int nbusy;                                   // number of times busy
        int nidle;                                   // number of times idle
        double busytime;                             // 100's of ns used.
        internal procBits _flags;                    // process flags
        internal int[] _procmodules;                 // modules loaded

        public SampleModule MainModule
        {
            get
            {
                return _MainModule;
            }
        }
        public double ProcessorTime
        {
            get
            {
                return _KernelTime + _UserTime;
            }
        }
        public double IOBytes
        {
            get
            {
                return _IORead + _IOWrite;
            }
        }
        public int nInvocations
        {
            get
            {
                return _nInvocations;
            }
        }
        public TimeSpan Runtime
        {
            get
            {
                return _runTime;
            }
        }

        //
        // note that the value is computed somewhere (in the Interval class) if the
        // first _ProcessType is processUnknown
        //
        public processType ProcessType
        {
            get
            {
                return _ProcessType;
            }
        }
        internal void SetProcessType(processType t)
        {
            _ProcessType = t;
        }

        public String ProcessDescription
        {
            get
            {
                return _ProcessDescription;
            }
        }

        internal String Sid
        {
            get
            {
                return _Sid;
            }
            set
            {
                _Sid = value;
            }
        }

        // set the process type algorithm to use if only a single file is analyzed
        internal processTypeAlgorithm Algorithm
        {
            get
            {
                return _ProcessAlgorithm;
            }
            set
            {
                _ProcessAlgorithm = value;
            }
        }

        // update process's start time and end time from one instance in one file.
        void addTime(long starttime, long endtime, int fileidx)
        {
            // An instance with neither time is dropped and does not count as an invocation.
            if (starttime == 0 && endtime == 0)
                return;

            procDuration intval = new procDuration {fileidx = fileidx};
            if (starttime == 0)
            {
                intval.proctime.StartTime = DateTime.MinValue;
            }
            else
            {
                intval.proctime.StartTime = DateTime.FromFileTime(starttime);
            }
            intval.proctime.pathname = null;
            intval.proctime.file_is_summary = false;

            if (endtime == 0)
            {
                intval.proctime.EndTime = DateTime.MinValue;
            }
            else
            {
                intval.proctime.EndTime = DateTime.FromFileTime(endtime);
            }

            // intervals may need to be coalesced
            _times.Add(intval);
        }

        // Construct a new SampleProcess object from a  module
        internal SampleProcess()
        {}
        internal SampleProcess(SampleModule mod)
        {
            _times = new List<procDuration>(10);
            _modhash = new Hashtable(100);
            _ProcessType = processType.processUnknown;

            _MainModule = mod;
            _MainModuleIndex = mod.modidx;

            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(mod.FileName);
                _ProcessDescription = fvi.FileDescription;
            }
            catch
            {
                _ProcessDescription = "";
            }
        }

        // return main module's index
        internal int MainModuleIndex
        {
            set
            {
                _MainModuleIndex = value;
            }
            get
            {
                return _MainModuleIndex;
            }
        }

        // process has a module
        internal void addProcMod(int modidx)
        {
            if (!_modhash.ContainsKey(modidx))
                _modhash.Add(modidx, null);
        }

        // return true if modidx is in this process's modules list
        internal Boolean ContainsModule(int modidx)
        {
            return _modhash.ContainsKey(modidx);
        }

        //
        // update counters for this interval for process p; add call
        // to insert the process's start time and end time.
        //
        internal void updateStats(ref procinfo_t p, int fileidx)
        {
            // stats[3] and stats[4] are in 100 ns units; e.g. 25,000,000 becomes 2.5 seconds.
            _KernelTime += p.stats[3] * (1.0/(double)10000000);
            _UserTime += p.stats[4] * (1.0/(double)10000000);
            _PageFaults += p.stats[5];
            _IORead += p.stats[0];
            _IOWrite += p.stats[1];
            _IOOther += p.stats[2];
            _Sid = p.sid;
            _flags |= p.flags;
            // Each call adds one interval, so the same process seen in several files yields
            // several entries that ComputeInvocations merges.
            addTime((long)p.starttime, (long)p.endtime, fileidx);
        }
        internal int Nbusy
        {
            get
            {
                return nbusy;
            }
            set
            {
                nbusy = value;
            }
        }

        internal int Nidle
        {
            get
            {
                return nidle;
            }
            set
            {
                nidle = value;
            }
        }
        public double Busytime
        {
            get
            {
                return busytime;
            }
            set
            {
                busytime = value;
            }
        }

        // set MainModule from _MainModuleIndex; update _ProcessDes.
        internal void SetMainModule(List<SampleModule> modules)
        {
            // _MainModuleIndex must be a valid index into modules, or this throws.
            _MainModule = modules[_MainModuleIndex];

            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(_MainModule.FileName);
                _ProcessDescription = fvi.FileDescription;
            }
            catch
            {
                _ProcessDescription = "";
            }
        }

        // endtime is never saved.  for each executable, create a running time from all seen data.
        internal void ComputeInvocations(SampleTime[] intervaltimes)
        {
            // Totals are reset, so repeated calls recompute rather than accumulate.
            _runTime = TimeSpan.FromSeconds(0);
            _nInvocations = 0;

            if (_times.Count == 0)
            {
                return;
            }

            // sort procs by their start times.  When we step to a new process then
            // cumulate its interval times.
            datecomparer cmp = new datecomparer();
            // Sorting by start time puts intervals with the same start next to each other, which
            // the merge loop below relies on.
            _times.Sort(cmp);

            // in the sorted list, for each process substitute any missing
            // start and/or end time by the files's end times.
            for (int i = 0; i < _times.Count; i++)
            {
                DateTime t = _times[i].proctime.EndTime;
                if (t.Equals(DateTime.MinValue))
                {
                    // no end time.  Use the file's end time.
                    procDuration intval = _times[i];
                    // fileidx indexes intervaltimes, so intervaltimes must hold an entry for every
                    // file index recorded.
                    intval.proctime.EndTime = intervaltimes[_times[i].fileidx].EndTime;
                    _times[i] = intval;
                }
                t = _times[i].proctime.StartTime;
                // there should never be a missing process start time, but they do
                // occur, so use the file's end time as a proxy for the missing
                // start time.
                if (t.Equals(DateTime.MinValue))
                {
                    // no start time... (in erroneous cases).  Use 1sec before the 
                    // process file's end time to avoid negative process durations.
                    procDuration intval = _times[i];
                    // The end time is filled first so this step can use it; e.g. an end of
                    // 10:00:05 gives a start of 10:00:04.
                    intval.proctime.StartTime = intval.proctime.EndTime - TimeSpan.FromSeconds(1.0);
                    _times[i] = intval;
                }
            }

            // _times is a sorted by start times collection of per-interval runtimes.
            List<procDuration> tlist = new List<procDuration>(_times.Count);
            DateTime prevStartTime = DateTime.MinValue;
            foreach(procDuration tx in _times)
            {
                procDuration t = tx;
                // depending on how filtering is done,
                // a nested interval may be included; e.g. csowaservice accumulated for sample 1
                // is csowaservice-30, csowaservice-35. It's OK to use the starttime to identify
                // "new" processes, but if a nested interval occurs the latter process invocation
                // needs to be discarded.
                if (!prevStartTime.Equals(t.proctime.StartTime))
                {
                    // remember this interval; as long as nested intervals occur, discard the later ones.
                    tlist.Add(t);
                    prevStartTime = t.proctime.StartTime;
                }
                else
                {
                    // start time of this and previous interval are the same.
                    // if the current interval finishes later then use that as
                    // the process' termination time
                    procDuration prevt = tlist[tlist.Count-1];
                    DateTime lendt = t.proctime.EndTime;
                    if (lendt.CompareTo(prevt.proctime.EndTime) > 0)
                    {
                        tlist[tlist.Count-1] = t;
                    }
                }
            }
            _times = tlist;

            // tally up the intervals
            foreach(procDuration tx in _times)
            {
                procDuration t = tx;
                DateTime lendt = t.proctime.EndTime;
                // E.g. a start of 10:00:00 and an end of 10:02:30 add 150 seconds to _runTime and
                // one invocation.
                TimeSpan duration = lendt.Subtract(t.proctime.StartTime);
                _runTime = _runTime.Add(duration);
                _nInvocations++;
            }
        } //ComputeInvocations()

        // return array of modules in order of _modhash's key value, not the
        // insertion order.
        public SampleModule[] Modules(Interval s)
        {
            // copy unsorted array.
            SampleModule[] m = new SampleModule[_modhash.Count];
            mycomparer cmp = new mycomparer();
            int mip = 0;
            foreach (int modidx in _modhash.Keys)
            {
                // Each key is an index into s.Modules, so the modules list must cover every index
                // held in _modhash.
                m[mip++] = s.Modules[modidx];
            }
            // Sorted by name so the order does not depend on hashtable enumeration order.
            Array.Sort(m, cmp);
            return m;
        }

        // write out an instance to a binary file
        internal void save(BinaryWriter bw)
        {
            // Writes the main module's modidx, which restore reads into _MainModuleIndex; field
            // order must match restore.
            bw.Write(_MainModule.modidx);
            bw.Write(_KernelTime);
            bw.Write(_UserTime);
            bw.Write(_IORead);
            bw.Write(_IOWrite);
            bw.Write(_IOOther);
            bw.Write(_PageFaults);
            bw.Write(_nInvocations);
            bw.Write(_runTime.TotalSeconds);
            bw.Write((int)_ProcessType);
            bw.Write((int)_ProcessAlgorithm);
            bw.Write(nbusy);
            bw.Write(nidle);
            bw.Write(busytime);
            bw.Write((int)_flags);
            // Sid must not be null, because BinaryWriter.Write(string) throws on null.
            bw.Write(Sid);

            int n = _modhash.Count;
            bw.Write(n);
            // The module indices are written in hashtable enumeration order, which is not defined.
            foreach (int key in _modhash.Keys)
            {
                bw.Write(key);
            }
        }
        // restore instance from a binary file
        internal void restore(BinaryReader br)
        {
            // _modhash is not rebuilt here; the indices go to _procmodules until renumberModules
            // maps them.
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
            nidle = br.ReadInt32();
            busytime = br.ReadDouble();
            _flags = (procBits)br.ReadInt32();
            Sid = br.ReadString();

            int n = br.ReadInt32();
            _procmodules = new int[n];
            for (int i = 0; i < n; i++)
            {
                _procmodules[i] = br.ReadInt32();
            }
        }

        //
        // renumber modules to use output file's numbers.  See addproc_from_file()
        // in SampleEvents.cpp for discussion of delayload semantics.
        //
        internal void renumberModules(int[] modules, int[] modtrans)
        {
            if (_modhash == null)
            {
                // Called after restore, when _modhash is still null; sized from the module count
                // that restore read.
                _modhash = new Hashtable(_procmodules.Length);
            }
            foreach (int midx in modules)
            {
                // modtrans maps each module index from the input file to its number in the output
                // file; duplicates are ignored by addProcMod.
                addProcMod(modtrans[midx]);
            }
        }

        // update a combined process.
        internal void updateProc(SampleProcess p)
        {
            // Sums the counters and run time of p into this process; the times list, modules and
            // Sid are left unchanged.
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

        // compare procDurations by time
        internal class datecomparer : IComparer<procDuration>
        {
            public int Compare(procDuration d1, procDuration d2)
            {
                return d1.proctime.StartTime.CompareTo(d2.proctime.StartTime);
            }
        }

        // comparison class; just compare by name
        internal class mycomparer : IComparer<SampleModule>
        {
            public int Compare(SampleModule p1, SampleModule p2)
            {
                return p1._Name.CompareTo(p2._Name);
            }
        }
    }
}
