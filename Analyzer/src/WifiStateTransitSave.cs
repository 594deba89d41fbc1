/*
 * Writes per-date state-transition counts. Each row holds the date, the total number of
 * transitions, an average column, and how often each transition string occurred. transitTable.dict
 * maps a date to transitions keyed by string, each carrying an occurrence count and an
 * enteredTime.
 */
using System;
using System.IO;

namespace Analyzer
{
    public class WifiStateTransitSave : SummarySaveDescriptor
    {
        public WifiStateTransitSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiStateTransit]";
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" :
                 "Date" +
                 ",Samples" +
                 ",Average" +
                 ",SPARSE" +
                 " HISTOGRAM" +
                 "[StateTransitStr,Count]" +
                 "BySTRING"
                 ); 
        }

        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(WifiTransitTable transitTable)
        {
            int nSamples; double totalSec;
            foreach (var pair_date in transitTable.dict)
            {
                // Count and seconds reset for each date, so every row reflects only that date's
                // transitions.
                nSamples = 0; totalSec = 0.0;
                // The .Second value of each transition's enteredTime is summed here, alongside the
                // occurrence counts.
                foreach (var pair_transit in pair_date.Value)
                { nSamples += pair_transit.Value.occurred; totalSec += pair_transit.Value.enteredTime.Second; }
                // The Average column is the summed seconds divided by the sample count.
                sw.Write("{0},{1},{2}", pair_date.Key.ToString(dateFormat), nSamples, totalSec / nSamples);
                // wifiTransitOccurred='(transitStr,count)*'
                String format = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                // The average above is written without a numeric format, unlike the state writer's
                // F2. Each pair here gives a transition string with its occurrence count.
                foreach (var pair_transit in pair_date.Value)
                { sw.Write(format, pair_transit.Key, pair_transit.Value.occurred); }
                sw.WriteLine();
            }
        }
    }
}
