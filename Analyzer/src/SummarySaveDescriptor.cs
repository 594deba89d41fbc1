/*
 * Writes summary sections as comma-separated text. The base class holds the output writer, the
 * section tag, escaped date formats and a static brief flag shared by every subclass. Brief mode
 * drops column-name headings, blank separator lines and the bracket decoration around histogram
 * pairs. Each subclass sets sw and header in its constructor and writes one section:
 * WriteHeaderStream puts the tag line first, then WriteItems writes one row per entry. ApFileSave
 * and ApFileLocaleSave produce the [AccessPoints] and [Locales] layouts that ApFileRestore reads
 * back, AP section first.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Collections.Generic;

namespace Analyzer
{
    public class SummarySaveDescriptor
    {
        public StreamWriter sw;
        public string header;
        /// <summary>
        /// Slashes and colons are escaped so they print literally, not as the culture's date and
        /// time separators.
        /// </summary>
        public string dateFormat = @"MM\/dd\/yyyy";
        public string dateTimeFormat = @"MM\/dd\/yyyy HH\:mm\:ss";

        static public bool brief = false;
        /// <summary>
        /// Writes one line per date: the date, apId, total count, count-weighted mean key, and then
        /// each key/count pair. Example: key -60 with count 2 and key -70 with count 1 give 3
        /// samples and a mean of -190 / 3 = -63.33.
        /// </summary>
        public void WriteHistogram(string apId, SortedDictionary<DateTime, SortedDictionary<int, int>> histograms)
        {
            foreach (KeyValuePair<DateTime, SortedDictionary<int, int>> entry in histograms)
            {
                int samples = 0;
                double sum = 0.0;
                foreach (KeyValuePair<int, int> kvp in entry.Value)
                {
                    samples += kvp.Value;
                    sum += (double)kvp.Key * kvp.Value;
                }
                // The average column is NaN when an entry has no samples.
                sw.Write("{0},{1},{2},{3}", entry.Key.ToString(dateFormat), apId, samples, sum / samples);
                string headerFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach (KeyValuePair<int, int> kvp in entry.Value)
                {
                    sw.Write(headerFormat, kvp.Key, kvp.Value);
                }
                sw.WriteLine();
            }
        }
        /// <summary>
        /// Adds this histogram's counts into sumHist, which is changed in place and also returned;
        /// samples and sum cover only this histogram. Each key is weighted as key + 5, e.g. key 20
        /// with count 3 adds 75 to sum.
        /// </summary>
        public SortedDictionary<int, int> ReduceHistogramWithFloorKey(string apId,
            out int samples, out double sum, SortedDictionary<int, int> sumHist, SortedDictionary<int, int> histogram)
        {
            samples = 0;
            sum = 0.0;
            foreach (KeyValuePair<int, int> kvp in histogram)
            {
                samples += kvp.Value;
                if (!sumHist.ContainsKey(kvp.Key))
                    sumHist.Add(kvp.Key, 0);

                sum += (kvp.Key + 5) * kvp.Value;
                sumHist[kvp.Key] = sumHist[kvp.Key] + kvp.Value;
            }
            return sumHist;
        }
        public SortedDictionary<int, int> ReduceHistogramWithArtificialKey(string apId,
            out int samples, out double sum, SortedDictionary<int, int> sumHist, SortedDictionary<int, int> histogram)
        {
            samples = 0;
            sum = 0.0;
            foreach (KeyValuePair<int, int> kvp in histogram)
            {
                samples += kvp.Value;
                if (!sumHist.ContainsKey(kvp.Key))
                    sumHist.Add(kvp.Key, 0);

                // Each key is a channel, so sum weights every channel by its count.
                sum += (double)kvp.Key * kvp.Value;
                sumHist[kvp.Key] = sumHist[kvp.Key] + kvp.Value;
            }
            return sumHist;
        }
    }

    public class HeaderSave : SummarySaveDescriptor
    {
        public HeaderSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[HeaderV5]";
        }

        public string GetHeaderStr()
        {
            return header + (brief ? "" : "SerialNum,Model,Component,IntervalStart,IntervalEnd");
        }
        /// <summary>
        /// Writes the tag line and one data row; the interval bounds use dateTimeFormat, MM/dd/yyyy
        /// HH:mm:ss.
        /// </summary>
        public void WriteHeaderStream(Interval.dtConfigInfo DtConfig, Interval.dtSysInfo MySysInfo, string Component, 
            DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd)
        {
            sw.WriteLine(GetHeaderStr());
            sw.WriteLine("{0},{1},{2},{3},{4}",
                MySysInfo.SerialNum, MySysInfo.Model, Component,
                RequestedIntervalStart.ToString(dateTimeFormat), RequestedIntervalEnd.ToString(dateTimeFormat));
        }
    }

    public class ApFileSave : SummarySaveDescriptor
    {
        public ApFileSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[AccessPoints]";
        }

        public string GetHeaderStr()
        {
            return header + "AccessPoint,ApId,...";
        }
        public void WriteHeaderStream()
        {
            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// Writes one BSSID,id row per apHash entry. The blank line after them is skipped by
        /// ApFileRestore before it checks for the next header.
        /// </summary>
        public void WriteItems(ApHash apHash)
        {
            foreach (KeyValuePair<string, string> kvp in apHash.apHashDict)
            {
                sw.WriteLine("{0},{1}", kvp.Key, kvp.Value);
            }
            sw.WriteLine();
        }
    }

    public class ApFileLocaleSave : SummarySaveDescriptor
    {
        public ApFileLocaleSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[Locales]";
        }

        public string GetHeaderStr()
        {
            return header + "LocaleName,ApId,ApId,...";
        }
        /// <summary>
        /// ApFileRestore matches this line by its leading [Locales], which any non-empty
        /// stampHeader would come before.
        /// </summary>
        public void WriteHeaderStream(string stampHeader)
        {
            if (!brief)
                sw.WriteLine();

            sw.WriteLine(stampHeader + GetHeaderStr());
        }
        /// <summary>
        /// APs of one locale are linked in a ring through anotherApInLocale. The first pass marks
        /// every locale "touch". The second writes each locale from the first of its APs it meets,
        /// walking the ring back to that AP and marking the locale "filed" so the other APs skip
        /// it. Example: ring A to B to C and back to A, sharing locale L, writes "L,A,B,C" once.
        /// </summary>
        public void WriteItems(ApRegistry apRegistry)
        {
            foreach (KeyValuePair<string, ApData> kvp in apRegistry.apDict)
            {
                if (kvp.Value.locale != null)
                    kvp.Value.locale.visit = "touch";
            }
            foreach (KeyValuePair<string, ApData> kvp in apRegistry.apDict)
            {
                if (kvp.Value.locale == null || kvp.Value.locale.visit == "filed")
                    continue;

                sw.Write("{0},{1}", kvp.Value.locale.name, kvp.Value.apId);
                // Compares references, not values, to stop when the walk returns to the starting
                // AP; an AP whose ring link is itself writes just its own id.
                for (ApData currAp = kvp.Value.anotherApInLocale; (object)currAp != (object)kvp.Value; currAp = currAp.anotherApInLocale)
                {
                    sw.Write(",{0}", currAp.apId);
                    currAp.locale.visit = "filed";
                }
                sw.WriteLine();
            }
        }
    }

    public class WifiConnectedSave : SummarySaveDescriptor
    {
        public WifiConnectedSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiConnected]";
        }
        public string GetHeaderStr()
        {
            return header + (brief ? "" : "AccessPoint,'TimeConnected:',Samples,Average,Time Connected SPARSE HISTOGRAM[Time,Count]EXPONENTIAL, 'LastRSS:',Samples,Average,LastRSS SPARSE HISTOGRAM[Time,Count]EXPONENTIAL");
        }
        public void WriteHeaderStream()
        {
            if (!brief)
                sw.WriteLine();

            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// For each AP key, writes the time-connected histogram and then, on the same line, the
        /// LastRSS histogram stored under the same key, which lastRssDict must contain.
        /// </summary>
        public void WriteItems(WifiConnectedTable wifiConnectedTable)
        {
            foreach (KeyValuePair<string, SortedDictionary<double, int>> currkvp in wifiConnectedTable.connectedDict)
            {
                int samples = 0;
                double sum = 0.0;
                foreach (KeyValuePair<double, int> kvp in currkvp.Value)
                {
                    samples += kvp.Value;
                    // (k + 2k) / 2 weights each count by 1.5 times its key, the midpoint of the
                    // range from k to 2k; e.g. key 4 with count 2 adds 12.
                    sum += (kvp.Key + 2.0 * kvp.Key) / 2.0 * kvp.Value;
                }
                // The mean is NaN when a histogram has no samples.
                sw.Write("{0},{1},{2},{3}", currkvp.Key, "Time Connected:", samples, sum / samples);
                string headerFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach (KeyValuePair<double, int> kvp in currkvp.Value)
                {
                    sw.Write(headerFormat, kvp.Key, kvp.Value);
                }
                samples = 0;
                sum = 0.0;
                foreach (KeyValuePair<int, int> kvp in wifiConnectedTable.lastRssDict[currkvp.Key])
                {
                    samples += kvp.Value;
                    sum += (kvp.Key + 2.0 * kvp.Key) / 2.0 * kvp.Value;
                }
                sw.Write("{0},{1},{2}", "LastRSS:", samples, sum / samples);
                headerFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach (KeyValuePair<int, int> kvp in wifiConnectedTable.lastRssDict[currkvp.Key])
                {
                    sw.Write(headerFormat, kvp.Key, kvp.Value);
                }
                sw.WriteLine();
            }
        }
    }
}
