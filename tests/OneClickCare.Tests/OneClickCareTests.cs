/*
 * Runs the one-click care engine in a real composition container with the localization, history
 * and contacts assemblies. Only the presentation is replaced, by Screen, which queues every
 * completed-operation and refresh notice so the tests can read them in order. Each test gets a
 * fresh temp ProgramData folder, a language folder whose small resource file names the health
 * checks on this machine, and a new container. Dispose resets the tools licence, disposes the
 * container and deletes the folder. The tests read the OCCItem collections the engine fills, the
 * tray icon it sets, the report and page files and history entries it writes, and the retry events
 * it raises during fix-all.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ContactAndSupportBL;
using HistoryAPI;
using HistoryBL;
using HistoryPL.ViewModel;
using ioloToolsTypeLib;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using OneClickCareAPI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OneClickCare.Tests
{
    /// <summary>One-click care's screen and the tray, as the engine tells them (the real screen is WPF).</summary>
    [Export(typeof(IOneClickCarePresentation))]
    [Export(typeof(INotification))]
    public class Screen : IOneClickCarePresentation, INotification
    {
        /// <summary>
        /// The engine may add from whatever thread it reports on, and the test takes the notices in
        /// the order they came.
        /// </summary>
        private readonly BlockingCollection<string> _calls = new BlockingCollection<string>();

        public SystemStateIcon Tray { get; private set; }

        /// <summary>
        /// Waits up to 120 s for the next notice, fails with a message on timeout, and consumes one
        /// notice per call.
        /// </summary>
        public string Next()
        {
            Assert.True(_calls.TryTake(out string call, 120000), "one-click care didn't answer");
            return call;
        }

        /// <summary>
        /// Formatted as operation, fix type and result, for example "Check All 0".
        /// </summary>
        public void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All) { _calls.Add(operation + " " + fix + " " + result); }
        public void RefreshOCCStates(FixType fix = FixType.All) { _calls.Add("Refresh " + fix); }
        public void RefreshBattHealth() { }
        /// <summary>
        /// Only the latest icon is kept.
        /// </summary>
        public void SetSystemTrayIconAsync(SystemStateIcon iconState) { Tray = iconState; }
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description) { }
        public void SetSystemTrayTooltipAsync(string tooltip) { }
        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior) { }
        public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration) { }
    }

    public class OneClickCareTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly CompositionContainer _container;
        private readonly IOneClickCare _occ;
        private readonly Screen _screen;
        /// <summary>
        /// The three tile collections handed to GetOCCReport, which the engine fills and later
        /// updates.
        /// </summary>
        private readonly ObservableCollection<OCCItem> _performance = new ObservableCollection<OCCItem>(),
            _security = new ObservableCollection<OCCItem>(), _settings = new ObservableCollection<OCCItem>();

        public OneClickCareTests()
        {
            // Points ProgramData for this process at the temp folder, so paths built from it land
            // there.
            Environment.SetEnvironmentVariable("ProgramData", _data);
            // The health checks' texts in the language folder; the checks it doesn't name are not on this machine.
            string language = Path.Combine(_data, "Contact", "langregion", "US", "en-US");
            Directory.CreateDirectory(language);
            // Each "name:text" entry becomes a data element. An entry without a colon, such as
            // "Firewall", gets its own name as the value, because Split(':').Last() is then the
            // whole string.
            new XElement("root", new[] { "Firewall", "FirewallNotVerified:Firewall not verified", "WindowsRestorePoint:Restore point", "DeviceManager:Devices",
                "InternetConnectivity:Internet" }.Select(t => new XElement("data", new XAttribute("name", t.Split(':')[0]), new XElement("value", t.Split(':').Last()))))
                .Save(Path.Combine(language, "PELVOVANResource.resx"));
            VCCommonFunc.Instance = new VCCommonFunc(language, false);

            // The shell's parts: the engine with the history, the contacts and the screen.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationService).Assembly), new AssemblyCatalog(typeof(OneClickCareBL.OneClickCare).Assembly),
                new AssemblyCatalog(typeof(UpdateHistory).Assembly), new AssemblyCatalog(typeof(ContactAndSupport).Assembly), new TypeCatalog(typeof(Screen)));
            // The second argument makes the container thread-safe.
            _container = new CompositionContainer(catalog, true);
            AppCore.ApplicationService = new ContainerApplicationService(_container);
            // Runs the engine as the UI host.
            AppCore.HostProcess = VCHostProcess.Ui;
            _occ = _container.GetExportedValue<IOneClickCare>();
            // The cast lets the test read the queued notices and the tray. MEF's default shared
            // creation policy gives the engine this same instance.
            _screen = (Screen)_container.GetExportedValue<IOneClickCarePresentation>();
        }

        public void Dispose()
        {
            // The licence is static, so it is reset before the next test.
            ToolManagerClass.LicenseStatus = ToolManagerClass.NoLicense;
            _container.Dispose();
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// One "TaskId:Result" string per item, for example "Firewall:Recommended".
        /// </summary>
        private static string[] Shown(IEnumerable<OCCItem> items)
        {
            return items.Select(i => i.TaskId + ":" + i.Result).ToArray();
        }

        /// <summary>
        /// Parses the rescue list and reads each list element's ID, so a snapshot added by a clean
        /// can be found by difference.
        /// </summary>
        private static List<int> RescueIds()
        {
            return XElement.Parse(new ZalsaLia.ZalsaLia().GetRescueList()).Elements("list").Select(l => (int)l.Element("ID")).ToList();
        }

        /// <summary>
        /// Report(1) gives Report1.xml in the report folder.
        /// </summary>
        private static string Report(int number)
        {
            return Path.Combine(VCPathManager.ReportFolderPath, "Report" + number + ".xml");
        }

        [Fact]
        public void ACheckShowsTheTilesAndKeepsAReportTheHistoryListsUntilItIsDeleted()
        {
            // Before any check there is no report to load.
            Assert.Null(_occ.GetOCCReport(_performance, _settings, _security));
            _occ.BeginOneClickCare(FixType.All, CheckType.User);
            // A check of all tiles finishing with result 0.
            Assert.Equal("Check All 0", _screen.Next());

            // Without the tools' licence they don't run; the optimizers' items open their tools (or the upsell).
            Assert.Equal(new[] { "HardDiskCleaner", "RegistryCleaner", "RegistryDefragmenter", "HardDiskDefragmenter", "MemoryOptimizer", "NetworkOptimizer",
                "ProgramOptimizer" }.Select(t => t + ":Skipped"), Shown(_performance));
            // Only the three optimizers carry a launch parameter; the other items have an empty
            // LinkParam.
            Assert.Equal(new[] { "Batt_Mem", "Batt_Net", "Batt_Prog" }, _performance.Select(i => i.LinkParam).Where(p => p != string.Empty));
            // Firewall is the only security check named in the resource file, so the security tile
            // holds one item.
            OCCItem firewall = _security.Single();
            Assert.Equal(new[] { "Firewall", "Firewall", "Firewall", "RunDll32.exe", CheckResult.Recommended.ToString() },
                new[] { firewall.TaskId, firewall.HelpTopic, firewall.TaskName, firewall.Link, firewall.Result.ToString() });
            Assert.Equal(new[] { "WindowsRestorePoint:Recommended", "DeviceManager:Recommended", "InternetConnectivity:Skipped" }, Shown(_settings));
            // The tray reflects the firewall recommendation.
            Assert.Equal(SystemStateIcon.BadSecurity, _screen.Tray);

            // The history lists the report with its page; the screen opened again shows the same check.
            SoftwareData entry = _container.GetExportedValue<IUpdateHistory>().GetUpdateHistory().Single(h => h.Category == HistoryCategory.OCCReport);
            Assert.Equal(Report(1), entry.CustomData[2]);
            Assert.Contains("Firewall not verified", File.ReadAllText((string)entry.CustomData[1]));
            var again = new ObservableCollection<OCCItem>();
            // Reloading the latest report into a new collection gives a timestamp from the last
            // five minutes and the same tiles.
            Assert.InRange(_occ.GetOCCReport(again, new ObservableCollection<OCCItem>(), new ObservableCollection<OCCItem>()).TimeStamp,
                DateTime.Now.AddMinutes(-5), DateTime.Now);
            Assert.Equal(Shown(_performance), Shown(again));

            // A clicked optimizer no longer counts; checking one tile keeps the others.
            _occ.MarkItemAsClicked(_performance.Single(i => i.LinkParam == CommandLaunchAppParam.Batt_Mem).SortIndex.ToString());
            // The click refreshes the performance tile only.
            Assert.Equal("Refresh Performance", _screen.Next());
            // The collection passed to the latest GetOCCReport is the one updated.
            Assert.Equal(CheckResult.Ok, again.Single(i => i.TaskId == "MemoryOptimizer").Result);
            // A security-only check leaves the clicked optimizer as Ok and writes a second report.
            _occ.BeginOneClickCare(FixType.Security, CheckType.User);
            Assert.Equal("Check Security 0", _screen.Next());
            Assert.Equal(CheckResult.Ok, again.Single(i => i.TaskId == "MemoryOptimizer").Result);
            Assert.True(File.Exists(Report(2)));

            string page = Path.Combine(_data, "saved.html");
            // Writes report 1's page to the chosen path.
            _occ.ExportReportToHTML(1, page);
            Assert.Contains("Restore point", File.ReadAllText(page));
            // After both deletions no history entry or HTML page remains, and loading a report
            // gives null and clears the collection.
            _occ.DeleteOCCReport(2);
            _occ.DeleteOCCReport(1);
            Assert.Empty(_container.GetExportedValue<IUpdateHistory>().GetUpdateHistory().Where(h => h.Category == HistoryCategory.OCCReport));
            Assert.Empty(Directory.GetFiles(VCPathManager.HtmlReportFolderPath));
            Assert.Null(_occ.GetOCCReport(again, _settings, _security));
            Assert.Empty(again);
        }

        [Fact]
        public void ACareReportOpenedAndDeletedOnTheHistoryPageGoesToOneClickCare()
        {
            // The check writes the report that the history page will show.
            _occ.BeginOneClickCare(FixType.All, CheckType.User);
            Assert.Equal("Check All 0", _screen.Next());
            // One-click care's module hands the report messages to its screen, which hands them to the engine as here
            // (the screen's view model is WPF, which Mono lacks).
            CrossModuleCommunication<ViewReportXME>.Subscribe(xme => _occ.ViewOCCReport(xme.reportNumber, xme.htmlFilePathForVC));
            CrossModuleCommunication<DeleteReportXME>.Subscribe(xme => _occ.DeleteOCCReport(xme.reportNumber));
            // The history page's view model, built from the container's history and localization.
            IUpdateHistory history = _container.GetExportedValue<IUpdateHistory>();
            var page = new HistoryViewModel(history, _container.GetExportedValue<ILocalizationService>());
            SoftwareData report = history.GetUpdateHistory().Single(h => h.Category == HistoryCategory.OCCReport);
            string html = (string)report.CustomData[1];
            // The page is deleted first, so the view action below has to rebuild it.
            File.Delete(html);

            // The first link views the report, which reaches the engine through the ViewReportXME
            // subscriber and regenerates the page.
            page.PerformLinkAction(report);
            Assert.Contains("Firewall not verified", File.ReadAllText(html));

            // The third link deletes the report: both files go and the history entry is removed.
            page.PerformThirdLinkAction(report);
            Assert.False(File.Exists(html) || File.Exists(Report(1)));
            Assert.Empty(history.GetUpdateHistory().Where(h => h.Category == HistoryCategory.OCCReport));
        }

        [Fact]
        public void FixAllCleansOnlyUnderTheToolsLicenceAndOffersTheOtherChecksToTheUser()
        {
            // With the licence the tools run during the check, so their items get real results.
            ToolManagerClass.LicenseStatus = ToolManagerClass.Registered;
            // No report exists yet; the call hands over the collections for the engine to fill.
            _occ.GetOCCReport(_performance, _settings, _security);
            _occ.BeginOneClickCare(FixType.All, CheckType.User);
            Assert.Equal("Check All 0", _screen.Next());
            // The network tool finds its connections not optimized; the other tools find nothing.
            Assert.Equal(new[] { "HardDiskCleaner:Ok", "RegistryCleaner:Ok", "RegistryDefragmenter:Ok", "HardDiskDefragmenter:Ok", "MemoryOptimizer:Ok",
                "NetworkOptimizer:Recommended", "ProgramOptimizer:Ok" }, Shown(_performance));
            Assert.Equal(SystemStateIcon.BadConfiguration, _screen.Tray);

            // As the screen does: the user is shown each check's program, then goes on.
            var offered = new List<string>();
            // Mirrors the screen: each offered check is recorded, then CheckNext moves on to the
            // next one.
            _occ.FixAllCheckRetry += (sender, e) =>
            {
                offered.Add(e.TaskName + " " + e.LinkCommand + " " + e.LinkArg + (e.LastCheck ? " (last)" : string.Empty));
                _occ.CheckNext(e.HelpTopic, e.TaskId);
            };
            // The licence is removed before fix-all, so the cleaners do not run: the result is 1,
            // NetworkOptimizer stays Recommended, and the report gains no tools' element.
            ToolManagerClass.LicenseStatus = ToolManagerClass.NoLicense;
            _occ.BeginFixAll(FixType.All);
            Assert.Equal("Fix All 1", _screen.Next());
            Assert.Equal(CheckResult.Recommended, _performance.Single(i => i.TaskId == "NetworkOptimizer").Result);
            // Only the firewall and device checks are offered, and the last one is flagged.
            Assert.Equal(new[] { "Firewall RunDll32.exe shell32.dll,Control_RunDLL wscui.cpl", "Devices mmc devmgmt.msc (last)" }, offered);
            Assert.Null(XDocument.Load(Report(1)).Root.Element("Iolo"));

            ToolManagerClass.LicenseStatus = ToolManagerClass.Registered;
            // The snapshot IDs before the licensed fix, so the one it adds can be found.
            List<int> before = RescueIds();
            // With the licence the performance fix ends with 0 and NetworkOptimizer becomes Ok.
            _occ.BeginFixAll(FixType.Performance);
            Assert.Equal("Fix Performance 0", _screen.Next());
            Assert.Equal(CheckResult.Ok, _performance.Single(i => i.TaskId == "NetworkOptimizer").Result);
            Assert.NotNull(XDocument.Load(Report(1)).Root.Element("Iolo"));
            // The performance-only fix raised no further retry offers.
            Assert.Equal(2, offered.Count);

            // The clean can be undone: its snapshot is used up.
            int snapshot = RescueIds().Except(before).Single();
            // Undoing the clean uses up its snapshot.
            _occ.UndoCleaning(snapshot);
            Assert.DoesNotContain(snapshot, RescueIds());
        }

        [Fact]
        public void TheTuneupRunsTheToolsItsSettingsChooseAndTheContactsAndTheSuiteGiveTheLinks()
        {
            var settings = _container.GetExportedValue<ITuneupConfigSettingManager>();
            // Defaults in the language folder: an option value plus an explicit
            // HardDiskDefragmenter attribute, which sets the fourth expected flag.
            string defaults = Path.Combine(new LocalizationSupport().GetLangPath(), "Config", "SystemTuneupSetting.config");
            Directory.CreateDirectory(Path.GetDirectoryName(defaults));
            new XElement("Configuration", new XElement("SystemTuneup", new XElement("SystemTuneupOptions", new XAttribute("value", "2")),
                new XElement("HardDiskDefragmenter", new XAttribute("value", "true")))).Save(defaults);
            // The language folder also holds the contacts, with the battery care site.
            string contacts = Path.Combine(new LocalizationSupport().GetLangPath(), "Contacts.xml");
            // Redirect and Serial sit beside the URL; the engine is expected to return the URL
            // itself.
            File.WriteAllText(contacts, "<Contacts><BatterySection Serial='true'><URL>http://127.0.0.1/battery</URL><Redirect>1</Redirect></BatterySection></Contacts>");
            try
            {
                TuneupConfigSettings chosen = settings.GetConfigSetting();
                Assert.Equal(new bool?[] { false, true, false, true }, new[] { chosen.HardDiskCleaner, chosen.RegistryCleaner, chosen.RegistryDefragmenter, chosen.HardDiskDefragmenter });
                Assert.Equal("http://127.0.0.1/battery", _occ.GetBattUrlFromContact());
            }
            finally
            {
                // Both files are removed so the later reads fall through to the ProgramData
                // config.
                File.Delete(defaults);
                File.Delete(contacts);
            }
            // As the tray writes them from the old options; the disk defragmenter was never set.
            Directory.CreateDirectory(Path.Combine(VCPathManager.VCProgramDataPath, "Config"));
            // The option value alone, with no defragmenter attribute, so that flag is read back as
            // null.
            new XElement("Configuration", new XElement("SystemTuneup", new XElement("SystemTuneupOptions", new XAttribute("value", "5"))))
                .Save(Path.Combine(VCPathManager.VCProgramDataPath, "Config", "SystemTuneupSetting.config"));
            TuneupConfigSettings saved = settings.GetConfigSetting();
            Assert.Equal(new bool?[] { true, false, true, null }, new[] { saved.HardDiskCleaner, saved.RegistryCleaner, saved.RegistryDefragmenter, saved.HardDiskDefragmenter });

            // Removing the value first means its presence afterwards shows that the licensed
            // tune-up ran the registry defragmenter.
            VCCommonFunc.DeleteRegistryValue("LastRegistryDefrag");
            _occ.BeginSystemTuneup(Tuneup.None, "SystemTuneup");
            // No licence has been granted in this test yet, and the tune-up ends with result 1.
            Assert.Equal("Fix Performance 1", _screen.Next());
            // A trial licence is enough for the tune-up to end with 0.
            ToolManagerClass.LicenseStatus = ToolManagerClass.Trial;
            _occ.BeginSystemTuneup(Tuneup.None, "SystemTuneup");
            Assert.Equal("Fix Performance 0", _screen.Next());
            Assert.NotEqual(string.Empty, VCCommonFunc.GetRegistryValue("LastRegistryDefrag"));

            string[] switches = null;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(xme => switches = xme.CommandLineParameters);
            // The switch is expected to be published as the command-line parameters of a
            // CommandLineParametersXME.
            _occ.CheckLaunchApplication("MITEVELCODE", "-CREATE_DISC");
            Assert.Equal(new[] { "-CREATE_DISC" }, switches);
        }
    }
}
