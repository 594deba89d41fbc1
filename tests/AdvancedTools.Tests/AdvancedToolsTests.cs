/*
 * Integration tests that start a plug-in host with the advanced tools and common plug-ins and
 * check their behaviour against a temporary ProgramData folder, the machine registry and a
 * dedicated UI thread. The areas covered are settings saves and their change events, which
 * hardware tests are offered, drive-test runs, recovery detection, the backup and firewall checks,
 * and turning collected report files into metric entries. MetricsRecorder and Toasts are exported
 * into the host's catalog so the module's imports resolve, and MetricsRecorder keeps each logged
 * metric as a pipe-joined string for the tests to compare. Parallel test runs are disabled because
 * the tests share statics, environment variables, registry keys and one host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using AdvancedToolsAPI;
using AdvancedToolsBL;
using AdvancedToolsBL.WcfAgent;
using IntelMonitorBL;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using SeagateToolsDriver;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;
using SecurityCenter = WindowsSecurityCenter.WindowsSecurityCenter;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvancedTools.Tests
{
    /// <summary>What the tests read of the metrics the parts log.</summary>
    [Export(typeof(IMetricsLog))]
    public class MetricsRecorder : IMetricsLog
    {
        /// <summary>
        /// Static, so it is shared by every instance the container creates; tests clear it right
        /// before the run they check, so it holds only what was logged since.
        /// </summary>
        public static readonly List<string> Entries = new List<string>();

        public void LogItem(IMetricEntry entry)
        {
            // For example, Function "SCP", Action "Header", Result "Serial" and one key "SN1" give
            // "...|SCP|Header|Serial|SN1"; an entry with no keys ends in a bare "|".
            Entries.Add(string.Join("|", entry.ApplicationID, entry.Function, entry.Action, entry.Result, string.Join(";", entry.ExtensionKeys)));
        }

        /// <summary>
        /// VCR entries and metrics-file updates are dropped, so the tests see only what LogItem
        /// records.
        /// </summary>
        public void LogVCR(IMetricEntry entry)
        {
        }

        public void UpdateMetricsFile()
        {
        }
    }

    /// <summary>The notification contract, which the module imports; the notification plug-in is not loaded here.</summary>
    [Export(typeof(INotification))]
    public class Toasts : INotification
    {
        /// <summary>
        /// Every notification and tray call is discarded, so the module can notify without a
        /// notification plug-in.
        /// </summary>
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description)
        {
        }

        public void SetSystemTrayIconAsync(MiteVelToolkit.SystemStateIcon iconState)
        {
        }

        public void SetSystemTrayTooltipAsync(string tooltip)
        {
        }

        public void SetSytemTrayIconAnimationAsync(MiteVelToolkit.SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior)
        {
        }

        public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration)
        {
        }
    }

    /// <summary>
    /// xUnit creates one instance per test, so the constructor and Dispose run around each test
    /// while the static host, folder and UI thread persist.
    /// </summary>
    public class AdvancedToolsTests : IDisposable
    {
        // One machine and one host for the whole class: the modules a host starts stay subscribed to
        // the process's message bus, so a second host would have two modules answer each command.
        private static readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Rewritten before each test and deleted after it, so the user's copy is seeded with both
        /// flags off.
        /// </summary>
        private readonly string _langConfig = Path.Combine(new LocalizationSupport().GetLangPath(), "Config", "HDDSetting.config");
        /// <summary>
        /// Created by the static initializer on first use of the class; it is a background thread,
        /// so it does not keep the process alive.
        /// </summary>
        private static readonly Dispatcher Ui = StartUiThread();

        /// <summary>The shell's plug-in host with the advanced tools and the common plug-in, and a UI thread.</summary>
        private class Host : VCAppHarness
        {
            /// <summary>
            /// Tests run one at a time under the assembly attribute, so this null check needs no
            /// lock.
            /// </summary>
            private static Host _shared;

            /// <summary>Starts the class's host the first time a test needs it.</summary>
            public static void Start()
            {
                if (_shared == null)
                {
                    _shared = new Host();
                }
            }

            private Host()
            {
                var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "AdvancedTools.log" };
                startInfo.Plugins.Add(new SimplePluginDefinition("AdvancedTools", Aspect.BL));
                startInfo.Plugins.Add(new SimplePluginDefinition("CommonPlugin", Aspect.BL));
                // Run starts the host inside the constructor, so _shared is set only after the
                // plug-ins have been started.
                Run(startInfo);
            }

            protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
            {
                // Adds the assembly holding AuditMode and the two test exports, so the module's
                // IMetricsLog and INotification imports resolve to MetricsRecorder and Toasts.
                catalog.Catalogs.Add(new AssemblyCatalog(typeof(AuditMode).Assembly));
                catalog.Catalogs.Add(new TypeCatalog(typeof(Toasts), typeof(MetricsRecorder)));
            }
        }

        /// <summary>The shell's UI thread, where the plug-ins' events reach the pages.</summary>
        private static Dispatcher StartUiThread()
        {
            // Dispatcher.Run creates the new thread's dispatcher and pumps it. The loop below
            // polls because FromThread returns null until the thread has actually started.
            var thread = new Thread(Dispatcher.Run) { IsBackground = true };
            thread.Start();
            Dispatcher ui;
            while ((ui = Dispatcher.FromThread(thread)) == null) Thread.Sleep(10);
            return ui;
        }

        public AdvancedToolsTests()
        {
            // Redirects ProgramData to the class's temp folder, so parts that derive their data
            // paths from it work inside that folder.
            Environment.SetEnvironmentVariable("ProgramData", _data);
            Directory.CreateDirectory(_data);
            Directory.CreateDirectory(Path.GetDirectoryName(_langConfig));
            File.WriteAllText(_langConfig, "<HDDSetting><EnableAdvance value=\"false\"/><UsePayAsYouGo value=\"false\"/></HDDSetting>");
            // Events raised by the plug-ins are dispatched to the UI thread created above; Dispose
            // clears the dispatcher again.
            AppCore.UIDispatcher = Ui;
        }

        public void Dispose()
        {
            AppCore.UIDispatcher = null;
            File.Delete(_langConfig);
        }

        /// <summary>
        /// Writing under HKLM requires administrator rights; tests set the value to 1 and reset it
        /// to 0 in a finally block.
        /// </summary>
        private static void SetAudit(int value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\Setup"))
            {
                key.SetValue("AuditInProgress", value, RegistryValueKind.DWord);
            }
        }

        /// <summary>The user's settings start again from the language folder's.</summary>
        private static void ResetUserSettings()
        {
            // File.Delete does not throw when the file is missing, so the next GetConfigSetting
            // seeds a fresh copy either way.
            File.Delete(VCPathManager.VCProgramDataPath + "Config/HDDSetting.config");
        }

        /// <summary>A value of the user's settings file, once the file can be read.</summary>
        private static string UserSetting(string name)
        {
            // Retries on XmlException 50 times, 50 ms apart (about 2.5 s), for example while the
            // file is only partly written. On the 51st failure the filter is false and the
            // exception propagates; a missing element throws NullReferenceException.
            for (int i = 0; ; i++)
            {
                try
                {
                    return (string)XDocument.Parse(File.ReadAllText(VCPathManager.VCProgramDataPath + "Config/HDDSetting.config")).Root.Element(name).Attribute("value");
                }
                catch (System.Xml.XmlException) when (i < 50)
                {
                    Thread.Sleep(50);
                }
            }
        }

        [Fact]
        public void TheDriveTestSettingsAreSavedOnlyWhenChangedAndTheModuleTurnsOnPayAsYouGo()
        {
            Host.Start();
            ResetUserSettings();
            var manager = AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>();
            // Counts OnConfigChanged events so the test can check that only real changes raise
            // them.
            int changes = 0;
            manager.OnConfigChanged += () => changes++;

            // The first read seeds the user's copy from the language folder's.
            HDDConfigSettings settings = manager.GetConfigSetting();
            Assert.False(settings.ShowAdvancedDiagnostics || settings.ConnectPayAsYouGo);
            // Saving settings identical to the stored ones raises no event; the change on the next
            // lines raises exactly one.
            manager.SaveConfigSetting(settings);
            Assert.Equal(0, changes);
            settings.ShowAdvancedDiagnostics = true;
            manager.SaveConfigSetting(settings);
            Assert.Equal(1, changes);
            Assert.Equal("True", UserSetting("EnableAdvance"));

            // The "changeadvancesetting" parameter makes the module turn on pay-as-you-go. The
            // loop then waits up to 5 s (100 × 50 ms) for that write to appear in the file.
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "changeadvancesetting" } });
            for (int i = 0; i < 100 && UserSetting("UsePayAsYouGo") != "True"; i++) Thread.Sleep(50);
            Assert.Equal("True", UserSetting("UsePayAsYouGo"));
            CrossModuleCallbackData[] answers = null;
            // The assertions right after Ask rely on the callback having run by the time Ask
            // returns; otherwise answers stays null.
            CrossModuleCommunication<QueryConfigSettingXME>.Ask(new QueryConfigSettingXME { EventTarget = "AdvancedTools" }, a => answers = a);
            Assert.NotEmpty(answers);
            Assert.All(answers, a => Assert.Equal(true, a.PluginReply));
            // Even with EnableAdvance saved as True, RestoreConfigSetting yields settings with the
            // advanced diagnostics off.
            Assert.False(manager.RestoreConfigSetting().ShowAdvancedDiagnostics);

            // In audit mode a change stays in memory and the file keeps its values.
            SetAudit(1);
            try
            {
                // A new manager is built while the audit flag is set, rather than reusing the
                // host's instance.
                var auditManager = new HDDConfigSettingMgr();
                auditManager.SaveConfigSetting(new HDDConfigSettings { ShowAdvancedDiagnostics = true });
                Assert.True(auditManager.GetConfigSetting().ShowAdvancedDiagnostics);
                Assert.False(auditManager.GetConfigSetting().ConnectPayAsYouGo);
                // The file still holds UsePayAsYouGo True from the earlier command, even though
                // the in-memory settings report ConnectPayAsYouGo false.
                Assert.Equal("True", UserSetting("UsePayAsYouGo"));
            }
            finally
            {
                // Resetting the flag in finally keeps later tests out of audit mode even when an
                // assertion fails.
                SetAudit(0);
            }
        }

        [Fact]
        public void TheHardwareTestsOfferedFollowTheAdvancedSetting()
        {
            Host.Start();
            ResetUserSettings();
            var diagnostics = AppCore.ApplicationService.GetInstanceOf<IHardwareDiagnostic>();
            string fanTool = Path.Combine(_data, "cfd.exe");
            File.WriteAllText(fanTool, string.Empty);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN System Diagnostic\CPU Fan Diagnostic"))
            {
                // The fan test's InstallPath points at an existing file in the temp folder.
                key.SetValue("InstallPath", fanTool);
            }

            // The memory test is always there; the installed CPU fan test only with the advanced diagnostics.
            List<HWDiagName> tests = diagnostics.GetHardwareDiagnosticTools();
            Assert.Contains(HWDiagName.MEMORY, tests);
            Assert.DoesNotContain(HWDiagName.CPUFD, tests);
            // Saving through the host's manager changes the list returned by the next call, with
            // no restart in between.
            AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>().SaveConfigSetting(new HDDConfigSettings { ShowAdvancedDiagnostics = true });
            Assert.Contains(HWDiagName.CPUFD, diagnostics.GetHardwareDiagnosticTools());
        }

        /// <summary>
        /// Runs the drive-test library on each drive list as the admin service's drive-test service
        /// does: it pumps messages until the library ends the loop. (Mono ends only the message loops
        /// of the thread that ran the process's first one, so the runs share a thread.)
        /// </summary>
        private static List<Tuple<FinishStatus, string>> RunDriveTests(List<double> progress, params Tuple<string, bool, bool>[] runs)
        {
            // Filled on the worker thread and read only after Join, which makes the additions
            // visible to this thread.
            var results = new List<Tuple<FinishStatus, string>>();
            var thread = new Thread(() =>
            {
                foreach (var run in runs)
                {
                    // The drive list for the run; a ";" separates drives and null means none.
                    Environment.SetEnvironmentVariable(SeageteTool.DevicesSetting, run.Item1);
                    var tool = new SeageteTool();
                    tool.SetPresentation += (status, number) => results.Add(Tuple.Create(status, number));
                    tool.SetProgressbar += percent => progress.Add(percent);
                    // Item2 chooses the short or long test set and is also passed to
                    // InitializeSeagateTest; Item3 cancels before the run starts.
                    tool.seaCurrentTests = run.Item2 ? tool.shortTests : tool.longTests;
                    if (run.Item3)
                    {
                        tool.CancelClick();
                    }
                    tool.InitializeSeagateTest(run.Item2);
                    // Blocks until the library ends the message loop; only then does the next run
                    // begin.
                    Application.Run();
                }
            });
            // STA is set before Start because the apartment state cannot be changed once the
            // thread is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Fails the test if the runs together take over 30 s, for example when a run never
            // ends its loop.
            Assert.True(thread.Join(30000));
            // Cleared so later tests do not inherit the last run's drive list.
            Environment.SetEnvironmentVariable(SeageteTool.DevicesSetting, null);
            return results;
        }

        [Fact]
        public void ADriveTestEndsWithEachResultThePageHandles()
        {
            string disk = Path.Combine(_data, "disk0.img");
            // A 3 MiB zero-filled image used as the drive.
            File.WriteAllBytes(disk, new byte[3 * 1024 * 1024]);
            var progress = new List<double>();

            // In order: short, long, a cancelled short run, a list whose second drive does not
            // exist, and no drives at all. These map one-to-one to the five statuses expected
            // below.
            List<Tuple<FinishStatus, string>> results = RunDriveTests(progress, Tuple.Create(disk, true, false), Tuple.Create(disk, false, false),
                Tuple.Create(disk, true, true), Tuple.Create(disk + ";" + disk + ".missing", true, false), Tuple.Create((string)null, true, false));

            Assert.Equal(new[] { FinishStatus.Successful, FinishStatus.Successful, FinishStatus.AbortedByUser, FinishStatus.InitialFailed, FinishStatus.NoDeviceToScan },
                results.Select(r => r.Item1).ToArray());
            // The first two runs report "1" and "2"; HDDReport00002.xml, loaded below, holds two
            // passing tests for its drive.
            Assert.Equal(new[] { "1", "2" }, results.Take(2).Select(r => r.Item2).ToArray());
            // At least one progress report reaches 100 %.
            Assert.Equal(100, progress.Max());
            XElement report = XDocument.Load(VCPathManager.HddDiagnosticsReportFolderPath + "HDDReport00002.xml").Root;
            Assert.Equal(new[] { "Pass", "Pass" }, report.Element("Drive").Elements("Test").Select(t => (string)t.Attribute("Result")));
        }

        [Fact]
        public void TheRecoveryToolsAreSeenRunningByTheirFlagAndTheAgentBootsTheRecoveryPartition()
        {
            VCRRunningType running;
            // Nothing is on record yet, so no recovery tool counts as running.
            Assert.False(LaunchCommonFunctions.Instance.IsVCRecoveryRunning(out running));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Care Recovery"))
            {
                // UninstallFlg "1" makes the check report a running uninstall.
                key.SetValue("UninstallFlg", "1");
            }
            try
            {
                Assert.True(LaunchCommonFunctions.Instance.IsVCRecoveryRunning(out running));
                Assert.Equal(VCRRunningType.uninstall, running);
            }
            finally
            {
                // Deleted in finally so the next test starts without the flag.
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Care Recovery");
            }

            File.WriteAllText(Path.Combine(_data, "Recovery.xml"), "<Recovery/>");
            // RebootToPE reads the folder named by this variable, which now holds Recovery.xml,
            // and writes the boot flag file there.
            Environment.SetEnvironmentVariable(PELVOVANRecoveryMedia.Utility.SOURCE_VARIABLE, _data);
            try
            {
                new AgentTools().RebootToPE();
                Assert.True(File.Exists(Path.Combine(_data, PELVOVANRecoveryMedia.Utility.BOOT_FLAG)));
            }
            finally
            {
                Environment.SetEnvironmentVariable(PELVOVANRecoveryMedia.Utility.SOURCE_VARIABLE, null);
            }
        }

        [Fact]
        public void TheBackupCheckReadsTheRegistryAndTheLanguageFileAndAWindowsOnlyCheckIsNotVerified()
        {
            // Each "name:text" pair becomes a data element with a name attribute and a value
            // child, split at its ':'.
            var texts = new XElement("root", new[] { "BackupFiles:Back up files", "BackupOption:Set up a backup", "WindowsBackupNotVerified:Backup not verified",
                "Firewall:Firewall", "FirewallNotVerified:Firewall not verified" }
                .Select(t => new XElement("data", new XAttribute("name", t.Split(':')[0]), new XElement("value", t.Split(':')[1]))));
            texts.Save(Path.Combine(_data, "PELVOVANResource.resx"));
            var center = new SecurityCenter();
            center.SetLanguage(_data, "en-US");
            string name = null, description = null, command = null, argument = null;

            // Without a Windows Backup status key, the check returns 102 with the language file's
            // backup texts and control.exe as its command.
            Assert.Equal(102, center.GetWSCFor(SecurityCenter.TestItemEnum.BACKUP, ref name, ref description, ref command, ref argument));
            Assert.Equal(new[] { "Back up files", "Set up a backup", @"C:\windows\system32\control.exe" }, new[] { name, description, command });

            // With a backup on record, whether it runs automatically is asked of Windows' task scheduler.
            const string status = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsBackup\Status";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(status))
            {
                // LastSuccess holds the current time as a FileTime in a QWORD.
                key.SetValue("LastSuccess", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);
            }
            try
            {
                // Once a backup is on record, the result is 8 and the description is the "not
                // verified" text.
                Assert.Equal(8, center.GetWSCFor(SecurityCenter.TestItemEnum.BACKUP, ref name, ref description, ref command, ref argument));
                Assert.Equal("Backup not verified", description);
            }
            finally
            {
                // Deleted in finally, so the firewall check below runs without it.
                Registry.LocalMachine.DeleteSubKey(status);
            }

            // The firewall check returns 2 with its name and "not verified" description from the
            // same language file.
            Assert.Equal(2, center.GetWSCFor(SecurityCenter.TestItemEnum.FIREWALL, ref name, ref description, ref command, ref argument));
            Assert.Equal(new[] { "Firewall", "Firewall not verified" }, new[] { name, description });
        }

        [Fact]
        public void TheCollectorsReportsBecomeMetricsAndAMalformedOneStopsTheRun()
        {
            Host.Start();
            string reports = Path.Combine(VCPathManager.IntelDataFolderPath, "UpldReports");
            Directory.CreateDirectory(reports);
            // Bracketed section names, each followed by a column line and a value line. For
            // Header, the Serial and Model columns each give an entry and Start and End give none.
            // The SStatesEvents values are logged under five column names the collector supplies
            // itself.
            File.WriteAllText(Path.Combine(reports, "SCP_1.tdt"), string.Join("\r\n", "[VersionDate]", "2-4-2014 Default_0 2", "[Header]",
                "Serial,Model,Start,End", "SN1,VPC,2014-02-04T10:00:00,2014-02-04T11:00:00", "[CStateAverages]", "C0,C1", "10,90",
                "[PStateHistograms]", "P0,P1", "50,50", "[SStatesEvents]", "t1,t2,t3,t4,S3", ""));
            // A key=value header, of which ver and serialNum are logged, followed by a pList block
            // whose column line pairs with its value row.
            File.WriteAllText(Path.Combine(reports, "day.plist"), string.Join("\n", "<header>", "ver=6", "columns=pid,name",
                "serialNum=SN1", "dailyHeader=x", "</header>", "$pList:2014-02-04T10:00:00,2014-02-04T11:00:00,0;", "12,explorer.exe", "</pList>", ""));
            var collector = new CollectIntelFilesDataByVI();
            string scp = "PELVOVAN Care D|SCP|";

            MetricsRecorder.Entries.Clear();
            Assert.True(collector.CollectInfoFromTdt("SCP"));
            Assert.Equal(new[]
            {
                scp + "VersionDate|2-4-2014 Default_0 2|", scp + "Header|Serial|SN1", scp + "Header|Model|VPC",
                scp + "SN1|Local DownTime,Local UpTime,UTC DownTimestamp(FileTime format),UTC UpTimestamp(FileTime format),DownType|t1,t2,t3,t4,S3",
                scp + "SN1|C0,C1|10,90", scp + "SN1|P0,P1|50,50"
            }, MetricsRecorder.Entries);

            MetricsRecorder.Entries.Clear();
            Assert.True(collector.CollectInfoFromPlist());
            Assert.Equal(new[] { "PELVOVAN Care D|plist|Header|ver|6", "PELVOVAN Care D|plist|Header|serialNum|SN1", "PELVOVAN Care D|plist|SN1|pid,name|12,explorer.exe" },
                MetricsRecorder.Entries);

            // A header whose value line is missing ends the run; what was logged before stays.
            File.WriteAllText(Path.Combine(reports, "SCP_1.tdt"), "[VersionDate]\r\nv1\r\n[Header]\r\nSerial,Start,End\r\n\n[SStatesEvents]\r\n");
            MetricsRecorder.Entries.Clear();
            Assert.False(collector.CollectInfoFromTdt("SCP"));
            // The VersionDate entry logged before the malformed header stays, and nothing after it
            // is logged.
            Assert.Equal(new[] { scp + "VersionDate|v1|" }, MetricsRecorder.Entries);
        }
    }
}
