/*
 * Serves as the software-hub tile for updates. When clicked, it decides whether to open the update
 * view or show a dialog instead. NavigateToContent logs the click and stops with a message in
 * audit mode. It does nothing further when connectivity is not allowed. Otherwise it passes a
 * series of gates: a pending restart-later prompt, a cross-module query about self-update, and the
 * update manager's self-update status. A local flag carries each gate's outcome to the next, and
 * only the NO_SELFUPDATE_AVAILABLE status reaches NavigateToUpdateView.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.App;
using MiteVelToolkit.APIs;
using MiteVelToolkit.APIs.PELVOVANUpdate;
using ManageMyUpdateAPI;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Localization;
using MiteVelToolkit.AuditMode;
using MiteVelToolkit.Metrics;
using System.Media;
using MiteVelToolkit.Constants;

namespace ManageMyUpdatePL.View.Hub
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport("SOFTWARE_HUB", "10.H_HubAreaTitle_4a", "10.H_HubAreaText_4b", "ManageMyUpdatePL", 30)]

    public partial class HubItemPELVOVANUpdate : UserControl, IHubItem
    {
        #region private fields
        /// <summary>
        /// Imported by the "UpdateView" contract. Lazy defers creating the plugin until
        /// NavigateToUpdateView reads Value, and the Plugin property hands the same Lazy instance
        /// to the hub.
        /// </summary>
        [Import("UpdateView")]
        private Lazy<IPlugin, IPluginMetadata> _updateView;

        /// <summary>
        /// AllowDefault lets composition succeed without a localization service, so this can be
        /// null; the audit branch and the online prompts check it.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Can stay null after composition because of AllowDefault; NavigateToContent then resolves
        /// it from the application service before its first use.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;

        [Import]
        private IUpdate _updateManager;
        #endregion

        #region constructor 
        public HubItemPELVOVANUpdate()
        {
            this.InitializeComponent();
            // Binding expressions in the XAML resolve against this control's own members rather
            // than a separate view model.
            this.DataContext = this;
        }
        #endregion

        #region IHubItem Members

        public UIElement GetHubItemVisual()
        {
            // The control itself is the tile's visual; with the Shared creation policy one
            // instance is returned on every request.
            return this;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("ManageSoftware", "Updates", "Click");
            //Check if device is in Audit mode
            IAuditMode ams = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
            // ams is null when no audit-mode service is available, and in that case the normal
            // connectivity path runs.
            if (null != ams && ams.IsInAuditMode())
            {
                #region Feature not supported dialog
                // Feature not supported in Audit Mode
                if (null != _localizationService)
                {
                    // A missing resource falls back to its key in brackets, e.g.
                    // "[FeatureNotSupportedInAuditMessage]", so the dialog never shows null text.
                    // Without a localization service no dialog appears, but the method still
                    // returns.
                    object AuditString = _localizationService.GetLocalizedResource(Constants.CONFIG_ManageMyUpdateResourceFile, "FeatureNotSupportedInAuditMessage") ?? String.Format("[{0}]", "FeatureNotSupportedInAuditMessage");
                    object Logo = _localizationService.GetLocalizedResource(Constants.CONFIG_ManageMyUpdateResourceFile, "02.00_Logo_A") ?? String.Format("[{0}]", "02.00_Logo_A");
                    ManageUpdateUtility.ShowTaskDialog(Logo.ToString(), AuditString.ToString(), string.Empty, 1, Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.None, null);
                }
                #endregion
                return;
            }
            else
            {
                //Check If Internet connectivity is enables
                if (_launchBrowser == null)
                {
                    _launchBrowser = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
                }
                // When the connection is not allowed, the method ends with no dialog and no
                // navigation.
                if (_launchBrowser.IsConnectionAllowed(true, true))
                {
                    //if Manage update is in Rebooting or Shutting down state checked for Restart lator status
                    bool checkingUpdate = false;
                    // A pending restart-later state takes priority: the reboot or shutdown dialog
                    // replaces both the self-update query and navigation.
                    if (_updateManager != null && _updateManager.RestartLaterPrompt == true)
                    {
                        _updateManager.ShowRebootOrShutdownDlg();
                        checkingUpdate = true;
                    }

                    // The lambda captures checkingUpdate itself, not a copy. If the reply is
                    // handled before the status check below, a true PluginReply in its first
                    // element suppresses that check and the navigation.
                    var successCalBack = new Action<CrossModuleCallbackData[]>((CrossModuleCallbackData[] replyData) =>
                        {

                            if (null != replyData && replyData.Length > 0 && (bool)replyData[0].PluginReply)
                            {
                                object CheckingForSelfUpdate = (_localizationService != null ? _localizationService.GetLocalizedResource(Constants.CONFIG_ManageMyUpdateResourceFile, "11.02_Message_1") : null) ?? String.Format("[{0}]", "11.09_Message_1");
                                object Logo = (_localizationService != null ? _localizationService.GetLocalizedResource(Constants.CONFIG_ManageMyUpdateResourceFile, "02.00_Logo_A") : null) ?? String.Format("[{0}]", "02.00_Logo_A");
                                var taskDialogResult = ManageUpdateUtility.ShowTaskDialog(Logo.ToString(), CheckingForSelfUpdate.ToString(), string.Empty, 1, Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Information, null);
                                    checkingUpdate = true;
                            }
                        });
                    if (!checkingUpdate)
                    {
                        var crossModCommData = new QueryMiteVelSelfUpdateXME()
                        {
                            EventTarget = "CheckingSelfUpdate"
                        };
                        // Sent only when no restart dialog was shown; the reply is handled by the
                        // callback defined above.
                        CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(crossModCommData, successCalBack);
                    }

                    if (!checkingUpdate)
                    {
                        // Only two statuses lead anywhere. PROMPT asks the user and installs on
                        // Yes, and NO_SELFUPDATE_AVAILABLE opens the update view; any other status
                        // leaves the user on the hub.
                        if (_updateManager != null && _updateManager.GetSelfUpdate == SelfUpdateStatus.SELFUPDATE_PROMPT)
                        {
                            object SelfUpdateMessage = (_localizationService != null ? _localizationService.GetLocalizedResource(Constants.CONFIG_ManageMyUpdateResourceFile, "11.09_Message_1") : null) ?? String.Format("[{0}]", "11.09_Message_1");
                            object Logo = (_localizationService != null ? _localizationService.GetLocalizedResource(Constants.CONFIG_ManageMyUpdateResourceFile, "02.00_Logo_A") : null) ?? String.Format("[{0}]", "02.00_Logo_A");
                            var taskDialogResult = ManageUpdateUtility.ShowTaskDialog(Logo.ToString(), SelfUpdateMessage.ToString(), string.Empty, 6, Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Information, null);
                            if (taskDialogResult == Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Yes)
                            {
                                // No navigation follows the self-update install; declining the
                                // dialog also leaves the user on the hub.
                                _updateManager.DownloadAndInstallSelfUpdate();
                            }

                        }
                        else if (_updateManager != null && _updateManager.GetSelfUpdate == SelfUpdateStatus.NO_SELFUPDATE_AVAILABLE)
                        {
                            // show ManageMyUpdate main Navigation Screen
                            NavigateToUpdateView();
                        }

                    }

                }

            }
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return this._updateView; }
        }

        void NavigateToUpdateView()
        {
            // First access to Value creates the imported plugin; later calls reuse the same
            // instance.
            this._updateView.Value.NavigateToView();
        }

        public void Initialize()
        {

        }
  
        #endregion

        #region events

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
