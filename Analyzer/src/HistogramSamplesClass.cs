using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Create HistogramSamplesClass with List, AttributeList and HistogramInfo.
    /////
    /// Finds the range of attribute values for this attribute and saves off
    /// the low and high values in the histogram.  Computes the bucket size.
    /// Classifies each sample into one of the ranges to update the histogram
    /// for the cluster, as a function of it's attribute value.
    /// 
    /// </summary>
    internal class HistogramSamplesClass
    {
       
        /// <summary>
        /// Each sample is a col vector of size AttribList.Count .. s.Value[i]
        /// </summary>
        /// <param name="ThisSetOfSamples"> the local cluster of samples elapsed over nsamples </param>
        /// <param name="HistoAttribs"> the list of Attributes </param>
        internal HistogramSamplesClass(List<genericSample> ThisSetOfSamples, List<dtAttrib> HistoAttribs, 
            dtHistograms AttributeHistograms)
        {
            /////////////////////////////////////////////////////////////////////////////////
            // First pass at the current node: build the histograms corresponding to each of
            // the current cluster of samples.
            /////////////////////////////////////////////////////////////////////////////////
            foreach (genericSample SingleSample in ThisSetOfSamples)
            {
                // The first pass sets Bottom and Top. They must be final before bucket sizes and
                // bucket indices are computed.
                AttributeHistograms.FindMinMaxSample(SingleSample);
            }
            // Must come after all min/max updates; AddSample relies on the final Bottom and Top.
            AttributeHistograms.FindBucketSize();
            foreach (genericSample SingleSample in ThisSetOfSamples)
            {
                AttributeHistograms.AddSample(SingleSample);
            }
            // Checks, in debug builds only, that every sample landed in exactly one bucket per
            // attribute.
            AttributeHistograms.AssertConsistent(ThisSetOfSamples.Count);
        }
    }
}
