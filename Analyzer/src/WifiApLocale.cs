/*
 * Tracks named locales and how long each stays current, as a histogram of dwell times in
 * power-of-two second buckets. StoreTime widens a locale's time span. When the current locale
 * changes, it files the previous locale's span into that locale's histogram. The static currLocale
 * holds the locale last stored across all instances. StoreFinalInterval files the span of the
 * locale still current at the end, and MergeLocale folds another locale's span and counts into
 * this one.
 */
using System;
using System.ServiceProcess;
using System.Collections.Generic;

namespace Analyzer
{
    public class WifiApLocale
    {
        /// <summary>
        /// Shared counter that gives each new locale a distinct name: Locale0, Locale1 and so on.
        /// </summary>
        static int lastInstance = 0;
        public string name;
        public string visit;
        /// <summary>
        /// Start at the extremes so the first StoreTime sets both bounds.
        /// </summary>
        public DateTime intervalStart = DateTime.MaxValue;
        public DateTime intervalEnd = DateTime.MinValue;
        /// <summary>
        /// Keys are bucket upper bounds in seconds; values are the number of dwells filed in each
        /// bucket.
        /// </summary>
        public SortedDictionary<double, int> localeTimeDict = new SortedDictionary<double, int>();
        public WifiApLocale()
        {
            name = "Locale" + (lastInstance++);
        }
        /// <summary>
        /// Keeps the earlier start and the later end, and adds bucket counts key by key.
        /// </summary>
        public void MergeLocale(WifiApLocale otherLocale)
        {
            if (intervalStart.CompareTo(otherLocale.intervalStart) >= 0)
                intervalStart = otherLocale.intervalStart;

            if (intervalEnd.CompareTo(otherLocale.intervalEnd) <= 0)
                intervalEnd = otherLocale.intervalEnd;

            foreach (var currItem in otherLocale.localeTimeDict)
            {
                if (!localeTimeDict.ContainsKey(currItem.Key))
                    localeTimeDict.Add(currItem.Key, currItem.Value);
                else
                    localeTimeDict[currItem.Key] += currItem.Value;
            }
        }
        public static WifiApLocale currLocale = null;
        public void StoreTime(DateTime time)
        {
            if (time < intervalStart)
                intervalStart = time;

            if (time > intervalEnd)
                intervalEnd = time;

            // The span filed is the previous locale's whole range since its first stored time,
            // which StoreTime only widens and never resets.
            if (WifiApLocale.currLocale != null && this != currLocale)
            {
                //instant update for previous dwell
                var locale = currLocale;
                double dwelltimeDbl = (locale.intervalEnd - locale.intervalStart).TotalSeconds;
                //sort into log2 dwell buckets
                double logBucket = 0.0;
                // Doubling search for the first power of two above the dwell. 100 s steps through
                // 1, 2, 4 up to 64 and 128 and lands in 128; 0 s lands in 1; anything from 2^38 up
                // stays at 2^38 after 39 steps.
                for (int i = 1; i < 40; ++i)
                {
                    if (logBucket >= 1.0) logBucket += logBucket;
                    else logBucket = 1.0;
                    if (dwelltimeDbl < logBucket)
                    {
                        break;
                    }
                }
                if (!locale.localeTimeDict.ContainsKey(logBucket))
                    locale.localeTimeDict.Add(logBucket, 0);
                locale.localeTimeDict[logBucket]++;
            }
            currLocale = this;
        }
        /// <summary>
        /// Files the current locale's span whichever instance it is called on, and leaves
        /// currLocale set, so a second call counts the same span again.
        /// </summary>
        public void StoreFinalInterval()
        {
            if (currLocale != null)
            {
                WifiApLocale locale = currLocale;
                double dwelltimeDbl = (locale.intervalEnd - locale.intervalStart).TotalSeconds;
                //sort into log2 dwell buckets
                double logBucket = 0.0;
                for (int i = 1; i < 40; ++i)
                {
                    if (logBucket >= 1.0) logBucket += logBucket;
                    else logBucket = 1.0;
                    if (dwelltimeDbl < logBucket)
                    {
                        break;
                    }
                }
                if (!locale.localeTimeDict.ContainsKey(logBucket))
                    locale.localeTimeDict.Add(logBucket, 0);
                locale.localeTimeDict[logBucket]++;
            }
        }
    }

    public class WifiApLocaleTable : WifiTable
    {
        public SortedDictionary<ApScanName, WifiApLocale> apLocales = new SortedDictionary<ApScanName, WifiApLocale>();

        private ApScanName newApScanName = new ApScanName();
        private IntervalExtender extr = new IntervalExtender();
    }
}
