/*
 * Produces a single signal-strength summary row across all access points: overall date span, total
 * samples, average level and one merged histogram. WriteItems feeds every date entry of every AP's
 * rssDict through ReduceHistogramWithFloorKey into a shared histogram, with no connected-table
 * filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Analyzer
{
    public class WifiRssSave : SummarySaveDescriptor
    {
        public WifiRssSave(StreamWriter __sw)
        {
            sw = __sw; 
            header = "[WifiRss]"; 
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" :
                 "BeginDate" + 
                 ",EndDate" +
                 ",Samples" +
                 ",Average" +
                 ",SPARSE" +
                 " HISTOGRAM" +
                 "[BIN[00,90],Count]" +
                 "ByDECILE" 
                 );
        }
 
        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
            
        public void WriteItems(ApRegistry apRegistry)
        {
            // One histogram and one set of totals serve the whole registry, so exactly one data
            // line is written per call.
            SortedDictionary<int, int> sumRssHist = new SortedDictionary<int, int>();
            // Opposite extremes ensure the first date key replaces both bounds. If nothing is
            // merged they are printed unchanged.
            DateTime sumRssStart=DateTime.MaxValue, sumRssEnd=DateTime.MinValue;
            int nSamples = 0;  double totalRss = 0.0;
            int n; double sumRss;
            foreach (var pair_ap in apRegistry.apDict)
            {
                foreach (var pair_date in pair_ap.Value.rssDict)
                {
                    // global init of beginDate and endDate
                    if (sumRssStart.CompareTo(pair_date.Key) >= 0) { sumRssStart = pair_date.Key; }
                    if (sumRssEnd.CompareTo(pair_date.Key) <= 0) { sumRssEnd = pair_date.Key; }

                    // reduce N scale histogram of each active interval into one hub histogram
                    sumRssHist = ReduceHistogramWithFloorKey(pair_ap.Key, out n, out sumRss, sumRssHist, pair_date.Value);
                    // Each date's count and level sum come back through the out parameters and are
                    // added to the totals behind the average.
                    nSamples += n; totalRss += sumRss;
                }
            }

            // The average is the level sum over the count, for example -1200 over 20 gives -60.00.
            // With no samples 0.0 / 0 prints NaN.
            sw.Write("{0},{1},{2},{3:F2}", sumRssStart.Date.ToString(dateFormat), sumRssEnd.Date.ToString(dateFormat), nSamples, (double)totalRss/nSamples);

            //sumRssHist='(rssBin,numSamples)*'
            string format = (brief ? ",{0},{1}" : ",  [{0},{1}]");
            // SortedDictionary yields bins in ascending key order.
            foreach (var pair_hist in sumRssHist)
                sw.Write(format, pair_hist.Key, pair_hist.Value);
            sw.WriteLine(); 
        }
    }
}
