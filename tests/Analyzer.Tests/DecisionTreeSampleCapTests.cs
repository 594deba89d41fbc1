using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Analyzer.Tests
{
    // The analyzer keeps static state: run in AnalyzerTests' collection, never beside it.
    [Collection("Test collection for Analyzer.Tests.AnalyzerTests")]
    public class DecisionTreeSampleCapTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid());

        public DecisionTreeSampleCapTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void AFileOfMoreThan8200SamplesKeepsItsNewest8200()
        {
            var start = new DateTime(2014, 6, 1, 8, 0, 0);
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 8300; i++)
                samples.Add(new (ushort, uint, double)[] { (1, 0, i % 2 == 0 ? 90 : 5), (1, 1, 1000), (1, 2, 10), (5, 0, 1000000) });
            SampleFile.Write(Path.Combine(dir, "s_test.dat"), 4, start,
                new[] { "\\Processor(_Total)\\% Processor Time", "\\PhysicalDisk(_Total)\\Disk Bytes/sec", "\\Network Interface(*)\\Bytes Total/sec" },
                new string[0], samples);

            globalData.bOptinCheck = false;
            globalData.Version = 5.0; // the tree report is written only for collectors below version 6
            try
            {
                var config = new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.Yes, Interval.dtConfigInfo.SaveForUploadFlag.Yes,
                    Interval.dtConfigInfo.SaveAsPreviousFlag.No, "");
                new Interval(dir, start.AddDays(-1), start.AddDays(7), config, new Interval.dtSysInfo("sn1", "stag", ""));
            }
            finally { globalData.Version = 6.1; }

            string tree = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "UpldReports"), "DT*")[0]);
            Assert.Matches("<dtnode name=\"T\" [^>]*samples=\"8200\"", tree);
        }
    }
}
