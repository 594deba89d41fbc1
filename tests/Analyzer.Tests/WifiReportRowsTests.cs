using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Analyzer.Tests
{
    // The analyzer keeps static state: run in AnalyzerTests' collection, never beside it.
    [Collection("Test collection for Analyzer.Tests.AnalyzerTests")]
    public class WifiReportRowsTests : IDisposable
    {
        static readonly string[] Counters = { "\\Processor(_Total)\\% Processor Time", "\\PhysicalDisk(_Total)\\Disk Bytes/sec",
            "\\Network Interface(*)\\Bytes Total/sec", "\\WIFI\\wifi_state", "\\WIFI_AP\\Connected\\BSSID", "\\WIFI_AP\\Connected\\Level",
            "\\WIFI_AP\\Connected\\InterfaceNameStr", "\\WIFI_AP\\Connected\\Security", "\\WIFI_AP\\Connected\\AuthAlgo",
            "\\WIFI_AP\\Connected\\CypherAlgo", "\\WIFI\\wifi_errorstr", "\\WIFI_AP\\Scan\\BSSID", "\\WIFI_AP\\Scan\\Frequency", "\\WIFI_AP\\Scan\\Level" };
        static readonly string[] Strings = { "connected", "disconnected", "aa:00:00:00:00:01", "aa:00:00:00:00:02", "TestCard", "auth_failed", "assoc_failed" };

        readonly string dir = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;

        public WifiReportRowsTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void EveryErrorRowCarriesItsDateAndTheTransitAverageIsPerTransit()
        {
            // an hour, each sample at 30 s past the minute: connected to AP 1, disconnected from
            // minute 30 to 39 with two different errors, then connected to AP 2; a scan every 10 minutes
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 60; i++)
            {
                var e = new List<(ushort, uint, double)> { (1, 0, 5), (1, 1, 1000), (1, 2, 10), (5, 0, 1000000) };
                bool connected = i < 30 || i >= 40;
                e.AddRange(new (ushort, uint, double)[] { (8, 3, connected ? 0 : 1), (8, 6, 4) });
                if (connected)
                    e.AddRange(new (ushort, uint, double)[] { (8, 4, i < 30 ? 2 : 3), (9, 5, -55), (9, 7, 1), (9, 8, 7), (9, 9, 4) });
                if (i == 30 || i == 31)
                    e.Add((8, 10, i - 25));
                if (i % 10 == 0)
                    e.AddRange(new (ushort, uint, double)[] { (8, 11, 2), (9, 12, 2437), (9, 13, -55), (8, 11, 3), (9, 12, 2412), (9, 13, -71) });
                samples.Add(e.ToArray());
            }
            SampleFile.Write(dir + "s_test.dat", 5, new DateTime(2014, 6, 1, 8, 0, 30), Counters, Strings, samples);

            globalData.messages.Clear();
            var args = new[] { "/Directory=" + dir, "/StartTime=05/01/2014", "/EndTime=07/01/2014", "/LogFile=" + dir + "log.txt",
                "/configinfo/savetdtforupload=yes", "/configinfo/savev5tdtforupload=yes" };
            Assembly.Load("AnalyzerCmd").EntryPoint.Invoke(null, new object[] { args });
            string wifi = File.ReadAllText(Directory.GetFiles(dir + "UpldReports", "WIFI*").Single());

            Assert.Contains("\n06/01/2014,assoc_failed,  [UnknownBSSID,1]", wifi);
            Assert.Contains("\n06/01/2014,auth_failed,  [UnknownBSSID,1]", wifi);
            // two transits, each entered at second 30
            Assert.Contains("\n06/01/2014,2,30,  [connected->disconnected,1],  [disconnected->connected,1]", wifi);
        }
    }
}
