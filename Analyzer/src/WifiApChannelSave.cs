/*
 * Writes one summary row of channel usage for each access point found in the connected table.
 * WriteHeaderStream emits the section line. WriteItems then goes through the registry, merges each
 * AP's per-date channel histograms from chanDict into one sorted histogram, and tracks the
 * earliest and latest date and the sample count and sum. The inherited brief flag picks between a
 * bare tag and a column list, and between plain and bracketed histogram pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    public class WifiApChannelSave : SummarySaveDescriptor
    {
        public WifiApChannelSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiApChannel]";
        }

        public string GetHeaderStr()
        {
            // In brief mode only the section tag is written. Otherwise the column names are
            // appended straight after the tag with no separator.
            return header + (brief ? "" :
                "AccessPointId" + 
                ", BeginDate" +
                ",EndDate" +
                ",Samples" +
                ",Average" +
                ",SPARSE" +
                " HISTOGRAM" +
                "[BIN[1,14],Count]"
                );
        }
        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry, WifiConnectedTable wifiConnectedTable)
        {
            var connectedDict = wifiConnectedTable.connectedDict;
            SortedDictionary<int, int> apChanHist; DateTime apChanStart, apChanEnd;
            int nSamples; double totalChan; int n; double sumChan;
            string format2;
            foreach (var pair_ap in apRegistry.apDict)
            {
                // connectedDict is keyed by the string form of the AP key, so an AP that was never
                // seen connected produces no row at all.
                if (!(connectedDict.ContainsKey(pair_ap.Key.ToString())))
                    continue;

                apChanHist = new SortedDictionary<int, int>();
                // Start begins at MaxValue and end at MinValue so that the first date key replaces
                // both. With an empty chanDict they keep these extremes and are printed as such.
                apChanStart = DateTime.MaxValue; apChanEnd = DateTime.MinValue;
                nSamples = 0; totalChan = 0.0;

                // header pos: apId, beginDate, endDate, nSamples, averageChan. #BEGIN histogram[1, 14]
                if (globalData.bCareProduct)
                    sw.Write("{0},", pair_ap.Value.apBSSID);
                else
                    sw.Write("{0},", pair_ap.Key.ToString());

                // For date keys d2, d1, d3 this loop leaves start at d1 and end at d3, since each
                // comparison keeps the smaller or the larger key.
                foreach (var pair_date in pair_ap.Value.chanDict)
                {
                    // global init of beginDate and endDate
                    if (apChanStart.CompareTo(pair_date.Key) >= 0) { apChanStart = pair_date.Key; }
                    if (apChanEnd.CompareTo(pair_date.Key) <= 0) { apChanEnd = pair_date.Key; }

                    // reduce N scale histogram of each active interval into one integrated histogram
                    apChanHist = ReduceHistogramWithArtificialKey(pair_ap.Key, out n, out sumChan, apChanHist, pair_date.Value);
                    // The reducer returns the histogram to keep using and reports, through n and
                    // sumChan, this date's sample count and channel sum, which feed the average.
                    nSamples += n; totalChan += sumChan;
                }

                // Only the date part of start and end is printed. A channel sum of 60 over 10
                // samples gives 6.00, while with no samples 0.0 / 0 yields NaN.
                sw.Write("{0},{1},{2},{3:F2}", apChanStart.Date.ToString(dateFormat), apChanEnd.Date.ToString(dateFormat), nSamples, (double)totalChan / nSamples);

                //apChanHist='(chanBin,count)*'
                format2 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                // SortedDictionary enumerates keys in ascending order, so the pairs appear sorted
                // by channel bin.
                foreach (var pair_hist in apChanHist)
                    sw.Write(format2, pair_hist.Key, pair_hist.Value);
                sw.WriteLine();
            }
        }
    }
}
