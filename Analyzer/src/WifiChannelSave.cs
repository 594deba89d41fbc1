/*
 * Folds channel data from every access point into one summary row: overall begin and end dates,
 * total samples, average channel and a single merged histogram. Unlike the per-AP channel writer
 * it uses no connected-table filter, and WriteItems writes exactly one line even when the registry
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    public class WifiChannelSave : SummarySaveDescriptor
    {
        public WifiChannelSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiChannel]";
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
                 "[BIN[1,14],Count]"
                 );
        }
       
        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
        public void WriteItems(ApRegistry apRegistry)
        {
            // A single histogram and a single set of totals are shared across all APs and dates,
            // so every chanDict entry of every AP merges into the same row.
            SortedDictionary<int, int> sumChanHist = new SortedDictionary<int, int>();
            // Seeded at the opposite extremes so the first date key overwrites both; each later
            // key only widens the span.
            DateTime sumChanStart = DateTime.MaxValue, sumChanEnd = DateTime.MinValue;
            int nSamples = 0; double totalChan = 0.0;
            int n; double sumChan;
            foreach (var pair_ap in apRegistry.apDict)
            {
                foreach (var pair_date in pair_ap.Value.chanDict)
                {
                    // global init of beginDate and endDate
                    if (sumChanStart.CompareTo(pair_date.Key) >= 0) { sumChanStart = pair_date.Key; }
                    if (sumChanEnd.CompareTo(pair_date.Key) <= 0) { sumChanEnd = pair_date.Key; }

                    // reduce N scale histogram of each active interval into one hub histogram
                    sumChanHist = ReduceHistogramWithArtificialKey(pair_ap.Key, out n, out sumChan, sumChanHist, pair_date.Value);
                    // The reducer's n and sumChan for each date are added to the running totals,
                    // and the returned histogram replaces the shared one.
                    nSamples += n; totalChan += sumChan;
                }
            }

            // The average divides the channel sum by the sample count, so 120 over 20 gives 6.00.
            // With an empty registry the dates keep MaxValue and MinValue and the average prints
            // NaN.
            sw.Write("{0},{1},{2},{3:F2}", sumChanStart.Date.ToString(dateFormat), sumChanEnd.Date.ToString(dateFormat), nSamples, (double)totalChan / nSamples);

            //sumChanHist='(chanBin,numSamples)*'
            string format = (brief ? ",{0},{1}" : ",  [{0},{1}]");
            // Pairs appear in ascending bin order.
            foreach (var pair_hist in sumChanHist)
                sw.Write(format, pair_hist.Key, pair_hist.Value);
            sw.WriteLine();
        }
    }
}
