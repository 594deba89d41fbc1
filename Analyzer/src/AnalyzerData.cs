/*
 * Reads one binary sample data file into arrays, and lists the data and summary files in a
 * directory. In smgr.readfile, a single BinaryReader passes through the file header, the process
 * records, the module records, the counter path strings, the sample records and the sample
 * strings, in that order. Each struct's restore method consumes exactly its own record, so any
 * change to one restore shifts every read after it. The header's counts size each array, and its
 * version picks which optional fields are read. The header's pcFrequency goes into a static field
 * shared by all smgr instances, which cvts uses to turn timestamps into seconds.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.ServiceProcess;

namespace Analyzer
{
    enum sampleBits
    {
        bitRequested = 1
    }

    /// <summary>
    /// The numeric values are the 16-bit type codes stored in each sample record, counting up from
    /// sampleHdr at 0, so the members must not be reordered. Only sampleCtr is read with a double
    /// value by sample_t.restore.
    /// </summary>
    enum sampleTypes
    {
        sampleHdr = 0,
        sampleCtr,
        sampleProcIORead,
        sampleProcIOWrite,
        sampleProcIOOther,
        sampleProcKernel,
        sampleProcUser,
        sampleProcPF,
        sampleString,
        sampleIntCtr,
        sampleIntCtrV6,
        // keep this at end
        sampleLast
    }

    // length of overlapped sample message, in ULONGLONGS 
    // format of overlapped sample message varies with counter type
    // here's what they look like, anyway
    // unsigned char sample_type
    // unsigned char flags
    // unsigned       unused (should be last counter index)
    //              the rest depends on the type of message
    // for standard counters:
    //		unsigned       counter number
    //      double         value
    //
    // for pseudo-counters which give per process info
    //      unsigned       pid
    //      unsigned long long value
    //

    struct sample_t
    {
        /// <summary>
        /// Each record takes 16 bytes on disk: a 16-bit flags word, a 16-bit type code, a 32-bit
        /// index and one 8-byte value.
        /// </summary>
        internal UInt16 flags;
        internal sampleTypes type;
        internal UInt32 index;
        internal ulong ival;
        internal double dval;

        internal void restore(BinaryReader br)
        {
            flags = br.ReadUInt16();
            ushort ty = br.ReadUInt16();
            type = (sampleTypes)ty;
            index = br.ReadUInt32();
            // The same 8 bytes are read as a double into dval for a standard counter, and as an
            // unsigned 64-bit integer into ival for every other type.
            if (type == sampleTypes.sampleCtr)
                dval = br.ReadDouble();
            else
                ival = br.ReadUInt64();
        }
    }

    struct VS_FIXEDFILEINFO
    {
        /// <summary>
        /// Eleven 32-bit fields followed by a 64-bit file time, so restore consumes 52 bytes. Each
        /// MS/LS pair packs four 16-bit parts that utils.cvtversion can turn into dotted text.
        /// </summary>
        internal int dwSignature;
        internal int dwStrucVersion;
        internal int dwFileVersionMS;
        internal int dwFileVersionLS;
        internal int dwProductVersionMS;
        internal int dwProductVersionLS;
        internal int dwFileFlagsMask;
        internal int dwFileFlags;
        internal int dwFileOS;
        internal int dwFileType;
        internal int dwFileSubtype;

        internal long filetime;

        internal void restore(BinaryReader br)
        {
            dwSignature = br.ReadInt32();
            dwStrucVersion = br.ReadInt32();
            dwFileVersionMS = br.ReadInt32();
            dwFileVersionLS = br.ReadInt32();
            dwProductVersionMS = br.ReadInt32();
            dwProductVersionLS = br.ReadInt32();
            dwFileFlagsMask = br.ReadInt32();
            dwFileFlags = br.ReadInt32();
            dwFileOS = br.ReadInt32();
            dwFileType = br.ReadInt32();
            dwFileSubtype = br.ReadInt32();
            // The file time is stored as two 32-bit halves, so it is read through cvtfiletime
            // rather than ReadInt64.
            filetime = utils.cvtfiletime(br);
        }
    }

    struct modinfo_t
    {
        internal string modname; //unicode string
        internal string filename; //unicode string
        internal VS_FIXEDFILEINFO version;
        internal long filesize;
        internal long filetime;

        /// <summary>
        /// The fields are not stored in the order they are declared: the version block comes first,
        /// then size, file time and the two padded strings read by smgr.strin.
        /// </summary>
        internal void restore(BinaryReader br)
        {
            version.restore(br);
            filesize = br.ReadInt64();

            filetime = utils.cvtfiletime(br);
            modname = smgr.strin(br);
            filename = smgr.strin(br);
        }
    }

    struct pmodinfo_t
    {
        /// <summary>
        /// The key under which procinfo_t.restore files this entry in its modules dictionary. A
        /// main_module value is looked up against this key.
        /// </summary>
        internal int module;
        internal ulong timestamp;

        internal void restore(BinaryReader br)
        {
            module = br.ReadInt32();
            timestamp = br.ReadUInt64();
        }
    }

    struct procinfo_t
    {
        internal int main_module;
        internal long starttime;
        internal long endtime;
        internal ulong[] stats;

        internal procBits flags;

        internal int parent;
        internal string sid;

        // list of<image base,timestamp> pairs
        internal Dictionary<int, pmodinfo_t> modules;

        // analysis fields
        internal int pid; // only used for version >= 6
        internal processType type; // from smgr procTable
        internal processTypeAlgorithm alg;
        internal bool stop_aggregation; // from smgr procTable
        internal int nchildren; // sum of children
        internal bool processed; // to detect loops
        internal ulong timeseen; // timestamp of latest usage
        internal ulong lasttime; // timestamp of latest usage (I don't know why there are two of these fields)

        /// <summary>
        /// Reads the layout that the versioned overload uses below version 6: no pid, six stats
        /// values, the parent stored as is, and lasttime taken from the main module's timestamp.
        /// </summary>
        internal void restore(BinaryReader br)
        {
            main_module = br.ReadInt32();
            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);

            // These bits need to be removed here, so that the dummy process
            // that is cerated elsewhere doesn't have these bits set by default.
            flags = (procBits)br.ReadInt32();
            // Clears only the top bit, bitTemp (0x80000000), and keeps the rest as read. For
            // example, a stored 0x80000004 becomes 0x4, which is bitDummyProc alone.
            flags &= (procBits)0x7fffffff;

            // statN is 6, so this reads 48 bytes of counters.
            stats = new ulong[(int)procStats.statN];
            for (int i = 0; i < (int)procStats.statN; i++)
                stats[i] = br.ReadUInt64();

            parent = br.ReadInt32();
            sid = smgr.strin(br);

            // The count comes before the records. A module key that repeats overwrites the earlier
            // entry in the dictionary.
            uint nModules = br.ReadUInt32();
            modules = new Dictionary<int, pmodinfo_t>();
            for (int i = 0; i < nModules; i++)
            {
                pmodinfo_t mi = new pmodinfo_t();
                mi.restore(br);
                modules[mi.module] = mi;
            }

            // A non-dummy process must list its main module, or the dictionary lookup throws
            // KeyNotFoundException. Both usage timestamps start at the same value.
            if ((flags & procBits.bitDummyProc) == 0)
            {
                // set lasttime
                ulong ls = modules[main_module].timestamp;
                ulong ts = ls;
                lasttime = ls;
                timeseen = ts;
            }

        }

        /// <summary>
        /// This is the overload smgr.readfile uses. The version from the file header decides which
        /// optional fields are present.
        /// </summary>
        internal void restore(BinaryReader br, int version)
        {
            main_module = br.ReadInt32();
            if (version >= 6)
            {
                pid = br.ReadInt32();
            }
            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);

            // These bits need to be removed here, so that the dummy process
            // that is cerated elsewhere doesn't have these bits set by default.
            flags = (procBits)br.ReadInt32();
            flags &= (procBits)0x7fffffff;

            // The number of stats values depends on the version: 6 below version 6, 13 at version
            // 6 and 15 from version 7. Version 7 therefore reads 15 × 8 = 120 bytes here.
            if (version >= 6 && version < 7)
            {
                stats = new ulong[(int)procStats.statN_V6];
                for (int i = 0; i < (int)procStats.statN_V6; i++)
                    stats[i] = br.ReadUInt64();
            }
            else if (version >= 7)
            {
                stats = new ulong[(int)procStats.statN_V7];
                for (int i = 0; i < (int)procStats.statN_V7; i++)
                    stats[i] = br.ReadUInt64();
            }
            else
            {
                stats = new ulong[(int)procStats.statN];
                for (int i = 0; i < (int)procStats.statN; i++)
                    stats[i] = br.ReadUInt64();
            }

            parent = br.ReadInt32();
            // From version 6, a stored parent of -1 is mapped to 0.
            if (version >= 6)
                if (parent == -1)
                    parent = 0;
            sid = smgr.strin(br);

            uint nModules = br.ReadUInt32();
            modules = new Dictionary<int, pmodinfo_t>();
            for (int i = 0; i < nModules; i++)
            {
                pmodinfo_t mi = new pmodinfo_t();
                mi.restore(br);
                modules[mi.module] = mi;
            }

            // From version 6, the usage timestamps start at the process start time. Older files
            // take them from the main module's timestamp, which needs that module in the
            // dictionary.
            if (version >= 6)
            {
                if ((flags & procBits.bitDummyProc) == 0)
                {
                    // set lasttime
                    ulong ls = (ulong)this.starttime;
                    ulong ts = ls;
                    lasttime = ls;
                    timeseen = ts;
                }
            }
            else
            {
                if ((flags & procBits.bitDummyProc) == 0)
                {
                    // set lasttime
                    ulong ls = modules[main_module].timestamp;
                    ulong ts = ls;
                    lasttime = ls;
                    timeseen = ts;
                }
            }
        }
    }

    struct filehdr_t
    {
        internal int version;
        internal uint size; // header size in bytes
        internal uint nmodules;
        internal uint nprocs;
        internal uint ncounters;
        /// <summary>
        /// smgr.readfile sizes its sample array from ntotsamples. nsamples is only restored here.
        /// </summary>
        internal uint nsamples;
        internal uint ntotsamples;
        internal long starttime;
        internal long endtime;
        internal ulong pcFrequency; // scaling factor for performance counter to seconds
        internal int ncores;
        internal int nstrings;
        internal uint flagETW;

        /// <summary>
        /// The fields are read in declaration order, and the last three appear only in newer
        /// versions, so the header's length depends on the version: 52 bytes up to version 2, 56
        /// for versions 3 and 4, 60 for version 5 and 64 from version 6. Fields that are absent are
        /// set to 0.
        /// </summary>
        internal void restore(BinaryReader br)
        {
            version = br.ReadInt32();
            size = br.ReadUInt32();
            nmodules = br.ReadUInt32();
            nprocs = br.ReadUInt32();
            ncounters = br.ReadUInt32();
            nsamples = br.ReadUInt32();
            ntotsamples = br.ReadUInt32();
            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);
            pcFrequency = br.ReadUInt64();
            if (version > 2)
                ncores = br.ReadInt32();
            else
                ncores = 0;
            if (version >= 5)
                nstrings = br.ReadInt32();
            else
                nstrings = 0;
            if (version >= 6)
                flagETW = br.ReadUInt32();
            else
                flagETW = 0;
        }
    }

    class utils
    {
        internal static string cvtversion(int ms, int ls)
        {
            int major = (ms >> 16) & 0xffff;
            int minor = ms & 0xffff;
            int build = (ls >> 16) & 0xffff;
            int micro = ls & 0xffff;
            return major.ToString() + "." + minor.ToString() + "." + build.ToString() + "." + micro.ToString();
        }

        internal static long cvtfiletime(BinaryReader br)
        {
            // File times are stored in LE format, which looks like a big-endian 64-bit
            // number if we read it into an unsigned long long or a long.
            uint low = br.ReadUInt32();
            uint high = br.ReadUInt32();
            // The low half is read first. For example, low = 1 and high = 2 give 0x200000001.
            long ft = ((long)high << 32) + low;
            return ft;
        }

        internal static string cvtdate(long time)
        {
            // Zero means no time and gives an empty string. Any other value is converted to local
            // time and formatted with the current culture.
            if (time == 0)
                return "";
            else
            {
                DateTime dt = DateTime.FromFileTime(time);
                return dt.ToString();

            }
        }
    }

    class smgr
    {
        /// <summary>
        /// Orders summaries by start time, earliest first. samplefiles uses it for its result.
        /// </summary>
        internal class mycomparer : IComparer<smgr.summary_t>
        {
            #region IComparer Members

            public int Compare(smgr.summary_t d1, smgr.summary_t d2)
            {
                return d1.starttime.CompareTo(d2.starttime);
            }

            #endregion
        }

        internal struct summary_t
        {
            /// <summary>
            /// Tells which header holds the data: hdr for .dat and .da5 files, and sumhdr for .sum
            /// files. The other header is left at its default.
            /// </summary>
            internal bool is_summary_file;
            internal DateTime starttime;
            internal DateTime endtime;
            internal filehdr_t hdr;
            internal Summarize.summaryhdr sumhdr;
            internal string path;
        }

        /// <summary>
        /// Filled by readfile. The properties below hand out these same arrays, so changes made
        /// through them show in this instance.
        /// </summary>
        procinfo_t[] procs;
        modinfo_t[] modules;
        string[] ctrpaths;

        internal filehdr_t hdr;

        sample_t[] samples;
        string[] samplestrings;
        /// <summary>
        /// Static, so it is shared by all instances and holds the value from the most recent
        /// readfile on any instance.
        /// </summary>
        static ulong pcFrequency;

        internal static double cvts(ulong ts)
        {
            // For example, ts = 5,000,000 with pcFrequency = 10,000,000 gives 0.5 seconds. Before
            // any readfile the frequency is 0, and the double division gives infinity or NaN.
            return (double)ts / (double)pcFrequency;
        }

        /// <summary>
        /// Set by samplefiles, and reset to null there when the directory does not exist.
        /// </summary>
        internal string directory;
        public string filename;

        // strings are multiples of 4 bytes and null terminated
        // return size of string including padding
        internal static int strbytes(UInt16 len)
        {
            // size in bytes, not including trailing null, which is always included
            int nb = len * 2;
            nb += 2; // null at end
            // bytes to padded boundary
            nb = (nb + 4 - 1) / 4;
            // Rounds up to a multiple of 4. For example, len = 3 gives 6 + 2 = 8, which stays 8,
            // and len = 4 gives 10, which rounds to 12.
            nb *= 4;
            return nb;
        }

        internal static string strin(BinaryReader br)
        {
            int count;
            Encoding utf = System.Text.Encoding.Unicode;

            // stored as record size in bytes (unsigned short) + the chars
            UInt16 len = br.ReadUInt16();
            // The length counts UTF-16 characters, so it reads twice that many bytes.
            byte[] buf = br.ReadBytes(2 * len);
            string s = new string(utf.GetChars(buf));

            // The 2 counted here stand for the 2-byte length prefix already read. With the padding
            // skipped below, the whole string uses exactly strbytes(len) bytes. For example, len =
            // 4 gives 2 + 8 + 2 padding bytes, which is 12.
            count = 2 * len + 2;
            int tlen = strbytes(len);
            while (count < tlen)
            {
                byte c = br.ReadByte();
                count++;
            }
            return s;
        }

        internal procinfo_t[] Procs
        {
            get
            {
                return procs;
            }
        }

        internal modinfo_t[] Modules
        {
            get
            {
                return modules;
            }
        }

        internal sample_t[] Samples
        {
            get
            {
                return samples;
            }
        }

        internal string[] Ctrpaths
        {
            get
            {
                return ctrpaths;
            }
        }

        internal string[] SampleStrings
        {
            get
            {
                return samplestrings;
            }
        }

        internal void readfile(string filename)
        {

            // The reads must follow the file's order: header, processes, modules, counter paths,
            // samples and sample strings. Each count comes from the header.
            this.filename = filename;
            FileInfo fi = new FileInfo(filename);
            BinaryReader br = new BinaryReader(fi.OpenRead());

            hdr = new filehdr_t();
            hdr.restore(br);

            // Updates the shared static frequency that cvts uses.
            pcFrequency = hdr.pcFrequency;

            procs = new procinfo_t[hdr.nprocs];
            for (int i = 0; i < procs.Length; i++)
            {
                procs[i].restore(br, hdr.version);
            }

            modules = new modinfo_t[hdr.nmodules];
            for (int i = 0; i < modules.Length; i++)
                modules[i].restore(br);

            ctrpaths = new string[hdr.ncounters];
            for (int i = 0; i < ctrpaths.Length; i++)
            {
                ctrpaths[i] = strin(br);
            }

            samples = new sample_t[hdr.ntotsamples];
            string[] parts = filename.Split('\\');
            // For a file whose name starts with "w", each group of records ends with its header,
            // and that header is moved in front of the group. For example, the records C1, C2, H
            // read from position i go to samples[i] = H, samples[i+1] = C1 and samples[i+2] = C2,
            // and i then moves past the group.
            if (parts[parts.Length - 1].StartsWith("w"))
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    // Slot 0 is reserved for the header, so the counters read before it land from
                    // index 1 onward.
                    List<sample_t> samplelist = new List<sample_t>();
                    samplelist.Add(new sample_t());
                    sample_t s = new sample_t();
                    for (int j = i; j < samples.Length; j++)
                    {
                        s.restore(br);
                        if (s.type == sampleTypes.sampleHdr)
                        {
                            // Add header to the samples list.
                            samplelist[0] = s;
                            break;
                        }
                        samplelist.Add(s);
                    }

                    // first sample had the header. All the other samples have the ctr
                    // overlapped on another sample.

                    samples[i] = samplelist[0];
                    for (int j = 1; j < samplelist.Count; j++)
                    {
                        i++;
                        samples[i] = samplelist[j];
                    }
                }
            }
            else
            {

                for (int i = 0; i < samples.Length; i++) samples[i].restore(br);

            }

            // nstrings is 0 for versions below 5, so those files give an empty array.
            samplestrings = new string[hdr.nstrings];
            for (int i = 0; i < samplestrings.Length; i++)
            {
                samplestrings[i] = strin(br);
            }
            br.Close();
        }

        internal summary_t[] samplefiles(string dirname)
        {
            // save directory name for later use
            directory = dirname;
            // The directory is stored before it is checked, so directory ends up holding the name
            // passed in only when it exists or is null.
            if (dirname == null)
                return new summary_t[0];

            DirectoryInfo dir = new DirectoryInfo(dirname);
            if (!dir.Exists)
            {
                directory = null;
                return new summary_t[0];
            }

            List<summary_t> slist = new List<summary_t>();
            summary_t s = new summary_t();

            // Both .dat and .da5 files are treated as raw sample files and go through the same
            // header check.
            FileInfo[] files = dir.GetFiles("*.dat");
            FileInfo[] files2 = dir.GetFiles("*.da5");

            FileInfo[] files3 = new FileInfo[files.Length + files2.Length];
            files.CopyTo(files3, 0);
            files2.CopyTo(files3, files.Length);
            if (files3.Length > 0)
            {
                for (int i = 0; i < files3.Length; i++)
                {
                    BinaryReader br;
                    try
                    {
                        // Ignore empty files and files with unknown name prefixes.
                        if (files3[i].Length == 0 || (!files3[i].Name.StartsWith("s") && !files3[i].Name.StartsWith("w") && !files3[i].Name.StartsWith("p")))
                            continue;

                        // Only non-empty files whose names begin with lowercase "s", "w" or "p"
                        // get this far. An exception while opening is reported and the file is
                        // skipped.
                        br = new BinaryReader(files3[i].OpenRead());
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg("Warning: Could not open samplefile:" + files3[i].Name +  " Exception message:" + e.Message);
                        continue;
                    }
                    // s is one reused struct, and each Add stores a copy, so every field must be
                    // reset for each file.
                    s.path = files3[i].FullName;
                    s.starttime = DateTime.MinValue;
                    s.endtime = DateTime.MinValue;

                    s.hdr = new filehdr_t();
                    s.sumhdr = new Summarize.summaryhdr(); ;
                    s.is_summary_file = false;
                    try
                    {
                        s.hdr.restore(br);
                        // Files with a header version below 2 are left out without a message, as
                        // are files whose header fails to read.
                        if (s.hdr.version >= 2)
                        {
                            s.starttime = DateTime.FromFileTime(s.hdr.starttime);
                            s.endtime = DateTime.FromFileTime(s.hdr.endtime);
                            slist.Add(s);
                        }
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg("Warning: Exception reading " + files3[i].FullName + ":");
                        globalData.addmsg("   " + e.ToString());
                    }
                    br.Close();
                }
            }


            // Summary files are recognized by the .sum extension alone.
            // Summarize.summaryhdr.restore throws on a wrong magic number or version, and the
            // catch below turns that into a warning.
            files = dir.GetFiles("*.sum");
            if (files.Length > 0)
            {

                for (int i = 0; i < files.Length; i++)
                {
                    s.path = files[i].FullName;
                    s.starttime = DateTime.MinValue;
                    s.endtime = DateTime.MinValue;

                    BinaryReader br = new BinaryReader(files[i].OpenRead());
                    s.hdr = new filehdr_t();
                    s.sumhdr = new Summarize.summaryhdr(); ;
                    s.is_summary_file = true;

                    try
                    {
                        s.sumhdr.restore(br);
                        s.starttime = DateTime.FromFileTime(s.sumhdr.starttime);
                        s.endtime = DateTime.FromFileTime(s.sumhdr.endtime);
                        slist.Add(s);
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg("Warning: Exception reading " + files[i].FullName + ":");
                        globalData.addmsg("   " + e.ToString());
                    }
                    br.Close();

                }
            }

            summary_t[] sl = new summary_t[slist.Count];
            slist.CopyTo(sl, 0);
            mycomparer mc = new mycomparer();
            // The combined list of sample and summary files is returned sorted by start time,
            // earliest first.
            Array.Sort<summary_t>(sl, mc);
            return sl;
        }
    }
}
