/*
 * Builds an XML user report by reading decision trees from three places: the current Dtree report
 * in the working directory, earlier reports under PrevReports and the newest peer report under
 * PeerReports. It picks the current system tree and runs five rule sections: Balance, Bottlenecks,
 * UsageTrend, SystemSoftwareLoad and ApplicationUsage. Each section writes an implication, icon
 * and action element and returns a score plus a count of values that fell back to defaults. Every
 * write goes through the one XmlWriter opened by the constructor, so WriteDtreeUserRept must be
 * called once per instance, since it closes that writer. The section scores are averaged into a
 * total clamped to 0..10, and the default counts are summed into the return value.
 */
using System;

using System.Xml;
using System.IO;
using System.Collections.Generic;
using Interval;

namespace Analyzer
{
	/// <summary>
	/// Writes one report file per instance; the rule methods and the small write helpers below all
	/// append to ReptXmlWriter in call order, so the element order in the file follows the call
	/// order in WriteDtreeUserRept.
	/// </summary>
	public class DtreeUserReptWriter
	{
		/// <summary>
		/// Opened by the constructor and closed at the end of WriteDtreeUserRept; any write after
		/// that close fails, so the instance cannot produce a second report.
		/// </summary>
		public System.Xml.XmlWriter ReptXmlWriter;

		/// <summary>
		/// General .NET format with three significant digits, used for every number the report
		/// writes: 0.4567 prints as "0.457" and 1234.5 as "1.23e+03". Integer counts formatted with
		/// it also switch to exponent form from 1000 up.
		/// </summary>
		internal String WriteNumFormat = "g3";

		/// <summary>
		/// The report path is the configured directory and file name joined with a backslash;
		/// XmlWriter.Create creates or overwrites that file, and the settings indent nested
		/// elements by four spaces.
		/// </summary>
		public DtreeUserReptWriter(dtConfigInfo DtConfig)
		{
			String FN = DtConfig.DirName + "\\" + DtConfig.UserReptFileName;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "    ";
			ReptXmlWriter = XmlWriter.Create(FN, settings);
		}

		/// <summary>
		/// Holds one score per rule section plus the fixed ranges and defaults each section uses. A
		/// section's LowRange and HighRange are passed as the two ends of Score, so for UsageTrend
		/// (10 then 0) a larger ratio gives a lower score.
		/// </summary>
		internal class ntScores
		{
			internal const      double LowRangeBal             = 3.0;
			internal const      double DefaultBal              = 5.7;
			internal const      double HighRangeBal            = 7.0;
			internal const      double ScaleBal                = 1.0;
		    
			internal const      double LowRangeBneck           = 6.0;
			internal const      double DefaultBneck            = 7.7;
			internal const      double HighRangeBneck          = 10.0;
			internal const      double ScaleBneck              = 1.0;

			internal const      double LowRangeUsageTrend      = 10.0;
			internal const      double DefaultUsageTrend       = 5.7;
			internal const      double HighRangeUsageTrend     = 0.0;
			internal const      double ScaleUsageTrend         = 2.0;

			internal const      double LowRangeSystemSoftwareLoad      = 1.0;
			internal const      double DefaultSystemSoftwareLoad       = 5.7;
			internal const      double HighRangeSystemSoftwareLoad     = 7.0;
			internal const      double ScaleSystemSoftwareLoad         = 2.0;

			internal const      double LowRangeTopApp      = 1.0;
			internal const      double DefaultTopApp       = 5.7;
			internal const      double HighRangeTopApp     = 9.0;
			internal const      double ScaleTopApp         = 1.0;

			internal const      double LowRangeTotal       = 0.0;
			internal const      double DefaultTotal        = 5.0;
			internal const      double HighRangeTotal      = 10.0;

			internal double Bal;
			internal double Bneck;
			internal double UsageTrend;
			internal double SystemSoftwareLoad;
			internal double TopApp;
			internal double Total;

			/// <summary>
			/// Every score starts as NaN so that ComputeTotal can tell which sections actually
			/// produced a value.
			/// </summary>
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
			/// Averages only the section scores that are not NaN and stores the result in Total as
			/// well as returning it. Example: Bal 5.7 and Bneck 7.7 with the other three NaN gives
			/// (5.7 + 7.7) / 2 = 6.7. When all five are NaN it uses DefaultTotal, 5.0, rather than
			/// dividing by zero.
			/// </summary>
			internal double ComputeTotal()
			{
				Total = 0.0;
				int NC = 0;
				if (!Double.IsNaN (Bal)) { Total += Bal; NC++; }
				if (!Double.IsNaN (Bneck)) { Total += Bneck; NC++; }
				if (!Double.IsNaN (UsageTrend)) { Total += UsageTrend; NC++; }
				if (!Double.IsNaN (SystemSoftwareLoad)) { Total += SystemSoftwareLoad; NC++; }
				if (!Double.IsNaN (TopApp)) { Total += TopApp; NC++; }
				if (NC > 0) Total /= NC;
				else Total = ntScores.DefaultTotal; 
				return Total;
			}
		}

		/// <summary>
		/// Per-section counts of values written with a fallback because the computed value was NaN;
		/// these come from the rule methods' return values, and Total is their sum.
		/// </summary>
		internal class ntNaNs
		{
			internal int Bal;
			internal int Bneck;
			internal int UsageTrend;
			internal int SystemSoftwareLoad;
			internal int TopApp;
			internal int Total;
		}

		/// <summary>
		/// Counts shown in the report footnotes. Curr and PeerRept are tree counts read from files,
		/// and PrevRept is the number of previous reports kept. CurrSyst is the element count of
		/// the chosen system tree's root, not a tree count, and CurrProc is the number of current
		/// trees left once the system tree is removed.
		/// </summary>
		internal class ntDtFiles
		{
			internal int Curr;
			internal int CurrSyst;
			internal int CurrProc;
			internal int PrevRept;
			internal int PeerRept;
		}

		internal class ntUserRept
		{
			internal DtreeUserReptWriter.ntNaNs NaNs;
			internal DtreeUserReptWriter.ntDtFiles DtFiles;
		}

		/// <summary>
		/// Four values for processor, disk, network and a fourth combined or system slot; the
		/// parameterless constructor zeroes all four.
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

			internal tuple(double proc, double disk, double net, double syst)
			{
				Proc = proc;
				Disk = disk;
				Net = net;
				Syst = syst;
			}
		}

		/// <summary>
		/// Collects trees from the current, previous and peer reports and splits the current ones
		/// into one system tree and the process trees. It then writes the reportInfo header and the
		/// five sections in a fixed order, followed by the footnotes. Finally it closes the writer,
		/// optionally copies the file for upload, and returns the total count of defaulted values.
		/// </summary>
		public int WriteDtreeUserRept(dtConfigInfo DtConfig, dtSysInfo MySysInfo,
		                          DateTime TimestampBeforeBuildDtree, DateTime TimestampAfterBuildDtree)
		{
			DtreeUserReptWriter.ntUserRept UR = new DtreeUserReptWriter.ntUserRept();
			UR.DtFiles = new DtreeUserReptWriter.ntDtFiles();
			UR.NaNs = new DtreeUserReptWriter.ntNaNs();
			
		// Read all the Dtrees in the current directory
			String DirName = DtConfig.DirName;
			// FN is the same path the constructor opened, needed again for the upload copy after
			// the writer is closed.
			String FN = DtConfig.DirName + "\\" + DtConfig.UserReptFileName;
			List<dtDtree> CurrDtrees = new List<dtDtree> { };
			// Passing true restricts the choice to a DT file whose last write time lies between
			// the two build timestamps.
			UR.DtFiles.Curr = ReadRecentDtReport (DirName, "DT", CurrDtrees, true, TimestampBeforeBuildDtree, TimestampAfterBuildDtree);
			// A granted upload flag is turned back into a request when no current trees could be
			// read, so there is nothing to save.
			if (DtConfig.SaveDatForUpload == dtConfigInfo.SaveDatForUploadFlag.Grant && CurrDtrees.Count == 0)
				DtConfig.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
			
			List<dtDtree> SystemDtrees = new List <dtDtree> { };
			List<List<dtDtree>> ProcDtrees = new List<List<dtDtree>> {};
			// Reads every DT report under PrevReports, keeps at most ten spread over time and
			// fills SystemDtrees newest first. DirectoryInfo.GetFiles throws if that subdirectory
			// does not exist.
			UR.DtFiles.PrevRept = GatherPreviousDtReports (DirName + "\\PrevReports", 
			                                               SystemDtrees, ProcDtrees);

			List<dtDtree> PeerDtrees = new List<dtDtree> { };
			// Peer reports are matched on "PR" and, with NeedDtreeTime false, the most recently
			// written matching file is used.
			UR.DtFiles.PeerRept = ReadRecentDtReport (DirName + "\\PeerReports", "PR", PeerDtrees, 
			                                          false, TimestampBeforeBuildDtree, TimestampAfterBuildDtree);
			// The peer-report grant is likewise downgraded to a request when the peer file yielded
			// no trees.
			if (DtConfig.RequestPeerRept == dtConfigInfo.RequestPeerReptFlag.Grant && PeerDtrees.Count == 0)
				DtConfig.RequestPeerRept = dtConfigInfo.RequestPeerReptFlag.Request;
			
			dtDtree CurrSystemDtree = null;

			List<dtDtree> CurrProcDtrees = new List<dtDtree> { };
			// The system tree is the first tree with DtProcIdx -1, at least one element and a root
			// bound that is not zero on both ends. If none qualifies, the loop leaves SI equal to
			// CurrDtrees.Count.
			if (UR.DtFiles.Curr > 0)
			{
				int SI;
				for (SI = 0; SI < CurrDtrees.Count; SI++)
				{
					if (CurrDtrees[SI].DtProcIdx != -1) continue;
					if (CurrDtrees[SI].DtreeRoot.NumberOfElements == 0) continue;
					if (CurrDtrees[SI].DtreeRoot.UpperBound != 0.0 || 
					    CurrDtrees[SI].DtreeRoot.LowerBound != 0.0) break;
				}

				if (SI < CurrDtrees.Count)
				{
					CurrSystemDtree = CurrDtrees[SI];

                    // CurrProcDtrees refers to the same list as CurrDtrees, so RemoveAt also
                    // removes the system tree from CurrDtrees. Example: 5 trees with the system
                    // tree at index 2 gives CurrProc = 4.
                    CurrProcDtrees = CurrDtrees;
                    CurrProcDtrees.RemoveAt(SI);
					// CurrSyst takes the system root's element count, so it can exceed 1; later
					// checks only test it for being above zero.
					UR.DtFiles.CurrSyst = CurrSystemDtree.DtreeRoot.NumberOfElements;
					UR.DtFiles.CurrProc = CurrProcDtrees.Count;
				}
				else
				{
					UR.DtFiles.CurrSyst = 0;
                    // With no qualifying system tree every current tree counts as a process tree
                    // and CurrSyst stays 0, which later sends all sections down the default path.
                    CurrProcDtrees = CurrDtrees;
					UR.DtFiles.CurrProc = CurrProcDtrees.Count;
				}
			}
			else
			{
				UR.DtFiles.CurrSyst = 0;
				UR.DtFiles.CurrProc = 0;
			} 
		/* 	Start performing the rule analysis. There will be five main sections (rules)
			1. Balance
			2. Bottlenecks
			3. UsageTrend
			4. SystemSoftwareLoad
			5. ApplicationUsage
			Each section will have a section, an implication section, an action section,
			and an icon section. The action section will contain the other rules that
            should be considered next based on this rules results. 
            The implication section should give the results of preliminary computations 
	        designed to compare to tuples. */
			
			ReptXmlWriter.WriteStartElement("userreport","dt");
			
			// The dates use escaped slashes and colons, so they print literally as month/day/year
			// and 24-hour time whatever the current culture's separators are.
			ReptXmlWriter.WriteStartElement("reportInfo");
				ReptXmlWriter.WriteAttributeString ("reptDate", System.DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
				ReptXmlWriter.WriteAttributeString ("serialNum", MySysInfo.SerialNum);
				ReptXmlWriter.WriteAttributeString ("stag", MySysInfo.Stag);
				// Without a system tree there is no interval to report, so both interval
				// attributes carry the current time.
				if (UR.DtFiles.CurrSyst > 0)
				{
					ReptXmlWriter.WriteAttributeString("intervalStart", 
		                              CurrSystemDtree.DtIntervalStart.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
					ReptXmlWriter.WriteAttributeString("intervalEnd", 
		                              CurrSystemDtree.DtIntervalEnd.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
				}
				else
				{
					ReptXmlWriter.WriteAttributeString("intervalStart", 
		                              System.DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
					ReptXmlWriter.WriteAttributeString("intervalEnd", 
		                              System.DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));

				}
				ReptXmlWriter.WriteAttributeString ("dirname", DirName);
				ReptXmlWriter.WriteAttributeString ("versionDate", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
			ReptXmlWriter.WriteEndElement();
		// Start of the rule section
			DtreeUserReptWriter.ntScores S = new DtreeUserReptWriter.ntScores();
		
			// The full analysis needs trees in the current report, a system tree with elements and
			// at least one process tree. Otherwise all five sections write their default versions
			// with fixed scores and zero default counts.
			if (UR.DtFiles.Curr > 0 && UR.DtFiles.CurrSyst > 0 && UR.DtFiles.CurrProc > 0)
			{
				// One cube built from the system tree, with its limits taken from the maximum
				// bounds of the system histograms, feeds the Balance, Bottleneck and
				// ApplicationUsage sections.
				dtHistoCube.dtvox Lim = new dtHistoCube.dtvox (CurrSystemDtree.DtreeRoot.NumberOfElements);
				Lim.MaxBound (CurrSystemDtree.DtreeRoot.Histograms);
				dtHistoCube CurrCube = new dtHistoCube (CurrSystemDtree, Lim);
				UR.NaNs.Bal = BalanceRule (CurrCube, out S.Bal);
				UR.NaNs.Bneck = BottleneckRule (CurrCube, out S.Bneck);
				UR.NaNs.UsageTrend = UsageTrendRule (CurrSystemDtree, SystemDtrees, out S.UsageTrend);

				// SystemSoftwareLoad and ApplicationUsage compare against peer trees, so without a
				// peer report both fall back to their defaults even when the other three sections
				// ran in full.
				if (UR.DtFiles.PeerRept > 0)
				{
					UR.NaNs.SystemSoftwareLoad = SystemSoftwareLoad (CurrProcDtrees, 
					                                                 ProcDtrees, PeerDtrees, out S.SystemSoftwareLoad);
					UR.NaNs.TopApp = TopAppRule (CurrCube, CurrProcDtrees, PeerDtrees, out S.TopApp);
				}
				else
				{
					UR.NaNs.SystemSoftwareLoad = SystemSoftwareLoadDefault (out S.SystemSoftwareLoad);
				    UR.NaNs.TopApp = TopAppRuleDefault (out S.TopApp);
				}
			}
			else 
			{
				UR.NaNs.Bal = BalanceRuleDefault (out S.Bal);
				UR.NaNs.Bneck = BottleneckRuleDefault (out S.Bneck);
				UR.NaNs.UsageTrend = UsageTrendDefault (out S.UsageTrend);
				UR.NaNs.SystemSoftwareLoad = SystemSoftwareLoadDefault (out S.SystemSoftwareLoad);
				UR.NaNs.TopApp = TopAppRuleDefault (out S.TopApp);
			}			
			// The total averages whichever section scores are not NaN, so a section whose score
			// came out NaN simply drops out of the mean.
			S.Total = S.ComputeTotal ();

			// Scale 1.0 means this only clamps: an average of 11.2 would become 10 and a negative
			// one 0.
			S.Total = ScaleAndBound (DtreeUserReptWriter.ntScores.LowRangeTotal, 1.0, S.Total, DtreeUserReptWriter.ntScores.HighRangeTotal);

			// This sum is written as UnexpectedTotal; the footnote icon below can add one more.
			UR.NaNs.Total = UR.NaNs.Bal + UR.NaNs.Bneck + UR.NaNs.UsageTrend + UR.NaNs.SystemSoftwareLoad + UR.NaNs.TopApp;
		// Final score section
			ReptXmlWriter.WriteStartElement("footnotes");
				ReptXmlWriter.WriteStartElement("IconSection");
					// The system icon adds 1 to the count only if the total is NaN, in which case
					// it shows the midpoint 5.
					UR.NaNs.Total = UR.NaNs.Total + WriteIconMessage("System", ntScores.LowRangeTotal, ntScores.HighRangeTotal, S.Total);
				ReptXmlWriter.WriteEndElement();
				// These footnote values are written as attributes with the plain ToString of ints,
				// not with WriteNumFormat.
				WriteValueVar ("AnalyzedProcesses", UR.DtFiles.CurrProc.ToString());
				WriteValueVar ("AnalyzedSystem", UR.DtFiles.CurrSyst.ToString());
				WriteValueVar ("AnalyzedPreviousReports", UR.DtFiles.PrevRept.ToString());
				WriteValueVar ("AnalyzedPeers", UR.DtFiles.PeerRept.ToString());
				WriteValueVar ("UnexpectedBal", UR.NaNs.Bal.ToString());
				WriteValueVar ("UnexpectedBneck", UR.NaNs.Bneck.ToString());
				WriteValueVar ("UnexpectedUsageTrend", UR.NaNs.UsageTrend.ToString());
				WriteValueVar ("UnexpectedSystemSoftwareLoad", UR.NaNs.SystemSoftwareLoad.ToString());
				WriteValueVar ("UnexpectedTopApp", UR.NaNs.TopApp.ToString());
				WriteValueVar ("UnexpectedTotal", UR.NaNs.Total.ToString());
			ReptXmlWriter.WriteEndElement();

			// Closes the root userreport element; every section element written by the rule
			// methods sits inside it.
			ReptXmlWriter.WriteEndElement();
			
			// Flush and Close must come before File.Copy, or the copy could miss buffered content.
			ReptXmlWriter.Flush();
			ReptXmlWriter.Close();

			// The upload copy overwrites any earlier file of the same name. UPLOAD_DIR is appended
			// directly to DirName, so any separator must already be part of that constant.
			if (DtConfig.SaveUrForUpload == dtConfigInfo.SaveUrForUploadFlag.Grant)
			{
				String UploadFile = DtConfig.DirName + globalData.UPLOAD_DIR + "\\" + DtConfig.UserReptFileName;
				File.Copy (FN, UploadFile, true);
			}

			// The returned count includes the footnote icon's contribution from above.
			return UR.NaNs.Total;
		}

		/// <summary>
		/// Picks one file in the directory whose name contains ReptType and "xml" (a case-sensitive
		/// substring test), reads its trees into Dtrees and returns how many were read. It returns
		/// 0 when the directory is empty or nothing matches.
		/// </summary>
		internal int ReadRecentDtReport (String DtDirName, String ReptType, List<dtDtree> Dtrees, 
		                                 bool NeedDtreeTime,
		                                 DateTime TimestampBeforeBuildDtree,DateTime TimestampAfterBuildDtree)
		{
		// Read the Dtree file into a Dtree reader object
			DirectoryInfo DtDir = new DirectoryInfo (DtDirName);
			// GetFiles gives no ordering guarantee, so when several files qualify equally the
			// choice depends on the order it returns.
			FileInfo[] FileList = DtDir.GetFiles();
			int I = -1; 
			int Idx = -1;
			foreach (FileInfo TFile in FileList)
			{
				I++;
				if ((TFile.Name.IndexOf (ReptType) != -1) && (TFile.Name.IndexOf ("xml") != -1))
				{
					// The first match always becomes the candidate. Because & binds tighter than
					// ||, a later match replaces it either when NeedDtreeTime is false and it is
					// newer, or when NeedDtreeTime is true and its write time lies inside the
					// build window. With the window in use, the last in-window match in list order
					// wins, and an out-of-window first match stays only if nothing later falls
					// inside.
					if (Idx == -1) Idx = I;
					else if (!NeedDtreeTime & TFile.LastWriteTime > FileList[Idx].LastWriteTime || 
					         NeedDtreeTime & TimestampBeforeBuildDtree <= TFile.LastWriteTime & TFile.LastWriteTime <= TimestampAfterBuildDtree) 
						Idx = I;
				}
			}			          
			// I < 0 means the directory held no files at all; Idx < 0 means files existed but none
			// matched the name test.
			if (I < 0 | Idx < 0) return 0;
			string NFN = DtDirName + "\\" + FileList[Idx].Name;
			DtreeRead DtReader = new DtreeRead (NFN);
			dtSysInfo SysInfo;
			dtDtreeStatistics S = new dtDtreeStatistics ();
			DateTime BldTime;
			// The system info, build time and statistics filled by ReadDtree are not used here;
			// only the trees added to Dtrees matter.
			DtReader.ReadDtree (Dtrees, out SysInfo, out BldTime, NeedDtreeTime, ref S);
			return (Dtrees.Count);
		}


		/// <summary>
		/// Reads every DT xml file in the directory and orders the reports newest first by the
		/// first tree's DtIntervalStart. It thins them to at most ten spread over the covered time
		/// span and deletes the files of the rest from disk. It then moves each kept report's
		/// system tree into SystemDtrees and returns the number of reports kept.
		/// </summary>
		internal int GatherPreviousDtReports (String PrevDtDirName, List<dtDtree> SystemDtrees,
		                                      List<List<dtDtree>> ProcDtrees)
		{
			List<List<dtDtree>> ReverseTimeDtrees = new List<List<dtDtree>> {};
			List<FileInfo> ReverseTimeDtFiles = new List<FileInfo> {};
			DirectoryInfo DtDir = new DirectoryInfo (PrevDtDirName);
			FileInfo[] FileList = DtDir.GetFiles();
			int NewSize = 0;
			foreach (FileInfo TFile in FileList)
			{
				if ((TFile.Name.IndexOf ("DT") != -1) && (TFile.Name.IndexOf ("xml") != -1))
				{
					DtreeRead DtReader = new DtreeRead (PrevDtDirName + "\\" + TFile.Name);
					List<dtDtree> Dtrees = new List<dtDtree> {};
					dtSysInfo SysInfo = new dtSysInfo ();
					dtDtreeStatistics S = new dtDtreeStatistics ();
					DateTime BldTime = System.DateTime.Now;
					bool NeedDtreeTime = true;
					DtReader.ReadDtree (Dtrees, out SysInfo, out BldTime, NeedDtreeTime, ref S);
					// Files that yield no trees are ignored: they are neither ordered, kept nor
					// deleted.
					if (Dtrees.Count > 0) 
					{
					// Find the move to put this 
						int I = 0;
						// Finds the first existing report that starts earlier than the new one and
						// inserts in front of it. Example: starts [10:00, 08:00] and a new 09:00
						// gives I = 1 and [10:00, 09:00, 08:00]. An equal start goes after the
						// existing one.
						foreach (List<dtDtree> P in ReverseTimeDtrees)
						{
							if (Dtrees[0].DtIntervalStart > P[0].DtIntervalStart) break;
							I++;
						}
						ReverseTimeDtrees.Insert (I, Dtrees);
						// The file list is inserted at the same index, so both lists stay aligned
						// and the deletion step below removes the right files.
						ReverseTimeDtFiles.Insert (I, TFile);
						NewSize++;
					}
				}
			}
		// Maybe I should only use 10 reports. If there are more than 10, delete extra in temporal straddle
			if (ReverseTimeDtrees.Count > 0)
			{
				// Spreads ten test times evenly from the newest start down to the oldest and keeps
				// the report nearest to each one. Example: a 90-minute span gives a 10-minute
				// step, and the test times run from the newest start back to the oldest. Two test
				// times can pick the same report, so fewer than ten may be kept.
				int D = 10;
				int LargestI = 0; 
				DateTime LargestTime = ReverseTimeDtrees[LargestI][0].DtIntervalStart;
				int SmallestI = ReverseTimeDtrees.Count-1; 
				DateTime SmallestTime = ReverseTimeDtrees[SmallestI][0].DtIntervalStart;
				List<bool> IsOK = new List<bool> {};
				foreach (List<dtDtree> P in ReverseTimeDtrees) {IsOK.Add (false);}
				int KeepCount = 0;
				TimeSpan Diff = LargestTime - SmallestTime;
				double Mins = Diff.TotalMinutes/(D-1.0);
				Diff = TimeSpan.FromMinutes (Mins);
				// With one report, or with all starts equal, the step is zero: the body runs once
				// for the single time and the check at the end of the loop stops it.
				for (DateTime TestTime = LargestTime; TestTime >= SmallestTime; TestTime -= Diff)
				{
					if (KeepCount >= D) break;
					TimeSpan BestDiff = TimeSpan.MaxValue;
					int Idx = 0;
					int BestIdx = -1;
					foreach (List<dtDtree> P in ReverseTimeDtrees)
					{
						BestIdx++;
						TimeSpan TestDiff = TestTime - P[0].DtIntervalStart;
						// The strict < keeps the earlier index on a tie, so between two equally
						// distant reports the newer one is chosen.
						if (Math.Abs (TestDiff.TotalMinutes) < Math.Abs (BestDiff.TotalMinutes))
						{
							BestDiff = TestDiff;
							Idx = BestIdx;
						}
					}
					// Only a first pick raises KeepCount, so repeated picks of one report do not
					// use up the ten slots.
					if (! IsOK[Idx])
					{
						KeepCount++;
						IsOK[Idx] = true;
					}
					// Guards against an endless loop, since a zero step would never move TestTime
					// below SmallestTime.
					if (Diff <= TimeSpan.Zero) break;
				}
                // Kept reports are copied over in their newest-first order; every report not
                // picked has its file deleted, so later runs see only the thinned set.
                List<List<dtDtree>> NewReverseTimeDtrees = new List<List<dtDtree>>();
                int L = 0;
                foreach (List<dtDtree> P in ReverseTimeDtrees)
                {
                    if (IsOK[L])
                        NewReverseTimeDtrees.Add(P);
                    else
                        ReverseTimeDtFiles[L].Delete(); // Just delete them, may as well
                    L++;
                }
                ReverseTimeDtrees = NewReverseTimeDtrees;
			}
            // NewSize is recounted so the return value and the loop below reflect only the kept
            // reports.
            NewSize = ReverseTimeDtrees.Count;
            int Sz0;
            // The system tree is taken as the first tree with DtProcIdx of -1 that has elements;
            // a report with none adds no system tree, so
            // SystemDtrees can be shorter than the kept report count.
            for (Sz0 = 0; Sz0 < NewSize; Sz0++)
            {
                int SI;
                // Unlike the selection for the current report, this search does not check the root
                // bounds; it stops at the first tree with DtProcIdx -1 that has elements.
                for (SI = 0; SI < ReverseTimeDtrees[Sz0].Count; SI++)
                {
                    if (ReverseTimeDtrees[Sz0][SI].DtProcIdx != -1) continue;
                    if (ReverseTimeDtrees[Sz0][SI].DtreeRoot.NumberOfElements != 0) break;
                }
                if (SI < ReverseTimeDtrees[Sz0].Count)
                {
                    SystemDtrees.Add(ReverseTimeDtrees[Sz0][SI]);
                    // Removing the system tree leaves each kept report's list holding only its
                    // process trees.
                    ReverseTimeDtrees[Sz0].RemoveAt(SI);
                }
            }
			ProcDtrees = ReverseTimeDtrees;
			return NewSize;
		}

		/// <summary>
		/// Writes a format element and a value element that share the same id, each holding its
		/// text padded with a space on both sides.
		/// </summary>
		internal void WriteFormatValue (string id, string format, string value)
		{
			ReptXmlWriter.WriteStartElement ("format");
				ReptXmlWriter.WriteAttributeString ("id", id);
				ReptXmlWriter.WriteValue (" " + format + " ");
			ReptXmlWriter.WriteEndElement();
			ReptXmlWriter.WriteStartElement ("value");
				ReptXmlWriter.WriteAttributeString ("id", id);
				ReptXmlWriter.WriteValue (" " + value + " ");
			ReptXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Same as WriteFormatValue, but the value element also carries the variable name as an
		/// attribute.
		/// </summary>
		internal void WriteFormatVarValue (string id, string format, string var, string value)
		{
			ReptXmlWriter.WriteStartElement ("format");
				ReptXmlWriter.WriteAttributeString ("id", id);
				ReptXmlWriter.WriteValue (" " + format + " ");
			ReptXmlWriter.WriteEndElement();
			ReptXmlWriter.WriteStartElement ("value");
				ReptXmlWriter.WriteAttributeString ("id", id);
				ReptXmlWriter.WriteAttributeString ("variable", var);
				ReptXmlWriter.WriteValue (" " + value + " ");
			ReptXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Puts the value as padded element text, whereas WriteValueVar puts it in an attribute.
		/// </summary>
		internal void WriteValueVarElement (string var, string value)
		{
			ReptXmlWriter.WriteStartElement ("value");
				ReptXmlWriter.WriteAttributeString ("variable", var);
				ReptXmlWriter.WriteValue (" " + value + " ");
			ReptXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes a value element whose variable and value are both attributes, with the string
		/// written as given.
		/// </summary>
		internal void WriteValueVar (string var, string value)
		{
			ReptXmlWriter.WriteStartElement ("value");
				ReptXmlWriter.WriteAttributeString ("variable", var);
				ReptXmlWriter.WriteAttributeString ("value", value);
			ReptXmlWriter.WriteEndElement();
		}

        /// <summary>
        /// Writes value in WriteNumFormat, or defaultvalue when value is NaN, and returns 1 only in
        /// the NaN case; these returns are what the sections add into their default counts.
        /// Example: NaN with default 30 writes value="30" and returns 1.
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
        /// Writes the message only when min &lt;= value &lt; max. Because the ranges are half-open,
        /// callers that pass adjacent ranges get exactly one message for any value inside the
        /// overall range. A NaN value, or one outside every range, writes none. Example: 0.5 with
        /// the ranges [0,0.5) and [0.5,1) writes only the second.
        /// </summary>
        internal void WriteCondDataMessage(string messageid, string text, double min, double max, double value)
        {
            if (!(min <= value && value < max)) 
                return;
            ReptXmlWriter.WriteStartElement("message");
            ReptXmlWriter.WriteAttributeString("messageid", messageid);
            ReptXmlWriter.WriteAttributeString("text", text);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));
            ReptXmlWriter.WriteEndElement();          
        }

		/// <summary>
		/// Writes a message with no range test; unlike WriteCondDataMessage, the value is taken as
		/// a ready-made string.
		/// </summary>
		internal void WriteDataMessage (string message, double min, double max, string value)
		{
			ReptXmlWriter.WriteStartElement ("message");
				ReptXmlWriter.WriteAttributeString ("messageid", message);
				ReptXmlWriter.WriteAttributeString ("min", min.ToString(WriteNumFormat));
				ReptXmlWriter.WriteAttributeString ("max", max.ToString(WriteNumFormat));
				ReptXmlWriter.WriteAttributeString ("value", value);
			ReptXmlWriter.WriteEndElement();
		}

        /// <summary>
        /// Writes an icon with its range. A NaN value is replaced by the range midpoint, marked
        /// isDefault="true", and counted with a return of 1. Example: the Balance range 3..7 gives
        /// a default of 5.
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
                ReptXmlWriter.WriteAttributeString("value", ((min + max) / 2.0).ToString(WriteNumFormat));
                ReptXmlWriter.WriteAttributeString("isDefault", "true");
                ReptXmlWriter.WriteEndElement();
                return 1;
            }
        }

		/// <summary>
		/// The green and red range strings are joined into one padded text node.
		/// </summary>
		internal void WriteFormatScore (string GrnRange, string RedRange)
		{
			ReptXmlWriter.WriteStartElement ("scorerange");
				ReptXmlWriter.WriteValue (" " + GrnRange + " " + RedRange + " ");
			ReptXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// The rule name goes to actionid and the id string to priority; the sections list their
		/// follow-up rules from "0" upward.
		/// </summary>
		internal void WriteFormatNextRule (string id, string rule)
		{
			ReptXmlWriter.WriteStartElement ("action");
				ReptXmlWriter.WriteAttributeString ("actionid", rule);
				ReptXmlWriter.WriteAttributeString ("priority", id);
			ReptXmlWriter.WriteEndElement();
		}

		internal void WriteComment(string Comment)
		{
			ReptXmlWriter.WriteComment (Comment);
		}

		/// <summary>
		/// Clamps Ratio to 0..1 and moves that fraction of the way from LowerEnd to HigherEnd, so
		/// passing a larger LowerEnd reverses the direction. Example: Score(0.25, 7, 3) = 7 + 0.25
		/// * (3 - 7) = 6. A NaN ratio passes both clamps unchanged and returns NaN, which the icon
		/// writer then replaces with its default.
		/// </summary>
		internal double Score (double Ratio, double LowerEnd, double HigherEnd)
		{
			double R = Ratio;
			if (R <= 0.0) R = 0.0; 
			if (R >= 1.0) R = 1.0;
			double DeltaScore = R * (HigherEnd-LowerEnd);
			double S = LowerEnd + DeltaScore;
			return S;
		}

		/// <summary>
		/// First scales the ratio and clamps it to 0..1, then maps it onto the score range.
		/// Example: scale 2 and ratio 0.3 give 0.6, and a ratio of 0.5 or more already reaches the
		/// far end.
		/// </summary>
		internal double ScaleAndScore (double Scale, double Ratio, double LowerEnd, double HigherEnd)
		{
			double ScaledRatio = ScaleAndBound (0.0, Scale, Ratio, 1.0);
			double Sc = Score (ScaledRatio, LowerEnd, HigherEnd);
			return Sc;
		}

		/// <summary>
		/// Writes an empty implication, a default system icon and the follow-up actions, then
		/// reports the fixed DefaultBal of 5.7. It returns 0, so the 1 from the default icon stays
		/// in the local count and never reaches UnexpectedBal.
		/// </summary>
		internal int BalanceRuleDefault (out double BalanceScore)
		{
			int NaNs = 0;
            double LowerEnd = ntScores.LowRangeBal;    // First is of Bal
            double HigherEnd = ntScores.HighRangeBal;  // Last is of Bal
			ReptXmlWriter.WriteStartElement ("Balance");
			
			ReptXmlWriter.WriteStartElement ("ImplicationSection");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("System", LowerEnd, HigherEnd, Double.NaN);
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "Bottlenecks");
				WriteFormatNextRule ("1", "ApplicationUsage");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteEndElement ();

			ReptXmlWriter.Flush();
			BalanceScore = ntScores.DefaultBal;
			return 0;
		}

		/// <summary>
		/// Derives three ratios from the system cube, each a projection summed with the parameter
		/// 1.0 divided by the same projection summed with 0.0. The processor+disk ratio becomes the
		/// section score; the disk and network ratios are written as rounded percentages.
		/// </summary>
		internal int BalanceRule (dtHistoCube SC, out double BalanceScore)
		{
            double LowerEnd = ntScores.LowRangeBal;
			double HigherEnd = ntScores.HighRangeBal;
			
			double DefaultBal = ntScores.DefaultBal;
			// 5.7 / (7 - 3) = 1.425, the value written in place of either percentage when it is
			// NaN.
			double ScaleOffset = DefaultBal/(HigherEnd - LowerEnd);

// Interval times for cpu + disk
			dtHistoVect PDp1 = SC.ProjectAttenIJK (1.0); // Attenuate to get done with proc+disk
			double N0 = PDp1.Sum (0); // How much cpu+disk in intervals where cpu+disk
			dtHistoVect PDPIDIp1 = SC.ProjectAttenIJK (0.0);
			double D0 = PDPIDIp1.Sum (0);
			
			// A zero denominator gives NaN (0/0) or infinity. A NaN score then shows as the
			// default icon; an infinite ratio is clamped by Score to the low end.
			double BalCPUDisk = N0/D0;
		
			int NaNs = 0;
			// The ends are passed high first, so the score falls as the ratio rises: 0 gives 7, 1
			// gives 3 and 0.5 gives 5.
			BalanceScore = Score (BalCPUDisk, HigherEnd, LowerEnd);

			dtHistoSquare PcDk = SC.ProjectIJ (1.0);
			dtHistoVect PtPcDk = PcDk.ProjectIJ (1.0);
			double N1 = PtPcDk.Sum (0);
			dtHistoVect PtPtPcDk = PcDk.ProjectIJ(0.0);
			double D1 = PtPtPcDk.Sum (0);
			
			double BalDiskTot = N1/D1;
            // Converts the ratio to a whole percentage, so 0.456 becomes 46; Math.Round keeps NaN
            // as NaN, which triggers the default below.
            double PctBalDiskTot = Math.Round(100.0 * BalDiskTot);

			dtHistoSquare PkIt = SC.ProjectIK (1.0);
			dtHistoVect PkPkIt = PkIt.ProjectIJ (1.0);
			double N2 = PkPkIt.Sum (0);
			dtHistoVect PkPkPkIt = PkIt.ProjectIJ(0.0);
			double D2 = PkPkPkIt.Sum (0);
			
			double BalNetTot = N2/D2;
            double PctBalNetTot = Math.Round(100.0 * BalNetTot);

		// Create the balance rule section
			ReptXmlWriter.WriteStartElement ("Balance");

			// The two conditional messages cover [0.5,1) and [0,0.5), so a ratio of exactly 1.0 or
			// one outside 0..1 writes neither.
			ReptXmlWriter.WriteStartElement ("ImplicationSection");
                WriteCondDataMessage("SystemBalance", "SystemBalanceGood", 0.5, 1.0, BalCPUDisk);
                WriteCondDataMessage("SystemBalance", "SystemBalanceSoSo", 0.0, 0.5, BalCPUDisk);
                NaNs = NaNs + WriteValueVar("BalanceProcDisk", PctBalDiskTot, ScaleOffset);
                NaNs = NaNs + WriteValueVar("BalanceProcNet", PctBalNetTot, ScaleOffset);
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("IconSection");
				// Only this icon's default adds to NaNs here; the two percentages can add one
				// each.
				NaNs = NaNs+WriteIconMessage ("System", LowerEnd, HigherEnd, BalanceScore);
			ReptXmlWriter.WriteEndElement ();					
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "Bottlenecks");
				WriteFormatNextRule ("1", "ApplicationUsage");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteEndElement ();

			ReptXmlWriter.Flush();
			return NaNs;
		}
		
		/// <summary>
		/// Writes the Bottlenecks section with three default icons and the fixed DefaultBneck
		/// score, returning 0 like the other defaults except TopAppRuleDefault.
		/// </summary>
		internal int BottleneckRuleDefault (out double BottleneckScore)
		{
			int NaNs = 0;
            double LowerEnd = ntScores.LowRangeBneck;  // First is of Bneck
            double HigherEnd = ntScores.HighRangeBneck;  // Last is of Bneck

			ReptXmlWriter.WriteStartElement ("Bottlenecks");

			ReptXmlWriter.WriteStartElement ("ImplicationSection");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Processor", LowerEnd, HigherEnd, Double.NaN);
				NaNs = NaNs+WriteIconMessage ("Disk", LowerEnd, HigherEnd, Double.NaN);
				NaNs = NaNs+WriteIconMessage ("Network", LowerEnd, HigherEnd, Double.NaN);
			ReptXmlWriter.WriteEndElement ();					
		
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "SystemSoftwareLoad");
				WriteFormatNextRule ("1", "ApplicationUsage");
				WriteFormatNextRule ("2", "Balance");
				WriteFormatNextRule ("3", "UsageTrend");
			ReptXmlWriter.WriteEndElement ();

			ReptXmlWriter.WriteEndElement();						

			ReptXmlWriter.Flush();
			BottleneckScore = ntScores.DefaultBneck;
			return 0;
		}

		/// <summary>
		/// For each of the processor, disk and network axes it divides the projection summed with
		/// 1.0 by the same projection summed with 0.0. The largest of the three ratios decides both
		/// the reported bottleneck type and the section score.
		/// </summary>
		internal int BottleneckRule (dtHistoCube SC, out double BottleneckScore)
		{
			dtHistoVect PcD = SC.ProjectI (0.0);

			double BnCpuN = PcD.Sum (1.0);
			double BnCpuD = PcD.Sum (0.0);
			double BneckProc = (BnCpuN / BnCpuD);        
		    double PctBneckProc = Math.Round(100.0 * BneckProc);

			dtHistoVect PtDk = SC.ProjectJ (0.0);

			double BnDiskN = PtDk.Sum (1.0);
			double BnDiskD = PtDk.Sum (0.0);
			double BneckDisk = BnDiskN/BnDiskD;
            double PctBneckDisk = Math.Round(100.0 * BneckDisk);
			
			dtHistoVect PkIt = SC.ProjectK (0.0);

			double BnNetN = PkIt.Sum (1.0);
			double BnNetD = PkIt.Sum (0.0);
			double BneckNet = BnNetN/BnNetD;
            double PctBneckNet = Math.Round(100.0 * BneckNet);

			double BottleneckType = 0.0;
			double BottleneckAmnt = 0.0;
			BottleneckAmnt = this.MaxOf3 (BneckProc, BneckDisk, BneckNet);
			// The equality tests run processor first, so on a tie the processor wins, then the
			// disk.
			if (BottleneckAmnt == BneckProc) BottleneckType = -1.0; // Processor bottleneck
			else if (BottleneckAmnt == BneckDisk) BottleneckType = 0.0; // Disk bottleneck
			else if (BottleneckAmnt == BneckNet) BottleneckType = 1.0; // Network bottleneck
			// Below 0.6 gives -1, below 0.8 gives 0, otherwise 1. Example: a largest ratio of 0.7
			// gives 0, which writes SomewhatBneck.
			double BottleneckLevel = Select1Of3Outcomes (0.6, BottleneckAmnt, 0.8);
			

			int NaNs = 0;
            double LowerEnd = ntScores.LowRangeBneck;  // First is of Bneck
            double HigherEnd = ntScores.HighRangeBneck;  // Last is of Bneck
			// Ratios map linearly onto 6..10 after clamping to 0..1. Example: 0.5 gives 6 + 0.5 *
			// 4 = 8.
			double ScoreProc = Score (BneckProc, LowerEnd, HigherEnd);
			double ScoreDisk = Score (BneckDisk, LowerEnd, HigherEnd);
			double ScoreNet = Score (BneckNet, LowerEnd, HigherEnd);
			double ScoreBottleneckAmnt = Score (BottleneckAmnt, LowerEnd, HigherEnd);

			// 7.7 / (10 - 6) = 1.925, written in place of any percentage that is NaN.
			double ScaleOffset = ntScores.DefaultBneck / (ntScores.HighRangeBneck - ntScores.LowRangeBneck);

			ReptXmlWriter.WriteStartElement ("Bottlenecks");
			
			ReptXmlWriter.WriteStartElement ("ImplicationSection");
				NaNs = NaNs + WriteValueVar("BneckProc", PctBneckProc, ScaleOffset);
				NaNs = NaNs + WriteValueVar("BneckDisk", PctBneckDisk, ScaleOffset);
				NaNs = NaNs + WriteValueVar("BneckNet", PctBneckNet, ScaleOffset);
                // The three type codes -1, 0 and 1 each fall into exactly one of the ranges
                // [-10,-0.5), [-0.5,0.5) and [0.5,10), so exactly one type message and one amount
                // message are written.
                WriteCondDataMessage("BottleneckType", "ProcIsBneck", -10, -0.5, BottleneckType);
                WriteCondDataMessage("BottleneckType", "DiskIsBneck", -0.5, 0.5, BottleneckType);
                WriteCondDataMessage("BottleneckType", "NetIsBneck", 0.5, 10, BottleneckType);
                WriteCondDataMessage("BottleneckAmnt", "NotMajorBneck", -10, -0.5, BottleneckLevel);
                WriteCondDataMessage("BottleneckAmnt", "SomewhatBneck", -0.5, 0.5, BottleneckLevel);
                WriteCondDataMessage("BottleneckAmnt", "MajorBneck", 0.5, 10, BottleneckLevel);
			ReptXmlWriter.WriteEndElement ();					
			
			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Processor", LowerEnd, HigherEnd, ScoreProc);
				NaNs = NaNs+WriteIconMessage ("Disk", LowerEnd, HigherEnd, ScoreDisk);
				NaNs = NaNs+WriteIconMessage ("Network", LowerEnd, HigherEnd, ScoreNet);
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("ActionSection");
			WriteFormatNextRule ("0", "SystemSoftwareLoad");
			WriteFormatNextRule ("1", "ApplicationUsage");
			WriteFormatNextRule ("2", "Balance");
			WriteFormatNextRule ("3", "UsageTrend");
			ReptXmlWriter.WriteEndElement ();

			ReptXmlWriter.WriteEndElement();						

			ReptXmlWriter.Flush();
			// The section score is the mapped largest ratio, not an average of the three icons.
			BottleneckScore = ScoreBottleneckAmnt;
			return (NaNs);
		}

		/// <summary>
		/// Writes a FactSection reporting zero previous reports, an empty implication, three
		/// default icons and the fixed DefaultUsageTrend score.
		/// </summary>
		internal int UsageTrendDefault (out double UsageTrendScore)
		{
			int NaNs = 0;
            double LowerEnd = ntScores.LowRangeUsageTrend;  // First is of UsageTrend
            double HigherEnd = ntScores.HighRangeUsageTrend;  // Last is of UsageTrend
			
			ReptXmlWriter.WriteStartElement ("UsageTrend");
			
			ReptXmlWriter.WriteStartElement ("FactSection");
				int NumAxPrev = 0;
				WriteValueVar ("NumberOfReports", NumAxPrev.ToString(WriteNumFormat));
			ReptXmlWriter.WriteEndElement ();
			
			ReptXmlWriter.WriteStartElement ("ImplicationSection");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Processor", LowerEnd, HigherEnd, Double.NaN);
				NaNs = NaNs+WriteIconMessage ("Disk", LowerEnd, HigherEnd, Double.NaN);
				NaNs = NaNs+WriteIconMessage ("Network", LowerEnd, HigherEnd, Double.NaN);
			ReptXmlWriter.WriteEndElement ();					
		
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "SystemSoftwareLoad");
				WriteFormatNextRule ("1", "ApplicationUsage");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteEndElement ();						
			ReptXmlWriter.Flush();						

			UsageTrendScore = ntScores.DefaultUsageTrend;
			return 0;
		}
		
		/// <summary>
		/// Estimates how fast processor, disk and network usage grow and how long the remaining
		/// headroom lasts. It compares the current system tree with up to five previous system
		/// trees that are at least 14 days apart from one another. The result is written as
		/// headroom, time-to-full, rate values and per-report trend messages; the combined score is
		/// returned.
		/// </summary>
		internal int UsageTrendRule (dtDtree CurrSystemDtree, List<dtDtree> ReverseTimeSystemDtrees, out double UsageTrendScore)
		{
			int NumberPreviousReports = 5; // Arbitrarily set this to 5
            List<dtDtree> DtSyst = new List<dtDtree>();
			DtSyst.Add (CurrSystemDtree);
			List<DateTime> Times = new List<DateTime> {};
			Times.Add (DtSyst[0].DtIntervalStart);
			List<System.TimeSpan> Diff = new List<System.TimeSpan> {};
			Diff.Add (new System.TimeSpan());
			// TopVox starts from the current system tree and is later rescaled with each accepted
			// previous tree; every cube below is built on it so all reports share the same limits.
			dtHistoCube.dtvox TopVox = new dtHistoCube.dtvox (DtSyst[0].DtreeRoot.NumberOfElements, DtSyst[0].DtreeRoot.Histograms);
			TopVox.View32();
			int KeepCount = 0;
			int D = NumberPreviousReports;
			List<bool> IsOK = new List<bool> {};
			int I = 0;
			// LargestTime is the current report's start. SmallestTime becomes the oldest previous
			// start when there is one, and otherwise stays equal, so the sampling loop does not
			// run and IsOK is never indexed while empty.
			DateTime LargestTime = DtSyst[I].DtIntervalStart;
			int SmallestI = I;
			DateTime SmallestTime = DtSyst[SmallestI].DtIntervalStart;
			if (ReverseTimeSystemDtrees.Count >= 1)
			{
				foreach (dtDtree P in ReverseTimeSystemDtrees) {IsOK.Add (false);}
				SmallestI = ReverseTimeSystemDtrees.Count-1;
				SmallestTime = ReverseTimeSystemDtrees[SmallestI].DtIntervalStart;
			}
			TimeSpan Diff0 = LargestTime - SmallestTime;
			// The span is cut into D - 1 = 4 steps, giving five test times, but the strict > in
			// the loop skips the oldest start itself as a test time.
			double Mins = Diff0.TotalMinutes/(D-1.0);
			Diff0 = TimeSpan.FromMinutes (Mins);
			for (DateTime TestTime = LargestTime; TestTime > SmallestTime; TestTime -= Diff0)
			{
				if (KeepCount >= D) break;
				TimeSpan BestDiff = TimeSpan.MaxValue;
				int Idx = 0;
				int BestIdx = -1;
				foreach (dtDtree P in ReverseTimeSystemDtrees)
				{
					BestIdx++;
					TimeSpan TestDiff = TestTime - P.DtIntervalStart;
					if (Math.Abs (TestDiff.TotalMinutes) < Math.Abs (BestDiff.TotalMinutes))
					{
						BestDiff = TestDiff;
						Idx = BestIdx;
					}
				}
				// As in GatherPreviousDtReports, repeated picks of one tree do not raise
				// KeepCount.
				if (! IsOK[Idx])
				{
					KeepCount++;
					IsOK[Idx] = true;
				}
			}
			int NP = -1;
			KeepCount = 0;
			foreach (dtDtree P in ReverseTimeSystemDtrees)
			{
				if (KeepCount >= D) break;
				NP++;
				if (IsOK[NP])
				{
					// A marked tree is accepted only if it starts at least 14 days before the last
					// accepted start. Example: current start on day 30, marked trees on days 20,
					// 10 and 0: day 20 is 10 days away and skipped, day 10 is 20 days away and
					// accepted, day 0 is 10 days after that and skipped.
					TimeSpan Dff = Times[Times.Count-1] - P.DtIntervalStart;
					if (Dff >= TimeSpan.FromDays (14)) 
                    {
						KeepCount++; 
                        DtSyst.Add (P);
                        Times.Add (P.DtIntervalStart);
                        // Diff[J] stores the gap in days to the previously accepted report, which
                        // later turns each relative change into a per-day rate.
                        Diff.Add (Dff);

						tuple Ratios = new tuple ();
						TopVox.Rescale (P.DtreeRoot.Histograms, Ratios.Proc, Ratios.Disk, Ratios.Net);
						TopVox.View32();

					}
				}
			}			
			dtHistoCube SCube = new dtHistoCube (DtSyst[0], TopVox);
			// Entry 0 of RatiosList and TopInfoList holds the current report's averages and the
			// cube's top values, which the headroom calculation uses.
			tuple TopRatios = GetAverages (SCube);
			List<tuple> RatiosList = new List<tuple> {};
			RatiosList.Add (new tuple (TopRatios.Proc, TopRatios.Disk, TopRatios.Net, 0.0));
			List<tuple> TopInfoList = new List<tuple> {};
			TopInfoList.Add (new tuple (SCube.Top[SCube.ProcDim], SCube.Top[SCube.DiskDim], SCube.Top[SCube.NetDim], 0.0));
			List<tuple> FullList = new List<tuple> {};
			//                         Proc, Disk, Net, Syst
			FullList.Add (new tuple (1   ,   1,   1,   1   )); // Header
			List<tuple> RptsList = new List<tuple> {};
			RptsList.Add (new tuple (0.0,   0.0, 0.0, 0.0)); // Header
			for (int J = 1; J < Times.Count; J++)
			{
				dtDtree DtFileI = DtSyst[J];
				dtHistoCube SCubeI = new dtHistoCube (DtFileI, TopVox);
				tuple Ratios1 = GetAverages (SCubeI);
				Ratios1.Syst = 0.0;
				// The relative change from the older report J to the next newer accepted one is
				// (newer - older) / older. Example: averages 0.6 and 0.5 give 0.2. Syst takes the
				// largest of the three changes.
				tuple DiffI = new tuple ((RatiosList[RatiosList.Count-1].Proc - Ratios1.Proc)/Ratios1.Proc,
				                         (RatiosList[RatiosList.Count-1].Disk - Ratios1.Disk)/Ratios1.Disk,
				                         (RatiosList[RatiosList.Count-1].Net - Ratios1.Net)/Ratios1.Net, 0.0);
				DiffI.Syst = this.MaxOf3 (DiffI.Proc, DiffI.Disk, DiffI.Net);
				FullList.Add (new tuple (DiffI.Proc, DiffI.Disk, DiffI.Net, DiffI.Syst));
				RatiosList.Add (Ratios1);
				double TimeFactor = Diff[J].TotalDays;
				// Dividing by the gap in days gives a rate per day. Example: a 0.2 change over 20
				// days is 0.01 per day.
				RptsList.Add (new tuple (DiffI.Proc/TimeFactor, DiffI.Disk/TimeFactor, DiffI.Net/TimeFactor, DiffI.Syst/TimeFactor));
			}
			//                       proc, disk, net, system
			tuple MinRate = new tuple (0.001, 0.001, 0.001, 0.001);
			// MinRate starts at 0.001 on every axis and then takes the maximum over the reports,
			// so it ends up holding the fastest per-day rate seen, never less than 0.001.
			int Ix = -1;
			foreach (tuple IL in RptsList)
			{
				Ix++;
				if (Ix == 0) continue; // Ignore header
				MinRate.Proc = Math.Max (MinRate.Proc, IL.Proc);
				MinRate.Disk = Math.Max (MinRate.Disk, IL.Disk);
				MinRate.Net = Math.Max (MinRate.Net, IL.Net);
				MinRate.Syst = Math.Max (MinRate.Syst, IL.Syst);
			}

			// The fraction of each axis's top value still left above the current average. Example:
			// top 100 and average 40 give 0.6. Syst takes the smallest, tightest fraction.
			tuple CurrReportFraction = new tuple ((TopInfoList[0].Proc - RatiosList[0].Proc)/TopInfoList[0].Proc,
				                         (TopInfoList[0].Disk - RatiosList[0].Disk)/TopInfoList[0].Disk,
				                         (TopInfoList[0].Net - RatiosList[0].Net)/TopInfoList[0].Net, 0.0);
			double TempMin1 = MinOf3 (CurrReportFraction.Proc, CurrReportFraction.Disk, CurrReportFraction.Net);
			CurrReportFraction.Syst = TempMin1;
			
			double PctCurrHead = Math.Round(100.0 * TempMin1);

			// The days until 90 percent of the remaining fraction is used at the fastest rate.
			// Example: 0.9 * 0.6 / 0.01 = 54 days.
			tuple TimeToFullCharge = new tuple (0.9 * CurrReportFraction.Proc / MinRate.Proc,
				                         0.9 * CurrReportFraction.Disk / MinRate.Disk,
				                         0.9 * CurrReportFraction.Net / MinRate.Net, 0.0);
			double TempMin0 = MinOf3 (TimeToFullCharge.Proc, TimeToFullCharge.Disk, TimeToFullCharge.Net);
			TimeToFullCharge.Syst = TempMin0;

			int NaNs = 0;
			double LowerEnd = ntScores.LowRangeUsageTrend;  // First is of UsageTrend
			double HigherEnd = ntScores.HighRangeUsageTrend;  // Last is of UsageTrend
			double ScaleTrend = ntScores.ScaleUsageTrend;
			// Each time is divided by 100 and clamped to 0..1, doubled and clamped again, then
			// mapped from 10 down to 0. Example: 20 days gives 0.2, then 0.4, then 10 - 4 = 6; 50
			// days or more already gives 0.
			tuple Scores = new tuple (ScaleAndScore (ScaleTrend, ScaleAndBound (0.0, 0.01, TimeToFullCharge.Proc, 1.0), LowerEnd, HigherEnd),
				                     ScaleAndScore (ScaleTrend, ScaleAndBound (0.0, 0.01, TimeToFullCharge.Disk, 1.0), LowerEnd, HigherEnd), 
			                         ScaleAndScore (ScaleTrend, ScaleAndBound (0.0, 0.01, TimeToFullCharge.Net, 1.0), LowerEnd, HigherEnd), 
			                         ScaleAndScore (ScaleTrend, ScaleAndBound (0.0, 0.01, TempMin0, 1.0), LowerEnd, HigherEnd));

            // Below 0.001 gives -1, below 0.01 gives 0, otherwise 1. Because MinRate.Syst starts
            // at 0.001, it is never below that first cut.
            double TimeToGrowthType = Select1Of3Outcomes(0.001, MinRate.Syst, 0.01);

			ReptXmlWriter.WriteStartElement ("UsageTrend");
			
			ReptXmlWriter.WriteStartElement ("FactSection");
			WriteValueVar ("NumberOfReports", (Times.Count-1).ToString(WriteNumFormat));
			ReptXmlWriter.WriteEndElement ();
			
			// With no accepted previous report there is no rate, so the scores come from headroom
			// alone and no ImplicationSection is written. The negative scale maps v to 1 - 10 * (1
			// - v), clamped to 0..1. Example: v 0.95 gives 0.5 and a score of 5, while any v at or
			// below 0.9 gives 0 and a score of 10.
			if (Times.Count < 2)
			{
                Scores.Proc = Score(ScaleAndBound(0.0, -10.0, CurrReportFraction.Proc, 1.0), LowerEnd, HigherEnd);
                Scores.Disk = Score(ScaleAndBound(0.0, -10.0, CurrReportFraction.Disk, 1.0), LowerEnd, HigherEnd);
                Scores.Net = Score(ScaleAndBound(0.0, -10.0, CurrReportFraction.Net, 1.0), LowerEnd, HigherEnd);
                Scores.Syst = Score(ScaleAndBound(0.0, -10.0, CurrReportFraction.Syst, 1.0), LowerEnd, HigherEnd);
			}
			else
			{
				ReptXmlWriter.WriteStartElement ("ImplicationSection");
					// These values replace the headroom, time and rate figures whenever they are
					// NaN, and each replacement adds 1 to NaNs.
					double HeadRoomRange = 30.0;
					NaNs = NaNs + WriteValueVar ("HeadroomProc", CurrReportFraction.Proc, HeadRoomRange);
					NaNs = NaNs + WriteValueVar ("HeadroomDisk", CurrReportFraction.Disk, HeadRoomRange);
					NaNs = NaNs + WriteValueVar ("HeadroomNet", CurrReportFraction.Net, HeadRoomRange);
					NaNs = NaNs + WriteValueVar ("HeadroomSyst", CurrReportFraction.Syst, HeadRoomRange);

					double TimeToFullRange = 352.0;
					NaNs = NaNs + WriteValueVar ("TimeToFullProc", TimeToFullCharge.Proc, TimeToFullRange);
					NaNs = NaNs + WriteValueVar ("TimeToFullDisk", TimeToFullCharge.Disk, TimeToFullRange);
					NaNs = NaNs + WriteValueVar ("TimeToFullNet", TimeToFullCharge.Net, TimeToFullRange);
					NaNs = NaNs + WriteValueVar ("TimeToFullSyst", TimeToFullCharge.Syst, TimeToFullRange);

					double MaxRateRange = 0.05;
					NaNs = NaNs + WriteValueVar ("MaxRateProc", MinRate.Proc, MaxRateRange);
					NaNs = NaNs + WriteValueVar ("MaxRateDisk", MinRate.Disk, MaxRateRange);
					NaNs = NaNs + WriteValueVar ("MaxRateNet", MinRate.Net, MaxRateRange);
					NaNs = NaNs + WriteValueVar ("MaxRateSyst", MinRate.Syst, MaxRateRange);

                    WriteCondDataMessage("UsageGrowth", "UsageGrowthSlow", -10.0, -0.5, TimeToGrowthType);
                    WriteCondDataMessage("UsageGrowth", "UsageGrowthMedium", -0.5, 0.5, TimeToGrowthType);
                    WriteCondDataMessage("UsageGrowth", "UsageGrowthFast", 0.5, 10.0, TimeToGrowthType);

					NaNs = NaNs + WriteValueVar ("SystemHeadroom", PctCurrHead, HeadRoomRange);
					// FullList grows once per accepted report, just like Times, so this repeats
					// the FactSection count inside the implication.
					WriteValueVar ("NumberOfReports", (FullList.Count-1).ToString(WriteNumFormat));
                    ReptXmlWriter.WriteStartElement("list");
                    ReptXmlWriter.WriteAttributeString("listid", "Reports");
					for (int J = 1; J < RptsList.Count; J++)
					{
						// Each report's per-day system rate maps to Down below -0.9, Same below
						// 0.1, and Up otherwise.
						double DiffP = Select1Of3Outcomes (-0.9, RptsList[J].Syst, 0.1);
                        WriteCondDataMessage("UsageReptToRept", "UsageDown", -10.0, -0.5, DiffP);
                        WriteCondDataMessage("UsageReptToRept", "UsageSame", -0.5, 0.5, DiffP);
                        WriteCondDataMessage("UsageReptToRept", "UsageUp", 0.5, 10.0, DiffP);
					}
                    ReptXmlWriter.WriteEndElement();
				ReptXmlWriter.WriteEndElement ();	
			}
			
			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Processor", LowerEnd, HigherEnd, Scores.Proc);
				NaNs = NaNs+WriteIconMessage ("Disk", LowerEnd, HigherEnd, Scores.Disk);
				NaNs = NaNs+WriteIconMessage ("Network", LowerEnd, HigherEnd, Scores.Net);
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "SystemSoftwareLoad");
				WriteFormatNextRule ("1", "ApplicationUsage");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteEndElement ();
			ReptXmlWriter.Flush();

			// The Syst score, based on the tightest time or headroom, is the section score; it has
			// no icon of its own.
			UsageTrendScore = Scores.Syst;
			return NaNs;
		}

		/// <summary>
		/// Returns the per-axis projection averages, each taken with parameter 0.0, of the
		/// processor, disk and network projections, with Syst set to 0.
		/// </summary>
		private tuple GetAverages (dtHistoCube HCube)
		{

			dtHistoVect PcD = HCube.ProjectI (0.0);
		    double TPcD = PcD.Average (0.0);

			dtHistoVect PtDk = HCube.ProjectJ (0.0);
			double TDk = PtDk.Average (0.0);
			
			dtHistoVect PkIt = HCube.ProjectK (0.0);
			double TNt = PkIt.Average (0.0);
			return new tuple (TPcD, TDk, TNt, 0);
		}

		/// <summary>
		/// Math.Max returns NaN if any argument is NaN, so a NaN axis makes the result NaN.
		/// </summary>
		private double MaxOf3 (double Proc, double Disk, double Net)
		{
			return Math.Max (Proc, Math.Max (Disk, Net));
		}

		private double MinOf3 (double Proc, double Disk, double Net)
		{
			return Math.Min (Proc, Math.Min (Disk, Net));
		}

		/// <summary>
		/// An empty list gives 0/0, which is NaN.
		/// </summary>
		private double ComputeAve (List<double> List)
		{
			double Ave = 0.0;
			double V;
			foreach (double L in List)
			{
				V = (double)L;
				Ave += V;
			}
			return Ave/List.Count;
		}

		/// <summary>
		/// An empty list returns Double.MinValue, the most negative double, because nothing
		/// replaces the starting value.
		/// </summary>
		private double ComputeMax (List<double> List)
		{
			double MaxL = Double.MinValue;
			double V;
			foreach (double L in List)
			{
				V = (double)L;
				MaxL = Math.Max (MaxL, V);
			}
			return MaxL;
		}

		/// <summary>
		/// An empty list returns Double.MaxValue because nothing replaces the starting value.
		/// </summary>
		private double ComputeMin (List<double> List)
		{
			double MinL = Double.MaxValue;
			double V;
			foreach (double L in List)
			{
				V = (double)L;
				MinL = Math.Min (MinL, V);
			}
			return MinL;
		}

		/// <summary>
		/// Maps Value to -1 below the first cut, 0 below the second and 1 otherwise. Example: (0.6,
		/// 0.7, 0.8) gives 0. A NaN fails both comparisons and gives 1.
		/// </summary>
		internal double Select1Of3Outcomes (double CutLowToMid,	double Value, double CutMidToHi)
		{
			double BottleneckType = 0.0;
			if (Value < CutLowToMid) BottleneckType = -1.0; // First choice
			else if (Value < CutMidToHi) BottleneckType = 0.0; // Second choice
			else BottleneckType = 1.0; // Third choice
			return BottleneckType;
		}

		/// <summary>
		/// A positive Scale multiplies and clamps to Low..High; for example (0, 0.01, 54, 1) gives
		/// 0.54. A zero or negative Scale instead measures the distance below High, stretches it by
		/// |Scale| and subtracts it from High: (0, -10, 0.95, 1) gives 1 - 0.5 = 0.5. A Scale of
		/// exactly 0 always yields High.
		/// </summary>
		internal double ScaleAndBound(double Low, double Scale, double Value, double High)
		{
			double ScaledValue;
			if (Scale > 0.0) {
				ScaledValue = Scale * Value;
				if (ScaledValue < Low) ScaledValue = Low;
				else if (ScaledValue > High) ScaledValue = High;
			}
			else 
			{
				double ZScale = High - Value;
				double NScale = -1.0 * Scale;
				ScaledValue = NScale * ZScale;
				ScaledValue = High - ScaledValue;
				if (ScaledValue < Low) ScaledValue = Low;
				else if (ScaledValue > High) ScaledValue = High;
			}
			return ScaledValue;
		}

		/// <summary>
		/// Divides the vector summed with the given parameter by its sum with 0.0; a zero
		/// denominator returns 1.0, so such a vector counts as fully bottlenecked.
		/// </summary>
		internal double BottleneckRatio(dtHistoVect BneckVector, double HowMuchAttenuate)
		{
			double BN = BneckVector.Sum (HowMuchAttenuate); // Full Time, Read bottleneck
			double BD = BneckVector.Sum (0.0);
			double Bnck;
			if (BD == 0.0) Bnck = 1.0; // If there is no time to have a bottleneck, it has a bottleneck
			else Bnck = BN/BD;
			return Bnck;
		}

		/// <summary>
		/// Writes default processor and disk icons with the fixed DefaultSystemSoftwareLoad score;
		/// this section has no network icon.
		/// </summary>
		internal int SystemSoftwareLoadDefault (out double SystemSoftwareLoadScore)
		{
			int NaNs = 0;
            double LowerEnd = ntScores.LowRangeSystemSoftwareLoad;  // First is of SystemSoftwareLoad
            double HigherEnd = ntScores.HighRangeSystemSoftwareLoad;  // Last is of SystemSoftwareLoad

			ReptXmlWriter.WriteStartElement ("SystemSoftwareLoad");
			
			ReptXmlWriter.WriteStartElement ("ImplicationSection");
			ReptXmlWriter.WriteEndElement ();
			
			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Processor", LowerEnd, HigherEnd, Double.NaN);
				NaNs = NaNs+WriteIconMessage ("Disk", LowerEnd, HigherEnd, Double.NaN);
			ReptXmlWriter.WriteEndElement ();					
		
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "Bottlenecks");
				WriteFormatNextRule ("1", "ApplicationUsage");
				WriteFormatNextRule ("2", "UsageTrend");
			ReptXmlWriter.WriteEndElement ();					
			
			ReptXmlWriter.WriteEndElement ();						
			ReptXmlWriter.Flush();						

			SystemSoftwareLoadScore = ntScores.DefaultSystemSoftwareLoad;
			return 0;
		}						


		/// <summary>
		/// Compares each current system-type process with the peer process of the same main module
		/// name, ignoring case. Both are built on one shared voxel and their processor and disk
		/// bottleneck ratios are taken with parameter 2.0. The averages of the own ratios become
		/// the scores, and the own/peer quotients count how often this machine fares worse than its
		/// peer.
		/// </summary>
		internal int SystemSoftwareLoad (List<dtDtree> CurrProcDtrees, List <List<dtDtree>> ReverseTimeProcDtrees, 
		                                 List<dtDtree> PeerProcDtrees, out double SystemSoftwareLoadScore)
		{
		// Measure of how well the OS is responding to the applications running
		// bottlenecks only in processor and disk since network messages are not accessed by SOS.
		// Only compare on system processes vs. peer system processes.				
			double TopPropP = 0.0;
			// Only matched processes add to these sums and to NumCmpr; unmatched ones are listed
			// by name instead.
			double TopPropD = 0.0;
			int NumCmpr = 0;
			int N = 0;
			List<string> NoPeerNames = new List<string> {};
			string NoPeerProcesses = "";
			List<dtHistoCube.dtvox> Lims = new List<dtHistoCube.dtvox> {};
			List<tuple> RatiosList = new List<tuple> {};
			List<string> PeerNames = new List<string> {};
			List<tuple> RatiosListPeer = new List<tuple> {};
			List<tuple> ScoreList = new List<tuple> {};
			foreach (dtDtree C in CurrProcDtrees)
			{
				// N counts every system-type process, matched or not, and NoPeerNames collects all
				// their names.
				if (C.DtProcType == processType.processSystem && C.DtProcType != processType.processUnknown)
				{
					N++;
					NoPeerNames.Add (C.DtMainModuleName);
					dtHistoCube.dtvox TopVox = new dtHistoCube.dtvox (C.DtreeRoot.NumberOfElements);
					TopVox.MaxBound (C.DtreeRoot.Histograms);
					Lims.Add (TopVox);
					TopVox.View32 ();
					bool FoundMatch = false;
					foreach (dtDtree P in PeerProcDtrees)
					{
						if (string.Compare (C.DtMainModuleName, P.DtMainModuleName, true) == 0)
						{
							FoundMatch = true;
							PeerNames.Add (P.DtMainModuleName);
							// The limits grow to cover both histograms before either cube is
							// built, so the own and peer ratios come from the same voxel grid.
							TopVox.MaxBound (P.DtreeRoot.Histograms);
							TopVox.View32 ();
							dtHistoCube SC1 = new dtHistoCube (C, TopVox);
							dtHistoVect PcDk1 = SC1.ProjectI (0.0);
							double BottleneckP1 = BottleneckRatio (PcDk1, 2.0);
							dtHistoVect PtDk1 = SC1.ProjectJ (0.0);
							double BottleneckD1 = BottleneckRatio (PtDk1, 2.0);
							RatiosList.Add (new tuple (BottleneckP1, BottleneckD1, 0.0, 0.0));
							TopPropP += BottleneckP1; 
							TopPropD += BottleneckD1;

							dtHistoCube SC2 = new dtHistoCube (P, TopVox);
							dtHistoVect PcDk2 = SC2.ProjectI (0.0);
							double BottleneckP2 = BottleneckRatio (PcDk2, 2.0);
							dtHistoVect PtDk2 = SC2.ProjectJ (0.0);
							double BottleneckD2 = BottleneckRatio (PtDk2, 2.0);
							RatiosListPeer.Add (new tuple (BottleneckP2, BottleneckD2, 0.0, 0.0));
							// A quotient above 1 means the own process's ratio exceeds the peer's.
							// A peer ratio of 0 gives infinity, which still counts as above 1.
							ScoreList.Add (new tuple (BottleneckP1/BottleneckP2, BottleneckD1/BottleneckD2, 0.0, 0.0));
							NumCmpr++;
							// Only the first peer with a matching name is used.
							break;
						}
					}
					// Unmatched names are joined with ", ", so the list written below ends with a
					// trailing separator.
					if (!FoundMatch)
						NoPeerProcesses = NoPeerProcesses + C.DtMainModuleName + ", ";
				}
			}
			// NumCmpr counts only the matched system processes whose ratios were added; with
			// none matched this yields NaN.
			TopPropP /= NumCmpr;
			TopPropD /= NumCmpr;
			int WorseNum = 0;
			int I;
			// ScoreList has exactly NumCmpr entries, so these loops cover every comparison.
			for (I = 0; I < NumCmpr; I++) if (ScoreList[I].Proc > 1.0) WorseNum++;
			int WorseNumD = 0;
			for (I = 0; I < NumCmpr; I++) if (ScoreList[I].Disk > 1.0) WorseNumD++;
			// Use the Proc & Disk Averages as weighted vectors
			int NaNs = 0;
			double LowerEnd = ntScores.LowRangeSystemSoftwareLoad;  // First is of SystemSoftwareLoad
			double HigherEnd = ntScores.HighRangeSystemSoftwareLoad;  // Last is of SystemSoftwareLoad
			// The ends are reversed and the scale is 2, so an average ratio of 0 scores 7 and 0.5
			// or more scores 1. Example: 0.25 gives 0.5, and 7 + 0.5 * (1 - 7) = 4.
			tuple Scores = new tuple (ScaleAndScore (2.0, TopPropP, HigherEnd, LowerEnd),
			                          ScaleAndScore (2.0, TopPropD, HigherEnd, LowerEnd),
			                          0.0, 0.0);
			// The section score is the higher of the two, and Math.Max carries a NaN through.
			Scores.Syst = Math.Max (Scores.Proc, Scores.Disk);

			ReptXmlWriter.WriteStartElement ("SystemSoftwareLoad");
			for (I = 0; I < ScoreList.Count; I++)
				WriteComment (" Ratio of Proc/Peer >1 means you used " 
				              + PeerNames[I] + " more than peers: " 
				              + ScoreList[I].Proc.ToString(WriteNumFormat) + " , " 
				              + ScoreList[I].Disk.ToString(WriteNumFormat)); 

			ReptXmlWriter.WriteStartElement ("ImplicationSection");
				// NoPeerProcesses is written as the raw string, while the counts go through
				// WriteNumFormat.
				WriteValueVar ("NumProcesses", N.ToString(WriteNumFormat));
				WriteValueVar ("NumPeerComparisons", NumCmpr.ToString(WriteNumFormat));
				WriteValueVar ("YourPeerCpuRank", WorseNum.ToString(WriteNumFormat));
				WriteValueVar ("YourPeerIoRank", WorseNumD.ToString(WriteNumFormat));
				WriteValueVar ("NoPeerProcesses", NoPeerProcesses);
			ReptXmlWriter.WriteEndElement ();
			
			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Processor", LowerEnd, HigherEnd, Scores.Proc);
				NaNs = NaNs+WriteIconMessage ("Disk", LowerEnd, HigherEnd, Scores.Disk);
			ReptXmlWriter.WriteEndElement ();					
		
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "Bottlenecks");
				WriteFormatNextRule ("1", "ApplicationUsage");
				WriteFormatNextRule ("2", "UsageTrend");
			ReptXmlWriter.WriteEndElement ();					
			
			ReptXmlWriter.WriteEndElement ();						
			ReptXmlWriter.Flush();						

			SystemSoftwareLoadScore = Scores.Syst;
			return NaNs;
		}						

		/// <summary>
		/// Builds a row per process tree that holds an icon id, taken from a same-named peer or
		/// else from the peer with the closest per-axis top values, plus a balance and a bottleneck
		/// figure. Each row also gets one comparison column for every tree before it. It counts
		/// complementing and competing pairs, writes the counts and unknown apps, and scores each
		/// icon group by its mean bottleneck.
		/// </summary>
		internal int TopAppRule (dtHistoCube SystemCube, List<dtDtree> SortedAppDtrees, List<dtDtree> PeerDtrees, out double TopAppScore)
		{
			List<taRow> DataTable = new List<taRow> {};
			foreach (dtDtree A in SortedAppDtrees)
			{
				taRow NewEntry = new taRow ();
				NewEntry.AppName = A.DtMainModuleName;
	            dtHistoCube.dtvox CubeLim = new dtHistoCube.dtvox (A.DtreeRoot.NumberOfElements);
				tuple CR = new tuple ();
				// CubeLim is kept as the row's voxel and is copied later as the starting point for
				// each pairwise comparison.
				CubeLim.Rescale (A.DtreeRoot.Histograms, CR.Proc, CR.Disk, CR.Net);
                NewEntry.AppVoxel = CubeLim;
                NewEntry.AppView32 = CubeLim.View32();

			// Try to find a match, if this is missing, we will perhaps compare magnitudes
				NewEntry.DtIconId = "Unknown";
				foreach (dtDtree P in PeerDtrees)
				{
					if (string.Compare (A.DtMainModuleName, P.DtMainModuleName, true) == 0)
					{
						// A matched peer's icon id is also written back into the current tree
						// object, not only into the row.
						A.DtIconId = P.DtIconId;
						NewEntry.DtIconId = P.DtIconId;
						break;
					}
				}

			// If we haven't found a match, we might as well just try to match it to some peer app
				NewEntry.DtIconBestFit = "Unknown";
				// The best fit is the peer whose worst per-axis top ratio, after inverting ratios
				// below 1 so each is at least 1, is smallest. Example: tops 4 vs 2 give 2, and 1
				// vs 4 give 0.25, which becomes 4. With no peers it stays "Unknown".
				if (NewEntry.DtIconId == "Unknown")
				{
					double BestMatch = Double.MaxValue;
					int BestI = -1;
					int I = 0;
					foreach (dtDtree P in PeerDtrees)
					{
						dtHistoCube.dtvox PCubeLim = new dtHistoCube.dtvox (P.DtreeRoot.NumberOfElements);
						tuple PCR = new tuple ();
						PCubeLim.Rescale (P.DtreeRoot.Histograms, PCR.Proc, PCR.Disk, PCR.Net);
						PCubeLim.View32();
						double ProcScale = (CubeLim.Dim[0].Top/PCubeLim.Dim[0].Top);
						double DiskScale = (CubeLim.Dim[1].Top/PCubeLim.Dim[1].Top);
						double NetScale = (CubeLim.Dim[2].Top/PCubeLim.Dim[2].Top);
						if (ProcScale < 1.0) ProcScale = 1.0/ProcScale;
						if (DiskScale < 1.0) DiskScale = 1.0/DiskScale;
						if (NetScale < 1.0) NetScale = 1.0/NetScale;
						double WorseMatch = MaxOf3 (ProcScale, DiskScale, NetScale);
						if (WorseMatch < BestMatch)
						{
							BestMatch = WorseMatch;
							BestI = I;
						}
						I++;
					}
					if (BestI >= 0) NewEntry.DtIconBestFit = PeerDtrees[BestI].DtIconId;
				}
				DataTable.Add (NewEntry);
			}
			
			for (int I = 0; I < SortedAppDtrees.Count; I++)
			{
				DataTable[I].IJComps = new List<taCol> {};
				List<taCol> RowI = new List<taCol> {};
				foreach (dtDtree CC in SortedAppDtrees)
				{
					if (CC == SortedAppDtrees[I]) break;
					taCol NewCol = new taCol ();
					dtHistoCube.dtvox VoxII = new dtHistoCube.dtvox (DataTable[I].AppVoxel);
					NewCol.AppName = CC.DtMainModuleName;
			        tuple Cp = new tuple ();
			        VoxII.Rescale (CC.DtreeRoot.Histograms, Cp.Proc, Cp.Disk, Cp.Syst);
			        NewCol.IJVoxel = VoxII;
			        NewCol.IJScale = new tuple (Cp.Proc, Cp.Disk, Cp.Net, Cp.Syst);
			        NewCol.IJView32 = VoxII.View32();
			        RowI.Add (NewCol);
				}
				DataTable[I].AddIJComps (RowI);
			}

		// Compute the Balance and Bottleneck scores
			int NaNs = 0;
			int NAP = 0;
			int NASP = 0;
			int NAPC = 0;
			int NAPX = 0;
			int NPAC = 0;
			int NPAX = 0;
			int IProcesses = 0;
			foreach (dtDtree SApp in SortedAppDtrees)
			{
				dtHistoCube.dtvox IJLimSApp = new dtHistoCube.dtvox (SApp.DtreeRoot.NumberOfElements);
				IJLimSApp.MaxBound (SApp.DtreeRoot.Histograms);
				IJLimSApp.View32();
				dtHistoCube AppCube = new dtHistoCube (SApp, IJLimSApp);

				dtHistoCube MyAttribs = new dtHistoCube (SApp.DtreeAttribs);
				MyAttribs.ProjectTo2D (AppCube);
                dtHistoVect N = MyAttribs.ProjectDiagIJ(1.0);
		        double N11 = N.Sum(0.0);
		        dtHistoVect D = MyAttribs.ProjectDiagIJ(0.0);
		        double D11 = D.Sum(0.0);
		        double Balance = N11 / D11;

				dtHistoVect CpuN = MyAttribs.ProjectI (0.0); 
                double CpuN12 = CpuN.Sum(2.0);
		        double CpuN10 = CpuN.Sum(0.0);
		        double BnCpu = CpuN12 / CpuN10;
		
				dtHistoVect DiskN = MyAttribs.ProjectJ (0.0);
                double DiskN12 = DiskN.Sum(2.0);
		        double DiskN10 = DiskN.Sum(0.0);
		        double BnDisk = DiskN12 / DiskN10;

				DataTable[IProcesses].AppCube = AppCube;
                // A tree with no elements gets the default Balance and Bottleneck scores, 5.7 and
                // 7.7, instead of ratios that would have zero denominators.
                if (SApp.DtreeRoot.NumberOfElements == 0)
                {
                    DataTable[IProcesses].BalApp = ntScores.DefaultBal;
                    DataTable[IProcesses].BneckApp = ntScores.DefaultBneck;
                }
                else
                {
                    DataTable[IProcesses].BalApp = Balance;
				    DataTable[IProcesses].BneckApp = Math.Max (BnCpu, BnDisk);
                }
				// Trees typed as application count in NAP, and system or unknown ones in NASP;
				// other types count in neither.
				if (SApp.DtProcType == processType.processApplication) NAP++; 
				else if (SApp.DtProcType == processType.processSystem || SApp.DtProcType == processType.processUnknown) 
					NASP++;
				// The first tree has no earlier trees and so nothing to compare.
				if (IProcesses > 0)
				{
				// Compare with otherApps, perSys
					dtDtree CC;
					int II = 0;
					// II walks the same earlier trees in the same order that built IJComps, so
					// IJComps[II] always belongs to CC.
					for (int I = 0; I < SortedAppDtrees.Count; I++)
					{	
						CC = SortedAppDtrees[I];
						if (CC == SApp) break;
						dtHistoCube.dtvox IJCubeCCII = new dtHistoCube.dtvox (DataTable[IProcesses].IJComps[II].IJVoxel);
						dtHistoCube CCCube = new dtHistoCube (CC, IJCubeCCII);
						dtHistoCube SAppCube = new dtHistoCube (SApp, IJCubeCCII);
						dtHistoCube CmprCubeCCSApp = new dtHistoCube (CC.DtreeAttribs);
						// Both trees are placed in the stored pairwise voxel before the
						// comparison, and the plus and minus totals are kept on the column.
						CmprCubeCCSApp.Compare (SAppCube, CCCube);
						DataTable[IProcesses].IJComps[II].IJComplements = CmprCubeCCSApp.SumPluses();
						DataTable[IProcesses].IJComps[II].IJCompetes = CmprCubeCCSApp.SumMinus();
						// A non-negative difference counts as complementing and a negative one as
						// competing.
						double CompareFactor = DataTable[IProcesses].IJComps[II].IJComplements - 
							DataTable[IProcesses].IJComps[II].IJCompetes;
						if (SApp.DtProcType == processType.processApplication) // compare with {app, procSys}
						{
							// Application against application goes to NAPC or NAPX. Application
							// against non-application, or the reverse, goes to NPAC or NPAX. Two
							// non-applications are not counted.
							if (CC.DtProcType == processType.processApplication) 
							{if (CompareFactor >= 0.0) NAPC++; else NAPX++;} 
							else 
							{if (CompareFactor >= 0.0) NPAC++; else NPAX++;}
						}
						else if (CC.DtProcType == processType.processApplication) 
						{
							if (CompareFactor >= 0.0) NPAC++; else NPAX++;
						}
						II++;
					}
				}
				IProcesses++;
			}
			int NBM = 0;
			int NBB = 0;
			string TopAppNames = " ";
			for (int I = 0; I < DataTable.Count; I++)
			{
				TopAppNames = TopAppNames + DataTable[I].AppName;
				if (I < DataTable.Count-1) TopAppNames = TopAppNames + ", ";
				else TopAppNames = TopAppNames + " ";
				// With the empty-tree defaults, such a tree is never counted as balanced (5.7 is
				// not below 0.4) but is always counted as bottlenecked (7.7 is above 0.6).
				if (DataTable[I].BalApp < 0.4) NBM++;
				if (DataTable[I].BneckApp > 0.6) NBB++;
			}
			// The number of distinct application pairs: 4 applications give 4 * 3 / 2 = 6. Each
			// application is paired with every system process.
			int NAppCompares = (NAP*(NAP-1))/2;
			int NAppPerSysCompares = NAP*NASP;

			ReptXmlWriter.WriteStartElement ("ApplicationUsage");
			ReptXmlWriter.WriteStartElement ("ImplicationSection");

			for (int I = 0; I < DataTable.Count; I++)
			{
				string NPlus = "";
				string NMinus = "";
				string NN = DataTable[I].AppName;
				for (int J = 0; J < DataTable[I].IJComps.Count; J++)
				{
					// Ties go to the competes list here, whereas the counts above treat a zero
					// difference as complementing.
					if (DataTable[I].IJComps[J].IJComplements > DataTable[I].IJComps[J].IJCompetes)
						NPlus = NPlus + DataTable[I].IJComps[J].AppName + "(" +
							DataTable[I].IJComps[J].IJComplements + ") ";
					else
						NMinus = NMinus + DataTable[I].IJComps[J].AppName + "(" +
							DataTable[I].IJComps[J].IJCompetes + ") ";
				}
				// These per-tree lists are written only as XML comments, numbered by row index.
				WriteComment (I + ": " + NN);
				WriteComment(" Complements:" + NPlus);
				WriteComment(" Competes with:" + NMinus);
			}				
			WriteValueVar ("NumApps", NAP.ToString(WriteNumFormat));
			WriteValueVar ("NumSystemProcs", NASP.ToString(WriteNumFormat));
			WriteValueVar ("NumProcessesBalanced", NBM.ToString(WriteNumFormat));
			WriteValueVar ("NumProcessesBnecked", NBB.ToString(WriteNumFormat));
			WriteValueVar ("TopProcessNames", TopAppNames);
			WriteValueVar ("NumAppCompares", NAppCompares.ToString(WriteNumFormat));
			WriteValueVar ("NumAppSysProcCompares", NAppPerSysCompares.ToString(WriteNumFormat));
			WriteValueVar ("NumAppsComplementOtherApps", NAPC.ToString(WriteNumFormat));
			WriteValueVar ("NumAppsCompeteWithOtherApps", NAPX.ToString(WriteNumFormat));
			WriteValueVar ("NumProcsComplementApps", NPAC.ToString(WriteNumFormat));
			WriteValueVar ("NumProcsCompeteWithApps", NPAX.ToString(WriteNumFormat));

			ReptXmlWriter.WriteStartElement ("list");
			ReptXmlWriter.WriteAttributeString ("listid", "UnknownApps");

			// Groups the rows by icon id, using the best fit for unknown apps. Parallel lists hold
			// the id, the summed bottleneck figure and the row count for each group.
			List<string> uscores = new List<string> {};
			List<double> vscores = new List<double> {};
			List<double> wscores = new List<double> {};
			for (int I = 0; I < DataTable.Count; I++)
			{
				string UIcon = DataTable[I].DtIconId;
				if (UIcon == "Unknown") 
				{
					UIcon = DataTable[I].DtIconBestFit;
                    // The fixed value 0.5 always lies inside [0,1), so every unknown app gets a
                    // message naming it.
                    WriteCondDataMessage("UnknownApp", DataTable[I].AppName, 0.0, 1.0, 0.5);
				}
				int X = 0;
				foreach (string U in uscores)
				{
					if (UIcon == U) break;
					X++;
				}
				if (X >= uscores.Count)
				{
					uscores.Add (UIcon);
					vscores.Add (DataTable[I].BneckApp);
					wscores.Add (1.0);
				}
				else 
				{
					vscores[X] += DataTable[I].BneckApp;
					wscores[X] += 1.0;
				}
			}
			ReptXmlWriter.WriteEndElement ();
			ReptXmlWriter.WriteEndElement ();

			ReptXmlWriter.WriteStartElement ("IconSection");
				// NaNs is reset here, so only default icons from this section are counted.
				NaNs = 0;
				double LowerEnd = 1.0;
				double HigherEnd = 9.0;
				double DefaultValue = 0.0;
				for (int I = 0; I < uscores.Count; I++)
				{
					// The group mean is clamped to 0..1 and mapped onto 1..9. Example: bottleneck
					// figures 0.4 and 0.8 average 0.6, giving 1 + 0.6 * 8 = 5.8.
					double Iv = vscores[I]/wscores[I];
					NaNs = NaNs+WriteIconMessage (uscores[I], LowerEnd, HigherEnd, ScaleAndScore (1.0, Iv, LowerEnd, HigherEnd));
					DefaultValue += ScaleAndScore (1.0, Iv, LowerEnd, HigherEnd);
				}
				// The section score is the mean icon score across groups, a value in 1..9; with
				// no groups it is NaN and skipped in the total.
				DefaultValue /= uscores.Count;
			ReptXmlWriter.WriteEndElement ();					
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "Bottlenecks");
				WriteFormatNextRule ("1", "Balance");
				WriteFormatNextRule ("2", "SystemSoftwareLoad");
				WriteFormatNextRule ("3", "UsageTrend");
			ReptXmlWriter.WriteEndElement ();					

			ReptXmlWriter.WriteEndElement ();
			ReptXmlWriter.Flush();	
			TopAppScore = DefaultValue;
			return NaNs;
		}

		/// <summary>
		/// One pairwise comparison between a row's tree and an earlier tree, holding the shared
		/// voxel, its 32-view, the scale tuple and the complement and compete totals.
		/// </summary>
		internal class taCol
		{
			internal string AppName;
			internal double IJComplements;
			internal double IJCompetes;
			internal dtHistoCube.dtvox IJVoxel;
			internal double[,] IJView32;
			internal tuple IJScale;
		}

		/// <summary>
		/// One process tree's entry, holding its name, its matched or best-fit icon id, its cube
		/// and voxel, its balance and bottleneck figures and its comparisons with earlier trees.
		/// </summary>
		internal class taRow
		{			
			internal string AppName;
			internal string DtIconId;
			internal string DtIconBestFit;
			internal dtHistoCube AppCube;
			internal dtHistoCube.dtvox AppVoxel;
			internal double[,] AppView32;
			internal double BalApp;
			internal double BneckApp;
			internal List<taCol> IJComps;

			/// <summary>
			/// Replaces the whole comparison list rather than appending to it.
			/// </summary>
			internal void AddIJComps (List<taCol> __IJComps)
			{
				IJComps = __IJComps;
			}
		}

		/// <summary>
		/// Writes a single default Application icon with the fixed DefaultTopApp score. Unlike the
		/// other default sections, it returns the accumulated count, which is 1 from the NaN icon.
		/// </summary>
		internal int TopAppRuleDefault (out double TopAppScore)
		{
			int NaNs = 0;
            double LowerEnd = ntScores.LowRangeTopApp;  // First is of TopApp
            double HigherEnd = ntScores.HighRangeTopApp;  // Last is of TopApp

			ReptXmlWriter.WriteStartElement ("ApplicationUsage");
			ReptXmlWriter.WriteStartElement ("ImplicationSection");
			ReptXmlWriter.WriteEndElement ();					
			ReptXmlWriter.WriteStartElement ("IconSection");
				NaNs = NaNs+WriteIconMessage ("Application", LowerEnd, HigherEnd, Double.NaN);
			ReptXmlWriter.WriteEndElement ();					
			ReptXmlWriter.WriteStartElement ("ActionSection");
				WriteFormatNextRule ("0", "Bottlenecks");
				WriteFormatNextRule ("1", "Balance");
				WriteFormatNextRule ("2", "SystemSoftwareLoad");
				WriteFormatNextRule ("3", "UsageTrend");
			ReptXmlWriter.WriteEndElement ();					
			ReptXmlWriter.WriteEndElement ();
			ReptXmlWriter.Flush();	
			TopAppScore = ntScores.DefaultTopApp;
			return NaNs;
		}
	}
}
