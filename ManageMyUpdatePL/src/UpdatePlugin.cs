using System;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Configuration;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;


namespace ManageMyUpdatePL
{
    /// <summary>
    /// Export of ManageMyUpdatePL class
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class UpdatePlugin : IModuleInit
    {
        /// <summary>
        /// Initializes class with given parameters
        /// </summary>
        /// <remarks>
        /// Do not add things here, Do in Module Load.
        /// Only add initialization stuff as initiliaze is called on view load/show.
        /// Host creates this object when the view/plugin is shown.
        /// This class cannot hold any static state.
        /// It gets destroyed when the view/plugin is hidden.
        /// </remarks>
        public void Initialize()
        {
            IsInitialized = true;
            //Subscribe to event for command line parameter passed to the application
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ShowPage, DispatchThread.CurrentThread);
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(CrossPluginCommand, DispatchThread.CurrentThread);
        }

        
        public void ConfigureLocalization()
        {}
        /// <summary>
        /// This property exists to be compliant with IModuleInit interface of pluginmanager.
        /// PluginManager calls this twice for a plugin. We prevent it.
        /// </summary>
        public bool IsInitialized{get;set;}
        private void CrossPluginCommand(CrossPluginCommandXME command)
        {
            // Command and target must match exactly, case included. Data is passed on unchanged to
            // the navigation manager.
            if (command.Command == "display" && command.EventTarget == "updates")
            {
                var updpage = ApplicationService.GetInstanceOf<ManageMyUpdatePL.View.UpdateView>();
                this._nav.NavigateTo(updpage, command.Data);
            }
        }

        private const string COMMAND_PARAM_UPDATES = @"-updates";

        private const string COMMAND_PARAM_UPDATES2 = @"-viewmanagemyupdate";

        ///<summary>
        /// Navigates to View depending on commandline argument given from
        ///responsible program.
        ///</summary>
        ///<param name="commandLineParametersXME">XME</param>
        ///<remarks>
        /// This is called when commandline argument is passed inorder
        /// to show the view in response to the command line argument.
        /// </remarks>
        private void ShowPage(CommandLineParametersXME commandLineParametersXME)
        {
            foreach (var commandLineParameter in commandLineParametersXME.CommandLineParameters)
            {
                // Parameters are lowercased before matching, so "-Updates" also matches. Each
                // matching parameter runs the checks again, so passing both switches can show the
                // dialogs twice.
                switch (commandLineParameter.ToLowerInvariant())
                {
                    // "Updates" command line parameter is to navigate the app
                    // to Manages section of the application. This command is
                    // executed by if (ManageMyUpdate.exe -updates is lauched (programmatically or via context menu)
                    case COMMAND_PARAM_UPDATES:
                        {

                            // browse updates only if selfupdate check returns none.
                            if (NavigateToContent() == true)
                                ShowPage<View.UpdateView>();
                        }
                        break;
                    case COMMAND_PARAM_UPDATES2:
                        {

                            // browse updates only if selfupdate check returns none.
                            if (NavigateToContent() == true)
                                ShowPage<View.UpdateView>();

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Show the view after navigation plugin view is loaded
        /// </summary>
        /// <typeparam name="T">Generic type for IPlugin</typeparam>
        public static void ShowPage<T>()
            where T : IPlugin
        {
            // Resolves the view instance from the application service and lets it navigate itself.
            var page = ApplicationService.GetInstanceOf<T>();
            page.NavigateToView();
        }

        bool NavigateToContent()
        {
            bool navigateToContent = false;

            var auditMgr = ApplicationService.GetInstanceOf<MiteVelToolkit.AuditMode.IAuditMode>();

            // The order matters: audit mode, connection, pending restart, available self-update,
            // then the self-update check. Each earlier block stops the later ones, and only the
            // last step can return true.
            if (auditMgr != null && auditMgr.IsInAuditMode())
            {
                // Without a localization service, audit mode still blocks navigation but shows no
                // message.
                if (_localizationService != null)
                {
                    var msg = _localizationService.GetLocalizedResource("", "FeatureNotSupportedInAuditMessage") ?? string.Format("[{0}]", "FeatureNotSupportedInAuditMessage");
                    var title = _localizationService.GetLocalizedResource("", "02.00_Logo_A") ??
                            string.Format("[{0}]", "02.00_Logo_A");
                    ManageMyUpdateAPI.ManageUpdateUtility.ShowTaskDialog(title.ToString(),
                            msg.ToString(), string.Empty, 1,
                            Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.None);
                }

                return false;
            }

            //Gets a reference to LaunchBrowser API, if not there before
            if (_launchBrowser == null)
                _launchBrowser = ApplicationService.GetInstanceOf
                <MiteVelToolkit.APIs.ILaunchBrowser>();

            // When no connection is allowed, navigation is refused with no message.
            if (_launchBrowser.IsConnectionAllowed(true, true))
            {
                bool dependencyHandled = false;

                // A pending restart comes first. The reboot dialog is shown and the update view is
                // not opened.
                if (_updateManager != null && _updateManager.RestartLaterPrompt == true)
                {
                    _updateManager.ShowRebootOrShutdownDlg();
                    dependencyHandled = true;
                }

                if (dependencyHandled == false)
                {
                    // An available self-update also keeps the view closed, whatever the user
                    // answers.
                    dependencyHandled = GetSelfUpdate();
                }

                if (dependencyHandled == false)
                {
                    // This plugin also receives the message, but the parameter matches neither of
                    // its switches, so ShowPage ignores it.
                    string[] cmdparams = new string[] { "-selfupdatecheck" };
                    var commandLineParam = new MiteVelToolkit.PubSub.CommandLineParametersXME() { CommandLineParameters = cmdparams };
                    MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Publish(commandLineParam);

                    // The status is read right after publishing, and the view opens only when it
                    // reports Failed.
                    navigateToContent = SelfUpdateAvailable();
                }
            }

            return navigateToContent;
        }

        /// <summary>
        /// Check the self update status to decide whether the updates can be browsed
        /// </summary>
        /// <returns>self update status</returns>
        private bool SelfUpdateAvailable()
        {
            bool checkForSelfUpdate = false;
            if (_updateManager != null)
            {
                // Only Failed returns true. Any other status, or no update manager, keeps the view
                // closed.
                if (_updateManager.GetSelfUpdate == MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus.Failed)
                    checkForSelfUpdate = true;
            }

            return checkForSelfUpdate;
        }

        /// <summary>
        /// Check Plugin HH-SelfUpdate is present.
        /// If Present Call function to Download and Install the patch or update
        /// </summary>
        /// <returns>self update status</returns>
        bool GetSelfUpdate()
        {
            bool doSelfUpdate = false;
            if (_updateManager != null)
            {
                // Returns true for Available even when the user declines, so the caller treats the
                // self-update as handled either way.
                if (_updateManager.GetSelfUpdate == MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus.Available)
                {
                    doSelfUpdate = true;

                    var msg = (_localizationService != null ? _localizationService.GetLocalizedResource("", "11.09_Message_1") : null) ??
                                                    string.Format("[{0}]", "11.09_Message_1");
                    var title = (_localizationService != null ? _localizationService.GetLocalizedResource("", "02.00_Logo_A") : null) ??
                            string.Format("[{0}]", "02.00_Logo_A");

                    // Yes and No are combined as flags and passed to the dialog helper as a raw
                    // uint.
                    var taskdg = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Yes;
                    taskdg |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.No;
                    var tdret = ManageMyUpdateAPI.ManageUpdateUtility.ShowTaskDialog(title.ToString(),
                                      msg.ToString(), string.Empty, (uint)taskdg,
                                      Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Information);

                    if (tdret == Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Yes)
                    {
                        if (_updateManager != null)
                            _updateManager.DownloadAndInstallSelfUpdate();
                    }
                }
            }

            return doSelfUpdate;
        }

        //To Launch browser
        [Import(typeof(MiteVelToolkit.INavigationManager))]
        private MiteVelToolkit.INavigationManager _nav;

        /// <summary>
        /// These two imports allow defaults and may be null. The launch browser is looked up again
        /// on demand while it is null.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private MiteVelToolkit.Localization.ILocalizationService _localizationService;
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private MiteVelToolkit.APIs.ILaunchBrowser _launchBrowser;

        [Import]
        private ManageMyUpdateAPI.IUpdate _updateManager;
    }
}
