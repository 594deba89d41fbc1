/*
 * Tests the system-information plug-in inside a plug-in host harness, and the web server that
 * serves its data. Host starts the harness with the system-support and common plug-ins, sets the
 * host-process kind just before the plug-ins initialize, and shuts the harness down on Dispose.
 * WithWebServer gives each test a private ProgramData folder and picks a free loopback port. It
 * then writes a listener configuration for that port and runs the server around the test, cleaning
 * up afterwards. The tests cover the description read on this machine, each configured listener's
 * answer, and a system-information file that fails to parse.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using VCWebServer.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemInformation.Tests
{
    public class SystemInformationTests
    {
        /// <summary>The plug-in host as a program of the given kind starts it, with the system-information and common plug-ins.</summary>
        private class Host : VCAppHarness, IDisposable
        {
            private readonly VCHostProcess _process;

            public Host(VCHostProcess process)
            {
                // Must be set before Run, because the override below reads it while the plug-ins
                // start.
                _process = process;
                // Plug-ins are looked up in the test's own output folder and initialized as part
                // of Run.
                var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "SystemInformation.log" };
                startInfo.Plugins.Add(new SimplePluginDefinition("SystemSupport", Aspect.BL));
                startInfo.Plugins.Add(new SimplePluginDefinition("CommonPlugin", Aspect.BL));
                Run(startInfo);
            }

            public void Dispose()
            {
                // Shutdown ends the host, so the next Host in this process can start; parallel
                // test runs are disabled for this assembly.
                Shutdown();
            }

            protected override void BeforePluginInitialization()
            {
                // Set here, before the plug-ins initialize, rather than after Run returns.
                AppCore.HostProcess = _process;
            }
        }

        [Fact]
        public void OnTheConsoleHostTheDescriptionIsReadFromThisMachine()
        {
            using (new Host(VCHostProcess.VCGUIConsole))
            {
                SystemInfomation info = AppCore.ApplicationService.GetInstanceOf<ISystemInfomation>().GetSystemInformation();

                // No WMI here: the helper runs in this process and the wrapper reads the machine's own files.
                string os = File.ReadAllText("/proc/sys/kernel/osrelease").Trim();
                // Only the ending is fixed: a space, then the kernel release read from /proc.
                Assert.EndsWith(" " + os, info.OSVersion);
                Assert.EndsWith("-based PC", info.SystemType);
                // Memory is given in whole gigabytes, for example "8 GB".
                Assert.Matches(@"^\d+ GB$", info.SystemMemory);
                Assert.Equal(VCCommonFunc.Instance.GetVersion(), info.VersionVC);
                // Nothing here supplies this version, so it reads "n/a".
                Assert.Equal("n/a", info.MEVersion);
            }
        }

        /// <summary>
        /// Starts the web server as its window does, with ProgramData in a folder of its own and the configuration
        /// made for a free address of this machine; hands the test the site and the product's data folder.
        /// </summary>
        private static void WithWebServer(Func<string, string> configuration, Action<string, string> test)
        {
            string programData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string dataFolder = Path.Combine(programData, "Sony Corporation", "PELVOVAN Care");
            Directory.CreateDirectory(dataFolder);
            // The variable is process-wide, so the server and the product code put their data
            // under the new folder; finally clears it again.
            Environment.SetEnvironmentVariable("ProgramData", programData);
            // Binding port 0 lets the OS pick a free port; the probe is stopped at once, so the
            // server can listen there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string site = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // Written before StartWebServer, so the configuration is in place when the server
            // starts.
            File.WriteAllText(Path.Combine(dataFolder, "HttpListenerConfiguration.xml"), configuration(site));

            var server = new MainWindowViewModel();
            server.StartWebServer();
            try
            {
                test(site, dataFolder);
            }
            finally
            {
                server.StopWebServer();
                Environment.SetEnvironmentVariable("ProgramData", null);
                Directory.Delete(programData, true);
            }
        }

        private static string Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // A five-second timeout makes a listener that never answers fail the test instead of
            // hanging it.
            request.Timeout = 5000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void TheWebServerAnswersFromItsConfigurationAndServesTheFileTheShellsSwitchWrites()
        {
            WithWebServer(site => "<HttpListener>\n  <SystemInfo Url=\"" + site + "sysinfo*ModelName*/\" />\n  <CheckState Url=\"" + site + "checkstate/\" />\n"
                + "  <LaunchVCD Url=\"" + site + "launch/\" />\n</HttpListener>\n", (site, dataFolder) =>
            {
                var web = new WebClient();
                // The model's name stands where the configuration says *ModelName* (WMI's, empty here).
                string systemInfo = site + "sysinfo" + VCWebServer.Utilities.AcquireModelName() + "/";
                // Before any system-information file exists, this listener answers with fixed
                // text.
                Assert.Equal("System Info is not available now.", web.DownloadString(systemInfo));
                // checkstate answers 0 here.
                Assert.Equal("0", web.DownloadString(site + "checkstate/"));
                Assert.Equal("PELVOVAN Care Desktop has been started.", web.DownloadString(site + "launch/"));

                // The command line is published while this host runs, and the served file is read
                // only after the host has shut down.
                using (new Host(VCHostProcess.NorlaLia))
                {
                    // These switches make the plug-ins write the system-information file the
                    // server hands out and the version file checked below.
                    CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-versionsave", "-getsysteminfo" } });
                }

                XElement served = XElement.Parse(web.DownloadString(systemInfo));
                // The three top-level sections, in this order.
                Assert.Equal(new[] { "Hardwareconfiguration", "Productinformation", "MiteVel" }, served.Elements().Select(e => e.Name.LocalName));
                Assert.Equal(VCCommonFunc.Instance.GetVersion(), (string)served.Element("MiteVel").Element("MiteVelversion"));
                // In the shell the hardware is read by the agent, which is not here.
                Assert.Equal("n/a", (string)served.Element("Productinformation").Element("OSversion"));
                // The version file written for -versionsave names the system-support assembly.
                Assert.Contains("SystemSupportBL.dll", File.ReadAllText(Path.Combine(dataFolder, "MiteVelVersionInfo.txt")));
            });
        }

        [Fact]
        public void EveryListenerOfAConfigurationWrittenOnOneLineAnswers()
        {
            // Same listeners as elsewhere but with no line breaks between elements, so reading the
            // configuration must not depend on them.
            WithWebServer(site => "<HttpListener><SystemInfo Url=\"" + site + "sysinfo/\" /><CheckState Url=\"" + site + "checkstate/\" />"
                + "<LaunchVCD Url=\"" + site + "launch/\" /></HttpListener>", (site, dataFolder) =>
            {
                Assert.Equal("0", Get(site + "checkstate/"));
                Assert.Equal("PELVOVAN Care Desktop has been started.", Get(site + "launch/"));
            });
        }

        [Fact]
        public void ASystemInformationFileThatDoesNotParseIsAnsweredAndTheListenerStaysUp()
        {
            WithWebServer(site => "<HttpListener>\n  <SystemInfo Url=\"" + site + "sysinfo/\" />\n</HttpListener>\n", (site, dataFolder) =>
            {
                string systemInfoFolder = Path.Combine(dataFolder, "Localsite", "SystemInfo");
                Directory.CreateDirectory(systemInfoFolder);
                // Unclosed XML placed where the system-info listener reads its file.
                File.WriteAllText(Path.Combine(systemInfoFolder, "SystemInformation.xml"), "<SystemInformation><MiteVel>");

                Assert.Equal("System Info is not available now.", Get(site + "sysinfo/"));
                // Asked a second time to show the listener still answers after a failed parse.
                Assert.Equal("System Info is not available now.", Get(site + "sysinfo/"));
            });
        }
    }
}
