/*
 * Integration tests that start the plug-in host in the test process through a harness subclass and
 * check three behaviours end to end: the tray menu entries and what clicking them launches, the
 * import of an installer log into the learn catalog, and the updater's download of knowledge and
 * scripts from a local HTTP server. Each test first prepares its inputs on disk (configuration,
 * catalog tables, installer log, contacts file, knowledge file), then starts the host, acts, polls
 * and asserts, and shuts the host down in a finally block. Parallel test runs are turned off for
 * the assembly because the tests change process-wide state such as environment variables, files in
 * the base folder, registry values and static helper folders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using LearnAPI;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Solution.ServiceCore.Helpers;
using Solution.Updater.Model;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Software.Tests
{
    public class SoftwareTests
    {
        /// <summary>
        /// Returns a fresh, empty folder under the temp path, named by a new GUID, so each caller
        /// gets its own location; nothing in these tests removes it afterwards.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The tray (the host that runs without elevation) with the given plug-ins.</summary>
        internal class TrayHost : VCAppHarness
        {
            /// <summary>
            /// The overrides below read both fields, so the constructor assigns them before it
            /// calls Run.
            /// </summary>
            private readonly Type[] _modules;
            private readonly MiteVelToolkit.ContextMenuLaunchApp.ILaunchApp _launcher;

            /// <summary>
            /// Overload for hosts that need no launch service; it passes null, so
            /// BeforePluginInitialization composes nothing.
            /// </summary>
            public TrayHost(Type[] modules, params string[] plugins) : this(modules, null, plugins)
            {
            }

            /// <summary>
            /// modules: module classes of a plug-in whose screens MEF can't read here (WPF), taken
            /// alone. launcher, when given, is the launch service, composed before the modules start
            /// (MEF's recomposition races with their threads).
            /// </summary>
            public TrayHost(Type[] modules, MiteVelToolkit.ContextMenuLaunchApp.ILaunchApp launcher, params string[] plugins)
            {
                _modules = modules;
                _launcher = launcher;
                // Plug-ins load from the test's own output folder with InitializePlugins set, and
                // the log goes to Software.log.
                var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "Software.log" };
                foreach (string plugin in plugins)
                {
                    // Each named plug-in is added for the BL aspect only, in the order given.
                    startInfo.Plugins.Add(new SimplePluginDefinition(plugin, Aspect.BL));
                }
                // Run comes last, so the host starts with the fields above already in place.
                Run(startInfo);
            }

            protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
            {
                // Adds the given module types as a type catalog; an empty array, as in the learn
                // test, adds an empty catalog.
                catalog.Catalogs.Add(new TypeCatalog(_modules));
            }

            protected override void ConfigureHost()
            {
                // Marks the process as one that runs without elevation, which matches the tray
                // role of this host.
                AppCore.HostProcess = VCHostProcess.PrivilegeNotRequired;
            }

            protected override void BeforePluginInitialization()
            {
                // Exports the launcher before plug-ins initialize, so modules that import it find
                // it at start-up; with no launcher nothing is composed.
                if (_launcher != null) Container.ComposeExportedValue(_launcher);
            }
        }

        /// <summary>
        /// Builds a catalog row for the given id. Every public string property is set to empty
        /// first, so no string column is null; then the id, a release id of the id plus "-1" (Paint
        /// gives Paint-1) and both flags are set.
        /// </summary>
        internal static SoftwareInformation Software(string smid)
        {
            var item = new SoftwareInformation();
            foreach (var property in typeof(SoftwareInformation).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                property.SetValue(item, string.Empty);
            }
            item.SMID = smid;
            item.ReleaseID = smid + "-1";
            item.READFlag = true;
            item.UpdateFlag = true;
            return item;
        }

        /// <summary>
        /// Builds one ChangeItem element of the installer log, with en_US file names derived from
        /// the id: Change("Paint", "Add", "paint.wmv") names Paint.xml, Paint.htm, Paint.png and
        /// the movie paint.wmv.
        /// </summary>
        private static string Change(string smid, string operation, string movie)
        {
            return "<ChangeItem SMID=\"" + smid + "\" Operation=\"" + operation + "\"><Language code=\"en_US\"><LearnXML>" + smid
                + ".xml</LearnXML><Content>" + smid + ".htm</Content><Background>" + smid + ".png</Background><Movie>" + movie
                + "</Movie></Language></ChangeItem>";
        }

        /// <summary>
        /// Launch service that records each call as the application and arguments joined by one
        /// space, reports success and starts nothing.
        /// </summary>
        private class Launcher : MiteVelToolkit.ContextMenuLaunchApp.ILaunchApp
        {
            public readonly List<string> Launched = new List<string>();

            public bool LaunchApplication(string application, string arguments)
            {
                Launched.Add(application + " " + arguments);
                return true;
            }
        }

        [Fact]
        public void TheTrayOffersTheSoftwareHubsLinksWhereTheSettingEnablesThem()
        {
            // Written before the host starts, so it is present when the plug-in starts; the
            // finally block deletes it.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"),
                "<Configuration><ManageMyUpdate><EnableGURU value=\"true\"/></ManageMyUpdate></Configuration>");
            var menus = new List<MiteVelToolkit.ContextMenuLaunchApp.TrayMenuItem[]>();
            // Keeps a copy of each menu the tray publishes; the lock guards the list, which the
            // handler may fill from another thread while the test polls it.
            EventHandler<MiteVelToolkit.ContextMenuLaunchApp.TrayMenuItemCollection> changed = (sender, e) => { lock (menus) menus.Add(e.MenuItems.ToArray()); };
            MiteVelToolkit.ContextMenuLaunchApp.TrayIconManager.MenuChanged += changed;
            var launcher = new Launcher();
            // The hub plug-in's module type is loaded by name and passed as a module, and the
            // recording launcher is composed before the modules start.
            var host = new TrayHost(new[] { Type.GetType("SoftwareHubPL.SoftwareHubPlugIn, SoftwareHubPL", true) }, launcher);
            try
            {
                // Polls up to 50 times at 100 ms, about five seconds, until at least three menu
                // updates have arrived; the last one is then taken as the final menu.
                for (int i = 0; i < 50 && menus.Count < 3; i++) Thread.Sleep(100);
                var menu = menus.Last();
                // The three entries carry orders 90, 100 and 110, and clicking them in that order
                // must launch the updates, software and messages views.
                Assert.Equal(new[] { 90, 100, 110 }, menu.Select(m => m.Order));
                foreach (var item in menu) item.ClickAction();
                Assert.Equal(new[] { "NorlaLia.exe -updates", "NorlaLia.exe -software", "NorlaLia.exe ViewMessages" }, launcher.Launched);
            }
            finally
            {
                // The event is static, so without this line the handler would stay subscribed into
                // later tests.
                MiteVelToolkit.ContextMenuLaunchApp.TrayIconManager.MenuChanged -= changed;
                host.Shutdown();
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"));
            }
        }

        [Fact]
        public void UpdateLearnInfoBringsTheInstallersLogIntoTheLearnCatalog()
        {
            string data = NewFolder();
            // Redirects ProgramData for this process to a fresh folder; the installer log below is
            // written under it.
            Environment.SetEnvironmentVariable("ProgramData", data);
            var catalog = new SoftwareInformationFactory();
            catalog.CreateAllTables();
            // Seeds three catalog entries, and gives Music an old movie and Movies a movie, so the
            // log's update and delete have rows to act on.
            catalog.InsertTable(new[] { Software("Paint"), Software("Music"), Software("Movies") });
            catalog.InsertSoftwareLearnFileInfo(new SoftwareLearnFile { SMID = "Music", Language = "en_US", PathMovie = "old.wmv" });
            catalog.InsertSoftwareLearnFileInfo(new SoftwareLearnFile { SMID = "Movies", Language = "en_US", PathMovie = "movies.wmv" });
            string log = Path.Combine(data, "Sony Corporation", "PELVOVAN Care Learn", "LearnInstallerLog.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            // The log adds Paint, updates Music, deletes Movies and then lists Music with the
            // operation Rename; the assertion below expects music.wmv for Music, so that last item
            // must leave the result unchanged.
            File.WriteAllText(log, "<LearnInstallerLog>" + Change("Paint", "Add", "paint.wmv") + Change("Music", "Update", "music.wmv")
                + Change("Movies", "Delete", string.Empty) + Change("Music", "Rename", "no.wmv") + "</LearnInstallerLog>");

            // Loads the common and learn plug-ins with no extra modules and no launch service.
            var host = new TrayHost(new Type[0], "CommonPlugin", "Learn");
            try
            {
                // Publishes a command line with the update option; nothing else in the test starts
                // the import of the log.
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-UpdateLearnInfo" } });

                var learn = new ObservableCollection<SoftwareItem>();
                // Reads the catalog back through the software manager; the list is sorted before
                // the comparison, so its order is not checked.
                host.GetInstanceOf<ISoftwareManager>().GetLearnSoftwareList(ref learn);
                // Expected: Movies is gone, Music has changed from old.wmv to music.wmv, and Paint
                // has been added with paint.wmv.
                Assert.Equal(new[] { "Music:music.wmv", "Paint:paint.wmv" }, learn.Select(s => s.Id + ":" + s.PathMovie).OrderBy(s => s));
            }
            finally
            {
                host.Shutdown();
            }
        }

        /// <summary>The update server: GET /sol/?v=&amp;l= is 204 at the latest version, else the knowledge file's URL.</summary>
        private class UpdateServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Path and query of every request, in arrival order; the serving thread writes to it
            /// under a lock.
            /// </summary>
            public readonly List<string> Requests = new List<string>();
            /// <summary>
            /// Relative paths below /sol/ mapped to response bodies; the test fills it between
            /// synchronizations.
            /// </summary>
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
            /// <summary>
            /// The version at which the root request answers 204.
            /// </summary>
            public int Latest;
            public readonly string Root;

            public UpdateServer()
            {
                // Picks a random port from 20000 to 39999; Root is the base URL that the test
                // writes into the contacts file.
                int port = new Random().Next(20000, 40000);
                Root = "http://127.0.0.1:" + port + "/sol";
                // HttpListener prefixes must end with a slash; every path under /sol/ is served.
                _listener.Prefixes.Add(Root + "/");
                _listener.Start();
                // Serves on a background thread, so a GetContext that is still blocked cannot keep
                // the process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Handles one request at a time while the listener is listening: the root path answers
            /// 204 when the v query equals Latest and otherwise returns the knowledge file's URL as
            /// the body, a known relative path returns its stored text, and anything else gets 404.
            /// </summary>
            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Blocks until a request arrives; once Dispose closes the listener, the
                        // exception caught below ends the thread.
                        context = _listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    // Strips "/sol/": /sol/ becomes empty and /sol/files/KnowledgeStore.ttl
                    // becomes files/KnowledgeStore.ttl, the form used by the Files keys.
                    string path = context.Request.Url.AbsolutePath.Substring("/sol/".Length);
                    lock (Requests)
                    {
                        Requests.Add(context.Request.Url.PathAndQuery);
                    }
                    string body = null;
                    if (path.Length == 0)
                    {
                        // Compared with the invariant form of Latest: with Latest at 2,
                        // /sol/?v=2&l=en-US gets 204 and no body.
                        if (context.Request.QueryString["v"] == Latest.ToString(CultureInfo.InvariantCulture))
                        {
                            context.Response.StatusCode = 204;
                        }
                        else
                        {
                            body = Root + "/files/KnowledgeStore.ttl";
                        }
                    }
                    else if (!Files.TryGetValue(path, out body))
                    {
                        context.Response.StatusCode = 404;
                    }
                    // Bodies are written as UTF-8; 204 and 404 responses close with no content.
                    if (body != null)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Closing the listener stops new requests and ends the serving loop.
            /// </summary>
            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>
        /// Builds a Turtle knowledge file that differs between calls only in its version number,
        /// with one triage and one solution, each naming an action; the test below expects the
        /// scripts CheckWifi.ps1 and WifiOn.ps1 for them.
        /// </summary>
        private static string Knowledge(int version)
        {
            return "@prefix sc: <http://terra.example/Terra/0.1/> .\nsc:SolutionKnowledge sc:Version " + version + " .\n"
                + "sc:CheckWifi a sc:Triage ; sc:ActionUri sc:CheckWifi .\nsc:TurnWifiOn a sc:Solution ; sc:ActionUri sc:WifiOn .\n";
        }

        private static void WriteContacts(string xml)
        {
            // Writes the contacts file at the en-US location under the contacts folder, creating
            // directories as needed; later calls overwrite it, so the test can switch its
            // contents.
            string file = Path.Combine(VCPathManager.ContactXmlFilePath, "Contact", "langregion", "US", "en-US", "Contacts.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, xml);
        }

        [Fact]
        public void TheUpdaterTakesTheServerOfContactsXmlAndBringsKnowledgeAndScriptsUpToDate()
        {
            // Fixes the UI culture so the language in the server query and the knowledge file path
            // are en-US.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            // Reads the helper's private static registry path by reflection, so the value below
            // goes to the same key that the code reads.
            var key = (string)typeof(RegistryHelper).GetField("RegPathMiteVel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Registry.LocalMachine.CreateSubKey(key).SetValue("SolutionState", "{91983F38-0023-43F0-B68F-E42A979A97FF}");
            // A fresh root for knowledge and scripts, so only the files written below exist before
            // the first synchronization.
            ConfigHelper.RootFolder = NewFolder();
            string knowledge = KnowledgeStoreFileHelper.FullFilePath(UserContextHelper.Language);
            // Seeds version 2 of the knowledge and an old script: the state before any download.
            File.WriteAllText(knowledge, Knowledge(2));
            File.WriteAllText(Path.Combine(ConfigHelper.ScriptsFolder, "Retired.ps1"), "old");
            // The updater's root is the folder above a base folder without its closing separator,
            // as the test's is.
            string root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Copies the contacts schema to that root, so it is found there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contacts.xsd"), Path.Combine(root, "Contacts.xsd"), true);
            // A bare host with no plug-ins, started from an empty folder, is enough for the
            // updater's statics.
            var host = new VCAppHarness();
            host.Run(new HarnessStartInfo { RootPluginFolder = NewFolder(), LogName = "Updater.log" });
            try
            {
                // In a method of its own: the updater's statics ask the host, which must have started.
                Synchronize(knowledge);
            }
            finally
            {
                host.Shutdown();
            }
        }

        /// <summary>
        /// Runs the updater against a local server in two rounds: first at the version already
        /// held, where nothing may change, then at version 3 with new knowledge and two scripts,
        /// where the knowledge is replaced and the scripts folder ends up holding only the
        /// downloaded scripts.
        /// </summary>
        private static void Synchronize(string knowledge)
        {
            using (var server = new UpdateServer { Latest = 2 })
            {
                // This file lacks the contact element that the second file carries, and the URL
                // comes back empty even though the update server is set; with that element
                // present, the server's root is returned.
                WriteContacts("<Contacts><VCSolutionSection><UpdateServer>" + server.Root + "</UpdateServer><Mirror/></VCSolutionSection></Contacts>");
                Assert.Equal(string.Empty, SolutionUpdater.GetUpdateURL());
                WriteContacts("<Contacts><ContactSony/><VCSolutionSection><UpdateServer>" + server.Root + "</UpdateServer></VCSolutionSection></Contacts>");
                Assert.Equal(server.Root, SolutionUpdater.GetUpdateURL());

                // With Latest at 2 and version 2 held, the server answers 204, so the knowledge
                // stays as it is and the old script remains.
                SolutionUpdater.Synchronize(SolutionUpdater.GetUpdateURL());
                Assert.Equal(Knowledge(2), File.ReadAllText(knowledge));
                Assert.True(File.Exists(Path.Combine(ConfigHelper.ScriptsFolder, "Retired.ps1")));

                // Raising Latest makes the next root request return the knowledge file's URL; the
                // entries below serve that download and the scripts for the two actions in
                // Knowledge(3).
                server.Latest = 3;
                server.Files["files/KnowledgeStore.ttl"] = Knowledge(3);
                server.Files["files/Scripts/CheckWifi.ps1"] = "check";
                server.Files["files/Scripts/WifiOn.ps1"] = "fix";
                SolutionUpdater.Synchronize(SolutionUpdater.GetUpdateURL());
                Assert.Equal(Knowledge(3), File.ReadAllText(knowledge));
                // Only the two fetched scripts remain; Retired.ps1, which the new knowledge does
                // not name, is gone.
                Assert.Equal(new[] { "CheckWifi.ps1", "WifiOn.ps1" }, Directory.GetFiles(ConfigHelper.ScriptsFolder).Select(Path.GetFileName).OrderBy(f => f));
                Assert.Equal("check", File.ReadAllText(Path.Combine(ConfigHelper.ScriptsFolder, "CheckWifi.ps1")));
                // The query carried version 2, the version held before this round, and the en-US
                // language.
                Assert.Contains("/sol/?v=2&l=en-US", server.Requests);
            }
        }
    }
}
