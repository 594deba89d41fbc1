/*
 * Tests metrics logging to the daily store, the upload schedule and its reaction to server
 * replies, the older library's encrypted file, the wizard's opt-in check, the rescue program's XML
 * logs and the settings page. Each test runs on MachineTest's fresh folder, registry values and
 * configuration, and uploads land in the shared UploadServer. Most tests open a Host so their
 * plug-ins can resolve services such as IMetricsSaveUpload. The schedule receives times as
 * DateTime arguments, so tests move it days or months ahead without waiting.
 */
using System;
using System.IO;
using System.Linq;
using MetricsAPI;
using MetricsLogging;
using MetricsPL.ViewModel;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Metrics;
using Xunit;

namespace MetricsAndBattery.Tests
{
    public class MetricsTests : MachineTest
    {
        [Fact]
        public void TheAgentUploadsTheLoggedMetricsAndDeletesThemOnlyWhenTheServerTakesThem()
        {
            using (new Host(VCHostProcess.agent, "MetricsPhilatelist", "CommonPlugin"))
            {
                // UploadNow makes the first TimeToUpload true. A successful upload resets it to
                // empty, which the test checks at the end.
                VCCommonFunc.SetRegistryValue("UploadNow", "1");
                MetricsController.LogItem("Menu", "Settings", "Click");
                // The store writes one file per application, so these two calls produce the two
                // files counted after the failed upload.
                MetricsController.LogItem(ApplicationIDEnum.MITEVELONLINE_HEALTH, "6.0", "BATT", "Header", "Cycle", new[] { "120" });
                Assert.Contains("\tPELVOVAN Care\tEvent\tMenu\tSettings\tClick", Stored("PELVOVAN Care"));
                Assert.Contains("\tPELVOVAN Care D\tEvent\t6.0\tBATT\tHeader\tCycle\t120", Stored("PELVOVAN Care D"));
                // Today's files may still grow: only older ones go.
                foreach (string file in Directory.GetFiles(Reports))
                {
                    File.SetLastWriteTime(file, DateTime.Now.AddDays(-1));
                }

                IMetricsSaveUpload upload = AppCore.ApplicationService.GetInstanceOf<IMetricsSaveUpload>();
                DateTime now = DateTime.Now;
                // Reply 0 is a refusal: both files stay, and the check an hour later is false.
                Server.Reply = "0";
                Assert.True(upload.TimeToUpload(now));
                upload.UploadMetrics(now);
                Assert.Equal(2, Directory.GetFiles(Reports).Length);
                Assert.False(upload.TimeToUpload(now.AddHours(1)));

                Server.Reply = "1";
                int sent = Server.Files.Count;
                // A day and a minute later the server accepts, so both files are sent and removed.
                // The uploaded name is uppercase letters, the upload time as yyMMdd_HHmm, and the
                // metrics GUID with hyphens turned into underscores, ending in .zip.
                upload.UploadMetrics(now.AddDays(1).AddMinutes(1));
                Assert.Empty(Directory.GetFiles(Reports));
                Assert.Equal(2, Server.Files.Count - sent);
                var last = Server.Files.Skip(sent).Select(f => UploadServer.Unzip(f.Item2)).ToList();
                Assert.Contains(last, text => text.Contains("\tMenu\tSettings\tClick"));
                Assert.Matches("^[A-Z]+_" + now.AddDays(1).AddMinutes(1).ToString("yyMMdd_HHmm") + "_" + MetricsPhilatelistBL.MetricsBase.MetricsGUID.Replace("-", "_") + ".zip$", Server.Files.Last().Item1);
                Assert.Equal(string.Empty, VCCommonFunc.GetRegistryValue("UploadNow"));
                // Two days after now is only about a day after the successful upload, so no new
                // upload is due yet.
                Assert.False(upload.TimeToUpload(now.AddDays(2)));
            }
        }

        [Fact]
        public void UploadsWaitForTheOptInAndTheServerAndOldOrRefusedReportsAreDropped()
        {
            using (new Host(VCHostProcess.agent, "MetricsPhilatelist", "CommonPlugin"))
            {
                IMetricsSaveUpload upload = AppCore.ApplicationService.GetInstanceOf<IMetricsSaveUpload>();
                DateTime now = DateTime.Now;
                // The report files are written directly: SCP1 is three days old, SCP2 two days
                // old, and WIFI is from today.
                Directory.CreateDirectory(Reports);
                foreach (string name in new[] { "SCP1.tdt", "SCP2.tdt", "WIFI.tdt" })
                {
                    File.WriteAllText(Path.Combine(Reports, name), name);
                }
                File.SetLastWriteTime(Path.Combine(Reports, "SCP1.tdt"), now.AddDays(-3));
                File.SetLastWriteTime(Path.Combine(Reports, "SCP2.tdt"), now.AddDays(-2));

                // The first check only starts the 30 days to the first upload.
                Assert.False(upload.TimeToUpload(now));
                // Day 31 is past the 30-day wait, and turning the opt-in off makes the same moment
                // false.
                Assert.True(upload.TimeToUpload(now.AddDays(31)));
                SetOptIn(0);
                Assert.False(upload.TimeToUpload(now.AddDays(31)));
                SetOptIn(1);

                // "false": not now, and only the newest old report is kept.
                SetServerStatus("false");
                // Of the two older SCP files only SCP2, the newer one, remains, and no SCP file
                // reaches the server. WIFI, written today, is left alone.
                upload.UploadMetrics(now.AddDays(31));
                Assert.Equal(new[] { "SCP2.tdt", "WIFI.tdt" }, Directory.GetFiles(Reports).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Empty(Server.Files.Where(f => f.Item1.Contains("SCP")));

                // "disable": the region sends nothing; its reports go, and the server isn't asked again for 30 days.
                SetServerStatus("disable");
                // Day 33 plus 30 days is day 63. So even with the status back to enable, day 62 is
                // still false and day 64 is true.
                upload.UploadMetrics(now.AddDays(33));
                Assert.Empty(Directory.GetFiles(Reports));
                SetServerStatus("enable");
                Assert.False(upload.TimeToUpload(now.AddDays(62)));
                Assert.True(upload.TimeToUpload(now.AddDays(64)));

                // Six months without an upload: the reports are dropped and nothing is sent any more.
                File.WriteAllText(Path.Combine(Reports, "SCP3.tdt"), "SCP3");
                // Seven months without an upload exceeds six months, so SCP3 is deleted and the
                // check returns false.
                Assert.False(upload.TimeToUpload(now.AddMonths(7)));
                Assert.Empty(Directory.GetFiles(Reports));
            }
        }

        private static void SetServerStatus(string status)
        {
            // Replaces the whole Configuration.xml, so it holds only the upload URL and the status
            // until the next test's constructor rewrites it.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"),
                "<Configuration><Metrics><UploadUrl value=\"" + Server.Url + "\"/><ServerStatus value=\"" + status + "\"/></Metrics></Configuration>");
        }

        [Fact]
        public void TheOlderLibraryKeepsItsEncryptedFileUnlessMetricsAreOffAndDeletesItWhenTheServerTakesIt()
        {
            var metrics = new global::Metrics.Metrics();
            global::Metrics.Metrics.OSName = "Windows";
            global::Metrics.Metrics.ModelName = "VPC-1";
            metrics.Initialize("PELVOVAN Care", "6.0.2.11", "US", "en-US");

            // With DisableMetrics set, UpdateMetrics writes no file. The value is removed before
            // logging again.
            VCCommonFunc.SetRegistryValue("DisableMetrics", "1");
            metrics.LogItem("Menu", "Settings", "Click");
            metrics.UpdateMetrics();
            Assert.False(File.Exists(VCPathManager.MetricsFilePath));
            VCCommonFunc.DeleteRegistryValue("DisableMetrics");

            metrics.LogItem("Menu", "Settings", "Click");
            metrics.UpdateMetrics();
            string file = File.ReadAllText(VCPathManager.MetricsFilePath);
            // The saved file is not plain text: the logged word does not appear in it.
            Assert.DoesNotContain("Settings", file);

            Server.Reply = "0";
            int sent = Server.Files.Count;
            // A refused upload still sends the file once but keeps it on disk, while an accepted
            // one deletes it. The upload name starts with the first TryUpload argument and an
            // underscore, and its unzipped content equals the file as read before.
            Assert.False(metrics.TryUpload("VM", "VPC-1", "1234567"));
            Assert.Equal(sent + 1, Server.Files.Count);
            Assert.True(File.Exists(VCPathManager.MetricsFilePath));
            Server.Reply = "1";
            Assert.True(metrics.TryUpload("VM", "VPC-1", "1234567"));
            Assert.False(File.Exists(VCPathManager.MetricsFilePath));
            Assert.StartsWith("VM_", Server.Files.Last().Item1);
            Assert.Equal(file, UploadServer.Unzip(Server.Files.Last().Item2));
        }

        [Fact]
        public void TheWizardsMetricsGoToTheStoreOnlyAfterTheUserOptedIn()
        {
            // Init runs while opted out, and the later opt-in is not noticed until Init runs
            // again, so the store stays empty.
            SetOptIn(0);
            VECMetricsLogging.Init();
            VECMetricsLogging.PhilatelistCall(1, "Start");
            SetOptIn(1);
            VECMetricsLogging.PhilatelistCall(1, "Start");
            Assert.Equal(string.Empty, Stored("PELVOVAN Easy Connect"));

            VECMetricsLogging.Init();
            VECMetricsLogging.PhilatelistCall(1, "Start");
            // After the second Init, the two expected lines come from the start call and the (3,
            // true) call. The (13, 5) call adds no line.
            VECMetricsLogging.PhilatelistCall(3, true);
            VECMetricsLogging.PhilatelistCall(13, 5);
            VECMetricsLogging.FinalPhilatelist();
            // Drops each line's text before the first tab, along with any trailing carriage
            // return.
            string[] lines = Stored("PELVOVAN Easy Connect").Trim().Split('\n').Select(l => l.Substring(l.IndexOf('\t') + 1).TrimEnd('\r')).ToArray();
            Assert.Equal(new[] { "PELVOVAN Easy Connect\tEvent\tGeneral\tStartup\tStart", "PELVOVAN Easy Connect\tSetting\tGeneral\tWWAN\tTrue" }, lines);
        }

        [Fact]
        public void TheRescueProgramsLogsAreLoggedUnderItsNameAndDeleted()
        {
            string logs = Path.Combine(ProgramData, "Sony Corporation", "PELVOVAN Care Rescue", "log");
            Directory.CreateDirectory(Path.Combine(logs, "vilog"));
            Directory.CreateDirectory(Path.Combine(logs, "vilog2"));
            // a.xml carries a version and two events, while b.xml is cut off mid-document.
            File.WriteAllText(Path.Combine(logs, "vilog", "a.xml"),
                "<log><version>2.1</version><event><e name=\"vcr_help_click_t0100\"/><e id=\"1\" name=\"rescue_bd-once\"/></event></log>");
            File.WriteAllText(Path.Combine(logs, "vilog2", "b.xml"), "<log><event><e name=\"rescue_bd-once\"/>");

            // Nothing runs inside the block: starting and shutting down the host is enough for the
            // plug-in to process the logs.
            using (new Host(VCHostProcess.VCGUIConsole, "VCRescueMetrics", "MetricsPhilatelist"))
            {
            }
            string[] lines = Stored("PELVOVAN Care Rescue").Trim().Split('\n').Select(l => l.Substring(l.IndexOf('\t') + 1).TrimEnd('\r')).ToArray();
            // Only the version and the help click produce lines, and "rescue_bd-once" gives none
            // in either file. Both log folders are removed, including the one with the incomplete
            // XML.
            Assert.Equal(new[] { "PELVOVAN Care Rescue\tEvent\tVersion\t2.1", "PELVOVAN Care Rescue\tEvent\tHelp\tt0100\tClick" }, lines);
            Assert.False(Directory.Exists(Path.Combine(logs, "vilog")));
            Assert.False(Directory.Exists(Path.Combine(logs, "vilog2")));
        }

        [Fact]
        public void TheMetricsPageSavesTheSettingWhereTheTrayKeepsItAndRestoresTheLanguagesDefault()
        {
            // The language's default file sits under the localization path, and the page's first
            // value and restored value both come from it.
            string defaults = Path.Combine(new MiteVelToolkit.Localization.LocalizationSupport().GetLangPath(), @"Config\MetricsSetting.config");
            Directory.CreateDirectory(Path.GetDirectoryName(defaults));
            File.WriteAllText(defaults, "<Configuration><MetricsSetting><EnableMetricsCollect value=\"True\"/></MetricsSetting></Configuration>");
            try
            {
                using (new Host(VCHostProcess.VCApp, "MetricsPhilatelist"))
                {
                    var page = new MetricsConfigViewModel(AppCore.ApplicationService.GetInstanceOf<IMetricsConfigSettingManager>());
                    Assert.True(page.ConfigSettings.EnableMetricsCollect);

                    page.ConfigSettings.EnableMetricsCollect = false;
                    page.ConfigSettingManager.SaveConfigSetting(page.ConfigSettings);
                    // Saving writes the user's value to the Config folder under program data.
                    // Cancel then reloads that saved False, while Restore returns the language
                    // default True.
                    Assert.Contains("<EnableMetricsCollect value=\"False\" />", File.ReadAllText(VCPathManager.VCProgramDataPath + @"Config\MetricsSetting.config"));
                    page.ConfigSettings = page.ConfigSettingManager.Cancel();
                    Assert.False(page.ConfigSettings.EnableMetricsCollect);
                    Assert.True(page.ConfigSettingManager.RestoreConfigSetting().EnableMetricsCollect);
                }
            }
            finally
            {
                // Deleted in finally because it lives outside the per-test ProgramData folder and
                // would otherwise remain for later tests.
                File.Delete(defaults);
            }
        }
    }
}
