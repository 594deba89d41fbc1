/*
 * Harness for a user-mode host that adds no extra catalogs and sets the log name from the start
 * info.
 */
using Solution.Updater.Utility.Harness;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;

namespace Solution.Updater.Utility
{
    public class VCAppHarness : MiteVelPluginHarness
    {
        protected override void ConfigureHost()
        {
            AppCore.HostProcess = VCHostProcess.User;
        }

        protected override void ConfigureHostCatalogs(System.ComponentModel.Composition.Hosting.AggregateCatalog catalog)
        {
            // nothing
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();

            // Runs after the base has ensured at least one ILogger exists for this lookup.
            AppCore.ApplicationService.GetInstanceOf<ILogger>().SetLogName(StartInfo.LogName);
        }
    }
}
