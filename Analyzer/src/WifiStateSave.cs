/*
 * Writes per-date Wi-Fi state summaries. Each row holds the date, the total occurrences of all
 * states, the average seconds per occurrence, and the seconds spent in each state. This writer has
 * no separate WriteHeaderStream: WriteItems emits the section header itself before the rows.
 */
using System;
using System.IO;

namespace Analyzer
{
    public class WifiStateSave : SummarySaveDescriptor
    {
        public WifiStateSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiStates]";
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" :
                "Date" + 
                ",Samples" +
                ",Average" +
                ",SPARSE" +
                " HISTOGRAM" +
                "[StateStr,SecsInState]" +
                "BySTRING"
                ); 
        }

        public void WriteItems(StateTable stateTable)
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr()); 

            int nSamples; double totalSec;
            foreach (var pair_date in stateTable.dict)
            {
                // The totals reset for each date, so every row covers only that date's states.
                nSamples = 0; totalSec = 0.0;
                foreach (var pair_state in pair_date.Value.dict)
                { nSamples += pair_state.Value.occurred; totalSec += pair_state.Value.timeInState.TotalSeconds; }
                // The average is the total seconds in state over the total occurrences, so 300
                // seconds over 4 prints 75.00. A date with no occurrences divides 0.0 by 0 and
                // prints NaN.
                sw.Write("{0},{1},{2:F2}", pair_date.Key.ToString(dateFormat), nSamples, totalSec/nSamples);
                // wifiStateTime='(stateStr,timeInState.TotalSeconds)*'
                String format = (brief ? ",{0},{1:F2}" : ",  [{0},{1:F2}]");
                // A second pass over the same dictionary writes each state's name with its
                // seconds, formatted to two decimals.
                foreach (var pair_state in pair_date.Value.dict)
                { sw.Write(format, pair_state.Value.name, pair_state.Value.timeInState.TotalSeconds); }
                sw.WriteLine();
            }
        }
    }
}
