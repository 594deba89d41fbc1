using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Attribute selection and cutpoint selection.
    /// 
    /// For each attribute the narrowest bucket range holding more than the minimum cluster fraction of the
    /// samples is found; its edges are the lower and upper cut points.  The score of an attribute weighs the
    /// narrowness of that range against the widest of the three resulting ranges relative to the root range.
    /// </summary>
    internal class AttributeSelection
    {        
        /// <summary>
        /// Find attribute to 3-way split on at this node: the one with the maximal score.
        /// </summary>
        /// <param name="SetOfSamples"></param>
        /// <param name="AttribList"></param>
        internal AttributeSelection(List<genericSample> SetOfSamples, List<dtAttrib> AttribList, List<double> RootAttribRanges,
                                    out double MaxInfoGain, out dtAttrib BestAttrib, out double BestLoCutPoint, out double BestHiCutPoint,
                                    out double BestBottom, out double BestTop, out dtHistograms AttribHistograms)
        {
            // One slot per attribute, indexed the same as AttribList.
            double[] ThisLoCutPoint = new double[AttribList.Count];
            double[] ThisHiCutPoint = new double[AttribList.Count];
            double[] ThisBottom = new double[AttribList.Count];
            double[] ThisTop = new double[AttribList.Count];
            double[] ThisBottomCutWidth = new double[AttribList.Count];
            double[] ThisTopCutWidth = new double[AttribList.Count];
            double[] ThisSplitOff = new double[AttribList.Count];
            double[] ThisRangeMetric = new double[AttribList.Count];

            // Copied into the static statistics so the value is recorded with the tree.
            dtDtreeStatistics.dtFractionInMinCluster = dtFractionInMinCluster;

            /////////////////////////////////////////////////////////////////////////////////
            // First pass at the current node: build the histograms corresponding to each of
            // the current cluster of samples.
            /////////////////////////////////////////////////////////////////////////////////
            AttribHistograms = new dtHistograms(AttribList);
            HistogramSamplesClass HSClass = new HistogramSamplesClass(SetOfSamples, AttribList, AttribHistograms);
            
            /////////////////////////////////////////////////////////////////////////////////
            // Second pass at the current node: Find the cut points for each Histogram.
            /////////////////////////////////////////////////////////////////////////////////
            for (int AttrNum = 0; AttrNum < AttribList.Count; AttrNum++)
            {
                dtHistograms.dthisto AttributeHistogram = AttribHistograms.GetHistogram(AttrNum);

                // Pre-compute the minimum sample threshold for a cutpoint
                int MinSampleFractionThreshold = (int)Math.Max( (dtFractionInMinCluster * (double)SetOfSamples.Count), 1.0 );

                // Set up initial left and right cutpoints
                int LastBucketIndex = -1;
                int ThisSetOfSamplesSize = 0;
                // Grows the window from bucket 0 until it holds more than the threshold. This is
                // the first candidate range.
                while (ThisSetOfSamplesSize <= MinSampleFractionThreshold)
                {
                    ++LastBucketIndex;
                    ThisSetOfSamplesSize += AttributeHistogram.Buckets[LastBucketIndex];
                }
                int FirstBucketIndex = 0;
                int MinCutWidth = (LastBucketIndex - FirstBucketIndex) + 1;
                int ThisCutSize = 0;
                int MinBucketIndex = FirstBucketIndex;
                int MaxBucketIndex = LastBucketIndex;
                int MaxSetOfSamplesSize = ThisSetOfSamplesSize;
                int MinCutSize = ThisCutSize;
                // Ties in width are broken by how close the count below the range is to half the
                // samples.
                double SplitOffNearHalf = (double)SetOfSamples.Count / 2.0;

                /////////////////////////////////////////////////////////
                // Shift the cut points and narrow them while 
                // maintaining the meeting the threshold of 
                // one-third of samples in the middle cluster.
                /////////////////////////////////////////////////////////
                while (++LastBucketIndex <= 19)
                {
                    ThisSetOfSamplesSize += AttributeHistogram.Buckets[LastBucketIndex];
                    while (ThisSetOfSamplesSize - AttributeHistogram.Buckets[FirstBucketIndex] > MinSampleFractionThreshold)
                    {
                        ThisSetOfSamplesSize -= AttributeHistogram.Buckets[FirstBucketIndex];
                        // Samples dropped off the left edge form the "below" part of the split.
                        ThisCutSize += AttributeHistogram.Buckets[FirstBucketIndex];
                        ++FirstBucketIndex;
                    }
                    // Wider windows are never better. A narrower one always wins; an equal one
                    // wins only with a more even split below.
                    if (LastBucketIndex - FirstBucketIndex + 1 > MinCutWidth)
                        continue;
                    if (LastBucketIndex - FirstBucketIndex + 1 < MinCutWidth
                     || Math.Abs((double)ThisCutSize - SplitOffNearHalf) < Math.Abs((double)MinCutSize - SplitOffNearHalf))
                    {
                        MinCutWidth = (LastBucketIndex - FirstBucketIndex) + 1;
                        MinBucketIndex = FirstBucketIndex;
                        MaxBucketIndex = LastBucketIndex;
                        MaxSetOfSamplesSize = ThisSetOfSamplesSize;
                        MinCutSize = ThisCutSize;
                    } 
               }


                ////////////////////////////////////////////////////////////////
                // Lower Cut Point will be the Left Edge of the Bucket Range.
                ////////////////////////////////////////////////////////////////

                if (MinBucketIndex == 0)
                    ThisLoCutPoint[AttrNum] = AttributeHistogram.Bottom;
                else
                    ThisLoCutPoint[AttrNum] = (MinBucketIndex * AttributeHistogram.BucketSize
                                               + AttributeHistogram.Bottom);

                ////////////////////////////////////////////////////////////////
                // Upper Cut Point will be the Right Edge of the Bucket Range.
                ////////////////////////////////////////////////////////////////
                if (MaxBucketIndex == 19)
                    ThisHiCutPoint[AttrNum] = AttributeHistogram.Top;
                else
                    ThisHiCutPoint[AttrNum] = ((MaxBucketIndex + 1) * AttributeHistogram.BucketSize
                                               + AttributeHistogram.Bottom);

                /////////////////////////////////////////////////
                // Compute the range metric:
                // = max_{C,L,R} [ (C.right - C.left), (C.left - Cut.left), (Cut.right - C.right) ]
                //////////////////////////////////////////////////
                ThisBottom[AttrNum] = AttributeHistogram.Bottom;
                ThisTop[AttrNum] = AttributeHistogram.Top;

                // Largest of the three sub-ranges: above, middle, below.
                ThisRangeMetric[AttrNum] = System.Math.Max(ThisTop[AttrNum] - ThisHiCutPoint[AttrNum],
                                           System.Math.Max(ThisHiCutPoint[AttrNum] - ThisLoCutPoint[AttrNum],
                                                           ThisLoCutPoint[AttrNum] - ThisBottom[AttrNum]));

                // Global factors
                double FractionUniformSplitting = 0.50; // Fraction weight of splitting evenly
                double FractionUniformCutwidths = 1.00 - FractionUniformSplitting;// Fraction weight of near point cuts

                /////////////////////////////////////////////////////////////////////////////////
                // Now compute the Split Score
                /////////////////////////////////////////////////////////////////////////////////
                ThisSplitOff[AttrNum] = ((double)FractionUniformSplitting
                                         * (double)(1.0F / (double)Math.Max((double)MinCutWidth, 1.0F)))
                                      + ((double)FractionUniformCutwidths
                                         * (ThisRangeMetric[AttrNum] / RootAttribRanges[AttrNum]));
            }
            /////////////////////////////////////////////////////////////////////////////////
            // Now find the attribute with the best split score... [maximum score]
            /////////////////////////////////////////////////////////////////////////////////
            MaxInfoGain = 0.0F;
            // If no attribute scores above 0, the node stays a leaf and the cut points keep their
            // -1 markers.
            BestAttrib = dtAttrib.dtLeafNode;
            BestLoCutPoint = -1.0F;
            BestHiCutPoint = -1.0F;
            BestBottom = -1.0F;
            BestTop = -1.0F;

            for (int AttrNum = 0; AttrNum < AttribList.Count; AttrNum++)
            {
                // Strictly greater, so on a tie the earlier attribute in AttribList wins.
                if (ThisSplitOff[AttrNum] > MaxInfoGain)
                {
                    MaxInfoGain = ThisSplitOff[AttrNum];
                    BestAttrib = (dtAttrib)AttribList[AttrNum];
                    BestLoCutPoint = ThisLoCutPoint[AttrNum];
                    BestHiCutPoint = ThisHiCutPoint[AttrNum];
                    BestBottom = ThisBottom[AttrNum];
                    BestTop = ThisTop[AttrNum];
                }
            }
        }

        /// <summary>
        /// About one third of the node's samples must fall in the middle cluster.
        /// </summary>
        static internal double dtFractionInMinCluster = 0.3333; // = %-age of samples in each cluster
    }


    /// <summary>
    /// Subset management for samples in the set of samples partitioned at node X.
    ///   SampleList.PartitionSamples()
    ///   SampleList.AppendSamples()
    /// 
    /// </summary>
    internal class SamplesListClass
    {

        public SamplesListClass()
        {
        }

        /// <summary>
        /// Partition a Sample based on their Split Attribute and Cutpoints
        /// </summary>
        /// <param name="__SetOfSamples"></param>
        /// <param name="__AttribList"></param>
        /// <param name="__BestAttrib"></param>
        /// <param name="__LoCutPoint"></param>
        /// <param name="__HiCutPoint"></param>
        /// <param name="__SubsetOfSamplesBelow"></param>
        /// <param name="__SubsetOfSamplesInside"></param>
        /// <param name="__SubsetOfSamplesAbove"></param>
        internal void PartitionSamples(List<genericSample> __SetOfSamples, List<dtAttrib> __AttribList, dtAttrib __BestAttrib,
                                       double __LoCutPoint, double __HiCutPoint, List<genericSample> __SubsetOfSamplesBelow,
                                       List<genericSample> __SubsetOfSamplesInside, List<genericSample> __SubsetOfSamplesAbove)
        {
            /////////////////////////////////////////////////////////////////////////////////
            // Allocate the current set of samples between subsamples along each of the
            // 3 directions, relative to the confidence interval [lower cut point, upper cut point]
            /////////////////////////////////////////////////////////////////////////////////
            foreach (genericSample SingleSample in __SetOfSamples)
            {
                int Attrindex;
                // Finds the column of the split attribute in Value. This is the same for every
                // sample.
                for (Attrindex = 0; Attrindex < __AttribList.Count ; Attrindex++)
                {
                    if (__AttribList[Attrindex] == __BestAttrib)
                        break;
                }
                double ThisSample = SingleSample.Value[Attrindex];
                // Values equal to a cut point go to the middle subset, so the interval is closed
                // at both ends.
                if (ThisSample < __LoCutPoint) __SubsetOfSamplesBelow.Add(SingleSample);
                else if (ThisSample > __HiCutPoint) __SubsetOfSamplesAbove.Add(SingleSample);
                else __SubsetOfSamplesInside.Add(SingleSample);
            }
        }

        /// <summary>
        /// Append two sample lists together into __SubsetOfSamplesC
        /// </summary>
        /// <param name="__SubsetOfSamplesA"></param>
        /// <param name="__SubsetOfSamplesB"></param>
        /// <param name="__SubsetOfSamplesC"></param>
        internal void AppendSamples(List<genericSample> __SubsetOfSamplesA, List<genericSample> __SubsetOfSamplesB, List<genericSample> __SubsetOfSamplesC)
        {
            genericSample newSample;

            // genericSample is a struct, so the fields are copied, but the copy shares the same
            // Value array.
            foreach (genericSample currSampleOuter in __SubsetOfSamplesA)
            {
                newSample = currSampleOuter;
                __SubsetOfSamplesC.Add(newSample);
            }
            foreach (genericSample currSampleOuter in __SubsetOfSamplesB)
            {
                newSample = currSampleOuter;
                __SubsetOfSamplesC.Add(newSample);
            }
        }
    }
}
