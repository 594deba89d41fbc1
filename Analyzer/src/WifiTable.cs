using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Base of the per-interface Wi-Fi tables; holds the counting they share.
    /// </summary>
    public class WifiTable
    {
        public static void AddCount<TKey>(SortedDictionary<TKey, int> histogram, TKey key)
        {
            int count;
            histogram.TryGetValue(key, out count);
            histogram[key] = count + 1;
        }

        public static void AddCount<TOuter, TKey>(SortedDictionary<TOuter, SortedDictionary<TKey, int>> histograms, TOuter outerKey, TKey key)
        {
            if (!histograms.ContainsKey(outerKey))
                histograms.Add(outerKey, new SortedDictionary<TKey, int>());
            AddCount(histograms[outerKey], key);
        }

        /// <summary>
        /// Lower bound of the doubling bucket a value falls in: 0 below 1, then 1, 2, 4, 8 and up.
        /// 5 falls in bucket 4.
        /// </summary>
        public static double Log2Floor(double value)
        {
            double bucket = 0.0;
            for (double next = 1.0; next <= value && next < 1e12; next += next)
                bucket = next;
            return bucket;
        }
    }

    /// <summary>
    /// One state, or one transition between states, on one date: how often it occurred and, for a
    /// state, the time spent in it.
    /// </summary>
    public class StateCount
    {
        public string name;
        public int occurred;
        public TimeSpan timeInState = TimeSpan.Zero;
        public DateTime enteredTime;
    }

    public class StateDay
    {
        public SortedDictionary<string, StateCount> dict = new SortedDictionary<string, StateCount>();
    }

    /// <summary>
    /// Per date, each state's sample count and the time from the sample before to the sample
    /// that reported it.
    /// </summary>
    public class StateTable
    {
        public SortedDictionary<DateTime, StateDay> dict = new SortedDictionary<DateTime, StateDay>();

        public void Store(DateTime sampleTime, string name, TimeSpan timeSinceLast)
        {
            if (!dict.ContainsKey(sampleTime.Date))
                dict.Add(sampleTime.Date, new StateDay());
            StateDay day = dict[sampleTime.Date];
            if (!day.dict.ContainsKey(name))
                day.dict.Add(name, new StateCount { name = name });
            day.dict[name].occurred++;
            day.dict[name].timeInState += timeSinceLast;
        }
    }

    /// <summary>
    /// Per date, how often each change "from->to" occurred and when it last did.
    /// </summary>
    public class WifiTransitTable
    {
        public SortedDictionary<DateTime, SortedDictionary<string, StateCount>> dict = new SortedDictionary<DateTime, SortedDictionary<string, StateCount>>();

        public void Store(DateTime sampleTime, string transit)
        {
            if (!dict.ContainsKey(sampleTime.Date))
                dict.Add(sampleTime.Date, new SortedDictionary<string, StateCount>());
            SortedDictionary<string, StateCount> day = dict[sampleTime.Date];
            if (!day.ContainsKey(transit))
                day.Add(transit, new StateCount { name = transit });
            day[transit].occurred++;
            day[transit].enteredTime = sampleTime;
        }
    }

    public class WifiStateTable : WifiTable
    {
        public StateTable stateTable = new StateTable();
        public WifiTransitTable stateTransitTable = new WifiTransitTable();
    }

    /// <summary>
    /// Per access point Id, how long each connection lasted and the level it ended on, both in
    /// doubling buckets (seconds, and dBm below zero).
    /// </summary>
    public class WifiConnectedTable : WifiTable
    {
        public static readonly string unkAp = "UnknownBSSID";

        public SortedDictionary<string, SortedDictionary<double, int>> connectedDict = new SortedDictionary<string, SortedDictionary<double, int>>();
        public SortedDictionary<string, SortedDictionary<int, int>> lastRssDict = new SortedDictionary<string, SortedDictionary<int, int>>();

        public void StoreConnection(string apId, TimeSpan connected, int lastLevel)
        {
            if (!connectedDict.ContainsKey(apId))
            {
                connectedDict.Add(apId, new SortedDictionary<double, int>());
                lastRssDict.Add(apId, new SortedDictionary<int, int>());
            }
            AddCount(connectedDict[apId], Log2Floor(connected.TotalSeconds));
            AddCount(lastRssDict[apId], (int)Log2Floor(-(double)lastLevel));
        }
    }

    /// <summary>
    /// Per date and error string, how often the error was first reported while connected to each
    /// access point Id.
    /// </summary>
    public class WifiErrorTable : WifiTable
    {
        public SortedDictionary<DateTime, SortedDictionary<string, SortedDictionary<string, int>>> errorDict =
            new SortedDictionary<DateTime, SortedDictionary<string, SortedDictionary<string, int>>>();

        public void Store(DateTime sampleTime, string error, string apId)
        {
            if (!errorDict.ContainsKey(sampleTime.Date))
                errorDict.Add(sampleTime.Date, new SortedDictionary<string, SortedDictionary<string, int>>());
            AddCount(errorDict[sampleTime.Date], error, apId);
        }
    }

    /// <summary>
    /// Named by WifiApLocaleTable, which creates one and calls no member of it.
    /// </summary>
    public class ApScanName
    {
    }

    /// <summary>
    /// Named by WifiApLocaleTable, which creates one and calls no member of it.
    /// </summary>
    public class IntervalExtender
    {
    }
}
