using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Analyzer.Tests
{
    // The analyzer keeps static state: run in AnalyzerTests' collection, never beside it.
    [Collection("Test collection for Analyzer.Tests.AnalyzerTests")]
    public class DeliveredBandwidthTests : IDisposable
    {
        static readonly DateTime Start = new DateTime(2014, 6, 1, 8, 0, 0);
        static readonly string[] Counters = { "\\Processor(_Total)\\% Processor Time", "\\PhysicalDisk(_Total)\\Disk Bytes/sec",
            "\\Network Interface(*)\\Bytes Total/sec" };

        readonly string dir = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;

        public DeliveredBandwidthTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void TheDiskPeakIsJudgedOverItsTrueNeighbours()
        {
            // ten samples, the disk busy only in the second and third: a run of two samples
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 10; i++)
                samples.Add(new (ushort, uint, double)[] { (1, 0, 5), (1, 1, i == 1 || i == 2 ? 1000 : 0), (1, 2, 10), (5, 0, 1000000) });
            SampleFile.Write(dir + "s_test.dat", 4, Start, Counters, new string[0], samples);
            globalData.bOptinCheck = false; // a manual run, as AnalyzerCmd sets it

            var interval = new Interval(dir.TrimEnd(Path.DirectorySeparatorChar), Start.AddDays(-1), Start.AddDays(1),
                new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.No, Interval.dtConfigInfo.SaveForUploadFlag.No,
                    Interval.dtConfigInfo.SaveAsPreviousFlag.No, ""), new Interval.dtSysInfo("sn1", "stag", ""));

            Assert.Equal(1000, interval.DeliveredDiskBW(out int confidence));
            Assert.Equal(2, confidence);
        }
    }
}
