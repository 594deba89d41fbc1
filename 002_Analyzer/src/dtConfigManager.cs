/*
 * Prepares an output directory for one run: it makes sure the PrevReports and PeerReports
 * subdirectories exist, picks a base name, and finds three file names (DT….xml, UR….xml,
 * SCP….tdt), none of which exists yet. The base name is DtConfig.FileBaseName, or the current date
 * as yyyyMMdd when that is empty. On a clash a numeric suffix is appended. All the work happens in
 * the constructor, which hands the chosen names back through DtConfig.SetFileNames.
 */
using System;
using System.IO;

namespace Analyzer
{
    class dtConfigManager
    {
        internal dtConfigManager(string dirname, Interval.dtConfigInfo DtConfig)
        {
            // check for and/or create directory structure
            DirectoryInfo di = new DirectoryInfo(dirname + "\\PrevReports");
            if (!di.Exists)
            {
                di.Create();
            }

            di = new DirectoryInfo(dirname + "\\PeerReports");
            if (!di.Exists)
            {
                di.Create();
            }

            // each host writes to three files:  the DTxll.xml, the URxll.xml and the SCPxll.tdt file.
            // sequence number added if need more than one per day.

            DateTime systemClock = DateTime.Now;
            string intnum;

            if (DtConfig.FileBaseName == "")
            {
                intnum = systemClock.ToString("yyyyMMdd");
            }
            else
            {
                intnum = DtConfig.FileBaseName;
            }

            string filename = intnum;
            string DtFileName = "DT" + filename + ".xml";
            string URFileName = "UR" + filename + ".xml";
            string CripplePerf = "SCP" + filename + ".tdt";

            // Suffixes run from 1 to 99. If DT<base>.xml or either sibling exists, the next try is
            // <base>-1, then <base>-2. A triple is rejected if any one of its three files exists,
            // so the three always share one suffix.
            int outofsequence = 1;
            while ((File.Exists(dirname + "\\" + DtFileName) || 
                File.Exists(dirname + "\\" + URFileName) ||
                File.Exists( dirname + "\\" + CripplePerf  )) &&
                (outofsequence < 100))
            {
                filename = intnum + "-" + outofsequence.ToString();
                DtFileName = "DT" + filename + ".xml";
                URFileName = "UR" + filename + ".xml";
                CripplePerf = "SCP" + filename + ".tdt";
                outofsequence++;
            }
            string DtPath = dirname + "\\" + DtFileName;

            // The loop can end either because free names were found or because the counter reached
            // 100, so the existence check repeats here; it is true only when suffix 99 was also
            // taken.
            if (File.Exists(dirname + "\\" + DtFileName) ||
                File.Exists(dirname + "\\" + URFileName) ||
                File.Exists(dirname + "\\" + CripplePerf))
            {
                throw new Exception(("File " + DtPath + "exists, out of sequence numbers"));
            }

            DtConfig.SetFileNames(dirname, filename, DtFileName, URFileName, CripplePerf);
        }
    }
}
