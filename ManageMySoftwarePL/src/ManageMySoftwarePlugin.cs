namespace ManageMySoftwarePL
{
    using System.ComponentModel.Composition;
    using MiteVelToolkit.App.AppCore;
    using MiteVelToolkit.Plugins;
    using MiteVelToolkit.Localization;
    using System.Windows;

    /// <summary>
    /// Provides the IModuleInit for the Manage My Software Plugin.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class ManageMySoftwarePlugin : IModuleInit
    {
        /// <summary>
        /// Continue to install
        /// </summary>
        private const string MMS_CONTINUETOINSTALL = "MMSContinueToInstall";

        /// <summary>
        /// The need reboot or shut down apply application restart
        /// </summary>
        public const string NEEDRESTARTORSHOTDOWN = "NeedRebootOrShutDown";

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            this.IsInitialized = true;
            // The page opens on the switch "ViewManageMySoftware", on the UI thread.
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Subscribe(ShowPage, MiteVelToolkit.App.DispatchThread.UI);
        }

        /// <summary>
        /// Configures the localization.
        /// </summary>
        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Shows the page.
        /// </summary>
        /// <param name="commandLineParametersXME">The command line parameters xme.</param>
        private void ShowPage(MiteVelToolkit.PubSub.CommandLineParametersXME commandLineParametersXME)
        {
            // Every matching argument triggers navigation, so a repeated "viewmanagemysoftware"
            // navigates once per occurrence.
            foreach (string param in commandLineParametersXME.CommandLineParameters)
            {
                // Lower-cased with the invariant culture so matching ignores case and the user's
                // locale.
                string commandparam = param.ToLowerInvariant();
                switch (commandparam)
                {
                    // Unknown arguments fall through without effect.
                    case "viewmanagemysoftware":
                        ManageMySoftwarePlugin.ShowPage<ManageMySoftwarePL.View.InstallView>();
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the page.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static void ShowPage<T>() where T : IPlugin
        {
            // T is resolved from the application service container, so the view type must be
            // registered there or the call fails.
            ApplicationService.GetInstanceOf<T>().NavigateToView();
        }
    }
}
