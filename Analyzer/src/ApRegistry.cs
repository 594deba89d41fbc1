using System;
using System.Collections.Generic;
using static Analyzer.Interval;

namespace Analyzer
{
    /// <summary>
    /// Every access point seen, scanned or connected to, keyed by its Id. Access points seen in
    /// the same scan share a locale; the members of a locale are chained in a ring through
    /// ApData.anotherApInLocale.
    /// </summary>
    public class ApRegistry
    {
        public Dictionary<string, ApData> apDict = new Dictionary<string, ApData>();
        private Platformisms fromPlatform;
        private ApHash apHash;

        /// <summary>
        /// The csv file name WifiSummary hands in is not used: no caller reads such a file.
        /// </summary>
        public ApRegistry(Platformisms platform, ApHash hash, string csvFileName)
        {
            fromPlatform = platform;
            apHash = hash;
        }

        public ApData GetAp(string bssid)
        {
            string apId = apHash.GetApId(bssid);
            ApData ap;
            if (!apDict.TryGetValue(apId, out ap))
            {
                ap = new ApData(bssid, apId);
                apDict.Add(apId, ap);
            }
            return ap;
        }

        /// <summary>
        /// Reads the scan entries from scanStartIndex on. Each access point comes as a BSSID, a
        /// frequency and a level; its channel and level bin are counted for the sample's date.
        /// </summary>
        public void StoreScanSample(int scanStartIndex, List<wifi_ctrSample> wifi_ctrvals, DateTime sampleTime)
        {
            List<ApData> seen = new List<ApData>();
            string bssid = null;
            int channel = 0;
            for (int i = scanStartIndex; i < wifi_ctrvals.Count; i++)
            {
                switch (wifi_ctrvals[i].wifiType)
                {
                    case wifiSampleTypes.wifiApBssid:
                        bssid = wifi_ctrvals[i].wifiString;
                        break;
                    case wifiSampleTypes.wifiApFrequency:
                        channel = fromPlatform.Channel(wifi_ctrvals[i].val);
                        break;
                    case wifiSampleTypes.wifiApLevel:
                        if (bssid == null)
                            break;
                        ApData ap = GetAp(bssid);
                        WifiTable.AddCount(ap.chanDict, sampleTime.Date, channel);
                        WifiTable.AddCount(ap.rssDict, sampleTime.Date, fromPlatform.RssBin(wifi_ctrvals[i].val));
                        seen.Add(ap);
                        bssid = null;
                        break;
                }
            }
            if (seen.Count == 0)
                return;

            // The scan's locale is the first one an access point already belongs to; the others
            // join it, and their own locales are merged into it.
            ApData anchor = seen.Find(ap => ap.locale != null);
            if (anchor == null)
            {
                anchor = seen[0];
                anchor.locale = new WifiApLocale();
                anchor.anotherApInLocale = anchor;
            }
            foreach (ApData ap in seen)
                JoinLocale(anchor, ap);
            anchor.locale.StoreTime(sampleTime);
        }

        /// <summary>
        /// Restores an access point from the AP file into the locale of prevAp, or into a new
        /// locale of that name when prevAp is null.
        /// </summary>
        public ApData RestoreAp(string bssid, ApData prevAp, string localeName)
        {
            ApData ap = GetAp(bssid);
            if (prevAp != null)
            {
                JoinLocale(prevAp, ap);
            }
            else if (ap.locale == null)
            {
                ap.locale = new WifiApLocale();
                ap.locale.name = localeName;
                ap.anotherApInLocale = ap;
            }
            return ap;
        }

        /// <summary>
        /// Puts ap, with the whole ring of its locale if it has one, into anchor's locale ring.
        /// </summary>
        private void JoinLocale(ApData anchor, ApData ap)
        {
            if (ap.locale == anchor.locale)
                return;
            if (ap.locale == null)
            {
                ap.anotherApInLocale = ap;
            }
            else
            {
                anchor.locale.MergeLocale(ap.locale);
                for (ApData member = ap.anotherApInLocale; member != ap; member = member.anotherApInLocale)
                    member.locale = anchor.locale;
            }
            ap.locale = anchor.locale;
            // Swapping the next links of one member of each ring joins the two rings into one.
            ApData next = anchor.anotherApInLocale;
            anchor.anotherApInLocale = ap.anotherApInLocale;
            ap.anotherApInLocale = next;
        }
    }

    public class ApData
    {
        /// <summary>
        /// Authentication and cipher numbers as the Windows wireless API gives them; a number
        /// outside these stays Unknown.
        /// </summary>
        public enum AuthAlgoEnum { Unknown, Open, SharedKey, WPA, WPA_PSK, WPA_None, RSNA, RSNA_PSK };
        public static readonly string[] AuthAlgoStrings = { "Unknown", "Open", "SharedKey", "WPA", "WPA-PSK", "WPA-None", "RSNA", "RSNA-PSK" };
        public enum CipherAlgoEnum { None, WEP40, TKIP, Unknown, CCMP, WEP104 };
        public static readonly string[] CipherAlgoStrings = { "None", "WEP-40", "TKIP", "Unknown", "CCMP", "WEP-104" };

        public string apBSSID;
        public string apId;
        public WifiApLocale locale;
        public ApData anotherApInLocale;
        public bool securityEnabled;
        public AuthAlgoEnum authAlgo = AuthAlgoEnum.Unknown;
        public CipherAlgoEnum cipherAlgo = CipherAlgoEnum.Unknown;
        public DateTime connectEnd = DateTime.MinValue;
        /// <summary>
        /// Per date, the count of scans in each level bin and on each channel.
        /// </summary>
        public SortedDictionary<DateTime, SortedDictionary<int, int>> rssDict = new SortedDictionary<DateTime, SortedDictionary<int, int>>();
        public SortedDictionary<DateTime, SortedDictionary<int, int>> chanDict = new SortedDictionary<DateTime, SortedDictionary<int, int>>();

        public ApData(string bssid, string id)
        {
            apBSSID = bssid;
            apId = id;
        }

        /// <summary>
        /// Takes the security settings a connected sample reports for this access point.
        /// </summary>
        public void StoreConnection(WifiSampleState sample, DateTime sampleTime)
        {
            securityEnabled = sample.Security > 0;
            if (Enum.IsDefined(typeof(AuthAlgoEnum), sample.Authentication))
                authAlgo = (AuthAlgoEnum)sample.Authentication;
            if (Enum.IsDefined(typeof(CipherAlgoEnum), sample.Cypher))
                cipherAlgo = (CipherAlgoEnum)sample.Cypher;
            connectEnd = sampleTime;
        }
    }
}
