/*
 * Serves as the software hub tile and, when clicked, decides whether to open the install view.
 * NavigateToContent runs the gate checks in a fixed order: UAC off, recovery-partition check,
 * audit mode, then pending restart or install registry values. Each gate that fires shows a task
 * dialog or the reboot/shutdown prompt and stops there. Otherwise it asks other modules over
 * CrossModuleCommunication about a running update check, then, on a worker thread, about a
 * self-update and then database status. Only when both report nothing does it navigate to the
 * lazily imported install view. MEF fills the service fields, and ShowTaskDialog configures every
 * dialog on the UI dispatcher.
 */
namespace ManageMySoftwarePL.View.Hub
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;
    using ManageMySoftwareAPI;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using MiteVelToolkit;
    using MiteVelToolkit.App;
    using MiteVelToolkit.AuditMode;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.HighPrivilegeCommonFunc;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Metrics;
    using MiteVelToolkit.Plugins;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.UserAccessControl;
    using MiteVel.Utilities;
    using MiteVel.Utilities.VCUtilities;

    /// <summary>
    /// Interaction logic for HubItemInstall.xaml
    /// </summary>
    [HubItemExport("SOFTWARE_HUB", "10.H_HubAreaTitle_3a", "10.H_HubAreaText_3b", "ManageMySoftwarePL", 20)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "This class does not own its disposable fields. Unless this class has managed/unmanaged disposable resource.")]
    public partial class HubItemInstall : IHubItem
    {
        /// <summary>
        /// const string. MMS continue to install.
        /// </summary>
        private const string MMS_CONTINUETOINSTALL = "MMSContinueToInstall";

        /// <summary>
        /// const string, reboot value.
        /// </summary>
        public const string NEEDRESTARTORSHOTDOWN = "NeedRebootOrShutDown";

        /// <summary>
        /// const string, install app driver.
        /// </summary>
        private const string COMMAND_PARAM_INSTALL_APP_DRV = "-install_app_drv";

        /// <summary>
        /// install view.
        /// </summary>
        [Import(typeof(InstallView))]
        private Lazy<IPlugin, IPluginMetadata> _installView;

        /// <summary>
        /// software manager.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ISoftwareManager _softwareManager;

        /// <summary>
        /// Localization service.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// UserAccessControl service.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl;

        /// <summary>
        /// HighCommonFunc service.
        /// </summary>
        [Import]
        private IHighPrivilegeCommonFunc _iHighCommonFunc;

        /// <summary>
        /// event handle net.
        /// </summary>
        private EventWaitHandle _eventHandleNet = null;

        #region Constructor

        /// <summary>
        /// The constructor loads the XAML and makes the control its own binding source, so bindings
        /// in the markup resolve against this instance's public members.
        /// </summary>
        public HubItemInstall()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }
        
        #endregion Constructor

        /// <summary>
        /// The hub host gets this control itself as the tile visual, not a separate element.
        /// </summary>
        public UIElement GetHubItemVisual()
        {
            return this;
        }

        /// <summary>
        /// Navigate to content.
        /// </summary>
        public void NavigateToContent()
        {
            // The click is logged before any gate check, so blocked attempts are counted as well.
            MetricsController.LogItem("ManageSoftware", "Software", "Click");

            // First gate: with UAC disabled, an Ok-only information dialog is shown and nothing
            // else runs.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string contentStr = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string captionStr = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                
                this.ShowTaskDialog(captionStr, contentStr, string.Empty, 1, TaskDialogStandardIcon.Information);
                return;
            }

            // check high common func
            if (this._iHighCommonFunc == null)
            {
                // This fallback lookup covers the case where MEF left the import empty. If it
                // still yields null, the recovery-partition gate below is skipped entirely.
                this._iHighCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            }

            // Any result other than 1 from the partition check blocks navigation, whether or not
            // the user confirms the dialog.
            if (this._iHighCommonFunc != null && this._iHighCommonFunc.CheckWin7RecoveryPartition() != 1)
            {
                object tmpContent = this._localizationService.GetLocalizedResource(string.Empty, "VC_Insert_Media");
                // buttonSet 9 is 8 + 1, so the dialog shows Ok and Cancel. Only Ok leads on to
                // publishing the driver-install command.
                if (this.ShowTaskDialog(this._localizationService.GetLocalizedResource(string.Empty, "02.00_Logo_A").ToString(), tmpContent.ToString(), string.Empty, 9, TaskDialogStandardIcon.Information) == TaskDialogResult.Ok)
                {
                    // The command line is published to other modules rather than handled here, and
                    // the method returns straight after.
                    CommandLineParametersXME commandLine = new CommandLineParametersXME { CommandLineParameters = new string[] { COMMAND_PARAM_INSTALL_APP_DRV } };
                    CrossModuleCommunication<CommandLineParametersXME>.Publish(commandLine);
                }

                return;
            }

            // The audit-mode service is looked up at call time. When it is unavailable, this gate
            // is passed.
            IAuditMode auditMode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
            if (auditMode != null && auditMode.IsInAuditMode())
            {
                // If a resource is missing, the key in brackets is shown instead, e.g.
                // "[02.00_Logo_A]".
                object content = this._localizationService.GetLocalizedResource(string.Empty, "FeatureNotSupportedInAuditMessage") ?? string.Format("[{0}]", "FeatureNotSupportedInAuditMessage");
                object title = this._localizationService.GetLocalizedResource(string.Empty, "02.00_Logo_A") ?? string.Format("[{0}]", "02.00_Logo_A");
                this.ShowTaskDialog(title.ToString(), content.ToString(), string.Empty, 1, TaskDialogStandardIcon.None);
                return;
            }

            // A non-empty value here, or in the continue-to-install value, means a restart or
            // shutdown is pending, and the install flow is replaced by that prompt.
            string needRebootShotDown = VCCommonFunc.GetRegistryValue(NEEDRESTARTORSHOTDOWN);

            if (!string.IsNullOrEmpty(needRebootShotDown) || !string.IsNullOrEmpty(VCCommonFunc.GetRegistryValue(MMS_CONTINUETOINSTALL)))
            {
                // Only a value exactly equal to the ShutDown enum name selects shutdown. Any other
                // value selects reboot, including an empty one when only the continue-to-install
                // value is set.
                if (string.Equals(needRebootShotDown, RestartShutDown.ShutDown.ToString()))
                {
                    _softwareManager.ShowRebootOrShutDownDiaglog(RestartShutDown.ShutDown);
                }
                else
                {
                    _softwareManager.ShowRebootOrShutDownDiaglog(RestartShutDown.Reboot);
                }
            }
            else 
            {
                // checkingUpdate is set only by ReplyAction. It is read after the Ask call
                // returns, so the self-update thread starts only if that reply has not set it by
                // then.
                bool checkingUpdate = false;
                var ReplyAction = new Action<CrossModuleCallbackData[]>(replyData =>
                {
                    // Only the first reply is inspected. A reply of true means an update check is
                    // already running, so the user is told and no new query starts.
                    if (null != replyData && replyData.Length > 0 && true == (bool)replyData[0].PluginReply)
                    {
                        object content = string.Empty;                        
                        if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                        {
                            content = this._localizationService.GetLocalizedResource(string.Empty, "11.02_Message_1") ?? string.Format("[{0}]", "11.09_Message_1");
                        }
                        else
                        {
                            content = this._localizationService.GetLocalizedResource(string.Empty, "11.02_Message_1") ?? string.Format("[{0}]", "11.09_Message_11");
                        }
                        
                        object title = this._localizationService.GetLocalizedResource(string.Empty, "02.00_Logo_A") ?? string.Format("[{0}]", "02.00_Logo_A");

                        this.ShowTaskDialog(title.ToString(), content.ToString(), string.Empty, 1, TaskDialogStandardIcon.Information);

                        checkingUpdate = true;
                    }
                }
                );

                // Query self update available.
                QueryMiteVelSelfUpdateXME queryUpdateInfo = new QueryMiteVelSelfUpdateXME { EventTarget = "CheckingSelfUpdate" };
                // This first query uses the "CheckingSelfUpdate" target and asks whether an update
                // check is already in progress, unlike the "SelfUpdateAvailable" query sent from
                // the worker thread.
                CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(queryUpdateInfo, ReplyAction);

                // QueryAction handles the reply to the availability query. Found offers the
                // update, NotFound or an empty reply moves on to the database check, and a null
                // reply or any other status does nothing.
                var QueryAction = new Action<CrossModuleCallbackData[]>(replyData =>
                {
                    if (null != replyData && replyData.Length > 0 && MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus.Found == (MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus)replyData[0].PluginReply)
                    {
                        object content = string.Empty;

                        if (MiteVelToolkit.PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                        {
                            content = this._localizationService.GetLocalizedResource(string.Empty, "11.09_Message_1") ?? string.Format("[{0}]", "11.09_Message_1");
                        }
                        else
                        {
                            content = this._localizationService.GetLocalizedResource(string.Empty, "11.09_Message_11") ?? string.Format("[{0}]", "11.09_Message_11");
                        }

                        object title = this._localizationService.GetLocalizedResource(string.Empty, "02.00_Logo_A") ?? string.Format("[{0}]", "02.00_Logo_A");
                        // buttonSet 6 is 2 + 4, so the dialog shows Yes and No. Only Yes triggers
                        // an update.
                        TaskDialogResult result = this.ShowTaskDialog(title.ToString(), content.ToString(), string.Empty, 6, TaskDialogStandardIcon.Information);

                        // Which manual-update switch is published depends on whether
                        // PELVOVANUpdate is enabled: "-selfmanualupdate" if so, otherwise
                        // "-selfupdatemanual".
                        if (result == TaskDialogResult.Yes)
                        {
                            // Call PELVOVANUpdate
                            if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                            {
                                string[] PELVOVANUpdateCommandLine = new string[] { "-selfmanualupdate" };
                                CommandLineParametersXME command = new CommandLineParametersXME { CommandLineParameters = PELVOVANUpdateCommandLine };
                                CrossModuleCommunication<CommandLineParametersXME>.Publish(command);
                            }
                            else
                            {
                                string[] selfUpdateCommandLine = new string[] { "-selfupdatemanual" };
                                CommandLineParametersXME command = new CommandLineParametersXME { CommandLineParameters = selfUpdateCommandLine };
                                CrossModuleCommunication<CommandLineParametersXME>.Publish(command);
                            }
                        }
                    }
                    else if (null != replyData
                        && ((replyData.Length > 0 && MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus.NotFound == (MiteVelToolkit.APIs.PELVOVANUpdate.SelfUpdateStatus)replyData[0].PluginReply) || 0 == replyData.Length))
                    {
                        // Query database version.
                        bool bHasUpdateDatabase = false;
                        // Like checkingUpdate, bHasUpdateDatabase is set only in this reply
                        // callback. It is read after Ask returns, to decide whether navigation
                        // goes ahead.
                        var ReplyDatabaseAction = new Action<CrossModuleCallbackData[]>(replyDatabase =>
                        {
                            // A true first reply means the database is being updated. The user
                            // gets an Ok-only notice and the install view is not opened.
                            if (null != replyDatabase && replyDatabase.Length > 0 && true == (bool)replyDatabase[0].PluginReply)
                            {
                                object content = string.Empty;

                                if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                                {
                                    content = this._localizationService.GetLocalizedResource(string.Empty, "11.02_Message_1") ?? string.Format("[{0}]", "11.09_Message_1");
                                }
                                else
                                {
                                    content = this._localizationService.GetLocalizedResource(string.Empty, "11.02_Message_1") ?? string.Format("[{0}]", "11.09_Message_11");
                                }

                                object title = this._localizationService.GetLocalizedResource(string.Empty, "02.00_Logo_A") ?? string.Format("[{0}]", "02.00_Logo_A");
                                this.ShowTaskDialog(title.ToString(), content.ToString(), string.Empty, 1, TaskDialogStandardIcon.Information);
                                
                                bHasUpdateDatabase = true;
                            }
                        }
                        );

                        // Query database status
                        QueryDataBaseStatusXME queryDBStatus = new QueryDataBaseStatusXME { EventTarget = "CheckingDatabaseStatus" };
                        CrossModuleCommunication<QueryDataBaseStatusXME>.Ask(queryDBStatus, ReplyDatabaseAction);

                        if (!bHasUpdateDatabase)
                        {
                            // Navigation is marshalled onto the UI dispatcher because the query
                            // leading here is issued from the worker thread started below, and
                            // view changes must run on the UI thread.
                            AppCore.UIDispatcher.Invoke(new Action(() =>
                            {
                                NavigateToUpdateView();
                            }), null);

                            // Only when hosted in TaskHostEx does opening the view also publish
                            // "-vccheckupdate" to start an update check.
                            if (AppCore.HostProcess == VCHostProcess.TaskHostEx)
                            {
                                string[] VCUpdateCommandLine = new string[] { "-vccheckupdate" };
                                CommandLineParametersXME command = new CommandLineParametersXME { CommandLineParameters = VCUpdateCommandLine };
                                CrossModuleCommunication<CommandLineParametersXME>.Publish(command);
                            }
                        }
                    }
                });

                if (!checkingUpdate)
                {
                    // The availability query runs on a new thread, so the click handler returns
                    // without waiting for the reply chain. The thread is neither joined nor
                    // tracked.
                    Thread CheckUpdateThread = new Thread(() =>
                    {
                        // Query self update available.
                        QueryMiteVelSelfUpdateXME queryAvailable = new QueryMiteVelSelfUpdateXME { EventTarget = "SelfUpdateAvailable" };
                        CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(queryAvailable, QueryAction);
                    });
                    CheckUpdateThread.Start();
                }
            }
        }
        
        /// <summary>
        /// Gets an instance of the view after it has been lazily loaded.
        /// </summary>
        /// <value>The view.</value>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // Exposes the lazy import without forcing it, so the install view is created only when
            // Value is first read.
            get { return this._installView; }
        }
        
        /// <summary>
        /// Gets the resource using the resource prefix specified in the class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>A globalisation resource</returns>
        private string GetL10nResource(string key)
        {
            // Without a localization service the result is an empty string. With one, a missing
            // key comes back bracketed, e.g. key "Title" gives "[Title]". Lookups use the
            // "ManageMySoftware" resource prefix.
            if (this._localizationService != null)
            {
                object text = this._localizationService.GetLocalizedResource("ManageMySoftware", key) ?? string.Format("[{0}]", key);
                return text.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Show dialog with a dark overlay containing a message and some options.
        /// </summary>
        ///<param name="caption">Window's caption title.</param>
        ///<param name="content">Dialog text.</param>
        ///<param name="instruction">Detailed content.</param>
        ///<param name="buttonSet">Set of buttons to use in the message box.</param>
        ///<param name="icon">Icon of dialog.</param>
        ///
        ///<returns>Reference of dialog.</returns>
        private TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            // The dialog object is created on the calling thread, but its properties are set on
            // the UI dispatcher. Show is then called from the caller's thread.
            TaskDialog taskDialog = new TaskDialog();
            Action action = () =>
            {
                // Trigger button creation
                TaskDialogStandardButtons buttons = TaskDialogStandardButtons.None;
                // buttonSet is a bit mask: 1 Ok, 2 Yes, 4 No, 8 Cancel, 16 Retry, 32 Close. For
                // example 9 yields Ok|Cancel, and 0 leaves no standard buttons.
                if ((buttonSet & 1) == 1)
                {
                    buttons |= TaskDialogStandardButtons.Ok;
                }

                if ((buttonSet & 8) == 8)
                {
                    buttons |= TaskDialogStandardButtons.Cancel;
                }

                if ((buttonSet & 2) == 2)
                {
                    buttons |= TaskDialogStandardButtons.Yes;
                }

                if ((buttonSet & 4) == 4)
                {
                    buttons |= TaskDialogStandardButtons.No;
                }

                if ((buttonSet & 32) == 32)
                {
                    buttons |= TaskDialogStandardButtons.Close;
                }

                if ((buttonSet & 16) == 16)
                {
                    buttons |= TaskDialogStandardButtons.Retry;
                }

                taskDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle; // Need to be owner, otherwise the TD will be open behind the parent window in fullscreen mode
                taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner; // Otherwise the dialog is open in the middle of the windows screen

                // Configure taskdialog: icon, title, text, heading text
                taskDialog.Icon = icon;
                taskDialog.StandardButtons = buttons;
                taskDialog.InstructionText = instruction;
                taskDialog.Caption = caption;
                taskDialog.Text = content;
            };

            // Invoke blocks until the configuration action has run, so every property is set
            // before Show. The call returns the button the user pressed, which callers compare
            // against Ok or Yes.
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            return taskDialog.Show();
        }

        private void NavigateToUpdateView()
        {
            // Reading Value creates the install view plugin on first use, then asks it to navigate
            // to itself.
            _installView.Value.NavigateToView();
        }

        /// <summary>
        /// Nothing needs setting up here; all dependencies arrive through MEF imports, and the work
        /// happens on click.
        /// </summary>
        public void Initialize()
        {
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
    }
}
