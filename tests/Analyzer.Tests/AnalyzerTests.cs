using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Analyzer.Tests
{
    // One class, so that the tests, which share the analyzer's static state, run one at a time.
    public class AnalyzerTests : IDisposable
    {
        static readonly DateTime Start = new DateTime(2014, 6, 1, 8, 0, 0);
        static readonly string[] Counters = { "\\Processor(_Total)\\% Processor Time", "\\PhysicalDisk(_Total)\\Disk Bytes/sec",
            "\\Network Interface(*)\\Bytes Total/sec", "\\WIFI\\wifi_state", "\\WIFI_AP\\Connected\\BSSID", "\\WIFI_AP\\Connected\\Level",
            "\\WIFI_AP\\Connected\\InterfaceNameStr", "\\WIFI_AP\\Connected\\Security", "\\WIFI_AP\\Connected\\AuthAlgo",
            "\\WIFI_AP\\Connected\\CypherAlgo", "\\WIFI\\wifi_errorstr", "\\WIFI_AP\\Scan\\BSSID", "\\WIFI_AP\\Scan\\Frequency", "\\WIFI_AP\\Scan\\Level" };
        static readonly string[] Strings = { "connected", "disconnected", "aa:00:00:00:00:01", "aa:00:00:00:00:02", "TestCard", "auth_failed", "assoc_failed" };

        // lower case: the program lower-cases every option value, paths included
        readonly string dir = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;

        public AnalyzerTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// An hour of samples, one a minute, the processor busy every other minute. With Wi-Fi:
        /// connected to AP 1 for 30 minutes, then disconnected with an error for 10, then connected
        /// to AP 2; every 10 minutes a scan sees AP 1 at -55 dBm on 2437 MHz and AP 2 at -71 dBm on 2412 MHz.
        /// </summary>
        void WriteSamples(int version, bool wifi)
        {
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 60; i++)
            {
                var e = new List<(ushort, uint, double)> { (1, 0, i % 2 == 0 ? 90 : 5), (1, 1, 1000), (1, 2, 10), (5, 0, 1000000) };
                bool connected = i < 30 || i >= 40;
                if (wifi)
                    e.AddRange(new (ushort, uint, double)[] { (8, 3, connected ? 0 : 1), (8, 6, 4) });
                if (wifi && connected)
                    e.AddRange(new (ushort, uint, double)[] { (8, 4, i < 30 ? 2 : 3), (9, 5, -55), (9, 7, 1), (9, 8, 7), (9, 9, 4) });
                if (wifi && i == 30)
                    e.Add((8, 10, 5));
                if (wifi && i % 10 == 0)
                    e.AddRange(new (ushort, uint, double)[] { (8, 11, 2), (9, 12, 2437), (9, 13, -55), (8, 11, 3), (9, 12, 2412), (9, 13, -71) });
                samples.Add(e.ToArray());
            }
            SampleFile.Write(dir + "s_test.dat", version, Start, Counters, Strings, samples);
        }

        /// <summary>
        /// Runs the program's entry point over the folder and returns its log.
        /// </summary>
        string RunAnalyzerCmd(params string[] options)
        {
            globalData.messages.Clear();
            var args = new[] { "/Directory=" + dir, "/StartTime=05/01/2014", "/EndTime=07/01/2014", "/LogFile=" + dir + "log.txt" };
            Assembly.Load("AnalyzerCmd").EntryPoint.Invoke(null, new object[] { args.Concat(options).ToArray() });
            return File.ReadAllText(dir + "log.txt");
        }

        // The decision-tree and user reports are written only for collectors below version 6.
        static void AtCollectorVersionFive(Action run)
        {
            globalData.Version = 5.0;
            try { run(); }
            finally { globalData.Version = 6.1; }
        }

        /// <summary>
        /// One sample of the processor, disk and network counters, as the first three of Counters.
        /// </summary>
        static (ushort, uint, double)[] Sample(double processor, double disk)
        {
            return new (ushort, uint, double)[] { (1, 0, processor), (1, 1, disk), (1, 2, 10), (5, 0, 1000000) };
        }

        /// <summary>
        /// Writes the samples of the first three counters (then lets the test change the file) and analyzes
        /// the folder from a day before Start.
        /// </summary>
        Interval Analyze(List<(ushort, uint, double)[]> samples, Interval.dtConfigInfo config, DateTime end, Action<string> change = null)
        {
            SampleFile.Write(dir + "s_test.dat", 4, Start, Counters.Take(3).ToArray(), new string[0], samples);
            change?.Invoke(dir + "s_test.dat");
            globalData.bOptinCheck = false; // a manual run, as AnalyzerCmd sets it
            return new Interval(dir.TrimEnd(Path.DirectorySeparatorChar), Start.AddDays(-1), end, config,
                new Interval.dtSysInfo("sn1", "stag", ""));
        }

        static Interval.dtConfigInfo SaveNothing()
        {
            return new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.No, Interval.dtConfigInfo.SaveForUploadFlag.No,
                Interval.dtConfigInfo.SaveAsPreviousFlag.No, "");
        }

        static Interval.dtConfigInfo SaveTreesForUpload()
        {
            return new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.Yes, Interval.dtConfigInfo.SaveForUploadFlag.Yes,
                Interval.dtConfigInfo.SaveAsPreviousFlag.No, "");
        }

        string Report(string pattern)
        {
            var files = Directory.GetFiles(dir + "UpldReports", pattern);
            Assert.Single(files);
            return File.ReadAllText(files[0]);
        }

        [Fact]
        public void AnalyzerCmdWritesProcessListScpAndWifiReports()
        {
            WriteSamples(5, wifi: true);
            File.WriteAllLines(dir + "sysinfo.txt", new[] { "/SerialNum=SN1", "/Model=TestModel", "/MaxClockSpeed=2400" });

            string log = RunAnalyzerCmd("/SysInfoFile=sysinfo.txt", "/configinfo/saveplistforupload=yes",
                "/configinfo/savetdtforupload=yes", "/configinfo/savev5tdtforupload=yes");

            Assert.Contains("Info: read 1 files, 60 samples, 4 cores", log);
            // name, version, user process, first start, time run, runs, kernel s, user s, IO read/write/other, page faults
            Assert.Contains("\ntest.exe,1.0.0.1,u ,06/01/2014 08:00:00,01:00:00,1,50,0,100,200,300,50,,\n", Report("*.plist"));
            string scp = Report("SCP*");
            Assert.Contains("sn1,testmodel,2400,06/01/2014 08:00:00,06/01/2014 09:00:00", scp);
            // busy when the processor is at 90 %: 30 of 60 samples, average load 47.5
            Assert.Contains("06/01/2014,_Total,cpBusy,60,47.5,30,0,0,0,0,0,0,0,0,30", scp);

            string wifi = Report("WIFI*");
            Assert.Contains("sn1,testmodel,TestCard,", wifi);
            Assert.Contains("06/01/2014,60,59.00,  [connected,2940.00],  [disconnected,600.00]", wifi);
            Assert.Contains("06/01/2014,2,0,  [connected->disconnected,1],  [disconnected->connected,1]", wifi);
            // AP 1 connected 30 minutes, AP 2 19 minutes: both in the 1024 s bucket, last level -55 dBm in 32
            Assert.Contains("0,Time Connected:,1,1536,  [1024,1]LastRSS:,1,48,  [32,1]", wifi);
            Assert.Contains("06/01/2014,auth_failed,  [UnknownBSSID,1]", wifi);
            Assert.Contains("06/01/2014,0,True,RSNA-PSK,CCMP", wifi);
            Assert.Contains("1,06/01/2014,06/01/2014,6,75.00,  [70,6]", wifi);
            Assert.Contains("0,06/01/2014,06/01/2014,6,6.00,  [6,6]", wifi);
            // both access points are seen in the same scans, so they share one locale
            Assert.Matches(@"Locale\d+,06/01/2014 08:00:00,06/01/2014 08:50:00,  \[4096,1\],1,0", wifi);
        }

        [Fact]
        public void CollectorVersionFiveAlsoWritesTheUserReport()
        {
            WriteSamples(4, wifi: false);
            AtCollectorVersionFive(() => RunAnalyzerCmd("/configinfo/saveurforupload=yes"));
            // without a decision tree (the program asks for none) every rule falls back to its default
            string ur = Report("UR*");
            Assert.Contains("<userreport xmlns=\"dt\">", ur);
            Assert.Contains("<icon iconid=\"Processor\" min=\"6\" max=\"10\" value=\"8\" isDefault=\"true\" />", ur);
            Assert.Contains("<value variable=\"AnalyzedSystem\" value=\"0\" />", ur);
        }

        [Fact]
        public void TheSystemTreeSplitsBusyFromIdleSamplesAndTheUserReportReadsIt()
        {
            WriteSamples(4, wifi: false);
            globalData.bOptinCheck = false; // a manual run, as AnalyzerCmd sets it
            var config = SaveTreesForUpload();
            AtCollectorVersionFive(() => new Interval(dir.TrimEnd(Path.DirectorySeparatorChar), Start.AddDays(-1), Start.AddDays(1),
                config, new Interval.dtSysInfo("sn1", "stag", "")));
            string tree = Report("DT*");
            Assert.Contains("<dtnode name=\"T\" attrib=\"dtCtrPercentProcTime\" relation=\"Left dtCtrPercentProcTime &lt; 85.75\" value=\"85.75\" lowerBound=\"5\" upperBound=\"90\" samples=\"60\">", tree);
            Assert.Matches("name=\"T.L\" attrib=\"dtLeafNode\"[^>]*samples=\"30\"", tree);
            Assert.Matches("name=\"T.R\" attrib=\"dtLeafNode\"[^>]*samples=\"30\"", tree);
            Assert.Contains("<value variable=\"AnalyzedSystem\" value=\"60\" />", Report("UR*"));
        }

        [Fact]
        public void TheAccessPointFileIsRestoredAndWrittenBackAndACorruptOneIsDropped()
        {
            var config = new Interval.dtConfigInfo { DirName = dir.TrimEnd(Path.DirectorySeparatorChar), ApFileName = "AP.td5" };
            File.WriteAllLines(dir + "AP.td5", new[] { "[AccessPoints]AccessPoint,ApId,...", "aa:01,0", "aa:02,1", "aa:03,2", "",
                "[Locales]LocaleName,ApId,ApId,...", "Home,0,1", "Office,2" });
            var hash = new ApHash();
            var registry = new ApRegistry(new Platformisms(), hash, "");
            var restore = new ApFileRestore(hash, registry);
            restore.ReadFile(config);

            Assert.True(restore.ValidTD5File);
            Assert.Equal("3", hash.GetApId("aa:04"));
            using (var writer = new StreamWriter(dir + "out.td5"))
            {
                new ApFileSave(writer).WriteItems(hash);
                new ApFileLocaleSave(writer).WriteItems(registry);
            }
            Assert.Equal(new[] { "aa:01,0", "aa:02,1", "aa:03,2", "aa:04,3", "", "Home,0,1", "Office,2" }, File.ReadAllLines(dir + "out.td5"));

            File.WriteAllLines(dir + "AP.td5", new[] { "not an AP file" });
            restore = new ApFileRestore(new ApHash(), registry);
            restore.ReadFile(config);
            Assert.False(restore.ValidTD5File);
            Assert.False(File.Exists(dir + "AP.td5"));
        }

        [Fact]
        public void AnEmptySampleFileIsSkippedAndNothingIsReported()
        {
            File.WriteAllBytes(dir + "s_empty.dat", new byte[0]);
            string log = RunAnalyzerCmd("/configinfo/saveplistforupload=yes", "/configinfo/savetdtforupload=yes");
            Assert.DoesNotContain("s_empty.dat", log);
            Assert.False(Directory.Exists(dir + "UpldReports"));
        }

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
            SampleFile.Write(dir + "s_test.dat", 5, Start.AddSeconds(30), Counters, Strings, samples);

            RunAnalyzerCmd("/configinfo/savetdtforupload=yes", "/configinfo/savev5tdtforupload=yes");
            string wifi = Report("WIFI*");

            Assert.Contains("\n06/01/2014,assoc_failed,  [UnknownBSSID,1]", wifi);
            Assert.Contains("\n06/01/2014,auth_failed,  [UnknownBSSID,1]", wifi);
            // two transits, each entered at second 30
            Assert.Contains("\n06/01/2014,2,30,  [connected->disconnected,1],  [disconnected->connected,1]", wifi);
        }

        [Fact]
        public void AFileOfMoreThan8200SamplesKeepsItsNewest8200()
        {
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 8300; i++)
                samples.Add(Sample(i % 2 == 0 ? 90 : 5, 1000));
            var config = SaveTreesForUpload();
            AtCollectorVersionFive(() => Analyze(samples, config, Start.AddDays(7)));

            Assert.Matches("<dtnode name=\"T\" [^>]*samples=\"8200\"", Report("DT*"));
        }

        [Fact]
        public void TheDiskPeakIsJudgedOverItsTrueNeighbours()
        {
            // ten samples, the disk busy only in the second and third: a run of two samples
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 10; i++)
                samples.Add(Sample(5, i == 1 || i == 2 ? 1000 : 0));

            var interval = Analyze(samples, SaveNothing(), Start.AddDays(1));

            Assert.Equal(1000, interval.DeliveredDiskBW(out int confidence));
            Assert.Equal(2, confidence);
        }

        [Fact]
        public void TheProcessTreeTakesThePageFaultRateNotTheCount()
        {
            // test.exe busy (20 s of kernel time a minute), 6000 page faults every other minute: 100 a second
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 10; i++)
                samples.Add(Sample(5, 1000).Concat(new (ushort, uint, double)[] { (5, 0, 200000000), (7, 0, i % 2 == 1 ? 6000 : 0) }).ToArray());
            var config = SaveTreesForUpload();
            AtCollectorVersionFive(() => Analyze(samples, config, Start.AddDays(1)));

            Assert.Contains("<histo attrib=\"dtCtrProcPFRate\" bottom=\"0.00e+000\" top=\"1.00e+002\" />", Report("DT*"));
        }

        [Fact]
        public void AtCollectorVersionFiveTheChannelRowAveragesTheChannelsOfAllAccessPoints()
        {
            WriteSamples(5, wifi: true);
            AtCollectorVersionFive(() => RunAnalyzerCmd("/configinfo/savetdtforupload=yes", "/configinfo/savev5tdtforupload=yes"));
            // six scans see AP 1 on channel 6 and AP 2 on channel 1
            Assert.Contains("\n06/01/2014,06/01/2014,12,3.50,  [1,6],  [6,6]", Report("WIFI*"));
        }

        [Fact]
        public void AFileEndingInACounterRecordIsStillRead()
        {
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 10; i++)
                samples.Add(Sample(5, 1000));
            globalData.messages.Clear();

            Analyze(samples, SaveNothing(), Start.AddDays(1), file =>
            {
                // one more counter record after the last sample, counted in the header's record total
                using (var w = new BinaryWriter(File.Open(file, FileMode.Open)))
                {
                    w.Seek(24, SeekOrigin.Begin);
                    w.Write((uint)(samples.Count * 5 + 1));
                    w.Seek(0, SeekOrigin.End);
                    w.Write((ushort)0); w.Write((ushort)1); w.Write(0u); w.Write(5.0);
                }
            });

            Assert.Contains(globalData.messages, m => m.StartsWith("Info: read 1 files, 10 samples"));
        }
    }
}
