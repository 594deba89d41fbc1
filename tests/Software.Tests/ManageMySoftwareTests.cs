/*
 * Drives the software manager of a composed shell host against a temporary catalog whose programs
 * install and uninstall through small shell scripts. The constructor points ProgramData at a fresh
 * folder and creates the tables. Each test adds its programs with Program before calling Manager,
 * which builds the host and records install completions and restart/shutdown notices in lists the
 * asserts compare. Wait turns the manager's report callback into a blocking result with a
 * 20-second limit, and Dispose shuts the host down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ManageMySoftwareAPI;
using ManageMySoftwareAPI.CrossProcessCommunication;
using ManageMySoftwareBL;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Xunit;

namespace Software.Tests
{
    /// <summary>
    /// Manage My Software as the shell's console host composes it (its plug-in and the common
    /// plug-in), with the administrative service served in process as the administrative process
    /// serves it. The catalog is a temp one; its programs' installers are scripts.
    /// </summary>
    public class ManageMySoftwareTests : IDisposable
    {
        /// <summary>
        /// A fresh path for each test instance, so every test gets its own catalog.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly SoftwareInformationFactory _catalog;
        private readonly List<bool> _completed = new List<bool>();
        private readonly List<RestartShutDown> _restarts = new List<RestartShutDown>();
        private ShellHost _host;

        private class ShellHost : SoftwareTests.TrayHost
        {
            public ShellHost() : base(new Type[0], "CommonPlugin", "ManageMySoftware")
            {
            }

            /// <summary>
            /// Marks the host as the console process and places an in-process SoftwareService in
            /// the container, so the administrative work runs in this process.
            /// </summary>
            protected override void ConfigureHost()
            {
                AppCore.HostProcess = VCHostProcess.VCGUIConsole;
                Container.ComposeExportedValue<ISoftwareServiceContract>(new SoftwareService());
            }
        }

        public ManageMySoftwareTests()
        {
            Environment.SetEnvironmentVariable("ProgramData", _folder);
            // The tests insert program names only for en_US.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            _catalog = new SoftwareInformationFactory();
            _catalog.CreateAllTables();
        }

        public void Dispose()
        {
            _host.Shutdown();
        }

        /// <summary>
        /// Handlers are attached before any operation starts, so every completion and notice
        /// reaches the lists.
        /// </summary>
        private ISoftwareManager Manager()
        {
            _host = new ShellHost();
            ISoftwareManager manager = _host.GetInstanceOf<ISoftwareManager>();
            manager.OnInstallCompletedEvent += (sender, e) => _completed.Add(e.IsSucceed);
            manager.OnNotifyShutdownRestartedNeededEvent += (sender, e) => _restarts.Add(e.RestartOrShutDown);
            return manager;
        }

        /// <summary>
        /// A program in a folder of its own: its installer runs setup with the release's arguments
        /// ("1.0"); its uninstaller, given -uninstall, removes version.txt, which holds its version.
        /// </summary>
        private SoftwareInformation Program(string smid, string setup)
        {
            string folder = Path.Combine(_folder, smid);
            Directory.CreateDirectory(folder);
            SoftwareInformation item = SoftwareTests.Software(smid);
            // Restore looks for a release with this ID; the restore test inserts one.
            item.OriginalReleaseID = smid + "-0";
            item.PathToRelease = folder;
            item.SetupFile = "setup.sh";
            item.CommandLineArguments = "1.0";
            item.VerificationPath = Path.Combine(folder, "version.txt");
            item.UninstallAppCommand = Path.Combine(folder, "uninstall.sh");
            item.Uninstallable = true;
            Script(Path.Combine(folder, "setup.sh"), setup);
            // The uninstaller deletes version.txt only when it is given -uninstall, so a test has
            // to switch CommandLineArguments before uninstalling.
            Script(item.UninstallAppCommand, "[ \"$1\" = -uninstall ] && rm version.txt");
            _catalog.InsertTable(new[] { item });
            // The listing depends on this table: once the table is dropped, the list comes back
            // empty.
            _catalog.InsertLocalization(new SoftwareNameSummary { SMID = smid, ReleaseId = item.ReleaseID, Language = "en_US", Name = smid, Summary = string.Empty });
            return item;
        }

        private static void Script(string file, string body)
        {
            File.WriteAllText(file, "#!/bin/sh\n" + body + "\n");
            // Waits for chmod so the script is executable before the manager runs it.
            Process.Start("chmod", "+x " + file).WaitForExit();
        }

        private static ObservableCollection<SoftwareItem> List(ISoftwareManager manager)
        {
            var list = new ObservableCollection<SoftwareItem>();
            manager.GetSoftwareList(ref list);
            return list;
        }

        /// <summary>Starts the work and waits for the result the manager reports.</summary>
        private static bool Wait(Action<Action<bool>> operation)
        {
            var done = new TaskCompletionSource<bool>();
            // TrySetResult ignores any later report, so the first result wins.
            operation(result => done.TrySetResult(result));
            // The 20 000 ms limit fails the test if the manager never reports.
            Assert.True(done.Task.Wait(20000));
            return done.Task.Result;
        }

        [Fact]
        public void ThePageListsTheCatalogInstallsAProgramAndRemovesIt()
        {
            Program("Paint", "echo \"$1\" > version.txt");
            Program("Music", "exit 0");
            File.WriteAllText(Path.Combine(_folder, "Music", "version.txt"), "2.5");
            ISoftwareManager manager = Manager();
            ObservableCollection<SoftwareItem> list = List(manager);
            // Music's installer does nothing, but its version file makes it installed at 2.5 in
            // its group. Paint has no file, so it is NotInstalled with an empty version. The names
            // are sorted before comparing.
            Assert.Equal(new[] { "Music:2.5:PELVOVANSoftware", "Paint::NotInstalled" }, list.Select(s => s.Name + ":" + s.Version + ":" + s.Group).OrderBy(s => s));

            SoftwareItem paint = list.Single(s => s.Id == "Paint");
            // setup.sh runs with "1.0" and writes version.txt. The item passed by ref comes back
            // at version 1.0, with its install button hidden and its uninstall button shown.
            Assert.True(Wait(report => manager.InstallSoftwareItem(ref paint, report)));
            Assert.Equal(new[] { "1.0", "True", "False", "True" }, new[] { paint.Version, paint.IsInstalled.ToString(), paint.ShowInstall.ToString(), paint.ShowUninstall.ToString() });
            paint.CommandLineArguments = "-uninstall";
            Assert.True(Wait(report => manager.UninstallSoftwareItem(ref paint, report)));
            Assert.False(paint.IsInstalled);
            Assert.Equal(new[] { true, true }, _completed);
            Assert.Empty(_restarts);

            // The update check's news reaches the page's update buttons.
            var buttons = new List<string>();
            manager.OnRefreshUpdateButtton += (sender, e) => buttons.Add(e.SMID + ":" + e.bShow);
            // EventTarget picks out this page, and each flagged entry raises one refresh carrying
            // its SMID and flag.
            CrossModuleCommunication<MessageInfoXME>.Publish(new MessageInfoXME { EventTarget = "-managemysoftware", SoftwareList = new List<UpdateSoftware> { new UpdateSoftware { SMID = "Music", UpdateFlag = true } } });
            Assert.Equal(new[] { "Music:True" }, buttons);
        }

        [Fact]
        public void RestoreReplacesTheInstalledReleaseWithTheOriginalOne()
        {
            SoftwareInformation original = Program("Movies", "echo 2.0 > version.txt");
            // A second Movies row under the release ID that the first row's OriginalReleaseID
            // names; its setup writes 1.0.
            original.ReleaseID = "Movies-0";
            original.READFlag = false;
            original.SetupFile = "original.sh";
            Script(Path.Combine(_folder, "Movies", "original.sh"), "echo 1.0 > version.txt");
            _catalog.InsertTable(new[] { original });
            File.WriteAllText(Path.Combine(_folder, "Movies", "version.txt"), "2.0");
            ISoftwareManager manager = Manager();
            SoftwareItem movies = List(manager).Single();

            // Restore runs the original release's installer, so version.txt reads 1.0 afterwards.
            Assert.True(Wait(report => manager.RestoreSoftwareItem(ref movies, report)));
            Assert.Equal("1.0", movies.Version);
            // With the file gone, Movies is listed again as not installed, and Restore still
            // installs it.
            File.Delete(Path.Combine(_folder, "Movies", "version.txt"));
            movies = List(manager).Single();
            Assert.True(Wait(report => manager.RestoreSoftwareItem(ref movies, report)));
            Assert.True(movies.IsInstalled);
        }

        [Fact]
        public void AProgramThatNeedsAShutdownAsksForItAndAShutdownPutOffIsKept()
        {
            SoftwareInformation driver = Program("Driver", "echo \"$1\" > version.txt");
            // ShutdownRequired makes the install raise a ShutDown notice.
            driver.RebootSetting = "ShutdownRequired";
            _catalog.UpdateTable(driver);
            ISoftwareManager manager = Manager();
            SoftwareItem item = List(manager).Single();

            Assert.True(Wait(report => manager.InstallSoftwareItem(ref item, report)));
            // Putting the shutdown off stores its enum name under NeedRebootOrShutDown.
            manager.RestartOrShutdownLater();
            // The hub tile compares the value with this name.
            Assert.Equal(RestartShutDown.ShutDown.ToString(), VCCommonFunc.GetRegistryValue("NeedRebootOrShutDown"));
            // Restart_ContinueToInstall is reported to the handler as Restart.
            manager.ShowRebootOrShutDownDiaglog(RestartShutDown.Restart_ContinueToInstall);
            Assert.Equal(new List<RestartShutDown> { RestartShutDown.ShutDown, RestartShutDown.Restart }, _restarts);
        }

        [Fact]
        public void AFailingOrMissingInstallerAndAnUninstallerTheCatalogDoesNotNameEndUnsuccessful()
        {
            // An installer that exits with code 3 fails, and so does one whose setup.sh is
            // deleted.
            Program("Broken", "exit 3");
            Program("Missing", "exit 0");
            File.Delete(Path.Combine(_folder, "Missing", "setup.sh"));
            string foreign = Path.Combine(_folder, "foreign.sh");
            Script(foreign, "exit 0");
            ISoftwareManager manager = Manager();
            ObservableCollection<SoftwareItem> list = List(manager);
            SoftwareItem broken = list.Single(s => s.Id == "Broken");
            SoftwareItem missing = list.Single(s => s.Id == "Missing");

            Assert.False(Wait(report => manager.InstallSoftwareItem(ref broken, report)));
            Assert.False(Wait(report => manager.InstallSoftwareItem(ref missing, report)));
            // foreign.sh exits 0 but is not the uninstaller the catalog names, so the uninstall is
            // still reported as failed.
            broken.UninstallAppCommand = foreign;
            Assert.False(Wait(report => manager.UninstallSoftwareItem(ref broken, report)));
            Assert.Equal(new[] { false, false, false }, _completed);
            Assert.False(broken.IsInstalled);
        }

        [Fact]
        public void ABrokenCatalogFailsTheCheckAndListsNothing()
        {
            Program("Paint", "exit 0");
            ISoftwareManager manager = Manager();
            Assert.True(manager.ValidDatabase());
            // Drops a table the validity check needs.
            SQLiteHelper.ExecuteNonQuery("DROP TABLE SoftwareLocalization");
            Assert.False(manager.ValidDatabase());
            Assert.Empty(List(manager));

            // A check before the catalog is made leaves it to be made.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(_folder, "later"));
            Assert.False(manager.ValidDatabase());
            new SoftwareInformationFactory().CreateAllTables();
            Assert.True(manager.ValidDatabase());
        }
    }
}
