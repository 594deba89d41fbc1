/*
 * Checks that the harness still sets the PluginsLoading handle when the root plug-in folder does
 * not exist, so waiters are not left blocked. The GUID-named temp path is never created, and
 * Shutdown runs in finally so the shared PropertyBag is reset.
 */
using System;
using System.IO;
using System.Threading;
using MiteVelToolkit.App;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

namespace MiteVelToolkit.Tests
{
    public class HarnessPluginsLoadingTests
    {
        [Fact]
        public void PluginsLoadingIsReleasedWhenThePluginFolderIsMissing()
        {
            var harness = new VCAppHarness();
            var startInfo = new HarnessStartInfo { RootPluginFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), InitializePlugins = true, LogName = "harness.log" };
            startInfo.Plugins.Add(new SimplePluginDefinition("Missing", Aspect.PL));
            harness.Run(startInfo);
            try
            {
                Assert.True(((EventWaitHandle)AppCore.PropertyBag["PluginsLoading"]).WaitOne(0));
            }
            finally
            {
                harness.Shutdown();
            }
        }
    }
}
