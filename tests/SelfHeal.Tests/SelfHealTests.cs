/*
 * Runs the self-heal engine end to end against a catalog and patch files served by a local file
 * server. The constructor redirects ProgramData, sets the language folder, writes the model name
 * and two condition values into the registry, and writes the Configuration.xml that points the
 * engine at the server. Dispose stops the server and removes that file and the registry keys.
 * Patch renders one catalog entry, and ServeCatalog publishes entries under the model's name. The
 * tests cover filtering, the https fallback for bare names, download checks and install results,
 * the service's exit code, and the tray's self-update switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.APIs;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using SelfHeal;
using SelfHealAPI;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelfHealTests
{
    /// <summary>
    /// The patch catalog and the patches, served on 127.0.0.1 to the engine, which the setting
    /// urlOfSelfHealInVOU (Configuration.xml beside the program) points there; the machine's model,
    /// the catalog's name, is the firmware's product name in the registry.
    /// </summary>
    public class SelfHealTests : IDisposable
    {
        /// <summary>
        /// This product name is also the catalog's file name, so the catalog is served at
        /// /selfheal/VPCTEST1.xml.
        /// </summary>
        private const string Model = "VPCTEST1";
        private readonly string _configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");
        private readonly LocalFileServer _server = new LocalFileServer();
        /// <summary>
        /// Maps a request path to the response bytes; tests add or clear entries to decide what the
        /// server returns.
        /// </summary>
        private readonly Dictionary<string, byte[]> _served;
        private readonly string _url;
        /// <summary>
        /// Each patch's Arch is compared with this value, so entries built with _arch match and the
        /// opposite value does not, as FixD shows.
        /// </summary>
        private readonly string _arch = Environment.Is64BitOperatingSystem ? "64" : "32";
        /// <summary>
        /// Installed patches are marked by subkeys under this path, which lies under Wow6432Node on
        /// 64-bit systems; Dispose deletes the whole tree.
        /// </summary>
        private readonly string _markers = (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\Sony Corporation\PELVOVAN Updates";

        public SelfHealTests()
        {
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ProgramData", data);
            Directory.CreateDirectory(Path.Combine(VCPathManager.VCProgramDataPath, "Config"));
            // The language folder ends in US and en-US, giving the engine the US region and
            // English texts.
            VCCommonFunc.Instance = new VCCommonFunc(Path.Combine(data, "Contact", "langregion", "US", "en-US"), false);
            Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS").SetValue("SystemProductName", Model);
            RegistryKey conditions = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SelfHealTest");
            conditions.SetValue("Build", 3, RegistryValueKind.DWord);
            conditions.SetValue("Driver", "1.2.0.0");

            _url = _server.Url;
            _served = _server.Served;
            // The base address is the server URL plus "selfheal/", so the catalog request path
            // becomes /selfheal/VPCTEST1.xml, the key ServeCatalog fills.
            File.WriteAllText(_configFile, "<Configuration><SelfHeal><urlOfSelfHealInVOU value=\"" + _url + "selfheal/\"/></SelfHeal></Configuration>");
        }

        public void Dispose()
        {
            _server.Dispose();
            File.Delete(_configFile);
            // The false argument keeps the delete from throwing when a key was never created, as
            // with the markers tree in most tests.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\SelfHealTest", false);
            Registry.LocalMachine.DeleteSubKeyTree(_markers, false);
        }

        private string Patch(string name, string priority, string os, string arch, string condition, string crc = "CBF43926", string type = "REG")
        {
            // FileName is a full address under the server's /patches/. Title carries both en-US
            // and fr-CA text, so for FixA the chosen language gives either "FixA fix" or
            // "Correctif FixA".
            return "<Patch Type='" + type + "' Priority='" + priority + "' FileName='" + _url + "patches/" + name + ".exe' CRC='" + crc + "' OS='" + os + "' Arch='" + arch + "'>" +
                "<Title><en-US>" + name + " fix</en-US><fr-CA>Correctif " + name + "</fr-CA></Title>" +
                "<Reg Path='HKLM\\SOFTWARE\\SelfHealTest' Type='REG_DWORD' Key='Build' Operator='LT' Value='5'/>" + condition + "</Patch>";
        }

        private void ServeCatalog(params string[] patches)
        {
            // Each call replaces the earlier catalog, with the entries concatenated inside one
            // SelfHeal root.
            _served["/selfheal/" + Model + ".xml"] = Encoding.UTF8.GetBytes("<SelfHeal>" + string.Concat(patches) + "</SelfHeal>");
        }

        [Fact]
        public void TheCatalogOfTheModelGivesThePatchesForThisSystemThatAreNotInstalled()
        {
            Version os = Environment.OSVersion.Version;
            // A marker subkey for FixF makes that patch count as installed.
            Registry.LocalMachine.CreateSubKey(_markers + @"\FixF");
            ServeCatalog(
                Patch("FixA", "Critical", "*", _arch, "<Reg Path='HKEY_LOCAL_MACHINE\\SOFTWARE\\SelfHealTest' Type='Version' Key='Driver' Operator='LE' Value='1.2.0.0'/>"),
                Patch("FixB", "Normal", "*", _arch, "<Reg Path='HKLM\\SOFTWARE\\SelfHealTest' Type='REG_SZ' Key='Driver' Operator='EQ' Value='2.0'/>"),
                Patch("FixC", "Normal", os.Major + ".*", _arch, ""),
                Patch("FixD", "Normal", "*", _arch == "64" ? "32" : "64", ""),
                Patch("FixE", "Critical", "1.0.0.0", _arch, ""),
                Patch("FixF", "Critical", "*", _arch, ""),
                Patch("FixG", "Critical", "*", _arch, "", type: "ZIP"));

            var client = new SelfHealClient();
            // French is chosen, so FixA's title here is the fr-CA text, while the next client,
            // with no language set, gets the en-US title.
            client.SetLanguage(VCCommonFunc.Instance.LanguagePath, "fr-CA");
            Patch[] all = client.GetPatchesByPriority(Priority.All);
            Assert.Equal(new[] { "FixA.exe", "FixC.exe" }, all.Select(p => p.FileName));
            Assert.Equal(new[] { "Correctif FixA", _url + "patches/FixA.exe", "CBF43926", "Critical" }, new[] { all[0].Title, all[0].UrlPath, all[0].FileCrc, all[0].PatchPriority });
            // Reading the catalog from the server leaves no downloaded catalog file at
            // VUUpdateFilePath.
            Assert.False(File.Exists(VCPathManager.VUUpdateFilePath));

            Assert.Equal(new[] { "FixA fix" }, new SelfHealClient().GetPatchesByPriority(Priority.Critical).Select(p => p.Title));
            var service = new SelfHealBL.SelfHealWCF.SelfHeal();
            // Normal priority still yields FixC, so the call returns true. After the served files
            // are cleared no catalog is found, and the call returns false.
            Assert.True(service.GetPatchesByPriority((int)Priority.Normal, "en-US"));
            _served.Clear();
            Assert.False(service.GetPatchesByPriority((int)Priority.All, "en-US"));
        }

        [Fact]
        public void APatchGivenByItsNameIsFetchedFromTheRegionsDownloadBaseOverHttps()
        {
            // Stripping the server prefix leaves FileName "FixA.exe", which the engine completes
            // to an https address.
            ServeCatalog(Patch("FixA", "Critical", "*", _arch, "").Replace(_url + "patches/", string.Empty));
            Assert.Equal(new[] { Uri.UriSchemeHttps }, new SelfHealClient().GetPatchesByPriority(Priority.All).Select(p => new Uri(p.UrlPath).Scheme));
        }

        [Fact]
        public void APatchIsInstalledOnlyWhenItsChecksumAndSignatureHoldAndTheCountOfInstalledOnesIsTheExitCode()
        {
            // FixC's CRC DEADBEEF differs from CBF43926, the CRC of the bytes served for both
            // files, so only FixA passes the checksum.
            ServeCatalog(Patch("FixA", "Critical", "*", _arch, ""), Patch("FixC", "Normal", "*", _arch, "", crc: "DEADBEEF"));
            _served["/patches/FixA.exe"] = Encoding.ASCII.GetBytes("123456789");
            _served["/patches/FixC.exe"] = Encoding.ASCII.GetBytes("123456789");
            // The progress value is removed first, so the "50" read later was written by this run.
            VCCommonFunc.DeleteRegistryValue("PBPercent");
            Patch[] patches = new SelfHealClient().GetPatchesByPriority(Priority.All);
            var installer = new SelfHealClient();
            AsyncUpdatedEventArgs result = null;
            // The completion event is raised from the asynchronous run, and the wait allows 30
            // seconds before the assertion fails.
            var done = new ManualResetEvent(false);
            installer.UpdatePatchesCompleted += (sender, e) => { result = e; done.Set(); };
            Task.Run(() => installer.UpdatePatchesAsync(patches)).Wait();
            Assert.True(done.WaitOne(30000));

            // FixA arrived whole (its progress was written), but its installer carries no Authenticode
            // signature that this system trusts, so it is not run; FixC's checksum differs.
            Assert.Equal("50", VCCommonFunc.GetRegistryValue("PBPercent"));
            // Neither patch is installed: 0 succeeded and 2 failed, yet the run still ends as
            // Completed with an empty installed list.
            Assert.Equal(new object[] { 0, 2, StatusTag.Completed, 0 }, new object[] { result.SuccessNum, result.FailedNum, result.UpdateStatus, result.InstalledPatchesList.Length });
            Assert.Null(Registry.LocalMachine.OpenSubKey(_markers + @"\FixA"));
            Assert.False(Directory.Exists(VCPathManager.SelfHealFolderPath + "FixA"));

            // The administrative service runs only the installer beside it, and hands back its exit code.
            string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelfHealUpdate.exe");
            // A shell script that exits with 2 is placed beside the test binaries under the
            // installer's name.
            File.WriteAllText(updater, "#!/bin/sh\nexit 2\n");
            try
            {
                // A fresh StateManager starts with the SelfHeal lock free, and the lock must be
                // free again after both launches.
                AppCore.StateManager = new MiteVelToolkit.StateManager.StateManager();
                // Asked to run a program from elsewhere, the call returns 0. Once chmod makes the
                // script executable, the next call returns the script's exit code, 2.
                Assert.Equal(0, new SelfHealBL.SelfHealWCF.SelfHeal().LaunchSelfHeal("/bin/true", "manual+US\\en-US", AppDomain.CurrentDomain.BaseDirectory, true));
                // WaitForExit ensures the executable bit is set before the launch.
                System.Diagnostics.Process.Start("chmod", "+x \"" + updater + "\"").WaitForExit();
                Assert.Equal(2, new SelfHealBL.SelfHealWCF.SelfHeal().LaunchSelfHeal(updater, "manual+US\\en-US", AppDomain.CurrentDomain.BaseDirectory, true));
                Assert.False(AppCore.StateManager.IsLocked(MiteVelToolkit.StateManager.LockType.SelfHeal));
            }
            finally
            {
                File.Delete(updater);
            }
        }

        [Fact]
        public void TheShellsSelfUpdateSwitchToTheTrayAsksTheTrayForTheSuitesUpdate()
        {
            // The tray is started by name from the path: here a script that notes its arguments.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Collects one line per tray start, holding the arguments it was started with.
            string calls = Path.Combine(folder, "calls");
            Directory.CreateDirectory(folder);
            // The script carries the tray's program name and appends its arguments to the calls
            // file.
            File.WriteAllText(Path.Combine(folder, "vcsystemtray.exe"), "#!/bin/sh\necho \"$@\" >> " + calls + "\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(folder, "vcsystemtray.exe") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The folder goes first on PATH, so a lookup by name finds this script; finally
            // restores the old PATH.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                // The self-heal plug-in as the tray composes it; the agent's helper and the toasts are not asked.
                var container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(AppCore).Assembly), new AssemblyCatalog(typeof(SelfHealBL.SelfHeal).Assembly)), true);
                container.ComposeExportedValue<IHighPrivilegeCommonFunc>(null);
                container.ComposeExportedValue<INotification>(null);
                AppCore.ApplicationService = new ContainerApplicationService(container);
                // With the host set to TRAY the plug-in acts as it would inside the tray; finally
                // resets it to None.
                AppCore.HostProcess = VCHostProcess.TRAY;
                // Initialize receives every IModuleInit export, so the modules are set up before
                // the publish below.
                container.GetExportedValue<ModuleInitializer>().Initialize(container.GetExports<IModuleInit>().ToList());

                // The shell's -SelfUpdate together with -updatecontact should make the tray start
                // with -selfmanualupdate alone.
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-SelfUpdate", "-updatecontact" } });
                // The tray start happens asynchronously, so the calls file is polled for up to ten
                // seconds: 100 tries, 100 ms apart.
                for (int i = 0; i < 100 && !File.Exists(calls); i++) Thread.Sleep(100);
                // A single line means the tray was started exactly once.
                Assert.Equal(new[] { "-selfmanualupdate" }, File.ReadAllLines(calls));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                AppCore.HostProcess = VCHostProcess.None;
                // The recursive delete removes both the script and the calls file.
                Directory.Delete(folder, true);
            }
        }
    }
}
