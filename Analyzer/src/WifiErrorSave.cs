/*
 * Writes one line for each (date, error) pair in the error table, each followed by a sparse
 * histogram counting that error per access point. errorDict maps a date to its errors, and each
 * error to counts keyed by AP.
 */
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    public class WifiErrorSave : SummarySaveDescriptor
    {
        public WifiErrorSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiErrors]";
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" :
                "Date" +
                ",Error" +
                ", SPARSE" +
                " HISTOGRAM" +
                "[AccessPoint,Count]" 
                );
        }

        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(WifiErrorTable wifiErrorTable)
        {
            // Only the date part of each key is printed. Dates and errors come out in the order
            // the dictionaries enumerate them.
            foreach (var pair_date in wifiErrorTable.errorDict)
            {
                foreach (var pair_error in pair_date.Value)
                {
                    sw.Write("{0},", pair_date.Key.Date.ToString(dateFormat));
                    // Each error gets its own line, and every line carries the date prefix.
                    sw.Write(brief ? "{0}," : "{0}", pair_error.Key);
                    // errorMap='(apId,count)*'
                    string format= (brief? "{0},{1}," : ",  [{0},{1}]");
                    // In brief mode the error and every (AP, count) pair carry a trailing comma,
                    // so brief lines end in a comma. In full mode the error has none, and each
                    // pair gets a leading comma and brackets.
                    foreach (KeyValuePair<string, int> pair_ap in pair_error.Value)
                        sw.Write(format, pair_ap.Key, pair_ap.Value);
                    sw.WriteLine();
                }
            } 
        }
    }
}
