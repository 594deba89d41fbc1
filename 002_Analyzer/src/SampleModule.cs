/*
 * Holds one module's data for a sample: a name, a file name and a list of instances, each with
 * file time, size, version strings and the time it was seen. Both classes write themselves to a
 * BinaryWriter and read themselves back from a BinaryReader in the same field order. A module
 * writes its name, its file name, the instance count and then each instance record, so restore
 * must read in exactly that sequence. Two instances are compared by file time, size and both
 * versions, ignoring TimeSeen.
 */
using System;
using System.Collections.Generic;
using System.IO;

//
// records from a module for a single sample
//
namespace Analyzer
{
    public class SampleModuleInstance
    {
        internal DateTime _FileTime;
        internal Int64 _FileSize;
        internal string _FileVersion;
        internal string _ProductVersion;
        internal DateTime _TimeSeen;

        public DateTime FileTime
        {
            get
            {
                return _FileTime;
            }
        }
        public Int64 FileSize
        {
            get
            {
                return _FileSize;
            }
        }
        public String FileVersion
        {
            get
            {
                return _FileVersion;
            }
        }
        public String ProductVersion
        {
            get
            {
                return _ProductVersion;
            }
        }

        public DateTime TimeSeen
        {
            get
            {
                return _TimeSeen;
            }
        }

        // write out an instance to a binary file
        internal void save(BinaryWriter bw)
        {
            // ToFileTime stores each DateTime as a UTC-based Int64, and restore turns it back into
            // local time with DateTime.FromFileTime.
            bw.Write(_FileTime.ToFileTime());
            bw.Write(_FileSize);
            // BinaryWriter writes each string with a length prefix, which ReadString in restore
            // expects, so both version strings must be non-null here.
            bw.Write(_FileVersion);
            bw.Write(_ProductVersion);
            bw.Write(_TimeSeen.ToFileTime());
        }

        // restore instance from a binary file
        internal void restore(BinaryReader br)
        {
            // Reads follow save's order exactly: file time, size, file version, product version,
            // time seen.
            Int64 t = br.ReadInt64();
            _FileTime = DateTime.FromFileTime(t);

            _FileSize = br.ReadInt64();
            _FileVersion = br.ReadString();
            _ProductVersion = br.ReadString();

            t = br.ReadInt64();
            _TimeSeen = DateTime.FromFileTime(t);
        }

        // return true if the instance matches.
        internal bool Equals(SampleModuleInstance other)
        {
            // TimeSeen is left out, so two records of the same file seen at different times count
            // as equal.
            return other.FileTime == FileTime &&
                   other.FileSize == FileSize &&
                   other.FileVersion.Equals(FileVersion) &&
                   other.ProductVersion.Equals(ProductVersion);
        }
        // return true if specific values match this instance.
        internal bool Equals(DateTime filetime, Int64 filesize, string fileversion, string productversion)
        {
            return filetime == FileTime &&
                   filesize == FileSize &&
                   fileversion.Equals(FileVersion) &&
                   productversion.Equals(ProductVersion);
        }
    }

    public class SampleModule
    {
        internal string _Name;
        internal string _FileName;
        internal bool _IsExe;
        internal int modidx;            // and index into the "parent" process's modlist and the module name.
        /// <summary>
        /// Created by restore; save and Instances assume it is non-null.
        /// </summary>
        internal List<SampleModuleInstance> _Instances;

        public String Name
        {
            get
            {
                return _Name;
            }
        }
        public String FileName
        {
            get
            {
                return _FileName;
            }
        }
        // true if type matches
        public Boolean IsExe
        {
            get
            {
                return _IsExe;
            }
        }

        // return the instances in an array
        public SampleModuleInstance[] Instances()
        {
            // Returns a new array, so changing it does not change _Instances, though the instance
            // objects themselves are shared.
            SampleModuleInstance[] insts = new SampleModuleInstance[_Instances.Count];
            _Instances.CopyTo(insts, 0);
            return insts;
        }

        // write out an instance to a binary file
        internal void save(BinaryWriter bw)
        {
            // _IsExe and modidx are not written, so a restored module keeps their defaults of
            // false and 0.
            bw.Write(_Name);
            bw.Write(_FileName);

            // save module instances
            int n = _Instances.Count;
            // The count goes first so restore can size its list and know how many instance records
            // follow.
            bw.Write(n);
            for (int i = 0; i < n; i++)
            {
                _Instances[i].save(bw);
            }
        }

        // restore instance from a binary file
        internal void restore(BinaryReader br)
        {
            _Name = br.ReadString();
            _FileName = br.ReadString();

            int n = br.ReadInt32();
            // The capacity comes from the file's count, and a count of 0 gives an empty list.
            _Instances = new List<SampleModuleInstance>(n);
            for (int i = 0; i < n; i++)
            {
                SampleModuleInstance instance = new SampleModuleInstance();
                instance.restore(br);
                _Instances.Add(instance);
            }
        }
    }
}
