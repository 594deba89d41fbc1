/*
 * Composes the update plug-in through MEF from two assembly catalogs and points it at a fresh
 * ProgramData folder and a local file server. The tests then drive it through its IUpdate export
 * and helpers: listing updates from the agent's XML update list, installing the ticked ones, the
 * automatic run, merging check results, keeping settings, and answering cross-module messages.
 * xUnit builds one UpdateFixture for the test class, and every test shares it. So each test
 * rewrites the update list through List, which also deletes the agent's History.xml and
 * Settings.xml. The fixture sets process-wide environment variables and registry-backed state that
 * a concurrent test would disturb.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI.DataContract;
using ManageMyUpdateBL;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs.PELVOVANUpdate;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using SelfHealAPI;
using VUAgentLib;
using TestShared;
using Xunit;

// Mono boxes the items of an enum array as their number when they are enumerated, so expected enum
// sequences are lists.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManageMyUpdateTests
{
    /// <summary>
    /// The update plug-in as the shell composes and starts it (the shell hosts the update status
    /// and event services, so their calls land in its UpdateSoftwareManager), with the
    /// administrative service served in process as its host would serve it. The update agent is
    /// the stand-in, working from an update list whose files are served on 127.0.0.1; the
    /// self-heal catalog's address (Configuration.xml beside the program) is there too, and has no
    /// catalog for this machine.
    /// </summary>
    public class UpdateFixture : IDisposable
    {
        /// <summary>
        /// Base address of the local server; the self-heal and download addresses are built by
        /// appending "selfheal/" or "vu/" to it.
        /// </summary>
        public readonly string Url;
        public readonly string AgentFolder;
        /// <summary>
        /// Served is keyed by request path with a leading slash, matching the part of a DownloadURL
        /// after Url, so adding "/vu/x" here is what makes Url + "vu/x" downloadable.
        /// </summary>
        public readonly Dictionary<string, byte[]> Served;
        public readonly CompositionContainer Container;
        private readonly LocalFileServer _server = new LocalFileServer();
        /// <summary>
        /// Written beside the test binaries in the constructor and deleted in Dispose.
        /// </summary>
        private readonly string _configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");

        public UpdateFixture()
        {
            // A unique folder per fixture, so runs don't share agent state; ProgramData is
            // replaced for the whole process, so paths the plug-in derives from it during the run
            // fall inside this folder.
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ProgramData", data);
            AgentFolder = Path.Combine(data, "Agent");
            Directory.CreateDirectory(AgentFolder);
            // List saves to the path held in this same variable, so the agent and the tests always
            // look at one update list.
            Environment.SetEnvironmentVariable(MiteVelObjectClass.UPDATE_LIST_SETTING, Path.Combine(AgentFolder, "UpdateList.xml"));

            Url = _server.Url;
            Served = _server.Served;
            // Each of the five region suffixes gets the same self-heal address, so whichever one
            // the code reads resolves to the local server.
            File.WriteAllText(_configFile, "<Configuration><SelfHeal>" + string.Concat(new[] { "VOU", "VOAP", "VOJ", "VOE", "VOC" }
                .Select(r => "<urlOfSelfHealIn" + r + " value=\"" + Url + "selfheal/\"/>")) + "</SelfHeal></Configuration>");

            // Set before composing, so parts that read the host process during composition or
            // initialization see it.
            AppCore.HostProcess = VCHostProcess.NorlaLia;
            // The second argument makes the container thread-safe, which matters because installs
            // report back from other threads.
            Container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationService).Assembly), new AssemblyCatalog(typeof(UpdateSoftwareManager).Assembly)), true);
            // Code that resolves services through AppCore then reaches this same container.
            AppCore.ApplicationService = new ContainerApplicationService(Container);
            // The admin service contract is exported as the container's own UpdateVCAdminManager,
            // so admin calls stay in process instead of going to a separate host.
            Container.ComposeExportedValue<IUpdateVCAdminServiceContract>(Container.GetExportedValue<UpdateVCAdminManager>());
            // Runs last, once every export above is in place, so each module finds its
            // dependencies when initialized.
            Container.GetExportedValue<ModuleInitializer>().Initialize(Container.GetExports<IModuleInit>().ToList());
        }

        /// <summary>The agent's update list: &lt;Update ID Kind&gt; elements with the update's fields.</summary>
        public void List(params XElement[] updates)
        {
            // Clears the agent's history and saved settings left by an earlier test; deleting a
            // file that isn't there does nothing.
            foreach (string state in new[] { "History.xml", "Settings.xml" })
            {
                File.Delete(Path.Combine(AgentFolder, state));
            }
            // Replaces the whole update list, so only the updates passed in exist for the next
            // check.
            new XElement("VUAgent", new XAttribute("AutoUpdateInterval", 7), updates).Save(Environment.GetEnvironmentVariable(MiteVelObjectClass.UPDATE_LIST_SETTING));
        }

        /// <summary>An update whose file is served at vu/file (a program that exits with 0) unless file is missing.</summary>
        public XElement Update(string id, string kind, string name, string file, string restart = "0", string smid = "")
        {
            // FileSize is always this program's length, whether or not the file is served.
            byte[] installer = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClearRegistry.exe"));
            // A file name beginning with "Missing" is never served, so its download fails; the
            // first test relies on this for U2.
            if (!file.StartsWith("Missing"))
            {
                Served["/vu/" + file] = installer;
            }
            return new XElement("Update", new XAttribute("ID", id), new XAttribute("Kind", kind),
                new XElement("Name", name), new XElement("Summary", name + " update"), new XElement("SMID", smid),
                new XElement("FileSize", installer.Length), new XElement("DownloadURL", Url + "vu/" + file),
                new XElement("DetailURL", Url + "vu/" + id + ".html"), new XElement("Priority", "High"),
                new XElement("InstallRebootOrShutdown", restart), new XElement("AutoInstall", "1"), new XElement("Bounding", "0"));
        }

        public List<string> History(string field)
        {
            string history;
            // The agent returns its history as an XML string; each Update element becomes
            // "ID:value", e.g. "U1:0" for field "Result".
            new MiteVelObjectClass().GetUpdateHistory(out history);
            return XElement.Parse(history).Elements("Update").Select(u => (string)u.Element("ID") + ":" + (string)u.Element(field)).ToList();
        }

        public void Dispose()
        {
            _server.Dispose();
            // The temporary ProgramData folder is not removed here, only the configuration file
            // beside the program.
            File.Delete(_configFile);
        }
    }

    public class ManageMyUpdateTests : IClassFixture<UpdateFixture>
    {
        private readonly UpdateFixture _f;
        private readonly IUpdate _update;

        public ManageMyUpdateTests(UpdateFixture fixture)
        {
            _f = fixture;
            // xUnit builds a new test class per test, but the fixture and its container are the
            // same each time.
            _update = _f.Container.GetExportedValue<IUpdate>();
        }

        [Fact]
        public void TheTickedUpdatesAreDownloadedFromTheAgentInstalledAndReportedBackToTheListWithTheRestartTheyNeed()
        {
            // Of these five, the assertion below shows that S1, with its SMID, and A1, of kind
            // AutoUpdate, are not offered to the user.
            _f.List(_f.Update("U1", "Update", "Audio Driver", "AudioSetup.exe", restart: "1", smid: "AUD"),
                _f.Update("U2", "Update", "Camera Utility", "Missing.exe"),
                _f.Update("N1", "NewSoftware", "Music Player", "Player.exe"),
                _f.Update("S1", "Update", "PELVOVAN Care", "Care.exe", smid: "MiteVel"),
                _f.Update("A1", "AutoUpdate", "Wireless LAN", "Wlan.exe"));
            bool listed = false;
            // The assertion right after relies on the callback having run before
            // GetAvailableUpdates returns.
            _update.GetAvailableUpdates(ok => listed = ok);
            Assert.True(listed);
            Assert.Equal(new[] { "Audio Driver", "Camera Utility", "Music Player" }, _update.UpdateSoftware.Select(u => u.Name).OrderBy(n => n));

            var states = new List<SoftwareUpdateState>();
            UpdateSoftwareItem audio = _update.UpdateSoftware.Single(u => u.Id == "U1");
            // Records every State change of U1; Distinct below collapses repeated reports of the
            // same state.
            audio.Status.PropertyChanged += (sender, e) => { if (e.PropertyName == "State") states.Add(audio.Status.State); };
            var restart = new List<RestartShutDown>();
            var restartAsked = new ManualResetEvent(false);
            // The restart request can arrive after the completion callback, so both are waited for
            // separately.
            _update.OnNotifyShutdownRestartedNeededEvent += (sender, e) => { restart.Add(e.RestartOrShutDown); restartAsked.Set(); };
            var published = new List<string>();
            // Collects every command-line parameter published across modules, to see that
            // "-historychanged" is announced after an install.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(xme => published.AddRange(xme.CommandLineParameters));

            List<UpdateSoftwareItem> list = _update.UpdateSoftware;
            foreach (UpdateSoftwareItem item in list)
            {
                // Everything but N1 is ticked, so N1 must stay Available.
                item.CheckedUpdate = item.Id != "N1";
            }
            bool? allInstalled = null;
            var done = new ManualResetEvent(false);
            _update.GetUpdatesInProgress(ref list, ok => { allInstalled = ok; done.Set(); });
            // Up to 60 s for the batch and a further 10 s for the restart request.
            Assert.True(done.WaitOne(60000) && restartAsked.WaitOne(10000));

            // U2's file is not on the server: its download fails, and so does the batch.
            Assert.False(allInstalled);
            // U1 installs, U2 fails at download, N1 is untouched because it was not ticked.
            Assert.Equal(new List<SoftwareUpdateState> { SoftwareUpdateState.Installed, SoftwareUpdateState.Failed, SoftwareUpdateState.Available },
                new[] { "U1", "U2", "N1" }.Select(id => _update.UpdateSoftware.Single(u => u.Id == id).Status.State));
            Assert.Equal(new List<SoftwareUpdateState> { SoftwareUpdateState.Queued, SoftwareUpdateState.Downloading, SoftwareUpdateState.Installing, SoftwareUpdateState.Installed }, states.Distinct());
            Assert.Equal(new List<RestartShutDown> { RestartShutDown.Restart }, restart);
            Assert.Contains("-historychanged", published);
            // Only the successful install reaches the agent's history, with result "0".
            Assert.Equal(new[] { "U1:0" }, _f.History("Result"));
            MiteVelToolkit.APIs.SoftwareData installed = new HistoryBL.VUHistory().GetUpdateHistory().Single();
            Assert.Equal(new object[] { "Audio Driver", "0", MiteVelToolkit.APIs.SoftwareDataMethod.Manual }, new object[] { installed.Name, installed.Status, installed.InstalledMethod });

            // What is installed is no longer offered.
            _update.CheckAndRefreshAvailableUpdates(ok => listed = ok);
            Assert.Equal(new[] { "Camera Utility", "Music Player" }, _update.UpdateSoftware.Select(u => u.Name).OrderBy(n => n));
        }

        [Fact]
        public void TwoSessionsOfTheStatusServiceReportingAtOnceEachWriteIntoTheirOwnUpdate()
        {
            _f.List(_f.Update("P1", "Update", "Printer Driver", "Printer.exe"), _f.Update("P2", "Update", "Touchpad Driver", "Touchpad.exe"));
            _update.GetAvailableUpdates(ok => { });

            // The status service makes one instance for each client's session, as WCF does.
            var first = new UpdateStatusData();
            // Two instances, as two client sessions would hold; each setter must use the EPID set
            // on its own instance, so P1 gets 10 and P2 gets 20.
            var second = new UpdateStatusData();
            first.EPID = "P1";
            second.EPID = "P2";
            first.DownloadAmount = 10;
            second.DownloadAmount = 20;
            Assert.Equal(new[] { 10.0, 20.0 }, new[] { "P1", "P2" }.Select(id => _update.UpdateSoftware.Single(u => u.Id == id).Status.DownloadAmount));
        }

        [Fact]
        public void TheAutomaticRunInstallsTheAgentsAutomaticUpdatesInRestartOrderAndLeavesTheUsersOwnOnes()
        {
            _f.List(_f.Update("U1", "Update", "Audio Driver", "AudioSetup.exe"), _f.Update("A1", "AutoUpdate", "Wireless LAN", "Wlan.exe"));
            var done = new ManualResetEvent(false);
            _update.OnUpdateSuccessedEvent += (sender, e) => done.Set();
            // The same switch the shell would pass on its command line starts the automatic run.
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-autoupdate" } });
            Assert.True(done.WaitOne(60000));
            // Only A1 (kind AutoUpdate) is installed; U1, a user update, is left, and history
            // holds just "A1:0".
            Assert.Equal(new[] { "A1:0" }, _f.History("Method"));

            Func<string, RestartShutDown, bool, UpdateSoftwareItemContract> item = (id, restart, manual) =>
                new UpdateSoftwareItemContract { Id = id, InstallRestartOrShutdown = restart, IsManualUpdate = manual, InstallSize = 1 };
            // Sort trace: the manual M comes first, then by restart need None (P), Restart (R),
            // ShutDown (S), giving "M P R S".
            var queue = new List<UpdateSoftwareItemContract> { item("S", RestartShutDown.ShutDown, false), item("R", RestartShutDown.Restart, false), item("M", RestartShutDown.None, true), item("P", RestartShutDown.None, false) };
            var utilities = new Utilities();
            utilities.SortInstallQueue(ref queue);
            Assert.Equal("M P R S", string.Join(" ", queue.Select(u => u.Id)));
            // Manual items are dropped from the automatic list, leaving "P R S", and the call
            // reports true.
            Assert.True(utilities.GetAutoInstallList(ref queue));
            Assert.Equal("P R S", string.Join(" ", queue.Select(u => u.Id)));
        }

        [Fact]
        public void ACheckMergesWhatIsOfferedIntoTheListExpiresWhatIsNotAndKeepsTheUsersTicks()
        {
            Func<string, UpdateSoftwareItem> item = id => new UpdateSoftwareItem { Id = id, Name = id, CheckedUpdate = true };
            var list = new List<UpdateSoftwareItem> { item("Gone"), item("Kept"), item("Done") };
            list[1].Status.State = SoftwareUpdateState.Downloading;
            list[2].Status.State = SoftwareUpdateState.DownloadCompleted;
            var utilities = new Utilities();
            // Care carries an SMID and is not added to the list.
            var found = new List<UpdateSoftwareItem> { item("Kept"), item("New"), new UpdateSoftwareItem { Id = "Care", Name = "Care", SMID = "MiteVel" } };
            // Trace: Gone is not found and removed; Kept is found and reset from Downloading to
            // Available; Done is not found but, DownloadCompleted, stays as Downloaded; New is
            // appended as Available.
            utilities.AddItemToSoftwareList(found, ref list);
            Assert.Equal("Kept Done New", string.Join(" ", list.Select(u => u.Id)));
            Assert.Equal(new List<SoftwareUpdateState> { SoftwareUpdateState.Available, SoftwareUpdateState.Downloaded, SoftwareUpdateState.Available }, list.Select(u => u.Status.State));

            // The tick state is saved under the self-heal folder, which must exist first.
            Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
            utilities.SaveUpdateCheckStatus(new ManageMyUpdateAPI.UpdateAPI.CheckedUpdateChangeEventArgs { EPID = "New", CheckUpdate = false });
            utilities.GetUpdatesCheckStatus(ref list);
            // Only New was unticked, so the reload gives true, true, false in list order.
            Assert.Equal(new[] { true, true, false }, list.Select(u => u.CheckedUpdate));
        }

        [Fact]
        public void TheSettingsAreKeptAcrossARestartAndHandedToTheAgentButNotInAuditMode()
        {
            // The shipped defaults live under the language path; the user's saved copy lives under
            // program data.
            string defaults = Path.Combine(new LocalizationSupport().GetLangPath(), "Config", "UpdateSetting.config");
            string saved = Path.Combine(VCPathManager.VCProgramDataPath, "Config", "UpdateSetting.config");
            Directory.CreateDirectory(Path.GetDirectoryName(defaults));
            File.WriteAllText(defaults, "<Settings><SoftwareUpdateSetting><AutoInstallUpdates value='true'/><AutoInstallOnlyCriticalUpdates value='true'/>" +
                "<MiteVelUpdates value='false'/><EnableSelfUpdate value='true'/></SoftwareUpdateSetting></Settings>");
            try
            {
                var manager = _f.Container.GetExportedValue<IUpdateConfigSettingManager>();
                // One object serves both setting interfaces, so a save through either is seen
                // through both.
                Assert.Same(manager, _f.Container.GetExportedValue<ISelfHealConfigSettingManager>());
                Func<SelfHealConfigSettings, bool[]> flags = s => new[] { s.AutoInstallUpdates, s.AutoInstallOnlyCriticalUpdates, s.MiteVelUpdates, s.EnableSelfUpdate };
                Func<bool[]> agent = () => Enumerable.Range(0, 3).Select(i => { bool value; new MiteVelObjectClass().GetUpdateSetting(i, out value); return value; }).ToArray();

                Assert.Equal(new[] { true, true, false, true }, flags(manager.GetConfigSetting()));
                // AutoInstallOnlyCriticalUpdates is not set here, so it is saved as false.
                manager.SaveConfigSetting(new UpdateConfigSettings { AutoInstallUpdates = false, MiteVelUpdates = true, EnableSelfUpdate = false });
                // A new manager reads the saved file, proving the save persisted.
                Assert.Equal(new[] { false, false, true, false }, flags(new UpdateConfigSettingMgr().GetConfigSetting()));
                Assert.Equal(new[] { false, false, false }, agent());
                // Restore returns the shipped defaults; Cancel then returns what was last saved.
                Assert.Equal(new[] { true, true, false, true }, flags(manager.RestoreConfigSetting()));
                Assert.Equal(new[] { false, false, true, false }, flags(manager.Cancel()));

                // Writing under HKLM needs an elevated process; AuditInProgress 1 puts the manager
                // in audit mode.
                Registry.LocalMachine.CreateSubKey(@"SYSTEM\Setup").SetValue("AuditInProgress", 1, RegistryValueKind.DWord);
                var audit = new UpdateConfigSettingMgr();
                audit.SaveConfigSetting(new UpdateConfigSettings { AutoInstallUpdates = true });
                // The audit-mode save is visible on that manager, yet after the key is removed it
                // reads back the earlier file values, so nothing was written to disk.
                Assert.Equal(new[] { true, false, false, false }, flags(audit.GetConfigSetting()));
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\Setup");
                Assert.Equal(new[] { false, false, true, false }, flags(audit.GetConfigSetting()));
            }
            finally
            {
                // Removes both copies so later runs start from no settings.
                File.Delete(defaults);
                File.Delete(saved);
            }
        }

        [Fact]
        public void TheSwitchesAndQuestionsOfTheOtherPartsAreAnsweredInTheShell()
        {
            Func<string, object> ask = question =>
            {
                object answer = null;
                // Single asserts that exactly one plug-in answers each question.
                CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(new QueryMiteVelSelfUpdateXME { EventTarget = question }, replies => answer = replies.Single().PluginReply);
                return answer;
            };
            Action<string> publish = parameter => CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { parameter } });

            // No self update is found where the agent's self-update library is missing: the update list may open.
            publish("-selfupdatecheck");
            // Without the agent's self-update library, the check gives up: not checking, Failed,
            // and no restart prompt.
            Assert.Equal(new object[] { false, SelfUpdateStatus.Failed, false }, new[] { ask("CheckingSelfUpdate"), ask("SelfUpdateAvailable"), ask("RestartLaterPrompt") });

            var restart = new List<RestartShutDown>();
            _update.OnNotifyShutdownRestartedNeededEvent += (sender, e) => restart.Add(e.RestartOrShutDown);
            // A pending shutdown in the registry makes the prompt question true and the prompt
            // switch raise ShutDown.
            VCCommonFunc.SetRegistryValue("NeedRebootOrShutDown", "ShutDown");
            try
            {
                Assert.Equal(true, ask("RestartLaterPrompt"));
                publish("-restartlaterprompt");
                Assert.Equal(new List<RestartShutDown> { RestartShutDown.ShutDown }, restart);
            }
            finally
            {
                // Removed even when an assertion fails, so later tests see no pending restart.
                VCCommonFunc.DeleteRegistryValue("NeedRebootOrShutDown");
            }

            // While the agent updates itself the update page's buttons are off.
            _f.List(_f.Update("U1", "Update", "Audio Driver", "AudioSetup.exe"));
            var buttons = new List<bool>();
            var back = new ManualResetEvent(false);
            // Records each disable flag; the first enable releases the wait.
            _update.OnChangeUpdateBtnStateWhileVSSUEventHandler += (sender, e) => { buttons.Add(e.disable); if (!e.disable) back.Set(); };
            publish("-vssurunning");
            Assert.True(back.WaitOne(10000));
            // The buttons are turned off once and then back on once.
            Assert.Equal(new[] { true, false }, buttons);
        }
    }
}
