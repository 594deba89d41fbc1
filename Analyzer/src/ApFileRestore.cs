/*
 * Rebuilds access-point ids and their locale grouping from a saved text file with two sections
 * read in a fixed order. ReadFile opens the file and hands the open reader and current line to
 * ParseReptSection twice: once for [AccessPoints] rows, ending at the [Locales] header, and once
 * for [Locales] rows, ending at an [EndOfFile] line or end of file. The constructor sets the
 * static apHash and apRegistry, which the nested section classes share. AP rows register
 * BSSID-to-id pairs in apHash, and locale rows look those ids up again, so the AP section must be
 * parsed first. Any failure is logged and the file is deleted.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Thrown for a missing section header or a row that fails to parse; its message carries the
    /// file name, the section and the offending line.
    /// </summary>
    class ReptReadException : Exception { public ReptReadException(string message) : base(message) { } }
    public class ApFileRestore
    {
        public string Filename;
        /// <summary>
        /// Set only after both sections parse; stays false when the file is missing or any read
        /// fails.
        /// </summary>
        public bool ValidTD5File = false;
        /// <summary>
        /// Static and set by each constructor call; the nested row parsers use it so numbers parse
        /// with '.' as the decimal point whatever the machine's culture.
        /// </summary>
        static System.Globalization.CultureInfo enCultureInfo;

        public ApSection apSection;
        public LocaleSection localeSection;
        ReptSection endOfFileSection;
        public static ApHash apHash;
        public static ApRegistry apRegistry;

        public ApFileRestore(ApHash _apHash, ApRegistry _apRegistry)
        {
            Filename = null;
            ValidTD5File = false;
            apHash = _apHash;
            apRegistry = _apRegistry;
            apSection = new ApSection();
            localeSection = new LocaleSection();
            endOfFileSection = new ReptSection();
            // Only its name matters: it is the stop marker for the [Locales] section, since the
            // base ReptSection.Name returns this field.
            endOfFileSection.name = "[EndOfFile]";

            enCultureInfo = new System.Globalization.CultureInfo("en-US");
        }

        public void ReadFile(Interval.dtConfigInfo DtConfig)
        {
            string ApFilename = DtConfig.DirName + "\\" + DtConfig.ApFileName;
            StreamReader sr = null;
            try
            {
                if (!File.Exists(ApFilename))
                {   // don't think a missing file is worth a message
                    return;
                }

                sr = new StreamReader(ApFilename);
                string linestr = null;
                string separator = ",";
                char[] delimiter = separator.ToCharArray();
                string[] splitter = null;

                // The first line is primed here; each ParseReptSection call leaves linestr on the
                // line that stopped it, and the next call checks that line as its header.
                linestr = sr.ReadLine();

                // Order matters: locale rows resolve ids through apHash, which only the AP section
                // fills.
                ParseReptSection(apSection, localeSection, ApFilename, sr, ref linestr, delimiter, ref splitter);
                ParseReptSection(localeSection, endOfFileSection, ApFilename, sr, ref linestr, delimiter, ref splitter);
                ValidTD5File = true;
                sr.Close();
            }
            catch (Exception ex)
            {
                if (sr != null)
                    sr.Close();
                // Every exception, including a ReptReadException from a corrupt section, ends up
                // here; the reader is closed first so the file is not held open when it is
                // deleted.
                globalData.addmsg("ApFileRestore Failed: <" + ApFilename + ">. Message: " + ex.Message);
                DirectoryInfo dir = new DirectoryInfo(DtConfig.DirName);
                // ApFileName is used as a search pattern, so wildcards in it would delete every
                // matching file; normally this removes just the file that was read.
                FileInfo[] fileInfo = dir.GetFiles(DtConfig.ApFileName);
                foreach (FileInfo currFile in fileInfo)
                {
                    currFile.Delete();
                }
            }
        }

        /// <summary>
        /// Consumes one section: skips blank lines, requires a line starting with this section's
        /// name, then hands each comma-split row to the section's ReportParser until end of file, a
        /// blank line, or a line starting with NextReptSection's name. linestr and splitter are ref
        /// so the caller sees the line where parsing stopped.
        /// </summary>
        public void ParseReptSection(ReptSection ReptSection, ReptSection NextReptSection,
            string filename, StreamReader sw, ref string linestr, char[] delimiter, ref string[] splitter)
        {
            // If the file has already ended, linestr is null here and StartsWith throws, which
            // ReadFile's catch reports.
            while (linestr == "") { linestr = sw.ReadLine(); }
            if (!linestr.StartsWith(ReptSection.Name()))
            {
                throw new ReptReadException("ApFileRestore Failed: <" + filename + ">. Corrupted File at " + ReptSection.Name() + ". Linestr:<" + linestr + ">");
            }
            linestr = sw.ReadLine();

            while (linestr != null && linestr != "" && !linestr.StartsWith(NextReptSection.Name()))
            {
                try
                {
                    splitter = linestr.Split(delimiter);
                    ReptSection.ReportParser(splitter);
                }
                catch (Exception ex)
                {
                    // Wrapping adds the file, section and raw line to the inner parse error, e.g.
                    // a row with a single field fails on fields[1].
                    throw new ReptReadException("ApFileRestore Failed: <" + filename + ">. Corrupted File at " + ReptSection.Name() + ". Linestr:<" + linestr + ">. Message: <" + ex.Message + ">.");
                }
                // Blank lines between rows are skipped here, so the outer loop normally ends at
                // end of file or at the next header.
                do
                {
                    linestr = sw.ReadLine();
                } while (linestr != null && linestr == "" && !linestr.StartsWith(NextReptSection.Name()));
            }
        }
        /// <summary>
        /// Base for a named section; Name is virtual because the derived sections declare their own
        /// name field, which hides this one.
        /// </summary>
        public class ReptSection
        {
            public string name;

            public virtual string Name()
            {
                return name;
            }
            public virtual void ReportParser(string[] splitter)
            {
            }
        }

        public class ReptRow
        {
            public virtual void ReportParser(string[] splitter)
            {
            }

            /// <summary>
            /// Parses the fields from nrBase on as bin/amount pairs. Example: 7 fields with nrBase
            /// 3 leave 4, so n = 2, bin = fields[3] and fields[5], amt = fields[4] and fields[6]; 6
            /// fields would leave 3 and throw.
            /// </summary>
            public virtual void HistoParseSparse(string[] fields, int nrBase, out string[] bin, out double[] amt)
            {
                int remainder;
                int n = Math.DivRem((fields.Length - nrBase), 2, out remainder);
                if (remainder != 0)
                    throw new ReptReadException("WifiStateRept Failed: Parsing -- odd number of fields for sparse histogram.");

                bin = new string[n];
                amt = new double[n];

                for (int i = 0; i < n; i++)
                {
                    bin[i] = fields[nrBase + 2 * i];
                    amt[i] = double.Parse(fields[nrBase + 2 * i + 1], enCultureInfo);
                }
            }

            /// <summary>
            /// Reads n consecutive amounts starting at fields[nrBase]; too few fields throws
            /// IndexOutOfRangeException.
            /// </summary>
            public virtual void HistoParse(string[] fields, int nrBase, int n, out double[] amt)
            {
                amt = new double[n];

                for (int i = 0; i < n; i++)
                {
                    amt[i] = double.Parse(fields[nrBase + i], enCultureInfo);
                }
            }
        }
        public class ApSection : ReptSection
        {
            public List<ApRept> Rows = new List<ApRept>();
            public string name = "[AccessPoints]";

            public override string Name()
            {
                return name;
            }
            /// <summary>
            /// Column 0 is the BSSID and column 1 the AP id; extra columns are ignored. Each row
            /// goes straight into the shared apHash, not into Rows.
            /// </summary>
            public override void ReportParser(string[] splitter)
            {
                ApRept summaryRow = new ApRept();
                summaryRow.ReptParse(splitter);
                apHash.RestoreApHash(summaryRow._Bssid, summaryRow._ApId);
            }
        }

        public class ApRept : ReptRow
        {
            internal string _Bssid;
            internal string _ApId;
            public ApRept ReptParse(string[] fields)
            {
                _Bssid = fields[0];
                _ApId = fields[1];
                return this;
            }
        }

        public class LocaleSection : ReptSection
        {
            public List<LocaleRept> Rows = new List<LocaleRept>();
            public string name = "[Locales]";

            public override string Name()
            {
                return name;
            }
            /// <summary>
            /// Links the APs named on one row. Each id is mapped back to a BSSID, ids that map to
            /// an empty string are skipped, and each RestoreAp call receives the result of the
            /// previous one. Example: row "Locale3,7,9" calls RestoreAp for id 7 with prevAp null,
            /// then for id 9 with what the first call returned.
            /// </summary>
            public override void ReportParser(string[] splitter)
            {
                LocaleRept summaryRow = new LocaleRept();
                Rows.Add(summaryRow.ReptParse(splitter));
                string locale = summaryRow._Locale;
                string curbssid;
                ApData prevAp = null;
                foreach (string curApId in summaryRow._ApIds)
                {
                    curbssid = apHash.GetBssid(curApId);
                    if (curbssid != "")
                        prevAp = apRegistry.RestoreAp(curbssid, prevAp, summaryRow._Locale);
                }
            }
        }

        public class LocaleRept : ReptRow
        {
            internal string _Locale;
            internal List<string> _ApIds = new List<string>();
            /// <summary>
            /// Column 0 is the locale name and every later column an AP id; a row holding only a
            /// name gives an empty id list.
            /// </summary>
            public LocaleRept ReptParse(string[] fields)
            {
                _Locale = fields[0];
                for (int i = 1; i < fields.Length; i++)
                    _ApIds.Add(fields[i]);

                return this;
            }
        }
    }
}
