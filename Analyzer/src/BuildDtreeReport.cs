using System;
using System.IO;
using System.Collections.Generic; // List<T>
using System.Diagnostics;

namespace Analyzer
  {
  using static Analyzer.Interval;

  /// **** BuildDtreeReport **** ///
  /// This class constructs tables which can be viewed for "Decision Tree Analysis".
  /// This class requests GenerateDecisionTree to create Decision Trees for the system, and for processes
  /// that have significant CPU usage.  This class wraps Dtree and Dat results in "Dtree" objects,
  /// all of which are put in a single collection which feeds a single Dtree report file.  This single
  /// file can be parsed by GUI report feature.
  
public class BuildDtreeReport
  {
 #region Dtree and DatReport Class
  /// This section of the class implements data structures and methods to create a Dtree report.
 internal const int dtMaxInterval = 2; // 2 minutes
 /// <summary>
 /// At one sample group every couple of seconds over two minutes the count stays well under this
 /// cap, which leaves headroom.
 /// </summary>
 internal const int dtMaxDtSamples = 8200; // Two-minute intervals have 6400 samples.  Allow for a little more.

 // The first Dtree generated is the Whole System Dtree.  Additional Dtrees are generated for the most interesting
 // 7 processes that consumed CPU in the interval.
 //
  public BuildDtreeReport(dtConfigInfo DtConfig,
    dtSysInfo MySysInfo, List<filesamples_t> filesamples,
    DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd, List<SampleProcess> proc_list)
  {
    // A default value of -1 orders GenerateDecisionTree to split the highest level of the tree with
    // the system data.  A non-negative value orders GenerateDecisionTree to split the highest level of the
    // tree with the data for the process in the proc_list entry at the ProcessIndex.
    //
    int ProcessIndex;
    // If we are not saving the Dtrees, we must be generating the DtreeReport for a previously stored .dat file,
    // and there is no need to save the report to disk.
    //
    bool PrecedingDatFileFound = DtConfig.SaveDtrees == dtConfigInfo.SaveDtreeFlag.Yes;

    List<dtDtree> Dtrees = new List<dtDtree>();
    //
    // Now we can create the system Dtree.
    //
    //   This is done for four reasons:
    //   (1) Obviously, we want to see the Dtree for the whole system.
    //   (2) We use this Dtree to determine whether we should save the Dat
    //       file for upload.  If the Dtree has not been split, there is not enough
    //       variation in data to be worth uploading.
    //   (3) We can use this Dtree as a fallback if something larger than 2 minutes was prescribed.
    //   (4) The creation of this Dtree causes limits prescribed by the operator to be checked,
    //       and the menu to be built accordingly.
    //
    List<dtAttrib> RootDtreeAttributes = new List<dtAttrib>();
    // The system tree splits on these three counters. dtHistoCube expects exactly three attributes
    // and maps the CPU, disk and network counters to cube axes 0, 1 and 2.
    RootDtreeAttributes.Add(dtAttrib.dtCtrNetBytesPerSec);
    RootDtreeAttributes.Add(dtAttrib.dtCtrDiskBytesPerSec);
    RootDtreeAttributes.Add(dtAttrib.dtCtrPercentProcTime);
    
    DateTime DTreeStart = RequestedIntervalStart;
    DateTime DTreeEnd = RequestedIntervalEnd;
    //
    // The '-1' below identifies the Dtree conclusion is computed from system-wide data
    //
    ProcessIndex = -1;
    // DTreeStart and DTreeEnd are outputs here. The generator replaces the requested bounds with
    // the span it actually used, so ActualDtreeInterval can differ from the request.
    GenerateDecisionTree DtreeGen = new GenerateDecisionTree(
        filesamples,
        out DTreeStart,
        out DTreeEnd,
        ProcessIndex,
        RootDtreeAttributes
        );
    TimeSpan ActualDtreeInterval = DTreeEnd - DTreeStart;

    // Process index -1 and processIgnore mark this entry as the system tree. dtHistoCube uses
    // DtProcIdx == -1 to choose the system axis mapping.
    dtDtree SystemDtree = new dtDtree(
        ProcessIndex,
        processType.processIgnore,
        "Whole System",
        "UnkIcon",
        "SystemNotProcess",
        DTreeStart, DTreeEnd,
        RootDtreeAttributes,
        DtreeGen.RootDTNode);
    //
    // under the Small Data Pilot we prepare for automatic upload only if the cpu
    // data groups's are significantly different.
    //
    if (DtConfig.SaveDatForUpload == dtConfigInfo.SaveDatForUploadFlag.Grant)
      if (DtreeGen.RootDTNode.LowerBound == 0 && DtreeGen.RootDTNode.UpperBound == 0) // this is a cheap test of whether the root node was split.
        DtConfig.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request; // soft request to save

    dtDtreeStatistics SystemDtreeStats = new dtDtreeStatistics();

    SystemDtree.DtreeStatistics = SystemDtreeStats;
    Dtrees.Add(SystemDtree);

    // Process trees use the per-process rate counters. dtHistoCube maps these to the same axes as
    // their non-rate forms.
    List<dtAttrib> DtreeAttributes = new List<dtAttrib>();
    DtreeAttributes.Add(dtAttrib.dtCtrIOAllRate);
    DtreeAttributes.Add(dtAttrib.dtCtrProcTimeRate);
    DtreeAttributes.Add(dtAttrib.dtCtrProcPFRate);
    //
    // now we want to find the significant processes.
    //
    List<SampleProcess> WorkPrList = new List<SampleProcess>(proc_list.Count);
    foreach (SampleProcess pr in proc_list)
      if ((pr.ProcessType == processType.processApplication || pr.ProcessType == processType.processSystem) && pr.Nbusy > 0) // filter for user and kernel processes that were active during the interval
        WorkPrList.Add(pr);
    SampleProcess[] WorkPr = new SampleProcess[WorkPrList.Count];
    WorkPrList.CopyTo(WorkPr, 0);

    mycomparer ps = new mycomparer(ProcessSortType.ByProcessorTime);
    // Sorted by processor time so the first entries taken below are the ones reported.
    Array.Sort(WorkPr, ps);

    int ProcessesToReport = 7;
    int ReportedProcesses = 0;
    foreach (SampleProcess pr in WorkPr)
      {
      ReportedProcesses++;
      // The count is raised before the check, so at most ProcessesToReport trees are added. With
      // fewer candidates, all of them are reported.
      if (ReportedProcesses > ProcessesToReport) break;
      int WorkPrModIdx = pr.MainModuleIndex;
      int procidx = 0;
      // The tree needs the index into the unfiltered proc_list, so the entry is found again by
      // MainModuleIndex. The first entry with that module wins.
      while (  proc_list[procidx].MainModuleIndex != WorkPrModIdx
            && procidx < proc_list.Count) procidx++;
      Debug.Assert(procidx < proc_list.Count); // break if not found
      ProcessIndex = procidx;

      DtreeGen = new GenerateDecisionTree(
        filesamples,
        out DTreeStart,
        out DTreeEnd,
        ProcessIndex,
        DtreeAttributes
        );
      //
      // With Device Discovery (and possiby other actions), we know the description for this interval,
      // for this process, and we can store it in the Dtree.
      //
      dtDtree AProcessDtree = new dtDtree(
        ProcessIndex,
        proc_list[ProcessIndex].ProcessType,
        proc_list[ProcessIndex].MainModule.Name,
        "UnkIcon",
        proc_list[ProcessIndex].ProcessDescription,
        DTreeStart, DTreeEnd,
        DtreeAttributes,
        DtreeGen.RootDTNode);
      //
      // At this point we are prepared to generate the statistics for this process and store them in the dtree.
      //
      dtDtreeStatistics AProcessDtreeStats = new dtDtreeStatistics();

      // However, we do not generate these until we get a structure into which to store them.
      //
      AProcessDtree.DtreeStatistics = AProcessDtreeStats;
      // The system tree stays first in the list, followed by the process trees in processor-time
      // order.
      Dtrees.Add(AProcessDtree); //  place all process Dtreees in a list of Dtrees, one of which contains only system data).
      }
    //
    // Create and save the Dtree report if requested.
    //
    if (DtConfig.SaveDtrees == dtConfigInfo.SaveDtreeFlag.Yes)
      {
      // The report is written once and then copied, so both copies below are identical to this
      // file.
      string WriteNamePath = DtConfig.DirName + @"\" + DtConfig.DtreeReptFileName;
      DtreeWrite decisreportwrite = new DtreeWrite(WriteNamePath);
      decisreportwrite.WriteDtree(Dtrees, MySysInfo, DtConfig);
      //
      // copy .dat for upload in directory for upload
      //
      if (DtConfig.SaveDtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
        {
        DirectoryInfo DirToStoreData = new DirectoryInfo(DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR);
        // The directory is created on first use; File.Copy would otherwise fail for a missing
        // directory.
        if (!DirToStoreData.Exists) DirToStoreData.Create();
        File.Copy(WriteNamePath,
          DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + @"\" + DtConfig.DtreeReptFileName,
          true); // true allows overwrite
        }
      //
      // copy .dat for later menu instant reporting
      //
      if (DtConfig.SaveAsPrevious == dtConfigInfo.SaveAsPreviousFlag.Yes)
        {
        DirectoryInfo DirToStoreData = new DirectoryInfo(DtConfig.DirName + @"\PrevReports");
        // The PrevReports folder is created on first use and holds only the latest report of this
        // name.
        if (!DirToStoreData.Exists) DirToStoreData.Create();
        File.Copy(WriteNamePath,
          DtConfig.DirName + @"\PrevReports\" + DtConfig.DtreeReptFileName,
          true); // true allows overwrite
        }
      }
    }



#endregion Dtree and DatReport Class
#region DtreeViewers
#endregion DtreeViewers
  }
  
internal class dtHistoCube
  {
#region HistoCube
  internal const int nbuckets = 20;
  internal const int minbucket = 0;
  internal const int maxbucket = nbuckets - 1;
  /// <summary>
  /// One more edge than buckets: 20 buckets need 21 boundaries, and Bottoms[d, nbuckets] is the
  /// upper edge.
  /// </summary>
  internal const int bottomsbuckets = nbuckets + 1;

  internal double[,,] Buckets;
  internal double[] Bottom;
  internal double[] Top;
  internal double[] BucketSize;
  internal double[,] Bottoms; // array of histogram cube bottoms in 3 dims
  internal int ProcDim = 0;
  internal int AppCpuDim = 0;
  internal int IDim = 0;
  internal int DiskDim = 1;
  internal int AppIoDim = 1;
  internal int JDim = 1;
  internal int NetDim = 2;
  internal int AppPfDim = 2;
  internal int KDim = 2;
  internal int[] DtAttribToHistoDim;
  internal int[] HistoCubeToDtHistoDim; // the dimension in the Dtree histograms corresponding to I,J and K
  private List<dtAttrib> AttribList;

   /// This  constructor shapes Bottoms and Buckets, but does not fill them in.
  internal dtHistoCube(List <dtAttrib> __AttribList)
    {
    AttribList = __AttribList;

    Buckets = new double[nbuckets,nbuckets,nbuckets];
    Bottoms = new double[3, bottomsbuckets];
    // Indexed by (int)dtAttrib, so every attribute mapped here needs an enum value below
    // maxbucket.
    DtAttribToHistoDim = new int[maxbucket];
    HistoCubeToDtHistoDim = new int[3];
    }
  ///  This constructor takes a dtree subregion and a histocube bounding box, and fills histograms into the cube.
   /// The subregion (including the bounding box) are approximated by a voxel whose dimensions are fully
   /// defined by histograms.  We histogram the samples into the cube bounding box buckets.  The values in the
   /// dtree voxel need to be corrected relative to the cube bounding box.  Also, if the cube voxel expanded when
   /// dtree voxel was formed, we must rescale.

  internal dtHistoCube(dtDtree Dtree, dtvox DtreeVox)
    {
      dtNode RootNode = Dtree.DtreeRoot;
      AttribList = Dtree.DtreeAttribs;

      // We will extract the appropriate hustograms for myDim0, myDim1 and myDim2.  Connect those dimensions with I,J and K in the histocube, to
      // simplify the code
      Debug.Assert(AttribList.Count == 3);

      DtAttribToHistoDim = new int[maxbucket];
      HistoCubeToDtHistoDim = new int[3]; // the dimension in the Dtree histograms corresponding to I,J and K
      //
      // now we renumber the dtAttribs to a form N, N, N, where N is typically 0,1,2
      //
      if (Dtree.DtProcIdx == -1) // this indicates a system Dtree
        {
        DtAttribToHistoDim[(int)dtAttrib.dtCtrPercentProcTime] = 0;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrDiskBytesPerSec] = 1;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrNetBytesPerSec]  = 2;
        ProcDim = 0;
        IDim = 0;
        DiskDim = 1;
        JDim = 1;
        NetDim = 2;
        KDim = 2;
        // -1 marks "not yet mapped". The asserts below require each cube axis to find its
        // attribute in AttribList.
        for (int i = 0; i < 3; i++) HistoCubeToDtHistoDim[i] = -1; // Values and tests during debug
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrPercentProcTime,ProcDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrDiskBytesPerSec,DiskDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrNetBytesPerSec,NetDim);
        for (int i = 0; i < 3; i++) Debug.Assert(HistoCubeToDtHistoDim[i] != -1);
        }
      else // process Dtree
        {
        DtAttribToHistoDim[(int)dtAttrib.dtCtrProcTime] = 0;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrIOAll] = 1;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrProcPF]  = 2;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrProcTimeRate] = 0;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrIOAllRate] = 1;
        DtAttribToHistoDim[(int)dtAttrib.dtCtrProcPFRate] = 2;
        AppCpuDim = 0;
        IDim = 0;
        AppIoDim = 1;
        JDim = 1;
        AppPfDim = 2;
        KDim = 2;
        for (int i = 0; i < 3; i++) HistoCubeToDtHistoDim[i] = -1; // Values and tests during debugging
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcTime,AppCpuDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrIOAll,AppIoDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcPF,AppPfDim);
        // Rate and non-rate counters share a cube axis. Whichever form the Dtree was built with
        // sets the mapping, and a form absent from AttribList leaves it unchanged.
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcTimeRate,AppCpuDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrIOAllRate, AppIoDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcPFRate,AppPfDim);
        for (int i = 0; i < 3; i++) Debug.Assert(HistoCubeToDtHistoDim[i] != -1);
        }
      Buckets = new double[nbuckets,nbuckets,nbuckets];

      Bottom = new double[3];
      Top = new double[3];
      BucketSize = new double[3];
      Bottoms = new double[3, bottomsbuckets];
      int d;
      for (d=0; d<3; d++) // for each of the three Dtree attributes in the analysis
        {
        // The cube's extent comes from the caller's voxel, not from the tree. Tree nodes are later
        // placed inside this extent.
        Bottom[d] = DtreeVox.Dim[HistoCubeToDtHistoDim[d]].Bottom;
        Top[d] = DtreeVox.Dim[HistoCubeToDtHistoDim[d]].Top;
        double b = Bottom[d];
        // The cube spans the caller's voxel in nbuckets equal steps. For example, Bottom 0 and Top
        // 100 give a bucket size of 5 and edges 0, 5, …, 100.
        BucketSize[d] = (Top[d] - Bottom[d]) / nbuckets;
        // Bottoms holds nbuckets+1 edges, so the last entry equals Top and closes the final
        // bucket.
        for (int j = 0; j<bottomsbuckets; j++)
          {
          Bottoms[d,j] = b;
          b = b + BucketSize[d];
          }
        }
      //
      // Now we create a Dtree voxel to restrict the iteration, because we only want to explore the subspace
      // mapped by the Dtree.
      dtvox DtVoxel = new dtvox(RootNode.NumberOfElements);
      for (d=0; d<3; d++)
        {
        // DtVoxel takes the root node's own histogram bounds. These are converted below into
        // bucket ranges within the cube, which limits the recursion to the region the tree covers.
        DtVoxel.Dim[d].Bottom = RootNode.Histograms.Histograms[HistoCubeToDtHistoDim[d]].Bottom;
        DtVoxel.Dim[d].Top = RootNode.Histograms.Histograms[HistoCubeToDtHistoDim[d]].Top;
        }
      // Converts the real-valued root bounds into half-open bucket index ranges within [0,
      // maxbucket].
      dtbb dtbox = new dtbb(0, maxbucket, Bottoms, DtVoxel);

      double[,] BoxView = new double[3,2];
      DtreeVox.Viewer(BoxView);
      int[,] BBView = new int[3,2];
      dtbox.Viewer(BBView);
      double[,] DtVoxelView = new double[3, 2];
      DtVoxel.Viewer(DtVoxelView);

      // The return value is the total of rounded leaf sample counts placed in the cube.
      int NonZeroBuckets = BuildHistoCubeRecursively(RootNode, dtbox);
    }
  void CheckAndSetCubeToDtreeDims(dtAttrib DtreeAttrib, int HistoCubeDim)
    {
      int k = 0;
      while (k < 3 && AttribList[k] != DtreeAttrib) k++;
      if (k < 3) HistoCubeToDtHistoDim[HistoCubeDim] = k;
    }
  ///  This recursive method populates a 'dummy' histocube with data gleaned recursively from decision tree nodes.
  /// This "dummy" histocube has a bounding box corresponding to a subregion of the whole histocube for the process
  /// and sample bounds corresponding to the number of samples in the dtree leaf node.  The straightforward
  /// approach is to scan the samples in the bounding box, registering them in all nodes which they split to the
  /// bottom leaf of the tree.  That is, we want to copy the tree, but we want to associate samples with all nodes
  /// of the tree they propogate through to the bottom.
  /// For efficiency in representation and calculation, we invert the process. That is, for each node we create a dummy
  /// 3D subspace with some number of bins.  Each node strictly limits the subspace into which its box divides data.
  /// We can later project this subspace onto decision attributes.  Each interior dtree box divides its box in one
  /// decision dimension.  A leaf node simply locates itself somewhere in the 'dummy' 3D subspace and copies its
  /// samples into the bin locations corresponding to 1/3 of its samples in each dimension.  A parent node takes the
  /// projections from its children and copies those projections into its own 'dummy' 3D subspace, but not until
  /// it has zeroed out the decision dimension corresponding to its decision attribute.  This methodology is computationally
  /// adequate for samples with 2, 3 and 4 bins.  However, we don't know what those are.  Therefore, we simply
  /// build 20 bins in all dimensions of the dummy 3 space and the underpopulate the 3D bins when the node is
  /// a leaf with fewer numbers of the original data points (or bins).
  internal int BuildHistoCubeRecursively(dtNode TreeNode, dtbb TreeBB)
    {
    int[,] myBoxBounds = new int[3, 2];
    TreeBB.Viewer(myBoxBounds);
    if (TreeNode.DecisionAttribute == dtAttrib.dtLeafNode)
      {
      return ExpandNode(TreeNode, TreeBB);
      }
    else
      {
      // Only the axis the node splits on is narrowed; the other two keep the parent's bucket
      // range.
      int Hdim = DtAttribToHistoDim[(int)TreeNode.DecisionAttribute];
      // These three scans are chained, each starting where the previous one stopped. As a result
      // firstbucket <= lastbucket <= lastsub always holds.
      int firstbucket = ScanForBucket(
              TreeNode.LowerBound, TreeBB.Dim[Hdim].LoBnd, TreeBB.Dim[Hdim].HiBnd, Hdim);
      int lastbucket = ScanForBucket(
              TreeNode.DecisionValue, firstbucket, TreeBB.Dim[Hdim].HiBnd, Hdim);
      int lastsub = ScanForBucket(
              TreeNode.UpperBound, lastbucket, TreeBB.Dim[Hdim].HiBnd, Hdim);
      // The left child gets [firstbucket, lastbucket) and the right child gets [lastbucket,
      // lastsub). Because the ranges are half-open, the two children share the boundary bucket
      // index without overlapping.
      dtbb LeftBB = new dtbb(TreeBB);
      LeftBB.Dim[Hdim].LoBnd = firstbucket;
      LeftBB.Dim[Hdim].HiBnd = lastbucket;
      int[,] BBl = new int[3, 2];
      LeftBB.Viewer(BBl);
      dtbb RightBB = new dtbb(TreeBB);
      RightBB.Dim[Hdim].LoBnd = lastbucket;
      RightBB.Dim[Hdim].HiBnd = lastsub;
      int[,] BBr = new int[3, 2];
      RightBB.Viewer(BBr);
      int NumberOfGenedSamples = 0;
      // A missing child contributes no samples, so an interior node with one child counts only
      // that side.
      if (TreeNode.LeftDT != null)
        NumberOfGenedSamples = NumberOfGenedSamples + BuildHistoCubeRecursively(TreeNode.LeftDT, LeftBB);
      if (TreeNode.RightDT != null)
        NumberOfGenedSamples = NumberOfGenedSamples + BuildHistoCubeRecursively(TreeNode.RightDT, RightBB);
      return NumberOfGenedSamples;
      }
    }
  int ScanForBucket(double Value, int From, int To, int __Dim)
    {
    int i = From;
    for (; i < To; i++) if (Bottoms[__Dim, i] <= Value && Value < Bottoms[__Dim, i + 1]) { break; }
    // Returns the first bucket i in [From, To) whose edges hold Value (Bottoms[i] <= Value <
    // Bottoms[i+1]). If no bucket in range matches, the loop runs out and To itself is returned.
    // So values at or above the last edge land on To. With edges 0,5,10,… and From=0, the value 7
    // gives bucket 1.
    return i;
    }

  internal int ExpandVoxel(dtvox Voxel)
    {
    int[] myI1Idx = new int[3];
    int[] myI2Idx = new int[3];
    double ZoomFactor = 1d;
    double[,] VoxelView = new double[3,2];
    Voxel.Viewer(VoxelView);

    for (int i = 0; i < 3; i++)
      {
      myI1Idx[i] = ScanForBucket(Voxel.Dim[i].Bottom, minbucket, maxbucket, i);
      myI2Idx[i] = ScanForBucket(Voxel.Dim[i].Top, myI1Idx[i], maxbucket, i);
      // When Bottom and Top fall in the same bucket, the range is widened by one bucket. This
      // keeps the voxel covering at least one cell and keeps ZoomFactor from becoming zero before
      // the division below.
      if (myI2Idx[i] == myI1Idx[i]) myI2Idx[i]++;  // got caught by narrow bounding box
      ZoomFactor = ZoomFactor * (myI2Idx[i] - myI1Idx[i]);
      }
    // The voxel's samples are spread evenly over every cell it covers. For example, 12 samples
    // over a 2 x 3 x 2 block of buckets (ZoomFactor 12) add 1.0 to each cell.
    double ps = Voxel.Samples / ZoomFactor;
    for (int I = myI1Idx[IDim]; I < myI2Idx[IDim]; I++)
      {
      for (int J = myI1Idx[JDim]; J < myI2Idx[JDim]; J++)
        {
        for (int K = myI1Idx[KDim]; K < myI2Idx[KDim]; K++)
          {
          Buckets[I, J, K] += ps;
          }
        }
      }
    // The returned count is the voxel's own sample total, rounded, not the sum of the cells
    // written. The recursion's running total therefore counts leaf samples.
    return (int)Math.Round(Voxel.Samples);
    }

  internal void ProjectTo2D(dtHistoCube Histo3D)
    {
    // three -> two dimensions requires rearranging the array and fixing up bounding boxes
    int d1 = 0;
    int d2 = 1;
    int d3 = 2;
    int ds1 = 1;
    int ds2 = 2;

    Buckets = new double[nbuckets, nbuckets, nbuckets];

    Bottom = new double[3];
    Top = new double[3];
    BucketSize = new double[3];
    Bottoms = new double[3, bottomsbuckets];

    Top[d1] = Histo3D.Top[d1];
    Bottom[d1] = Histo3D.Bottom[d1];
    BucketSize[d1] = Histo3D.BucketSize[d1];
    for (int j = 0; j < bottomsbuckets; j++)
      Bottoms[d1, j] = Histo3D.Bottoms[d1, j];

    // Two source axes are folded into one axis as d2 + 10 * d3. For example, Top values of 5 and 3
    // give an axis top of 35 and a bucket size of 1.75.
    Top[ds1] = Histo3D.Top[d2] + 10d * Histo3D.Top[d3];
    Bottom[ds1] = 0d;
    BucketSize[ds1] = Top[ds1]/nbuckets; 
    double b = 0d;
    for (int j = 0; j < bottomsbuckets; j++)
      {
      Bottoms[ds1, j] = b;
      b = b + BucketSize[ds1];
      }

    Bottom[ds2] = 0d;
    // The third axis becomes unit buckets 0..20. Every folded voxel is placed in [0, 1), so all
    // samples land in its first bucket.
    BucketSize[ds2] = 1d;
    for (int j = 0; j < bottomsbuckets; j++)
      Bottoms[ds2, j] = (double)j;
    Top[ds2] = (double)nbuckets;

    dtvox MyVox = new dtvox(0d);
    for (int I = 0; I < nbuckets; I++)
      {
      for (int J = 0; J < nbuckets; J++)
        {
        for (int K = 0; K < nbuckets; K++)
          {
          // Here K walks the source's d1 axis and I, J walk d2 and d3, matching the voxel bounds
          // set below.
          if (Histo3D.Buckets[K, I, J] != 0d)
            {
            MyVox.Samples = Histo3D.Buckets[K, I, J];
            MyVox.Dim[d1].Bottom = Histo3D.Bottoms[d1, K];
            MyVox.Dim[d1].Top = Histo3D.Bottoms[d1, K + 1];
            MyVox.Dim[ds1].Bottom = Histo3D.Bottoms[d2, I] + 10d * Histo3D.Bottoms[d3, J];
            MyVox.Dim[ds1].Top = Histo3D.Bottoms[d2, I + 1] + 10d * Histo3D.Bottoms[d3, J + 1];
            MyVox.Dim[ds2].Bottom = 0d;
            MyVox.Dim[ds2].Top = 1d;
            double[,] VoxView = MyVox.View32();
            // Each non-empty source cell is re-spread into this cube's buckets by ExpandVoxel,
            // which adds to Buckets.
            int ho = ExpandVoxel(MyVox);
            }
          }
        }
      }
    }

  internal int ExpandNode(dtNode LeafNode, dtbb LeafBB)
    {
    dtvox LeafBox = new dtvox((double)LeafNode.NumberOfElements);
    // Leaf bounds are converted from bucket indices back to real values. This requires HiBnd <=
    // nbuckets so that Bottoms is indexed within its 21 edges.
    LeafBox.Dim[IDim].Bottom = Bottoms[IDim, LeafBB.Dim[IDim].LoBnd];
    LeafBox.Dim[IDim].Top = Bottoms[IDim, LeafBB.Dim[IDim].HiBnd];
    LeafBox.Dim[JDim].Bottom = Bottoms[JDim, LeafBB.Dim[JDim].LoBnd];
    LeafBox.Dim[JDim].Top = Bottoms[JDim, LeafBB.Dim[JDim].HiBnd];
    LeafBox.Dim[KDim].Bottom = Bottoms[KDim, LeafBB.Dim[KDim].LoBnd];
    LeafBox.Dim[KDim].Top = Bottoms[KDim, LeafBB.Dim[KDim].HiBnd];
    double[,] LeafBoxBnds = new double[3, 2];
    LeafBox.Viewer(LeafBoxBnds);
    return ExpandVoxel(LeafBox);
    }

  /// <summary>
  /// Each cell is marked rather than counted. Afterwards SumPluses counts cells occupied by only
  /// one leaf, and SumMinus counts cells both leaves occupy.
  /// </summary>
  internal void Compare(dtHistoCube LeftCube, dtHistoCube RightCube)
    {
    //
    // the idea is to compare histocubes produced from two different dtree leaf nodes.
    // result will be <0 if both cubes L and R contain samples there
    // result will be >0 if either L or R contains samples but the other one does not
    // result will be 0 if neither cube L nor R contain samples in that location
    //
    for (int I = 0; I < nbuckets; I++)
      {
      for (int J = 0; J < nbuckets; J++)
        {
        for (int K = 0; K < nbuckets; K++)
          {
          if (LeftCube.Buckets[I, J, K] != 0d && RightCube.Buckets[I, J, K] != 0d)
            Buckets[I, J, K] = -1d;
          else if (LeftCube.Buckets[I, J, K] == 0d && RightCube.Buckets[I, J, K] == 0d)
            Buckets[I, J, K] = 0d;
          else
            Buckets[I, J, K] = 1d;
          }
        }
      }
    }
  internal double SumPluses()
    {
    double sum = 0d;
    for (int I = 0; I < nbuckets; I++)
      {
      for (int J = 0; J < nbuckets; J++)
        {
        for (int K = 0; K < nbuckets; K++)
          {
          // This counts marked cells, not their values: each positive cell adds exactly 1.
          if (Buckets[I, J, K] > 0d) sum++;
          }
        }
      }
    return sum;
    }

  internal double SumMinus()
    {
    double sum = 0d;
    for (int I = 0; I < nbuckets; I++)
      {
      for (int J = 0; J < nbuckets; J++)
        {
        for (int K = 0; K < nbuckets; K++)
          {
          if (Buckets[I, J, K] < 0d) sum++;
          }
        }
      }
    return sum;
    }
  internal const double NoAttenuate = 0d;
  internal const double YesAttenuate = 1d;
  internal dtHistoVect ProjectI(double Attenuate)
    {
    dtHistoVect ProjVect = new dtHistoVect(nbuckets);
    for (int I = 0; I < nbuckets; I++)
      {
      ProjVect.Vector[I] = 0d;
      ProjVect.Bottoms[I] = Bottoms[IDim, I];  // maintain bounds using one of two parallel faces
      for (int J = 0; J < nbuckets; J++)
        {
        for (int K = 0; K < nbuckets; K++)
          if (Attenuate == YesAttenuate) // project with distance attenuation
            ProjVect.Vector[I] += Attenuate / (1d + Math.Sqrt((double)(J * J + K * K))) * Buckets[I, J, K];
          else
            ProjVect.Vector[I] += Buckets[I, J, K];
        }
      }
    //
    // Now correct the right extent of projVect, so that we get three group sizes when there are 3 groups
    // in the original data, and two group when there are two groups.
    ProjVect.Bottoms[nbuckets] = Bottoms[IDim, nbuckets];
    return ProjVect;
    }
  internal dtHistoVect ProjectJ(double Attenuate)
    {
    dtHistoVect ProjVect = new dtHistoVect(nbuckets);
    for (int I = 0; I < nbuckets; I++)
      {
      ProjVect.Vector[I] = 0d;
      ProjVect.Bottoms[I] = Bottoms[JDim, I];  // maintain bounds using one of two parallel faces
      for (int J = 0; J < nbuckets; J++)
        {
        for (int K = 0; K < nbuckets; K++)
          if (Attenuate == YesAttenuate) // project with distance attenuation
            ProjVect.Vector[I] += Attenuate / (1d + Math.Sqrt((double)(J * J + K * K))) * Buckets[J, I, K];
          else
            ProjVect.Vector[I] += Buckets[J, I, K];
        }
      }
    ProjVect.Bottoms[nbuckets] = Bottoms[JDim, nbuckets];
    return ProjVect;
    }
  internal dtHistoVect ProjectK(double Attenuate)
    {
    dtHistoVect ProjVect = new dtHistoVect(nbuckets);
    for (int K = 0; K < nbuckets; K++)
      {
      ProjVect.Vector[K] = 0d;
      ProjVect.Bottoms[K] = Bottoms[KDim, K];  // maintain bounds using one of two parallel faces
      for (int I = 0; I < nbuckets; I++)
        {
        for (int J = 0; J < nbuckets; J++)
          if (Attenuate == YesAttenuate) // project with distance attenuation
            ProjVect.Vector[K] += Attenuate / (1d + Math.Sqrt((double)(I * I + J * J))) * Buckets[I, J, K];
          else
            ProjVect.Vector[K] += Buckets[I, J, K];
        }
      }
    ProjVect.Bottoms[nbuckets] = Bottoms[KDim, nbuckets];
    return ProjVect;
    }
  internal dtHistoSquare ProjectJK(double Attenuate)
    {
    dtHistoSquare ProjSquare = new dtHistoSquare(nbuckets);
    int i;
    for (int J = 0; J < nbuckets; J++)
      {
      for (int K = 0; K < nbuckets; K++)
        {
        ProjSquare.Square[J, K] = 0d;
        for (i = 0; i < nbuckets; i++)
          if (Attenuate == YesAttenuate) // project with distance attenuation
            ProjSquare.Square[J, K] += Attenuate/(1 + i) * Buckets[i, J, K];
          else
            ProjSquare.Square[J, K] += Buckets[i, J, K];
        }
      }
    return ProjSquare;
    }
  internal dtHistoSquare ProjectIJ(double Attenuate)
    {
    dtHistoSquare ProjSquare = new dtHistoSquare(nbuckets);
    int i;
    for (int I = 0; I < nbuckets; I++)
      {
      for (int J = 0; J < nbuckets; J++)
        {
        ProjSquare.Square[I, J] = 0d;
        for (i = 0; i < nbuckets; i++)
          if (Attenuate == YesAttenuate) // project with distance attenuation
            ProjSquare.Square[I, J] += Attenuate/(1d + i) * Buckets[I, J, i];
          else
            ProjSquare.Square[I, J] += Buckets[I, J, i];
        }
      }
    return ProjSquare;
    }
  internal dtHistoSquare ProjectIK(double Attenuate)
    {
    dtHistoSquare ProjSquare = new dtHistoSquare(nbuckets);
    int i;
    for (int I = 0; I < nbuckets; I++)
      {
      for (int K = 0; K < nbuckets; K++)
        {
        ProjSquare.Square[I, K] = 0d;
        for (i = 0; i < nbuckets; i++)
          if (Attenuate == YesAttenuate) // project with distance attenuation
            ProjSquare.Square[I, K] += Attenuate/(1d + i) * Buckets[I, i, K];
          else
            ProjSquare.Square[I, K] += Buckets[I, i, K];
        }
      }
    return ProjSquare;
    }

  internal dtHistoVect ProjectDiagIJ(double Attenuate)
    {
    dtHistoVect DProjVect = new dtHistoVect(dtHistoSquare.diagbuckets());
    //
    // projection in the diagonal direction (IJ)
    //
    double Id = 0.0d;
    double Jd = 0.0d;
    double Rd;

    for (int diag = 0; diag < dtHistoSquare.diagbuckets(); diag++)
      {
      DProjVect.Vector[diag] = 0d;
      Id = Id + 0.5; // 0.5 is to throw diag plane upwards, so that boundary cases are counted
      Jd = Jd + 0.5; // for the next diagonal and are not counted for _this_ diagonal.
      for (int i = 0; i < diag + 1; i++)
        {
        int j = diag - i;
        // As i grows, i reaching nbuckets ends this diagonal. Only the K=0 plane of the cube is
        // read.
        if (j >= nbuckets) { continue; }
        if (i >= nbuckets) { break; }
        Rd = Math.Sqrt(Math.Pow(i - Id, 2d) + Math.Pow(j - Jd, 2d));
        if (Attenuate == YesAttenuate) // project with distance attenuation
          DProjVect.Vector[diag] += Attenuate / (1d + Rd) * Buckets[i, j, 0];
        else
          DProjVect.Vector[diag] += Buckets[i, j, 0];
        }
      }
    return DProjVect;
    }
  internal static int diagbuckets()
    {
    // Index sums i+j+k range from 0 to 57 with 20 buckets per axis, giving 58 diagonal planes.
    return 3 * (20 - 1) + 1;  // 20 buckets in three dimensions, subtract one for each dimension,
    // add one for the base zero.
    }
  internal dtHistoVect ProjectAttenIJK(double Attenuate)
    {
    dtHistoVect ProjVect = new dtHistoVect(dtHistoCube.diagbuckets());
    double Id = 0.0d;
    double Jd = 0.0d;
    double Kd = 0.0d;
    double Rd;
    int data = 0;

    for (int diag = 0; diag < ProjVect.Vector.Length; diag++)
      {
      ProjVect.Vector[diag] = 0d;
      // The reference point advances by about a third in each axis per diagonal plane.
      Id = Id + 0.333333;
      Jd = Jd + 0.333333;
      Kd = Kd + 0.333333;
      for (int i = 0; i <= diag + 1; i++)
        {
        for (int j = 0; j <= diag - i; j++)
          {
          int k = diag - (i + j);
          if (k >= nbuckets) continue;
          if (i >= nbuckets || j >= nbuckets)
            {
            break;
            }
          Rd = Math.Sqrt(Math.Pow(i - Id, 2d) + Math.Pow(j - Jd, 2d) + Math.Pow(k - Kd, 2d));
          // Unlike the single-axis projections, any non-zero Attenuate value here scales the
          // weight.
          if (Attenuate != NoAttenuate) // project with distance attenuation
            ProjVect.Vector[diag] += Attenuate / (1d + Rd) * Buckets[i, j, k];
          else
            ProjVect.Vector[diag] += Buckets[i, j, k];
          data++;
          }
        }
      }
    return ProjVect;
    }
  #endregion HistoCube
  internal struct dtbb // dt == decision tree
    {
      // a bounding box, in terms of histocube buckets min[0:2] and max[0:2]
      // We follow the convention that the left side and the bottom are
      // closed, and the right side and the top are open.
      //
      internal struct bnd
        {
        internal int LoBnd;
        internal int HiBnd;
        }
      internal const int I = 0;
      internal const int J = 1;
      internal const int K = 2;
      internal bnd[] Dim;
      internal dtbb(int __LoBnd, int __HiBnd)
        {
        Dim = new bnd[3];
        Dim[0].LoBnd = __LoBnd;
        Dim[0].HiBnd = __HiBnd;

        Dim[1].LoBnd = __LoBnd;
        Dim[1].HiBnd = __HiBnd;

        Dim[2].LoBnd = __LoBnd;
        Dim[2].HiBnd = __HiBnd;
        }
      internal dtbb(int __LoBnd, int __HiBnd, double[,] Bottoms, dtvox Voxel)
        {
        Dim = new bnd[3];
        for (int i = 0; i < 3; i++)
          {
          int j;
          double b = Voxel.Dim[i].Bottom;
          // Finds the bucket holding the voxel's bottom. If none matches, LoBnd ends up at
          // __HiBnd.
          for (j=__LoBnd; j<__HiBnd; j++)
            if (Bottoms[i,j] <= b && b < Bottoms[i,j+1]) { break; }
          Dim[i].LoBnd = j;
          double t = Voxel.Dim[i].Top;
          // The top search starts one bucket after LoBnd, so HiBnd is at least LoBnd+1 when the
          // range allows. A top beyond the last edge gives __HiBnd.
          for (j=j+1; j<__HiBnd; j++)
            if (Bottoms[i,j] <= t && t < Bottoms[i,j+1]) { break; }
          Dim[i].HiBnd = j;
          }
        }
      /// <summary>
      /// Copies into a fresh array. A plain struct copy would share Dim, and narrowing a child box
      /// would then change the parent's box.
      /// </summary>
      internal dtbb (dtbb OldBB)
        {
        Dim = new bnd[3];
        Dim[0].LoBnd = OldBB.Dim[0].LoBnd;
        Dim[0].HiBnd = OldBB.Dim[0].HiBnd;
        Dim[1].LoBnd = OldBB.Dim[1].LoBnd;
        Dim[1].HiBnd = OldBB.Dim[1].HiBnd;
        Dim[2].LoBnd = OldBB.Dim[2].LoBnd;
        Dim[2].HiBnd = OldBB.Dim[2].HiBnd;
        }
      internal void Viewer(int[,] V)
        {
        V[0, 0] = Dim[0].LoBnd;
        V[0, 1] = Dim[0].HiBnd;
        V[1, 0] = Dim[1].LoBnd;
        V[1, 1] = Dim[1].HiBnd;
        V[2, 0] = Dim[2].LoBnd;
        V[2, 1] = Dim[2].HiBnd;
        }
      }
  internal struct dtvox
    {
    // a voxel dimensioned in terms of dtree and tree voxels
    internal struct span
      {
      internal double Bottom;
      internal double Top;
      }
    internal const int I = 0;
    internal const int J = 1;
    internal const int K = 2;

    internal double Samples;
    internal span[] Dim;
    internal dtvox(double __Samples)
      {
      Dim = new span[3];
      Samples = __Samples;
      for (int d = 0; d < 3; d++)
        {
        Dim[d].Bottom = 0d;
        Dim[d].Top = 0d;
        }
      }
    /// <summary>
    /// Copies into a fresh array for the same reason: struct assignment alone would share Dim with
    /// OldVox.
    /// </summary>
    internal dtvox(dtvox OldVox)
      {
      Dim = new span[3];
      Dim[0].Bottom = OldVox.Dim[0].Bottom;
      Dim[0].Top = OldVox.Dim[0].Top;
      Dim[1].Bottom = OldVox.Dim[1].Bottom;
      Dim[1].Top = OldVox.Dim[1].Top;
      Dim[2].Bottom = OldVox.Dim[2].Bottom;
      Dim[2].Top = OldVox.Dim[2].Top;
      Samples = OldVox.Samples;
      }
    internal dtvox(int __Samples, dtHistograms Histograms)
      {
      Dim = new span[3];
      Samples = __Samples;
      dtHistograms.dthisto H1 = Histograms.GetHistogram(0);
      Dim[0].Bottom = H1.Bottom;
      Dim[0].Top = H1.Top;
      dtHistograms.dthisto H2 = Histograms.GetHistogram(1);
      Dim[1].Bottom = H2.Bottom;
      Dim[1].Top = H2.Top;
      dtHistograms.dthisto H3 = Histograms.GetHistogram(2);
      Dim[2].Bottom = H3.Bottom;
      Dim[2].Top = H3.Top;
      }
    /// <summary>
    /// Grows this voxel to the union of its own span and the first three histograms' spans. It
    /// never shrinks.
    /// </summary>
    internal void MaxBound(dtHistograms Histograms)
      {
      dtHistograms.dthisto H1 = Histograms.GetHistogram(0);
      Dim[0].Bottom = Math.Min(Dim[0].Bottom, H1.Bottom);
      Dim[0].Top = Math.Max(Dim[0].Top, H1.Top);
      dtHistograms.dthisto H2 = Histograms.GetHistogram(1);
      Dim[1].Bottom = Math.Min(Dim[1].Bottom, H2.Bottom);
      Dim[1].Top = Math.Max(Dim[1].Top, H2.Top);
      dtHistograms.dthisto H3 = Histograms.GetHistogram(2);
      Dim[2].Bottom = Math.Min(Dim[2].Bottom, H3.Bottom);
      Dim[2].Top = Math.Max(Dim[2].Top, H3.Top);
      }
    internal void Rescale(dtHistograms Histograms, 
        double Dim0Extend, double Dim1Extend, double Dim2Extend)
      {
      dtHistograms.dthisto H1 = Histograms.GetHistogram(0);
      Dim[0].Bottom = Math.Min(Dim[0].Bottom, H1.Bottom);
      // Each ExtendN is the ratio of the new top to the old top. For example, an old top of 50
      // grown to 80 gives 1.6.
      double t = Math.Max(Dim[0].Top, H1.Top);
      Dim0Extend = t / Dim[0].Top;
      Dim[0].Top = t;
      dtHistograms.dthisto H2 = Histograms.GetHistogram(1);
      Dim[1].Bottom = Math.Min(Dim[1].Bottom, H2.Bottom);
       t = Math.Max(Dim[1].Top, H2.Top);
      Dim1Extend = t / Dim[1].Top;
      Dim[1].Top = t;
      dtHistograms.dthisto H3 = Histograms.GetHistogram(2);
      Dim[2].Bottom = Math.Min(Dim[2].Bottom, H3.Bottom);
       t = Math.Max(Dim[2].Top, H3.Top);
      Dim2Extend = t / Dim[2].Top;
      Dim[2].Top = t;
      }
    internal double[,] View32()
      {
      double[,] V = new double[3, 2];
      V[0, 0] = Dim[0].Bottom;
      V[0, 1] = Dim[0].Top;
      V[1, 0] = Dim[1].Bottom;
      V[1, 1] = Dim[1].Top;
      V[2, 0] = Dim[2].Bottom;
      V[2, 1] = Dim[2].Top;
      return V;
      }
    internal void Viewer(double[,] V)
      {
      V[0, 0] = Dim[0].Bottom;
      V[0, 1] = Dim[0].Top;
      V[1, 0] = Dim[1].Bottom;
      V[1, 1] = Dim[1].Top;
      V[2, 0] = Dim[2].Bottom;
      V[2, 1] = Dim[2].Top;
      }
    }
  internal struct dtproj {
    internal const int I = 0;
    internal const int J = 1;
    internal const int K = 2;
    internal const int YesProject = 1;
    internal const int NoProject = 0;
    internal const double YesAtten = 1d;
    internal const double NoAtten = 0d;
    internal int[] Dim;
    internal double[] Atten;
    /// <summary>
    /// The argument only exists because a struct cannot declare a parameterless constructor in this
    /// language; the constructor sets up Dim and Atten, all zero.
    /// </summary>
    internal dtproj(int dummy)
      {
      Dim = new int[3];
      Atten = new double[3];
      Dim[0] = 0;
      Dim[1] = 0;
      Dim[2] = 0;
      Atten[0] = 0d;
      Atten[1] = 0d;
      Atten[2] = 0d;
      }
    }

  }
}
