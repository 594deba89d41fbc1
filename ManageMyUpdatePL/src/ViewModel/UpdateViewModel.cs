/*
 * Drives the update screen. At construction it starts a background load of the software list from
 * the injected IUpdate manager. The result is re-sorted by group and then name, and each item's
 * download-status event is hooked. From that it keeps bindable totals, progress, remaining time
 * and button flags current. The Update-all command toggles between starting a batch and aborting
 * it, tracked by CurrrentUpdateState and _isUpdateRunning, and the manager's completion and abort
 * callbacks put those back to idle. Manager notifications such as restart needed, low disk, power
 * cord or a busy updater become task dialogs, and some pass the user's answer back through
 * e.Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Resources;
using System.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using ManageMyUpdateAPI;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.UserAccessControl;
using MiteVelToolkit.ProgressBar;
using MiteVelToolkit.AuditMode;


namespace ManageMyUpdatePL.ViewModel
{
    /// <summary>
    /// Exported for MEF composition. The importing constructor receives the manager and
    /// localization service, but the [Import] fields are filled only after construction, so code
    /// run from the constructor sees _userAccessControl and _progress as null.
    /// </summary>
    [Export]
    public class UpdateViewModel : INotifyPropertyChanged, IUpdateEvents
    {
        #region Private Members
        /// <summary>
        /// Set by the constructor. CalculateDownloadTimeRemail4BatchUpdate also fetches it from
        /// AppCore if it is ever null.
        /// </summary>
        private ILocalizationService _localizationService;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        /// <summary>
        /// Lazy, so the access-control object is created on the first
        /// RequireUACShieldOrIsInAuditMode read that reaches .Value.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl;

        /// <summary>
        /// Shared progress overlay. StartProgressBar attaches OnCancel to its CancelRequested
        /// event.
        /// </summary>
        [Import]
        private IProgressData _progress;

        /// <summary>
        /// Replaced by the manager's SoftwareOriginal each time a list load completes.
        /// </summary>
        private List<UpdateSoftwareItem> _UpdateSoftwareItemOriginalList = new List<UpdateSoftwareItem>();
        /// <summary>
        /// Backing list handed out as-is by SearchCriteria, so callers change this same list.
        /// </summary>
        private List<string> _searchItems = new List<string>();

        public readonly int RefreshMinutes = 1;
        /// <summary>
        /// Minutes since LastUpdated before ControlledRefresh will re-check. For example, a load at
        /// 10:00 allows a timed refresh only after 10:30.
        /// </summary>
        public readonly int ControlledRefreshedPeriod = 30; //refresh every this time period

        /// <summary>
        /// Kept as a field because the batch call takes the list by ref, so the manager can replace
        /// it.
        /// </summary>
        List<UpdateSoftwareItem> _updatelist;
        /// <summary>
        /// True from the start of a batch until its completion or abort callback runs, or as
        /// reported by the manager after a load. It decides whether manual progress sums all
        /// checked items or uses the event's own size.
        /// </summary>
        bool _isUpdateRunning;
        
        private double _currentDownloadAmount4BatchUpdate = 0;
        private double _currentDownloadPercentage4BatchUpdate = 0;
        private string _currentDownloadTimeRemain4BatchUpdate = string.Empty;

        private bool _hasASoftwareInDownloadingState = false;
        private bool _isSelectingASoftware = false;

        /// <summary>
        /// Two states of the Update-all button: Update starts a batch, Cancel aborts it.
        /// </summary>
        public enum UpdateState { Update, Cancel }
        private UpdateState _currrentUpdateState = UpdateState.Update;

        #endregion Private Members
        /// <summary>
        /// Both flags are written only by CheckSoftwareSelectionInCurrentGroup and raise no change
        /// notification.
        /// </summary>
        public bool IsAllSoftwareSelectedInGroup { get; set; }
        public bool IsAllSoftwareUnselectedInGroup { get; set; }

        /// <summary>
        /// Aggregate download progress for the view. Like most setters here, it raises
        /// PropertyChanged on every set, even when the value is the same.
        /// </summary>
        public double CurrentDownloadAmount4BatchUpdate
        {
            get
            {
                return _currentDownloadAmount4BatchUpdate;
            }

            set
            {
                _currentDownloadAmount4BatchUpdate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentDownloadAmount4BatchUpdate"));
                }
            }
        }

        public double CurrentDownloadPercentage4BatchUpdate
        {
            get
            {
                return _currentDownloadPercentage4BatchUpdate;
            }

            set
            {
                _currentDownloadPercentage4BatchUpdate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentDownloadPercentage4BatchUpdate"));
                }
            }
        }

        public string CurrentDownloadTimeRemain4BatchUpdate
        {
            get
            {
                return _currentDownloadTimeRemain4BatchUpdate;
            }

            set
            {
                _currentDownloadTimeRemain4BatchUpdate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentDownloadTimeRemain4BatchUpdate"));
                }
            }
        }

        public bool HasASoftwareInDownloadingState
        {
            get
            {
                return _hasASoftwareInDownloadingState;
            }
            set
            {
                _hasASoftwareInDownloadingState = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HasASoftwareInDownloadingState"));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool IsSelectingASoftware
        {
            get
            {
                return _isSelectingASoftware;
            }

            set
            {
                if (_isSelectingASoftware != value)
                {
                    _isSelectingASoftware = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelectingASoftware"));
                    }
                }
            }
        }

        /// <summary>
        /// The setter raises no notification of its own. It rebuilds UpdateAllButtonLabel, whose
        /// notification is what the view sees.
        /// </summary>
        public UpdateState CurrrentUpdateState
        {
            get
            {
                return _currrentUpdateState;
            }
            set
            {
                _currrentUpdateState = value;
                SetUpdateAllButtonLabel();
            }
        }

        /// <summary>
        /// A separate backing field from _currentDownloadAmount4BatchUpdate. The progress handlers
        /// in this class write CurrentDownloadAmount4BatchUpdate, not this property.
        /// </summary>
        private double _currrentDownloadAmount4BatchUpdate = 0;
        public double CurrrentDownloadAmount4BatchUpdate
        {
            get
            {
                return _currrentDownloadAmount4BatchUpdate;
            }

            set
            {
                _currrentDownloadAmount4BatchUpdate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrrentDownloadAmount4BatchUpdate"));
                }
            }
        }

        /// <summary>
        /// Starts true. It is set false once the user postpones a required restart or shutdown.
        /// </summary>
        private bool _enableUpdateView = true;
        public bool EnableUpdateView
        {
            get { return _enableUpdateView; }

            set
            {
                _enableUpdateView = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EnableUpdateView"));
                }
            }
        }

        private bool _enableCheckForUpdatesBtn;
        public bool EnableCheckForUpdatesBtn
        {
            get
            {
                return _enableCheckForUpdatesBtn;
            }
            set
            {
                // The requested value is ANDed with the UAC/audit check. Assigning true while a
                // UAC shield is required, or in audit mode, still stores false.
                _enableCheckForUpdatesBtn = value && !(RequireUACShieldOrIsInAuditMode);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EnableCheckForUpdatesBtn"));
                }
            }
        }

        /// <summary>
        /// False while a list load or check runs and true once its callback finishes.
        /// StartProgressBar and OnCancel also toggle it.
        /// </summary>
        private bool _bGotUpdatesList;
        public bool GotUpdatesList
        {
            get
            {
                return _bGotUpdatesList;
            }
            set
            {
                if (_bGotUpdatesList != value)
                {
                    _bGotUpdatesList = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("GotUpdatesList"));
                    }
                }
            }
        }

        /// <summary>
        /// Bound to the Update-all button and routed to ExecuteBatchUpdates, which chooses start or
        /// abort from CurrrentUpdateState.
        /// </summary>
        public DelegateCommand<object> InstallUpdate { get; set; }

        private double _totalSize = 0;
        public double TotalSize
        {
            get
            {
                return _totalSize;
            }

            set
            {
                _totalSize = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TotalSize"));
                }
            }
        }

        /// <summary>
        /// Sums Status.DownloadSize over checked items only. For example, checked items of 10 and
        /// 25 plus an unchecked 40 give 35, and an empty list gives 0. The result feeds the
        /// progress percentage and remaining-time math.
        /// </summary>
        internal void CalculateTotalDownloadSize()
        {
            double local_total = 0.0d;
            foreach (var item in UpdateSoftware)
            {
                if (item.CheckedUpdate == true)
                {
                    local_total += item.Status.DownloadSize;
                }
            }
            TotalSize = local_total;
        }

        private List<UpdateSoftwareItem> _UpdateSoftwareItemList = new List<UpdateSoftwareItem>();
        public List<UpdateSoftwareItem> UpdateSoftware
        {
            get
            {
                return _UpdateSoftwareItemList;
            }
            // The total is recomputed before the notification, so bindings read a TotalSize that
            // matches the new list.
            set
            {
                _UpdateSoftwareItemList = value;

                CalculateTotalDownloadSize();

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UpdateSoftware"));
                }
            }
        }

        private IUpdate _updateManager;

        private string _updateAllButtonLabel;

        #region Update Manager
        /// <summary>
        /// Both injected services are stored first because the list load and the label lookup below
        /// use them.
        /// </summary>
        [ImportingConstructor]
        public UpdateViewModel(IUpdate manager, ILocalizationService localizationService)
        {
            this._localizationService = localizationService;
            this._updateManager = manager;

            // This starts a background thread that fetches the list. Its callback can run before
            // the manager events below are subscribed.
            GetUpdateSoftwareLists();

            InstallUpdate = new DelegateCommand<object>(ExecuteBatchUpdates, LockType.Action);

            // The state is still the default Update, so the label gets the Update text.
            SetUpdateAllButtonLabel();

            // The manager's notifications are routed to the dialog and state handlers in this
            // class.
            _updateManager.OnNotifyShutdownRestartedNeededEvent += new NotifyShutdownRestartedNeededEventHandler(UpdateViewModel_OnNotifyShutdownRestartedNeededEvent);
            _updateManager.OnNotifyPlugInPowerCordEvent += new NotifyPlugInPowerCordEventHandler(UpdateViewModel_OnNotifyPlugInPowerCordEvent);
            _updateManager.OnNotifyHDDSpaceNotEnoughEvent += new NotifyHDDSpaceNotEnoughEventHandler(UpdateViewModel_OnNotifyHDDSpaceNotEnoughEvent);
            _updateManager.OnInternetConnectionEvent += new InternetConnectionEventHandler(UpdateViewModel_OnInternetConnectionEvent);
            _updateManager.CheckUpdateSoftwareListsEvent += new CheckUpdateSoftwareListsEventHandler(UpdateViewModel_CheckUpdateSoftwareListsEvent);
            _updateManager.OnUpdateSuccessedEvent += UpdateManager_OnUpdateSuccessedEvent;
            _updateManager.OnChangeUpdateBtnStateWhileVSSUEventHandler += new ChangeUpdateBtnStateWhileVSSUEventHandler(UpdateViewModel_OnChangeUpdateBtnStateWhileVSSUEventHandler);
        }

        private bool _enableUpdateAllButton = true;
        public bool EnableUpdateAllButton
        {
            get { return _enableUpdateAllButton; }
            set
            {
                // Masked the same way as EnableCheckForUpdatesBtn, so true is stored only without
                // a UAC shield or audit mode.
                _enableUpdateAllButton = value && !(RequireUACShieldOrIsInAuditMode);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EnableUpdateAllButton"));
                }
            }
        }

        /// <summary>
        /// Asks the manager to abort and does all cleanup in its callback. The callback ignores the
        /// bAbort flag, so the reset happens whatever the manager reports.
        /// </summary>
        public void Cancel()
        {
            Action<bool> method = bAbort =>
            {
                SetUpdateAllButtonLabel();

                SetButtonsState();

                if (_updateManager.UpdateSoftware != null)
                {
                    // Manual and single-install items are unchecked in the manager's own list as
                    // well as in the sorted local list below.
                    foreach (UpdateSoftwareItem item in _updateManager.UpdateSoftware)
                    {
                        if (item.IsManualUpdate || item.SingleInstall)
                        {
                            item.CheckedUpdate = false;
                        }
                    }
                }

                if (UpdateSoftware != null)
                {
                    foreach (UpdateSoftwareItem item in UpdateSoftware)
                    {
                        if (item.IsManualUpdate || item.SingleInstall)
                        {
                            item.CheckedUpdate = false;

                            // Only here in the local list are Manual items switched back to Auto.
                            if (item.UpdateMethod == UpdateMethod.Manual)
                            {
                                item.UpdateMethod = UpdateMethod.Auto;
                            }
                        }
                    }
                }

                // Recomputed after unchecking, so TotalSize drops the cancelled items.
                CalculateTotalDownloadSize();

                _isUpdateRunning = false;
            };

            _updateManager.AbortUpdates(method);
        }

        /// <summary>
        /// Hides the list, attaches OnCancel and shows an indeterminate overlay with localized
        /// title and text. It does nothing when no progress service was imported.
        /// </summary>
        private void StartProgressBar()
        {
            if (_progress != null)
            {
                GotUpdatesList = false;
                _progress.CancelRequested += new EventHandler(OnCancel);
                _progress.IsIndeterminateProgress = true;
                _progress.IsVisible = true;
                _progress.Title = GetL10nResource("11.00_PageTitle_C");
                _progress.Description = GetL10nResource("10.09_Message_1");
            }
        }

        /// <summary>
        /// Clears the overlay, resets Progress to 0 and shows the list again.
        /// </summary>
        private void EndProgressBar()
        {
            _progress.IsVisible = false;
            _progress.Progress = 0;
            GotUpdatesList = true;
        }

        /// <summary>
        /// Cleanup runs only when the manager's abort callback reports true. If it reports false,
        /// the overlay stays visible and OnCancel stays attached.
        /// </summary>
        private void OnCancel(object sender, EventArgs eventArgs)
        {
            Action<bool> method = bAbort =>
            {
                if (bAbort)
                {
                    _progress.IsVisible = false;
                    _progress.Progress = 0;
                    // A fresh delegate removes the existing subscription, because delegate
                    // equality compares target and method.
                    _progress.CancelRequested -= new EventHandler(OnCancel);
                    GotUpdatesList = true;
                }
            };

            _updateManager.AbortUpdates(method);
        }
        #endregion

        #region Event handler
        void UpdateViewModel_OnInternetConnectionEvent(object sender, EventArgs e)
        {
            // The resource's {0} placeholder receives the fixed text "update software". The other
            // notice handlers fill theirs the same way.
            var txt = string.Format(GetL10nResource("01.6.02_Message_1"), "update software");
            ManageUpdateUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"), txt, string.Empty);
        }

        void UpdateViewModel_OnNotifyHDDSpaceNotEnoughEvent(object sender, EventArgs e)
        {
            var txt = string.Format(GetL10nResource("01.7.02_Message_1"), "update software");
            ManageUpdateUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"), txt, string.Empty, TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
        }

        /// <summary>
        /// The user's answer goes back to the manager through e.Result: 1 for Yes, 0 for No or any
        /// other close.
        /// </summary>
        void UpdateViewModel_OnNotifyPlugInPowerCordEvent(object sender, PlugInPowerCordEventEventArgs e)
        {
            var txt = string.Format(GetL10nResource("01.6.03_Message_1"), "update software");
            TaskDialogResult trst = ManageUpdateUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"), txt, string.Empty, TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No, TaskDialogStandardIcon.Information);
            if (trst == TaskDialogResult.Yes)
            {
                e.Result = 1;
            }
            else
            {
                e.Result = 0;
            }
        }

        void UpdateViewModel_OnNotifyShutdownRestartedNeededEvent(object sender, ShutdownRestartedNeededEventArgs e)
        {
            // Other RestartOrShutDown values are ignored and no dialog is shown.
            if (e.RestartOrShutDown == RestartShutDown.Restart || e.RestartOrShutDown == RestartShutDown.ShutDown)
            {

                // A new STA thread runs OpenRestartDialog, so this handler returns at once. The
                // dialog itself is marshalled to the UI dispatcher there.
                Thread t = new Thread(() => { OpenRestartDialog(e); });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
        }

        void UpdateViewModel_CheckUpdateSoftwareListsEvent(object sender, EventArgs e)
        {
            if (_updateManager.UpdateSoftware != null)
            {
                // Builds a new sorted list and assigns it through the setter, which recomputes
                // TotalSize and notifies. Unlike the load callbacks, it attaches no
                // download-progress handlers.
                UpdateSoftware = _updateManager.UpdateSoftware.OrderBy(l => l.Group).ThenBy(l => l.Name).ToList();
            }
        }

        /// <summary>
        /// Acts only in the Update state. While a batch shows Cancel, requests to disable or enable
        /// are ignored, so the controls the batch set are kept.
        /// </summary>
        void UpdateViewModel_OnChangeUpdateBtnStateWhileVSSUEventHandler(object sender, ChangeUpdateBtnStateWhileVSSUEventArgs e)
        {
            if (e.disable == true)
            {
                if (CurrrentUpdateState == UpdateState.Update)
                {
                    EnableUpdateAllButton = false;
                    EnableCheckForUpdatesBtn = false;
                    EnableSoftwareControl(false);
                }

            }
            else
            {
                if (CurrrentUpdateState == UpdateState.Update)
                {
                    EnableUpdateAllButton = true;
                    EnableCheckForUpdatesBtn = true;
                    EnableSoftwareControl(true);
                }

            }
        }

        /// <summary>
        /// Picks the restart or shutdown set of resource keys; the title key is the same for both.
        /// The dialog object is created here, and the Now and Later callbacks receive it so they
        /// can close it.
        /// </summary>
        void OpenRestartDialog(ShutdownRestartedNeededEventArgs e)
        {
            string title;
            string notification;
            string button1Txt;
            string button2Txt;
            string head;
            TaskDialog dialog = new TaskDialog();

            if (e.RestartOrShutDown == RestartShutDown.Restart)
            {
                title = GetL10nResource("14.01_Logo_A");
                notification=GetL10nResource("10.11_Heading_1");
                head = GetL10nResource("10.11_Message_2");
                button1Txt = GetL10nResource("10.11_Button_3");
                button2Txt = GetL10nResource("10.11_Button_4");

                Action method = () =>
                {
                    ManageUpdateUtility.ShowTaskDialog(dialog, title, head, notification, button1Txt, button2Txt,
                        (sender, eventArgs) =>
                        {
                            RestartNowClicked(dialog);
                        }, (sender, eventArgs) =>
                        {
                            RestartLaterClicked(dialog);
                        });
                };
                // Invoke is synchronous, so this worker thread waits until the UI thread returns
                // from showing the dialog.
                AppCore.UIDispatcher.Invoke(method, System.Windows.Threading.DispatcherPriority.DataBind);
            }
            else if (e.RestartOrShutDown == RestartShutDown.ShutDown)
            {

                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11a_Heading_1");
                head = GetL10nResource("10.11a_Message_2");
                button1Txt = GetL10nResource("10.11a_Button_3");
                button2Txt = GetL10nResource("10.11a_Button_4");

                Action method = () =>
                {
                    ManageUpdateUtility.ShowTaskDialog(dialog, title, head, notification, button1Txt, button2Txt,
                        (sender, eventArgs) =>
                        {
                            ShutDownNowClicked(dialog);
                        }, (sender, eventArgs) =>
                        {
                            ShutDownLaterClicked(dialog);
                        });
                };
                AppCore.UIDispatcher.Invoke(method, System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        #endregion

        #region Dialog response
        /// <summary>
        /// The dialog is closed before the manager is asked to restart the computer.
        /// </summary>
        private void RestartNowClicked(TaskDialog taskDialog)
        {
            if (taskDialog != null)
            {
                taskDialog.Close();
            }

            _updateManager.RestartComputer();
        }

        /// <summary>
        /// Disables the whole update view while the postponed restart is pending, then tells the
        /// manager the restart was postponed.
        /// </summary>
        private void RestartLaterClicked(TaskDialog taskDialog)
        {
            EnableUpdateView = false;

            if (taskDialog != null)
            {
                taskDialog.Close();
            }

            _updateManager.RestartOrShutdownLater();
        }

        private void ShutDownNowClicked(TaskDialog taskDialog)
        {
            if (taskDialog != null)
            {
                taskDialog.Close();
            }

            _updateManager.ShutdownComputer();
        }

        /// <summary>
        /// Same as RestartLaterClicked but for the shutdown dialog, and it calls the same manager
        /// method.
        /// </summary>
        private void ShutDownLaterClicked(TaskDialog taskDialog)
        {
            EnableUpdateView = false;

            if (taskDialog != null)
            {
                taskDialog.Close();
            }

            _updateManager.RestartOrShutdownLater();
        }
        #endregion

        #region Public API
        public void InstallIndividualSoftware(Object parameter)
        {
            // Each handler is removed before it is added, so it is subscribed exactly once however
            // often this runs. This also re-arms the VU-busy and resume handlers, which
            // unsubscribe themselves after firing.
            _updateManager.OnNotifyWindowsUpdateBusyEventHandler -= new NotifyWindowsUpdateBusyEventHandler(_updateManager_OnNotifyWindowsUpdateBusyEventHandler);
            _updateManager.OnNotifyVUBusyEventHandler -= new NotifyVUBusyEventHandler(_updateManager_OnNotifyVUBusyEventHandler);
            _updateManager.OnNotifyWindowsUpdateBusyEventHandler += new NotifyWindowsUpdateBusyEventHandler(_updateManager_OnNotifyWindowsUpdateBusyEventHandler);
            _updateManager.OnNotifyVUBusyEventHandler += new NotifyVUBusyEventHandler(_updateManager_OnNotifyVUBusyEventHandler);
            _updateManager.OnNotifyResumeUpdateEventHandler -= new NotifyResumeUpdateEventHandler(_updateManager_OnNotifyResumeUpdateEventHandler);
            _updateManager.OnNotifyResumeUpdateEventHandler += new NotifyResumeUpdateEventHandler(_updateManager_OnNotifyResumeUpdateEventHandler);

            // A null parameter passes the cast and is skipped below. A parameter of another type
            // throws InvalidCastException.
            UpdateSoftwareItem sw = (UpdateSoftwareItem)parameter;

            if (sw != null)
            {
                // An installed item is left alone, but the handler subscriptions above still
                // happen.
                if (!sw.IsInstalled)
                {
                    sw.CheckedUpdate = true;
                    sw.CommandLineArguments = "-install";
                    EnableUpdateAllButton = false;
                    EnableCheckForUpdatesBtn=false;
                    // All item controls are disabled first, then the item being installed is
                    // re-enabled unless a UAC shield or audit mode applies.
                    EnableSoftwareControl(false);

                    sw.EnableSoftwareItemControl = !RequireUACShieldOrIsInAuditMode;

                    // Runs when the manager finishes this item. It ignores bSuccessful, unchecks
                    // the item, restores idle buttons and recomputes the total from the remaining
                    // checked items.
                    Action<bool> method = bSuccessful =>
                    {
                        sw.CheckedUpdate = false;

                        SetButtonsState();

                        CalculateTotalDownloadSize();
                    };

                    // TotalSize becomes just this item's size, so progress is measured against it.
                    // For example, 25 of a 50 item gives 0.5.
                    TotalSize = sw.Status.DownloadSize;
                    // sw is captured by the callback, so if the manager reassigns it through ref,
                    // the callback unchecks the new reference.
                    _updateManager.InstallSoftwareItemAsync(ref sw, method);
                }
            }
        }

        /// <summary>
        /// With nothing checked the button is off. Otherwise it is on unless every auto item is
        /// already installed.
        /// </summary>
        public void RefreshUpdateAllButton()
        {
            if (NoSoftwareIsSelected())
            {
                this.EnableUpdateAllButton = false;
            }
            else
            {
                this.EnableUpdateAllButton = !AllSoftwareInstalled();
            }
        }

        /// <summary>
        /// Returns the screen to idle. It also refreshes the downloading flag and sets the Update
        /// state, which updates the button label.
        /// </summary>
        private void SetButtonsState()
        {
            if (this.NoSoftwareIsSelected())
            {
                this.EnableUpdateAllButton = false;
            }
            else
            {
                this.EnableUpdateAllButton = !this.AllSoftwareInstalled();
            }
            HasASoftwareInDownloadingState = UpdateSoftware.Where(l => l.Status.State == SoftwareUpdateState.Downloading).ToList().Count() > 0;
            EnableCheckForUpdatesBtn = true;
            EnableSoftwareControl(true);
            CurrrentUpdateState = UpdateState.Update;
        }

        /// <summary>
        /// Used when a load finds a batch already running: Check-for-updates stays off, items stay
        /// usable, and the button switches to Cancel.
        /// </summary>
        private void SetButtonsStateWhileUpdating()
        {
            if (this.NoSoftwareIsSelected())
            {
                this.EnableUpdateAllButton = false;
            }
            else
            {
                this.EnableUpdateAllButton = !this.AllSoftwareInstalled();
            }
            this.EnableCheckForUpdatesBtn = false;
            this.EnableSoftwareControl(true);
            CurrrentUpdateState = UpdateState.Cancel;
        }

        /// <summary>
        /// Stops at the first checked item. A null or empty list counts as nothing selected and
        /// returns true.
        /// </summary>
        private bool NoSoftwareIsSelected()
        {
            bool bSomethingIsSelected = false;

            if (UpdateSoftware != null)
            {
                foreach (UpdateSoftwareItem item in UpdateSoftware)
                {
                    bSomethingIsSelected = item.CheckedUpdate;
                    if (bSomethingIsSelected)
                        break;
                }
            }

            return !bSomethingIsSelected;
        }

        /// <summary>
        /// Only items that are neither manual nor single-install are counted. For example, an
        /// Installed auto item plus an uninstalled manual one gives true, while any Downloading
        /// auto item gives false, and an empty list gives true.
        /// </summary>
        private bool AllSoftwareInstalled()
        {
            bool isSoftwareInstalled = true;

            foreach (UpdateSoftwareItem item in this.UpdateSoftware)
            {
                if (item.IsManualUpdate == false && item.SingleInstall == false)
                {
                    isSoftwareInstalled = (item.Status.State == SoftwareUpdateState.Installed);
                }

                if (isSoftwareInstalled == false)
                    break;

            }
            return isSoftwareInstalled;
        }

        /// <summary>
        /// In normal mode every item gets bEnable. In standalone mode only Error or Downloading
        /// items get bEnable and all others get its opposite, so (true, true) leaves only
        /// downloading or failed items usable. A UAC shield or audit mode forces false in every
        /// case.
        /// </summary>
        public void EnableSoftwareControl(bool bEnable, bool bStandaloneUpdate = false)
        {
            // Read once before the loop, because each read looks up the audit-mode service again.
            bool requireUACShield = this.RequireUACShieldOrIsInAuditMode;

            foreach (UpdateSoftwareItem item in UpdateSoftware)
            {
                if (false == bStandaloneUpdate)
                {
                    item.EnableSoftwareItemControl = bEnable && !requireUACShield;
                }
                else
                {
                    if (item.Status.State == SoftwareUpdateState.Error
                        || item.Status.State == SoftwareUpdateState.Downloading)
                    {
                        item.EnableSoftwareItemControl = bEnable && !requireUACShield;
                    }
                    else
                    {
                        item.EnableSoftwareItemControl = (false == bEnable) && !requireUACShield;
                    }
                }
            }
        }

        public string UpdateAllButtonLabel
        {
            get { return _updateAllButtonLabel; }
            set
            {
                _updateAllButtonLabel = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UpdateAllButtonLabel"));
                }
            }
        }

        private void SetUpdateAllButtonLabel()
        {
            switch (this.CurrrentUpdateState)
            {
                // The default branch uses the Update text, so an unexpected state shows the start
                // label.
                case UpdateState.Update: UpdateAllButtonLabel = GetL10nResource("11.00_Button_18"); break;
                case UpdateState.Cancel: UpdateAllButtonLabel = GetL10nResource("11.00_Button_19"); break;
                default: UpdateAllButtonLabel = GetL10nResource("11.00_Button_18"); break;
            }
        }

        /// <summary>
        /// Handlers are re-subscribed with remove-then-add, as in InstallIndividualSoftware. The
        /// current state then decides between starting a batch and aborting one.
        /// </summary>
        private void ExecuteBatchUpdates(Object parameter)
        {
            this._updateManager.OnNotifyWindowsUpdateBusyEventHandler -= new NotifyWindowsUpdateBusyEventHandler(_updateManager_OnNotifyWindowsUpdateBusyEventHandler);
            this._updateManager.OnNotifyVUBusyEventHandler -= new NotifyVUBusyEventHandler(_updateManager_OnNotifyVUBusyEventHandler);
            this._updateManager.OnNotifyResumeUpdateEventHandler -= new NotifyResumeUpdateEventHandler(_updateManager_OnNotifyResumeUpdateEventHandler);
            this._updateManager.OnNotifyWindowsUpdateBusyEventHandler += new NotifyWindowsUpdateBusyEventHandler(_updateManager_OnNotifyWindowsUpdateBusyEventHandler);
            this._updateManager.OnNotifyVUBusyEventHandler += new NotifyVUBusyEventHandler(_updateManager_OnNotifyVUBusyEventHandler);
            this._updateManager.OnNotifyResumeUpdateEventHandler += new NotifyResumeUpdateEventHandler(_updateManager_OnNotifyResumeUpdateEventHandler);
            if (this.CurrrentUpdateState == UpdateState.Update)
            {
                this._isUpdateRunning = true;
                // The state setter already refreshes the label, so the explicit call after it only
                // repeats that work.
                this.CurrrentUpdateState = UpdateState.Cancel;
                this.SetUpdateAllButtonLabel();

                this.EnableCheckForUpdatesBtn = false;

                EnableSoftwareControl(false);

                Action<bool> method = bUpdateSuccessful => this.ResetButtonStateAfterExecution(bUpdateSuccessful);
                // The command parameter must be a List<UpdateSoftwareItem>. It is stored in a
                // field so it can be passed by ref.
                this._updatelist = (List<UpdateSoftwareItem>)parameter;
                this._updateManager.GetUpdatesInProgress(ref  _updatelist, method);
            }
            else if (this.CurrrentUpdateState == UpdateState.Cancel)
            {
                // The state is flipped before aborting so the button shows the start label at
                // once, while CancelAllClicked disables it until the abort completes.
                this.CurrrentUpdateState = UpdateState.Update;
                this.SetUpdateAllButtonLabel();

                this.CancelAllClicked();
                this.EnableCheckForUpdatesBtn = true;
            }
        }

        /// <summary>
        /// Asks whether to resume an update: Yes sets Result to 1, anything else 0. The handler
        /// then unsubscribes itself, so it answers one prompt per subscription.
        /// </summary>
        void _updateManager_OnNotifyResumeUpdateEventHandler(object sender, NotifyResumeUpdateEventArgs e)
        {
            string contentText = GetL10nResource("11.11_Message_1");
            TaskDialogResult trst = ManageUpdateUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"), contentText, string.Empty, TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No, TaskDialogStandardIcon.Information);
            if (trst == TaskDialogResult.Yes)
            {
                e.Result = 1;
            }
            else
            {
                e.Result = 0;
            }
            _updateManager.OnNotifyResumeUpdateEventHandler -= new NotifyResumeUpdateEventHandler(_updateManager_OnNotifyResumeUpdateEventHandler);        
            
        }

        void _updateManager_OnNotifyVUBusyEventHandler(object sender, System.EventArgs e)
        {
            string taskBarStatusText = string.Format(GetL10nResource("11.00_UpdateStatusText_13"), "update software");
            // The message joins two formatted resources with the busy status text and a newline in
            // between. The handler also detaches itself after one notice.
            string msg = string.Format(GetL10nResource("01.6.05_Message_1"), "update software") + taskBarStatusText + "\n"
                + (string.Format(GetL10nResource("01.6.05_Message_1b"), "update software"));
            ManageUpdateUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"), msg, string.Empty);
            _updateManager.OnNotifyVUBusyEventHandler -= new NotifyVUBusyEventHandler(_updateManager_OnNotifyVUBusyEventHandler);
        }

        /// <summary>
        /// Unlike the VU-busy and resume handlers, this one stays subscribed after it shows its
        /// notice.
        /// </summary>
        void _updateManager_OnNotifyWindowsUpdateBusyEventHandler(object sender, System.EventArgs e)
        {
            var txt = string.Format(GetL10nResource("11.06_Message_1"), "update software");
            ManageUpdateUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"), txt, string.Empty);
        }

        /// <summary>
        /// Always clears the running flag, but restores idle buttons only on success. After a
        /// failure, the Cancel state and the disabled controls set at batch start stay as they
        /// were.
        /// </summary>
        private void ResetButtonStateAfterExecution(bool bSuccessful)
        {
            _isUpdateRunning = false;

            if (bSuccessful)
            {
                SetButtonsState();
            }
        }

        /// <summary>
        /// Disables the button and item controls until the manager's abort callback runs.
        /// </summary>
        private void CancelAllClicked()
        {
            this.EnableUpdateAllButton = false;

            EnableSoftwareControl(false);

            Action<bool> method =
                delegate(bool bAbort)
                {
                    // The callback passes true whatever bAbort is, so the idle button state is
                    // always restored after an abort.
                    ResetButtonStateAfterExecution(true);

                    if (UpdateSoftware != null)
                    {
                        foreach (UpdateSoftwareItem item in UpdateSoftware)
                        {
                            // Only items that use the Manual method and are marked manual or
                            // single-install are unchecked and switched back to Auto.
                            if (item.UpdateMethod == UpdateMethod.Manual)
                            {
                                if (item.IsManualUpdate || item.SingleInstall)
                                {
                                    item.CheckedUpdate = false;
                                    item.UpdateMethod = UpdateMethod.Auto;
                                }
                            }
                        }
                    }

                    CalculateTotalDownloadSize();

                    _isUpdateRunning = false;
                };


            _updateManager.AbortUpdates(method);
        }
        #endregion

        public string RefreshImageSource
        {
            // Built by joining the domain root directory with a fixed relative asset path.
            get { return ManageUpdateUtility.DoaminRootDirectory() + @"\Assets\Gra_update_refresh.png"; }
        }

        /// <summary>
        /// Evaluated on every read and never cached. It is true when access control requires a UAC
        /// shield or the audit-mode service reports audit mode, and each missing service counts as
        /// false.
        /// </summary>
        public bool RequireUACShieldOrIsInAuditMode
        {
            get
            {
                var auditModeService = AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.AuditMode.IAuditMode>();
                return ((_userAccessControl != null)
                        && (_userAccessControl.Value != null)
                        && _userAccessControl.Value.RequireUACShield())
                        ||
                        ((auditModeService != null)
                        && auditModeService.IsInAuditMode());
            }
        }

        /// <summary>
        /// A negative index is ignored. An index past the end throws ArgumentOutOfRangeException
        /// from the list indexer.
        /// </summary>
        public void CheckSelectedSoftware(int index, bool IsChecked)
        {
            if (index >= 0)
            {
                this.UpdateSoftware[index].CheckedUpdate = IsChecked;
                this.CheckSoftwareSelectionInCurrentGroup(this.UpdateSoftware[index].Group);
            }
        }

        private void CheckSoftwareSelectionInCurrentGroup(SoftwareUpdateGroup group)
        {
            // None and Drivers groups are skipped, so the two group flags keep their previous
            // values. For example, 3 of 3 checked sets selected true and unselected false, and 1
            // of 3 checked sets both false.
            if ((group != SoftwareUpdateGroup.None) && (group != SoftwareUpdateGroup.Drivers))
            {
                var softwaresByGroup = _UpdateSoftwareItemList.Where(l => l.Group == group).ToList();
                if (softwaresByGroup != null)
                {
                    this.IsAllSoftwareSelectedInGroup = softwaresByGroup.Count() ==
                                                        softwaresByGroup.Where(l => l.CheckedUpdate == true).ToList().
                                                            Count();
                    this.IsAllSoftwareUnselectedInGroup = softwaresByGroup.Count() ==
                                                          softwaresByGroup.Where(l => l.CheckedUpdate == false).ToList().
                                                              Count();
                }
            }
        }

        /// <summary>
        /// Returns false at the first unchecked item in the group. A group with no items returns
        /// true.
        /// </summary>
        private bool AllSelectedInCurrentGroup(SoftwareUpdateGroup group)
        {
            bool bSelected = true;
            foreach (UpdateSoftwareItem item in UpdateSoftware)
            {
                if ((item.Group == group) && !item.CheckedUpdate)
                {
                    bSelected = false;
                    break;
                }
            }
            return bSelected;
        }

        public string GetL10nResource(string key)
        {
            // A missing resource becomes the key in brackets, for example "[11.00_Button_18]", so
            // the UI still shows something traceable.
            var result = _localizationService.GetLocalizedResource("ManageMyUpdate", key) ?? string.Format("[{0}]", key);

            return result.ToString();
        }

        public List<String> SearchCriteria
        {
            get
            {
                return _searchItems;
            }
        }


        /// <summary>
        /// Written only by the manual refresh path, with the completion flag its callback received.
        /// </summary>
        public bool UpdateCheckingCompleteFlag { get; set; }
        public void GetUpdateSoftwareLists()
        {
            // The timestamp is taken at the start, which ControlledRefresh uses to time the next
            // automatic check.
            this.LastUpdated = DateTime.Now;
            this.EnableCheckForUpdatesBtn = false;
            this.EnableUpdateAllButton = false;
            this.GotUpdatesList = false;
            
            // Runs on the thread that calls it back. Unlike DoRefreshWork, it ignores bComplete
            // and always rebuilds the state.
            Action<bool> CheckUpdateComplete = bComplete =>
            {
                _UpdateSoftwareItemOriginalList = _updateManager.SoftwareOriginal;
                // The manager's running flag is adopted, so opening the screen during an update
                // shows the Cancel state.
                _isUpdateRunning = _updateManager.IsUpdateAlreadyRunning;
                if (_updateManager.UpdateSoftware != null)
                {
                    UpdateSoftware = _updateManager.UpdateSoftware.OrderBy(l => l.Group).ThenBy(l => l.Name).ToList();

                    foreach (var item in UpdateSoftware)
                    {
                        // Manual and single-install items start unchecked and report through the
                        // manual progress handler. All other items use the auto handler.
                        if (item.IsManualUpdate || item.SingleInstall)
                        {
                            item.CheckedUpdate = false;
                            item.Status.OnDownloadStatusChanged += new ManageMyUpdateAPI.UpdateAPI.DownloadProgressChangedEventHandler(ManualStatus_OnDownloadProgressChanged);
                        }
                        else
                        {
                            item.Status.OnDownloadStatusChanged += new ManageMyUpdateAPI.UpdateAPI.DownloadProgressChangedEventHandler(AutoStatus_OnDownloadProgressChanged);
                        }
                    }
                }

                CalculateTotalDownloadSize();

                GotUpdatesList = true;

                //Set Download and Update button
                if (_isUpdateRunning == false)
                {
                    SetButtonsState();
                   
                }
                else
                {
                    // While a batch is already running, Manual-method manual or single-install
                    // items are re-checked so the selection and total reflect the work in
                    // progress.
                    foreach (UpdateSoftwareItem item in UpdateSoftware)
                    {
                        if (item.UpdateMethod == UpdateMethod.Manual)
                        {
                            if (item.IsManualUpdate || item.SingleInstall)
                            {
                                item.CheckedUpdate = true;
                            }
                        }
                    }

                    CalculateTotalDownloadSize();

                    SetButtonsStateWhileUpdating();
                }
            };

            // A background thread, so it does not keep the process alive on exit.
            Thread thread = new Thread(() => { _updateManager.GetAvailableUpdates(CheckUpdateComplete); }) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Called by the manager when updates succeed. It restores idle buttons, unchecks manual
        /// and single-install items, reverts Manual to Auto, recomputes the total and clears the
        /// running flag.
        /// </summary>
        void UpdateManager_OnUpdateSuccessedEvent(object sender, PropertyChangedArgs e)
        {
            SetButtonsState();

            if (UpdateSoftware != null)
            {
                foreach (UpdateSoftwareItem item in UpdateSoftware)
                {
                    if (item.IsManualUpdate || item.SingleInstall)
                    {
                        item.CheckedUpdate = false;

                        if (item.UpdateMethod == UpdateMethod.Manual)
                        {
                            item.UpdateMethod = UpdateMethod.Auto;
                        }
                    }
                }
            }

            CalculateTotalDownloadSize();

            _isUpdateRunning = false;
        }

        /// <summary>
        /// 定时刷新
        /// 这个定时刷新只用于用户打开了Update界面但是一直没有去用Check For Updates检查刷新update list
        /// </summary>
        public void ControlledRefresh()
        {
            // Refreshes only when more than ControlledRefreshedPeriod minutes have passed and the
            // Check button is enabled. That button is off while work runs or a UAC shield or audit
            // mode applies.
            if (this.LastUpdated.AddMinutes(ControlledRefreshedPeriod) < DateTime.Now)
            {
                if (this.EnableCheckForUpdatesBtn)
                {
                    this.CheckUpdateSoftwareLists();
                }
            }
        }

        private DateTime LastUpdated { get; set; }

        /// <summary>
        /// 用户手动点击Check for update button的时候触发这个方法
        /// </summary>
        public void CheckUpdateSoftwareLists()
        {
            // Same preparation as GetUpdateSoftwareLists, but the work runs through DoRefreshWork
            // on a named background thread.
            this.LastUpdated = DateTime.Now;
            this.EnableCheckForUpdatesBtn = false;
            this.EnableUpdateAllButton = false;
            this.GotUpdatesList = false;
            Thread thread = new Thread(DoRefreshWork) { IsBackground = true, Name = "Check and refresh available updates", Priority = ThreadPriority.Normal };
            thread.Start();
        }

        private void DoRefreshWork()
        {
            Action<bool> CheckUpdateComplete = bComplete =>
            {
                // On an incomplete check nothing is reset, so the buttons stay disabled and
                // GotUpdatesList stays false.
                if (bComplete == true)
                {
                    _UpdateSoftwareItemOriginalList = _updateManager.SoftwareOriginal;
                    if (_updateManager.UpdateSoftware != null)
                    {
                        UpdateSoftware = _updateManager.UpdateSoftware.OrderBy(l => l.Group).ThenBy(l => l.Name).ToList();
                        foreach (var item in UpdateSoftware)
                        {
                            if (item.IsManualUpdate || item.SingleInstall)
                            {
                                item.CheckedUpdate = false;
                                item.Status.OnDownloadStatusChanged += new ManageMyUpdateAPI.UpdateAPI.DownloadProgressChangedEventHandler(ManualStatus_OnDownloadProgressChanged);
                            }
                            else
                            {
                                item.Status.OnDownloadStatusChanged += new ManageMyUpdateAPI.UpdateAPI.DownloadProgressChangedEventHandler(AutoStatus_OnDownloadProgressChanged);
                            }
                        }
                    }

                    SetButtonsState();
                    this.UpdateCheckingCompleteFlag = bComplete;
                    GotUpdatesList = true;
                }
            };
            _updateManager.CheckAndRefreshAvailableUpdates(CheckUpdateComplete);
        }

        /// <summary>
        /// 显示checked的下载进度
        /// </summary>
        void ManualStatus_OnDownloadProgressChanged(object sender, ManageMyUpdateAPI.UpdateAPI.ProcessChangedEventArgs e)
        {
            // remain time
            double downloadSpeed = e.downloadSpeed;

            // Outside a batch, the amount is the event's own downloaded size, measured against the
            // single-item TotalSize set by InstallIndividualSoftware. During a batch, it is the
            // sum of DownloadAmount over all checked items.
            if (this._isUpdateRunning == false)
            {
                CurrentDownloadAmount4BatchUpdate = e.downloadedSize;
            }
            else
            {
                CurrentDownloadAmount4BatchUpdate = UpdateSoftware.Where(l => l.CheckedUpdate == true).Sum(u => u.Status.DownloadAmount); //already downloaded size

            }

            // A fraction from 0 to 1. For example, 30 of 120 gives 0.25. With TotalSize 0, double
            // division yields NaN or Infinity instead of throwing.
            CurrentDownloadPercentage4BatchUpdate = CurrentDownloadAmount4BatchUpdate / TotalSize;

            CalculateDownloadTimeRemail4BatchUpdate(downloadSpeed);

            HasASoftwareInDownloadingState = UpdateSoftware.Where(l => l.Status.State == SoftwareUpdateState.Downloading).ToList().Count() > 0;

            // While anything downloads, Update-all and Check are disabled, and standalone mode
            // leaves only downloading or failed items usable.
            if (HasASoftwareInDownloadingState == true)
            {
                this.EnableUpdateAllButton = false;
                this.EnableCheckForUpdatesBtn = false;
                this.EnableSoftwareControl(true, true);
            }
        }

        /// <summary>
        /// 显示auto update的download进度
        /// </summary>
        void AutoStatus_OnDownloadProgressChanged(object sender, ManageMyUpdateAPI.UpdateAPI.ProcessChangedEventArgs e)
        {
            // remain time
            double downloadSpeed = e.downloadSpeed;

            // Auto progress always sums the downloaded amounts of every checked item.
            CurrentDownloadAmount4BatchUpdate = UpdateSoftware.Where(l => l.CheckedUpdate == true).Sum(u => u.Status.DownloadAmount); //already downloaded size

            CurrentDownloadPercentage4BatchUpdate = CurrentDownloadAmount4BatchUpdate / TotalSize;

            CalculateDownloadTimeRemail4BatchUpdate(downloadSpeed);

            HasASoftwareInDownloadingState = UpdateSoftware.Where(l => l.Status.State == SoftwareUpdateState.Downloading).ToList().Count() > 0;

            // An auto download switches the button to Cancel and keeps it enabled so the user can
            // stop, while the item controls are turned off.
            if (HasASoftwareInDownloadingState == true)
            {
                CurrrentUpdateState = UpdateState.Cancel;
                SetUpdateAllButtonLabel();

                this.EnableUpdateAllButton = true;
                this.EnableCheckForUpdatesBtn = false;
                this.EnableSoftwareControl(false);
            }
        }

        /// <summary>
        /// 按照speed计算剩余下载时间
        /// </summary>
        /// <param name="speed"></param>
        private void CalculateDownloadTimeRemail4BatchUpdate(double speed)
        {
            // With speed 0 nothing is computed, and the previous remaining-time text stays.
            if (speed != 0)
            {
                if (_localizationService == null)
                {
                    this._localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                }

                string labelInfo = _localizationService.GetLocalizedResource<string>("ManageMyUpdate", "RemainingTime");

                // Remaining seconds are (TotalSize minus downloaded) divided by speed. For
                // example, (100 - 40) / 2 = 30 shows as 00:00:30. The hh format shows only the
                // hours part, so whole days are dropped.
                TimeSpan remainingTime = TimeSpan.FromSeconds((TotalSize - CurrentDownloadAmount4BatchUpdate) / speed);
                CurrentDownloadTimeRemain4BatchUpdate = labelInfo + (" " +
                    string.Format("{0:hh\\:mm\\:ss}", remainingTime));
            }
        }
        public string FilterPluginTitle
        {
            get
            {
                // Reads the resource directly, without the bracketed fallback that GetL10nResource
                // adds.
                var result = _localizationService.GetLocalizedResource("ManageMyUpdate", "11.00_PageTitle_C");
                return result.ToString();
            }
        }

        public string FilterPluginDescription
        {
            get
            {

                var result = _localizationService.GetLocalizedResource("ManageMyUpdate", "11.00_InstructionalText_C1");
                return result.ToString();
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Change to History View
        /// </summary>
        public void GotoHistoryView()
        {
            // Publishes a cross-module message with target "historypage" for whichever module
            // handles history navigation.
            CrossModuleCommunication<HistoryViewXME>.Publish(new HistoryViewXME() { EventTarget = "historypage" });
        }

        #region IUpdateEvents 成员

        /// <summary>
        /// Members required by IUpdateEvents. This class receives the matching notifications from
        /// the injected manager.
        /// </summary>
        public event CheckUpdateSoftwareListsEventHandler CheckUpdateSoftwareListsEvent;

        public event InternetConnectionEventHandler OnInternetConnectionEvent;

        public event DownloadProgressEventHandler OnDownloadProgressEvent;

        public event DownloadRemainingTimeEventHandler OnDownloadRemainingTimeEvent;

        public event UpdateErrorEventHandler OnUpdateErrorEvent;

        public event UpdateSuccessedEventHandler OnUpdateSuccessedEvent;

        public event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;

        public event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;

        public event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;

        public event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;

        public event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;

        public event NotifyVUBusyEventHandler OnNotifyVUBusyEventHandler;

        public event NotifyWindowsUpdateBusyEventHandler OnNotifyWindowsUpdateBusyEventHandler;

        public event NotifyResumeUpdateEventHandler OnNotifyResumeUpdateEventHandler;

        public event NotifySelfUpdateEventHandler OnNotifySelfUpdateEventHandler;

        public event ChangeUpdateBtnStateWhileVSSUEventHandler OnChangeUpdateBtnStateWhileVSSUEventHandler;

        #endregion
    }
}
