/*
 * Writes one security line per access point whose authentication algorithm is known: date, id,
 * whether security is enabled, and the authentication and cipher names.
 */
using System.IO;

namespace Analyzer
{
    public class WifiApSave : SummarySaveDescriptor
    {
        public WifiApSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiAccessPoints]";
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" :
                "Date" + 
                ",AccessPointId" +
                ",SecurityEnabled" +
                ",Authentication" +
                ",Cipher"
                );
        }
        public void WriteHeaderStream()
        {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
 
        public void WriteItems(ApRegistry apRegistry)
        {
            foreach (var pair_ap in apRegistry.apDict) 
            {
                // APs whose authentication is still Unknown get no line.
                if (pair_ap.Value.authAlgo == ApData.AuthAlgoEnum.Unknown) continue;
                    // The date comes from connectEnd. Each name is found by casting its enum to
                    // int and indexing ApData's string tables, so those tables need an entry for
                    // every value used.
                    sw.WriteLine("{0},{1},{2},{3},{4}", 
                    pair_ap.Value.connectEnd.ToString(dateFormat), 
                    pair_ap.Value.apId,
                    pair_ap.Value.securityEnabled,
                    ApData.AuthAlgoStrings[(int)pair_ap.Value.authAlgo],
                    ApData.CipherAlgoStrings[(int)pair_ap.Value.cipherAlgo]
                    );
            }
        }
    }
}
