/*
 * Writes one signal-strength summary row for each access point present in the connected table.
 * Each row holds the date span, the sample count, the average level and a merged histogram.
 * WriteItems folds every date's entry in rssDict into one sorted histogram through
 * ReduceHistogramWithFloorKey while accumulating count and sum. The brief flag controls both the
 * header detail and the pair format.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    public class WifiApConnRss : SummarySaveDescriptor
    {
        public WifiApConnRss(StreamWriter __sw)
        {
            sw = __sw; 
            header = "[WifiApConnRss]";
        }

        public string GetHeaderStr()
        {
            // A full header lists the columns right after the tag with no separator; in brief mode
            // only the tag is written.
            return header + (brief ? "" :
                "AccessPointId" +
                ", BeginDate" +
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

        public void WriteItems(ApRegistry apRegistry, WifiConnectedTable wifiConnectedTable)
        {
            var connectedDict = wifiConnectedTable.connectedDict;
            SortedDictionary<int, int> apRssHist; DateTime apRssStart, apRssEnd;
            int nSamples; double totalRss; int n; double sumRss;
            string format2;
            foreach (var pair_ap in apRegistry.apDict)
            {
                // The connected table is looked up by the AP key's string form, so APs missing
                // from it are skipped without writing anything.
                if (!(connectedDict.ContainsKey(pair_ap.Key.ToString())))
                    continue; 

                apRssHist = new SortedDictionary<int, int>();
                // Start and end are seeded at the opposite extremes so the first date key
                // overwrites both. If rssDict is empty they remain MaxValue and MinValue in the
                // output.
                apRssStart = DateTime.MaxValue; apRssEnd = DateTime.MinValue;
                nSamples = 0; totalRss = 0.0;

                // header pos: apId, beginDate, endDate, nSamples, averageRss. #BEGIN histogram[60:-20, activeSecsBTW-60:-20]. #[-90, 00]
                if (globalData.bCareProduct)
                    sw.Write("{0},", pair_ap.Value.apBSSID);
                else
                    sw.Write("{0},", pair_ap.Key.ToString());

                // Each date key only moves start earlier or end later, so keys d3, d1, d2 give
                // start d1 and end d3.
                foreach (var pair_date in pair_ap.Value.rssDict)
                {
                    // global init of beginDate and endDate
                    if (apRssStart.CompareTo(pair_date.Key) >= 0) { apRssStart = pair_date.Key; }
                    if (apRssEnd.CompareTo(pair_date.Key) <= 0) { apRssEnd = pair_date.Key; }

                    // reduce N scale histogram of each active interval into one integrated histogram
                    apRssHist = ReduceHistogramWithFloorKey(pair_ap.Key, out n, out sumRss, apRssHist, pair_date.Value);
                    // n and sumRss are this date's contribution as reported by the reducer, and
                    // the returned histogram replaces the running one.
                    nSamples += n;  totalRss += sumRss;
                }

                // The average is the level sum over the sample count. For example, -600 over 10
                // samples prints -60.00, and zero samples print NaN.
                sw.Write("{0},{1},{2},{3:F2}", apRssStart.Date.ToString(dateFormat), apRssEnd.Date.ToString(dateFormat), nSamples, (double)totalRss / nSamples);

                //apRssHist='(rssBin,activeSecsBTW)*'
                format2 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                // Bins come out in ascending key order because apRssHist is a SortedDictionary.
                foreach (var pair_hist in apRssHist)
                    sw.Write(format2, pair_hist.Key, pair_hist.Value);
                sw.WriteLine();
            }
        }
    }
}
