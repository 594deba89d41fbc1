/*
 * Collects per-day foreground application statistics from every log file matching
 * DtConfig.FindFgndFiles in the user-logs folder. For each file, lines are skipped up to the
 * [FgndExeWinSize] header, and its rows feed FgndWindow until the [FgndExeTime] header. The rows
 * after that feed FgndTime until a blank line, end of file, or a row with no leading date. Rows
 * from all files accumulate into the same reader-owned objects, keyed by date and then lowercase
 * exe name, with duplicates merged. A parse failure is logged and what was read so far is kept; a
 * failure outside parsing is logged and rethrown, stopping the remaining files.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Collections.Generic;
using System.Management;

namespace Analyzer
{
    public class FgndTimeTdtReader
    {
        public string Filename;
        /// <summary>
        /// Set after any file is processed, even one whose parse failed and was only logged.
        /// </summary>
        public bool ValidTD5File = false;
        /// <summary>
        /// Static and set by the constructor; the nested row classes parse dates and numbers with
        /// it, so input must use en-US formats.
        /// </summary>
        static System.Globalization.CultureInfo enCultureInfo;
        public Guid BattReptID;

        public FgndWindow fgndWindow;
        public FgndTime fgndTime;
        public FgndProcessAttach fgndProcessAttach;
        public FgndExeTimeToD fgndExeTimeToD;

        public FgndTimeTdtReader()
        {
            ValidTD5File = false;
            fgndWindow = new FgndWindow();
            fgndTime = new FgndTime();
            fgndProcessAttach = new FgndProcessAttach();
            fgndExeTimeToD = new FgndExeTimeToD();

            enCultureInfo = new System.Globalization.CultureInfo("en-US");
        }

        public FgndReports ReadFile(Interval.dtConfigInfo DtConfig)
        {
            // When the folder is missing, this is returned with all four section fields still
            // null.
            FgndReports fgndFileContent = new FgndReports();
            string FgndFilename = "Unknown";    // used in error return
            DirectoryInfo di = new DirectoryInfo(DtConfig.DirName + DtScpWifiConfigSetup.USERLOGS_DIR);
            if (!di.Exists)
                return fgndFileContent;

            // Each matching file adds to the same section objects, so a date/exe pair that appears
            // in two files is merged.
            foreach (FileInfo fi in di.GetFiles(DtConfig.FindFgndFiles))
            {
                FgndFilename = fi.FullName;
                try
                {
                    if (FgndFilename == "Unknown")
                    {
                        globalData.addmsg("FgndReadFile Failed, fgnd file not found: <" + FgndFilename + ">");
                        return fgndFileContent;
                    }

                    StreamReader sr = new StreamReader(FgndFilename);
                    string linestr = null;
                    string separator = ",";
                    char[] delimiter = separator.ToCharArray();
                    string[] splitter = null;

                    try
                    {
                        // Skips any preamble. If the file ends before the header, ReadLine returns
                        // null and StartsWith throws, which the inner catch logs.
                        do
                        {
                            linestr = sr.ReadLine();
                        } while (!linestr.StartsWith(fgndWindow.name));
                        if (!linestr.StartsWith(fgndWindow.name))
                        {
                            sr.Close();
                            throw new ReptReadException("FgndReadFile Failed: <" + FgndFilename + ">. Corrupted File at " + fgndWindow.name + ". Linestr:<" + linestr + ">");
                        }
                        linestr = sr.ReadLine();
                        // Window rows end at end of file, a blank line, or the [FgndExeTime]
                        // header.
                        while (linestr != null && linestr != "" && !linestr.StartsWith(fgndTime.name))
                        {
                            try
                            {
                                splitter = linestr.Split(delimiter);
                                fgndWindow.ReportParser(splitter);
                            }
                            catch (Exception ex)
                            {
                                sr.Close();
                                throw new ReptReadException("FgndReadFile Failed: <" + FgndFilename + ">. Corrupted File at " + fgndWindow.name + ". Linestr:<" + linestr + ">. Message: <" + ex.Message + ">.");
                            }
                            linestr = sr.ReadLine();
                        }
                        // Stopping on a blank line instead of the header is treated as corruption;
                        // reaching end of file is not, and the time section is then simply empty.
                        if (linestr != null && !linestr.StartsWith(fgndTime.name))
                        {
                            sr.Close();
                            throw new ReptReadException("BattFgndReadFile Failed: <" + FgndFilename + ">. Corrupted File at " + fgndTime.name + ". Linestr:<" + linestr + ">");
                        }
                        linestr = sr.ReadLine();
                        while (linestr != null && linestr != "")
                        {
                            try
                            {
                                splitter = linestr.Split(delimiter);
                                // A row whose first field is not an MM/dd/yyyy date, such as the
                                // header of a later section, ends the time section without error.
                                if (!fgndTime.ReportParser(splitter))
                                {
                                    break;
                                }
                            }
                            catch (Exception exception)
                            {
                                sr.Close();
                                throw new ReptReadException("FgndReadFile Failed: <" + FgndFilename + ">. Corrupted File at " + fgndTime.name + ". Linestr:<" + linestr + ">. Message: <" + exception.Message + ">.");
                            }

                            linestr = sr.ReadLine();
                        }
                    }
                    catch (Exception ex)
                    {
                        sr.Close();
                        globalData.addmsg("FgndReadFile Failed: <" + FgndFilename + ">. Message: " + ex.Message);
                    }

                    // These are the same objects for every file, so assigning them again just
                    // points the result at the growing totals.
                    fgndFileContent.windows = fgndWindow;
                    fgndFileContent.times = fgndTime;
                    fgndFileContent.processattach = fgndProcessAttach;
                    fgndFileContent.timeToD = fgndExeTimeToD;

                    ValidTD5File = true;
                    // Closing again after the inner catch has already closed the reader has no
                    // further effect.
                    sr.Close();
                }
                catch (Exception ex)
                {
                    globalData.addmsg("FgndReadFile Failed: <" + FgndFilename + ">. Message: " + ex.Message);
                    throw new ReptReadException("FgndReadFile Failed: <" + FgndFilename + ">. Message: " + ex.Message);
                }
            }
            return fgndFileContent;
        }

        public class FgndWindowReptRow
        {
            /// <summary>
            /// Columns are the date, the exe name (lowercased so case variants merge), the sample
            /// count, the average desktop fraction, and then nrHistEntries histogram counts
            /// starting at column 4. A row with fewer than eight columns throws
            /// IndexOutOfRangeException, which the caller wraps.
            /// </summary>
            public void ReptParse(string[] fields)
            {
                _Date = DateTime.ParseExact(fields[0], "MM/dd/yyyy", enCultureInfo);
                _ExeNamelc = fields[1].ToLowerInvariant();
                _nrSamples = double.Parse(fields[2], enCultureInfo);
                _AveFracDesktop = double.Parse(fields[3], enCultureInfo);
                HistoParse(fields, _nrHistoField, nrHistEntries, out _Samples);
            }
            public virtual void HistoParse(string[] fields, int nrBase, int n, out double[] amt)
            {
                amt = new double[n];

                for (int i = 0; i < n; i++)
                {
                    amt[i] = double.Parse(fields[nrBase + i], enCultureInfo);
                }
            }
            internal double[] _BinLim = { 0.0, 25.0, 50.0, 75.0, 100.0 };
            internal int nrHistEntries = 4;
            /// <summary>
            /// Index of the first histogram column, right after the four fixed columns.
            /// </summary>
            internal const int _nrHistoField = 4;
            internal DateTime _Date;
            internal string _ExeNamelc;
            internal double _nrSamples;
            internal double _AveFracDesktop;
            internal double[] _Samples;

        }

        public class FgndWindow
        {
            public SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>> date_exe_sizeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>();
            public string name = "[FgndExeWinSize]";

            /// <summary>
            /// Keys the row by date and then exe; a repeat of the same pair is folded into the
            /// first row stored, which is changed in place.
            /// </summary>
            public void ReportParser(string[] splitter)
            {
                FgndWindowReptRow summaryRow = new FgndWindowReptRow();
                summaryRow.ReptParse(splitter);
                if (!date_exe_sizeDict.ContainsKey(summaryRow._Date))
                    date_exe_sizeDict.Add(summaryRow._Date, new SortedDictionary<string, FgndWindowReptRow>());

                if (!date_exe_sizeDict[summaryRow._Date].ContainsKey(summaryRow._ExeNamelc))
                    date_exe_sizeDict[summaryRow._Date].Add(summaryRow._ExeNamelc, summaryRow);
                else
                {
                    FgndWindowReptRow existingRow = date_exe_sizeDict[summaryRow._Date][summaryRow._ExeNamelc];
                    // Sample-weighted mean, computed before the count grows. Example: 10 samples
                    // at 0.2 merged with 30 at 0.6 give (2 + 18) / 40 = 0.5 and 40 samples; two
                    // rows with zero samples give NaN.
                    existingRow._AveFracDesktop = (existingRow._nrSamples * existingRow._AveFracDesktop + summaryRow._nrSamples * summaryRow._AveFracDesktop) / (existingRow._nrSamples + summaryRow._nrSamples);
                    existingRow._nrSamples += summaryRow._nrSamples;
                    // Histogram counts add element by element; every row reads nrHistEntries of
                    // them, so both arrays have the same length.
                    for (int histIndex = 0; histIndex < summaryRow._Samples.Length; histIndex++)
                        existingRow._Samples[histIndex] += summaryRow._Samples[histIndex];
                }
            }
        }

        public class FgndTimeReptRow
        {
            public DateTime _Date;
            public string _ExeNamelc;
            public double _TotSec;

            /// <summary>
            /// Returns false and leaves the other fields unset when the first column is not an
            /// MM/dd/yyyy date; a bad seconds value after a valid date throws instead.
            /// </summary>
            public bool ReptParse(string[] fields)
            {
                bool isValidData = false;
                if (DateTime.TryParseExact(fields[0], "MM/dd/yyyy", enCultureInfo, System.Globalization.DateTimeStyles.None, out _Date))
                {
                    _ExeNamelc = fields[1].ToLowerInvariant();
                    _TotSec = double.Parse(fields[2], enCultureInfo);
                    isValidData = true;
                }
                return isValidData;
            }
        }

        public class FgndTime
        {
            public bool ReportParser(string[] splitter)
            {
                bool isValidParse = false;
                FgndTimeReptRow summaryRow = new FgndTimeReptRow();
                isValidParse = summaryRow.ReptParse(splitter);
                if (isValidParse)
                {
                    if (!date_exe_timeDict.ContainsKey(summaryRow._Date))
                        date_exe_timeDict.Add(summaryRow._Date, new SortedDictionary<string, FgndTimeReptRow>());

                    if (!date_exe_timeDict[summaryRow._Date].ContainsKey(summaryRow._ExeNamelc))
                        date_exe_timeDict[summaryRow._Date].Add(summaryRow._ExeNamelc, summaryRow);
                    else
                    {
                        FgndTimeReptRow existingRow = date_exe_timeDict[summaryRow._Date][summaryRow._ExeNamelc];
                        // Seconds for a repeated date/exe pair add up, e.g. 120 and 30 give 150.
                        existingRow._TotSec += summaryRow._TotSec;
                    }

                    // From globalData.Version 6, rows are also indexed by exe name alone, dropping
                    // everything from the first colon, e.g. "app.exe:x" becomes "app.exe". Only
                    // the first row per name is kept. It is the same object held in
                    // date_exe_timeDict, so later same-date merges into it also show here.
                    if (globalData.Version >= 6)
                    {
                        string exeName = summaryRow._ExeNamelc.ToLowerInvariant().Split(':')[0];
                        if (!exe_Dict.ContainsKey(exeName))
                            exe_Dict.Add(exeName, summaryRow);
                    }
                }
                return isValidParse;
            }

            public SortedDictionary<DateTime, SortedDictionary<string, FgndTimeReptRow>> date_exe_timeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndTimeReptRow>>();
            public SortedDictionary<string, FgndTimeReptRow> exe_Dict = new SortedDictionary<string, FgndTimeReptRow>();
            public string name = "[FgndExeTime]";
        }
        public class FgndProcessAttach
        {
            public SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>> date_exe_sizeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>();
            public string name = "[FgndProcessAttach]";

            public void ReportParser(string[] splitter)
            {
            }
        }
        public class FgndExeTimeToD
        {
            public SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>> date_exe_sizeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>();
            public string name = "[FgndExeTimeToD]";

            public void ReportParser(string[] splitter)
            {
            }
        }

        /// <summary>
        /// Bundle returned by ReadFile; each field refers to the reader's own section object, so a
        /// later ReadFile on the same reader keeps adding to the same totals.
        /// </summary>
        public class FgndReports
        {
            public FgndTime times;
            public FgndWindow windows;
            public FgndProcessAttach processattach;
            public FgndExeTimeToD timeToD;
        }
    }
}
