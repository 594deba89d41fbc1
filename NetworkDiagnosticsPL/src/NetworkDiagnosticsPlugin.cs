/*
 * Acts as the MEF-exported, shared module initializer for the network diagnostics plugin.
 * Initialize marks the module as initialized and subscribes ParseCommandLine to
 * CommandLineParametersXME messages on the current dispatch thread. Each matching command-line
 * switch then resolves the NetworkDiagnosticsView plugin and navigates to it.
 * ConfigureLocalization registers this assembly's resources under "NetworkDiagnostics", the same
 * name the converter uses for its lookups.
 */
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using System.ComponentModel.Composition;
using NetworkDiagnosticsPL.View;

namespace NetworkDiagnosticsPL
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IModuleInit))]
    class NetworkDiagnosticsPlugin : IModuleInit
    {
        #region Implementation of IModuleInit

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(
                ParseCommandLine, DispatchThread.CurrentThread);
        }

        public void ConfigureLocalization()
        {
            //get localization service through appcore instance
            ILocalizationService localizationService =
                ApplicationService.GetInstanceOf<ILocalizationService>();
            //pass in the module name and the resource manager to be used for localization
            localizationService.AssignResourcesForPlugin("NetworkDiagnostics",
                Properties.Resources.ResourceManager);
        }

        public bool IsInitialized
        {
            get; set;
        }
        #endregion

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            foreach(var parameter in xme.CommandLineParameters)
            {
                // Lower-casing makes the switch case-insensitive, so "-NetworkDiagnostics" also
                // matches; a repeated switch navigates once per occurrence, and other parameters
                // are ignored.
                switch(parameter.ToLowerInvariant())
                {
                    case "-networkdiagnostics":
                        ShowPage<NetworkDiagnosticsView>();
                        break;
                }
            }
        }

        /// <summary>
        /// T is resolved from the application service on every call and then asked to show its own
        /// view.
        /// </summary>
        private void ShowPage<T>() where T : IPlugin
        {
            var plugin = ApplicationService.GetInstanceOf<T>();
            plugin.NavigateToView();
        }
    }

}
