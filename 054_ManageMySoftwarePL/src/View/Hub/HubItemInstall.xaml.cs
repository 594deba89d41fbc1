/*
 * Exports a shared hub tile that, when clicked, runs a chain of checks before opening the install
 * view. NavigateToContent stops with a notice when UAC is disabled. When the recovery-partition
 * check does not return 1, it hands off to an apps-and-drivers launch through a published command
 * line. It also stops in audit mode, and shows a restart or shutdown prompt when either registry
 * flag is set. Otherwise it asks other modules whether a self-update task is running, then, on a
 * worker thread, whether a newer version exists and whether a database update is running, before
 * navigating on the UI dispatcher. Every message box goes through ShowTaskDialog, which configures
 * the dialog on the dispatcher and shows it from the calling thread.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.UserAccessControl;
using HighPrivilegeCommonFunc = MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVel.Utilities;
using VCUtilities = MiteVel.Utilities.VCUtilities;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Interop;
using System.Threading;
using MiteVelToolkit.AuditMode;

namespace ManageMySoftwarePL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemInstall.xaml
    /// </summary>
    [HubItemExport("SOFTWARE_HUB",
        "10.H_HubAreaTitle_3a",
        "10.H_HubAreaText_3b",
        "ManageMySoftwarePL",
        20)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemInstall : UserControl, IHubItem
    {
        /// <summary>
        /// Registry value names read through GetRegistryValue; a non-empty value in either one
        /// makes NavigateToContent show the restart or shutdown prompt instead of the install view.
        /// </summary>
        private const string MMS_CONTINUETOINSTALL = "MMSContinueToInstall";
        public const string NEEDRESTARTORSHOTDOWN = "NeedRebootOrShutDown";
        /// <summary>
        /// Command-line switch published over CrossModuleCommunication so that another module
        /// starts the apps-and-drivers flow in place of this hub item's view.
        /// </summary>
        private const string COMMAND_PARAM_INSTALL_APP_DRV = "-install_app_driver";

        /// <summary>
        /// Install view plugin supplied by MEF; Plugin hands it to the host, and
        /// NavigateToUpdateView creates its value through Lazy on first access.
        /// </summary>
        [Import(typeof(InstallView))]
        private Lazy<IPlugin, IPluginMetadata> _installView;
        /// <summary>
        /// AllowDefault lets composition succeed with this left null when no ISoftwareManager
        /// export exists, and AllowRecomposition lets MEF swap it later; it is used only in the
        /// pending restart or shutdown branch.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ManageMySoftwareAPI.ISoftwareManager _softwareManager;

        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private Lazy<UserAccessControl> _userAccessControl;

        /// <summary>
        /// Can be null after composition; NavigateToContent then resolves it from
        /// AppCore.ApplicationService before the recovery-partition check.
        /// </summary>
        [Import]
        private HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc _iHighCommonFunc;

        //EventWaitHandle for network connetion
        private EventWaitHandle _eventHandleNet;
        /// <summary>
        /// Initializes a new instance of the HubItemInstall class.
        /// </summary>
        public HubItemInstall()
        {
            this.InitializeComponent();
            // Binding context is the control itself, so the XAML binds straight to this class's
            // members.
            this.DataContext = this;
        }

        /// <summary>
        /// Returns reference to Hub item UI visualization
        /// </summary>
        /// <returns>reference to Hub item UI visualization</returns>
        public UIElement GetHubItemVisual()
        {
            // The control itself is the tile visual; with CreationPolicy.Shared, MEF hands out
            // this single instance everywhere it is imported.
            return this;
        }

        /// <summary>
        /// Triggers Navigation to content when hub item is clicked
        /// </summary>
        public void NavigateToContent()
        {
            // The click metric is logged before any check, so it counts even when a later guard
            // keeps the user on the hub.
            MetricsController.LogItem("ManageSoftware", "Software", "Click" , null);
            //Uac is disable
            if (_userAccessControl.Value.IsUACDisabled())
            {
                var message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                var caption = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                // Ok-only notice; the return below leaves the user on the hub without any further
                // checks.
                ShowTaskDialog(caption, message, string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Information);
                return;
            }
            
            //Lazy initialization
            if (null == _iHighCommonFunc)
            {
                // Fallback resolution for when the import above was left null.
                _iHighCommonFunc = AppCore.ApplicationService.GetInstanceOf<HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();
            }
            // If the service still cannot be resolved, this whole branch is skipped and the flow
            // falls through to the audit-mode check; any result other than 1 diverts to the
            // apps-and-drivers launch.
            if ( null != _iHighCommonFunc 
                && 1 != _iHighCommonFunc.CheckWin7RecoveryPartition())
            {
                // When IsCheckP1Exist is true, the user is first asked to insert media; Cancel
                // returns without publishing anything.
                if (VCUtilities.VCCommonFunc.IsCheckP1Exist())
                {
                    var tmpTextForDrive = _localizationService.GetLocalizedResource("", "VC_Insert_Media");
                    var dlgRet       = ShowTaskDialog(_localizationService.GetLocalizedResource("", "02.00_Logo_A").ToString(),
                                                      tmpTextForDrive.ToString(),
                                                      string.Empty,
                                                      (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                                                      TaskDialogStandardIcon.Information);
                    if(TaskDialogResult.Ok == dlgRet)
                    {
                        // Saves the current plugin state and maximizes the hub before the launch
                        // message hands control to another module.
                        CollectCurrentPage();
                        var param = new CommandLineParametersXME { CommandLineParameters = new string[] { COMMAND_PARAM_INSTALL_APP_DRV } };
                        
                        //publish launch apps and drivers message
                        CrossModuleCommunication<CommandLineParametersXME>.Publish(param);    
                    }      
                    return;
                }

                // Same hand-off as above, without the media prompt.
                CollectCurrentPage();
                var paramx = new CommandLineParametersXME { CommandLineParameters = new string[] { COMMAND_PARAM_INSTALL_APP_DRV } };
                
                //publish launch apps and drivers message
                CrossModuleCommunication<CommandLineParametersXME>.Publish(paramx);
                return;
            }

            // check audit mode auditmode
            var auditMode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
            // A null IAuditMode instance is treated as not in audit mode.
            if (null != auditMode && auditMode.IsInAuditMode())
            {
                // The ?? fallback yields the bracketed key, for example
                // "[FeatureNotSupportedInAuditMessage]", so a missing translation still shows
                // readable text.
                var formatedMsg = _localizationService.GetLocalizedResource("", "FeatureNotSupportedInAuditMessage") ?? String.Format("[{0}]", "FeatureNotSupportedInAuditMessage");
                var formatedCaption = _localizationService.GetLocalizedResource("", "02.00_Logo_A") ?? String.Format("[{0}]", "02.00_Logo_A");
                ShowTaskDialog(formatedCaption.ToString(), formatedMsg.ToString(), string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.None);
                return;
            }

            // Example: needReboot "ShutDown" (equal to RestartShutDown.ShutDown.ToString(),
            // compared ordinally and case-sensitively) gives the shutdown dialog; any other
            // non-empty value, or an empty needReboot with MMSContinueToInstall set, gives
            // Restart_ContinueToInstall.
            string needReboot = VCUtilities.VCCommonFunc.GetRegistryValue(NEEDRESTARTORSHOTDOWN);
            if (!string.IsNullOrEmpty(needReboot) || !string.IsNullOrEmpty(VCUtilities.VCCommonFunc.GetRegistryValue(MMS_CONTINUETOINSTALL)))
            {
                if (string.Equals(needReboot, ManageMySoftwareAPI.RestartShutDown.ShutDown.ToString()))
                {
                    _softwareManager.ShowRebootOrShutDownDiaglog(ManageMySoftwareAPI.RestartShutDown.ShutDown);
                }
                else
                    _softwareManager.ShowRebootOrShutDownDiaglog(ManageMySoftwareAPI.RestartShutDown.Restart_ContinueToInstall);
                return;
            }



            // Set to true by deckUACAction when a self-update task reports it is running; read
            // after Ask returns to decide whether to start the version query thread.
            bool checkingUpdate = false;
            // Treats the first reply's PluginReply as a bool meaning a self-update task is
            // running; a null or empty reply leaves checkingUpdate false. Both branches look up
            // 11.02_Message_1, and PELVOVANUpdateIsEnbale changes only the bracketed fallback
            // text.
            Action<CrossModuleCallbackData[]> deckUACAction = new Action<CrossModuleCallbackData[]>(
                                                                                    (CrossModuleCallbackData[] replyData) =>
                                                                                    {
                                                                                        //task is running
                                                                                        if (replyData != null && replyData.Length > 0 &&
                                                                                            ((bool)replyData[0].PluginReply))
                                                                                        {
                                                                                            object message = string.Empty;
                                                                                            if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                                                                                            {
                                                                                                message = _localizationService.GetLocalizedResource("", "11.02_Message_1") ?? String.Format("[{0}]", "11.09_Message_1");
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                message = _localizationService.GetLocalizedResource("", "11.02_Message_1") ?? String.Format("[{0}]", "11.09_Message_11");
                                                                                            }
                                                                                            var caption = _localizationService.GetLocalizedResource("", "02.00_Logo_A") ?? String.Format("[{0}]", "02.00_Logo_A");
                                                                                            ShowTaskDialog(caption.ToString(), message.ToString(), string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Information);
                                                                                            checkingUpdate = true;
                                                                                        }
                                                                                    }
                                                                             );

            // EventTarget selects which question the answering module handles; here it asks
            // whether a self-update check is in progress.
            var deckUAC = new QueryMiteVelSelfUpdateXME { EventTarget = "CheckingSelfUpdate" };
            CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(deckUAC, deckUACAction);

            // Handles three outcomes from the version query: HasNewVersion shows a Yes/No prompt;
            // UnHasNewVersion or an empty reply goes on to the database check and navigation; a
            // null reply or any other status does nothing.
            Action<CrossModuleCallbackData[]> QueryAction = new Action<CrossModuleCallbackData[]>((CrossModuleCallbackData[] replyData) =>
            {
                //new vc version
                if (replyData != null && replyData.Length > 0 &&
                    ((MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus)replyData[0].PluginReply == MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus.HasNewVersion))
                {
                    // Unlike the running-task notices, the message key itself changes with
                    // PELVOVANUpdateIsEnbale here, choosing between 11.09_Message_1 and
                    // 11.09_Message_11.
                    object message = string.Empty;
                    if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                    {
                        message = _localizationService.GetLocalizedResource("", "11.09_Message_1") ?? String.Format("[{0}]", "11.09_Message_1");
                    }
                    else
                    {
                        message = _localizationService.GetLocalizedResource("", "11.09_Message_11") ?? String.Format("[{0}]", "11.09_Message_11");
                    }
                    var caption = _localizationService.GetLocalizedResource("", "02.00_Logo_A") ?? String.Format("[{0}]", "02.00_Logo_A");
                    var dlgRet = ShowTaskDialog(caption.ToString(), message.ToString(), string.Empty, (int)(TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No), TaskDialogStandardIcon.Information);
                    // Yes publishes a manual self-update switch whose spelling depends on
                    // PELVOVANUpdateIsEnbale. No leaves the user on the hub.
                    if (dlgRet == TaskDialogResult.Yes)
                    {
                        if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                        {
                            var param = new CommandLineParametersXME { CommandLineParameters = new string[] { "-selfmanualupdate" } };
                            CrossModuleCommunication<CommandLineParametersXME>.Publish(param);
                        }
                        else
                        {
                            var param = new CommandLineParametersXME { CommandLineParameters = new string[] { "-selfupdatemanual" } };
                            CrossModuleCommunication<CommandLineParametersXME>.Publish(param);
                        }
                    }
                }
                else if (replyData != null) //check self update complete or there is no VCCS
                {
                    // An empty reply array, with no module answering, is handled the same as
                    // having no newer version.
                    if ((replyData.Length > 0 && (MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus)replyData[0].PluginReply
                        == MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus.UnHasNewVersion)
                        ||
                        replyData.Length == 0)
                    {
                        // Captured by QueryDatabaseUpdateAction and set when a database update
                        // task reports it is running; this keeps navigation from starting over it.
                        bool bHasUpdateDatabase = false;
                        // Same reply handling as deckUACAction: the first reply's PluginReply is
                        // read as a bool meaning the task is running, and a notice is shown.
                        Action<CrossModuleCallbackData[]> QueryDatabaseUpdateAction = new Action<CrossModuleCallbackData[]>((CrossModuleCallbackData[] replyDatabase) =>
                        {
                            //task is running
                            if (replyDatabase != null && replyDatabase.Length > 0 &&
                                ((bool)replyDatabase[0].PluginReply))
                            {
                                object message = string.Empty;
                                if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                                {
                                    message = _localizationService.GetLocalizedResource("", "11.02_Message_1") ?? String.Format("[{0}]", "11.09_Message_1");
                                }
                                else
                                {
                                    message = _localizationService.GetLocalizedResource("", "11.02_Message_1") ?? String.Format("[{0}]", "11.09_Message_11");
                                }
                                var caption = _localizationService.GetLocalizedResource("", "02.00_Logo_A") ?? String.Format("[{0}]", "02.00_Logo_A");
                                ShowTaskDialog(caption.ToString(), message.ToString(), string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Information);
                                bHasUpdateDatabase = true;
                            }
                        }
                               );
                        var queryDatabaseUpdate = new QueryDataBaseStatusXME { EventTarget = "CheckingDatabaseStatus" };
                        CrossModuleCommunication<QueryDataBaseStatusXME>.Ask(queryDatabaseUpdate, QueryDatabaseUpdateAction);

                        // Navigation happens only when no database update reported running by the
                        // time Ask returned.
                        if (!bHasUpdateDatabase)
                        {
                            Action navigateAction = () => { this.NavigateToUpdateView(); };
                            // QueryAction runs on the worker thread started below, so navigation
                            // is marshalled to the UI thread; Invoke blocks until
                            // NavigateToUpdateView finishes.
                            AppCore.UIDispatcher.Invoke(navigateAction);
                            // Only when hosted in the standard-user process is an update check
                            // also requested after navigating.
                            if (AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.StandardUser)
                            {
                                var param = new CommandLineParametersXME { CommandLineParameters = new string[] { "-vccheckupdate" } };
                                CrossModuleCommunication<CommandLineParametersXME>.Publish(param);
                            }
                        }
                    }
                }
            });
            // The version query runs only if no self-update task was reported running by
            // deckUACAction.
            if (!checkingUpdate)
            {
                // A separate thread keeps the UI thread free while the query and any dialogs it
                // raises wait; a new Thread is a foreground thread by default.
                Thread thrd = new Thread(() =>
                {
                    var SelfUpdate = new QueryMiteVelSelfUpdateXME { EventTarget = "SelfUpdateAvailable" };
                    CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(SelfUpdate, QueryAction);
                });
                thrd.Start();
            }
        }

        /// <summary>
        /// Returns associated Plugin information
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // Returns the imported lazy plugin without creating its value.
            get { return _installView; }
        }

        /// <summary>
        /// collect current page and 
        /// </summary>
        private void CollectCurrentPage()
        {
            // Any exception from the navigation manager is swallowed, so callers still publish
            // their launch message afterwards.
            try
            {
                var serv = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                if (serv != null)
                {
                    // State is saved before the panel is resized to the maximized hub layout.
                    serv.SaveCurrentPluginState();
                    serv.SetContentPanelSize(ShellState.HubMaximized);
                }
            }
            catch
            {
                //here for robustness...
            }
        }

        /// <summary>
        /// Loads String table resource given resource key.
        /// </summary>
        /// <param name="key">resource name</param>
        /// <returns>resource string.</returns>
        private string GetL10nResource(string key)
        {
            if (_localizationService != null)
            {
                // Looks up the key in the ManageMySoftware module; a missing entry gives, for
                // example, "[Title]" for key "Title", while a missing service gives an empty
                // string.
                var formatedMsg = _localizationService.GetLocalizedResource("ManageMySoftware", key) ?? String.Format("[{0}]", key);
                return formatedMsg.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Configures a TaskDialog on the UI dispatcher, then shows it from the calling thread,
        /// which can be the worker thread from NavigateToContent, and returns the pressed button.
        /// </summary>
        private TaskDialogResult ShowTaskDialog(
                                        string caption,
                                        string content,
                                        string instruction,
                                        int buttonSet,
                                        TaskDialogStandardIcon icon)
        {
            TaskDialog dlg = new TaskDialog();
            Action uiAction = new Action(
                                        () =>
                                        {
                                            // Only the six standard flags tested below are copied
                                            // from the int; other bits are dropped. Example:
                                            // Yes|No passes the Yes and No tests, so the dialog
                                            // shows exactly those two buttons.
                                            TaskDialogStandardButtons tmpButtonSet = TaskDialogStandardButtons.None;
                                            if ((buttonSet & (int)TaskDialogStandardButtons.Ok) == (int)TaskDialogStandardButtons.Ok)
                                            {
                                                tmpButtonSet |= TaskDialogStandardButtons.Ok;
                                            }
                                            if ((buttonSet & (int)TaskDialogStandardButtons.Cancel) == (int)TaskDialogStandardButtons.Cancel)
                                            {
                                                tmpButtonSet |= TaskDialogStandardButtons.Cancel;
                                            }
                                            if ((buttonSet & (int)TaskDialogStandardButtons.Yes) == (int)TaskDialogStandardButtons.Yes)
                                            {
                                                tmpButtonSet |= TaskDialogStandardButtons.Yes;
                                            }
                                            if ((buttonSet & (int)TaskDialogStandardButtons.No) == (int)TaskDialogStandardButtons.No)
                                            {
                                                tmpButtonSet |= TaskDialogStandardButtons.No;
                                            }
                                            if ((buttonSet & (int)TaskDialogStandardButtons.Close) == (int)TaskDialogStandardButtons.Close)
                                            {
                                                tmpButtonSet |= TaskDialogStandardButtons.Close;
                                            }
                                            if ((buttonSet & (int)TaskDialogStandardButtons.Retry) == (int)TaskDialogStandardButtons.Retry)
                                            {
                                                tmpButtonSet |= TaskDialogStandardButtons.Retry;
                                            }

                                            // The main window is the owner, so the dialog centers
                                            // over it.
                                            dlg.OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                                            dlg.StartupLocation = TaskDialogStartupLocation.CenterOwner;
                                            dlg.Icon = icon;
                                            dlg.StandardButtons = tmpButtonSet;
                                            dlg.InstructionText = instruction;
                                            dlg.Caption = caption;
                                            dlg.Text = content;
                                        }
                    );
            // Invoke is synchronous, so every property is set before Show runs on the caller's
            // thread.
            MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke(uiAction, System.Windows.Threading.DispatcherPriority.DataBind);
            return dlg.Show();
        }

        /// <summary>
        /// NavigateToUpdateView
        /// </summary>
        private void NavigateToUpdateView()
        {
            // Accessing Value creates the plugin on first use, then asks it to navigate to its
            // view.
            _installView.Value.NavigateToView();
        }

        /// <summary>
        /// Interface not implemented
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Raised when text of Hub Item is changed - Not used
        /// </summary>
        public event EventHandler<HubItemTextEventArgs> TextChange;
    }
}
