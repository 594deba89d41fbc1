namespace VCWebServer
{
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Windows;
    using MiteVelToolkit.App;
    using MiteVelToolkit.Logger;
    using VCWebServer.View;

    /// <summary>
    /// This class is MEF Bootstrapper.
    /// </summary>
    public class VCWebServerBootstrapper : BaseBootstrapper
    {
        /// <summary>
        /// Initializes a new instance of the VCWebServerBootstrapper class.
        /// </summary>
        /// <param name="commandLineArguments">command line argument</param>
        // ReSharper disable once RedundantBaseConstructorCall
        public VCWebServerBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
        }

        /// <summary>
        /// The CreateShell method.
        /// </summary>
        /// <returns> An System.Windows.Window object.</returns>
        protected override Window CreateShell()
        {
            Logger.Log("Application Command Line Parameters:", MiteVelToolkit.Logger.Category.Initialization, MiteVelToolkit.Logger.Priority.Low);
            // Aggregate throws on an empty sequence, so the arguments are joined only when there
            // is at least one. For example, {"-a", "b"} logs as "-a b".
            if (CommandLineArguments != null && CommandLineArguments.Length > 0)
            {
                Logger.Log(CommandLineArguments.Aggregate((sentence, next) => sentence + " " + next), MiteVelToolkit.Logger.Category.Initialization, MiteVelToolkit.Logger.Priority.Medium);
            }
		
            // MainWindow resolves only because ConfigureHostCatalogs adds its assembly to the
            // catalog.
            var window = Container.GetExportedValue<MainWindow>();

            return window;
        }

        /// <summary>
        /// Assign Care Host Process
        /// </summary>
        protected override void ConfigureHost()
        {
            // Tells the shared toolkit that this process is the web server host.
            AppCore.HostProcess = VCHostProcess.VCWebServer;
        }

        /// <summary>
        /// To add the main window to view model
        /// </summary>
        /// <param name="aggregateCatalog">Catalog to be used</param>
        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            // Without this catalog, MEF cannot find the exported MainWindow.
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(MainWindow).Assembly));
        }
		
		/// <summary>
        /// To configure the track logging file
        /// </summary>
        protected override void ConfigureDefaultServices()
        {
            // Base setup runs first; the log name is set after it.
            base.ConfigureDefaultServices();
            Logger.SetLogName("VCWebServer.log");
        }
    }
}
