using System;
using System.Collections.Generic;

namespace Analyzer
{
    // Nodes of a decision tree have histograms

    /// <summary>
    /// Build and update histograms of the distribution of sample attributes.  Like the min and max
    /// values for the histogram, the bucket edges follow from the actual sample values seen in the data.
    /// 
    /// The samples between the low and high watermarks are divided into equal interval buckets
    /// (range/nbuckets), and each sample is counted in the bucket obtained from
    /// (value - minsample)/range * nbuckets.
    /// </summary>
    internal class dtHistograms
    {
        internal const int nbuckets = 20;   // Temporary Constant value
        internal const int minbucket = 0;    // Temporary Constant value
        /// <summary>
        /// The cut-point search hard-codes 19, so it must stay equal to nbuckets − 1.
        /// </summary>
        internal const int maxbucket = 19;    // Temporary Constant value
        internal const double BucketMax = 1.8E+300;   // Larger than any sample value
        internal struct dthisto
        {
            internal int[] Buckets;
            internal double Bottom;
            internal double Top;
            internal double BucketSize;
        }

        internal dtHistograms.dthisto[] Histograms;
        internal List<dtAttrib> AttribList;

        internal dtHistograms(List<dtAttrib> __AttribList)
        {
            AttribList = __AttribList;
            int CountOfAttribs = __AttribList.Count;
            Histograms = new dthisto[CountOfAttribs];
            for (int i = 0; i < CountOfAttribs; i++)
            {
                Histograms[i].Buckets = new int[nbuckets];
                // Bottom starts above any value and Top at 0, so the first sample sets Bottom. Top
                // stays 0 if all values are negative.
                Histograms[i].Bottom = BucketMax;
                Histograms[i].Top = 0.0F;
                Histograms[i].BucketSize = 0.0F;
            }
        }
        internal dtHistograms(dtHistograms Copy)
        {
            int CountOfAttribs = Copy.AttribList.Count;
            AttribList = new List<dtAttrib>();
            for (int i = 0; i < CountOfAttribs; i++)
                AttribList.Add(Copy.AttribList[i]);
            Histograms = new dthisto[CountOfAttribs];
            for (int i = 0; i < CountOfAttribs; i++)
            {
                Histograms[i].Buckets = new int[nbuckets];
                for (int j = 0; j < nbuckets; j++)
                    Histograms[i].Buckets[j] = Copy.Histograms[i].Buckets[j];
                Histograms[i].Bottom = Copy.Histograms[i].Bottom;
                Histograms[i].Top = Copy.Histograms[i].Top;
                Histograms[i].BucketSize = Copy.Histograms[i].BucketSize;
            }
        }


        internal dtHistograms.dthisto GetHistogram(int i)
        {
            return (Histograms[i]);
        }

        /// <summary>
        ///  Find the min and max values seen in this sample for each attribute
        /// </summary>
        /// <param name="s"> collect histo set of data on one data sample </param>
        internal void FindMinMaxSample(genericSample s)
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                double currValue = s.Value[i];
                if (currValue < Histograms[i].Bottom)
                    Histograms[i].Bottom = currValue;
                if (currValue > Histograms[i].Top)
                    Histograms[i].Top = currValue;
            }
        }

        /// <summary>
        ///  For each attribute distribution, find the size of each bucket range in the histogram
        /// </summary>
        internal void FindBucketSize()
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                // E.g. Bottom 0, Top 100 gives 20 buckets of 5.
                Histograms[i].BucketSize = (Histograms[i].Top - Histograms[i].Bottom) / (double)(nbuckets);
            }
        }

        /// <summary>
        /// Add a Sample to the histogram buckets
        /// </summary>
        /// <param name="s"> Collected sample of Analyzable Data for this dtreenode to aggregate to histo </param>
        internal void AddSample(genericSample s)
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                double currValue = s.Value[i];
                double attribIndex = 0;
                int attribBucket = 0;
                // This is the full range, not one bucket's width. The index is fraction × 20.
                double BucketSize = Histograms[i].Top - Histograms[i].Bottom;
                // When all values are equal (range 0), every sample goes to bucket 0.
                if (BucketSize != 0.0)
                {
                    attribIndex = ((double)(currValue - Histograms[i].Bottom) / BucketSize) * (double)nbuckets;
                    if (attribIndex != 0.0)
                        attribIndex = System.Math.Ceiling(attribIndex) - 1;

                    attribBucket = (int)attribIndex;
                }
                Histograms[i].Buckets[attribBucket]++;
            }
        }
        internal void AssertConsistent(int NumSamples)
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                int accumBuckets = 0;
                for (int j = 0; j < nbuckets; j++)
                {
                    accumBuckets += Histograms[i].Buckets[j];
                }
                System.Diagnostics.Debug.Assert(accumBuckets == NumSamples);    // CONSISTENCY CHECK
            }
        }
    }
}
