/*
 * Writes an interval's module and process data to a dated .sum file and reads such files back.
 * saveInterval runs the save under the invariant culture. saveIntervalHelper picks an unused file
 * name, writes header, statistics, modules and processes in that order, and can then delete the
 * interval's source .dat files and sstates.sdt. readfile reads the same four sections in the same
 * order. summaryhdr.restore rejects any file whose magic number or version differs from the
 * constants below.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Analyzer
{
    public class Summarize
    {
        /// <summary>
        /// save and restore mirror each other field for field. sid uses BinaryWriter's
        /// length-prefixed string, read back with ReadString, not the padded layout of .dat files.
        /// </summary>
        internal struct summaryhdr
        {
            internal uint magic;
            internal int version;
            internal int nmodules;
            internal int nprocs;
            internal long starttime;
            internal long endtime;
            internal long summtime;
            internal int ncores;
            internal String sid;

            internal void save(BinaryWriter bw)
            {
                bw.Write(magic);
                bw.Write(version);
                bw.Write(nmodules);
                bw.Write(nprocs);
                bw.Write(starttime);
                bw.Write(endtime);
                bw.Write(summtime);
                bw.Write(ncores);
                bw.Write(sid);
            }
            internal void restore(BinaryReader br)
            {
                magic = br.ReadUInt32();
                // Each check throws before any further field is read, so a file in another format
                // is rejected at its first word.
                if (magic != file_magic) throw new Exception("Magic number does not match");
                version = br.ReadInt32();
                if (version != file_version) throw new Exception("File version does not match");
                nmodules = br.ReadInt32();
                nprocs = br.ReadInt32();
                starttime = br.ReadInt64();
                endtime = br.ReadInt64();
                summtime = br.ReadInt64();
                ncores = br.ReadInt32();
                sid = br.ReadString();
            }
        }
        /// <summary>
        /// Both constants are written by save and demanded by restore. Raising file_version makes
        /// existing .sum files unreadable by restore.
        /// </summary>
        const uint file_magic = 0xdeadbeef;
        const int file_version = 1;

        internal summaryhdr hdr;
        internal Interval.statistics_t statistics; // same as stats in an interval, use use restore/save on that structure in the .sum file
        internal SampleModule[] modules;
        internal SampleProcess[] procs;


        internal class mycomparer : IComparer<SampleTime>
        {
            public int Compare(SampleTime d1, SampleTime d2)
            {
                // Comparing d2 to d1 sorts pathnames in descending order.
                return d2.pathname.CompareTo(d1.pathname);
            }
        }


        /// <summary>
        /// Any exception from the helper is caught here. The local culture is restored and the
        /// exception does not reach the caller.
        /// </summary>
        public static void saveInterval(Interval iv, String dirname, bool delete)
        {

            // This method is expected to fail if the user has selected invalid folder paths.

            CultureOps.SwitchToInvariantCulture();

            try
            {
                saveIntervalHelper(iv, dirname, delete);
            }
            catch (Exception)
            {
                CultureOps.SwitchToLocalCulture();
            }

            // After a caught exception, the switch back to the local culture runs a second time
            // here.
            CultureOps.SwitchToLocalCulture();
        }

        public static void saveIntervalHelper(Interval iv, String dirname, bool delete)
        {
            // An interval with no sample intervals writes no file.
            if (iv.SampleIntervals.Length == 0) return;

            // Compute filename for this save from the current date.
            // If no file already exists with this filename, create the file and
            // save stuff.
            // 
            // Save time and version number (int) first in file.
            // 
            // Save number of SampleModule objects (int).
            // Save number of SampleProcess objects (int).
            // Save each SampleModule object.
            // Save each SampleProcess object.

            // Determine filename from the current date
            DateTime dt = DateTime.Now;

            if (dirname == null) return;
            DirectoryInfo dir = new DirectoryInfo(dirname);
            if (!dir.Exists) return;

            String fn = dt.ToString("yyyyMMdd");
            String filename = dirname + @"\" + fn + ".sum";
            // For a date string D, this tries D.sum, then D-1.sum up to D-9.sum, and stops at the
            // first name not yet taken. If all ten exist, the check below throws.
            for (int i = 1; File.Exists(filename) && (i < 10); i++)
            {
                filename = dirname + @"\" + fn + "-" + i.ToString() + ".sum";
            }

            if (File.Exists(filename))
                throw new Exception(@"File " + filename + @"exists, out of sequence numbers");

            FileInfo fi = new FileInfo(filename);
            BinaryWriter bw = new BinaryWriter(fi.Create());

            // Fill header.
            summaryhdr hdr;
            hdr.magic = file_magic;
            hdr.version = file_version;

            List<SampleModule> e = iv.Modules;
            hdr.nmodules = e.Count;

            List<SampleProcess> e2 = iv.Procs;
            hdr.nprocs = e2.Count;
            // The covered span runs from the start of the first sample interval to the end of the
            // last one.
            hdr.starttime = iv.SampleIntervals[0].StartTime.ToFileTime();
            hdr.endtime = iv.SampleIntervals[iv.SampleIntervals.Length - 1].EndTime.ToFileTime();
            hdr.summtime = dt.ToFileTime();
            hdr.ncores = iv.ncores;
            hdr.sid = sysinfo.sid.ToString();


            // Sections are written as header, statistics, modules, processes. readfile reads them
            // in the same order and uses nmodules and nprocs to know how many objects follow.
            hdr.save(bw);
            iv.Statistics.save(bw);

            foreach (SampleModule sm in e)
            {
                sm.save(bw);
            }

            foreach (SampleProcess sp in e2)
            {
                sp.save(bw);
            }


            // The writer is closed before any source files are deleted.
            bw.Close();

            // If the delete flag is on, delete all the .dat files in the directory.

            if (delete)
            {
                // Delete the files in the reverse order...


                SampleTime[] senr = new SampleTime[iv.SampleIntervals.Length];
                iv.SampleIntervals.CopyTo(senr, 0);
                mycomparer reverseComparer = new mycomparer();
                // Sorting by pathname in descending order deletes the files in reverse name order.
                Array.Sort(senr, reverseComparer);

                foreach (SampleTime st in senr)
                {
                    // Entries that came from summary files are kept; only .dat sources are
                    // deleted.
                    if (!st.file_is_summary)
                    {
                        File.Delete(st.pathname);
                    }
                }

                // Delete the samples file, which includes the above filenames...
                String sfile = dirname + @"\sstates.sdt";
                if (File.Exists(sfile)) File.Delete(sfile);
            }
        }

        /// <summary>
        /// Throws if the file is missing. The using block closes the reader even when a restore
        /// throws. The header counts size the module and process arrays.
        /// </summary>
        internal void readfile(String filename)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
                throw new Exception(@"File " + filename + @" does not exist.");
            using (BinaryReader br = new BinaryReader(fi.OpenRead()))
            {
                hdr.restore(br);

                statistics.restore(br);

                modules = new SampleModule[hdr.nmodules];
                for (int i = 0; i < hdr.nmodules; i++)
                {
                    SampleModule sm = new SampleModule();
                    sm.restore(br);
                    modules[i] = sm;
                }

                procs = new SampleProcess[hdr.nprocs];
                for (int i = 0; i < hdr.nprocs; i++)
                {
                    SampleProcess sp = new SampleProcess();
                    sp.restore(br);
                    procs[i] = sp;
                }
            }
        }
    }
}
