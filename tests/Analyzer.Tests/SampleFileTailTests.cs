using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Analyzer.Tests
{
    // The analyzer keeps static state: run in AnalyzerTests' collection, never beside it.
    [Collection("Test collection for Analyzer.Tests.AnalyzerTests")]
    public class SampleFileTailTests : IDisposable
    {
        static readonly DateTime Start = new DateTime(2014, 6, 1, 8, 0, 0);
        static readonly string[] Counters = { "\\Processor(_Total)\\% Processor Time", "\\PhysicalDisk(_Total)\\Disk Bytes/sec",
            "\\Network Interface(*)\\Bytes Total/sec" };

        readonly string dir = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;

        public SampleFileTailTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void AFileEndingInACounterRecordIsStillRead()
        {
            var samples = new List<(ushort, uint, double)[]>();
            for (int i = 0; i < 10; i++)
                samples.Add(new (ushort, uint, double)[] { (1, 0, 5), (1, 1, 1000), (1, 2, 10), (5, 0, 1000000) });
            SampleFile.Write(dir + "s_test.dat", 4, Start, Counters, new string[0], samples);
            // one more counter record after the last sample, counted in the header's record total
            using (var w = new BinaryWriter(File.Open(dir + "s_test.dat", FileMode.Open)))
            {
                w.Seek(24, SeekOrigin.Begin);
                w.Write((uint)(samples.Count * 5 + 1));
                w.Seek(0, SeekOrigin.End);
                w.Write((ushort)0); w.Write((ushort)1); w.Write(0u); w.Write(5.0);
            }
            globalData.messages.Clear();
            globalData.bOptinCheck = false; // a manual run, as AnalyzerCmd sets it

            new Interval(dir.TrimEnd(Path.DirectorySeparatorChar), Start.AddDays(-1), Start.AddDays(1),
                new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.No, Interval.dtConfigInfo.SaveForUploadFlag.No,
                    Interval.dtConfigInfo.SaveAsPreviousFlag.No, ""), new Interval.dtSysInfo("sn1", "stag", ""));

            Assert.Contains(globalData.messages, m => m.StartsWith("Info: read 1 files, 10 samples"));
        }
    }
}
