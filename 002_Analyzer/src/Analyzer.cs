/*
 * Reads a binary sample file into memory and lists the sample and summary files found in a folder.
 * smgr.readfile restores, in file order, a header, then process, module, counter-path and sample
 * records. Each struct reads its own fields from one shared BinaryReader, so every restore must
 * consume exactly the bytes its record occupies or all later reads shift. Strings use a
 * length-prefixed layout padded to 4 bytes, which strin handles. The header's counter frequency
 * goes into a static field that cvts uses to turn raw timestamps into seconds. samplefiles reads
 * only headers, to date each .dat and .sum file, and returns them oldest first.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.IO;
using System.Text;
using System.Security;

namespace Analyzer
{
    /// <summary>
    /// One sample record. restore always reads 16 bytes: two 2-byte fields, a 4-byte index and an
    /// 8-byte value whose type depends on the sample type.
    /// </summary>
    struct sample_t
    {
        internal ushort flags;
        internal sampleTypes type;
        internal uint index;

        internal ulong ival;
        internal double dval;

        internal void restore(BinaryReader br)
        {
            flags = br.ReadUInt16();
            ushort t = br.ReadUInt16();
            type = (sampleTypes)t;
            index = br.ReadUInt32();
            // Counter samples carry a double in dval and every other type carries an integer in
            // ival; the field that is not read keeps whatever value it had before.
            if (type == sampleTypes.sampleCtr)
            {
                dval = br.ReadDouble();
            }
            else
            {
                ival = br.ReadUInt64();
            }
        }
    }


    /// <summary>
    /// Module record. restore reads the version block, then size, file time and the two padded
    /// strings, in that fixed order.
    /// </summary>
    struct modinfo_t
    {
        internal String modname;
        internal String filename;
        internal VS_FIXEDFILEINFO version;
        internal long filesize;
        internal long filetime;


        internal void restore(BinaryReader br)
        {
            version.restore(br);
            filesize = br.ReadInt64();
            filetime = utils.cvtfiletime(br);
            modname = smgr.strin(br);
            filename = smgr.strin(br);
        }
    }


    /// <summary>
    /// A process's reference to a module: a module number and a raw timestamp, 12 bytes on disk.
    /// </summary>
    struct pmodinfo_t
    {
        internal int module;
        internal ulong timestamp;

        internal void restore(BinaryReader br)
        {
            module = br.ReadInt32();
            timestamp = br.ReadUInt64();
        }
    }

    /// <summary>
    /// Process record. restore fills only the fields it reads; type, alg, stop_aggregation,
    /// nchildren and processed keep their default values here.
    /// </summary>
    struct procinfo_t
    {
        internal int main_module;
        internal long starttime;
        internal long endtime;
        internal ulong[] stats;
        internal procBits flags;
        internal int parent;
        internal String sid;
        internal Dictionary<int, pmodinfo_t> modules;

        internal processType type;
        internal processTypeAlgorithm alg;

        internal bool stop_aggregation;


        internal int nchildren;


        internal bool processed;
        internal ulong timeseen;
        internal ulong lasttime;

        internal void restore(BinaryReader br)
        {
            main_module = br.ReadInt32();
            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);
            flags = (procBits)br.ReadUInt32();
            flags &= (procBits)0x7fffffff;         // delete "done bit" from legacy C# format files

            // The stats block is always six 64-bit values, 48 bytes, whatever the header version.
            stats = new ulong[6];
            for (int i = 0; i < 6; i++)
            {
                stats[i] = br.ReadUInt64();
            }

            parent = br.ReadInt32();
            sid = smgr.strin(br);

            uint nmodules = br.ReadUInt32();
            modules = new Dictionary<int, pmodinfo_t>();
            for (int i = 0; i < nmodules; i++)
            {
                pmodinfo_t pmi = new pmodinfo_t();
                pmi.restore(br);
                // Because this uses the indexer, a repeated module number keeps the last entry
                // read instead of throwing.
                modules[pmi.module] = pmi;
            }

            // For a non-dummy process, the main module's timestamp seeds both timeseen and
            // lasttime. If main_module has no entry in modules, the lookup throws
            // KeyNotFoundException and the whole readfile stops.
            if ((flags & procBits.bitDummyProc) == 0)
            {
                timeseen = lasttime = modules[main_module].timestamp;
            }
        }
    }

    struct filehdr_t
    {
        internal int version;
        internal uint size;
        internal uint nmodules;
        internal uint nprocs;
        internal uint ncounters;
        internal uint nsamples;
        internal uint ntotsamples;
        internal long starttime;
        internal long endtime;
        internal ulong pcFrequency;
        internal int ncores;

        /// <summary>
        /// Fields are read in declared order. Only the trailing core count depends on the version.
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
            // Version 3 and later add a 4-byte core count. Older headers end before it, and
            // reading it anyway would consume the first bytes of the next record.
            if (version >= 3) ncores = br.ReadInt32();
            else ncores = 0; // unknown...not serialized yet.
        }
    }

    class utils
    {
        internal static String cvtversion(int ms, int ls)
        {
            int v1 = (ms >> 16) & 0xffff;
            int v2 = ms & 0xffff;
            int v3 = (ls >> 16) & 0xffff;
            int v4 = ls & 0xffff;

            return v1.ToString() + "." + v2.ToString() + "." +
                    v3.ToString() + "." + v4.ToString();
        }

        /// <summary>
        /// Reads a 64-bit file time stored low word first. For example, lo 0x10 and hi 0x1 give
        /// 0x100000010.
        /// </summary>
        internal static long cvtfiletime(BinaryReader br)
        {
            uint lo = br.ReadUInt32();
            uint hi = br.ReadUInt32();
            // hi is widened to long before the shift. A uint shifted by 32 in C# would come back
            // unchanged, because the shift count is masked to 5 bits.
            long ll = hi;
            ll <<= 32;
            long lll = ll | lo;
            return lll;
        }

        internal static String cvtdate(long time)
        {
            // Zero is treated as unset and gives an empty string instead of a date at the
            // file-time epoch.
            if (time == 0) return "";

            return DateTime.FromFileTime(time).ToString();
        }
    }

    class smgr
    {
        /// <summary>
        /// These fields are filled by readfile and exposed through the read-only properties below.
        /// </summary>
        procinfo_t[] procs;
        modinfo_t[] modules;
        String[] ctrpaths;
        internal filehdr_t hdr;
        sample_t[] samples;

        /// <summary>
        /// This field is static, so the latest readfile on any instance sets the divisor every cvts
        /// caller uses. Before any read it is zero.
        /// </summary>
        static ulong pcFrequency;
        internal String directory;

        /// <summary>
        /// Divides ticks by ticks per second. For example, 3,000,000 ticks at 1,000,000 Hz gives
        /// 3.0 seconds.
        /// </summary>
        internal static double cvts(ulong ts)
        {
            return (double)(ts) / (double)(pcFrequency);
        }

        /// <summary>
        /// Returns the padded on-disk size of a string of len characters, rounded up to a multiple
        /// of 4. For len 3, 6+2=8 stays 8; for len 2, 4+2=6 becomes 8.
        /// </summary>
        internal static int strbytes(ushort len)
        {
            int nbytes = len * 2;
            nbytes += 2; // for null terminator
            // Integer round-up: (6+3)/4 is 2, and times 4 gives 8.
            nbytes = (nbytes + 4 - 1) / 4;
            nbytes *= 4;
            return nbytes;
        }

        internal static String strin(BinaryReader br)
        {
            /* Read a length-prepended unicode string as a .NET string.  On return the file
             *  pointer has been moved past the 4-byte intervening alignment.
             *    string_length:  	(ushort)length-in-chars
             *    unicode_string: 	(2*string_length) bytes
             *    possible pad:  	to 4-byte multiple offset
            */

            Encoding e = Encoding.Unicode;
            ushort length = br.ReadUInt16();
            Byte[] b = br.ReadBytes(2 * length);
            String ret = new String(e.GetChars(b));

            int out_length = length * 2 + 2;	// # bytes read so far
            int total_length = strbytes(length);		// total # bytes to read
            // The 2 in out_length counts the ushort length prefix, so this loop skips only
            // padding. For length 2, 6 bytes have been read and strbytes gives 8, so 2 bytes are
            // skipped; for length 3 nothing is skipped.
            for (int i = out_length; i < total_length; i++)
            {
                br.ReadByte();
            }

            return (ret);
        }

        internal procinfo_t[] Procs
        { get { return procs; } }
        internal modinfo_t[] Modules
        { get { return modules; } }
        internal sample_t[] Samples
        { get { return samples; } }
        internal String[] Ctrpaths
        { get { return ctrpaths; } }

        /// <summary>
        /// The record sections follow each other with no offsets or markers, so the order of the
        /// loops here must match the order in which the file was written.
        /// </summary>
        internal void readfile(String filename)
        {
            FileInfo fi = new FileInfo(filename);
            BinaryReader br = new BinaryReader(fi.OpenRead());

            hdr = new filehdr_t();
            hdr.restore(br);
            // The frequency is copied to the static field right after the header is read, so it is
            // set before any caller converts sample timestamps.
            pcFrequency = hdr.pcFrequency;

            procs = new procinfo_t[hdr.nprocs];
            for (int i = 0; i < procs.Length; i++)
            {
                procs[i].restore(br);
            }

            modules = new modinfo_t[hdr.nmodules];
            for (int i = 0; i < modules.Length; i++)
            {
                modules[i].restore(br);
            }

            ctrpaths = new String[hdr.ncounters];
            for (int i = 0; i < ctrpaths.Length; i++)
            {
                ctrpaths[i] = smgr.strin(br);
            }

            // The sample array is sized from ntotsamples, not nsamples.
            samples = new sample_t[hdr.ntotsamples];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i].restore(br);
            }

            br.Close();
        }

        /// <summary>
        /// One entry per file found. A .dat file fills hdr and a .sum file fills sumhdr, the other
        /// stays default, and is_summary_file tells which one is valid.
        /// </summary>
        internal struct summary_t
        {
            internal bool is_summary_file;
            internal DateTime starttime;
            internal DateTime endtime;
            internal filehdr_t hdr;
            internal Summarize.summaryhdr sumhdr;
            internal String path;
        }

        internal class mycomparer : IComparer<summary_t>
        {
            public int Compare(summary_t d1, summary_t d2)
            {
                // Compare file dates.  Older before newer.
                return d1.starttime.CompareTo(d2.starttime);
            }
        }

        /// <summary>
        /// Stores dirname in directory, or clears it when the folder is missing. Returns an empty
        /// array for a null or missing folder. For each file it opens, it reads only the header.
        /// </summary>
        internal summary_t[] samplefiles(String dirname)
        {
            directory = dirname;
            if (dirname == null) return new summary_t[0];
            DirectoryInfo dir = new DirectoryInfo(dirname);
            if (!dir.Exists)
            {
                directory = null;
                return new summary_t[0];
            }

            List<summary_t> lis = new List<summary_t>();
            FileInfo[] fis = dir.GetFiles("*.dat");
            if (fis.Length > 0)
            {
                for (int i = 0; i < fis.Length; i++)
                {
                    summary_t item = new summary_t();
                    item.path = fis[i].FullName;
                    BinaryReader br = new BinaryReader(fis[i].OpenRead());
                    item.starttime = new DateTime(0);
                    item.endtime = new DateTime(0);
                    item.hdr = new filehdr_t();
                    item.sumhdr = new Summarize.summaryhdr();
                    item.is_summary_file = false;
                    try
                    {
                        item.hdr.restore(br);
                        // A .dat file whose header version is below 2 is left out silently, with
                        // no warning.
                        if (item.hdr.version >= 2)
                        {
                            item.starttime = DateTime.FromFileTime(item.hdr.starttime);
                            item.endtime = DateTime.FromFileTime(item.hdr.endtime);
                            lis.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        // A file whose header can't be read is reported and left out, and the scan
                        // goes on with the next file.
                        globalData.addmsg(@"Warning: Exception reading " + fis[i].FullName + ":");
                        globalData.addmsg(@"   " + e.ToString());
                    }
                    br.Close();
                }
            }

            fis = dir.GetFiles("*.sum");
            if (fis.Length > 0)
            {
                for (int i = 0; i < fis.Length; i++)
                {
                    summary_t item = new summary_t();
                    item.path = fis[i].FullName;
                    item.starttime = new DateTime(0);
                    item.endtime = new DateTime(0);
                    BinaryReader br = new BinaryReader(fis[i].OpenRead());
                    item.hdr = new filehdr_t();
                    item.sumhdr = new Summarize.summaryhdr();
                    item.is_summary_file = true;
                    try
                    {
                        // summaryhdr.restore throws when the magic number or version differs, so
                        // such .sum files end up in the warning path below.
                        item.sumhdr.restore(br);
                        item.starttime = DateTime.FromFileTime(item.sumhdr.starttime);
                        item.endtime = DateTime.FromFileTime(item.sumhdr.endtime);
                        lis.Add(item);
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg(@"Warning: Exception reading " + fis[i].FullName + ":");
                        globalData.addmsg(@"   " + e.ToString());
                    }
                    br.Close();
                }
            }

            summary_t[] arr = new summary_t[lis.Count];
            lis.CopyTo(arr, 0);

            mycomparer c = new mycomparer();
            // Sorts by start time, oldest first. Files with equal start times come back in no
            // fixed order, because Array.Sort is not stable.
            Array.Sort(arr, c);

            return arr;
        }
    }
}
