/*
 * Starts the CommonPlugin business-logic plug-in in a test harness as different kinds of host and
 * checks the high-privilege helper's registry jobs, the first-boot flag in and out of audit mode,
 * the calls to the battery program and the handling of an encrypted feature list. Each test builds
 * a Host, which composes the plug-in from the base folder plus the AuditMode assembly's exports
 * and sets AppCore.HostProcess before the plug-ins initialize; disposing it shuts the harness
 * down. The tests share HKLM values, files in the base folder and AppCore statics, so parallel
 * test runs are turned off for the assembly. The battery tests write a shell script under the name
 * BatteryModule.exe and mark it executable, so the helper runs it as its battery program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.AuditMode;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonPluginBL.Tests
{
    public class CommonPluginTests
    {
        /// <summary>The plug-in host as a program of the given kind starts it, with the utilities' exports.</summary>
        private class Host : VCAppHarness, IDisposable
        {
            private readonly VCHostProcess _process;

            /// <summary>
            /// Run is called from the constructor, so a Host is already running once it exists and
            /// must be disposed so the next test can start its own.
            /// </summary>
            public Host(VCHostProcess process)
            {
                // _process is assigned before Run because BeforePluginInitialization reads it.
                _process = process;
                // Plug-ins are searched for in the test's base folder, where the CommonPlugin
                // assemblies must sit next to the test binaries.
                var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "CommonPluginBL.log" };
                startInfo.Plugins.Add(new SimplePluginDefinition("CommonPlugin", Aspect.BL));
                Run(startInfo);
            }

            public void Dispose()
            {
                // Shutting down here keeps one harness from outliving its using block and
                // overlapping the next Host.
                Shutdown();
            }

            protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
            {
                // The AuditMode assembly is added to the host's catalog so that IAuditMode can be
                // resolved, as the first-boot test does.
                catalog.Catalogs.Add(new AssemblyCatalog(typeof(AuditMode).Assembly));
            }

            protected override void BeforePluginInitialization()
            {
                // The host kind is a static that the plug-in sees while it initializes, so each
                // Host decides whether the plug-in acts as console or tray.
                AppCore.HostProcess = _process;
            }
        }

        private static void SetAudit(int value)
        {
            // CreateSubKey opens the key or creates it, so this works even on a machine without
            // SYSTEM\Setup; it needs write access to HKLM.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\Setup"))
            {
                // The first-boot test expects 1 to mean audit mode and 0 to mean no audit mode.
                key.SetValue("AuditInProgress", value, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void OnTheConsoleHostTheHelpersRegistryJobsRunInProcess()
        {
            using (new Host(VCHostProcess.VCGUIConsole))
            {
            IHighPrivilegeCommonFunc helper = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

            // The helper writes a value, the static reader returns it, and after the delete the
            // reader gives an empty string rather than null.
            Assert.True(helper.SetRegistryValue("LastRunSelfheal", "2024/05/01"));
            Assert.Equal("2024/05/01", VCCommonFunc.GetRegistryValue("LastRunSelfheal"));
            // DeleteRegistryValue and the schtasks call are on the concrete class only, hence the
            // casts.
            Assert.True(((HighPrivilegeCommonFunc)helper).DeleteRegistryValue("LastRunSelfheal"));
            Assert.Equal(string.Empty, VCCommonFunc.GetRegistryValue("LastRunSelfheal"));

            const string patch = @"SOFTWARE\Sony Corporation\PELVOVAN Updates\Patch1";
            // SelfhealSetRegistry is expected to create the named key under HKLM, which the next
            // line checks by opening it.
            Assert.True(helper.SelfhealSetRegistry(patch));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(patch));

            // Windows' own programs and the agent are not here: schtasks doesn't run, the
            // recovery partition counts as not found.
            Assert.Equal(-1, ((HighPrivilegeCommonFunc)helper).ExecuteWinSchtasksExeWithExitCode("/Query"));
            Assert.Equal(8, helper.CheckWin7RecoveryPartition());
            }
        }

        [Fact]
        public void TheFirstBootIsRecordedOutsideAuditModeOnlyAndGoesToTheAgent()
        {
            // Audit mode is switched on before the first host starts, so that host sees it while
            // it initializes and leaves FirstBootFlag false.
            SetAudit(1);
            using (new Host(VCHostProcess.TRAY))
            {
                Assert.True(AppCore.ApplicationService.GetInstanceOf<IAuditMode>().IsInAuditMode());
                Assert.False(VCCommonFunc.Instance.FirstBootFlag);
            }

            // With audit mode off, a fresh host sets the flag.
            SetAudit(0);
            using (new Host(VCHostProcess.TRAY))
            {
                Assert.True(VCCommonFunc.Instance.FirstBootFlag);
            }
            // Outside the console hosts the value is written by the agent, which doesn't run here.
            Assert.Equal(string.Empty, VCCommonFunc.GetRegistryValue("FirstBoot"));
        }

        [Fact]
        public void TheBatteryProgramCollectsOnTheTimersCommandAndItsCheckGivesTheHealth()
        {
            // Where BatteryManage looks: the base folder as the runner gives it, with the name appended.
            string program = AppDomain.CurrentDomain.BaseDirectory + "BatteryModule.exe";
            // Each run gets a unique file in the temp folder; the script appends its first
            // argument there, so the file records the calls in order.
            string calls = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // On Check the script prints a fixed list of lines, which the helper's support,
            // enable, driver-count and health answers below are expected to be read from.
            File.WriteAllText(program, "#!/bin/sh\necho \"$1\" >> " + calls + "\n"
                + "[ \"$1\" = Check ] && printf 'True\\nTrue\\nFalse\\n2\\n2\\nbat1\\nBATTERYSTATUSOK\\nbat2\\nWORN\\n'\nexit 0\n");
            // The script needs the execute bit to run; waiting for chmod to finish makes sure the
            // bit is set before any host starts the program.
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            try
            {
                // The tray's ten-minute timer publishes the switch in the tray itself.
                using (new Host(VCHostProcess.TRAY))
                {
                // Publishing -BattInfoCollect as a command line is expected to make the tray run
                // the battery program with CollectBattInfo.
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-BattInfoCollect" } });
                // The loop polls up to 100 × 100 ms, that is 10 s, and stops as soon as the script
                // has written the calls file.
                for (int i = 0; i < 100 && !File.Exists(calls); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("CollectBattInfo", File.ReadAllLines(calls)[0]);
                }

                using (new Host(VCHostProcess.VCGUIConsole))
                {
                IHighPrivilegeCommonFunc helper = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                Assert.True(helper.IsSupportBCF());
                Assert.False(helper.IsEnableBCF());
                int drivers = 0;
                Assert.True(helper.GetBatteryDriverNum(ref drivers));
                Assert.Equal(2, drivers);
                Assert.Equal(new Dictionary<BatteryType, BatterHealthStatusEnum>
                {
                    { BatteryType.Internal, BatterHealthStatusEnum.BATTERYSTATUSOK },
                    { BatteryType.External, BatterHealthStatusEnum.BATTERYSTATUSUNKNOWN }
                }, helper.GetBatteryHealth());
                // With the program gone the health read is expected to give an empty result
                // instead of failing; the delete in finally then finds nothing, which File.Delete
                // allows.
                File.Delete(program);
                Assert.Empty(helper.GetBatteryHealth());
                }
            }
            finally
            {
                File.Delete(program);
            }
        }

        [Fact]
        public void WithoutTheKeyTheEncryptedFeatureListFailsAsAWrongKeyAndEveryFeatureIsOff()
        {
            // Path.Combine keeps GetLangPath's result unchanged if it is rooted; otherwise the
            // folder is placed under the base folder.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new LocalizationSupport().GetLangPath());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Configuration.xml");
            var random = new byte[256];
            // Seed 7 produces the same 256 bytes on every run, so the Base64 text is a fixed,
            // undecryptable content.
            new Random(7).NextBytes(random);
            File.WriteAllText(file, Convert.ToBase64String(random));
            try
            {
                using (new Host(VCHostProcess.VCGUIConsole))
                {
                // Both ways of asking for a feature, the IConfigurationMgr export and the static
                // VCCommonFunc call, must answer false.
                Assert.False(AppCore.ApplicationService.GetInstanceOf<IConfigurationMgr>().IsFeatureAvailable("CustomerCalls"));
                Assert.False(VCCommonFunc.IsFeatureAvailable("ESupportSearch"));
                }
            }
            finally
            {
                // Deleting the file keeps later hosts from reading the unreadable feature list.
                File.Delete(file);
            }
        }

        [Fact]
        public void ABatteryLogLongerThanThePipeHoldsIsReadWhole()
        {
            string program = AppDomain.CurrentDomain.BaseDirectory + "BatteryModule.exe";
            // seq 1 20000 prints 108,894 bytes (9×2 + 90×3 + 900×4 + 9000×5 + 10001×6), more than
            // a 64 KiB pipe buffer, so the output is only complete if the helper keeps reading
            // while the program runs.
            File.WriteAllText(program, "#!/bin/sh\n[ \"$1\" = Log ] && seq 1 20000\nexit 0\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            try
            {
                using (new Host(VCHostProcess.VCGUIConsole))
                {
                    var helper = (HighPrivilegeCommonFunc)AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                    // Running the read on a task lets a hang end as a failed 60 s wait instead of
                    // blocking the whole test run.
                    Task<List<string>> log = Task.Run(() => helper.GetAndSendBatteryInformation());
                    Assert.True(log.Wait(60000), "the battery program did not end");
                    Assert.Equal(20000, log.Result.Count);
                }
            }
            finally
            {
                File.Delete(program);
            }
        }

        [Fact]
        public void TheConsoleHostAnswersWhetherTheMachineHasAConnection()
        {
            using (new Host(VCHostProcess.VCGUIConsole))
            {
                var helper = (HighPrivilegeCommonFunc)AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                // Comparing with SystemInformationWrapper's answer makes the test pass whether or
                // not the machine is online.
                Assert.Equal(SystemInformationWrapper.IsInternertConnected(), helper.IsInternertConnected());
            }
        }
    }
}
