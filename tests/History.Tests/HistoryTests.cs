/*
 * Composes the history plug-in with MEF and checks how the update history is built from a
 * self-heal report XML and saved report files in several folders, how bad entries are dropped, how
 * a published self-heal result is saved and the history reread, and how the page view model pages,
 * filters and deletes reports. The constructor creates any missing report folders and records them
 * in _made, along with every file the tests write; Dispose removes those in reverse order. Each
 * test gets a fresh container, set as AppCore.ApplicationService, with module initialization
 * already run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using HistoryAPI;
using HistoryBL;
using HistoryPL.ViewModel;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HistoryTests
{
    public class HistoryPluginTests : IDisposable
    {
        /// <summary>
        /// Only paths the tests created go here, folders first and then files, so folders that
        /// already existed are never deleted.
        /// </summary>
        private readonly List<string> _made = new List<string>();
        private readonly CompositionContainer _container;

        public HistoryPluginTests()
        {
            foreach (string folder in new[] { VCPathManager.SelfHealFolderPath, VCPathManager.ReportFolderPath, VCPathManager.HtmlReportFolderPath, VCPathManager.HddDiagnosticsReportFolderPath })
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    _made.Add(folder);
                }
            }

            // The history's parts as the shell composes them.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationService).Assembly), new AssemblyCatalog(typeof(UpdateHistory).Assembly));
            // The container is thread-safe because published messages can reach the parts on other
            // threads.
            _container = new CompositionContainer(catalog, true);
            AppCore.ApplicationService = new ContainerApplicationService(_container);
            // The module initializers subscribe the plug-in to its messages; the save and reread
            // test depends on this.
            _container.GetExportedValue<ModuleInitializer>().Initialize(_container.GetExports<IModuleInit>().ToList());
        }

        public void Dispose()
        {
            // Going in reverse removes files before the folders holding them; paths already gone
            // are skipped, and a recursive delete clears anything else left inside a created
            // folder.
            foreach (string file in _made.ToArray().Reverse())
            {
                if (File.Exists(file)) File.Delete(file);
                else if (Directory.Exists(file)) Directory.Delete(file, true);
            }
        }

        private void Make(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            // WriteAllText overwrites, so writing the self-heal file a second time replaces the
            // patches written before.
            File.WriteAllText(path, text);
            _made.Add(path);
        }

        private void MakeSelfHeal(params string[] patches)
        {
            // The self-heal file keeps the name the plug-in reads from AllSelfhealReportFilePath
            // and is placed in SelfHealFolderPath.
            Make(VCPathManager.SelfHealFolderPath, Path.GetFileName(VCPathManager.AllSelfhealReportFilePath),
                "<MiteVel><SelfHealReport title='Installed updates'>" + string.Concat(patches) + "</SelfHealReport></MiteVel>");
        }

        /// <summary>
        /// By default a patch has no error code and a valid link URL, so a test changes only the
        /// field under test.
        /// </summary>
        private static string Patch(string name, string installed, string errorCode = "", string linkUrl = "http://updates.invalid/kb1")
        {
            return string.Format("<Patch Category='SelfHealHistory' Group='Critical' Name='{0}' InstalledMethod='SelfHeal' Size='' Status='0' ErrorCode='{1}' " +
                "Description='d' LinkText='' LinkUrl='{2}' Installed='{3}'/>", name, errorCode, linkUrl, installed);
        }

        private ObservableCollection<SoftwareData> ReadHistory()
        {
            return _container.GetExportedValue<IUpdateHistory>().GetUpdateHistory();
        }

        [Fact]
        public void TheHistoryListsTheSelfHealResultsAndTheSavedReports()
        {
            MakeSelfHeal(Patch("Later fix", "2013/04/08 10:00"), Patch("Fix", "2013/04/07 09:05"));
            Make(VCPathManager.ReportFolderPath, "Report3.xml", "<Report/>");
            Make(VCPathManager.ReportFolderPath, "Report12(1).xml", "<Report/>");
            Make(VCPathManager.HddDiagnosticsReportFolderPath, "HDDReport2.xml", "<Report/>");

            var history = ReadHistory();

            // The fixes are written later one first and listed earlier one first, so the history
            // is expected in order of install time.
            Assert.Equal(new[] { "Fix", "Later fix" }, history.Take(2).Select(h => h.Name));
            Assert.Equal(new DateTime(2013, 4, 7, 9, 5, 0), history[0].Installed);
            Assert.Equal(SoftwareDataGroup.Critical, history[0].Group);
            // The XML link text is empty, so the shown text is expected to be the default "More
            // information".
            Assert.Equal("More information", history[0].LinkText);
            // Report12(1).xml is expected to become "PC check report 12": the number is taken from
            // the file name and the "(1)" is ignored.
            Assert.Equal(new[] { "PC check report 12", "PC check report 3" }, history.Where(h => h.Category == HistoryCategory.OCCReport).Select(h => h.Name).OrderBy(n => n));
            var disk = history.Single(h => h.Category == HistoryCategory.SeagateReport);
            Assert.Equal("Disk check report 2", disk.Name);
            // For a disk report, CustomData[1] is expected to be the same name with .html in the
            // HTML report folder, and CustomData[2] the XML's own path.
            Assert.Equal(Path.Combine(VCPathManager.HtmlReportFolderPath, "HDDReport2.html"), disk.CustomData[1]);
            Assert.Equal(Path.Combine(VCPathManager.ReportFolderPath, "Report12(1).xml"),
                history.Single(h => h.Name == "PC check report 12").CustomData[2]);
        }

        [Fact]
        public void AMalformedReportOrEntryIsLeftOutAndTheRestStays()
        {
            MakeSelfHeal(Patch("Fix", "2013/04/07 09:05"), Patch("Failed", "2013/04/07 09:06", "0x80070005"),
                Patch("No date", "someday"), Patch("Bad link", "2013/04/07 09:07", linkUrl: "not a url"));
            Make(VCPathManager.ReportFolderPath, "Report4.xml", "<Report/>");
            Make(VCPathManager.ReportFolderPath, "Report5.xml", "<Report><unclosed></Report>");
            Make(VCPathManager.ReportFolderPath, "ReportX.xml", "<Report/>");

            // The patch with an error code, the one with an unparsable date and the one with an
            // invalid URL are left out, as are Report5 with broken XML and ReportX with no number.
            Assert.Equal(new[] { "Fix", "PC check report 4" }, ReadHistory().Select(h => h.Name));

            // A cut-off self-heal file drops all of its patches, while the reports stay.
            MakeSelfHeal("<Patch Name='cut off");
            Assert.Equal(new[] { "PC check report 4" }, ReadHistory().Select(h => h.Name));
        }

        [Fact]
        public void ASelfHealResultIsSavedAndAChangedHistoryIsReadAgain()
        {
            // The collection is kept, because a change is expected to update this same
            // ObservableCollection in place.
            var history = ReadHistory();
            // The publish writes the self-heal file, so it is listed for deletion.
            _made.Add(VCPathManager.AllSelfhealReportFilePath);

            CrossModuleCommunication<SoftwareDataXME>.Publish(new SoftwareDataXME
            {
                Name = "New fix", Group = SoftwareDataGroup.Other, Status = "0", Installed = new DateTime(2014, 1, 2, 3, 4, 59), LinkUrl = new Uri("http://updates.invalid/kb2")
            });
            // The loop polls up to 100 × 50 ms, that is 5 s, for the saved entry to appear.
            for (int i = 0; i < 100 && !history.Any(h => h.Name == "New fix"); i++) Thread.Sleep(50);
            var saved = history.Single(h => h.Name == "New fix");
            // The save keeps only whole minutes: 03:04:59 comes back as 03:04:00.
            Assert.Equal(new DateTime(2014, 1, 2, 3, 4, 0), saved.Installed);
            Assert.Equal(new Uri("http://updates.invalid/kb2"), saved.LinkUrl);

            Make(VCPathManager.HddDiagnosticsReportFolderPath, "HDDReport6.xml", "<Report/>");
            // The -historychanged command is expected to make the plug-in reread the folders, so
            // the new disk report appears in the collection read earlier.
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-historychanged", "2" } });
            Assert.Contains(history, h => h.Name == "Disk check report 6");
        }

        [Fact]
        public void TheHistoryPageShowsAFewReportsFiltersAndDeletesAReportForGood()
        {
            MakeSelfHeal(Patch("Fix", "2013/04/07 09:05"));
            for (int i = 1; i <= 4; i++)
            {
                Make(VCPathManager.ReportFolderPath, "Report" + i + ".xml", "<Report/>");
                Make(VCPathManager.HtmlReportFolderPath, "Report" + i + ".html", "<html/>");
            }
            // The page's view model as MEF makes it; its column sort names a WPF type, which MEF can't read here.
            var page = new HistoryViewModel(_container.GetExportedValue<IUpdateHistory>(), _container.GetExportedValue<ILocalizationService>());

            // Of the five entries, one fix and four reports, the page first shows four;
            // PerformMoreAction on the last one shown brings it to five.
            Assert.Equal(4, page.DisplayedHistory.Count);
            page.PerformMoreAction(page.DisplayedHistory.Last());
            Assert.Equal(5, page.DisplayedHistory.Count);
            page.FilterText = page.SearchCriteria.Single(c => c.Contains("OCCReport"));
            page.RefreshCollectionView();
            Assert.All(page.DisplayedHistory, h => Assert.Equal(HistoryCategory.OCCReport, h.Category));

            // The first toggle leaves only the fix shown; the second one returns to the normal
            // view before the deletion part.
            page.ToggleFullHistoryView();
            Assert.Equal(new[] { "Fix" }, page.DisplayedHistory.Select(h => h.Name));
            page.ToggleFullHistoryView();

            // A drive-test report goes with its files (a care report through one-click care: see its tests).
            Make(VCPathManager.HddDiagnosticsReportFolderPath, "HDDReport7.xml", "<Report/>");
            Make(VCPathManager.HtmlReportFolderPath, "HDDReport7.html", "<html/>");
            // The disk report is taken from a fresh read so that its CustomData holds the paths of
            // both files.
            SoftwareData disk = ReadHistory().Single(h => h.Category == HistoryCategory.SeagateReport);
            page.FilterText = page.SearchCriteria.Single(c => c.Contains("SeagateReport"));
            page.RefreshCollectionView();
            // The third link action is expected to delete the XML and HTML files and drop the
            // entry from the page and from any later read.
            page.PerformThirdLinkAction(disk);
            Assert.False(File.Exists((string)disk.CustomData[1]) || File.Exists((string)disk.CustomData[2]));
            Assert.Empty(page.DisplayedHistory);
            Assert.DoesNotContain(ReadHistory(), h => h.Category == HistoryCategory.SeagateReport);
        }
    }
}
