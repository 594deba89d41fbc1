/*
 * Configures the shared bootstrapper for this application: it adds this assembly to the
 * composition catalog, marks the host process as VCREAD and uses the container's ReinstallApp
 * export as the main window.
 */
using System.Windows;
using MiteVelToolkit.App;
using System.ComponentModel.Composition.Hosting;

namespace VCREAD
{
    public class VCReadBootstrapper : BaseBootstrapper
    {
        #region constructor

        public VCReadBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
        }

        #endregion

        #region abstract implementation

        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(VCReadBootstrapper).Assembly));
        }

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = VCHostProcess.VCREAD;
        }

        protected override Window CreateShell()
        {
            // Resolution fails unless ReinstallApp is exported from a catalogued assembly.
            return this.Container.GetExportedValue<ReinstallApp>();
        }

        #endregion
    }
}
