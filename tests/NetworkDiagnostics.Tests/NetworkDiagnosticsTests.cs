/*
 * Tests the network diagnostics as the agent process composes them: the WCF-facing service, the
 * agent program's start and halt, the configurable internet probe, the adapter list built from
 * /sys/class/net and registry driver keys, and the auto-fix sequences. Compose overwrites
 * Configuration.xml beside the test binaries and replaces AppCore.ApplicationService, so each call
 * resets the shared configuration and container for whatever runs after it. The Machine subclass
 * answers each platform call from a set of state names and records the order of calls. With it the
 * auto-fix tests can steer each step's outcome without real hardware.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;
using NetworkDiagnosticsBL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetworkDiagnostics.Tests
{
    public class NetworkDiagnosticsTests
    {
        /// <summary>Composes the diagnostics as the agent does, with the given internet probe hosts.</summary>
        static INetworkDiagnosticsAPI Compose(string probeHosts = null)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"),
                "<Configuration><NetworkDiagnostics><ProbeHosts value=\"" + probeHosts + "\"/></NetworkDiagnostics></Configuration>");
            // Both the diagnostics assembly and the one holding IConfigManager are catalogued, so
            // the diagnostics compose together with the configuration manager that reads the file
            // just written.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(NetworkDiagnosticsMgr).Assembly), new AssemblyCatalog(typeof(IConfigManager).Assembly));
            AppCore.ApplicationService = new ContainerApplicationService(new CompositionContainer(catalog, true));
            // Set to the agent because the diagnostics are composed as the agent composes them.
            AppCore.HostProcess = VCHostProcess.VCAgent;
            return AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
        }

        [Fact]
        public void TheAgentsServiceAnswersThroughTheComposedDiagnosticsAndWindowsOnlyCallsFail()
        {
            // Compose also installs the container from which the parameterless WCF service class
            // is expected to reach the diagnostics.
            Assert.IsType<NetworkDiagnosticsMgr>(Compose());
            var service = new NetworkDiagnosticsBL.Wcf.NetworkDiagnostics();

            // Builds the expectation independently: some interface that is up, is not loopback and
            // has an IPv4 address outside the 169.254 link-local range.
            bool hasAddress = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == AddressFamily.InterNetwork && !u.Address.ToString().StartsWith("169.254.")));
            Assert.Equal(hasAddress, service.IsIPAddressValid());
            Assert.True(service.InitializeConnectivityNotifications());
            Assert.True(service.FinalizeConnectivityNotifications());
            // IP Helper, the Network List Manager and SetupAPI are Windows': here they fail as a failed check.
            NetworkCategoryInfo[] categories;
            RouterInfo[] routers;
            Assert.False(service.ReleaseIP());
            Assert.False(service.GetNetworkCategoryInfo(out categories));
            Assert.False(service.GetRouterInfoSync(out routers));
            Assert.False(service.EnableLAN());
        }

        [Fact]
        public void TheAgentProgramOpensTheNetworkServiceAndRunsUntilHaltall()
        {
            // The handle is opened before the agent thread starts, so a signal set during start-up
            // cannot be missed.
            EventWaitHandle ready = MiteVel.Utilities.KeyUtilities.SimpleEventSync.GetEventHandle("Global\\VCAgent_ND_WCF_Ready");
            // Main runs in-process on its own thread and is expected to block until halted, which
            // keeps the thread alive for the asserts.
            var agent = new Thread(() => Solution.Updater.Utility.HostProcessHarness.Main("VCAgent", new string[0]));
            agent.Start();

            // The network module sets the event once the agent's network service is open.
            Assert.True(ready.WaitOne(20000));
            Assert.Equal(VCHostProcess.VCAgent, AppCore.HostProcess);
            Assert.True(agent.IsAlive);
            // A second Main call with /haltall is expected to end the first run; Join bounds the
            // wait at 10 s.
            Solution.Updater.Utility.HostProcessHarness.Main("VCAgent", new[] { "/haltall" });
            Assert.True(agent.Join(10000));
        }

        [Fact]
        public void TheInternetCheckAsksTheConfiguredHostsInTurnAndAProxysAnswerCounts()
        {
            // Maps each status code to its own loopback port; the listener thread answers every
            // request with the status of the port it arrived on.
            var ports = new Dictionary<int, int>();
            var listener = new HttpListener();
            // 200 is success, 407 is proxy authentication required and 500 is a server error.
            foreach (int status in new[] { 200, 407, 500 })
            {
                ports[status] = FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + ports[status] + "/");
            }
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    // GetContext throws once the listener is stopped; the exception is swallowed,
                    // and the loop ends because IsListening is then false.
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        context.Response.StatusCode = ports.First(p => p.Value == context.Request.Url.Port).Key;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            // Nothing listens on the "closed" port, so connecting to it is refused.
            string closed = "127.0.0.1:" + FreePort(), ok = "127.0.0.1:" + ports[200], proxy = "127.0.0.1:" + ports[407], error = "127.0.0.1:" + ports[500];
            try
            {
                // Each Compose writes a new host list. A 200 answer counts as connected, while a
                // refused connection and a 500 do not.
                Assert.True(Compose(ok).IsConnectedToInternet());
                Assert.False(Compose(closed).IsConnectedToInternet());
                Assert.False(Compose(error).IsConnectedToInternet());
                // The hosts are separated by semicolons and tried in turn; the first two fail and
                // the 407 from the third still counts as connected.
                Assert.True(Compose(closed + ";" + error + ";" + proxy).IsConnectedToInternet());
            }
            finally
            {
                // Stopping the listener also ends the background accept loop.
                listener.Stop();
            }
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port, which is read and then
        /// released, so it is likely but not certain to stay free.
        /// </summary>
        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public void TheAdapterListShowsThisMachinesEthernetInterfacesWithTheirKindFromTheDriverKeys()
        {
            // The Ethernet interfaces of this machine (ARPHRD_ETHER), with their MAC addresses.
            var ethernet = new DirectoryInfo("/sys/class/net").GetDirectories()
                .Where(d => File.ReadAllText(Path.Combine(d.FullName, "type")).Trim() == "1")
                .ToDictionary(d => d.Name, d => File.ReadAllText(Path.Combine(d.FullName, "address")).Trim().ToUpperInvariant());
            // At least one Ethernet interface must exist on the machine.
            Assert.NotEmpty(ethernet);
            // The first one is dressed as a LAN adapter through a driver key; every other Ethernet
            // interface has none.
            string lan = ethernet.Keys.First();
            using (RegistryKey driver = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}\0001"))
            {
                // DriverDesc holds the interface name so the diagnostics can match the key to the
                // interface; the other values are the ones the test expects them to classify as
                // LAN.
                driver.SetValue("DriverDesc", lan);
                driver.SetValue("Characteristics", 0x84);
                driver.SetValue("*IfType", 6);
                driver.SetValue("*PhysicalMediaType", 14);
            }
            INetworkDiagnosticsAPI diagnostics = Compose();

            AdapterInfo[] adapters;
            Assert.True(diagnostics.GetNetworkAdpterInfo(out adapters));
            // Loopback is left out of the list.
            Assert.DoesNotContain(adapters, a => a.ConnectionName == "lo");
            foreach (var nic in ethernet)
            {
                AdapterInfo adapter = adapters.Single(a => a.ConnectionName == nic.Key);
                Assert.Equal(nic.Value, adapter.MacAddress);
                // Interfaces without a matching driver key come out as "Unknown".
                Assert.Equal(nic.Key == lan ? "LAN" : "Unknown", adapter.ConnectionType);
            }
            Assert.True(diagnostics.IsLANExist());
            Assert.False(diagnostics.IsWLANExist());
        }

        /// <summary>The diagnostics on a made-up machine: its Windows calls answer from State and are recorded.</summary>
        class Machine : NetworkDiagnosticsMgr
        {
            /// <summary>
            /// Names of the checks that answer true; every name left out answers false.
            /// </summary>
            public readonly HashSet<string> State = new HashSet<string>();
            /// <summary>
            /// Every recorded call in order, so the tests can assert which steps ran and in what
            /// sequence.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// Records the name first, so a check is logged even when it answers false.
            /// </summary>
            bool Is(string what)
            {
                Calls.Add(what);
                return State.Contains(what);
            }

            public override bool IsConnectedToInternet() { return Is("Internet"); }
            /// <summary>
            /// Always true and never recorded, so it never appears in Calls.
            /// </summary>
            public override bool IsIPAddressValid() { return true; }
            public override bool IsLANExist() { return Is("LAN"); }
            public override bool IsLANEnabled() { return Is("LANEnabled"); }
            public override bool EnableLAN() { return Is("EnableLAN"); }
            public override bool IsCablePlugIn() { return Is("Cable"); }
            public override bool IsWLANExist() { return Is("WLAN"); }
            public override bool IsWLANEnabled() { return Is("WLANEnabled"); }
            public override bool TurnOnWLANPower() { return Is("TurnOnWLANPower"); }
            /// <summary>
            /// The power state calls always succeed; only the state they report depends on
            /// "WLANPowerOn".
            /// </summary>
            public override bool GetWLANPowerState(out WLANPowerState state)
            {
                state = Is("WLANPowerOn") ? WLANPowerState.WLANPowerStateOn : WLANPowerState.WLANPowerStateOff;
                return true;
            }
            public override bool ConnectToWLANNetwork(out string profileName)
            {
                profileName = "home";
                return Is("ConnectWLAN");
            }
            public override bool IsWWANExist() { return Is("WWAN"); }
            public override bool IsWWANEnabled() { return Is("WWANEnabled"); }
            /// <summary>
            /// WWAN power is always reported on and is not recorded.
            /// </summary>
            public override bool GetWWANPowerState(out WWANPowerState state)
            {
                state = WWANPowerState.WWANPowerStateOn;
                return true;
            }
            public override bool IsWWANActivated() { return Is("Activated"); }
            public override bool StartDHCPService() { return Is("StartDHCPService"); }
            public override bool ReleaseIP() { return Is("ReleaseIP"); }
            public override bool RenewIP() { return Is("RenewIP"); }
            public override bool StartDNSService() { return Is("StartDNSService"); }
            public override bool FlushDNSCache() { return Is("FlushDNSCache"); }
        }

        /// <summary>
        /// Builds a fresh Machine whose named states answer true and returns the code that the
        /// chosen auto-fix produces.
        /// </summary>
        static long Fix(Func<Machine, long> autoFix, params string[] state)
        {
            var machine = new Machine();
            machine.State.UnionWith(state);
            return autoFix(machine);
        }

        [Fact]
        public void EachAutoFixGoesStepByStepAndNamesTheStepThatFailed()
        {
            // The auto-fixes run as in the agent process.
            AppCore.HostProcess = VCHostProcess.VCAgent;
            // With no state at all the LAN fix reports EnableLANFailed, the same code as when the
            // adapter exists but enabling it fails.
            Assert.Equal(ErrorCode.EnableLANFailed, Fix(m => m.AutoFixLAN()));
            Assert.Equal(ErrorCode.EnableLANFailed, Fix(m => m.AutoFixLAN(), "LAN"));
            // Enabling succeeds, so the next step, the cable check, is the one named.
            Assert.Equal(ErrorCode.CableNotPlugIn, Fix(m => m.AutoFixLAN(), "LAN", "EnableLAN"));
            // Already enabled with the cable in, only the internet check is left to fail.
            Assert.Equal(ErrorCode.ConnectToInternetFailed, Fix(m => m.AutoFixLAN(), "LAN", "LANEnabled", "Cable"));
            Assert.Equal(ErrorCode.ConnectToInternetSuccess, Fix(m => m.AutoFixLAN(), "LAN", "EnableLAN", "Cable", "Internet"));

            // WLAN present and enabled, power off and turning it on fails.
            Assert.Equal(ErrorCode.TurnOnWLANPowerFailed, Fix(m => m.AutoFixWLAN(), "WLAN", "WLANEnabled"));
            Assert.Equal(ErrorCode.ConnectToWLANNetworkFailed, Fix(m => m.AutoFixWLAN(), "WLAN", "WLANEnabled", "TurnOnWLANPower"));
            // With power already on, the fix goes straight to connecting and then to the internet
            // check.
            Assert.Equal(ErrorCode.ConnectToInternetSuccess, Fix(m => m.AutoFixWLAN(), "WLAN", "WLANEnabled", "WLANPowerOn", "ConnectWLAN", "Internet"));
            // WWAN present and enabled but not activated.
            Assert.Equal(ErrorCode.WWANDeviceIsNotActived, Fix(m => m.AutoFixWWAN(), "WWAN", "WWANEnabled"));

            // With nothing true, the first repair step, starting DHCP, is the one reported.
            Assert.Equal(ErrorCode.StartDHCPServiceFailed, Fix(m => m.AutoFixNetworkIssues()));
            // ReleaseIP is false here too, yet the reported step is RenewIP, so a failed release
            // does not stop the sequence.
            Assert.Equal(ErrorCode.RenewIPFailed, Fix(m => m.AutoFixNetworkIssues(), "StartDHCPService"));
            // A proxy switched on with no address is switched off (in the user's registry) before the repairs.
            const string settings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(settings))
                key.SetValue("ProxyEnable", 1);
            // Every repair step succeeds but "Internet" stays false, so the result is
            // ConnectToInternetFailed.
            var machine = new Machine();
            machine.State.UnionWith(new[] { "StartDHCPService", "RenewIP", "StartDNSService", "FlushDNSCache" });
            Assert.Equal(ErrorCode.ConnectToInternetFailed, machine.AutoFixNetworkIssues());
            // ReleaseIP runs between starting DHCP and renewing, and the internet check comes
            // last.
            Assert.Equal(new[] { "StartDHCPService", "ReleaseIP", "RenewIP", "StartDNSService", "FlushDNSCache", "Internet" }, machine.Calls);
            // The auto-fix is expected to have set ProxyEnable back to 0.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(settings))
                Assert.Equal(0, key.GetValue("ProxyEnable"));
        }
    }
}
