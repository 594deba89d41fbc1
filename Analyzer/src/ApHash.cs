using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Gives each access point BSSID a short Id, so that the reports name access points by Id. The
    /// pairs are saved to and restored from the AP file, so an Id stays the same from run to run.
    /// </summary>
    public class ApHash
    {
        /// <summary>
        /// Key is the BSSID, value its Id.
        /// </summary>
        public Dictionary<string, string> apHashDict = new Dictionary<string, string>();

        /// <summary>
        /// Returns the BSSID's Id, giving a new BSSID the next free number.
        /// </summary>
        public string GetApId(string bssid)
        {
            string apId;
            if (!apHashDict.TryGetValue(bssid, out apId))
            {
                int next = apHashDict.Count;
                while (apHashDict.ContainsValue(next.ToString()))
                    next++;
                apId = next.ToString();
                apHashDict.Add(bssid, apId);
            }
            return apId;
        }

        public void RestoreApHash(string bssid, string apId)
        {
            apHashDict[bssid] = apId;
        }

        /// <summary>
        /// Returns the BSSID that has the Id, or "" when none has.
        /// </summary>
        public string GetBssid(string apId)
        {
            foreach (KeyValuePair<string, string> kvp in apHashDict)
            {
                if (kvp.Value == apId)
                    return kvp.Key;
            }
            return "";
        }
    }
}
