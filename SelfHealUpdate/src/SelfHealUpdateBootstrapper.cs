using System.ComponentModel.Composition.Hosting;
using System.Windows;
using MiteVelToolkit.App;

namespace SelfHealUpdate
{
    /// <summary>
    /// Bootstrapper means the Entry Main Function for Modular Program. Explore the Shell
    /// </summary>
    public class SelfHealUpdateBootstrapper : BaseBootstrapper
    {
        /// <summary>
        ///  Declare SelfHealUpdateBootstrapper
        /// </summary>
        /// <param name="commandLineArguments"> Parameter of program</param>
        public SelfHealUpdateBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
        }

        /// <summary>
        /// Override the console config
        /// </summary>
        /// <param name="aggregateCatalog">AggregateCatalog type</param>
        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            // Only this assembly is added, so the catalog finds Window1 through its [Export].
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(SelfHealUpdateBootstrapper).Assembly));
        }

        /// <summary>
        /// config the console host.
        /// </summary>
        protected override void ConfigureHost()
        {
            AppCore.HostProcess = VCHostProcess.VCSelfHeal;
        }

        /// <summary>
        /// Create the Shell of program
        /// </summary>
        /// <returns>return the shell of program.</returns>
        protected override Window CreateShell()
        {
            // Window1 is a shared part, so the container builds one instance, and silent-mode work
            // runs in its constructor here.
            return Container.GetExportedValue<Window1>();
        }
    }
}
