/*
 * Writes and reads .sum files, which hold one aggregated interval. saveInterval runs
 * saveIntervalHelper under the invariant culture. The helper picks a free file name per day and
 * writes the header, the statistics, the modules and the processes in that order, which readfile
 * reads back in the same order. It can optionally delete the raw sample files, the state file and
 * the "fgnd" user logs that the summary replaces. smgr.samplefiles uses summaryhdr.restore to list
 * .sum files with their start and end times.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Analyzer
{
    public class Summarize
    {
        /// <summary>
        /// restore rejects any file whose first 32 bits differ from this value, or whose version is
        /// not exactly file_version.
        /// </summary>
        private const uint file_magic = 0xdeadbeef;
        private const int file_version = 1;

        internal summaryhdr hdr;
        internal Interval.statistics_t statistics;
        internal SampleModule[] modules;
        internal SampleProcess[] procs;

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
            internal string sid;

            /// <summary>
            /// The field order must match restore. sid is written with BinaryWriter's
            /// length-prefixed string format, which ReadString reads back.
            /// </summary>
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

            /// <summary>
            /// Throws before reading further when the magic number or the version does not match,
            /// which callers use to reject a file.
            /// </summary>
            internal void restore(BinaryReader br)
            {
                magic = br.ReadUInt32();
                if (magic != file_magic)
                    throw new Exception("Magic number does not match");
                version = br.ReadInt32();
                if (version != file_version)
                    throw new Exception("File version does not match");
                nmodules = br.ReadInt32();
                nprocs = br.ReadInt32();
                starttime = br.ReadInt64();
                endtime = br.ReadInt64();
                summtime = br.ReadInt64();
                ncores = br.ReadInt32();
                sid = br.ReadString();
            }
        }

        // sorts sample intervals by path name, newest first
        internal class mycomparer : IComparer<SampleTime>
        {
            /// <summary>
            /// Compares d2 with d1, so path names sort in descending ordinal-culture order.
            /// </summary>
            public int Compare(SampleTime d1, SampleTime d2)
            {
                return d2.pathname.CompareTo(d1.pathname);
            }
        }

        /// <summary>
        /// Any exception is caught and reported as a warning, so a failed save does not reach the
        /// caller. The local culture is switched back in the catch as well as afterwards.
        /// </summary>
        public static void saveInterval(Interval iv, string dirname, bool delete)
        {
            CultureOps.SwitchToInvariantCulture();
            try
            {
                saveIntervalHelper(iv, dirname, delete);
            }
            catch (Exception e)
            {
                CultureOps.SwitchToLocalCulture();
                globalData.addmsg("Warning: Exception in Summarize.saveInterval " + e.ToString());
            }
            CultureOps.SwitchToLocalCulture();
        }

        public static void saveIntervalHelper(Interval iv, string dirname, bool delete)
        {
            // Returns without writing when there are no intervals, when the directory is null, or
            // when the directory does not exist.
            if (iv.SampleIntervals.Length == 0)
                return;

            DateTime now = DateTime.Now;
            if (dirname == null)
                return;

            DirectoryInfo dir = new DirectoryInfo(dirname);
            if (!dir.Exists)
                return;

            // file name is the date, with a sequence number if that already exists
            string datestr = now.ToString("yyyyMMdd");
            string path = dirname + "\\" + datestr + ".sum";
            int seq = 1;
            // Tries datestr.sum, then datestr-1.sum through datestr-9.sum, which makes ten names
            // in all. If the last of them also exists, the throw below stops the save.
            while (File.Exists(path) && seq < 10)
            {
                path = dirname + "\\" + datestr + "-" + seq.ToString() + ".sum";
                seq++;
            }
            if (File.Exists(path))
                throw new Exception("File " + path + "exists, out of sequence numbers");

            FileInfo fi = new FileInfo(path);
            BinaryWriter bw = new BinaryWriter(fi.Create());

            summaryhdr sh;
            sh.magic = file_magic;
            sh.version = file_version;
            List<SampleModule> mods = iv.Modules;
            sh.nmodules = mods.Count;
            List<SampleProcess> prcs = iv.Procs;
            sh.nprocs = prcs.Count;
            // Takes the start from the first interval and the end from the last one in
            // SampleIntervals as given.
            sh.starttime = iv.SampleIntervals[0].StartTime.ToFileTime();
            sh.endtime = iv.SampleIntervals[iv.SampleIntervals.Length - 1].EndTime.ToFileTime();
            sh.summtime = now.ToFileTime();
            sh.ncores = iv.ncores;
            sh.sid = sysinfo.sid.ToString();
            // The header, the statistics, the modules and the processes must stay in this order,
            // because readfile reads them back the same way.
            sh.save(bw);

            iv.Statistics.save(bw);
            foreach (SampleModule sm in mods)
                sm.save(bw);
            foreach (SampleProcess sp in prcs)
                sp.save(bw);
            bw.Close();

            if (delete)
            {
                SampleTime[] times = new SampleTime[iv.SampleIntervals.Length];
                iv.SampleIntervals.CopyTo(times, 0);
                mycomparer mc = new mycomparer();
                // Sorts a copy of the intervals, so the order of iv.SampleIntervals is left as is.
                // Only files that are not summaries are deleted.
                Array.Sort<SampleTime>(times, mc);
                foreach (SampleTime st in times)
                {
                    if (!st.file_is_summary)
                        File.Delete(st.pathname);
                }

                // Deleting the state file and the fgnd logs happens only when delete is true,
                // after the summary has been written and closed.
                string statefile = dirname + "\\sstates.sdt";
                if (File.Exists(statefile))
                    File.Delete(statefile);

                string logdir = dirname + "\\userlogs";
                try
                {
                    if (Directory.Exists(logdir))
                    {
                        string[] logfiles = Directory.GetFiles(logdir, "fgnd*.*");
                        foreach (string logfile in logfiles)
                        {
                            try
                            {
                                // Each log file is deleted on its own, and a failure is reported
                                // before the loop goes on to the next one.
                                string name = logfile.Substring(logdir.Length + 1);
                                File.Delete(Path.Combine(logdir, name));
                            }
                            catch (Exception e)
                            {
                                globalData.addmsg("Warning: Failed on delte file " + logfile.ToString() + " in saveIntervalHelper with msg " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    globalData.addmsg("Warning: Failed on delete fgnd files in saveIntervalHelper with msg " + e.Message);
                }
            }
        }

        /// <summary>
        /// Throws if the file is missing. The using block closes the reader even when a read
        /// throws.
        /// </summary>
        internal void readfile(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
                throw new Exception("File " + filename + " does not exist.");

            using (BinaryReader br = new BinaryReader(fi.OpenRead()))
            {
                // Throws on a wrong magic number or version before any array is allocated. The
                // module and process counts come from this header.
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
