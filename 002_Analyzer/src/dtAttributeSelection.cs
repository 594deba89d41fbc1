using System;
using System.Collections.Generic;

namespace Analyzer
{
    #region class dtHistograms: Histogram for each attribute

    /// <summary>
    /// A histogram is a collection of buckets (ranges of attribute values).  The bottom and top
    /// buckets are open-ended (the first bucket consists of everything at or below bottom value,
    /// the last bucket consists of everything at or above top value).  From top and bottom we
    /// compute bucket size.
    /// </summary>
    class dtHistograms
    {
        #region Static Variables

        internal const int nbuckets = 20;
        internal const int minbucket = 0;
        internal const int maxbucket = nbuckets - 1;
        internal const double BucketMax = 1.8e+300;

        #endregion

        #region Private variables: a pair of arrays of buckets, one for each attribute

        internal dthisto[] Histograms; // Individual histograms, 1 per attribute
        /// <summary>
        /// For now, making the assumption that this is the same list as is in the containing dtDTree.
        /// Trying not to duplicate AttribList.  Do we ever wish it were different from the dtree one?
        /// </summary>
        internal List<dtAttrib> AttribList;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor allocates space for all histogram buckets, initializes them to zero.
        /// Would be aggravating to have to zero everything for each dtree node, histogram pair,
        /// so do it up front here, once.
        /// </summary>
        internal dtHistograms(List<dtAttrib> __AttribList)
        {
            AttribList = __AttribList;
            int i = __AttribList.Count;
            Histograms = new dthisto[i];
            for (int j = 0; j < i; ++j)
            {
                // dthisto is a struct, so the array element is written in place. Each attribute
                // gets its own 20-bucket array, and those arrays start zeroed.
                Histograms[j].Buckets = new int[nbuckets];
                // Bottom starts at the huge sentinel and Top at 0, so the first sample always
                // lowers Bottom. Top stays 0 if every value is negative. WriteHistoHeader checks
                // this sentinel to detect a histogram that saw no samples.
                Histograms[j].Bottom = BucketMax;
                Histograms[j].Top = 0.0;
                Histograms[j].BucketSize = 0.0;
            }
        }

        /// <summary>
        /// Constructor, copies all contents from another Histograms object.
        /// </summary>
        internal dtHistograms(dtHistograms Copy)
        {
            int j = Copy.AttribList.Count;
            AttribList = new List<dtAttrib>();
            for (int i = 0; i < j; ++i)
            {
                AttribList.Add(Copy.AttribList[i]);
            }
            Histograms = new dthisto[j];
            for (int i = 0; i < j; ++i)
            {
                // Allocates fresh bucket arrays and copies the counts, so the copy never shares
                // arrays with the source. Assigning the struct alone would copy only the array
                // reference.
                Histograms[i].Buckets = new int[nbuckets];
                for (int k = 0; k < nbuckets; ++k)
                {
                    Histograms[i].Buckets[k] = Copy.Histograms[i].Buckets[k];
                }
                Histograms[i].Bottom = Copy.Histograms[i].Bottom;
                Histograms[i].Top = Copy.Histograms[i].Top;
                Histograms[i].BucketSize = Copy.Histograms[i].BucketSize;
            }
        }

        #endregion

        #region Functions that work on entire histogram collections

        /// <summary>
        /// Accessor function returns a reference to requested Histogram dthisto structure.
        /// </summary>
        internal dthisto GetHistogram(int i)
        {
            // Returns a struct copy. Edits to its Bottom or Top do not reach the stored histogram,
            // although its Buckets array is still shared.
            return Histograms[i];
        }

        /// <summary>
        /// For a given sample, run through each of the histograms (one per attribute) and see
        /// if our sample's range in that attribute affects the Bottom and Top values for that
        /// attribute.  Bottom and Top values will be used to divide an attributes range into
        /// buckets (ranges of values).
        /// </summary>
        internal void FindMinMaxSample(genericSample s)
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                double value = s.Value[i];
                if (value < Histograms[i].Bottom)
                {
                    Histograms[i].Bottom = value;
                }
                if (value > Histograms[i].Top)
                {
                    Histograms[i].Top = value;
                }
            }
        }

        /// <summary>
        /// For each histogram, this function divides the minimum to maximum range of values for
        /// that histogram into the appropriate number of buckets.  Each bucket represents a range
        /// of values.
        /// </summary>
        internal void FindBucketSize()
        {
            for (int i = 0; i < AttribList.Count; ++i)
            {
                // Example: Bottom 0, Top 100 gives a BucketSize of 5. Must run after every sample
                // has passed through FindMinMaxSample and before cut points are turned back into
                // values.
                Histograms[i].BucketSize = (Histograms[i].Top - Histograms[i].Bottom) / nbuckets;
            }
        }

        /// <summary>
        /// For a given sample, check each histogram, find the appropriate bucket (range of values
        /// within that histogram), and tick up that bucket for each histogram.
        /// </summary>
        internal void AddSample(genericSample s)
        {
            for (int i = 0; i < AttribList.Count; ++i)
            {
                double value = s.Value[i];
                double BucketIndex = 0.0;
                int binIndex = 0;
                double Range = Histograms[i].Top - Histograms[i].Bottom;
                // When every sample has the same value, Range is zero and all samples go to bucket
                // 0, which avoids dividing by zero.
                if (Range != 0.0)
                {
                    // Maps the value's position in Bottom..Top onto 0..nbuckets. Example: Bottom
                    // 0, Top 100, value 37 gives 7.4, ceiling 8, minus 1, bucket 7. A value
                    // exactly on a bucket edge falls into the lower bucket, and value == Top gives
                    // 20 - 1 = 19, so Top never overflows the array.
                    BucketIndex = ((value - Histograms[i].Bottom) / Range) * nbuckets;
                    // Only value == Bottom yields exactly 0; ceiling(0) - 1 would be -1, so Bottom
                    // stays in bucket 0.
                    if (BucketIndex != 0.0)
                    {
                        BucketIndex = Math.Ceiling(BucketIndex) - 1.0;
                    }
                    binIndex = (int)BucketIndex;
                }
                Histograms[i].Buckets[binIndex]++;    
            }
        }

        /// <summary>
        /// Sums each histogram's buckets but compares the sum with nothing, so it has no effect on
        /// state.
        /// </summary>
        internal void AssertConsistent(int NumSamples)
        {
            for (int i = 0; i < AttribList.Count; ++i)
            {
                int bucketsum = 0;
                for (int bucket = 0; bucket < nbuckets; ++bucket)
                {
                    bucketsum += Histograms[i].Buckets[bucket];
                }
            }
        }

        #endregion

        #region struct dthisto: Histogram for each attribute

        /// <summary>
        /// Histogram for an individual attribute.  An array of bucket counts with a bottom
        /// and top value.  Any attribute in that range is stored in a bucket numbered from
        /// 0 to nbuckets - 1.
        /// </summary>
        internal struct dthisto
        {
            internal int[] Buckets;
            internal double Bottom;
            internal double Top;
            internal double BucketSize;
        }
        
        #endregion
    }

    #endregion

    #region Public static functions

    class HistogramSamplesClass
    {
        internal HistogramSamplesClass(List<genericSample> ThisSetOfSamples,
            List<dtAttrib> HistoAttribs, dtHistograms AttributeHistograms)
        {
            // Order matters: the min/max pass must cover every sample before any sample is
            // bucketed, because AddSample scales by Top - Bottom.
            foreach (genericSample s in ThisSetOfSamples)
            {
                AttributeHistograms.FindMinMaxSample(s);
            }

            AttributeHistograms.FindBucketSize();

            foreach (genericSample s in ThisSetOfSamples)
            {
                AttributeHistograms.AddSample(s);
            }

            AttributeHistograms.AssertConsistent(ThisSetOfSamples.Count);
        }
    }

    class AttributeSelection
    {
        internal static double dtFractionInMinCluster = 0.3333;

        /// <summary>
        /// Prepare a Histogram for each attribute, and a recommended lo and hi cut threshhold based
        /// on the minimal dense sub-histogram - that is, the narrowest part of the bucket ranges
        /// which account for 1/3 of the sampless in this node.
        /// </summary>
        internal AttributeSelection(List<genericSample> SetOfSamples, List<dtAttrib> AttribList,
            List<double> RootAttribRanges, out double MaxInfoGain, out dtAttrib BestAttrib,
            out double BestLoCutPoint, out double BestHiCutPoint, out double BestBottom,
            out double BestTop, out dtHistograms AttribHistograms)
        {
            double[] AttribRating = new double[AttribList.Count];
            double[] LoBucketRange = new double[AttribList.Count];
            double[] HiBucketRange = new double[AttribList.Count];
            double[] AttribBottoms = new double[AttribList.Count];
            double[] AttribTops = new double[AttribList.Count];
            double[] RangeSplitOff = new double[AttribList.Count];

            // Records the fraction in the statistics so the report shows the setting actually
            // used.
            dtDtreeStatistics.dtFractionInMinCluster = dtFractionInMinCluster;

            AttribHistograms = new dtHistograms(AttribList);

            new HistogramSamplesClass(SetOfSamples, AttribList, AttribHistograms);

            for (int iAttrib = 0; iAttrib < AttribList.Count; iAttrib++)
            {
                int MinBucket;
                int MaxBucket;
                int MinBucketRange;
                int SamplesInHiSplice;

                MinBucket = -1;
                MaxBucket = 0;
                MinBucketRange = 0;

                int LowApexSamples;
                int MinimumApexSamples;

                dtHistograms.dthisto thisHisto;
                thisHisto = AttribHistograms.GetHistogram(iAttrib);
                // Target count for the dense cluster is at least one sample. Example: 300 samples
                // times 0.3333 gives 99.99, truncated to 99.
                MinimumApexSamples = (int)Math.Max(dtFractionInMinCluster * SetOfSamples.Count, 1);
                MinBucket = -1;
                LowApexSamples = 0;
                // Grows a window from bucket 0 until it holds more than MinimumApexSamples. The
                // windows considered later are always at least as wide as this first one.
                while (LowApexSamples <= MinimumApexSamples)
                {
                    ++MinBucket;
                    LowApexSamples += thisHisto.Buckets[MinBucket];
                }
                MaxBucket = 0;
                MinBucketRange = MinBucket - MaxBucket + 1;
                SamplesInHiSplice = 0;
                int FoundMinBucket = 0;
                int FoundMaxBucket = MinBucket;
                // SamplesInHiSplice is 0 here, so the starting window is measured against having
                // no samples below it.
                int FoundLowApexSamples = SamplesInHiSplice;
                double HiCutTarget = SetOfSamples.Count / 2.0;
                while (MinBucket < dtHistograms.maxbucket)
                {
                    ++MinBucket;
                    LowApexSamples += thisHisto.Buckets[MinBucket];
                    // Sliding window: drops buckets from the low end while the window still holds
                    // more than the target without them. SamplesInHiSplice counts the samples
                    // below the window.
                    while ((LowApexSamples - thisHisto.Buckets[MaxBucket]) > MinimumApexSamples)
                    {
                        LowApexSamples -= thisHisto.Buckets[MaxBucket];
                        SamplesInHiSplice += thisHisto.Buckets[MaxBucket];
                        ++MaxBucket;
                    }
                    if ((MinBucket - MaxBucket + 1) <= MinBucketRange)
                    {
                        // Prefers the narrowest window. On a tie in width, the window whose count
                        // below it is closer to half the node's samples wins.
                        if ((MinBucket - MaxBucket + 1 < MinBucketRange) ||
                            (Math.Abs(SamplesInHiSplice - HiCutTarget) < Math.Abs(FoundLowApexSamples - HiCutTarget)))
                        {
                            MinBucketRange = MinBucket - MaxBucket + 1;
                            FoundMinBucket = MaxBucket;
                            FoundMaxBucket = MinBucket;
                            FoundLowApexSamples = SamplesInHiSplice;
                        }
                    }
                }

                if (FoundMinBucket == dtHistograms.minbucket)
                {
                    LoBucketRange[iAttrib] = thisHisto.Bottom;
                }
                else
                {
                    // Turns bucket indices into values. Example: Bottom 0, BucketSize 5, buckets
                    // 4..7 give cuts at 20 and 40. The open-ended bucket 0 and bucket 19 map to
                    // Bottom and Top themselves.
                    LoBucketRange[iAttrib] = (double)(FoundMinBucket * thisHisto.BucketSize) + thisHisto.Bottom;
                }
                if (FoundMaxBucket == dtHistograms.maxbucket)
                {
                    HiBucketRange[iAttrib] = thisHisto.Top;
                }
                else
                {
                    HiBucketRange[iAttrib] = (double)((FoundMaxBucket + 1) * thisHisto.BucketSize) + thisHisto.Bottom;
                }
                AttribBottoms[iAttrib] = thisHisto.Bottom;
                AttribTops[iAttrib] = thisHisto.Top;
                // Widest of the three pieces (below, inside or above the window) that the cuts
                // create for this attribute.
                RangeSplitOff[iAttrib] = Math.Max(AttribTops[iAttrib] - HiBucketRange[iAttrib],
                    Math.Max(HiBucketRange[iAttrib] - LoBucketRange[iAttrib],
                    LoBucketRange[iAttrib] - AttribBottoms[iAttrib]));

                double w1 = 0.5;
                double w2 = 1.0 - w1;
                // Score is half the inverse of the window width plus half the widest piece over
                // the attribute's range in the whole tree. Example: width 2 and a piece covering
                // 40 of 100 give 0.25 + 0.2 = 0.45. A root range of 0 divides by zero.
                AttribRating[iAttrib] = (w1 * (1.0 / Math.Max(MinBucketRange, 1.0))) +
                    (w2 * (RangeSplitOff[iAttrib] / RootAttribRanges[iAttrib]));
            }

            MaxInfoGain = 0.0;
            BestAttrib = dtAttrib.dtLeafNode;
            BestLoCutPoint = -1.0;
            BestHiCutPoint = -1.0;
            BestBottom = -1.0;
            BestTop = -1.0;
            for (int i = 0; i < AttribList.Count; ++i)
            {
                // Strictly greater, so the first attribute wins ties, and BestAttrib stays
                // dtLeafNode when every rating is 0 or less.
                if (AttribRating[i] > MaxInfoGain)
                {
                    MaxInfoGain = AttribRating[i];
                    BestAttrib = AttribList[i];
                    BestLoCutPoint = LoBucketRange[i];
                    BestHiCutPoint = HiBucketRange[i];
                    BestBottom = AttribBottoms[i];
                    BestTop = AttribTops[i];
                }

            }
        }
    }
    #endregion

    #region class dtree and GenerateDecisionTree object

    /// <summary>
    /// Contains a reference to a root node of a decision tree.
    /// </summary>
    class GenerateDecisionTree
    {
        internal static int dtNodeCriticalMass = 1;
        internal static double dtInfoGainCutOff = 0.1;
        internal static int dtMinSplitOff = 1;

        internal List<Interval.filesamples_t> filesamples;
        internal int DtProcIdx;
        internal List<dtAttrib> AttribList;

        internal dtNode RootDTNode;
        /// <summary>
        /// For generating raw samples/decision tree report.  How many samples are in dtree.
        /// </summary>
        internal int SamplesInDtree;
        /// <summary>
        /// Range of each attribute over all samples of the whole tree.
        /// </summary>
        internal List<double> RootAttribRanges;

        #region Constructors

        /// <summary>
        /// Constructor, given a DtIntervalData object to read the data it needs.
        /// </summary>
        internal GenerateDecisionTree(List<Interval.filesamples_t> __filesamples, out DateTime StartInterval, out DateTime EndInterval,
            int __DtProcIdx, List<dtAttrib> __AttribList)
        {
            this.filesamples = __filesamples;
            DtProcIdx = __DtProcIdx;
            this.AttribList = __AttribList;
            String NodeName = "T";
            List<genericSample> SetOfSamples = new List<genericSample>();
            new MarkDTSamplesClass(DtProcIdx, AttribList, SetOfSamples).isamples(this.filesamples);

            // Walk back through the non-summary files to find the interval covered by at most 8200 samples.
            int i = filesamples.Count - 1;
            int SampleCount = 0;
            EndInterval = DateTime.Now;
            StartInterval = DateTime.Now;
            if (i >= 0)
            {
                EndInterval = filesamples[i].endtime;
                StartInterval = filesamples[i].endtime;
                // Walks back from the newest file, skipping summary files, and stops before the
                // total would pass 8200. StartInterval becomes the start of the oldest file taken.
                while (i >= 0 && SampleCount < 8200)
                {
                    if (filesamples[i].file_is_summary)
                    {
                        i--;
                        continue;
                    }
                    int ThisFileSampleCount = filesamples[i].samples.Count;
                    if ((SampleCount + ThisFileSampleCount) > 8200)
                    {
                        if (SampleCount == 0)
                        {
                            SampleCount = 8200;
                            StartInterval = filesamples[i].endtime - filesamples[i].duration;
                        }
                        break;
                    }
                    SampleCount += ThisFileSampleCount;
                    StartInterval = filesamples[i].endtime - filesamples[i].duration;
                    i--;
                }
            }
            if (SetOfSamples.Count > 8200)
            {
                // Trims from the front, leaving the last SampleCount samples. This assumes
                // SetOfSamples is in file order, oldest first.
                SetOfSamples.RemoveRange(0, SetOfSamples.Count - SampleCount);
            }
            SamplesInDtree = SetOfSamples.Count;

            // Overrides the 0.1 field initializer, so every tree built here uses 0.3.
            dtInfoGainCutOff = 0.3;
            // A node with at most 5% of the tree's samples becomes a leaf. Example: 8000 samples
            // give 400, and the value is never below 1.
            dtNodeCriticalMass = Math.Max((int)((float)(SetOfSamples.Count) / 20.0), 1);
            dtDtreeStatistics.dtZeroDtreeStatistics(DtProcIdx);
            dtDtreeStatistics.dtInfoGainCutOff = dtInfoGainCutOff;
            dtDtreeStatistics.dtNodeCriticalMass = dtNodeCriticalMass;
            dtDtreeStatistics.dtMinSplitOff = dtMinSplitOff;

            // This is for calculating penalty for info gain if new histogram actually
            // increases values of some of the ranges.  As in, num buckets used for that
            // range has no effect in computing the info gain unless it is divided by the
            // range values in that attribute in the whole tree.
            RootAttribRanges = new List<double>();
            for (int iAttrib = 0; iAttrib < AttribList.Count; iAttrib++)
            {
                // Max starts at 0, so an attribute with only negative values gets a range that is
                // measured up to 0.
                double Min = Double.MaxValue;
                double Max = 0.0;
                foreach (genericSample s in SetOfSamples)
                {
                    double AttribVal = s.Value[iAttrib];
                    if (AttribVal < Min)
                    {
                        Min = AttribVal;
                    }
                    if (AttribVal > Max)
                    {
                        Max = AttribVal;
                    }
                }
                RootAttribRanges.Add(Max - Min);
            }


            RootDTNode = RecursivelyGenerateDtNodes(NodeName, SetOfSamples);
        }

        /// <summary>
        /// Recursive worker function to progressively split node and create decision tree.
        /// </summary>
        private dtNode RecursivelyGenerateDtNodes(String NodeName, List<genericSample> SetOfSamples)
        {
            // Create a new node for this part of the decision tree.
            dtNode thisnode = new dtNode(NodeName, SetOfSamples, AttribList);
            if (SetOfSamples.Count <= dtNodeCriticalMass)
            {
                dtDtreeStatistics.DtStatNotCriticalMass++;
                thisnode.DecisionAttribute = dtAttrib.dtLeafNode;
                return thisnode;
            }

            double MaxInfoGain;
            dtAttrib BestAttrib;
            double LowCutPoint;
            double HiCutPoint;
            double BottomOfRange;
            double TopOfRange;
            dtHistograms AttribHistograms;
            new AttributeSelection(SetOfSamples, AttribList, RootAttribRanges, out MaxInfoGain, out BestAttrib, out LowCutPoint, out HiCutPoint, out BottomOfRange, out TopOfRange, out AttribHistograms);
            // Keeps a deep copy, so the node's histograms stay independent of AttributeSelection's
            // object.
            thisnode.Histograms = new dtHistograms(AttribHistograms);
            thisnode.Histograms.AssertConsistent(SetOfSamples.Count);
            if (MaxInfoGain <= dtInfoGainCutOff)
            {
                dtDtreeStatistics.DtStatNotEnoughInfoGain++;
                thisnode.DecisionAttribute = dtAttrib.dtLeafNode;
                return thisnode;
            }

            List<genericSample> LessThanLowList = new List<genericSample>();
            List<genericSample> JustRightList = new List<genericSample>();
            List<genericSample> GreaterThanHiList = new List<genericSample>();
            SamplesListClass samplesclass = new SamplesListClass();
            samplesclass.PartitionSamples(SetOfSamples, AttribList, BestAttrib, LowCutPoint, HiCutPoint,
                LessThanLowList, JustRightList, GreaterThanHiList);

            // Smallest sum of any two of the three partitions. A split is refused when it would
            // put at most dtMinSplitOff samples outside one partition.
            int MinSplit = Math.Min(Math.Min(LessThanLowList.Count + JustRightList.Count,
                JustRightList.Count + GreaterThanHiList.Count), GreaterThanHiList.Count + LessThanLowList.Count);
            if (MinSplit <= dtMinSplitOff)
            {
                dtDtreeStatistics.DtStatNotEnoughSplitOff++;
                thisnode.DecisionAttribute = dtAttrib.dtLeafNode;
                return thisnode;
            }

            // If this list is empty, then we know that theLowCut and Bottom are the same, and our division is
            // "Less than or equal to LowCut" versus "greater than LowCut"
            if (LessThanLowList.Count == 0)
            {
                thisnode.DecisionAttribute = BestAttrib;
                thisnode.LowerBound = LowCutPoint;
                thisnode.DecisionValue = HiCutPoint;
                thisnode.UpperBound = TopOfRange;
                thisnode.DecisionCriteria = "Left " + BestAttrib.ToString() + " <= " + HiCutPoint.ToString();
                thisnode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", JustRightList);
                thisnode.RightDT = RecursivelyGenerateDtNodes(NodeName + ".R", GreaterThanHiList);
                thisnode.Histograms.AssertConsistent(SetOfSamples.Count);
                return thisnode;
            }
            // Similarly if GreaterThanHiList is empty, then we know that theHiCut and Top are the same, and our division is
            // "Greater than HiCut.  versus less than or equal to high cut.
            if (GreaterThanHiList.Count == 0)
            {
                thisnode.DecisionAttribute = BestAttrib;
                thisnode.DecisionValue = LowCutPoint;
                thisnode.LowerBound = BottomOfRange;
                thisnode.UpperBound = HiCutPoint;
                thisnode.DecisionCriteria = "Left " + BestAttrib.ToString() + " < " + LowCutPoint.ToString();
                thisnode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", LessThanLowList);
                thisnode.RightDT = RecursivelyGenerateDtNodes(NodeName + ".R", JustRightList);
                thisnode.Histograms.AssertConsistent(SetOfSamples.Count);
                return thisnode;
            }

            // This is the full slate, with three potential lists.
            dtDtreeStatistics.DtStatNum3WaySplits++;

            // For this special case, I generate two nodes which both inherit the name of the parent, then split into T.R.L and T.R.R
            List<genericSample> TwoSubregions = new List<genericSample>();
            samplesclass.AppendSamples(JustRightList, GreaterThanHiList, TwoSubregions);
            String RightNodeName = NodeName + ".R";
            // The middle and upper partitions become an intermediate node that splits at
            // HiCutPoint. thisnode's own test at LowCutPoint sends the rest to it, so one
            // three-way split becomes two binary splits.
            dtNode RightNode = new dtNode(RightNodeName, TwoSubregions, AttribList);
            // Copies the parent node's histograms, because this intermediate node has no histogram
            // of its own.
            RightNode.Histograms = new dtHistograms(AttribHistograms);
            RightNode.DecisionAttribute = BestAttrib;
            RightNode.DecisionCriteria = "Left " + BestAttrib.ToString() + " <= " + HiCutPoint.ToString();
            RightNode.LowerBound = LowCutPoint;
            RightNode.DecisionValue = HiCutPoint;
            RightNode.UpperBound = TopOfRange;

            // We need to make an artificial test for pointing search toward the empty set of samples.
            // So, left of this node, the criteria should be set to be something we pretty much know is true
            // everywhere (Like, HISO < Top or something) so that the search traverses into RightNode which is the new one where
            // we made the split.  At the next node, the split will send us back up to the intermediate node where we
            // found at least one empty set of samples, then the intermediate nodes either direct traffic to
            // its LeftDT or RightDT target.

            thisnode.DecisionAttribute = BestAttrib;
            thisnode.RightDT = RightNode;
            thisnode.DecisionCriteria = "Left " + BestAttrib.ToString() + " < " + LowCutPoint.ToString();
            thisnode.LowerBound = BottomOfRange;
            thisnode.DecisionValue = LowCutPoint;
            thisnode.UpperBound = HiCutPoint;

            // Finish splitting this sample list into its 3 output legs
            thisnode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", LessThanLowList);
            RightNode.LeftDT = RecursivelyGenerateDtNodes(RightNodeName + ".L", JustRightList);
            RightNode.RightDT = RecursivelyGenerateDtNodes(RightNodeName + ".R", GreaterThanHiList);
            thisnode.Histograms.AssertConsistent(SetOfSamples.Count);
            return thisnode;
        }
        #endregion
    }
    #endregion

}
