/*
 * Runs the premium tools in process through MEF and checks how each tool behaves under different
 * licence states. The constructor composes three assemblies into a thread-safe
 * CompositionContainer, installs it as AppCore's application service and sets the administrative
 * host process. Dispose resets the static licence status, releases the shared tools and disposes
 * the container. The licence status and the shared tools are static, so tests run one at a time
 * and each one sets ToolManagerClass.LicenseStatus before it uses a tool. The optimizer tests
 * block on a Callbacks queue, the virus-scan tests put a shell script where the scanner expects
 * its batch file, and the licence test writes registry values and then deletes them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using ioloToolsTypeLib;
using JalreZa;
using JalreZa.MemoryMechanicWcf;
using JalreZa.NetBoosterWcf;
using JalreZa.ProgramAcceleratorWcf;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs.VirusScanner;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using PELVOVANIntegrations.Tools;
using RenteRex;
using Xunit;
using ZalsaLia;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PremiumTools.Tests
{
    public class PremiumToolsTests : IDisposable
    {
        /// <summary>
        /// Both the scan and the clean get this same tool mask, cast straight to ZalsaLiaTypes.
        /// </summary>
        private const ZalsaLiaTypes AllTools = (ZalsaLiaTypes)0x7F;
        private readonly CompositionContainer _container;

        public PremiumToolsTests()
        {
            // The administrative service, where the licence facade and the tools talk to the library directly.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationService).Assembly),
                new AssemblyCatalog(typeof(IoloSharedObjects).Assembly), new AssemblyCatalog(typeof(VirusScanner).Assembly));
            // The true argument makes the container thread-safe.
            _container = new CompositionContainer(catalog, true);
            // AppCore holds these statically, so every part that asks AppCore for services
            // resolves from this test's container until Dispose disposes it.
            AppCore.ApplicationService = new ContainerApplicationService(_container);
            AppCore.HostProcess = VCHostProcess.VCAdmin;
        }

        public void Dispose()
        {
            // The status is static and a later test may not set it. Resetting it to NoLicense
            // keeps the unlicensed test's expectations true whatever order the tests run in.
            ToolManagerClass.LicenseStatus = ToolManagerClass.NoLicense;
            IoloSharedObjects.ReleaseTools();
            _container.Dispose();
        }

        /// <summary>Receives the optimizers' callbacks in the order they come.</summary>
        private class Callbacks : IMemoryOptimizerCallback, IProgramOptimizerCallBack, INetworkOptimizerCallBack
        {
            /// <summary>
            /// BlockingCollection is backed by a queue by default, so Next returns results in the
            /// order the callbacks added them, and it blocks until one arrives from the tool's
            /// thread.
            /// </summary>
            private readonly BlockingCollection<string> _done = new BlockingCollection<string>();

            public string Next()
            {
                string result;
                // Waits up to 10 000 ms, so a callback that never comes fails the test instead of
                // hanging it.
                Assert.True(_done.TryTake(out result, 10000), "no callback");
                return result;
            }

            /// <summary>
            /// Progress, start/end and image notifications are ignored; only completions are
            /// queued.
            /// </summary>
            public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate) { }
            public void OnToolStart(ToolTypes tool, ToolOperations operation) { }
            public void OnToolEnd(ToolTypes tool, ToolOperations operation) { }
            public void OnImageChanged(byte volume, byte[] bitmap) { }
            public void OnImageComplete(byte volume, string data) { }
            public void OnAnalyzeComplete(string result) { _done.Add(result); }
            public void OnCompactionComplete(string result) { _done.Add(result); }
            public void OnOptimizeComplete(string result) { _done.Add(result); }
            /// <summary>
            /// The network optimizer reports a bool. It is queued as "optimized:True" or
            /// "optimized:False", and its parameterless optimize completion is queued as "done", so
            /// tests compare plain strings.
            /// </summary>
            public void OnAnalyzeComplete(bool result) { _done.Add("optimized:" + result); }
            public void OnOptimizeComplete() { _done.Add("done"); }
        }

        private static List<int> RescueIds(ZalsaLia.ZalsaLia tools)
        {
            // Reads the ID child of each list element under the root as an int. For example, a
            // root holding <list><ID>4</ID></list> yields [4]. The cast throws if an ID is
            // missing.
            return XElement.Parse(tools.GetRescueList()).Elements("list").Select(l => (int)l.Element("ID")).ToList();
        }

        [Fact]
        public void WithoutALicenceTheUpsellIsOfferedActivationIsRefusedAndNoToolRuns()
        {
            IIoloCommon iolo = _container.GetExportedValue<IIoloCommon>();

            // Without a licence the status is Unknown, the tools may not run and the upsell shows.
            // Activating this key is refused as InvalidLicense and leaves CanIoloRun false.
            Assert.Equal(IoloLicenseStatus.Unknown, iolo.IoloStatus);
            Assert.False(iolo.CanIoloRun);
            Assert.True(iolo.ShowUpsell);
            Assert.Equal(IoloLicenseErrorCodes.InvalidLicense, iolo.ActivateLicense("AAAA-BBBB-CCCC", "user@example.com"));
            Assert.False(iolo.CanIoloRun);

            var tools = new ZalsaLia.ZalsaLia();
            // Seeded with a non-null value, so the later Assert.Null shows the finish event still
            // fired, with null, even though RunScan returned false.
            string scanned = "none";
            tools.IoloScanFinishEvent += result => scanned = result;
            Assert.False(tools.RunScan(AllTools));
            Assert.Null(scanned);

            var callbacks = new Callbacks();
            // A refused memory analysis still completes through the callback, with an empty
            // string, so a caller waiting on Next is released.
            MemoryMechanicImpl.GetInstance(callbacks).StartAnalyze(null);
            Assert.Equal(string.Empty, callbacks.Next());
        }

        [Fact]
        public void UnderATestsLicenceZalsaLiaScansCleansAndUndoesTheClean()
        {
            // The registered status is set before the facade is resolved, and ShowLicenseWarnings
            // runs before CanIoloRun is checked.
            ToolManagerClass.LicenseStatus = ToolManagerClass.Registered;
            IIoloCommon iolo = _container.GetExportedValue<IIoloCommon>();
            iolo.ShowLicenseWarnings();
            Assert.True(iolo.CanIoloRun);

            var tools = new ZalsaLia.ZalsaLia();
            string scanned = null, cleaned = null;
            tools.IoloScanFinishEvent += result => scanned = result;
            tools.IoloCleanFinishEvent += result => cleaned = result;

            Assert.True(tools.RunScan(AllTools));
            Assert.Contains("summary", scanned);
            // The IDs are taken before the clean so that the entry the clean adds can be found by
            // set difference afterwards.
            List<int> before = RescueIds(tools);

            tools.RunClean(AllTools);
            // The clean result is XML with root Iolo, and each of the three tool elements reads
            // "0".
            XElement clean = XElement.Parse(cleaned);
            Assert.Equal("Iolo", clean.Name.LocalName);
            Assert.Equal("0", (string)clean.Element("RegistryDefrag"));
            Assert.Equal("0", (string)clean.Element("PCCleanup"));
            Assert.Equal("0", (string)clean.Element("RegistryCleaner"));
            Assert.True(tools.IsDoneCleaning());
            // The clean records a LastRegistryDefrag registry value.
            Assert.NotEqual(string.Empty, VCCommonFunc.GetRegistryValue("LastRegistryDefrag"));

            // Single fails unless the clean added exactly one rescue entry. Rescuing that entry
            // must remove it from the list.
            int snapshot = RescueIds(tools).Except(before).Single();
            tools.RescueItem(snapshot);
            Assert.DoesNotContain(snapshot, RescueIds(tools));
        }

        [Fact]
        public void TheOptimizersRunTheirToolAndReportThroughTheCallback()
        {
            // A trial status is enough for every optimizer here to run.
            ToolManagerClass.LicenseStatus = ToolManagerClass.Trial;
            var callbacks = new Callbacks();

            MemoryMechanicImpl memory = MemoryMechanicImpl.GetInstance(callbacks);
            memory.StartAnalyze(null);
            // The analysis summary carries a free_memory attribute. A deep compaction then reports
            // recovered_pct "0".
            Assert.NotNull(XElement.Parse(callbacks.Next()).Element("summary").Attribute("free_memory"));
            memory.StartCompaction(new StringDictionary { { "deep", "True" } });
            Assert.Equal("0", (string)XElement.Parse(callbacks.Next()).Element("summary").Attribute("recovered_pct"));

            ProgramAcceleratorImpl program = ProgramAcceleratorImpl.GetInstance(callbacks);
            // The volume is passed as a char and echoed as volume_letter "C". IsAnalyzing is
            // already false once the completion has been taken.
            program.StartAnalyze('C', null);
            Assert.Equal("C", (string)XElement.Parse(callbacks.Next()).Element("summary").Attribute("volume_letter"));
            Assert.False(program.IsAnalyzing());
            program.StartOptimize('C', new StringDictionary { { "deep", "False" }, { "DeleteJunkFiles", "True" } });
            Assert.Equal("0", (string)XElement.Parse(callbacks.Next()).Element("summary").Attribute("files_defragmented"));

            // Each call uses a new NetBoosterImpl, yet the third analysis reports optimized:True
            // after the second call's optimize, so the optimized state outlives the instance.
            new NetBoosterImpl(callbacks).StartAnalyze(NetworkConnectionTypes.Wireless, null);
            Assert.Equal("optimized:False", callbacks.Next());
            new NetBoosterImpl(callbacks).StartOptimize(NetworkConnectionTypes.Wireless, null);
            Assert.Equal("done", callbacks.Next());
            new NetBoosterImpl(callbacks).StartAnalyze(NetworkConnectionTypes.Wireless, null);
            Assert.Equal("optimized:True", callbacks.Next());
        }

        private static string HouseCall
        {
            // A folder beside the test binaries where the scanner looks for its script.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HouseCall"); }
        }

        /// <summary>
        /// These libc calls create and remove the directory name exactly as given, trailing
        /// backslash included.
        /// </summary>
        [DllImport("libc")]
        private static extern int mkdir(string path, uint mode);

        [DllImport("libc")]
        private static extern int rmdir(string path);

        private static void WriteScanScript(string body)
        {
            Directory.CreateDirectory(HouseCall);
            // The scanner starts the script in "HouseCall\": outside Windows that name is a folder of its own.
            mkdir(HouseCall + "\\", Convert.ToUInt32("755", 8));
            string script = Path.Combine(HouseCall, "Scan.bat");
            // The shebang makes the .bat run under sh. The cd resolves the script's relative log
            // paths inside HouseCall whatever the working directory is.
            File.WriteAllText(script, "#!/bin/sh\ncd \"$(dirname \"$0\")\"\n" + body);
            // Waits for chmod so the script is executable before the scanner starts it.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
        }

        [Fact]
        public void AScanCountsTheMaliciousThreatsOfItsReportAndAFailedScanSaysSo()
        {
            // Saved so the finally block can restore the working directory after the scans.
            string directory = Directory.GetCurrentDirectory();
            var scanner = _container.GetExportedValue<IVirusScanner>();
            var states = new List<ScanState>();
            scanner.VirusScanStatus += (sender, e) => states.Add(e.State);
            try
            {
                // The script gets a folder name as $1 and writes a report under log/$1 with two
                // Malicious items and one Grayware item. Only the Malicious items are counted,
                // which gives VirusCount 2.
                WriteScanScript("mkdir -p \"log/$1\"\ncat > \"log/$1/scanreport.xml\" <<'EOF'\n<Report><Item><ThreatType>Malicious</ThreatType></Item>" +
                    "<Item><ThreatType>Grayware</ThreatType></Item><Item><ThreatType>Malicious</ThreatType></Item></Report>\nEOF\n");
                scanner.StartVirusScan();
                // The states are joined in the order they were raised, as their enum names.
                Assert.Equal("Staring InProgress Done", string.Join(" ", states));
                Assert.Equal(2, scanner.Results.VirusCount);
                // When threats are found, the fix command is the same object the upsale command
                // returns.
                Assert.Same(scanner.UpsaleCommand(), scanner.Results.FixItemCommand);
                // The scan removes its log folder after reading the report.
                Assert.Empty(Directory.GetDirectories(Path.Combine(HouseCall, "log")));

                states.Clear();
                // A script that exits with code 3 ends the scan in Error, with this localized
                // message key.
                WriteScanScript("exit 3\n");
                scanner.StartVirusScan();
                Assert.Equal(ScanState.Error, states.Last());
                Assert.Equal("05.01_AntivirusText_1a11", scanner.Results.LocalizedMessage);
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
                Directory.Delete(HouseCall, true);
                rmdir(HouseCall + "\\");
            }
        }

        [Fact]
        public void AScanThatWritesMuchOutputEndsAndCountsItsThreats()
        {
            string directory = Directory.GetCurrentDirectory();
            var scanner = _container.GetExportedValue<IVirusScanner>();
            try
            {
                // seq prints 100000 lines before the report is written. The scanner has to keep
                // reading that output while it waits, or the script could fill its pipe and never
                // finish.
                WriteScanScript("seq 1 100000\nmkdir -p \"log/$1\"\n"
                    + "echo '<Report><Item><ThreatType>Malicious</ThreatType></Item></Report>' > \"log/$1/scanreport.xml\"\n");

                // Run on a task so that a hang shows up as a failed 60 000 ms wait rather than a
                // stuck test run.
                Assert.True(Task.Run(() => scanner.StartVirusScan()).Wait(60000), "the scan did not end");
                Assert.Equal(1, scanner.Results.VirusCount);
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
                Directory.Delete(HouseCall, true);
                rmdir(HouseCall + "\\");
            }
        }

        [Fact]
        public void AMemoryAnalysisAfterACancelReportsTheMemory()
        {
            ToolManagerClass.LicenseStatus = ToolManagerClass.Trial;
            var callbacks = new Callbacks();
            MemoryMechanicImpl memory = MemoryMechanicImpl.GetInstance(callbacks);
            // A Cancel before any work must not stop the next analysis from reporting.
            memory.Cancel();
            memory.StartAnalyze(null);
            Assert.NotNull(XElement.Parse(callbacks.Next()).Element("summary").Attribute("free_memory"));
        }

        [Fact]
        public void ANetworkOptimizationAfterACancelOptimizes()
        {
            ToolManagerClass.LicenseStatus = ToolManagerClass.Trial;
            var callbacks = new Callbacks();
            var network = new NetBoosterImpl(callbacks);
            // A Cancel before any work does not stop the optimization, and the analysis that
            // follows sees its effect.
            network.Cancel();
            network.StartOptimize(NetworkConnectionTypes.Ethernet, null);
            Assert.Equal("done", callbacks.Next());
            network.StartAnalyze(NetworkConnectionTypes.Ethernet, null);
            Assert.Equal("optimized:True", callbacks.Next());
        }

        [Fact]
        public void ATrialPastItsExpiryIsExpiredAndANegativeExpiryIsNotActivated()
        {
            const string licence = @"SOFTWARE\AlmeZo\UniClient\1700\LicensePlugin";
            var scanner = _container.GetExportedValue<IVirusScanner>();
            // Formats whole seconds since 1970-01-01 as decimal text; for example, 1970-01-02
            // 00:00 gives "86400". Local time is used as it is.
            Func<DateTime, string> seconds = date => ((long)(date - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(licence))
                {
                    key.SetValue("SN_TYPE", "Trial");
                    // Expired since yesterday: the licence counts as a trial and as expired, yet
                    // still as activated and fully installed.
                    key.SetValue("ExpireDate", seconds(DateTime.Now.AddDays(-1)));
                }
                Assert.True(scanner.IsTrial());
                Assert.True(scanner.IsExpired());
                Assert.True(scanner.IsActivated());
                Assert.True(scanner.IsFullProductInstalled());

                // An expiry 30 days ahead is not expired.
                Registry.LocalMachine.OpenSubKey(licence, true).SetValue("ExpireDate", seconds(DateTime.Now.AddDays(30)));
                Assert.False(scanner.IsExpired());

                // An expiry of "-1" makes the licence neither activated, nor expired, nor
                // installed.
                Registry.LocalMachine.OpenSubKey(licence, true).SetValue("ExpireDate", "-1");
                Assert.False(scanner.IsActivated());
                Assert.False(scanner.IsExpired());
                Assert.False(scanner.IsFullProductInstalled());
            }
            finally
            {
                // Deletes the whole top key the test created, so a later run starts with no
                // licence values.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\AlmeZo");
            }
        }
    }
}
