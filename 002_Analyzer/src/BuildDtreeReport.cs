/*
 * Builds decision trees from sampled data and writes them to a report file. The constructor does
 * all the work. It first builds one tree for the whole system from three system-wide counters. It
 * then builds one tree for each of up to seven busy processes, using three per-process counters,
 * and gives every tree an empty statistics object. When the configuration grants saving trees,
 * DtreeWrite writes the list to a file, which is then copied to an upload folder and a
 * previous-reports folder as further flags allow.
 */
using System;
using System.Collections.Generic;
using Interval;

using System.IO;

namespace Analyzer
{
    public class BuildDtreeReport
    {
        internal const int
            dtMaxInterval = 2,
            dtMaxDtSamples = 8200;

        public BuildDtreeReport(
            dtConfigInfo DtConfig,
            dtSysInfo MySysInfo,
            List<filesamples_t> filesamples,
            DateTime RequestedIntervalStart,
            DateTime RequestedIntervalEnd,
            List<SampleProcess> proc_list)
        {
            int mypi;
            List<dtDtree> MyDTreeList = new List<dtDtree>();

            /* Attributes for the whole system decision tree */
            List<dtAttrib> AttribListWholeSys = new List<dtAttrib>();
            AttribListWholeSys.Add(dtAttrib.dtCtrNetBytesPerSec);
            AttribListWholeSys.Add(dtAttrib.dtCtrDiskBytesPerSec);
            AttribListWholeSys.Add(dtAttrib.dtCtrPercentProcTime);


            /* Perform decision tree for the whole system */

            DateTime intervalStart = RequestedIntervalStart;
            DateTime intervalEnd = RequestedIntervalEnd;

            // Later values of mypi are indices into proc_list, so this tree's process type is set
            // to processIgnore by hand rather than looked up.
            mypi = -1;  /* Default: whole system */
            // The generator reports the interval it actually used through the out parameters,
            // which replace the requested start and end before the tree is built.
            GenerateDecisionTree MyDecisionTree = new GenerateDecisionTree(filesamples, out intervalStart, out intervalEnd, mypi, AttribListWholeSys);

            dtDtree MyDTree = new dtDtree(mypi, processType.processIgnore, "Whole System", "UnkIcon", "SystemNotProcess", intervalStart, intervalEnd, AttribListWholeSys, MyDecisionTree.RootDTNode);

            // When saving data for upload is granted but the whole-system root node has both
            // bounds equal to 0, the flag is lowered from Grant to Request.
            if (DtConfig.SaveDatForUpload == dtConfigInfo.SaveDatForUploadFlag.Grant && 
                MyDecisionTree.RootDTNode.LowerBound == 0 && 
                MyDecisionTree.RootDTNode.UpperBound == 0)
            {
                DtConfig.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
            }

            dtDtreeStatistics MyDtreeStatistics = new dtDtreeStatistics();
            MyDTree.DtreeStatistics = MyDtreeStatistics;


            MyDTreeList.Add(MyDTree);    /* Add whole system decision tree to list of trees */


            /* Perform decision tree for the 7 processes with largest processor time in each interval */

            List<dtAttrib> AttribListSysProc = new List<dtAttrib>();
            AttribListSysProc.Add(dtAttrib.dtCtrIOAllRate);
            AttribListSysProc.Add(dtAttrib.dtCtrProcTimeRate);
            AttribListSysProc.Add(dtAttrib.dtCtrProcPFRate);


            /* don't analyze unbusy processes */
            List<SampleProcess> proc_list_to_analyze
                = new List<SampleProcess>(proc_list.Count);
            // Only application and system processes with Nbusy above 0 are kept, so processes of
            // any other type and processes never busy get no tree.
            foreach (SampleProcess p in proc_list) {
                if (p.ProcessType == processType.processApplication
                    || p.ProcessType == processType.processSystem) {
                    if (p.Nbusy > 0) {
                        /* only consider processes that have been busy at some point */
                        proc_list_to_analyze.Add(p);
                    }
                }
            }

            /* Select 7 processes with highest processor time in each interval */
            SampleProcess[] plist = new SampleProcess[proc_list_to_analyze.Count];
            proc_list_to_analyze.CopyTo(plist, 0);

            mycomparer cmp = new mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(plist, cmp);
            int imax = 7;
            int j = 0;
            // Takes the first seven entries of the sorted array: j counts 1 to 7 and the eighth
            // pass breaks, so ten candidates give seven trees and three candidates give three.
            foreach (SampleProcess p in plist)
            {
                j = j + 1;
                if (j > imax) break;

                int i;
                // Scans proc_list for the first entry with the same MainModuleIndex, so mypi
                // indexes the full proc_list rather than plist. If the process sits at position 4
                // of proc_list, mypi is 4 and its type, module name and description come from
                // proc_list[4].
                for (i = 0; proc_list[i].MainModuleIndex != p.MainModuleIndex && i < proc_list.Count; i++)
                { }
                mypi = i;


                MyDecisionTree = new GenerateDecisionTree(filesamples, out intervalStart, out intervalEnd, mypi, AttribListSysProc);

                dtDtree MyDTree2 = new dtDtree(mypi, proc_list[mypi].ProcessType, proc_list[mypi].MainModule.Name, "UnkIcon", proc_list[mypi].ProcessDescription, intervalStart, intervalEnd, AttribListSysProc, MyDecisionTree.RootDTNode);

                dtDtreeStatistics MyDtreeStatistics2 = new dtDtreeStatistics();
                MyDTree2.DtreeStatistics = MyDtreeStatistics2;

                MyDTreeList.Add(MyDTree2);  /* Add busiest application decision tree to list of trees */
            }



            /* Write list of decision trees to Dtree report */


            if (DtConfig.SaveDtrees == dtConfigInfo.SaveDtreesFlag.Grant)
            {

                // The report path is the configured directory joined to the report file name with
                // a backslash.
                string FileName = DtConfig.DirName + "\\" + DtConfig.DtreeReptFileName;

                DtreeWrite MyWriteDtree = new DtreeWrite(FileName);

                MyWriteDtree.WriteDtree(MyDTreeList, MySysInfo, DtConfig);


                // Both copies read the file just written, so they happen only inside this branch;
                // each creates its folder when missing and overwrites an existing copy.
                if (DtConfig.SaveDtForUpload == dtConfigInfo.SaveDtForUploadFlag.Grant)
                {
                    DirectoryInfo MyDirInfo = new DirectoryInfo(DtConfig.DirName + globalData.UPLOAD_DIR);
                    if (!MyDirInfo.Exists)
                    {
                        MyDirInfo.Create();
                    }
                    System.IO.File.Copy(FileName, DtConfig.DirName + globalData.UPLOAD_DIR + "\\" + DtConfig.DtreeReptFileName, true);
                }

                if (DtConfig.SaveAsPrevious == dtConfigInfo.SaveAsPreviousFlag.Grant)
                {
                    DirectoryInfo MyDirInfo = new DirectoryInfo(DtConfig.DirName + "\\PrevReports");
                    if (!MyDirInfo.Exists)
                    {
                        MyDirInfo.Create();
                    }
                    System.IO.File.Copy(FileName, DtConfig.DirName + "\\PrevReports\\" + DtConfig.DtreeReptFileName, true);
                }
            }
        }
    }

}
