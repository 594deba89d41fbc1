/*
 * Registers a single shared MEF module that, once initialized, listens on the UI thread for two
 * cross-module messages: command-line parameters and a drive-test request. Each recognized
 * command-line switch is blanked in the message's parameter array. It then opens the recovery view
 * and runs a command on that view's view model. A drive-test request goes to the diagnostics view
 * model's HDD test, but only in one host process and for one event target.
 */
using AdvancedToolsPL.View;
using AdvancedToolsPL.ViewModel;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace AdvancedToolsPL
{
    /// <summary>
    /// Shared creation means the container hands out one instance, so the subscriptions made in
    /// Initialize belong to that one object.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AdvancedToolsPlugin : IModuleInit
    {
        //Command-line constants
        const string CRM_COMMAND_PARAM = "-create_disc";
        const string HARDWARE_DIAGNOSTICS_EVENT_TARGET = "hardwarediagnostics";
        const string HARDWARE_DIAGNOSTICS_REFRESH_EVENT_TARGET = "diagnostics";
        /// <summary>
        /// Arguments are lower-cased before matching, so these switch values must stay lower-case;
        /// a mixed-case switch such as -Install_App_Drv still matches.
        /// </summary>
        const string READ_COMMAND_PARAM = "-install_app_drv";
        const string OPT_USE_LEGACY_READ = "UseLegacyRead";

        bool _crmLaunched = false;
        bool _readLaunched = false;
       
        /// <summary>
        /// Implementation of initialize
        /// </summary>
        public void Initialize()
        {
            // The flag is set before subscribing, so it already reads true while the subscriptions
            // are being made.
            IsInitialized = true;
            // Both handlers are dispatched to the UI thread, so they can navigate views and
            // execute view-model commands directly.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UIThread);           
            CrossModuleCommunication<SeagateTestXME>.Subscribe(StartSeagateTest, DispatchThread.UIThread);

        }

        public void ConfigureLocalization()
        {
        }

        bool _isInitialized = false;
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            set
            {
                _isInitialized = value;
            }
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Every argument is examined, so if the same switch appears twice, its
            // page-and-command action runs twice.
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string arg = xme.CommandLineParameters[i];

                switch (arg.ToLowerInvariant())
                {
                    // Blanking the entry changes the array carried by the xme object itself, so a
                    // later pass over that same array no longer sees the switch.
                    case CRM_COMMAND_PARAM:
                        //clear up the command
                        xme.CommandLineParameters[i] = string.Empty;
                        ShowRecoveryPageWithCRMLaunch(this);
                        break;
                    case READ_COMMAND_PARAM:
                        //clear up the command
                        xme.CommandLineParameters[i] = string.Empty;
                        ShowRecoveryPageWithREADLaunch();
                        break;
                    default:
                        break;
                }
            }
        }

        private void ShowRecoveryPageWithCRMLaunch(AdvancedToolsPlugin advancedToolsPlugin)
        {
            //Load Recovery and Restore page and launch CRM
            ShowPage<RecoveryView>();
            // The recovery view model is resolved after navigation and its command is executed
            // with a null parameter.
            AppCore.ApplicationService.GetInstanceOf<RecoveryViewModel>().LaunchCrmCommand.Execute(null);
        }

        private void ShowRecoveryPageWithREADLaunch()
        {
            //Load Recovery and Restore page and launch Read
            ShowPage<RecoveryView>();
            AppCore.ApplicationService.GetInstanceOf<RecoveryViewModel>().LaunchReadCommand.Execute(null);
        }

        /// <summary>
        /// Resolves the plugin of type T from the application service and asks that instance to
        /// navigate to its own view.
        /// </summary>
        public static void ShowPage<T>() where T : IPlugin
        {            
            var viewModel = AppCore.ApplicationService.GetInstanceOf<T>();
            viewModel.NavigateToView();
        }
        private void StartSeagateTest(object o)
        {
            // Requests that arrive in any other host process are ignored entirely.
            if (AppCore.HostProcess == VCHostProcess.MiteVel)
            {
                SeagateTestXME xme = o as SeagateTestXME;
                // Lower-casing makes the target match case-insensitively, so "HardwareDiagnostics"
                // matches and any other target is ignored.
                if (xme.EventTarget.ToLowerInvariant() == HARDWARE_DIAGNOSTICS_EVENT_TARGET)
                {
                    DiagnosticsViewModel diagnosticsViewModel = AppCore.ApplicationService.GetInstanceOf<DiagnosticsViewModel>();
                    
                    // The ShortTest value from the message is passed straight through to choose
                    // how RunHddTest runs.
                    if (diagnosticsViewModel != null)
                        diagnosticsViewModel.RunHddTest(xme.ShortTest);
                }
            }
        }
       
    }
}
