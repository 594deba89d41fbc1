/*
 * Checks that an empty FGND report file does not make CollectInfoFromTdt fail. ProgramData is
 * first pointed at a new temp folder, which the collector's report folder path is built from.
 */
using System;
using System.IO;
using IntelMonitorBL;
using MiteVel.Utilities.VCUtilities;
using Xunit;

namespace AdvancedTools.Tests
{
    public class IntelReportFileTests
    {
        [Fact]
        public void AnEmptyReportFileDoesNotStopTheCollection()
        {
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            string reports = Path.Combine(VCPathManager.IntelDataFolderPath, "UpldReports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, "FGND_1.tdt"), string.Empty);

            Assert.True(new CollectIntelFilesDataByVI().CollectInfoFromTdt("FGND"));
        }
    }
}
