using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

namespace CommonPluginBL.Tests
{
    /// <summary>The helper on the GUI console host, where its jobs run in process.</summary>
    public class HelperOutputAndConnectionTests
    {
        private class ConsoleHost : VCAppHarness, IDisposable
        {
            public ConsoleHost()
            {
                var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "CommonPluginBL.log" };
                startInfo.Plugins.Add(new SimplePluginDefinition("CommonPlugin", Aspect.BL));
                Run(startInfo);
            }

            public void Dispose()
            {
                Shutdown();
            }

            protected override void ConfigureHostCatalogs(System.ComponentModel.Composition.Hosting.AggregateCatalog catalog)
            {
                catalog.Catalogs.Add(new System.ComponentModel.Composition.Hosting.AssemblyCatalog(typeof(AuditMode).Assembly));
            }

            protected override void BeforePluginInitialization()
            {
                AppCore.HostProcess = VCHostProcess.VCGUIConsole;
            }
        }

        [Fact]
        public void ABatteryLogLongerThanThePipeHoldsIsReadWhole()
        {
            string program = AppDomain.CurrentDomain.BaseDirectory + "BatteryModule.exe";
            File.WriteAllText(program, "#!/bin/sh\n[ \"$1\" = Log ] && seq 1 20000\nexit 0\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            try
            {
                using (new ConsoleHost())
                {
                    var helper = (HighPrivilegeCommonFunc)AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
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
            using (new ConsoleHost())
            {
                var helper = (HighPrivilegeCommonFunc)AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                Assert.Equal(SystemInformationWrapper.IsInternertConnected(), helper.IsInternertConnected());
            }
        }
    }
}
