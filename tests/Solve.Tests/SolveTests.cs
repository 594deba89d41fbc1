/*
 * Exercises the troubleshooter hub's business layer and its list view models in a composed MEF
 * container. windir points at a temp folder, so the Windows tools the hub launches are shell
 * scripts that log their command lines. The constructor also subscribes to UIEvent messages, so
 * tests can read, in order, the targets the view models publish. Dispose removes the temp folder
 * and any contacts file a test wrote. The tests cover the categories listed with and without
 * msdt.exe, the arguments each run passes, the hide and show events around a run, and the quick
 * links driven by the registry and the contacts file.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ContactAndSupportBL;
using Microsoft.Win32;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;
using SolveAPI;
using SolveAPI.Entities;
using SolveBL;
using SolvePL.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolveTests
{
    /// <summary>
    /// xUnit builds one instance per test and disposes it afterwards, so each test gets its own
    /// windir folder and UI event queue.
    /// </summary>
    public class TroubleshooterHubTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a folder name
        /// no other test shares.
        /// </summary>
        private readonly string _windows = Path.Combine(Path.GetTempPath(), "SolveTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The contacts file lives in the localization language folder, outside the temp tree, so
        /// Dispose deletes it separately; File.Delete does nothing when it is absent.
        /// </summary>
        private readonly string _contactsFile = Path.Combine(new LocalizationSupport().GetLangPath(), ContactAndSupport.CONTACTS_FILE_NAME);
        /// <summary>
        /// Filled from the pub-sub callback and drained by NextUIEvent, which can block until an
        /// event arrives.
        /// </summary>
        private readonly BlockingCollection<string> _uiEvents = new BlockingCollection<string>();

        public TroubleshooterHubTests()
        {
            Directory.CreateDirectory(Path.Combine(_windows, "System32"));
            // Tests put tools under this folder's System32 and expect the hub to find them there,
            // which rests on this variable.
            Environment.SetEnvironmentVariable("windir", _windows);
            // Only the event target is kept, and NextUIEvent returns these strings in the order
            // they were published.
            CrossModuleCommunication<UIEvent>.Subscribe(e => _uiEvents.Add(e.EventTarget));
        }

        public void Dispose()
        {
            Directory.Delete(_windows, true);
            File.Delete(_contactsFile);
        }

        /// <summary>The hub's business layer with the list pages' view models, as the shell composes them (the pages themselves are WPF).</summary>
        private static CompositionContainer Compose()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILogger).Assembly), new AssemblyCatalog(typeof(ContactAndSupport).Assembly),
                new AssemblyCatalog(typeof(Solve).Assembly), new TypeCatalog(typeof(TroubleshootersBaseViewModel), typeof(TopicActionItem),
                    typeof(NetworkListViewModel), typeof(SystemListViewModel), typeof(StorageListViewModel)));
            // The true argument asks for a thread-safe container.
            var container = new CompositionContainer(catalog, true);
            // Each Compose replaces the global application service, so a test must compose before
            // anything asks AppCore for a service.
            AppCore.ApplicationService = new ContainerApplicationService(container);
            return container;
        }

        /// <summary>A Windows tool stood in by a script that notes each command line it gets in the file returned.</summary>
        private static string WriteTool(string path)
        {
            string notes = path + ".args";
            // The script appends all its arguments as one line to the .args file and exits with
            // status 3; a launch with no arguments leaves an empty line, as the control-center
            // test expects.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" >> '" + notes + "'\nexit 3\n");
            // Waits for chmod, so the script is executable before any test launches it.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return notes;
        }

        private string NextUIEvent()
        {
            string target;
            // Waits up to ten seconds; null means nothing arrived in time, so the calling assert
            // fails on a mismatch instead of hanging.
            return _uiEvents.TryTake(out target, 10000) ? target : null;
        }

        private static string[] WaitForLines(string file, int count)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, until the file exists with at
            // least count lines. After that it reads the file anyway, which throws if the file was
            // never written.
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < count); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllLines(file);
        }

        [Fact]
        public void TheListPagesShowTheTroubleshootersOfTheirCategory()
        {
            // With msdt.exe present the hub lists its categories; the third test shows that
            // nothing is listed without it.
            WriteTool(Path.Combine(_windows, "System32", "msdt.exe"));
            var container = Compose();

            // The order of the names is part of the check.
            Assert.Equal(new[] { "Input", "Storage", "Applications", "Network", "System" }, container.GetExportedValue<ISolve>().GetCategories().Select(c => c.Name));
            var network = container.GetExportedValue<NetworkListViewModel>();
            Assert.Equal("07.00_Section_1", network.FilterPluginTitle);
            Assert.Equal(new[] { "Internet Connections", "Shared Folders", "Network Adapter", "Incoming Connections", "HomeGroup" }, network.Collection.Select(t => t.Topic));
            Assert.Equal("NetworkDiagnosticsWeb", network.Collection[0].Action);
            // Only the fourth network troubleshooter, Incoming Connections, asks for elevation.
            Assert.Equal(new[] { false, false, false, true, false }, network.Collection.Select(t => t.ElevationRequired));
            Assert.Equal(new[] { "Performance", "System Maintenance", "Power", "Windows Update" }, container.GetExportedValue<SystemListViewModel>().Collection.Select(t => t.Topic));
            Assert.Equal(3, container.GetExportedValue<StorageListViewModel>().Collection.Count);
        }

        [Fact]
        public void ATopicRunsItsPackInMsdtAndCompletes()
        {
            string runs = WriteTool(Path.Combine(_windows, "System32", "msdt.exe"));
            // Collection[0] is Internet Connections, whose action the previous test shows is
            // NetworkDiagnosticsWeb.
            TopicActionItem topic = Compose().GetExportedValue<NetworkListViewModel>().Collection[0];

            // The first command runs the pack as it is; the second hides the list, lets the user
            // confirm each fix, and shows the list again when msdt has closed.
            topic.ExecuteTopic.Execute("fix");
            // The first command passes only /id and the pack's action.
            Assert.Equal(new[] { "/id NetworkDiagnosticsWeb" }, WaitForLines(runs, 1));
            topic.ExecuteTopic2.Execute("fix");
            Assert.Equal(new[] { "hide", "show" }, new[] { NextUIEvent(), NextUIEvent() });
            // Read directly, because show is published after msdt has closed, and by then the
            // script has written its second line.
            Assert.Equal("/id NetworkDiagnosticsWeb /custom", File.ReadAllLines(runs)[1]);

            // A topic that isn't listed closes its dialog and runs with no completion to call.
            topic.ViewModel.Param = "NoList";
            topic.ExecuteTopic2.Execute("fix");
            // The third run has no /custom, so the unlisted topic runs the pack as it is.
            Assert.Equal("/id NetworkDiagnosticsWeb", WaitForLines(runs, 3)[2]);
            // After the second run's hide and show, the next event published is the dialog's close
            // target.
            Assert.Equal("NotListed_Close", NextUIEvent());
        }

        [Fact]
        public void WithoutMsdtNothingIsListedAndARunStillCompletes()
        {
            // No msdt.exe is written, so the System32 folder stays empty.
            var container = Compose();

            Assert.Empty(container.GetExportedValue<ISolve>().GetCategories());
            Assert.Empty(container.GetExportedValue<NetworkListViewModel>().Collection);

            // A run that can't start still ends, so the list hidden for it comes back.
            var topic = container.GetExportedValue<TopicActionItem>();
            topic.TroubleshooterEntity = new TroubleshooterEntity { Name = "Internet Connections", Action = "NetworkDiagnosticsWeb" };
            topic.ViewModel = container.GetExportedValue<TroubleshootersBaseViewModel>();
            topic.ViewModel.Param = "fix";
            topic.ExecuteTopic2.Execute("fix");
            Assert.Equal(new[] { "hide", "show" }, new[] { NextUIEvent(), NextUIEvent() });
        }

        [Fact]
        public void TheQuickLinksFollowTheControlCenterAndTheContacts()
        {
            var solve = Compose().GetExportedValue<ISolve>();
            // The event may be set from any thread that ends a launch; each wait below allows ten
            // seconds.
            var finished = new ManualResetEventSlim();
            solve.VCCFinishEvent += finished.Set;

            // Not installed: the link is hidden, and a launch still ends.
            Assert.False(solve.IsVCCInstalled());
            solve.LaunchVCC();
            Assert.True(finished.Wait(10000));

            string controlCenter = Path.Combine(_windows, "ControlCenter.exe");
            string runs = WriteTool(controlCenter);
            // Stores the tool's path under the local-machine key that the hub reads, after which
            // it reports the tool as installed.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Care").SetValue("VCCPath", controlCenter);
            Assert.True(solve.IsVCCInstalled());
            // Reset so the next wait sees only the second launch.
            finished.Reset();
            solve.LaunchVCC();
            Assert.True(finished.Wait(10000));
            // One empty line means the tool was started once with no arguments.
            Assert.Equal(new[] { string.Empty }, File.ReadAllLines(runs));

            // Both links stay hidden while the contacts file is absent.
            Assert.False(solve.IsPELVOVANManualVisible());
            Assert.False(solve.IsSupportVisible());
            Directory.CreateDirectory(Path.GetDirectoryName(_contactsFile));
            // Visibility changes here without recomposing, so each check below reads the contacts
            // file when it is called; a manual entry with a link and a support website are enough
            // to show both links.
            File.WriteAllText(_contactsFile, "<Contacts><MyPELVOVAN><Contact Id='Manual' LinkUrl='manual/index.html'/></MyPELVOVAN>" +
                "<SupportSection><SupportWebsite>http://support.invalid/site</SupportWebsite></SupportSection></Contacts>");
            Assert.True(solve.IsPELVOVANManualVisible());
            Assert.True(solve.IsSupportVisible());
        }
    }
}
