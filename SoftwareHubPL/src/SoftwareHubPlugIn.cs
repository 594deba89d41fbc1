/*
 * Registers a shared plug-in initializer that lets a command-line switch open the software hub
 * view and, in one host process, adds tray menu items. Initialize marks the instance initialized,
 * subscribes to command-line parameter messages, and starts a background thread that builds the
 * tray items. Which items appear depends on the EnableGURU configuration value and on the
 * update-check manager. Each tray item relaunches the executable named in the MiteVelApp constant
 * through ILaunchApp, passing one command argument.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using SoftwareHubPL.ViewModel;
using MiteVelToolkit.ContextMenuLaunchApp;
using MiteVelToolkit.Localization;

namespace SoftwareHubPL
{
    /// <summary>
    /// Shared creation means the container supplies one instance of this initializer.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SoftwareHubPlugIn : IModuleInit
    {
        /// <summary>
        /// ShowPage lowercases each parameter before comparing it with this constant, so the
        /// constant must stay lowercase to ever match.
        /// </summary>
        private const string COMMAND_PARAM_SOFTWARE = "-software";

        private const string MiteVelApp = "NorlaLia.exe";
        private const string CommandParamUpdates = "-updates";
        private const string CommandParamMessages = "ViewMessages";
        private bool _isInitialized;

        public void Initialize()
        {
            IsInitialized = true;

            // only initialize GURU links automatically if this app is running as a host
            if (AppCore.HostProcess == VCHostProcess.ITSupportApp)
            {
                // The lookups and menu additions run off the calling thread, so Initialize returns
                // without waiting for them, and a background thread does not keep the process
                // alive.
                new Thread(AddGURUMenuLinks)
                {
                    IsBackground = true,
                    Name = "GURU Links thread",
                    Priority = ThreadPriority.Normal
                }.Start();
            }

            // The subscription is made in every host process, not only the one that gets tray
            // items.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ShowPage, DispatchThread.Calling);
        }



        public void ConfigureLocalization() { }

        public bool IsInitialized { 
            get 
            { 
                return _isInitialized;
            } 
            set 
            { 
                _isInitialized = value; 
            } 
        }

        private static void ShowPage(CommandLineParametersXME commandLineParametersXME)
        {
            // Each occurrence of the switch triggers its own navigation, and matching ignores
            // case, so "-Software" also opens the view.
            foreach(string s in commandLineParametersXME.CommandLineParameters)
            {
                switch(s.ToLowerInvariant())
                {
                    case SoftwareHubPlugIn.COMMAND_PARAM_SOFTWARE:
                        ShowPage<View.SoftwareHubView>();
                        break;
                }
            }
        }

        public static void ShowPage<T>()
            where T : IPlugin
        {
            // Resolves the plug-in instance of type T from the application service and asks it to
            // navigate to its view.
            AppCore.ApplicationService.GetInstanceOf<T>().NavigateToView();
        }


        private void AddGURUMenuLinks()
        {
            IConfigManager _configManager = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            // The setting is lowercased before comparison, with "false" passed as the default, so
            // "TRUE" also enables the update and messages items.
            if (null != _configManager && _configManager.GetConfig("ManageMyUpdate", "EnableGURU", "false").ToLowerInvariant().Equals("true"))
            {
                ILocalizationService _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

                if (null != _localizationService)
                {
                    TrayIconManager.AddMenuItem(null, new TrayMenuItem(90, _localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1c"), this.LaunchNorlaLiaUpdate));
                }

                if (null != _localizationService)
                {
                    TrayIconManager.AddMenuItem(null, new TrayMenuItem(110, _localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1a"), this.LaunchNorlaLiaMessages));
                }
            }
          
            // && binds before ||: without a config manager nothing more is added, otherwise the
            // software item appears when GURU is enabled or PELVOVANUpdateCheckMgr allows launching.
            if (null == _configManager || !_configManager.GetConfig("ManageMyUpdate", "EnableGURU", "false").ToLowerInvariant().Equals("true") && !PELVOVANUpdateCheckMgr.LaunchPELVOVANUpdateAppIsEnbale())
                return;

            {
                // The localization service is looked up again here because the earlier lookup only
                // happens inside the EnableGURU branch.
                ILocalizationService _localizationService2 = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

                if (null != _localizationService2)
                {
                    TrayIconManager.AddMenuItem(null, new TrayMenuItem(100, _localizationService2.GetLocalizedResource<string>(null, "14.00_MenuOption_1b"), this.LaunchNorlaLiaSoftware));
                }
            }
        }

        private void LaunchNorlaLiaMessages()
        {
            this.LaunchMiteVel(CommandParamMessages);
        }

        private void LaunchNorlaLiaSoftware()
        {
            this.LaunchMiteVel(COMMAND_PARAM_SOFTWARE);
        }

        private void LaunchNorlaLiaUpdate()
        {
            this.LaunchMiteVel(CommandParamUpdates);
        }

        /// <summary>
        /// All three tray handlers funnel through here and differ only in the argument they pass.
        /// If no ILaunchApp instance is available, the click does nothing.
        /// </summary>
        private void LaunchMiteVel(string cmdArg)
        {
            ILaunchApp _launchApp = AppCore.ApplicationService.GetInstanceOf<ILaunchApp>();
            if (null != _launchApp)
            {
                _launchApp.LaunchApplication(MiteVelApp, cmdArg);
            }
        }
    }
}
