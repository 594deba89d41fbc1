/*
 * Builds one XML user report from decision-tree report files in a configured folder and returns
 * how many report values fell back to defaults. WriteDtreeUserRept reads the chosen current DT
 * report. It then thins and loads earlier DT reports from PrevReports, loads the newest peer
 * report from PeerReports, and separates the system tree from the process trees. Five rule methods
 * each append one balanced section to the shared ReptXmlWriter and return a score on their own
 * range plus a count of defaulted values; fixed-score default variants stand in when inputs are
 * missing. The scores are averaged into a footnote total, the writer is closed, and the file may
 * be copied to an upload folder. The writer is opened in the constructor and closed at the end of
 * WriteDtreeUserRept, so one instance writes one report.
 */
using System.Xml;
using System.IO;
using System;
using System.Collections.Generic;   // for List
using static Analyzer.Interval;

namespace Analyzer
{
    public class DtreeUserReptWriter
    {
        /// <summary>
        /// Shared by every Write and rule method, which all append at the writer's current
        /// position; each section must close every element it opens so the next section lands
        /// directly inside the root element.
        /// </summary>
        public XmlWriter ReptXmlWriter;
        /// <summary>
        /// Standard .NET general format with three significant digits: 0.123456 is written as
        /// 0.123, 352 as 352 and 1234 as 1.23E+03.
        /// </summary>
        internal string WriteNumFormat = "g3";

        /// <summary>
        /// Creates or overwrites the report file DirName\UserReptFileName at once, with four-space
        /// indenting. The writer stays open until WriteDtreeUserRept closes it, so a new instance
        /// is needed for each report.
        /// </summary>
        public DtreeUserReptWriter(dtConfigInfo DtConfig)
        {
            string UrFileName = DtConfig.DirName + "\\" + DtConfig.UserReptFileName;

            XmlWriterSettings XmlWs = new XmlWriterSettings();
            XmlWs.Indent = true;
            XmlWs.IndentChars = "    ";
            ReptXmlWriter = XmlWriter.Create(UrFileName, XmlWs);
        }

        /// <summary>
        /// Reads the input reports, runs the five rules in a fixed order, writes the footnotes and
        /// returns the total number of values written as defaults because they were NaN. The two
        /// timestamps bound the window used to pick the current DT report. DtConfig can be changed
        /// here: its upload and peer-report flags go from Grant back to Request when the matching
        /// input is missing.
        /// </summary>
        public int WriteDtreeUserRept(dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime TimestampBeforeBuildDtree, DateTime TimestampAfterBuildDtree)
        {
            ntUserRept UrNaNs = new ntUserRept();
            UrNaNs.DtFiles = new ntDtFiles();
            UrNaNs.NaNs = new ntNaNs();
            string DirName = DtConfig.DirName;

            // Same path the constructor opened; it is needed again for the copy to the upload
            // folder after the writer is closed.
            string UrFileName = DtConfig.DirName + "\\" + DtConfig.UserReptFileName;

            // Read recent DT report file
            List<dtDtree> RDtrees = new List<dtDtree>();
            bool NeedDtreeTime = true;
            // With NeedDtreeTime set, a DT file whose last-write time lies between the two
            // timestamps is preferred, that is, one written during the tree build that just ran.
            ReadRecentDtReport(DirName, "DT", RDtrees, NeedDtreeTime, TimestampBeforeBuildDtree, TimestampAfterBuildDtree);
            UrNaNs.DtFiles.Curr = RDtrees.Count;
            if (DtConfig.SaveDatForUpload == dtConfigInfo.SaveDatForUploadFlag.Grant)
            {
                // A granted upload needs a current report; when none was read, the flag drops back
                // to Request.
                if (RDtrees.Count == 0) DtConfig.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
            }

            // Gather other dtrees 
            List<dtDtree> PrevRSysDtrees = new List<dtDtree>();
            List<List<dtDtree>> PrevRPrcDtrees = new List<List<dtDtree>>();
            // At most ten earlier reports are kept and their files' system trees are appended to
            // PrevRSysDtrees newest first; report files that are not kept are deleted from
            // PrevReports.
            UrNaNs.DtFiles.PrevRept = GatherPreviousDtReports(DirName + "\\PrevReports", PrevRSysDtrees, PrevRPrcDtrees);

            // Read Peer Report file
            List<dtDtree> Peers = new List<dtDtree>();
            NeedDtreeTime = false;
            // Peer reports are chosen by newest last-write time only, without the build window.
            ReadRecentDtReport(DirName + "\\PeerReports", "PR", Peers, NeedDtreeTime, TimestampBeforeBuildDtree, TimestampAfterBuildDtree);
            UrNaNs.DtFiles.PeerRept = Peers.Count; // used later
            if (DtConfig.RequestPeerRept == dtConfigInfo.RequestPeerReptFlag.Grant)
            {
                // A granted peer request needs at least one peer tree; with none, the flag drops
                // back to Request.
                if (Peers.Count == 0) DtConfig.RequestPeerRept = dtConfigInfo.RequestPeerReptFlag.Request;
            }

            // Unpack dtrees, system into RSyst, procs into RProcs
            dtDtree RSyst = null; // system dtree
            List<dtDtree> RProcs = new List<dtDtree>(); // non-system dtrees
            if (UrNaNs.DtFiles.Curr > 0)
            {
                int i;
                // The system tree is the first tree with DtProcIdx -1, a nonzero element count and
                // not both bounds zero; the break after the three tests ends the search at it,
                // leaving i equal to RDtrees.Count when none qualifies.
                for (i = 0; i < RDtrees.Count; i++)
                {
                    if (RDtrees[i].DtProcIdx != -1) // not the system
                    {
                        continue;
                    }
                    else if (RDtrees[i].DtreeRoot.NumberOfElements == 0) // not the system
                    {
                        continue;
                    }
                    if (RDtrees[i].DtreeRoot.UpperBound == 0D && RDtrees[i].DtreeRoot.LowerBound == 0D) // not the system
                    {
                        continue;
                    } break;
                }
                if (i < RDtrees.Count) //  found it
                {
                    RSyst = RDtrees[i];
                    // RProcs becomes the same list object as RDtrees, so RemoveAt also removes the
                    // system tree from RDtrees and every remaining tree counts as a process tree.
                    RProcs = RDtrees;
                    RProcs.RemoveAt(i);
                    UrNaNs.DtFiles.CurrSyst = RSyst.DtreeRoot.NumberOfElements;
                    UrNaNs.DtFiles.CurrProc = RProcs.Count;
                }
                else // did not find the system
                {
                    UrNaNs.DtFiles.CurrSyst = 0;
                    RProcs = RDtrees;
                    UrNaNs.DtFiles.CurrProc = RProcs.Count;
                }
            }
            else // empty Dtree file, no system or process trees
            {
                UrNaNs.DtFiles.CurrSyst = 0;
                UrNaNs.DtFiles.CurrProc = 0;
            }

            // Xml Header
            ReptXmlWriter.WriteStartElement("userreport", "dt");
            ReptXmlWriter.WriteStartElement("reportInfo");
            // The backslash escapes make / and : literal, so dates are written as month/day/year
            // hour:minute:second whatever the current culture's date and time separators are.
            ReptXmlWriter.WriteAttributeString("reptDate", DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            ReptXmlWriter.WriteAttributeString("serialNum", MySysInfo.SerialNum);
            ReptXmlWriter.WriteAttributeString("stag", MySysInfo.Stag);
            if (UrNaNs.DtFiles.CurrSyst > 0) // copy date from the system RSyst
            {
                // A nonzero CurrSyst means a system tree was found, so its interval is used;
                // otherwise both ends are the current time.
                ReptXmlWriter.WriteAttributeString("intervalStart", RSyst.DtIntervalStart.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                ReptXmlWriter.WriteAttributeString("intervalEnd", RSyst.DtIntervalEnd.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            }
            else // use current date
            {
                ReptXmlWriter.WriteAttributeString("intervalStart", DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                ReptXmlWriter.WriteAttributeString("intervalEnd", DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            }
            ReptXmlWriter.WriteAttributeString("dirname", DirName);
            ReptXmlWriter.WriteAttributeString("versionDate", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            ReptXmlWriter.WriteEndElement();

            // Make Footnotes
            ntScores UrRatios = new ntScores();
            // The real rules run only with a current report, a found system tree and at least one
            // process tree; otherwise all five rules write their default sections with fixed
            // scores.
            if (UrNaNs.DtFiles.Curr > 0 && UrNaNs.DtFiles.CurrSyst > 0 && UrNaNs.DtFiles.CurrProc > 0)
            {
                // The voxel starts from the system tree's element count and is widened by MaxBound
                // over its histograms, so the cube built from it covers the whole system tree.
                dtHistoCube.dtvox MaxVoxel = new dtHistoCube.dtvox((double)RSyst.DtreeRoot.NumberOfElements); // build voxel
                MaxVoxel.MaxBound(RSyst.DtreeRoot.Histograms); // max bounding voxel
                dtHistoCube CSyst = new dtHistoCube(RSyst, MaxVoxel); // cube compressed from maxbound voxel
                // Section order in the XML follows these calls: Balance, Bottlenecks, UsageTrend,
                // then SystemSoftwareLoad and ApplicationUsage.
                UrNaNs.NaNs.Bal = BalanceRule(CSyst, out UrRatios.Bal);
                UrNaNs.NaNs.Bneck = BottleneckRule(CSyst, out UrRatios.Bneck);
                UrNaNs.NaNs.UsageTrend = UsageTrendRule(RSyst, PrevRSysDtrees, out UrRatios.UsageTrend);
                // Both peer-based rules match process names against peer trees, so they need at
                // least one; without peers their default sections are written instead.
                if (UrNaNs.DtFiles.PeerRept > 0) // some peer file dtrees
                {
                    UrNaNs.NaNs.SystemSoftwareLoad = SystemSoftwareLoad(RProcs, PrevRPrcDtrees, Peers, out UrRatios.SystemSoftwareLoad);
                    UrNaNs.NaNs.TopApp = TopAppRule(CSyst, RProcs, Peers, out UrRatios.TopApp);
                }
                else // no peers, use defaults
                {
                    UrNaNs.NaNs.SystemSoftwareLoad = SystemSoftwareLoadDefault(out UrRatios.SystemSoftwareLoad);
                    UrNaNs.NaNs.TopApp = TopAppRuleDefault(out UrRatios.TopApp);
                }
            }
            else // No valid RSyst file, should not happen
            {
                UrNaNs.NaNs.Bal = BalanceRuleDefault(out UrRatios.Bal);
                UrNaNs.NaNs.Bneck = BottleneckRuleDefault(out UrRatios.Bneck);
                UrNaNs.NaNs.UsageTrend = UsageTrendDefault(out UrRatios.UsageTrend);
                UrNaNs.NaNs.SystemSoftwareLoad = SystemSoftwareLoadDefault(out UrRatios.SystemSoftwareLoad);
                UrNaNs.NaNs.TopApp = TopAppRuleDefault(out UrRatios.TopApp);
            }

            // Average ratios 
            UrRatios.Total = UrRatios.ComputeTotal();
            UrRatios.Total = ScaleAndBound(0D, 1D, UrRatios.Total, 10D);
            // Adds up the per-rule counts of values that were written as defaults.
            UrNaNs.NaNs.Total = UrNaNs.NaNs.Bal + UrNaNs.NaNs.Bneck + UrNaNs.NaNs.UsageTrend + UrNaNs.NaNs.SystemSoftwareLoad + UrNaNs.NaNs.TopApp;

            // write total always
            ReptXmlWriter.WriteStartElement("footnotes");
            ReptXmlWriter.WriteStartElement("IconSection");
            // The System icon uses range 0..10; its return adds 1 to the count only if the total
            // score is NaN, which is then written as the midpoint 5.
            UrNaNs.NaNs.Total += WriteIconMessage("System", 0D, 10D, UrRatios.Total);
            ReptXmlWriter.WriteEndElement();

            // write meta-data
            WriteValueVar("AnalyzedProcesses", UrNaNs.DtFiles.CurrProc.ToString());
            WriteValueVar("AnalyzedSystem", UrNaNs.DtFiles.CurrSyst.ToString());
            WriteValueVar("AnalyzedPreviousReports", UrNaNs.DtFiles.PrevRept.ToString());
            WriteValueVar("AnalyzedPeers", UrNaNs.DtFiles.PeerRept.ToString());
            WriteValueVar("UnexpectedBal", UrNaNs.NaNs.Bal.ToString());
            WriteValueVar("UnexpectedBneck", UrNaNs.NaNs.Bneck.ToString());
            WriteValueVar("UnexpectedUsageTrend", UrNaNs.NaNs.UsageTrend.ToString());
            WriteValueVar("UnexpectedSystemSoftwareLoad", UrNaNs.NaNs.SystemSoftwareLoad.ToString());
            WriteValueVar("UnexpectedTopApp", UrNaNs.NaNs.TopApp.ToString());
            WriteValueVar("UnexpectedTotal", UrNaNs.NaNs.Total.ToString());

            // Close out xml file
            ReptXmlWriter.WriteEndElement(); // close footnotesection
            ReptXmlWriter.WriteEndElement(); // close userreport
            ReptXmlWriter.Flush();
            ReptXmlWriter.Close();

            // Place copy in upload location
            if (DtConfig.SaveUrForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
                File.Copy(UrFileName, DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + DtConfig.UserReptFileName, true);

            return UrNaNs.NaNs.Total;
        }

        /// <summary>
        /// Picks one file in DtDirName whose name contains both ReptType and "xml", hands Dtrees to
        /// DtreeRead.ReadDtree to fill, and returns Dtrees.Count, or 0 when nothing matches. The
        /// first match in directory order is taken and then replaced by a later match that is newer
        /// (NeedDtreeTime false) or whose last-write time lies inside the inclusive timestamp
        /// window (NeedDtreeTime true). In the windowed case the last in-window match wins, and the
        /// first match stays when no later match is in the window.
        /// </summary>
        internal int ReadRecentDtReport(string DtDirName, String ReptType, List<dtDtree> Dtrees, bool NeedDtreeTime,
            DateTime TimestampBeforeBuildDtree, DateTime TimestampAfterBuildDtree)
        {
            DirectoryInfo DInfo = new DirectoryInfo(DtDirName);
            // DirectoryInfo.GetFiles throws DirectoryNotFoundException when the folder is missing,
            // so the PeerReports folder must exist before a report is written.
            FileInfo[] Files = DInfo.GetFiles(); // could also specify a pattern here

            int iFile = -1;
            int kFile = -1;
            foreach (FileInfo FInfo in Files)
            {
                iFile++;
                // has the report type
                if (FInfo.Name.IndexOf(ReptType) != -1 && FInfo.Name.IndexOf("xml") != -1)
                {
                    if (kFile == -1) kFile = iFile;  // take the first one
                    else if (!NeedDtreeTime && FInfo.LastWriteTime > Files[kFile].LastWriteTime
                        ||
                              NeedDtreeTime && TimestampBeforeBuildDtree <= FInfo.LastWriteTime && FInfo.LastWriteTime <= TimestampAfterBuildDtree
                        )
                        kFile = iFile; // take newer one of these
                }
            }
            // iFile stays -1 only for an empty folder and kFile only when no name matched; either
            // way nothing is read.
            if (iFile < 0 | kFile < 0) return 0; // no files

            DtreeRead DR = new DtreeRead(DtDirName + "\\" + Files[kFile].Name);
            dtSysInfo RSysInfo = new dtSysInfo();
            dtDtreeStatistics RDtreeStats = new dtDtreeStatistics();
            DateTime FileTime = DateTime.Now;
            DR.ReadDtree(Dtrees, out RSysInfo, out FileTime, NeedDtreeTime, RDtreeStats);
            return Dtrees.Count;
        }

        /// <summary>
        /// Loads every DT xml file in PrevDtDirName, keeps at most ten reports spread over their
        /// time span and deletes the files of the others. It appends the system tree of each kept
        /// report to SystemDtrees, newest first, and returns the number of reports kept. Files
        /// whose read yields no trees are neither kept nor deleted, and GetFiles throws if the
        /// PrevReports folder is missing.
        /// </summary>
        internal int GatherPreviousDtReports(string PrevDtDirName, List<dtDtree> SystemDtrees, List<List<dtDtree>> ProcDtrees)
        {
            List<List<dtDtree>> PrevReports = new List<List<dtDtree>>();
            List<FileInfo> ReportTimes = new List<FileInfo>();

            DirectoryInfo DInfo = new DirectoryInfo(PrevDtDirName);
            FileInfo[] Files = DInfo.GetFiles(); // could also specify a pattern here
            int NumDtrees = 0;
            foreach (FileInfo FInfo in Files)
            {
                // Only names containing both DT and xml are read, and every tree in each such file
                // is loaded before any thinning takes place.
                if (FInfo.Name.IndexOf("DT") != -1 && FInfo.Name.IndexOf("xml") != -1)
                {
                    DtreeRead DR = new DtreeRead(PrevDtDirName + "\\" + FInfo.Name);
                    List<dtDtree> Dtrees = new List<dtDtree>();
                    dtSysInfo RSysInfo = new dtSysInfo();
                    dtDtreeStatistics RDtreeStats = new dtDtreeStatistics();
                    DateTime FileTime = DateTime.Now;
                    bool IsDtreeTime = true;
                    DR.ReadDtree(Dtrees, out RSysInfo, out FileTime, IsDtreeTime, RDtreeStats);
                    if (Dtrees.Count > 0)
                    {
                        // Insertion keeps PrevReports sorted by the first tree's interval start,
                        // newest first: the new report goes before the first stored report that
                        // starts earlier. ReportTimes is inserted at the same index so the two
                        // lists stay aligned.
                        int ySpot = 0;
                        foreach (List<dtDtree> uDtrees in PrevReports)
                        {
                            if (Dtrees[0].DtIntervalStart > uDtrees[0].DtIntervalStart)
                            {
                                break;
                            }
                            ySpot++;
                        }
                        PrevReports.Insert(ySpot, Dtrees);
                        ReportTimes.Insert(ySpot, FInfo);
                        NumDtrees++;
                    }
                }
            }

            if (PrevReports.Count > 0)
            {
                // Thinning: up to ten target times are spaced evenly from the newest start back to
                // the oldest, and each target marks the report nearest to it.
                int maxPreRpts = 10;
                int numRpts = 0;
                // PrevReports is newest first at this point, so RPTfirst is the newest start and
                // RPTlast the oldest.
                DateTime RPTfirst = PrevReports[numRpts][0].DtIntervalStart;
                int lastRpt = PrevReports.Count - 1;
                DateTime RPTlast = PrevReports[lastRpt][0].DtIntervalStart;
                List<bool> EOLn = new List<bool>();
                List<dtDtree> Dtrees;
                foreach (List<dtDtree> uDtrees in PrevReports)
                {
                    EOLn.Add(false);
                }
                int EOLny = 0;       // number of reports chosen so far
                // The span from newest to oldest is cut into nine steps for ten targets; reports
                // spanning 90 days give a target every 10 days. A single report or equal starts
                // give a zero step, which is replaced by one minute so the loop still ends.
                TimeSpan EOLn_RPT_Tspan = RPTfirst - RPTlast;
                double EOLn_RPT_dT = EOLn_RPT_Tspan.TotalMinutes / (maxPreRpts - 1);
                EOLn_RPT_Tspan = TimeSpan.FromMinutes(EOLn_RPT_dT);
                if (EOLn_RPT_Tspan <= TimeSpan.Zero) EOLn_RPT_Tspan = TimeSpan.FromMinutes(1);
                // The loop includes the oldest start and stops once ten distinct reports are
                // marked; a report nearest to several targets is marked only once, so fewer than
                // ten may be kept.
                for (DateTime dt = RPTfirst; dt >= RPTlast; dt -= EOLn_RPT_Tspan)
                {
                    if (EOLny >= maxPreRpts) break;
                    TimeSpan BestToRPT = TimeSpan.MaxValue;
                    int iBest = 0;
                    int iTotal = -1;
                    foreach (List<dtDtree> uDtrees in PrevReports)
                    {
                        Dtrees = uDtrees;
                        iTotal++;
                        TimeSpan ToRPT = dt - Dtrees[0].DtIntervalStart;
                        // The strict comparison keeps the earlier, newer report when two are
                        // equally near.
                        if ((Math.Abs(ToRPT.TotalMinutes)) < (Math.Abs(BestToRPT.TotalMinutes)))
                        {
                            BestToRPT = ToRPT;
                            iBest = iTotal;
                        }
                    }
                    if (EOLn[iBest] == false)
                    {
                        EOLny++;
                        EOLn[iBest] = true;
                    }
                }
                // Marked reports keep their newest-first order; the file behind every unmarked
                // report is deleted from disk through its FileInfo.
                List<List<dtDtree>> ChosenPrevRpts = new List<List<dtDtree>>();
                int iPost = 0;
                foreach (List<dtDtree> uDtrees in PrevReports)
                {
                    Dtrees = uDtrees;
                    if (EOLn[iPost]) ChosenPrevRpts.Add(Dtrees);
                    else ReportTimes[iPost].Delete();
                    iPost++;
                }
                PrevReports = ChosenPrevRpts;
            }

            // The returned count is taken after thinning.
            NumDtrees = PrevReports.Count;
            int ip = 0;
            foreach (List<dtDtree> Dtrees in PrevReports) // unpack SystemDtrees and ProcDtrees
            {
                int i;
                for (i = 0; i < Dtrees.Count; i++)
                {
                    // The search stops at the first tree that has DtProcIdx -1 and a nonzero
                    // element count. Only that tree is moved to SystemDtrees.
                    if (Dtrees[i].DtProcIdx != -1) continue;
                    if (Dtrees[i].DtreeRoot.NumberOfElements != 0) break;
                }
                // A report without such a tree adds nothing to SystemDtrees. Removing by index
                // takes the system tree out of that report's list, leaving only its process trees.
                if (i < Dtrees.Count) //  found it
                {
                    SystemDtrees.Add(Dtrees[i]);
                    PrevReports[ip].RemoveAt(i); // NOT Dtrees.Remove(i)
                }
                ip++;
            }
            ProcDtrees = PrevReports;  // elements that are not the system

            return NumDtrees;
        }

        /// <summary>
        /// Writes a format element and a value element that share the same id attribute, each with
        /// its text padded by one space on both sides.
        /// </summary>
        internal void WriteFormatValue(string id, string format, string value)
        {
            ReptXmlWriter.WriteStartElement("format");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteValue(" " + format + " ");
            ReptXmlWriter.WriteEndElement();
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteValue(" " + value + " ");
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Like WriteFormatValue, except that the value element also carries a variable attribute
        /// naming the value.
        /// </summary>
        internal void WriteFormatVarValue(string id, string format, string var, string value)
        {
            ReptXmlWriter.WriteStartElement("format");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteValue(" " + format + " ");
            ReptXmlWriter.WriteEndElement();
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteAttributeString("variable", var);
            ReptXmlWriter.WriteValue(" " + value + " ");
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Puts the value into padded element text, whereas WriteValueVar puts it into an attribute
        /// of an empty element.
        /// </summary>
        internal void WriteValueVarElement(string var, string value)
        {
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("variable", var);
            ReptXmlWriter.WriteValue(" " + value + " ");
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one empty value element with name and value as attributes; the value string is
        /// written exactly as given.
        /// </summary>
        internal void WriteValueVar(string var, string value)
        {
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("variable", var);
            ReptXmlWriter.WriteAttributeString("value", value);
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes value with the g3 format, or defaultvalue when value is NaN, and returns 1 only
        /// in that default case so callers can count defaulted numbers. Infinity is not NaN and is
        /// written rather than replaced.
        /// </summary>
        internal int WriteValueVar(string var, double value, double defaultvalue)
        {
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("variable", var);

            if (!Double.IsNaN(value))
            {
                ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));
                ReptXmlWriter.WriteEndElement();
                return 0;
            }
            else
            {
                ReptXmlWriter.WriteAttributeString("value", defaultvalue.ToString(WriteNumFormat));
                ReptXmlWriter.WriteEndElement();
                return 1;
            }
        }

        /// <summary>
        /// Writes the message only when min &lt;= value &lt; max. Three calls with ranges split at
        /// -0.5 and 0.5 therefore emit exactly one message for a value of -1, 0 or 1, while NaN
        /// fails the test and emits none.
        /// </summary>
        internal void WriteCondDataMessage(string messageid, string text, double min, double max, double value)
        {
            if (!(min <= value && value < max)) return;
            ReptXmlWriter.WriteStartElement("message");
            ReptXmlWriter.WriteAttributeString("messageid", messageid);
            ReptXmlWriter.WriteAttributeString("text", text);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes unconditionally, with the value string as given rather than g3-formatted and
        /// without a text attribute.
        /// </summary>
        internal void WriteDataMessage(string message, double min, double max, string value)
        {
            ReptXmlWriter.WriteStartElement("message");
            ReptXmlWriter.WriteAttributeString("messageid", message);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("value", value);
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes an icon with its range. A NaN value is replaced by the midpoint of min and max,
        /// marked isDefault true and counted by returning 1; min 3 and max 7 give 5. The midpoint
        /// works the same when min is above max, as with the 10 and 0 passed by the usage trend
        /// rules.
        /// </summary>
        internal int WriteIconMessage(string icon, double min, double max, double value)
        {
            ReptXmlWriter.WriteStartElement("icon");
            ReptXmlWriter.WriteAttributeString("iconid", icon);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            if (!Double.IsNaN(value))
            {
                ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));
                ReptXmlWriter.WriteAttributeString("isDefault", "false");
                ReptXmlWriter.WriteEndElement();
                return 0;
            }
            else
            {
                ReptXmlWriter.WriteAttributeString("value", ((min + max) / 2D).ToString(WriteNumFormat));
                ReptXmlWriter.WriteAttributeString("isDefault", "true");
                ReptXmlWriter.WriteEndElement();
                return 1;
            }
        }

        /// <summary>
        /// Both ranges go into one text node, separated and padded by spaces.
        /// </summary>
        internal void WriteFormatScore(string GrnRange, string RedRange)
        {
            ReptXmlWriter.WriteStartElement("scorerange");
            ReptXmlWriter.WriteValue(" " + GrnRange + " " + RedRange + " ");
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// id is written as the priority attribute and rule as actionid; callers pass 0, 1, 2 and
        /// so on in the order the next rules are listed.
        /// </summary>
        internal void WriteFormatNextRule(string id, string rule)
        {
            ReptXmlWriter.WriteStartElement("action");
            ReptXmlWriter.WriteAttributeString("actionid", rule);
            ReptXmlWriter.WriteAttributeString("priority", id);
            ReptXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes an XML comment node; XmlWriter rejects text that contains two hyphens in a row or
        /// ends with a hyphen, so names placed in comments must avoid them.
        /// </summary>
        internal void WriteComment(string Comment)
        {
            ReptXmlWriter.WriteComment(Comment);
        }

        /// <summary>
        /// Maps Ratio onto LowerEnd..HigherEnd after clipping it to 0..1. Ratio 0.75 with ends 7
        /// and 3 gives 7 + 0.75 * (3 - 7) = 4, so passing the larger end first makes high ratios
        /// score low. NaN fails both clip tests and comes back as NaN.
        /// </summary>
        internal double Score(double Ratio, double LowerEnd, double HigherEnd)
        {
            // clip to range
            double LocalRatio = Ratio;
            if (LocalRatio <= 0) LocalRatio = 0D;
            if (LocalRatio >= 1) LocalRatio = 1D;
            // scale to range
            double Score01 = LocalRatio * (HigherEnd - LowerEnd);
            double Score0High = LowerEnd + Score01;
            return Score0High;
        }

        /// <summary>
        /// Scales Ratio through ScaleAndBound into 0..1 and then maps it with Score. Scale 2 and
        /// Ratio 0.3 with ends 7 and 1 give 0.6 and then 7 + 0.6 * (1 - 7) = 3.4; NaN stays NaN.
        /// </summary>
        internal double ScaleAndScore(double Scale, double Ratio, double LowerEnd, double HigherEnd)
        {
            double y = ScaleAndBound(0, Scale, Ratio, 1);
            return Score(y, LowerEnd, HigherEnd);
        }

        /// <summary>
        /// Writes a Balance section with an empty ImplicationSection, a defaulted System icon on
        /// range 3..7 and the same next actions as BalanceRule, then sets the fixed score 5.7. It
        /// returns 0, so its defaulted icon adds nothing to the caller's count.
        /// </summary>
        internal int BalanceRuleDefault(out double BalanceScore)
        {
            int NumRatiosNaN = 0;
            const double LowRangeBal = 3D;
            const double HighRangeBal = 7D;

            ReptXmlWriter.WriteStartElement("Balance");
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("System", LowRangeBal, HighRangeBal, Double.NaN);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");
            ReptXmlWriter.WriteEndElement(); // close ActionSection
            ReptXmlWriter.WriteEndElement(); // balance message
            ReptXmlWriter.Flush();

            BalanceScore = 5.7D;
            return 0;
        }

        /// <summary>
        /// Scores the balance of the system cube from ratios of attenuated to plain sums of its
        /// projections, with attenuation 1 in each numerator and 0 in each denominator. The
        /// full-cube ratio CPUMin drives the score and the Good or SoSo message. The ProjectIJ and
        /// ProjectIK planes give the percentages written as BalanceProcDisk and BalanceProcNet.
        /// </summary>
        internal int BalanceRule(dtHistoCube SC, out double BalanceScore)
        {
            /*ProjectIJ*/
            dtHistoVect IVector = SC.ProjectAttenIJK(1D);
            double SumCPU = IVector.Sum(0D);
            dtHistoVect IVectorAll = SC.ProjectAttenIJK(0D);
            double SumCPUAll = IVectorAll.Sum(0D);
            // A plain sum of zero gives NaN or infinity here rather than an exception, since this
            // is double division.
            double CPUMin = SumCPU / SumCPUAll; // ~idle ratio of proc


            dtHistoSquare SC_P = SC.ProjectIJ(1D);
            dtHistoVect SC_P_IVector = SC_P.ProjectIJ(1D);
            double SC_P_SumCPU = SC_P_IVector.Sum(0D);
            dtHistoVect SC_P_IVectorAll = SC_P.ProjectIJ(0D);
            double SC_P_SumCPUAll = SC_P_IVectorAll.Sum(0D);
            double SC_P_CPUMin = SC_P_SumCPU / SC_P_SumCPUAll; // ~idle ratio of proc
            // Percent rounded to a whole number: a ratio of 0.437 becomes 44.
            double Bal_SC_P = Math.Round(100D * SC_P_CPUMin);

            /*ProjectIK*/
            dtHistoSquare SC_D = SC.ProjectIK(1D);
            dtHistoVect SC_D_IVector = SC_D.ProjectIJ(1D);
            double SC_D_SumCPU = SC_D_IVector.Sum(0D);
            dtHistoVect SC_D_IVectorAll = SC_D.ProjectIJ(0D);
            double SC_D_SumCPUAll = SC_D_IVectorAll.Sum(0D);
            double SC_D_CPUMin = SC_D_SumCPU / SC_D_SumCPUAll; // ~idle ratio of proc
            double Bal_SC_D = Math.Round(100D * SC_D_CPUMin);

            const double LowRangeBal = 3D;
            const double HighRangeBal = 7D;

            int NumRatiosNaN = 0;
            // The ends are passed high first, so CPUMin 0 scores 7, 1 scores 3 and 0.75 scores 4.
            BalanceScore = Score(CPUMin, HighRangeBal, LowRangeBal);

            ReptXmlWriter.WriteStartElement("Balance");
            ReptXmlWriter.WriteStartElement("ImplicationSection");

            // CPUMin in [0.5, 1) writes Good and in [0, 0.5) writes SoSo; exactly 1 or NaN writes
            // neither.
            WriteCondDataMessage("SystemBalance", "SystemBalanceGood", 0.5, 1, CPUMin);
            WriteCondDataMessage("SystemBalance", "SystemBalanceSoSo", 0, 0.5, CPUMin);

            // 5.7 / (7 - 3) = 1.425 is written in place of a NaN percentage.
            double MinBalance = 5.7 / (HighRangeBal - LowRangeBal);  // default balance over the range
            NumRatiosNaN += WriteValueVar("BalanceProcDisk", Bal_SC_P, MinBalance);
            NumRatiosNaN += WriteValueVar("BalanceProcNet", Bal_SC_D, MinBalance);

            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("System", LowRangeBal, HighRangeBal, BalanceScore);
            ReptXmlWriter.WriteEndElement(); // close IconSection

            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");
            ReptXmlWriter.WriteEndElement(); // close ActionSection

            ReptXmlWriter.WriteEndElement(); // balance message
            ReptXmlWriter.Flush();
            return NumRatiosNaN;
        }

        /// <summary>
        /// Writes a Bottlenecks section with defaulted Processor, Disk and Network icons on range
        /// 6..10 and the same four next actions as BottleneckRule, then sets the fixed score 7.7
        /// and returns 0.
        /// </summary>
        internal int BottleneckRuleDefault(out double BottleneckScore)
        {
            int NumRatiosNaN = 0;
            const double LowRangeBneck = 6D;
            const double HighRangeBneck = 10D;

            ReptXmlWriter.WriteStartElement("Bottlenecks");
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("Processor", LowRangeBneck, HighRangeBneck, Double.NaN);
            NumRatiosNaN += WriteIconMessage("Disk", LowRangeBneck, HighRangeBneck, Double.NaN);
            NumRatiosNaN += WriteIconMessage("Network", LowRangeBneck, HighRangeBneck, Double.NaN);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "Balance");
            WriteFormatNextRule("3", "UsageTrend");
            ReptXmlWriter.WriteEndElement();// close ActionSection
            ReptXmlWriter.WriteEndElement(); // Bottleneck message
            ReptXmlWriter.Flush();
            BottleneckScore = 7.7D;
            return 0;
        }

        /// <summary>
        /// Computes a bottleneck ratio for each single-axis projection I, J and K, written as
        /// processor, disk and network: its sum with attenuation 1 over its plain sum. The largest
        /// ratio sets the bottleneck type, the level and the returned score, and each ratio also
        /// gets its own icon score on 6..10.
        /// </summary>
        internal int BottleneckRule(dtHistoCube SC, out double BottleneckScore)
        {
            dtHistoVect ProcOnly = SC.ProjectI(0D);
            double ProcSumEffFullHist = ProcOnly.Sum(1D);
            double ProcSumFullHist = ProcOnly.Sum(0D);
            double ProcBneckRatio = ProcSumEffFullHist / ProcSumFullHist;
            // Rounded percent: a ratio of 0.734 becomes 73.
            double ProcBneck = Math.Round(100D * ProcBneckRatio);

            dtHistoVect DiskOnly = SC.ProjectJ(0D);
            double DiskSumEffFullHist = DiskOnly.Sum(1D);
            double DiskSumFullHist = DiskOnly.Sum(0D);
            double DiskBneckRatio = DiskSumEffFullHist / DiskSumFullHist;
            double DiskBneck = Math.Round(100D * DiskBneckRatio);

            dtHistoVect NetOnly = SC.ProjectK(0D);
            double NetSumEffFullHist = NetOnly.Sum(1D);
            double NetSumFullHist = NetOnly.Sum(0D);
            double NetBneckRatio = NetSumEffFullHist / NetSumFullHist;
            double NetBneck = Math.Round(100D * NetBneckRatio);

            double TypeScore = 0.0; // -1 is ProcBneck, 0 is DiskBneck, +1 is NetBneck
            double BestRatio = 0.0;
            // Ties resolve in the order processor, disk, network, because the first equal test
            // wins; if no test matches, TypeScore stays 0.
            BestRatio = MaxOf3(ProcBneckRatio, DiskBneckRatio, NetBneckRatio);
            if (BestRatio == ProcBneckRatio) TypeScore = -1.0;
            else if (BestRatio == DiskBneckRatio) TypeScore = 0.0;
            else if (BestRatio == NetBneckRatio) TypeScore = 1.0;
            // Level is -1 below 0.6, 0 from 0.6 up to 0.8 and 1 from 0.8; a best ratio of 0.7
            // gives 0, which later writes SomewhatBneck.
            double LevelScore = Select1Of3Outcomes(0.6, BestRatio, 0.8);
            int NumRatiosNaN = 0;
            const double LowRangeBneck = 6D;
            const double HighRangeBneck = 10D;

            // Score maps 0..1 onto 6..10, so a ratio of 0.7 gives 6 + 0.7 * 4 = 8.8.
            double ProcBneckScore = Score(ProcBneckRatio, LowRangeBneck, HighRangeBneck);
            double DiskBneckScore = Score(DiskBneckRatio, LowRangeBneck, HighRangeBneck);
            double NetBneckScore = Score(NetBneckRatio, LowRangeBneck, HighRangeBneck);
            BottleneckScore = Score(BestRatio, LowRangeBneck, HighRangeBneck);

            // Written in place of any NaN percentage below.
            double MinBneckRatio = 1.925;

            ReptXmlWriter.WriteStartElement("Bottlenecks");
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            NumRatiosNaN += WriteValueVar("BneckProc", ProcBneck, MinBneckRatio);
            NumRatiosNaN += WriteValueVar("BneckDisk", DiskBneck, MinBneckRatio);
            NumRatiosNaN += WriteValueVar("BneckNet", NetBneck, MinBneckRatio);
            // TypeScore and LevelScore only take -1, 0 or 1, so each group of three calls writes
            // exactly one message.
            WriteCondDataMessage("BottleneckType", "ProcIsBneck", -10, -0.5, TypeScore);
            WriteCondDataMessage("BottleneckType", "DiskIsBneck", -0.5, 0.5, TypeScore);
            WriteCondDataMessage("BottleneckType", "NetIsBneck", 0.5, 10, TypeScore);
            WriteCondDataMessage("BottleneckAmnt", "NotMajorBneck", -10, -0.5, LevelScore);
            WriteCondDataMessage("BottleneckAmnt", "SomewhatBneck", -0.5, 0.5, LevelScore);
            WriteCondDataMessage("BottleneckAmnt", "MajorBneck", 0.5, 10, LevelScore);
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("Processor", LowRangeBneck, HighRangeBneck, ProcBneckScore);
            NumRatiosNaN += WriteIconMessage("Disk", LowRangeBneck, HighRangeBneck, DiskBneckScore);
            NumRatiosNaN += WriteIconMessage("Network", LowRangeBneck, HighRangeBneck, NetBneckScore);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "Balance");
            WriteFormatNextRule("3", "UsageTrend");
            ReptXmlWriter.WriteEndElement(); // close ActionSection
            ReptXmlWriter.WriteEndElement(); // Bottleneck message
            ReptXmlWriter.Flush();
            return NumRatiosNaN;
        }

        /// <summary>
        /// Writes a UsageTrend section with NumberOfReports 0, an empty ImplicationSection and
        /// defaulted Processor, Disk and Network icons on range 10 down to 0, whose midpoint is 5.
        /// It then sets the fixed score 5.7 and returns 0.
        /// </summary>
        internal int UsageTrendDefault(out double UsageTrendScore)
        {
            int NumRatiosNaN = 0;
            const double LowRangeUsageTrend = 10D;
            const double HighRangeUsageTrend = 0D;

            ReptXmlWriter.WriteStartElement("UsageTrend");
            ReptXmlWriter.WriteStartElement("FactSection");
            int iNum = 0;
            WriteValueVar("NumberOfReports", iNum.ToString(WriteNumFormat));
            ReptXmlWriter.WriteEndElement(); // close FactSection

            ReptXmlWriter.WriteStartElement("ImplicationSection");
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection"); // UsageTrend is processor disk network
            NumRatiosNaN += WriteIconMessage("Processor", LowRangeUsageTrend, HighRangeUsageTrend, Double.NaN);
            NumRatiosNaN += WriteIconMessage("Disk", LowRangeUsageTrend, HighRangeUsageTrend, Double.NaN);
            NumRatiosNaN += WriteIconMessage("Network", LowRangeUsageTrend, HighRangeUsageTrend, Double.NaN);
            ReptXmlWriter.WriteEndElement(); // close IconSection 
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            ReptXmlWriter.WriteEndElement(); // close ActionSection

            ReptXmlWriter.WriteEndElement(); // close UsageTrend
            ReptXmlWriter.Flush();

            UsageTrendScore = 5.7D;
            return 0;
        }

        /// <summary>
        /// Estimates how fast system usage grows and how long it has until it reaches its top,
        /// comparing the current system tree with up to five earlier system trees given newest
        /// first. Earlier trees are picked near evenly spaced target times and must each start at
        /// least 14 days before the previously accepted one. All trees are binned on one common
        /// voxel so their per-axis averages compare. Daily growth between accepted neighbours, the
        /// headroom between the current average and top, and their quotient, written as time to
        /// full, drive scores on an inverted 10..0 range.
        /// </summary>
        internal int UsageTrendRule(dtDtree CurrSystemDtree, List<dtDtree> ReverseTimeSystemDtrees, out double UsageTrendScore)
        {
            List<dtDtree> OldRept = new List<dtDtree>();
            OldRept.Add(CurrSystemDtree);
            List<DateTime> DtrSpot = new List<DateTime>();
            DtrSpot.Add(OldRept[0].DtIntervalStart);
            List<TimeSpan> LastDtreeToNowSt = new List<TimeSpan>();
            LastDtreeToNowSt.Add(TimeSpan.Zero);
            // The common voxel starts from the current tree's element count and histograms and is
            // later rescaled by each accepted older tree.
            dtHistoCube.dtvox CSub_OldBest = new dtHistoCube.dtvox(OldRept[0].DtreeRoot.NumberOfElements, OldRept[0].DtreeRoot.Histograms);
            double[,] Arr_CSub_OldBest = CSub_OldBest.View32();
            // At most five earlier reports are accepted.
            int NumRpts = 5;
            int nRpts = 0;
            List<bool> EOLn = new List<bool>();
            int iAll = 0;
            DateTime first = OldRept[iAll].DtIntervalStart;
            int last = iAll;
            DateTime RPTlast = OldRept[last].DtIntervalStart;
            // With no earlier trees EOLn stays empty and RPTlast equals first, so the target loop
            // below does not run and no earlier report is accepted.
            if (ReverseTimeSystemDtrees.Count >= 1)
            {
                foreach (dtDtree Dtrees in ReverseTimeSystemDtrees)
                {
                    EOLn.Add(false);
                }
                last = ReverseTimeSystemDtrees.Count - 1;
                RPTlast = ReverseTimeSystemDtrees[last].DtIntervalStart;
            }

            int EOLny = 0;       // number of reports chosen so far
            // The span from the current start back to the oldest earlier start is cut into four
            // steps for five targets; 120 days give a target every 30 days.
            TimeSpan EOLn_RPT_Tspan = first - RPTlast;
            double EOLn_RPT_dT = EOLn_RPT_Tspan.TotalMinutes / (NumRpts - 1);
            EOLn_RPT_Tspan = TimeSpan.FromMinutes(EOLn_RPT_dT);
            // Each target marks the earlier tree nearest in time, counted once; the loop stops at
            // five marks or when it reaches the oldest start, which the strict test excludes.
            for (DateTime dt = first; dt > RPTlast; dt -= EOLn_RPT_Tspan)
            {
                dtDtree OldBest = null;
                if (EOLny >= NumRpts) break;
                TimeSpan BestToRPT = TimeSpan.MaxValue;
                int iBest = 0;
                int iTotal = -1;
                foreach (dtDtree Dtrees in ReverseTimeSystemDtrees)
                {
                    OldBest = Dtrees;
                    iTotal = iTotal + 1;
                    TimeSpan OldToRPT = dt - OldBest.DtIntervalStart;
                    if ((Math.Abs(OldToRPT.TotalMinutes)) < (Math.Abs(BestToRPT.TotalMinutes)))
                    {
                        BestToRPT = OldToRPT;
                        iBest = iTotal;
                    }
                }
                if (EOLn[iBest] == false)
                {
                    EOLny = EOLny + 1;
                    EOLn[iBest] = true;
                }
            }
            // remove any Dtrees that are too close
            {
                // Marked trees are walked newest first, and one is skipped unless it starts at
                // least 14 days before the last accepted start, the first comparison being against
                // the current tree. With the current tree at day 100, trees at days 90, 80 and 60
                // yield 80 (20 days back) and then 60 (20 more), while 90 is only 10 days back.
                int iThis = -1;
                double TooClose = 14D;
                nRpts = 0;
                foreach (dtDtree ThisDtrees in ReverseTimeSystemDtrees)
                {
                    dtDtree ThisDtree = ThisDtrees;
                    if (nRpts >= NumRpts) break;
                    iThis = iThis + 1;
                    if (EOLn[iThis] == false)
                        continue;
                    TimeSpan Last2ThisDtree = DtrSpot[DtrSpot.Count - 1] - ThisDtree.DtIntervalStart;
                    if (Last2ThisDtree < TimeSpan.FromDays(TooClose)) continue; // don't count this one

                    nRpts = nRpts + 1;
                    OldRept.Add(ThisDtree);
                    DtrSpot.Add(ThisDtree.DtIntervalStart);
                    // The gap stored here later divides this report's growth fraction to give a
                    // rate per day.
                    LastDtreeToNowSt.Add(Last2ThisDtree);
                    tuple ThisDtreeShift = new tuple();
                    // Applies this tree's histograms to the common voxel with the zero shifts of a
                    // fresh tuple, so every cube built below uses the final voxel.
                    CSub_OldBest.Rescale(ThisDtree.DtreeRoot.Histograms, ThisDtreeShift.Proc, ThisDtreeShift.Disk, ThisDtreeShift.Net);
                    Arr_CSub_OldBest = CSub_OldBest.View32();
                }
            }
            // The current tree is binned on the final common voxel; its averages and Top values
            // per axis fill index 0 of the lists below, whose later entries follow OldRept order.
            dtHistoCube BestCube_OldBest = new dtHistoCube(OldRept[0], CSub_OldBest);
            tuple Ave_Best = GetAverages(BestCube_OldBest);
            List<tuple> AveRptsFromCurr = new List<tuple>();
            AveRptsFromCurr.Add(new tuple(Ave_Best.Proc, Ave_Best.Disk, Ave_Best.Net, 0D));
            List<tuple> TopScore = new List<tuple>();
            TopScore.Add(new tuple(BestCube_OldBest.Top[BestCube_OldBest.ProcDim], BestCube_OldBest.Top[BestCube_OldBest.DiskDim], BestCube_OldBest.Top[BestCube_OldBest.NetDim], 0D));
            List<tuple> Bests_Bests = new List<tuple>();
            // Index 0 holds placeholders for the current tree, so index n of these lists matches
            // OldRept[n].
            Bests_Bests.Add(new tuple(1D, 1D, 1D, 1D));
            List<tuple> FractionUsageRpt = new List<tuple>();
            FractionUsageRpt.Add(new tuple(0D, 0D, 0D, 0D));
            for (nRpts = 1; nRpts < OldRept.Count; nRpts++)
            {
                dtDtree OldBest = OldRept[nRpts];
                dtHistoCube BestCube_Best = new dtHistoCube(OldBest, CSub_OldBest);
                tuple Average_ByBest = GetAverages(BestCube_Best);
                // Syst is cleared so the stored average carries no combined value into the next
                // growth step.
                Average_ByBest.Syst = 0D;
                // Each change is the growth to the next newer accepted report: (newer - older) /
                // older. For example, averages 40 then 50 give (50 - 40) / 40 = 0.25. An older
                // average of 0 gives infinity or NaN.
                tuple FractionByBest = new tuple((AveRptsFromCurr[AveRptsFromCurr.Count - 1].Proc - Average_ByBest.Proc) / Average_ByBest.Proc, (AveRptsFromCurr[AveRptsFromCurr.Count - 1].Disk - Average_ByBest.Disk) / Average_ByBest.Disk, (AveRptsFromCurr[AveRptsFromCurr.Count - 1].Net - Average_ByBest.Net) / Average_ByBest.Net, 0D);
                // The combined growth is the largest of the three axes: 0.25, 0.1 and -0.05 give
                // 0.25.
                FractionByBest.Syst = MaxOf3(FractionByBest.Proc, FractionByBest.Disk, FractionByBest.Net);
                Bests_Bests.Add(new tuple(FractionByBest.Proc, FractionByBest.Disk, FractionByBest.Net, FractionByBest.Syst));
                AveRptsFromCurr.Add(Average_ByBest);
                double DaysToThis = LastDtreeToNowSt[nRpts].TotalDays;
                // Divided by the days between this report and the previously accepted one, which
                // is always at least 14. For example, 0.25 over 20 days gives 0.0125 per day.
                FractionUsageRpt.Add(new tuple(FractionByBest.Proc / DaysToThis, FractionByBest.Disk / DaysToThis, FractionByBest.Net / DaysToThis, FractionByBest.Syst / DaysToThis));
            }

            // Starting at 0.001 keeps each maximum rate positive, so the headroom divisions below
            // stay finite; a largest processor rate of 0.0125 per day replaces it. Index 0 is
            // skipped because it is a placeholder.
            tuple MaxUser = new tuple(0.001, 0.001, 0.001, 0.001);
            nRpts = -1;
            foreach (tuple ZUsage in FractionUsageRpt)
            {
                nRpts = nRpts + 1;
                if (nRpts == 0) continue;

                MaxUser.Proc = Math.Max(MaxUser.Proc, ZUsage.Proc);
                MaxUser.Disk = Math.Max(MaxUser.Disk, ZUsage.Disk);
                MaxUser.Net = Math.Max(MaxUser.Net, ZUsage.Net);
                MaxUser.Syst = Math.Max(MaxUser.Syst, ZUsage.Syst);
            }

            // Headroom per axis is the share of the current top not used by the average: top 10
            // and average 4 give (10 - 4) / 10 = 0.6.
            tuple HitBound = new tuple((TopScore[0].Proc - AveRptsFromCurr[0].Proc) / TopScore[0].Proc,
                                       (TopScore[0].Disk - AveRptsFromCurr[0].Disk) / TopScore[0].Disk,
                                       (TopScore[0].Net - AveRptsFromCurr[0].Net) / TopScore[0].Net,
                                       0D);
            // The smallest headroom of the three becomes the system headroom, and HitBoundPercent
            // rounds it, 0.6 giving 60.
            double MinBoundsHit = MinOf3(HitBound.Proc, HitBound.Disk, HitBound.Net);
            HitBound.Syst = MinBoundsHit;
            double HitBoundPercent = Math.Round(100.0 * MinBoundsHit);

            // Time to full is 90 percent of the headroom over the largest daily growth rate: 0.9 *
            // 0.6 / 0.0125 = 43.2 days with the numbers above.
            tuple TTHeadroom = new tuple((0.9 * HitBound.Proc / MaxUser.Proc),
                                         (0.9 * HitBound.Disk / MaxUser.Disk),
                                         (0.9 * HitBound.Net / MaxUser.Net),
                                         0D);
            double MinHeadroom = MinOf3(TTHeadroom.Proc, TTHeadroom.Disk, TTHeadroom.Net);
            TTHeadroom.Syst = MinHeadroom;

            int iNum = 0;

            double LowRangeUsageTrend = 0D;
            double HighRangeUsageTrend = 10D;
            double m = 2D;
            // Each time to full is multiplied by 0.01 and clipped to 0..1, then doubled and
            // clipped again, then mapped onto 10 down to 0. For 43.2 days that is 0.432, then
            // 0.864, then 10 - 8.64 = 1.36, so a longer time to full scores lower and 50 days or
            // more scores 0.
            tuple Scores = new tuple(ScaleAndScore(m, ScaleAndBound(0, 0.01, TTHeadroom.Proc, 1), HighRangeUsageTrend, LowRangeUsageTrend),
                                     ScaleAndScore(m, ScaleAndBound(0, 0.01, TTHeadroom.Disk, 1), HighRangeUsageTrend, LowRangeUsageTrend),
                                     ScaleAndScore(m, ScaleAndBound(0, 0.01, TTHeadroom.Net, 1), HighRangeUsageTrend, LowRangeUsageTrend),
                                     ScaleAndScore(m, ScaleAndBound(0, 0.01, MinHeadroom, 1), HighRangeUsageTrend, LowRangeUsageTrend));
            // The largest system growth rate is compared with 0.001 and 0.01 per day to pick the
            // Slow, Medium or Fast growth message.
            double UsagePercentChange = Select1Of3Outcomes(0.001, MaxUser.Syst, 0.01);

            ReptXmlWriter.WriteStartElement("UsageTrend");
            ReptXmlWriter.WriteStartElement("FactSection");
            // Counts accepted earlier reports only, leaving out the placeholder at index 0.
            WriteValueVar("NumberOfReports", (FractionUsageRpt.Count - 1).ToString(WriteNumFormat));
            ReptXmlWriter.WriteEndElement(); // close FactSection


            // With no accepted earlier report, headroom alone sets the scores and no
            // ImplicationSection is written. The negative scale maps headroom h to 1 - 10 * (1 -
            // h), clipped to 0..1: h 0.95 gives 0.5 and a score of 5, while h 0.9 or less scores
            // 10.
            if (FractionUsageRpt.Count < 2)
            {
                Scores.Proc = Score(ScaleAndBound(0, -10, HitBound.Proc, 1.0), HighRangeUsageTrend, LowRangeUsageTrend);
                Scores.Disk = Score(ScaleAndBound(0, -10, HitBound.Disk, 1.0), HighRangeUsageTrend, LowRangeUsageTrend);
                Scores.Net = Score(ScaleAndBound(0, -10, HitBound.Net, 1.0), HighRangeUsageTrend, LowRangeUsageTrend);
                Scores.Syst = Score(ScaleAndBound(0, -10, HitBound.Syst, 1.0), HighRangeUsageTrend, LowRangeUsageTrend);
            }
            else
            {
                ReptXmlWriter.WriteStartElement("ImplicationSection");
                // Defaults written when a value is NaN are 30 for headroom, 352 for time to full
                // and 0.05 for maximum rate; each default adds 1 to iNum.
                double MaxWithDefaults = 30.0;
                iNum += WriteValueVar("HeadroomProc", HitBound.Proc, MaxWithDefaults);
                iNum += WriteValueVar("HeadroomDisk", HitBound.Disk, MaxWithDefaults);
                iNum += WriteValueVar("HeadroomNet", HitBound.Net, MaxWithDefaults);
                iNum += WriteValueVar("HeadroomSyst", HitBound.Syst, MaxWithDefaults);
                double MaxTimeToFull = 352;
                iNum += WriteValueVar("TimeToFullProc", TTHeadroom.Proc, MaxTimeToFull);
                iNum += WriteValueVar("TimeToFullDisk", TTHeadroom.Disk, MaxTimeToFull);
                iNum += WriteValueVar("TimeToFullNet", TTHeadroom.Net, MaxTimeToFull);
                iNum += WriteValueVar("TimeToFullSyst", TTHeadroom.Syst, MaxTimeToFull);
                double m2 = 0.05;
                iNum += WriteValueVar("MaxRateProc", MaxUser.Proc, m2);
                iNum += WriteValueVar("MaxRateDisk", MaxUser.Disk, m2);
                iNum += WriteValueVar("MaxRateNet", MaxUser.Net, m2);
                iNum += WriteValueVar("MaxRateSyst", MaxUser.Syst, m2);

                WriteCondDataMessage("UsageGrowth", "UsageGrowthSlow", -10, -0.5, UsagePercentChange);
                WriteCondDataMessage("UsageGrowth", "UsageGrowthMedium", -0.5, 0.5, UsagePercentChange);
                WriteCondDataMessage("UsageGrowth", "UsageGrowthFast", 0.5, 10, UsagePercentChange);
                iNum += WriteValueVar("SystemHeadroom", HitBoundPercent, MaxWithDefaults);

                // NumberOfReports is written a second time here, inside the ImplicationSection and
                // ahead of the per-report list.
                WriteValueVar("NumberOfReports", (FractionUsageRpt.Count - 1).ToString(WriteNumFormat));
                ReptXmlWriter.WriteStartElement("list");
                ReptXmlWriter.WriteAttributeString("listid", "Reports");

                // Make UsageReptToRept messages
                for (int ireport = 1; ireport < FractionUsageRpt.Count; ireport++)
                {
                    // Each accepted report's system growth rate counts as down below -0.9, same
                    // below 0.1 and up otherwise, giving exactly one message per report.
                    double Something = Select1Of3Outcomes(-0.9, FractionUsageRpt[ireport].Syst, 0.1);
                    WriteCondDataMessage("UsageReptToRept", "UsageDown", -10, -0.5, Something);
                    WriteCondDataMessage("UsageReptToRept", "UsageSame", -0.5, 0.5, Something);
                    WriteCondDataMessage("UsageReptToRept", "UsageUp", 0.5, 10, Something);
                }
                ReptXmlWriter.WriteEndElement(); // close list
                ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            }
            ReptXmlWriter.WriteStartElement("IconSection");
            // The icons get min 10 and max 0 to match the inverted scores, so a NaN score falls
            // back to 5.
            iNum += WriteIconMessage("Processor", HighRangeUsageTrend, LowRangeUsageTrend, Scores.Proc);
            iNum += WriteIconMessage("Disk", HighRangeUsageTrend, LowRangeUsageTrend, Scores.Disk);
            iNum += WriteIconMessage("Network", HighRangeUsageTrend, LowRangeUsageTrend, Scores.Net);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            ReptXmlWriter.WriteEndElement(); // close ActionSection

            ReptXmlWriter.WriteEndElement(); // close UsageTrend
            ReptXmlWriter.Flush();

            // Only the system score is returned; it has no icon of its own in this section.
            UsageTrendScore = Scores.Syst;
            return iNum;
        }

        /// <summary>
        /// Averages the cube's three single-axis projections without attenuation and returns them
        /// as Proc, Disk and Net with Syst 0.
        /// </summary>
        private tuple GetAverages(dtHistoCube HCube)
        {
            dtHistoVect NewProjection = HCube.ProjectI(0D);
            double AveProc = NewProjection.Average(0D);
            dtHistoVect NewProjectionD = HCube.ProjectJ(0D);
            double AveDisk = NewProjectionD.Average(0D);
            dtHistoVect NewProjectionK = HCube.ProjectK(0D);
            double AveNet = NewProjectionK.Average(0D);
            return new tuple(AveProc, AveDisk, AveNet, 0D);
        }

        // compare to math.h fmax
        private double MaxOf3(double Proc, double Disk, double Net)
        {
            return (Math.Max(Proc, Math.Max(Disk, Net)));
        }

        // compare to math.h fmin
        private double MinOf3(double Proc, double Disk, double Net)
        {
            return (Math.Min(Proc, Math.Min(Disk, Net)));
        }

        /// <summary>
        /// An empty list gives 0 / 0, which is NaN.
        /// </summary>
        private double ComputeAve(List<double> List)
        {
            double xSum = 0.0;
            foreach (double zListElement in List)
            {
                double zEl = zListElement;
                xSum += zEl;
            }

            return xSum / List.Count;
        }

        /// <summary>
        /// Starts at Double.MinValue, which is what an empty list returns.
        /// </summary>
        private double ComputeMax(List<double> List)
        {
            double xMax = Double.MinValue;
            foreach (double zListElement in List)
            {
                double zEl = zListElement;
                xMax = Math.Max(xMax, zEl);
            }

            return xMax;
        }

        /// <summary>
        /// Starts at Double.MaxValue, which is what an empty list returns.
        /// </summary>
        private double ComputeMin(List<double> List)
        {
            double xMin = Double.MaxValue;
            foreach (double zListElement in List)
            {
                double zEl = zListElement;
                xMin = Math.Min(xMin, zEl);
            }

            return xMin;
        }

        /// <summary>
        /// Returns -1 below CutLowToMid, 0 below CutMidToHi and 1 otherwise; cuts 0.6 and 0.8 give
        /// 0 for 0.7. NaN fails both tests and returns 1.
        /// </summary>
        internal double Select1Of3Outcomes(double CutLowToMid, double Value, double CutMidToHi)
        {
            double yOut = 0D;
            if (Value < CutLowToMid)
                yOut = -1;
            else if (Value < CutMidToHi)
                yOut = 0;
            else
                yOut = 1;
            return yOut;
        }

        /// <summary>
        /// With a positive Scale the result is Scale * Value; otherwise it is High - (-Scale) *
        /// (High - Value), a line through (High, High) with slope -Scale. Either way it is clipped
        /// to Low..High. Examples: (0, 2, 0.36, 1) gives 0.72 and (0, -10, 0.95, 1) gives 1 - 10 *
        /// 0.05 = 0.5. Scale 0 returns High for any number, and NaN passes the clips unchanged.
        /// </summary>
        internal double ScaleAndBound(double Low, double Scale, double Value, double High)
        {
            double Result;
            if (Scale > 0D)
            {
                Result = Scale * Value;
                if (Result < Low) Result = Low;
                else if (Result > High) Result = High;
            }
            else
            {
                double Below = High - Value;
                double InvLinearSlope = -1.0D * Scale;
                Result = InvLinearSlope * Below;
                Result = High - Result;
                if (Result < Low) Result = Low;
                else if (Result > High) Result = High;
            }
            return Result;
        }

        /// <summary>
        /// Attenuated sum over plain sum of the vector; a plain sum of zero gives 1 instead of a
        /// division by zero.
        /// </summary>
        internal double BottleneckRatio(dtHistoVect BneckVector, double HowMuchAttenuate)
        {
            double Numerator = BneckVector.Sum(HowMuchAttenuate);
            double Denominator = BneckVector.Sum(0D);
            double yOut;
            if (Denominator == 0D)
                yOut = 1D;
            else
                yOut = Numerator / Denominator;
            return yOut;
        }

        /// <summary>
        /// Writes a SystemSoftwareLoad section with defaulted Processor and Disk icons on range
        /// 1..7, midpoint 4, and the same three next actions as SystemSoftwareLoad, then sets the
        /// fixed score 5.7 and returns 0.
        /// </summary>
        internal int SystemSoftwareLoadDefault(out double SystemSoftwareLoadScore)
        {
            int NumRatiosNaN = 0;
            const double LowRangeSystemSoftwareLoad = 1D;
            const double HighRangeSystemSoftwareLoad = 7D;

            ReptXmlWriter.WriteStartElement("SystemSoftwareLoad");
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("Processor", LowRangeSystemSoftwareLoad, HighRangeSystemSoftwareLoad, Double.NaN);
            NumRatiosNaN += WriteIconMessage("Disk", LowRangeSystemSoftwareLoad, HighRangeSystemSoftwareLoad, Double.NaN);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "UsageTrend");
            ReptXmlWriter.WriteEndElement(); // close ActionSection
            ReptXmlWriter.WriteEndElement(); // SystemSoftwareLoad message
            ReptXmlWriter.Flush();
            SystemSoftwareLoadScore = 5.7D;
            return 0;
        }

        /// <summary>
        /// Compares each current processSystem tree with the first peer tree of the same main
        /// module name, ignoring case, using bottleneck ratios with attenuation 2 on the ProjectI
        /// and ProjectJ vectors. Averages of the current ratios over matched processes give the
        /// Processor and Disk icon scores on 7 down to 1. The higher of the two is the rule score.
        /// Per-process current-to-peer quotients feed the rank counts and the comments.
        /// </summary>
        internal int SystemSoftwareLoad(List<dtDtree> CurrProcDtrees, List<List<dtDtree>> ReverseTimeProcDtrees, List<dtDtree> PeerProcDtrees, out double SystemSoftwareLoadScore)
        {
            double SumBneck_AP = 0.0;
            double SumBneck_SP = 0.0;
            int NumAPProcs = 0;
            int NumPProcs = 0;

            List<string> AProcs = new List<string>();
            string NoPProcs = "";
            List<dtHistoCube.dtvox> APPView32Array = new List<dtHistoCube.dtvox>();
            List<tuple> BneckAP_PSP_SXP = new List<tuple>();
            List<string> PProcs = new List<string>();
            List<tuple> APBneckArray = new List<tuple>();
            List<tuple> PBneckArray = new List<tuple>();

            foreach (dtDtree CurrProcDtreesi in CurrProcDtrees)
            {
                dtDtree Dtrees = CurrProcDtreesi;
                // Every tree whose type is not processSystem is skipped, so only processSystem
                // trees are analysed and counted in NumAPProcs.
                if (Dtrees.DtProcType != processType.processSystem ||
                    Dtrees.DtProcType == processType.processUnknown)
                {
                    continue;
                }
                NumAPProcs++;
                AProcs.Add(Dtrees.DtMainModuleName);
                // The voxel first covers this tree's histograms; on a match MaxBound is applied
                // again with the peer's histograms, so both cubes below are built on the same
                // voxel.
                dtHistoCube.dtvox AppTreePlus = new dtHistoCube.dtvox((double)Dtrees.DtreeRoot.NumberOfElements);
                AppTreePlus.MaxBound(Dtrees.DtreeRoot.Histograms);
                APPView32Array.Add(AppTreePlus);

                dtDtree PeerProcDtr;
                double[,] xAppTreePlus = AppTreePlus.View32();
                bool FoundIt = false;
                foreach (dtDtree PeerProcDtreesi in PeerProcDtrees)
                {
                    PeerProcDtr = PeerProcDtreesi;
                    // The first peer with an equal name, ignoring case, is used and the search
                    // stops there.
                    if (string.Compare(Dtrees.DtMainModuleName, PeerProcDtr.DtMainModuleName, true) == 0)
                    {
                        FoundIt = true;
                        PProcs.Add(PeerProcDtr.DtMainModuleName);
                        AppTreePlus.MaxBound(PeerProcDtr.DtreeRoot.Histograms);
                        xAppTreePlus = AppTreePlus.View32();

                        dtHistoCube AppCube = new dtHistoCube(Dtrees, AppTreePlus);
                        dtHistoVect PhistoI = AppCube.ProjectI(0D);
                        double BPhistoIj = BottleneckRatio(PhistoI, 2D);
                        dtHistoVect PhistoJ = AppCube.ProjectJ(0D);
                        double BPhistoJj = BottleneckRatio(PhistoJ, 2D);
                        BneckAP_PSP_SXP.Add(new tuple(BPhistoIj, BPhistoJj, 0, 0));
                        SumBneck_AP += BPhistoIj;
                        SumBneck_SP += BPhistoJj;

                        dtHistoCube PeerProcCube = new dtHistoCube(PeerProcDtr, AppTreePlus);
                        dtHistoVect PPhistoI = PeerProcCube.ProjectI(0D);
                        double BPPhisto = BottleneckRatio(PPhistoI, 2D);
                        dtHistoVect PPhistoJ = PeerProcCube.ProjectJ(0D);
                        double BPPhistoJ = BottleneckRatio(PPhistoJ, 2D);
                        PBneckArray.Add(new tuple(BPPhisto, BPPhistoJ, 0, 0));

                        // A quotient above 1 means this process has the higher ratio than its
                        // peer; a peer ratio of 0 gives infinity when this ratio is positive,
                        // which also counts as above 1.
                        APBneckArray.Add(new tuple(BPhistoIj / BPPhisto, BPhistoJj / BPPhistoJ, 0, 0));
                        NumPProcs++;
                        break;
                    }
                }
                // Unmatched names are joined with a trailing comma and space, such as "alpha,
                // beta, ".
                if (!FoundIt) NoPProcs = NoPProcs + Dtrees.DtMainModuleName + ", ";
            }

            // Sums cover only matched processes and are divided by their number. With none
            // matched the result is 0/0 = NaN, and the icons fall back to the midpoint 4.
            SumBneck_AP /= NumPProcs;
            SumBneck_SP /= NumPProcs;

            // NumMoreAP and NumMoreAS count matched processes whose quotient exceeds 1 on the
            // processor and disk axis, written as the CPU and I/O rank.
            int NumMoreAP = 0;
            for (int i = 0; i < NumPProcs; i++)
            {
                if (APBneckArray[i].Proc > 1D) NumMoreAP = NumMoreAP + 1;
            }
            int NumMoreAS = 0; // copy of NumMoreAP for Disk
            for (int j = 0; j < NumPProcs; j++)
            {
                if (APBneckArray[j].Disk > 1D) NumMoreAS = NumMoreAS + 1;
            }

            int NumRatiosNaN = 0;
            const double LowRangeSystemSoftwareLoad = 1D;
            const double HighRangeSystemSoftwareLoad = 7D;
            double ScaleSystemSoftwareLoad = 2D;
            // Scale 2 doubles the mean ratio and clips it to 0..1 before mapping onto 7 down to 1:
            // a mean of 0.3 gives 0.6 and 7 - 0.6 * 6 = 3.4, and means of 0.5 or more score 1.
            tuple Scores = new tuple(ScaleAndScore(ScaleSystemSoftwareLoad, SumBneck_AP, HighRangeSystemSoftwareLoad, LowRangeSystemSoftwareLoad),
                                     ScaleAndScore(ScaleSystemSoftwareLoad, SumBneck_SP, HighRangeSystemSoftwareLoad, LowRangeSystemSoftwareLoad),
                                     0, 0);
            // Math.Max returns NaN if either score is NaN, so with no matched process the rule
            // score is NaN and ComputeTotal leaves it out.
            Scores.Syst = Math.Max(Scores.Proc, Scores.Disk);

            ReptXmlWriter.WriteStartElement("SystemSoftwareLoad");

            // PProcs and APBneckArray are appended together on each match, so index jj names the
            // same process in both.
            for (int jj = 0; jj < APBneckArray.Count; jj++)
            {
                WriteComment(" Ratio of Proc/Peer >1 means you used " + PProcs[jj] + " more than peers: " + APBneckArray[jj].Proc.ToString(WriteNumFormat) + " , " + APBneckArray[jj].Disk.ToString(WriteNumFormat));
            }

            ReptXmlWriter.WriteStartElement("ImplicationSection");
            WriteValueVar("NumProcesses", NumAPProcs.ToString(WriteNumFormat));
            WriteValueVar("NumPeerComparisons", NumPProcs.ToString(WriteNumFormat));
            WriteValueVar("YourPeerCpuRank", NumMoreAP.ToString(WriteNumFormat));
            WriteValueVar("YourPeerIoRank", NumMoreAS.ToString(WriteNumFormat));
            WriteValueVar("NoPeerProcesses", NoPProcs);
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("Processor", LowRangeSystemSoftwareLoad, HighRangeSystemSoftwareLoad, Scores.Proc);
            NumRatiosNaN += WriteIconMessage("Disk", LowRangeSystemSoftwareLoad, HighRangeSystemSoftwareLoad, Scores.Disk);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "UsageTrend");
            ReptXmlWriter.WriteEndElement(); // close ActionSection
            ReptXmlWriter.WriteEndElement(); // SystemSoftwareLoad message
            ReptXmlWriter.Flush();
            SystemSoftwareLoadScore = Scores.Syst;
            return NumRatiosNaN;
        }

        /// <summary>
        /// Builds a table with one row per process tree, in SortedAppDtrees order, and writes the
        /// ApplicationUsage section from it. Each row takes its icon id from a same-named peer tree
        /// or else records the peer whose per-axis Top values are closest. Each row also holds
        /// balance and bottleneck ratios, plus complement and compete sums against every earlier
        /// row. Bottleneck ratios averaged per icon id give the icons and the returned score.
        /// </summary>
        internal int TopAppRule(dtHistoCube SystemCube, List<dtDtree> SortedAppDtrees, List<dtDtree> PeerDtrees, out double TopAppScore)
        {
            List<taRow> Table = new List<taRow>();
            foreach (dtDtree Appdtd in SortedAppDtrees)
            {
                taRow ThisRow = new taRow();
                ThisRow.AppName = Appdtd.DtMainModuleName;

                ThisRow.AppVoxel = new dtHistoCube.dtvox((double)Appdtd.DtreeRoot.NumberOfElements);
                tuple AppScale = new tuple();
                // The row voxel starts from the element count and is rescaled to the tree's
                // histograms with zero shifts; it becomes the base for this row's pair
                // comparisons.
                ThisRow.AppVoxel.Rescale(Appdtd.DtreeRoot.Histograms, AppScale.Proc, AppScale.Disk, AppScale.Net);
                ThisRow.AppView32 = ThisRow.AppVoxel.View32();
                ThisRow.DtIconId = "Unknown";
                foreach (dtDtree PeerDtd in PeerDtrees)
                {
                    if (string.Compare(Appdtd.DtMainModuleName, PeerDtd.DtMainModuleName, true) == 0)
                    {
                        // The peer's icon id is also written onto the current tree object itself,
                        // not only onto the row.
                        Appdtd.DtIconId = PeerDtd.DtIconId;
                        ThisRow.DtIconId = PeerDtd.DtIconId;
                        break;
                    }
                }
                ThisRow.DtIconBestFit = "Unknown";
                if (ThisRow.DtIconId == "Unknown")
                {
                    double xlo = double.MaxValue;
                    int iPeerApp = -1;
                    int iMin = 0;

                    // Closeness to a peer is the largest per-axis factor between the two Top
                    // values, each quotient folded to 1 or more: Tops 2, 3, 4 against 4, 3, 2 give
                    // factors 2, 1, 2 and a closeness of 2. The smallest closeness wins, and a tie
                    // keeps the earlier peer.
                    foreach (dtDtree PeerDtd in PeerDtrees)
                    {
                        dtHistoCube.dtvox PeerVox = new dtHistoCube.dtvox((double)PeerDtd.DtreeRoot.NumberOfElements);
                        tuple PeerScale = new tuple();
                        PeerVox.Rescale(PeerDtd.DtreeRoot.Histograms, PeerScale.Proc, PeerScale.Disk, PeerScale.Net);
                        double[,] PeerView32 = PeerVox.View32();
                        double[] xy = new double[3];
                        for (int k = 0; k < 3; k++)
                        {
                            xy[k] = ThisRow.AppVoxel.Dim[k].Top / PeerVox.Dim[k].Top;
                            if (xy[k] < 1D) xy[k] = 1D / xy[k];
                        }
                        double maxXY = MaxOf3(xy[0], xy[1], xy[2]);

                        if (maxXY < xlo)
                        {
                            xlo = maxXY;
                            iPeerApp = iMin;
                        }
                        iMin = iMin + 1;
                    }
                    if (iPeerApp >= 0)
                        ThisRow.DtIconBestFit = PeerDtrees[iPeerApp].DtIconId;
                }
                Table.Add(ThisRow);
            }

            // For each row, comparisons are built against every tree listed before it; the
            // reference test stops the inner loop at the row's own tree, so row 0 gets none and
            // row n gets n entries.
            int iRow = 0;
            foreach (dtDtree Appdtd in SortedAppDtrees)
            {
                Table[iRow].IJComps = new List<taCol>();
                List<taCol> AnalysisView = new List<taCol>();
                foreach (dtDtree uAppdtd in SortedAppDtrees)
                {
                    if (uAppdtd == Appdtd)
                    {
                        break;
                    }
                    taCol ThisPair = new taCol();
                    // Each pair voxel is built from the row's voxel and rescaled to the earlier
                    // tree's histograms.
                    dtHistoCube.dtvox Gmm = new dtHistoCube.dtvox(Table[iRow].AppVoxel); // compress wrt app voxel
                    ThisPair.AppName = uAppdtd.DtMainModuleName;
                    tuple TempScale = new tuple();

                    Gmm.Rescale(uAppdtd.DtreeRoot.Histograms, TempScale.Proc, TempScale.Disk, TempScale.Syst);
                    ThisPair.IJVoxel = Gmm;
                    ThisPair.IJScale = new tuple(TempScale.Proc, TempScale.Disk, TempScale.Net, TempScale.Syst);
                    ThisPair.IJView32 = Gmm.View32();

                    AnalysisView.Add(ThisPair);
                }
                Table[iRow].AddIJComps(AnalysisView);
                iRow++;
            }

            int LApp = 0;
            int LL = 0;
            int LSProc = 0;
            int SAA = 0;
            int SAS = 0;
            int SSA = 0;
            int iApp = 0;
            foreach (dtDtree Appdtd in SortedAppDtrees)
            {
                // The process's attribute cube is projected onto a cube bounded by its own
                // histograms; balance is the attenuated (1) over the plain diagonal sum.
                dtHistoCube.dtvox Appdtd_DtreeRoot_HistogramsV = new dtHistoCube.dtvox((double)Appdtd.DtreeRoot.NumberOfElements);
                Appdtd_DtreeRoot_HistogramsV.MaxBound(Appdtd.DtreeRoot.Histograms);

                double[,] vo = Appdtd_DtreeRoot_HistogramsV.View32();
                dtHistoCube Appdtd_DtreeRoot_HistogramsC = new dtHistoCube(Appdtd, Appdtd_DtreeRoot_HistogramsV);
                dtHistoCube Appdtd_DtreeAttribs_copy = new dtHistoCube(Appdtd.DtreeAttribs);
                Appdtd_DtreeAttribs_copy.ProjectTo2D(Appdtd_DtreeRoot_HistogramsC);

                dtHistoVect BRdiag = Appdtd_DtreeAttribs_copy.ProjectDiagIJ(1D);
                double SsumBRdiag = BRdiag.Sum(0D);
                dtHistoVect BVdiag = Appdtd_DtreeAttribs_copy.ProjectDiagIJ(0D);
                double SsumBVdiag = BVdiag.Sum(0D);
                double BalTotalRatio = SsumBRdiag / SsumBVdiag;

                dtHistoVect BRIproj = Appdtd_DtreeAttribs_copy.ProjectI(0D);
                double SumBRIproj = BRIproj.Sum(2D);
                double SumBNCPUPARKproj = BRIproj.Sum(0D);
                double BottleneckRatio = SumBRIproj / SumBNCPUPARKproj;
                dtHistoVect BRJproj = Appdtd_DtreeAttribs_copy.ProjectJ(0D);
                double SumBRJproj = BRJproj.Sum(2D);
                double SumBNCPUPARKproj1 = BRJproj.Sum(0D);

                double BottleneckRatio1 = SumBRJproj / SumBNCPUPARKproj1;
                Table[iApp].AppCube = Appdtd_DtreeRoot_HistogramsC;

                // A tree with no elements gets the fixed 5.7 and 7.7 instead of ratios.
                if (Appdtd.DtreeRoot.NumberOfElements == 0)
                {
                    Table[iApp].BalApp = 5.7;
                    Table[iApp].BneckApp = 7.7;
                }
                else
                {
                    Table[iApp].BalApp = BalTotalRatio;
                    Table[iApp].BneckApp = Math.Max(BottleneckRatio, BottleneckRatio1);
                }
                // Applications count toward LApp and system or unknown types toward LL; any other
                // type counts toward neither.
                if (Appdtd.DtProcType == processType.processApplication)
                    LApp = LApp + 1;
                else if (Appdtd.DtProcType == processType.processSystem ||
                        Appdtd.DtProcType == processType.processUnknown)
                    LL = LL + 1;

                // Pairs are compared from the second row on; j walks IJComps in the order they
                // were built, one entry per earlier tree.
                if (iApp != 0)
                {
                    int j = 0;
                    foreach (dtDtree ojApp in SortedAppDtrees)
                    {
                        if (ojApp == Appdtd)
                        {
                            break;
                        }
                        dtHistoCube.dtvox Gmm1 = new dtHistoCube.dtvox(Table[iApp].IJComps[j].IJVoxel);

                        // Both trees of the pair are binned on the same pair voxel before Compare
                        // fills ojApp_DtreeAttribs_copy, whose plus and minus sums become the
                        // complement and compete values.
                        dtHistoCube ojApp_DtreeRoot_HistoCubewrtGmm1 = new dtHistoCube(ojApp, Gmm1);

                        dtHistoCube Appdtd_DtreeRoot_HistoCubewrtGmm1 = new dtHistoCube(Appdtd, Gmm1);
                        dtHistoCube ojApp_DtreeAttribs_copy = new dtHistoCube(ojApp.DtreeAttribs);
                        ojApp_DtreeAttribs_copy.Compare(Appdtd_DtreeRoot_HistoCubewrtGmm1, ojApp_DtreeRoot_HistoCubewrtGmm1);
                        Table[iApp].IJComps[j].IJComplements = ojApp_DtreeAttribs_copy.SumPluses();
                        Table[iApp].IJComps[j].IJCompetes = ojApp_DtreeAttribs_copy.SumMinus();

                        double ComplementSubValue = Table[iApp].IJComps[j].IJComplements - Table[iApp].IJComps[j].IJCompetes;
                        // Application pairs count as complementing (SAA) when the difference is 0
                        // or more, else competing (SAS). An application paired with a
                        // non-application in either order counts toward LSProc or SSA the same
                        // way. Two non-applications are not counted.
                        if (Appdtd.DtProcType == processType.processApplication)
                            if (ojApp.DtProcType == processType.processApplication)
                                if (ComplementSubValue >= 0) SAA = SAA + 1;
                                else SAS = SAS + 1;
                            else if (ComplementSubValue >= 0) LSProc = LSProc + 1;
                            else SSA = SSA + 1;
                        else if (ojApp.DtProcType == processType.processApplication)
                            if (ComplementSubValue >= 0) LSProc = LSProc + 1;
                            else SSA = SSA + 1;
                        j = j + 1;
                    }
                }
                iApp = iApp + 1;
            }

            int balMessages = 0;
            int bneckMessages = 0;
            string MoreThanOneAppStr = " ";
            // Names are joined with commas after a leading space, such as " a, b, c ".
            for (int oApp = 0; oApp < Table.Count; oApp++)
            {
                MoreThanOneAppStr = MoreThanOneAppStr + Table[oApp].AppName;
                if (oApp < Table.Count - 1) MoreThanOneAppStr = MoreThanOneAppStr + ", ";
                else MoreThanOneAppStr = MoreThanOneAppStr + " ";
                // Rows with balance below 0.4 and with bottleneck above 0.6 are counted; the
                // defaults 5.7 and 7.7 count as above 0.6 but never as below 0.4.
                if (Table[oApp].BalApp < 0.4) balMessages = balMessages + 1;
                if (Table[oApp].BneckApp > 0.6) bneckMessages = bneckMessages + 1;
            }

            // Distinct application pairs: 4 applications give 4 * 3 / 2 = 6; application-to-system
            // pairs are the plain product, 4 applications and 5 system processes giving 20.
            int AppSurpxPairs = LApp * (LApp - 1) / 2;
            int AppsXsysProcs = LApp * LL;

            ReptXmlWriter.WriteStartElement("ApplicationUsage");
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            for (int j = 0; j < Table.Count; j++)
            {
                string AppName = Table[j].AppName;
                string ComplementsStr = "";
                string CompetesStr = "";
                for (int oc = 0; oc < Table[j].IJComps.Count; oc++)
                {
                    // Each earlier app is listed under Complements when its complement sum is
                    // strictly larger and otherwise under Competes, with the matching sum in
                    // parentheses; the pair counts above instead treat an equal pair as
                    // complementing.
                    if (Table[j].IJComps[oc].IJComplements > Table[j].IJComps[oc].IJCompetes)
                        ComplementsStr = ComplementsStr + Table[j].IJComps[oc].AppName + "(" + Table[j].IJComps[oc].IJComplements + ") ";
                    else
                        CompetesStr = CompetesStr + Table[j].IJComps[oc].AppName + "(" + Table[j].IJComps[oc].IJCompetes + ") ";
                }
                WriteComment(j + ": " + AppName);
                WriteComment(" Complements:" + ComplementsStr);
                WriteComment(" Competes with:" + CompetesStr);
            }
            WriteValueVar("NumApps", LApp.ToString(WriteNumFormat));
            WriteValueVar("NumSystemProcs", LL.ToString(WriteNumFormat));
            WriteValueVar("NumProcessesBalanced", balMessages.ToString(WriteNumFormat));
            WriteValueVar("NumProcessesBnecked", bneckMessages.ToString(WriteNumFormat));
            WriteValueVar("TopProcessNames", MoreThanOneAppStr);
            WriteValueVar("NumAppCompares", AppSurpxPairs.ToString(WriteNumFormat));
            WriteValueVar("NumAppSysProcCompares", AppsXsysProcs.ToString(WriteNumFormat));
            WriteValueVar("NumAppsComplementOtherApps", SAA.ToString(WriteNumFormat));
            WriteValueVar("NumAppsCompeteWithOtherApps", SAS.ToString(WriteNumFormat));
            WriteValueVar("NumProcsComplementApps", LSProc.ToString(WriteNumFormat));
            WriteValueVar("NumProcsCompeteWithApps", SSA.ToString(WriteNumFormat));
            ReptXmlWriter.WriteStartElement("list");
            ReptXmlWriter.WriteAttributeString("listid", "UnknownApps");
            List<string> IconIds = new List<string>();
            List<double> IconBneckSums = new List<double>();
            List<double> IconCounts = new List<double>();
            for (int iTable = 0; iTable < Table.Count; iTable++)
            {
                string IconId = Table[iTable].DtIconId;
                // Rows without a peer-matched icon id get an UnknownApp message named after the
                // app, always written since 0.5 lies in 0..1. They are grouped under their
                // best-fit icon id, which stays "Unknown" when no peer fit.
                if (IconId == "Unknown")
                {
                    IconId = Table[iTable].DtIconBestFit;
                    WriteCondDataMessage("UnknownApp", Table[iTable].AppName, 0D, 1D, 0.5D);
                }
                // Linear search for the icon id; reaching the end means a new group that starts
                // with this row's bottleneck value and a count of 1.
                int IconIndex = 0;
                foreach (string KnownIconId in IconIds)
                {
                    if (IconId == KnownIconId)
                    {
                        break;
                    }
                    IconIndex = IconIndex + 1;
                }
                if (!(IconIndex < IconIds.Count)) // new icon id
                {
                    IconIds.Add(IconId);
                    IconBneckSums.Add(Table[iTable].BneckApp);
                    IconCounts.Add(1D);
                }
                else
                {
                    IconBneckSums[IconIndex] = IconBneckSums[IconIndex] + Table[iTable].BneckApp;
                    IconCounts[IconIndex] = IconCounts[IconIndex] + 1D;
                }
            }
            ReptXmlWriter.WriteEndElement(); // close list
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection

            ReptXmlWriter.WriteStartElement("IconSection");
            int NumRatiosNaN = 0;
            double LowRangeApplication = 1D;
            double HighRangeApplication = 9D;
            double AveBneck = 0D;
            for (int iIcon = 0; iIcon < IconIds.Count; iIcon++)
            {
                // The average bottleneck per icon maps onto 1..9 with scale 1: an average of 0.5
                // gives 1 + 0.5 * 8 = 5, and the 7.7 default clips to 1 and gives 9.
                double IconAveBneck = IconBneckSums[iIcon] / IconCounts[iIcon];
                NumRatiosNaN += WriteIconMessage(
                    IconIds[iIcon],
                    LowRangeApplication,
                    HighRangeApplication,
                    ScaleAndScore(1D, IconAveBneck, LowRangeApplication, HighRangeApplication));
                // The returned score averages the 1..9 icon scores.
                // No icons gives 0/0 = NaN, which ComputeTotal then skips.
                AveBneck += ScaleAndScore(1D, IconAveBneck, LowRangeApplication, HighRangeApplication);
            }
            AveBneck /= IconIds.Count;
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "Balance");
            WriteFormatNextRule("2", "SystemSoftwareLoad");
            WriteFormatNextRule("3", "UsageTrend");
            ReptXmlWriter.WriteEndElement(); // close ActionSection
            ReptXmlWriter.WriteEndElement(); // close ApplicationUsage
            ReptXmlWriter.Flush();

            TopAppScore = AveBneck;
            return NumRatiosNaN;
        }

        /// <summary>
        /// Writes an ApplicationUsage section with one defaulted Application icon on range 1..9,
        /// midpoint 5, and the same four next actions as TopAppRule, then sets the fixed score 5.7
        /// and returns 0.
        /// </summary>
        internal int TopAppRuleDefault(out double TopAppScore)
        {
            int NumRatiosNaN = 0;
            const double LowRangeTopApp = 1D;
            const double HighRangeTopApp = 9D;

            ReptXmlWriter.WriteStartElement("ApplicationUsage");
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            ReptXmlWriter.WriteEndElement(); // close ImplicationSection
            ReptXmlWriter.WriteStartElement("IconSection");
            NumRatiosNaN += WriteIconMessage("Application", LowRangeTopApp, HighRangeTopApp, Double.NaN);
            ReptXmlWriter.WriteEndElement(); // close IconSection
            ReptXmlWriter.WriteStartElement("ActionSection");
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "Balance");
            WriteFormatNextRule("2", "SystemSoftwareLoad");
            WriteFormatNextRule("3", "UsageTrend");
            ReptXmlWriter.WriteEndElement(); // close ActionSection
            ReptXmlWriter.WriteEndElement(); // close ApplicationUsage
            ReptXmlWriter.Flush();
            TopAppScore = 5.7D;
            return 0;
        }

        /// <summary>
        /// Holds the five rule scores, each NaN until its rule sets it, and their average in Total.
        /// The constants record each rule's score range, default and scale, the UsageTrend range
        /// running from 10 down to 0.
        /// </summary>
        internal class ntScores
        {
            /*Balance*/
            internal const double LowRangeBal = 3D;
            internal const double DefaultBal = 5.7;
            internal const double HighRangeBal = 7D;
            internal const double ScaleBal = 1D;

            /*Bottleneck*/
            internal const double LowRangeBneck = 6D;
            internal const double DefaultBneck = 7.7;
            internal const double HighRangeBneck = 10D;
            internal const double ScaleBneck = 1D;

            /*UsageTrend*/
            internal const double LowRangeUsageTrend = 10D;
            internal const double DefaultUsageTrend = 5.7;
            internal const double HighRangeUsageTrend = 0D;
            internal const double ScaleUsageTrend = 2D;

            /*SystemSoftwareLoad*/
            internal const double LowRangeSystemSoftwareLoad = 1D;
            internal const double DefaultSystemSoftwareLoad = 5.7;
            internal const double HighRangeSystemSoftwareLoad = 7D;
            internal const double ScaleSystemSoftwareLoad = 2D;

            // TopApp
            internal const double LowRangeTopApp = 1D;
            internal const double DefaultTopApp = 5.7;
            internal const double HighRangeTopApp = 9D;
            internal const double ScaleTopApp = 1D;

            // Score
            internal const double LowRangeTotal = 0D;
            /// <summary>
            /// Returned by ComputeTotal when every score is NaN.
            /// </summary>
            internal const double DefaultTotal = 5D;
            internal const double HighRangeTotal = 10D;

            internal double Bal;
            internal double Bneck;
            internal double UsageTrend;
            internal double SystemSoftwareLoad;
            internal double TopApp;
            internal double Total;

            internal ntScores()
            {
                Bal = Double.NaN;
                Bneck = Double.NaN;
                UsageTrend = Double.NaN;
                SystemSoftwareLoad = Double.NaN;
                TopApp = Double.NaN;
                Total = Double.NaN;
            }

            /// <summary>
            /// Averages only the non-NaN scores and also stores the result in Total; Bal 4 and
            /// Bneck 8.8 with the rest NaN give 6.4.
            /// </summary>
            internal double ComputeTotal()
            {
                Total = 0D;
                int NumScores = 0;
                if (!Double.IsNaN(Bal)) { Total += Bal; NumScores++; }
                if (!Double.IsNaN(Bneck)) { Total += Bneck; NumScores++; }
                if (!Double.IsNaN(UsageTrend)) { Total += UsageTrend; NumScores++; }
                if (!Double.IsNaN(SystemSoftwareLoad)) { Total += SystemSoftwareLoad; NumScores++; }
                if (!Double.IsNaN(TopApp)) { Total += TopApp; NumScores++; }
                if (NumScores > 0) Total /= NumScores;
                else Total = ntScores.DefaultTotal;
                return Total;
            }
        }

        /// <summary>
        /// Per-rule counts of values written as defaults because they were NaN. Total is their sum
        /// plus the footnote icon's count and is what WriteDtreeUserRept returns.
        /// </summary>
        internal class ntNaNs
        {
            internal int Bal;
            internal int Bneck;
            internal int UsageTrend;
            internal int SystemSoftwareLoad;
            internal int TopApp;
            internal int Total;

            public ntNaNs()
            {
            }
        }

        internal class ntDtFiles
        {
            // Count of Dtree files read in 
            internal int Curr;
            /// <summary>
            /// Element count of the system tree, or 0 when none was found; a nonzero value is the
            /// test for a found system tree.
            /// </summary>
            internal int CurrSyst;
            internal int CurrProc;
            /// <summary>
            /// Number of earlier reports kept after thinning.
            /// </summary>
            internal int PrevRept;
            /// <summary>
            /// Number of trees read from the chosen peer report.
            /// </summary>
            internal int PeerRept;
            public ntDtFiles()
            {
            }
        }

        /// <summary>
        /// Pairs the default counts with the input counts; both fields start null and
        /// WriteDtreeUserRept sets them before use.
        /// </summary>
        internal class ntUserRept
        {
            internal ntNaNs NaNs;
            internal ntDtFiles DtFiles;

            public ntUserRept()
            {
            }
        }

        /// <summary>
        /// Four numbers labelled by axis, Proc, Disk and Net, plus a combined Syst slot; the rules
        /// use it for averages, ratios, rates and scores. The empty constructor gives all zeros,
        /// which the Rescale calls pass as shifts.
        /// </summary>
        internal class tuple
        {
            internal double Proc;
            internal double Disk;
            internal double Net;
            internal double Syst;

            internal tuple()
            {
                Proc = 0.0;
                Disk = 0.0;
                Net = 0.0;
                Syst = 0.0;
            }

            internal tuple(double ci, double cj, double ck, double c3)
            {
                Proc = ci;
                Disk = cj;
                Net = ck;
                Syst = c3;
            }
        }

        /// <summary>
        /// One comparison of a row's process with an earlier process: the pair voxel and its view,
        /// the scale tuple, and the complement and compete sums that TopAppRule fills in later.
        /// </summary>
        internal class taCol
        {
            internal string AppName;
            internal double IJComplements;
            internal double IJCompetes;
            internal dtHistoCube.dtvox IJVoxel; // compressed to app
            internal double[,] IJView32;
            internal tuple IJScale; // proc,disk,net, sys are optional
        }

        /// <summary>
        /// One process in TopAppRule's table: its name, icon id from a peer or "Unknown", best-fit
        /// icon id, voxel and view, the cube it was binned on, its balance and bottleneck ratios
        /// and its comparisons with earlier rows.
        /// </summary>
        internal class taRow
        {
            internal string AppName;
            internal string DtIconId;
            internal string DtIconBestFit;
            internal dtHistoCube AppCube;
            internal dtHistoCube.dtvox AppVoxel; // compressed to app
            internal double[,] AppView32; // 2D array of bin cts
            internal double BalApp;
            internal double BneckApp;
            internal List<taCol> IJComps; // comparisons with the apps before this one

            /// <summary>
            /// Replaces the list reference rather than appending to an existing list.
            /// </summary>
            internal void AddIJComps(List<taCol> __IJComps)
            {
                IJComps = __IJComps;
            }
        }
    }
}
