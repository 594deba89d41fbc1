/*
 * Provides a hub tile that leads to the premium tools view and keeps its description text in step
 * with license status. The tile is exported once per container. It receives the common-tools
 * integration through its constructor and gets localization, browser and the lazily created
 * premium view as imports. A click logs a metric and shows license warnings. If user account
 * control was accepted, it either opens the premium view or asks in a Yes/No task dialog whether
 * to go to the upsell or license page. License-change messages, handled on a background thread,
 * raise TextChange with one of two description keys.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Localization;
using MiteVelToolkit.APIs;
using Microsoft.WindowsAPICodePack.Dialogs;
using PELVOVANIntegrations.Tools;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.App;
using System.Windows.Threading;
using UpdateCheckAPI;

namespace AdvancedToolsPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemPremiumTools.xaml
    /// </summary>
    [HubItemExport("ADVANCED_TOOLS", "8.H_HubAreaTitle_5a", "8.H_HubAreaText_5b", "AdvancedTools", 10)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemPremiumTools : UserControl, IHubItem
    {
        /// <summary>
        /// CommonTools integration API 
        /// </summary>
        private readonly IIoloCommon _ioloCommon;

        /// <summary>
        /// Localization service
        /// </summary>
        [Import]
        private ILocalizationService _localization;

        /// <summary>
        /// Launch browser API object
        /// </summary>
        [Import]
        private ILaunchBrowser _internetConnectionStatus;

        /// <summary>
        /// Premium tools view reference.
        /// </summary>
        [Import("PremiumToolsView")]
        private Lazy<IPlugin, IPluginMetadata> _premiumToolsView;

        /// <summary>
        /// HubItemPremiumTools constructor
        /// </summary>
        [ImportingConstructor]
        public HubItemPremiumTools(IIoloCommon ioloCommon)
        {
            // The XAML is loaded before the license subscription, so the control exists before any
            // description update can arrive.
            InitializeComponent();
            _ioloCommon = ioloCommon;            
            // Handlers run on a background thread, so TextChange subscribers are called off the UI
            // thread.
            CrossModuleCommunication<IoloLicenseStatusChange>.Subscribe(MonitorDescription, DispatchThread.BackgroundThread);
        }

        public System.Windows.UIElement GetHubItemVisual()
        {
            return this;
        }

        /// <summary>
        /// Navigating to advancedfeatures content view
        /// </summary>
        public void NavigateToContent()
        {
            // The metric is logged before any license check, so every click is counted even when
            // no navigation follows.
            MetricsController.LogItem("Tools", "PremiumTools", "Click");

            if (_ioloCommon != null)
            {
                _ioloCommon.ShowLicenseWarnings();              
            }
                       
            // When user account control was not accepted, the warnings shown above are the only
            // result of the click.
            if (_ioloCommon.UACAccepted)
            {
                if (_ioloCommon != null && _ioloCommon.CanIoloRun)
                {
                    // Value creates the premium view plugin on first access and reuses that same
                    // instance on later clicks.
                    _premiumToolsView.Value.NavigateToView();
                }
                else
                {
                    string message = _localization.GetLocalizedResource<String>("", "08.32_Message_1");
                    // Only Yes continues; answering No or closing the cancelable dialog leaves the
                    // tile where it is.
                    TaskDialogResult res = ShowTaskDialog(message);
                    if (res == Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Yes)
                    {
                        // Without an internet connection the user gets an alert notification
                        // instead of the upsell or license page.
                        if (UpdateCheckAPI.CUpdateEnvironmentCheck.IsInternetAvailable())
                        {
                            if (_ioloCommon != null)
                            {
                                // The status refresh below runs after this call returns, and its
                                // result decides whether the premium view opens in the same click.
                                _ioloCommon.DisplayUpsellOrLicenseMaintenancePage(_ioloCommon.IoloStatus, IoloLicenseSource.IoloStatus);
                                MetricsController.LogItem("AdvancedTools", "PremiumTools", "IOLOUpsell", "Click");

                                int  daysRem; string statusMsg, hexCode;
                                
                                IoloLicenseStatus status;
                                // Only the status output decides what follows; the final true is
                                // passed through as it stands.
                                IoloLicenseErrorCodes status_error = _ioloCommon.RefreshLicenseStatus(out status, out daysRem, out  statusMsg, out  hexCode, true);
                                // Only LicensedNotActivated opens the premium view here; any other
                                // refreshed status ends the click with no navigation.
                                if (status == PELVOVANIntegrations.Tools.IoloLicenseStatus.LicensedNotActivated)
                                {
                                    //Loads Premium view
                                    _premiumToolsView.Value.NavigateToView();                                   
                                }
                            }                           
                        }
                        else
                        {
                            // The notification service is resolved only on this offline path.
                            INotification notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
                            string msg = _localization.GetLocalizedResource<String>("", "01.5.10_LicenseStatus_9e");
                            notification.NotifyUserAsync(false, msg, "", NotificationType.AlertUser, ToastDuration.Mid);
                        }
                    }                    
                }
            }        
        }

        private TaskDialogResult ShowTaskDialog(string message)
        {
            // Cancel is the value returned if the dialog never writes a result.
            TaskDialogResult result = TaskDialogResult.Cancel;
            Action showDialog = () =>
            {
                // Giving the main window's handle as owner ties the dialog to the application
                // window, and it is centered on screen.
                TaskDialog dialog = new TaskDialog
                {
                    OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
                    Cancelable = true,
                    StandardButtons = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Yes |
                        Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.No,
                    InstructionText = string.Empty,
                    Caption = "PELVOVAN Care",
                    Icon = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Information,
                    Text = message,
                    StartupLocation = TaskDialogStartupLocation.CenterScreen,
                };
                result = dialog.Show();
            };
            // Invoke runs the dialog synchronously on the UI dispatcher and blocks the caller
            // until the dialog closes. The lambda has therefore written result before it is
            // returned, even when this method is called from a background thread.
            AppCore.UIDispatcher.Invoke(showDialog, System.Windows.Threading.DispatcherPriority.DataBind);
            return result;
        }

        /// <summary>
        /// Plugin of the premium tools view behind this hub item.
        /// </summary>
        public System.Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                return _premiumToolsView;
            }
        }
        public void Initialize()
        {
            // Non-administrators keep the default description declared in the export attribute.
            if (MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.IsUserInAdminGroup())
            {
                // The alternate description is raised only when the integration can run and no
                // upsell is due; otherwise nothing is raised and the default text stays.
                if (_ioloCommon != null && _ioloCommon.CanIoloRun && !_ioloCommon.ShowUpsell)                
                    TextChange(this, new HubItemTextEventArgs("8.H_HubAreaTitle_5a", "8.H_HubAreaText_5c"));
                                   
            }
        }

        #region IHubItem Members

        public event EventHandler<HubItemTextEventArgs> TextChange;

        #endregion

        /// <summary>
        /// Unlike Initialize, this raises one of the two texts on every message. The tile can
        /// therefore return to the default description after a license change.
        /// </summary>
        private void MonitorDescription(IoloLicenseStatusChange obj)
        {
            if (_ioloCommon != null && _ioloCommon.CanIoloRun && !_ioloCommon.ShowUpsell)
            {
                TextChange(this, new HubItemTextEventArgs("8.H_HubAreaTitle_5a", "8.H_HubAreaText_5c"));
            }
            else
                TextChange(this, new HubItemTextEventArgs("8.H_HubAreaTitle_5a", "8.H_HubAreaText_5b"));
        }
    }
}
