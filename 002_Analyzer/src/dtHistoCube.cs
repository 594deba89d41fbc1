/*
 * Turns a three-attribute decision tree into a 20×20×20 histogram and then reduces it to simpler
 * shapes. The tree constructor fixes which tree attributes feed the three cube axes and lays 21
 * equal-width bucket edges per axis over the given voxel's range. It then walks the tree from its
 * root, narrowing a bucket box (dtbb) at each decision node; at each leaf it spreads the leaf's
 * sample count evenly over the buckets that box covers. Other members fold a cube into two axes,
 * compare two cubes cell by cell, and project a cube onto vectors (dtHistoVect) or squares
 * (dtHistoSquare), optionally weighting cells by distance. Buckets and Bottoms are the state those
 * methods read and write, so a cube needs its grid before anything is expanded into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analyzer
{
    class dtHistoCube
    {
        /// <summary>
        /// Twenty buckets per axis, indexed minbucket..maxbucket. bottomsbuckets counts edges, one
        /// more than buckets, so Bottoms row d holds edges 0..20 and bucket b spans Bottoms[d,b] up
        /// to Bottoms[d,b+1].
        /// </summary>
        internal const int nbuckets = 20;
        internal const int minbucket = 0;
        internal const int maxbucket = 19;
        internal const int bottomsbuckets = nbuckets + 1;
        /// <summary>
        /// Flags compared exactly against the Attenuate argument. ProjectI/J/K, the square
        /// projections and ProjectDiagIJ weight only when passed exactly YesAttenuate, while
        /// ProjectAttenIJK weights for any nonzero value.
        /// </summary>
        internal const double NoAttenuate = 0.0;
        internal const double YesAttenuate = 1.0;
        /// <summary>
        /// Sample mass per cell, indexed [i,j,k] by bucket on each cube axis. The values are
        /// doubles because a leaf's count is split evenly across its cells and is usually
        /// fractional.
        /// </summary>
        internal double[, ,] Buckets;
        /// <summary>
        /// Per-axis value range and bucket width. The list constructor leaves them null; the tree
        /// constructor or ProjectTo2D fills them.
        /// </summary>
        internal double[] Bottom;
        internal double[] Top;
        internal double[] BucketSize;
        /// <summary>
        /// Bucket edges as [axis, edge]. ScanForBucket and the dtbb constructor search these rows
        /// to turn values into bucket indices.
        /// </summary>
        internal double[,] Bottoms;

        // map the multidim cube attribute to the Dtree attribute
        internal int[] DtAttribToHistoDim;
        /// <summary>
        /// For each cube axis, the position (0..2) of its attribute within the tree's attribute
        /// list, or -1 while no match has been found. It selects which span of the tree voxel and
        /// which root histogram feed that axis.
        /// </summary>
        internal int[] HistoCubeToDtHistoDim;

        /// <summary>
        /// Attribute order of the source tree; only its first three entries are searched when
        /// mapping axes.
        /// </summary>
        private List<dtAttrib> AttribList;

        // Very first Dtree has histo dims:  disk, net, proc.  Use those features with change cognizance.
        internal int DiskDim = 1;  //1 is default
        /// <summary>
        /// Axis numbers kept as fields. The tree constructor sets them to 0, 1 and 2 again, and
        /// IDim, JDim and KDim choose the Bottoms row from which ProjectI/J/K take their vector
        /// edges.
        /// </summary>
        internal int NetDim = 2;  //2 is default
        internal int ProcDim = 0; //0 is default
        
        // Start with App Dtree: histo dims are app cpu busy, app disk rate 
        // and app page fault rate. On overbusy host or upon new baseline load, the app's 
        // histo levels will rise for all 3 dims. App efficiency index differentiates.
        internal int AppCpuDim = 0; //0 is default
        internal int AppIoDim = 1;  //1 is default
        internal int AppPfDim = 2;  //2 is default

        // Subsequent Dtree dims. Try to parallel Proc levels of AppCpuBusy, AppDisk, AppPageFault.
        internal int IDim = 0;  //0 is default
        internal int JDim = 1;  //1 is default
        internal int KDim = 2;  //2 is default
      
        // constructor from reading xml file
        internal dtHistoCube(List<dtAttrib> __AttribList)
        {
            // Only storage is allocated: Buckets and Bottoms start at zero, and Bottom, Top and
            // BucketSize stay null, so nothing here sets the edges.
            AttribList = __AttribList;
            Buckets = new double[nbuckets, nbuckets, nbuckets];
            Bottoms = new double[3, bottomsbuckets];
            DtAttribToHistoDim = new int[maxbucket];
            HistoCubeToDtHistoDim = new int[3];
        }

        /// <summary>
        /// DtreeVox gives the value range of each tree dimension, and the root node's histograms
        /// give the range the data occupies. The tree's first three attributes must include one
        /// attribute for each cube axis. HistoCubeToDtHistoDim is used as an array index below, and
        /// an entry still at -1 would throw IndexOutOfRangeException.
        /// </summary>
        internal dtHistoCube(dtDtree Dtree, dtvox DtreeVox)
        {
            // assume I,J,K are the first 3 attributes of this Dtree, use them for HistoCube dims.

            dtNode topnode = Dtree.DtreeRoot;

            // AttribList must be set before the CheckAndSetCubeToDtreeDims calls below, which
            // search it.
            AttribList = Dtree.DtreeAttribs;
            DtAttribToHistoDim = new int[maxbucket];
            HistoCubeToDtHistoDim = new int[3];


            int ddim;
            int ipdim;

            // A DtProcIdx of -1 selects the system axes (processor time, disk bytes, network
            // bytes). Any other value selects the per-process axes (cpu, I/O, page faults), where
            // a counter and its rate form map to the same axis. DtAttribToHistoDim is indexed by
            // the attribute's integer value and tells which cube axis a split on that attribute
            // narrows.
            if (Dtree.DtProcIdx == -1)  //no DtProcIdx, this is a Dproc attribute
            {
                // map the cube histo index to the DtAttrib
                DtAttribToHistoDim[(int)dtAttrib.dtCtrPercentProcTime] = 0; //ProcDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrDiskBytesPerSec] = 1; //DiskDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrNetBytesPerSec] = 2;  //NetDim

                ProcDim = 0;
                IDim = 0;
                DiskDim = 1;
                JDim = 1;
                NetDim = 2;
                KDim = 2;

                // Reset to -1 because the fresh array holds 0, which is itself a valid tree
                // position; an axis whose attribute is absent must stay marked as unmapped.
                for (ddim = 0; ddim < 3; ddim++ )
                {
                    HistoCubeToDtHistoDim[ddim] = -1;
                }

                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrPercentProcTime, ProcDim);
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrDiskBytesPerSec, DiskDim);
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrNetBytesPerSec, NetDim);
            }
            else
            {
                // map the cube histo index to the DtAttrib
                DtAttribToHistoDim[(int)dtAttrib.dtCtrProcTime] = 0; //AppCpuDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrIOAll] = 1;    //AppIoDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrProcPF] = 2;  //AppPfDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrProcTimeRate] = 0; //AppCpuDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrIOAllRate] = 1;    //AppIoDim
                DtAttribToHistoDim[(int)dtAttrib.dtCtrProcPFRate] = 2;  //AppPfDim

                AppCpuDim = 0;
                IDim = 0;
                AppIoDim = 1;
                JDim = 1;
                AppPfDim = 2;
                KDim = 2;

                for (ipdim = 0; ipdim < 3; ipdim++)
                {
                    HistoCubeToDtHistoDim[ipdim] = -1;
                }

                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcTime, AppCpuDim);
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrIOAll, AppIoDim);
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcPF, AppPfDim);
                // When both a counter and its rate appear among the first three attributes, the
                // rate call runs later, and its position overwrites the counter's for that axis.
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcTimeRate, AppCpuDim);
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrIOAllRate, AppIoDim);
                CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcPFRate, AppPfDim);
            }

            Buckets = new double[nbuckets, nbuckets, nbuckets];
            Bottom = new double[3];
            Top = new double[3];
            BucketSize = new double[3];
            Bottoms = new double[3, bottomsbuckets];

            int horzdim;
            double iupperlimval;
            int ilimitindex;
            // Lays out 21 equal-width edges per axis over the tree voxel's range. Example: Bottom
            // 10 and Top 50 give BucketSize 2 and edges 10, 12, ..., 50. Because the edges are
            // built by repeated addition, the last one can differ slightly from Top through
            // rounding.
            for (horzdim = 0; horzdim < 3; horzdim++)
            {
                // initialize bottoms grid
                // nbuckets is 20, all segments of equal width
                Bottom[horzdim] = DtreeVox.Dim[HistoCubeToDtHistoDim[horzdim]].Bottom;
                Top[horzdim] = DtreeVox.Dim[HistoCubeToDtHistoDim[horzdim]].Top;
                iupperlimval = Bottom[horzdim];
                BucketSize[horzdim] = (Top[horzdim] - Bottom[horzdim]) / 20;
                for (ilimitindex = 0; ilimitindex < bottomsbuckets; ilimitindex++)
                {
                    // for disk
                    //  0,    5,    10,      15, .....       90,  95, 100
                    // for proc %
                    //  0,    1,     2,      3   .....       18,  19, 20
                    Bottoms[horzdim, ilimitindex] = iupperlimval;
                    iupperlimval = iupperlimval + BucketSize[horzdim];
                }
            }

            // Scan the top node histograms to get a fast bounding box expressed in histocube buckets.
 
            dtvox normalvox = new dtvox((double)topnode.NumberOfElements);
            // Reduces the root node's histogram ranges to a bucket box, so the recursion starts
            // from the buckets the data covers rather than the full 0..19 grid. The voxel carries
            // the root's element count, but the box constructor reads only its spans.
            for (int normidim = 0; normidim < 3; normidim++)
            {
                normalvox.Dim[normidim].Bottom = topnode.Histograms.Histograms[HistoCubeToDtHistoDim[normidim]].Bottom;
                normalvox.Dim[normidim].Top = topnode.Histograms.Histograms[HistoCubeToDtHistoDim[normidim]].Top;
            }
            dtbb normalbb = new dtbb(minbucket, maxbucket, Bottoms, normalvox);
            double[,] vView = new double[3, 2];
            DtreeVox.Viewer(vView);
            int[,] nView = new int[3, 2];
            normalbb.Viewer(nView);
            double[,] vorView = new double[3, 2];
            normalvox.Viewer(vorView);

            // Fills Buckets with every leaf's element count, each spread over the leaf's buckets.
            BuildHistoCubeRecursively(topnode, normalbb);
        }

        /// <summary>
        /// Searches only the first three tree attributes for DtreeAttrib. If it is found at
        /// position p, HistoCubeToDtHistoDim[HistoCubeDim] becomes p; otherwise the entry is left
        /// as it was. The list needs at least three entries unless the attribute is found earlier.
        /// </summary>
        private void CheckAndSetCubeToDtreeDims(dtAttrib DtreeAttrib, int HistoCubeDim)
        {
            int attrindex = 0;
            while (attrindex < 3 && AttribList[attrindex] != DtreeAttrib)
            {
                attrindex++;
            }
            if (attrindex < 3)
            {
                // found the Dtree dimension that the attribute got mapped into
                HistoCubeToDtHistoDim[HistoCubeDim] = attrindex;
            }

        }
        
        /// <summary>
        /// Depth-first walk that mirrors the tree's splits in bucket space. It returns the sum of
        /// the rounded sample counts written by the leaves beneath TreeNode. A leaf is expanded
        /// using its box; a decision node narrows the box on the axis of its decision attribute and
        /// recurses into each child present.
        /// </summary>
        internal int BuildHistoCubeRecursively(dtNode TreeNode, dtbb TreeBB)
        {
            int totalsamples;
            int[,] vTreeBB = new int[3, 2];
            TreeBB.Viewer(vTreeBB);

            if (TreeNode.DecisionAttribute == dtAttrib.dtLeafNode)
            {
                // have reached a leaf node, convert it to a normal voxel.
                return ExpandNode(TreeNode, TreeBB);
            }

            // Three chained scans: the lower bound is searched from the box's low bucket, the
            // decision value from the lower bound's bucket, and the upper bound from the decision
            // value's bucket. Each is capped at the box's HiBnd, so lo <= mid <= upper <= HiBnd.
            // Example with edges 0,5,10,...: a box 0..19 with LowerBound 0, DecisionValue 12 and
            // UpperBound 40 gives 0, 2 and 8.
            int mydim;
            // have reached a decision node, map its dimension.
            mydim = DtAttribToHistoDim[(int)TreeNode.DecisionAttribute];

            // Consult the bounding box for the limit
            int mylobnd = ScanForBucket(TreeNode.LowerBound, TreeBB.Dim[mydim].LoBnd, TreeBB.Dim[mydim].HiBnd, mydim);
            // Check within upper bound in case of small bounding box
            int mymidbnd = ScanForBucket(TreeNode.DecisionValue, mylobnd, TreeBB.Dim[mydim].HiBnd, mydim);
            // Check within upper bound in case of small bounding box
            int myupperbnd = ScanForBucket(TreeNode.UpperBound, mymidbnd, TreeBB.Dim[mydim].HiBnd, mydim);

            // The copy constructors give each child its own Dim array. dtbb is a struct, but Dim
            // is an array, so plain assignment would share it, and a child's edit would change
            // both the parent and its sibling. The children share the split bucket: left covers
            // lo..mid, right covers mid..upper.
            dtbb leftchildbb = new dtbb(TreeBB);  // my left child
            leftchildbb.Dim[mydim].LoBnd = mylobnd;
            leftchildbb.Dim[mydim].HiBnd = mymidbnd;
            int[,] vLeft = new int[3, 2];
            leftchildbb.Viewer(vLeft);

            dtbb rightchildbb = new dtbb(TreeBB); // my right child
            rightchildbb.Dim[mydim].LoBnd = mymidbnd;
            rightchildbb.Dim[mydim].HiBnd = myupperbnd;
            int[,] vRight = new int[3, 2];
            rightchildbb.Viewer(vRight);

            // A missing child contributes nothing, so a decision node with no children returns 0.
            totalsamples = 0;
            if (TreeNode.LeftDT != null)
            {
                totalsamples += BuildHistoCubeRecursively(TreeNode.LeftDT, leftchildbb);
            }

            if (TreeNode.RightDT != null)
            {
                totalsamples += BuildHistoCubeRecursively(TreeNode.RightDT, rightchildbb);
            }

            return totalsamples;
        }

        /// <summary>
        /// ScanForBucket - find the bucket whose range holds the input value.
        ///  Returns the bucket index.  Start at input bucket, exit with the bucket number 
        ///  where the decision rule falls, or the upper scan limit.
        /// </summary>
        private int ScanForBucket(double Value, int From, int To, int __Dim)
        {
            // Returns the first bucket whose half-open range [Bottoms[b], Bottoms[b+1]) holds
            // Value, or To when none does. That includes values below Bottoms[From] and values at
            // or above Bottoms[To]. From >= To returns From unchanged. Example with edges
            // 0,5,10,...: Value 12 scanned from 0 to 19 stops at bucket 2.
            int bkt = From;
            while (bkt < To)
            {
                if ((Bottoms[__Dim, bkt] <= Value) && (Value < Bottoms[__Dim, bkt + 1]))
                    break;
                bkt++;
            }
            return bkt;
        }

        /// <summary>
        /// Spreads a voxel's samples evenly over the buckets its spans cover and returns the sample
        /// count rounded to an integer. On each axis the covered buckets run from ilo, which holds
        /// Bottom, up to but not including iup, which holds Top. Example: buckets 2..4 on axis 0,
        /// bucket 1 on axis 1 and bucket 0 on axis 2 give area 3, so 30 samples add 10 to each of
        /// three cells.
        /// </summary>
        internal int ExpandVoxel(dtHistoCube.dtvox Voxel)
        {
            int[] ilo = new int[3];
            int[] iup = new int[3];
            double voxarea = 1.0;

            double[,] vView = new double[3, 2];
            Voxel.Viewer(vView);

            // scan the three histogram dimensions, find the corresponding HistoCube dimension.
            for (int dim = 0; dim < 3; dim++)
            {
                // Voxel axis dim is searched against Bottoms row dim, so the voxel's spans must
                // already be ordered as cube axes. A Bottom that falls in no bucket yields
                // maxbucket.
                ilo[dim] = ScanForBucket(Voxel.Dim[dim].Bottom, minbucket, maxbucket, dim);

                // start where the lower scan left off. The ranges overlap!
                iup[dim] = ScanForBucket(Voxel.Dim[dim].Top, ilo[dim], maxbucket, dim);
                // If Top falls in the same bucket as Bottom, the width would be 0 and voxarea
                // would become 0. The range is therefore widened to that one bucket.
                if (iup[dim] == ilo[dim])
                    iup[dim]++;

                // iup is capped at maxbucket (19) and the range excludes iup, so bucket 19
                // receives samples only when the voxel's Bottom falls in it.
                voxarea *= (iup[dim] - ilo[dim]);
            }

            // assume samples per bucket are evenly distributed.
            double samplebkt = Voxel.Samples / voxarea;

            for (int idim = ilo[0]; idim < iup[0]; idim++)
            {
                for ( int jdim = ilo[1]; jdim < iup[1]; jdim++ )
                {
                    for ( int kdim = ilo[2]; kdim < iup[2]; kdim++ )
                    {
                        Buckets[idim, jdim, kdim] += samplebkt;
                    }

                }
            }
            // Returns the voxel's own count rather than the amount written, so callers summing
            // results get whole-sample totals.
            return (int)Math.Round(Voxel.Samples);
        }

        /// <summary>
        /// Rebuilds this cube as a two-axis view of Histo3D. Axis 0 copies Histo3D's axis 0. Axis 1
        /// becomes a combined axis whose value is the axis-1 value plus 10 times the axis-2 value.
        /// Axis 2 becomes a placeholder with unit edges 0..20. The fresh allocations discard any
        /// earlier contents of this cube.
        /// </summary>
        internal void ProjectTo2D(dtHistoCube Histo3D)
        {
            const int iproc = 0;
            const int jdisk = 1;
            const int kpf = 2;
            const int hdisk = 1;
            const int hpf = 2;

            // accept histocube from Dproc, where lower var is i, middle is j, upper is k.
            // .... keep the i dimension, fold j and k into one dimension j + 10 * k on the j axis,
            // .... and leave the k axis as a unit placeholder.

            Buckets = new double[nbuckets, nbuckets, nbuckets];
            Bottom = new double[3];
            Top = new double[3];
            BucketSize = new double[3];
            Bottoms = new double[3, bottomsbuckets]; 

            Top[iproc] = Histo3D.Top[iproc];
            Bottom[iproc] = Histo3D.Bottom[iproc];
            BucketSize[iproc] = Histo3D.BucketSize[iproc];

            int ir;
            for (ir = 0; ir < bottomsbuckets; ir++)
            {
                Bottoms[iproc, ir] = Histo3D.Bottoms[iproc, ir];
            }

            // j + 10 * k

            Top[hdisk] = Histo3D.Top[jdisk] + (10.0 * Histo3D.Top[kpf]);
            Bottom[hdisk] = 0.0;
            // The combined axis starts at 0 and reaches Top_j + 10·Top_k in 20 equal steps.
            // Example: tops of 100 and 20 give Top 300 and BucketSize 15.
            BucketSize[hdisk] = Top[hdisk] / 20.0;
            double runninglim = 0.0;

            int jr;
            for ( jr = 0; jr < bottomsbuckets; jr++ )
            {
                Bottoms[hdisk, jr] = runninglim;
                runninglim += BucketSize[hdisk];
            }

             // unit placeholder on the k-dim
            Bottom[hpf] = 0;
            // Edges 0, 1, ..., 20 on the placeholder axis. Every voxel below spans 0..1 on it,
            // which ExpandVoxel maps to bucket 0 only.
            BucketSize[hpf] = 1;

            int kr;
            for (kr = 0; kr < bottomsbuckets; kr++)
            {
                Bottoms[hpf, kr] = kr;
            }
            Top[hpf] = 20;

            // scratch voxel
            dtvox outvox = new dtHistoCube.dtvox(0);

            // The loop names do not follow the axes: kdim walks Histo3D axis 0, idim walks axis 1
            // and jdim walks axis 2, as the index Buckets[kdim, idim, jdim] shows.
            for (int idim = 0; idim < nbuckets; idim++) //jdisk
            {
                for (int jdim = 0; jdim < nbuckets; jdim++ ) //kpf
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++ ) //iproc
                    {
                        // HistoCube is 'dumb'. Will write in zero-sample buckets. Skip.
                        if (Histo3D.Buckets[kdim, idim, jdim] != 0 )
                        {
                            outvox.Samples = Histo3D.Buckets[kdim, idim, jdim];
                            outvox.Dim[iproc].Bottom = Histo3D.Bottoms[iproc, kdim];
                            outvox.Dim[iproc].Top = Histo3D.Bottoms[iproc, kdim + 1];
                            // Each source cell becomes one voxel whose combined span runs from the
                            // low j-edge + 10·low k-edge to the same sum of high edges. Example: a
                            // cell with axis-1 edges 5..10 and axis-2 edges 1..2 spans 15..30.
                            // ExpandVoxel then fills the combined buckets from the one holding 15
                            // up to, but not including, the one holding 30.
                            outvox.Dim[hdisk].Bottom = Histo3D.Bottoms[jdisk, idim] + (10.0 * Histo3D.Bottoms[kpf, jdim]);
                            outvox.Dim[hdisk].Top = Histo3D.Bottoms[jdisk, idim + 1] + (10.0 * Histo3D.Bottoms[kpf, jdim + 1]);
                            outvox.Dim[hpf].Bottom = 0; //k-dimension not touched
                            outvox.Dim[hpf].Top = 1;
                            outvox.View32();
                            // The same scratch voxel is reused; every field ExpandVoxel reads is
                            // overwritten before each call.
                            ExpandVoxel(outvox);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Turns a leaf's bucket box back into values by reading edges. The low side comes from
        /// Bottoms[LoBnd] and the top from Bottoms[HiBnd], which is the lower edge of bucket HiBnd
        /// itself. ExpandVoxel therefore covers buckets LoBnd up to HiBnd - 1, or just LoBnd when
        /// the two are equal. Example: a box 3..7 on an axis fills buckets 3, 4, 5 and 6.
        /// </summary>
        internal int ExpandNode(dtNode LeafNode, dtbb LeafBB)
        {
            dtHistoCube.dtvox newvox = new dtvox((double)LeafNode.NumberOfElements);
            newvox.Dim[0].Bottom = Bottoms[0, LeafBB.Dim[0].LoBnd];
            newvox.Dim[0].Top = Bottoms[0, LeafBB.Dim[0].HiBnd];
            newvox.Dim[1].Bottom = Bottoms[1, LeafBB.Dim[1].LoBnd];
            newvox.Dim[1].Top = Bottoms[1, LeafBB.Dim[1].HiBnd];
            newvox.Dim[2].Bottom = Bottoms[2, LeafBB.Dim[2].LoBnd];
            newvox.Dim[2].Top = Bottoms[2, LeafBB.Dim[2].HiBnd];

            double[,] vNewVox = new double[3, 2];
            newvox.Viewer(vNewVox);

            // find out which buckets are covered by the leaf node...
            return ExpandVoxel(newvox);
        }

        /// <summary>
        /// Marks each cell of this cube from the occupancy of that cell in the two inputs, ignoring
        /// the counts themselves. A cell becomes -1 where both are nonzero, 0 where both are zero,
        /// and +1 where exactly one is nonzero. Every cell of this cube is overwritten, and the
        /// three cubes need the same bucket grid for a cell to mean the same value range.
        /// </summary>
        internal void Compare(dtHistoCube LeftCube, dtHistoCube RightCube)
        {
            for (int idim = 0; idim < nbuckets; idim++)
            {
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {  
                        if ((LeftCube.Buckets[idim, jdim, kdim] != 0) && (RightCube.Buckets[idim, jdim, kdim] != 0))
                        {
                            Buckets[idim, jdim, kdim] = -1; // -1 represents L-R
                        }
                        else if ((LeftCube.Buckets[idim, jdim, kdim] == 0) && (RightCube.Buckets[idim, jdim, kdim] == 0))
                        {
                            Buckets[idim, jdim, kdim] = 0; // both are empty
                        }
                        else
                        {
                            Buckets[idim, jdim, kdim] = 1; // + 1 represents R-L
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Counts cells above zero instead of adding their values. After Compare, this is the
        /// number of cells occupied in exactly one of the two cubes.
        /// </summary>
        internal double SumPluses()
        {
            double sum = 0.0;

            // Sum the additions operations
            for (int idim = 0; idim < nbuckets; idim++)
            {
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Buckets[idim, jdim, kdim] > 0)
                        {
                            sum += 1; 
                        }
                    }
                }
            }
 
            return sum ;
       }

        /// <summary>
        /// Counts cells below zero. After Compare, this is the number of cells occupied in both
        /// cubes.
        /// </summary>
        internal double SumMinus()
        {
            double sum = 0.0;

            // Sum the subtractions operations
            for (int idim = 0; idim < nbuckets; idim++)
            {
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        
                        if (Buckets[idim, jdim, kdim] < 0)
                        {
                            sum += 1;
                        }
                    }
                }
            }

            return sum;
        }

        
        /// <summary>
        /// Collapses axes 1 and 2 into a 20-bucket vector along axis 0, taking edges from Bottoms
        /// row IDim. With YesAttenuate each cell is weighted 1/(1+√(j²+k²)), so cells near j = k =
        /// 0 dominate; for example, j = 3 and k = 4 give weight 1/6. Any other Attenuate value sums
        /// the cells unweighted.
        /// </summary>
        internal dtHistoVect ProjectI(double Attenuate)
        {
            dtHistoVect HistoI = new dtHistoVect(nbuckets);

            for (int idim = 0; idim < nbuckets; idim++)
            {
                HistoI.Vector[idim] = 0;
                HistoI.Bottoms[idim] = Bottoms[IDim, idim];

                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Attenuate == YesAttenuate)
                        {
                            HistoI.Vector[idim] += Attenuate / (1 + Math.Sqrt(jdim * jdim + kdim * kdim)) * Buckets[idim, jdim, kdim];
                        }
                        else
                        {
                            HistoI.Vector[idim] += Buckets[idim, jdim, kdim];
                        }
                    }
                }
            }
            // The 21st edge is copied after the loop because the loop fills only edges 0..19.
            HistoI.Bottoms[nbuckets] = Bottoms[IDim, nbuckets];

            return HistoI;            // project in I dimension
        }

        /// <summary>
        /// Works like ProjectI along axis 1, with edges from row JDim. The loop variables named
        /// jdim and kdim actually run over axes 0 and 2 (Buckets[jdim, idim, kdim]), so the weight
        /// uses the distance of those two indices from zero.
        /// </summary>
        internal dtHistoVect ProjectJ(double Attenuate)
        {
            dtHistoVect HistoJ = new dtHistoVect(nbuckets);

           for (int idim = 0; idim < nbuckets; idim++)
            {
                HistoJ.Vector[idim] = 0;
                HistoJ.Bottoms[idim] = Bottoms[JDim, idim];
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Attenuate == YesAttenuate)
                        {
                            HistoJ.Vector[idim] += Attenuate / (1 + Math.Sqrt(jdim * jdim + kdim * kdim)) * Buckets[jdim, idim, kdim];
                        }
                        else
                        {
                            HistoJ.Vector[idim] += Buckets[jdim, idim, kdim];
                        }
                    }
                }
            }
            HistoJ.Bottoms[nbuckets] = Bottoms[JDim, nbuckets];

            return HistoJ;           //project in J dimension
        }

        /// <summary>
        /// Works like ProjectI along axis 2, summing over axes 0 and 1 and weighting by their
        /// distance from zero. The edges come from Bottoms row KDim.
        /// </summary>
        internal dtHistoVect ProjectK(double Attenuate)
        {
            dtHistoVect HistoK = new dtHistoVect(nbuckets);

            for (int idim = 0; idim < nbuckets; idim++)
            {
                HistoK.Vector[idim] = 0;
                HistoK.Bottoms[idim] = Bottoms[KDim, idim];

                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Attenuate == YesAttenuate)
                        {
                            HistoK.Vector[idim] += Attenuate / (1 + Math.Sqrt(jdim * jdim + kdim * kdim)) * Buckets[jdim, kdim, idim];
                        }
                        else
                        {
                            HistoK.Vector[idim] += Buckets[jdim, kdim, idim];
                        }
                    }
                }
            }
            HistoK.Bottoms[nbuckets] = Bottoms[KDim, nbuckets];

            return HistoK;           //project in K dimension
        }

        /// <summary>
        /// Sums out axis 0 into a 20×20 square indexed [axis 1, axis 2]. With YesAttenuate, a cell
        /// in axis-0 bucket i is weighted 1/(1+i), so bucket 0 counts fully and bucket 19 counts a
        /// twentieth. The square carries no edges.
        /// </summary>
        internal dtHistoSquare ProjectJK(double Attenuate)
        {
            dtHistoSquare HistoOut = new dtHistoSquare(nbuckets);

            for (int idim = 0; idim < nbuckets; idim++)
            {
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    HistoOut.Square[idim, jdim] = 0;
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Attenuate == YesAttenuate)
                        {
                            HistoOut.Square[idim, jdim] += Attenuate / (1 + kdim) * Buckets[kdim, idim, jdim];
                        }
                        else
                        {
                            HistoOut.Square[idim, jdim] += Buckets[kdim, idim, jdim];
                        }
                    }
                }
            }

            return HistoOut;           //project in J/K dimension
        }

        /// <summary>
        /// Sums out axis 2 into a square indexed [axis 0, axis 1], weighting axis-2 bucket k by
        /// 1/(1+k) under YesAttenuate.
        /// </summary>
        internal dtHistoSquare ProjectIJ(double Attenuate)
        {
            dtHistoSquare HistoOut = new dtHistoSquare(nbuckets);

            for (int idim = 0; idim < nbuckets; idim++)
            {
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    HistoOut.Square[idim, jdim] = 0;
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Attenuate == YesAttenuate)
                        {
                            HistoOut.Square[idim, jdim] += Attenuate / (1 + kdim) * Buckets[idim, jdim, kdim];
                        }
                        else
                        {
                            HistoOut.Square[idim, jdim] += Buckets[idim, jdim, kdim];
                        }
                    }
                }
            }

            return HistoOut;           //project in I/J dimension
        }

        /// <summary>
        /// Sums out axis 1 into a square indexed [axis 0, axis 2], weighting axis-1 bucket j by
        /// 1/(1+j) under YesAttenuate.
        /// </summary>
        internal dtHistoSquare ProjectIK(double Attenuate)
        {
            dtHistoSquare HistoOut = new dtHistoSquare(nbuckets);

            for (int idim = 0; idim < nbuckets; idim++)
            {
                for (int jdim = 0; jdim < nbuckets; jdim++)
                {
                    HistoOut.Square[idim, jdim] = 0;
                    for (int kdim = 0; kdim < nbuckets; kdim++)
                    {
                        if (Attenuate == YesAttenuate)
                        {
                            HistoOut.Square[idim, jdim] += Attenuate / (1 + kdim) * Buckets[idim, kdim, jdim];
                        }
                        else
                        {
                            HistoOut.Square[idim, jdim] += Buckets[idim, kdim, jdim];
                        }
                    }
                }
            }

            return HistoOut;           //project in I/K dimension
        }

        /// <summary>
        /// Reads only the k = 0 slice and sums it along anti-diagonals: output bucket a collects
        /// the cells (i, a - i) whose indices are both below 20. The output has 39 buckets, from
        /// dtHistoSquare.diagbuckets, one for each value of i + j from 0 to 38. Its edges are not
        /// set.
        /// </summary>
        internal dtHistoVect ProjectDiagIJ(double Attenuate)
        {
            dtHistoVect HistoOut = new dtHistoVect(dtHistoSquare.diagbuckets());
            double xpos = 0;
            double ypos = 0;
            double dist;

            for (int avector = 0; avector < HistoOut.nbuckets; avector++)
            {
                HistoOut.Vector[avector] = 0;
                // After the increments, xpos = ypos = (a + 1)/2 for diagonal a, the point from
                // which the attenuated weight 1/(1+dist) is measured. Example: a = 2 puts it at
                // (1.5, 1.5). Cell (1, 1) is about 0.71 away and gets weight about 0.59; cells (0,
                // 2) and (2, 0) are about 1.58 away and get about 0.39.
                xpos = xpos + 0.5;
                ypos = ypos + 0.5;
                for (int outi = 0; outi < avector + 1; outi++)
                {
                    int outj = avector - outi;
                    // Cells with an index beyond the grid are skipped, so diagonals above 19 hold
                    // fewer cells; diagonal 38 holds only (19, 19).
                    if ((outi >= nbuckets) || (outj >= nbuckets))
                    {
                        continue;
                    }
                    dist = Math.Sqrt(Math.Pow((outi - xpos), 2) + Math.Pow((outj - ypos), 2));
                    if (Attenuate == YesAttenuate)
                    {
                        HistoOut.Vector[avector] +=
                            Attenuate / (1 + dist) * Buckets[outi, outj, 0];
                    }
                    else
                    {
                        HistoOut.Vector[avector] += Buckets[outi, outj, 0];
                    }
                }
            }
            return HistoOut;
        }

        /// <summary>
        /// One bucket for each possible value of i + j + k, which runs from 0 to 57 for indices
        /// 0..19.
        /// </summary>
        internal static int diagbuckets()
        {
            // result is 58 for nbuckets = 20
            int result = 3 * dtHistoCube.nbuckets - 2;
            return result;
        }
        
        //  Only used in weird non-orthogonal analysis
        internal dtHistoVect ProjectAttenIJK(double Attenuate)
        {
            // Sums the cube along the planes i + j + k = a, one output bucket per plane, 58 in
            // all. Each plane's centre sits at about (a+1)/3 on every axis, built up in steps of
            // 0.333333. Unlike the other projections, any nonzero Attenuate weights a cell by
            // Attenuate/(1+dist), so a value such as 2.0 also scales the result. Example: plane 0
            // holds only (0,0,0), about 0.577 from its centre, which gives weight about 0.634 when
            // Attenuate is 1.0.
            dtHistoVect HistoOut = new dtHistoVect(diagbuckets());
            double xpos = 0;
            double ypos = 0;
            double zpos = 0;
            double dist;

            for (int avector = 0; avector < HistoOut.Vector.Length; avector++)
            {
                HistoOut.Vector[avector] = 0;
                xpos = xpos + 0.333333;
                ypos = ypos + 0.333333;
                zpos = zpos + 0.333333;
                // i runs one past a, but at that value the inner loop has no iterations, so only i
                // from 0 to a contributes. k is whatever remains of a after i and j, and is never
                // negative.
                for (int outi = 0; outi < avector + 2; outi++)
                {
                    for (int outj = 0; outj < avector - outi + 1; outj++)
                    {
                        int outk = avector - (outi + outj);
                        // Cells with any index above 19 are skipped, so high planes contain few
                        // cells; plane 57 holds only (19,19,19).
                        if ((outi >= nbuckets) || (outj >= nbuckets) || (outk >= nbuckets))
                        {
                            continue;
                        }
                        dist = Math.Sqrt(Math.Pow((outi - xpos), 2) + Math.Pow((outj - ypos), 2) + Math.Pow((outk - zpos), 2));
                        if (Attenuate != NoAttenuate)
                        {
                            HistoOut.Vector[avector] +=
                                Attenuate / (1 + dist) * Buckets[outi, outj, outk];
                        }
                        else
                        {
                            HistoOut.Vector[avector] += Buckets[outi, outj, outk];
                        }
                    }
                }
            }
            return HistoOut;
        }


        /// <summary>
        /// Bucket-index box: a LoBnd/HiBnd pair of bucket indices for each of the three cube axes,
        /// narrowed while descending the tree.
        /// </summary>
        internal struct dtbb 
        {
            internal struct bnd
            {
                internal int LoBnd;
                internal int HiBnd;
            }

            internal const int I = 0;
            internal const int J = 1;
            internal const int K = 2;

            internal bnd[] Dim;

            /// <summary>
            /// Sets the same range on all three axes, such as minbucket..maxbucket for the full
            /// grid.
            /// </summary>
            internal dtbb(int __LoBnd, int __HiBnd)
            {
                Dim = new bnd[3];
                
                Dim[I].LoBnd = __LoBnd;
                Dim[I].HiBnd = __HiBnd;
                Dim[J].LoBnd = __LoBnd;
                Dim[J].HiBnd = __HiBnd;
                Dim[K].LoBnd = __LoBnd;
                Dim[K].HiBnd = __HiBnd;

            }

            /// <summary>
            /// For each axis, finds the bucket holding the voxel's Bottom within __LoBnd..__HiBnd,
            /// or __HiBnd if none does. It then searches for Top starting one bucket higher, so
            /// HiBnd always ends above LoBnd. Example with edges 0,5,10,...: Bottom 7 and Top 23
            /// give LoBnd 1 and HiBnd 4. A Bottom that is not found gives LoBnd __HiBnd and HiBnd
            /// __HiBnd + 1.
            /// </summary>
            internal dtbb(int __LoBnd, int __HiBnd, double[,] Bottoms, dtvox Voxel)
            {
                Dim = new bnd[3];
                // find the bucket bounds covered by a given data structure voxel;

                for (int dim = 0; dim < 3; dim++)
                {
                    double limit = Voxel.Dim[dim].Bottom;
                    int bkt;
                    for (bkt = __LoBnd; bkt < __HiBnd; bkt++)
                    {
                        if ((Bottoms[dim, bkt] <= limit) && (limit < Bottoms[dim, bkt + 1]))
                            break;
                    }
                    Dim[dim].LoBnd = bkt;

                    limit = Voxel.Dim[dim].Top;
                    bkt++;

                    for (; bkt < __HiBnd; bkt++)
                    {
                        if ((Bottoms[dim, bkt] <= limit) && (limit < Bottoms[dim, bkt + 1]))
                            break;
                    }
                    Dim[dim].HiBnd = bkt;
                }
            }

            /// <summary>
            /// Deep copy used for child boxes.
            /// </summary>
            internal dtbb(dtbb OldBB)
            {
                Dim = new bnd[3];
                
               Dim[I].LoBnd = OldBB.Dim[I].LoBnd;
               Dim[I].HiBnd = OldBB.Dim[I].HiBnd;
               Dim[J].LoBnd = OldBB.Dim[J].LoBnd;
               Dim[J].HiBnd = OldBB.Dim[J].HiBnd;
               Dim[K].LoBnd = OldBB.Dim[K].LoBnd;
               Dim[K].HiBnd = OldBB.Dim[K].HiBnd;

            }

            /// <summary>
            /// Copies the bounds into a caller-supplied [3,2] array, low values in column 0 and
            /// high values in column 1.
            /// </summary>
            internal void Viewer(int[,] V)
            {
                V[0,0] = Dim[0].LoBnd;
                V[0,1] = Dim[0].HiBnd;

                V[1,0] = Dim[1].LoBnd;
                V[1,1] = Dim[1].HiBnd;

                V[2,0] = Dim[2].LoBnd;
                V[2,1] = Dim[2].HiBnd;
            }
        }

        /// <summary>
        /// Value-space box: a Bottom/Top span per cube axis plus the sample count it carries; it is
        /// the unit that ExpandVoxel spreads over buckets.
        /// </summary>
        internal struct dtvox
        {
            internal struct span
            {
                internal double Bottom;
                internal double Top;
            }

            // constants
           internal const int I = 0;
            internal const int J = 1;
            internal const int K = 2;

            internal double Samples;
            internal span[] Dim;

            /// <summary>
            /// The argument is the sample count; all spans start at 0..0.
            /// </summary>
            internal dtvox(double __Samples)
            {
                Dim = new span[3];

                Samples = __Samples;
                for (int d = 0; d < 3; d++)
                {
                    Dim[d].Bottom = 0.0;
                    Dim[d].Top = 0.0;
                }
            }

            /// <summary>
            /// Deep copy: a new Dim array with the same spans and the same sample count.
            /// </summary>
            internal dtvox(dtvox OldVox)
            {
                Dim = new span[3];

                Dim[I].Bottom = OldVox.Dim[I].Bottom;
                Dim[I].Top = OldVox.Dim[I].Top;
                Dim[J].Bottom = OldVox.Dim[J].Bottom;
                Dim[J].Top = OldVox.Dim[J].Top;
                Dim[K].Bottom = OldVox.Dim[K].Bottom;
                Dim[K].Top = OldVox.Dim[K].Top;
                Samples = OldVox.Samples;
            }

            /// <summary>
            /// Takes spans from the first three histograms in order, so histogram n becomes axis n.
            /// </summary>
            internal dtvox(int __Samples, dtHistograms Histograms)
            {
                Dim = new span[3];

                Samples = __Samples;
                dtHistograms.dthisto hist;
                hist = Histograms.GetHistogram(0);
                Dim[I].Bottom = hist.Bottom;
                Dim[I].Top = hist.Top;
                hist = Histograms.GetHistogram(1);
                Dim[J].Bottom = hist.Bottom;
                Dim[J].Top = hist.Top;
                hist = Histograms.GetHistogram(2);
                Dim[K].Bottom = hist.Bottom;
                Dim[K].Top = hist.Top;
            }

            /// <summary>
            /// Widens each span to also cover the matching histogram's range; spans never shrink.
            /// </summary>
            internal void MaxBound(dtHistograms Histograms)
            {
                dtHistograms.dthisto hist;

                hist = Histograms.GetHistogram(0);
                Dim[I].Bottom = Math.Min(Dim[I].Bottom, hist.Bottom);
                Dim[I].Top = Math.Max(Dim[I].Top, hist.Top);
                hist = Histograms.GetHistogram(1);
                Dim[J].Bottom = Math.Min(Dim[J].Bottom, hist.Bottom);
                Dim[J].Top = Math.Max(Dim[J].Top, hist.Top);
                hist = Histograms.GetHistogram(2);
                Dim[K].Bottom = Math.Min(Dim[K].Bottom, hist.Bottom);
                Dim[K].Top = Math.Max(Dim[K].Top, hist.Top);
            }

            /// <summary>
            /// Widens each span in the same way as MaxBound.
            /// </summary>
            internal void Rescale(dtHistograms Histograms,
                double Dim0Extend, double Dim1Extend, double Dim2Extend)
            {
                dtHistograms.dthisto hist;

                hist = Histograms.GetHistogram(0);
                Dim[I].Bottom = Math.Min(Dim[I].Bottom, hist.Bottom);
                double newtop = Math.Max(Dim[I].Top, hist.Top);
                Dim0Extend = newtop / Dim[I].Top;
                Dim[I].Top = newtop;

                hist = Histograms.GetHistogram(1);
                Dim[J].Bottom = Math.Min(Dim[J].Bottom, hist.Bottom);
                newtop = Math.Max(Dim[J].Top, hist.Top);
                Dim1Extend = newtop / Dim[J].Top;
                Dim[J].Top = newtop;

                hist = Histograms.GetHistogram(2);
                Dim[K].Bottom = Math.Min(Dim[K].Bottom, hist.Bottom);
                newtop = Math.Max(Dim[K].Top, hist.Top);
                Dim2Extend = newtop / Dim[K].Top;
                Dim[K].Top = newtop;
            }

            /// <summary>
            /// Returns a new [3,2] array of the spans, Bottom in column 0 and Top in column 1;
            /// Viewer writes the same values into a caller's array.
            /// </summary>
            internal double[,] View32()
            {
                double[,] View = new double[3, 2];

                View[0, 0] = Dim[0].Bottom;
                View[0, 1] = Dim[0].Top;

                View[1, 0] = Dim[1].Bottom;
                View[1, 1] = Dim[1].Top;

                View[2, 0] = Dim[2].Bottom;
                View[2, 1] = Dim[2].Top;

                return View;
            }
            internal void Viewer(double[,] V)
            {
                                V[0,0] = Dim[0].Bottom;
                                V[0,1] = Dim[0].Top;

                                V[1,0] = Dim[1].Bottom;
                                V[1,1] = Dim[1].Top;

                                V[2,0] = Dim[2].Bottom;
                                V[2,1] = Dim[2].Top;
                        }
        }
        /// <summary>
        /// Per-axis choice of whether to project (YesProject/NoProject) and with what attenuation.
        /// </summary>
        internal struct dtproj
        {
            // constants
           internal const int I = 0;
            internal const int J = 1;
            internal const int K = 2;
            internal const int YesProject = 1;
            internal const int NoProject = 0;
            internal const double YesAtten = 1.0;
            internal const double NoAtten = 0.0;

            internal int[] Dim;
            internal double[] Atten;

            /// <summary>
            /// A struct's default value leaves Dim and Atten null. This constructor, selected by
            /// its unused argument, allocates both arrays and sets every axis to no projection and
            /// no attenuation.
            /// </summary>
            internal dtproj(int dummy)
            {
                Dim = new int[3];
                Atten = new double[3];
                Dim[I] = NoProject;
                Dim[J] = NoProject;
                Dim[K] = NoProject;
                Atten[I] = NoAtten;
                Atten[J] = NoAtten;
                Atten[K] = NoAtten;
                
            }
        }
    }
}
