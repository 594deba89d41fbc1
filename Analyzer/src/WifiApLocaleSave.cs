/*
 * Writes one row per locale: its name, first and last contact times, a time histogram from
 * localeTimeDict, and the ids of the APs linked into that locale's ring. WriteItems first marks
 * every attached locale "touch", then marks it "saved" once its row is written, so an AP whose
 * locale object was already written is skipped. WriteHeaderStream writes the section line
 * separately.
 */
using System;
using System.IO;

namespace Analyzer
{
    public class WifiApLocaleSave : SummarySaveDescriptor
    {
        public WifiApLocaleSave(StreamWriter __sw)
        {
            sw = __sw; 
            header = "[WifiLocales]";
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" :
                "LocaleName" +
                ",FirstContact" +
                ",LastContact" +
                ",SPARSE" +
                " HISTOGRAM" +
                "[Time,Count]" +
                ",ApIds"
                ); 
        }

        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry)
        {
            // Resetting every locale to "touch" first means the "saved" marks only reflect rows
            // written in this call.
            foreach (var pair_ap in apRegistry.apDict) { if (pair_ap.Value.locale != null) pair_ap.Value.locale.visit = "touch"; }

            ApData curApData;
            WifiApLocale curLocale;
            foreach (var pair_ap in apRegistry.apDict)
            {
                if (pair_ap.Value.locale == null) continue;
                if (pair_ap.Value.locale.visit == "saved")  continue;
                
                curApData = pair_ap.Value; curLocale = curApData.locale;
                sw.Write("{0},{1},{2}", curLocale.name, curLocale.intervalStart.ToString(dateTimeFormat), curLocale.intervalEnd.ToString(dateTimeFormat));
                
                // localeHist= '(timeBin,localeTime)*'
                String formatForHist= (brief? ",{0},{1}" : ",  [{0},{1}]");
                // Histogram pairs follow localeTimeDict's own enumeration order.
                foreach (var pair_time in curLocale.localeTimeDict)
                    sw.Write(formatForHist, pair_time.Key, pair_time.Value);
                
                // ',ApIds' = (ApId)*            
                for (ApData anotherApData = curApData.anotherApInLocale; anotherApData != curApData; anotherApData = anotherApData.anotherApInLocale)
                {
                    sw.Write(",{0}", anotherApData.apId);
                }
                // The loop above starts at the AP after curApData and stops on reaching it again,
                // and curApData is then written last; for a ring a=>b=>c=>a starting at a, the ids
                // come out b, c, a. The links must lead back to curApData for the walk to stop.
                if (curApData != null) // a=>b=>c=>d=>a
                    sw.Write(",{0}", curApData.apId);
                sw.WriteLine();
                
                // Marking the locale object itself stops any other AP that holds the same object
                // from writing it a second time.
                pair_ap.Value.locale.visit = "saved";
            }
        }
    }
}
