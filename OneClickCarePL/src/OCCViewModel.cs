/*
 * Shows the results of care checks in three groups (performance, system settings and security) and
 * starts checks, fix-all runs and single fixes through the IOneClickCare service. The constructor
 * starts a background thread that hands the three OCCItem collections to GetOCCReport. When that
 * returns, RefreshOCCStates turns each collection into a tile state, an issue count, a tooltip and
 * a sorted list of OCCItemWithCommand rows for the UI. The _operationInProgress flag is set when a
 * run starts and cleared in UpdateCompletedOperation; while it is set, ExecuteOCC, ExecuteFixAll
 * and ExecuteFixThisIssue return without acting. Premium single fixes pass through a license check
 * and upsell before opening an optimizer plugin. Battery-health items open a local page whose
 * placeholders are filled from a URL built from contact XML and system information.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using OneClickCareAPI;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.ShowHelp;
using MiteVelToolkit.UserAccessControl;
using PELVOVANIntegrations.Tools;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.StateManager;

namespace OneClickCarePL.ViewModel
{
    /// <summary>
    /// The Shared policy with both exports means every importer, whether it asks for the class or
    /// for IOneClickCarePresentation, gets one instance. The flags and collections below are
    /// therefore common to all callers.
    /// </summary>
    [Export(typeof(OCCViewModel))]
    [Export(typeof(IOneClickCarePresentation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OCCViewModel : BaseViewModel, IOneClickCarePresentation
    {
        //visual states of battery tile
        private const string STATE_BUSY = "Busy";
        /// <summary>
        /// Normal and Warning are produced by GetTileState. ExecuteOCC sets Busy on each tile whose
        /// group is being checked, before the check starts.
        /// </summary>
        private const string STATE_NORMAL = "Normal";
        private const string STATE_WARNING = "Warning";
        //battery care items 
        private const string BatteryHealth = "batteryhealth";
        /// <summary>
        /// Help topics that GetTileState leaves out of the issue count. They are compared with
        /// HelpTopic.ToLowerInvariant(), so these constants must stay lower case to match.
        /// </summary>
        private const string BatteryCareFunction = "batterycarefunction";
        private const string ApplicationFailures = "applicationfailures";
        private const string WindowsFailures = "windowsfailures";

        //item collections for UI
        private ObservableCollection<OCCItem> PerformanceChecks;
        /// <summary>
        /// Each plain OCCItem collection is handed to the report service. Each WithCommand
        /// collection wraps those items with a per-row fix command and is the source of the
        /// matching sorted ICollectionView built in the constructor.
        /// </summary>
        private ObservableCollection<OCCItemWithCommand> PerformanceChecksWithCommand;
        private ObservableCollection<OCCItem> SystemSettingsChecks;
        private ObservableCollection<OCCItemWithCommand> SystemSettingsChecksWithCommand;
        private ObservableCollection<OCCItem> SecurityChecks;
        private ObservableCollection<OCCItemWithCommand> SecurityChecksWithCommand;

        /// <summary>
        /// Rebuilt by SetLastChekTimeStamp on every read of LastCheckDateTime, so it is never read
        /// directly.
        /// </summary>
        private string _lastCheckDateTime = string.Empty;

        /// <summary>
        /// Set when a check, fix-all or single fix starts and cleared only in
        /// UpdateCompletedOperation. While it is true, the command handlers return without acting.
        /// </summary>
        private bool _operationInProgress;

        private readonly IOneClickCare _oneClickCare;

        /// <summary>
        /// Stays false until the first report has been received and the tiles refreshed. Until then
        /// IsOneClickCareValid returns false without showing any dialog.
        /// </summary>
        private bool _occReportInitialized;

        /// <summary>
        /// Callback type run on the report thread after GetOCCReport returns. The constructor binds
        /// it to OCCReportHasBeenReceived.
        /// </summary>
        private delegate void OCCReportReceived();
        private IIoloCommon _iic;
        private readonly OCCReportReceived _occReportReceived;
        /// <summary>
        /// True while a report thread started by RefreshBattHealth is running. GetOCCReportInThread
        /// clears it at the end.
        /// </summary>
        private bool _refreshingOCCReportFlg;

        [Import] private ILocalizationService _localizationService;
        [Import] private ILogger _logger;
        [Import] private ITuneupConfigSettingManager _tuneupConfigSettingManager;

        /// <summary>
        /// The retry dialog that is currently open. It is non-null only while Show is blocking in
        /// ShowCheckRetryTaskDialog, which is what lets btnNext_Click close it from a button
        /// handler.
        /// </summary>
        private TaskDialog _tdCheckRetry;

        /// <summary>
        /// With AllowDefault the container leaves these fields at null when no export exists,
        /// instead of failing composition.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;
        [Import]
        private ILaunchHelp _iLaunchHelp;

        [Import]
        private IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// The Lazy wrapper delays creating UserAccessControl until the first IsUACDisabled check
        /// in a command handler.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl;

        /// <summary>
        /// When no plugin export is found this stays null, and ExecuteFixThisIssue then resolves
        /// the plugin by name from AppCore.ApplicationService the first time it is needed.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private Lazy<IPlugin, IPluginMetadata> _memoryOptimizerView;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private Lazy<IPlugin, IPluginMetadata> _netOptimizerView;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private Lazy<IPlugin, IPluginMetadata> _progOptimizerView;

        /// <summary>
        /// For Performance, Security and SystemSettings the FilterRefreshEnabled getter recomputes
        /// this from the matching Valid* property before returning it. For any other view type it
        /// returns the last value stored here.
        /// </summary>
        private bool _refreshEnabled = false;

        /// <summary>
        /// Deletes items in collections for occ items count(used in other methods)
        /// </summary>
        /// <param name="oldItems">old OCCItem collection.</param>
        private void DeleteOldItemsInCollections(ObservableCollection<OCCItemWithCommand> list, IList oldItems)
        {
            // Add and Reset notifications from ObservableCollection carry no OldItems, so for them
            // nothing is removed here.
            if (oldItems == null) return;

            // Wrappers are matched to removed items by TaskId, so every wrapper sharing a removed
            // TaskId goes. The query is materialized with ToList first, so the list is not changed
            // while the query is still enumerating it.
            foreach (OCCItemWithCommand s in (from OCCItem olditem in oldItems
                                              from OCCItemWithCommand l in list
                                              where l.OccItem.TaskId == olditem.TaskId
                                              select l).ToList())
            {
                list.Remove(s);
            }
        }

        /// <summary>
        /// Updates UI collection after updating Summary information collections.
        /// </summary>
        private void UpdateUICollection()
        {
            // Mirrors each source collection into its wrapper list. Items added to the source are
            // wrapped and added unless their TaskId is already present, and removed items drop
            // their wrappers. Clear raises Reset with no item lists, so clearing a source does not
            // empty its wrapper list through these handlers. The handlers run on whichever thread
            // changes the source collection.
            PerformanceChecks.CollectionChanged += (sender, e) =>
            {
                AddNewItemsInCollections(PerformanceChecksWithCommand, e.NewItems);
                DeleteOldItemsInCollections(PerformanceChecksWithCommand, e.OldItems);
            };
            SecurityChecks.CollectionChanged += (sender, e) =>
            {
                AddNewItemsInCollections(SecurityChecksWithCommand, e.NewItems);
                DeleteOldItemsInCollections(SecurityChecksWithCommand, e.OldItems);
            };
            SystemSettingsChecks.CollectionChanged += (sender, e) =>
            {
                AddNewItemsInCollections(SystemSettingsChecksWithCommand, e.NewItems);
                DeleteOldItemsInCollections(SystemSettingsChecksWithCommand, e.OldItems);
            };
        }

        private OCCItemWithCommand CreateNewOCCItemWithCommand(OCCItem item)
        {
            // Each row gets its own command bound to ExecuteFixThisIssue under the
            // UserAccessControl lock type. The command parameter passed by the view becomes
            // selectedItem there.
            return new OCCItemWithCommand() { OccItem = item, FixThisCommand = new DelegateCommand<object>(ExecuteFixThisIssue, LockType.UserAccessControl) };
        }

        /// <summary>
        /// Adds new items in collections for occ items count(used in other methods)
        /// </summary>
        /// <param name="newItems">New OCCItem collection.</param>
        private void AddNewItemsInCollections(ObservableCollection<OCCItemWithCommand> list, IList newItems)
        {
            // Remove and Reset notifications carry no NewItems, so nothing is added.
            if (newItems == null) return;

            // The TaskId test is evaluated lazily, once per item, while the loop adds. A duplicate
            // TaskId later in the same batch therefore sees the wrapper just added and is skipped.
            // Example: the list holds TaskId 3 and NewItems holds 3, 5, 5; only one wrapper for 5
            // is added.
            foreach (OCCItemWithCommand newItem in from OCCItem newItem in newItems
                                                   where list.Where(l => l.OccItem.TaskId == newItem.TaskId).ToList().Count == 0
                                                   select CreateNewOCCItemWithCommand(newItem))
            {
                list.Add(newItem);
            }
        }

        #region perform actions
        void btnNext_Click(object sender, EventArgs e)
        {
            // The field is only set while the dialog is showing. Close with Ok is not a
            // custom-button result, so the Closing handler lets it through and Show returns.
            if (_tdCheckRetry != null)
            {
                _tdCheckRetry.Close(TaskDialogResult.Ok);
            }
        }

        void btnAction_Click(object sender, EventArgs e)
        {
            // Uses the link stored by _oneClickCare_FixAllCheckRetry before the dialog opened.
            // ExecuteLaunchApp runs the launch on its own thread, so the dialog stays responsive
            // and stays open.
            OneClickCarePL.View.FixItemParameters parameter = new OneClickCarePL.View.FixItemParameters();
            parameter.Link = CheckLinkCommand;
            parameter.LinkParam = CheckLinkArgument;
            ExecuteLaunchApp(parameter);
        }

        private void ShowCheckRetryTaskDialog(string instructionText, string message, CheckRetryEventArgs e)
        {
            // Builds a modal dialog with two command links. The first launches the app tied to the
            // failed check; the second moves on.
            _tdCheckRetry = new TaskDialog();
            _tdCheckRetry.Cancelable = true;
            // Owning the dialog by the main window's handle makes it modal to that window and lets
            // CenterOwner place it there. WPF only allows Application.Current.MainWindow to be
            // read on the UI thread.
            _tdCheckRetry.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;

            // The task name becomes the link text and the link description becomes its note, both
            // taken from the event args.
            var item = new TaskDialogCommandLink("btnAction", e.TaskName, e.LinkDescription);
            item.Click += new EventHandler(btnAction_Click);
            item.Default = true; //버튼 디폴트
            _tdCheckRetry.Controls.Add(item);

            // The label for the move-on link comes from one of two resource keys, chosen by
            // e.LastCheck.
            string nextText = _localizationService.GetLocalizedResource<string>("OneClickCarePL", e.LastCheck ? "5.21_Button_3a" : "5.21_Button_3");
            TaskDialogCommandLink nextBtn = new TaskDialogCommandLink("btnNext", nextText, string.Empty);
            nextBtn.Click += new EventHandler(btnNext_Click);
            _tdCheckRetry.Controls.Add(nextBtn);

            _tdCheckRetry.InstructionText = instructionText;
            _tdCheckRetry.Caption = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "01.3.3_Heading_2");
            _tdCheckRetry.Icon = TaskDialogStandardIcon.None;
            _tdCheckRetry.Text = message;
            _tdCheckRetry.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            // Without this handler, clicking the action link would close the dialog before the
            // user could move on.
            _tdCheckRetry.Closing += new EventHandler<TaskDialogClosingEventArgs>(_tdCheckRetry_Closing);

            // Show blocks until the dialog closes. Clearing the field afterwards makes a late
            // btnNext_Click a no-op.
            _tdCheckRetry.Show();
            _tdCheckRetry = null;

        }

        void _tdCheckRetry_Closing(object sender, TaskDialogClosingEventArgs e)
        {
            // Clicking a command link ends the dialog with CustomButtonClicked. Cancelling that
            // close keeps the dialog open, so the action link can be used repeatedly. The dialog
            // then ends only through the move-on link's Close(Ok) or a user cancel, which
            // Cancelable allows.
            if (e.TaskDialogResult == TaskDialogResult.CustomButtonClicked)
            {
                e.Cancel = true;
            }
        }                

        private TaskDialogResult ShowStandardTaskDialog(string message, TaskDialogStandardButtons buttons = TaskDialogStandardButtons.Ok)
        {
            // A modal dialog owned by the main window that returns the button the user pressed. It
            // reads Application.Current.MainWindow, so it must be called on the UI thread;
            // ShowTaskDialog below marshals there instead.
            var taskDialog = new TaskDialog()
            {
                OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
                Cancelable = true,
                StandardButtons = buttons,
                InstructionText = string.Empty,
                Caption = "PELVOVAN Care",
                Icon = TaskDialogStandardIcon.Information,
                Text = message,
                StartupLocation = TaskDialogStartupLocation.CenterOwner
            };

            return taskDialog.Show();
        }

        #endregion
        #region state of battery tile

        /// <summary>
        /// Verify Tuneup Configration settings and returns if any options selected(checkBox state)
        /// </summary>
        /// <returns>true if any options are selected. otherwise return false</returns>
        private bool VerifyTuneupConfigSettings()
        {
            // Returns true when any of the three cleaner options is on, or when the nullable disk
            // defragmenter option is true. A null defragmenter value counts as not selected.
            // Example: all three cleaners false and HardDiskDefragmenter null gives false.
            bool option = false;
            TuneupConfigSettings setting = _tuneupConfigSettingManager.GetConfigSetting();

            if (setting.HardDiskCleaner || setting.RegistryCleaner || setting.RegistryDefragmenter)
            {
                option = true;
            }
            else if (setting.HardDiskDefragmenter.HasValue)
            {
                if (setting.HardDiskDefragmenter.Value)
                {
                    option = true;
                }
            }
            return option;
        }

        /// <summary>
        /// Gets tile state based on issues count(used on UpdateCompletedOperation method.)
        /// </summary>
        private void GetTileState(ObservableCollection<OCCItem> list, ref string state, ref int issues)
        {
            // Both outputs are reset first, so a null list yields Normal with 0 issues.
            state = STATE_NORMAL;
            issues = 0;

            if (list != null)
            {
                int notRunCnt = 0, requiredCnt = 0;
                #region Summary information set gallery
                foreach (OCCItem occitem in list)
                {
                    // Lower-casing makes the skip test below case-insensitive. Battery and failure
                    // items never raise the warning state or the count.
                    string helpTopic = occitem.HelpTopic.ToLowerInvariant();
                    if (helpTopic == BatteryHealth
                        || helpTopic == BatteryCareFunction
                        || helpTopic == ApplicationFailures
                        || helpTopic == WindowsFailures
                        )
                    {
                        continue;
                    }
                    else
                    {
                        // Recommended items are counted as required, and Skipped items are counted
                        // as not run. Results other than Ok, Recommended and Skipped are not
                        // counted at all.
                        switch (occitem.Result)
                        {
                            case CheckResult.Ok:
                                //completed
                                break;
                            case CheckResult.Recommended:
                                requiredCnt++;
                                break;
                            case CheckResult.Skipped:
                                notRunCnt++;
                                break;//not run
                            default:
                                //state unknown
                                continue;
                        }
                    }
                }

                #endregion
                // Only required items switch the tile to Warning, but both kinds add to the count.
                // Example: results Ok, Recommended, Skipped, Skipped give Warning with 3 issues.
                // Two Skipped alone give Normal with 2 issues.
                state = requiredCnt > 0 ? OCCViewModel.STATE_WARNING : OCCViewModel.STATE_NORMAL;
                issues = requiredCnt + notRunCnt;
            }
        }

        /// <summary>
        /// Refreshes Battery tile.
        /// </summary>
        public void RefreshBattHealth()
        {
            // A call made while a report is still being fetched is ignored. GetOCCReportInThread
            // clears the flag when it finishes.
            if (!_refreshingOCCReportFlg)
            {
                _refreshingOCCReportFlg = true;
                GetOCCReport();
            }
        }

        private void GetOCCReport()
        {
            // A background thread does not keep the process alive at shutdown. BelowNormal
            // priority keeps report loading from competing with the UI.
            Thread t = new Thread(GetOCCReportInThread)
            {
                IsBackground = true,
                Name = "OCC Report Thread",
                Priority = ThreadPriority.BelowNormal
            };
            t.Start();
        }

        private void GetOCCReportInThread()
        {
            // The service is handed the live collections that the tiles and the mirroring handlers
            // read. Its returned report drives LastCheckDateTime.
            OneClickCareReport = _oneClickCare.GetOCCReport(PerformanceChecks, SystemSettingsChecks, SecurityChecks);
            if (_occReportReceived != null)
            {
                // The callback runs on this background thread. RefreshOCCStates therefore marshals
                // its wrapper-list edits to the UI dispatcher.
                _occReportReceived();
            }
            _refreshingOCCReportFlg = false;
        }

        /// <summary>
        /// Initializes Occ after OCC Report has been received.
        /// </summary>
        private void OCCReportHasBeenReceived()
        {
            // States are refreshed before the flag is set, so IsOneClickCareValid stops returning
            // false only once the tiles reflect the report.
            RefreshOCCStates(FixType.All);
            _occReportInitialized = true;
        }

        /// <summary>
        /// Refreshes all TimeStamp information. 
        /// </summary>
        private void SetLastChekTimeStamp()
        {
            // "g" is the general short date and short time pattern of the current culture. With no
            // report the string stays empty, and the format resource is not read.
            string timestamp = OneClickCareReport != null ? OneClickCareReport.TimeStamp.ToString("g") : string.Empty;
            _lastCheckDateTime = string.IsNullOrEmpty(timestamp) ? string.Empty :
                string.Format((string)_localizationService.GetLocalizedResource("OneClickCarePL", "05.00_Text_1"), timestamp);
        }
        #endregion
        #region properties used for UI interactions

        //UI interactions.
        public ICommand RunOCCCommand { get; set; }
        public ICommand FixAllCommand { get; set; }

        /// <summary>
        /// Selects which group the Filter* properties describe. Setting it raises no change
        /// notification, so bound Filter* values update only when they are read again.
        /// </summary>
        public StatusType ModelViewType { get; set; }
        public ICollectionView PerformanceChecksView { get; private set; }
        public ICollectionView SecurityChecksView { get; private set; }
        public ICollectionView SystemSettingsChecksView { get; private set; }

        /// <summary>
        /// Maps the view type to a resource key and returns the localized title. The Tooltip and
        /// FixAll properties below use the same pattern with their own keys.
        /// </summary>
        public string FilterPluginTitle
        {
            get
            {
                var titleName = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        titleName = "05.00_PageTitle_C";
                        break;
                    case StatusType.Security:
                        titleName = "02.00_DynamicTile_3";
                        break;
                    case StatusType.SystemSettings:
                        titleName = "02.00_DynamicTile_4";
                        break;
                }
                return (string)_localizationService.GetLocalizedResource("OneClickCarePL", titleName);
            }
        }

        public string FilterPluginDescription
        {
            // Returns an empty string for every view type.
            get { return string.Empty; }
        }

        public string FilterRefreshTooltip
        {
            get
            {
                var tooltip = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        tooltip = "05.00_Tooltip_9a";
                        break;
                    case StatusType.Security:
                        tooltip = "05.01_Tooltip_9a";
                        break;
                    case StatusType.SystemSettings:
                        tooltip = "05.02_Tooltip_9a";
                        break;
                }
                return (string)_localizationService.GetLocalizedResource("OneClickCarePL", tooltip);
            }
        }

        public bool FilterRefreshEnabled
        {
            get
            {
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        _refreshEnabled = this.ValidPerformance;
                        break;
                    case StatusType.Security:
                        _refreshEnabled = this.ValidSecurity;
                        break;
                    case StatusType.SystemSettings:
                        _refreshEnabled = ValidSystemSettings;
                        break;
                }

                return _refreshEnabled;
            }
            // The change notification makes bindings call the getter again, which may replace the
            // stored value as described on _refreshEnabled.
            set
            {
                _refreshEnabled = value;
                OnPropertyChanged("FilterRefreshEnabled");
            }
        }

        public FixType FilterRefreshType
        {
            get
            {
                // Any view type other than the three groups maps to FixType.All.
                FixType fixType = FixType.All;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        fixType = FixType.Performance;
                        break;
                    case StatusType.Security:
                        fixType = FixType.Security;
                        break;
                    case StatusType.SystemSettings:
                        fixType = FixType.SystemSettings;
                        break;
                }
                return fixType;
            }
        }

        public string FilterFixAllTooltip
        {
            get
            {
                var fixAll = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        fixAll = "05.00_Button_3";
                        break;
                    case StatusType.Security:
                        fixAll = "05.01_Button_3";
                        break;
                    case StatusType.SystemSettings:
                        fixAll = "05.02_Button_3";
                        break;
                }
                return (string)_localizationService.GetLocalizedResource("OneClickCarePL", fixAll);
            }
        }

        public string FilterRefreshButtonStyle
        {
            get
            {
                // Returns a style resource name for the view to look up, not localized text. An
                // unknown view type gives an empty name.
                string buttonStyle = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        buttonStyle = "RefreshPerformanceButtonStyle";
                        break;
                    case StatusType.Security:
                        buttonStyle = "RefreshSecurityButtonStyle";
                        break;
                    case StatusType.SystemSettings:
                        buttonStyle = "RefreshSystemSettingsButtonStyle";
                        break;
                }
                return buttonStyle;
            }
        }

        /// <summary>
        /// Gets or sets the performance issues count.
        /// </summary>
        public int PerformanceIssues
        {
            get { return _performanceIssues; }
            // PropertyChanged is raised on every set, even when the value does not change.
            // RefreshOCCStates sets these counts on every refresh. The sibling count, state and
            // tooltip properties below behave the same way.
            set
            {
                _performanceIssues = value;
                OnPropertyChanged("PerformanceIssues");
            }
        }
        /// <summary>
        /// Gets or sets the security issues count.
        /// </summary>
        public int SecurityIssues
        {
            get { return _securityIssues; }
            set
            {
                _securityIssues = value;
                OnPropertyChanged("SecurityIssues");
            }
        }
        /// <summary>
        /// Gets or sets the system settings issues count.
        /// </summary>
        public int SystemSettingsIssues
        {
            get { return _systemIssues; }
            set
            {
                _systemIssues = value;
                OnPropertyChanged("SystemSettingsIssues");
            }
        }

        /// <summary>
        /// Gets or sets the performance state.
        /// </summary>
        public string PerformanceState
        {
            get { return _performanceState; }
            // Holds one of the visual state names: Busy, Normal or Warning.
            set
            {
                _performanceState = value;
                OnPropertyChanged("PerformanceState");
            }
        }

        /// <summary>
        /// Gets or sets the performance state tooltip.
        /// </summary>
        public string PerformanceStateTooltip
        {
            get { return _performanceStateTooltip; }
            set
            {
                _performanceStateTooltip = value;
                OnPropertyChanged("PerformanceStateTooltip");
            }
        }
        /// <summary>
        /// Gets or sets the security state.
        /// </summary>
        public string SecurityState
        {
            get { return _securityState; }
            set
            {
                _securityState = value;
                OnPropertyChanged("SecurityState");
            }
        }

        /// <summary>
        /// Gets or sets the security state tooltip.
        /// </summary>
        public string SecurityStateTooltip
        {
            get { return _securityStateTooltip; }
            set
            {
                _securityStateTooltip = value;
                OnPropertyChanged("SecurityStateTooltip");
            }
        }

        /// <summary>
        /// Gets or sets the system state.
        /// </summary>
        public string SystemSettingsState
        {
            get { return _systemState; }
            set
            {
                _systemState = value;
                OnPropertyChanged("SystemSettingsState");
            }
        }

        /// <summary>
        /// Gets or sets the system state tooltip.
        /// </summary>
        public string SystemSettingsStateTooltip
        {
            get { return _systemStateTooltip; }
            set
            {
                _systemStateTooltip = value;
                OnPropertyChanged("SystemSettingsStateTooltip");
            }
        }

        /// <summary>
        /// Gets the last check date time.
        /// </summary>
        public string LastCheckDateTime
        {
            get
            {
                // The text is rebuilt on every read, so it always follows the current report and
                // UI culture. RefreshOCCStates raises the change notification after a full
                // refresh.
                SetLastChekTimeStamp();
                return _lastCheckDateTime;
            }
        }
        /// <summary>
        /// Gets or sets the one click care report.
        /// </summary>
        public OCCReport OneClickCareReport
        {
            get { return _oneClickCareReport; }
            // Assigned on the report thread in GetOCCReportInThread, so PropertyChanged is raised
            // on that thread.
            set
            {
                _oneClickCareReport = value;
                OnPropertyChanged("OneClickCareReport");
            }
        }

        /// <summary>
        /// Written by _oneClickCare_FixAllCheckRetry just before the retry dialog opens, and read
        /// by btnAction_Click.
        /// </summary>
        public string CheckLinkCommand { get; set; }
        public string CheckLinkArgument { get; set; }
        /// <summary>
        /// True only when the collection exists and holds at least one item. These drive
        /// FilterRefreshEnabled and IsOneClickCareValid.
        /// </summary>
        public bool ValidPerformance { get { return PerformanceChecks != null && PerformanceChecks.Count > 0; } }
        public bool ValidSystemSettings { get { return SystemSettingsChecks != null && SystemSettingsChecks.Count > 0; } }
        public bool ValidSecurity { get { return SecurityChecks != null && SecurityChecks.Count > 0; } }

        private int _performanceIssues;
        private int _securityIssues;
        private int _systemIssues;

        private string _performanceState;
        private string _securityState;
        private string _systemState;
        private string _performanceStateTooltip;
        private string _securityStateTooltip;
        private string _systemStateTooltip;
        private OCCReport _oneClickCareReport;
        #endregion
        #region IOneClickCarePresentation Members

        public void ExecuteLaunchApp(OneClickCarePL.View.FixItemParameters fixItem)
        {
            // A new thread is a foreground thread by default, so the process stays up until the
            // launch call returns. This method returns at once.
            Thread t = new Thread(() =>
            {
                _oneClickCare.CheckLaunchApplication(fixItem.Link, fixItem.LinkParam);
            });
            t.Start();
        }

        public void ExecuteCheckNext(string helpTopic, string taskId)
        {
            // Passed straight to the service on the caller's thread.
            _oneClickCare.CheckNext(helpTopic, taskId);
        }

        /// <summary>
        /// Executes one click care operation.
        /// </summary>
        /// <param name="fixType">Type of the OCC operation.</param>
        public void ExecuteOCC(FixType fixType)
        {
            // The UAC notice is shown even while another operation runs, because this test comes
            // before the in-progress check.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string strMessage = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(strMessage, TaskDialogStandardButtons.Ok);
                return;
            }

            // A second request while a run is active is dropped without any message.
            if (_operationInProgress) return;

            var itemName = string.Empty;
            // A metric name is set only for a single group. FixType.All or a combined value
            // matches no case, so no metric is logged.
            switch (fixType)
            {
                case FixType.Performance:
                    itemName = "Performance";
                    break;
                case FixType.Security:
                    itemName = "Security";
                    break;
                case FixType.SystemSettings:
                    itemName = "SystemSettings";
                    break;
            }
            if (!string.IsNullOrWhiteSpace(itemName))
            {
                MetricsController.LogItem(itemName, "CheckStatus", "Click");
            }

            // FixType is tested bit by bit, so a combined value such as Performance | Security
            // marks both of those tiles busy.
            if ((fixType & FixType.Performance) == FixType.Performance)
                PerformanceState = OCCViewModel.STATE_BUSY;
            if ((fixType & FixType.Security) == FixType.Security)
                SecurityState = OCCViewModel.STATE_BUSY;
            if ((fixType & FixType.SystemSettings) == FixType.SystemSettings)
                SystemSettingsState = OCCViewModel.STATE_BUSY;

            // Set before the call that starts the check. UpdateCompletedOperation clears it when
            // the run finishes.
            _operationInProgress = true;

            //Target according to passed paramenters of ExecuteOCC method.
            _oneClickCare.BeginOneClickCare(fixType, CheckType.User);
        }

        public bool CanExecuteOCC(FixType fixType)
        {
            // Enabled when the parameter shares any bit with FixType.All. FixType.None disables
            // the command.
            bool blnCanExecute = ((fixType & FixType.All) != FixType.None);

            return blnCanExecute;
        }

        void _oneClickCare_FixAllCheckRetry(object sender, CheckRetryEventArgs e)
        {
            // The link is stored before dispatching, because btnAction_Click reads these
            // properties while the dialog is open.
            CheckLinkCommand = e.LinkCommand;
            CheckLinkArgument = e.LinkArg;

            // Dispatcher.Invoke is synchronous, so the thread that raised the event waits until
            // the dialog has closed and CheckNext has been called.
            AppCore.UIDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ShowCheckRetryTaskDialog(string.Empty, string.Empty, e);
                // CheckNext runs only after the dialog returns, with the help topic and task id of
                // the check being retried.
                ExecuteCheckNext(e.HelpTopic, e.TaskId);
            }));
        }

        public void UndoCleaning(UndoCleaningXME undoCleaning)
        {
            // Passes only the undo number to the service.
            _oneClickCare.UndoCleaning(undoCleaning.UndoNumber);
        }

        /// <summary>
        /// Export HTML Report.
        /// </summary>
        /// <param name="exportReport">Export report caller. Which has report number and HTML file path.</param>
        public void ExportHtmlReport(ExportReportXME exportReport)
        {
            _oneClickCare.ExportReportToHTML(exportReport.reportNumber, exportReport.htmlFilePath);
        }


        /// <summary>
        /// Deletes the report.
        /// </summary>
        /// <param name="deleteReport">Delete report caller. Which has report number.</param>
        public void DeleteReport(DeleteReportXME deleteReport)
        {
            _oneClickCare.DeleteOCCReport(deleteReport.reportNumber);
        }

        /// <summary>
        /// Views the report.
        /// </summary>
        /// <param name="viewReport">The view report caller. Which has report number and  html file path.</param>
        public void ViewReport(ViewReportXME viewReport)
        {
            // Process.Start opens the file with the shell's default program for its type, after
            // ViewOCCReport has returned.
            _oneClickCare.ViewOCCReport(viewReport.reportNumber, viewReport.htmlFilePathForVC);
            Process.Start(viewReport.htmlFilePathForVC);
        }

        /// <summary>
        /// Checks the status performed by start up code.
        /// </summary>
        public void StatusCheck()
        {
            // Starts a full check without the UAC or in-progress tests that ExecuteOCC applies.
            // The flag is set after the call returns.
            _oneClickCare.BeginOneClickCare(FixType.All, CheckType.User);
            _operationInProgress = true;
        }

        /// <summary>
        /// Begins the system tuneup.
        /// </summary>
        /// <param name="o">The system tuneup options.</param>
        public void BeginSystemTuneup(SystemTuneupXME o)
        {
            // The tuneup starts when the caller chose any option, or when the saved configuration
            // has any option on. Otherwise a message is shown and nothing starts.
            if (o.Options != Tuneup.None || VerifyTuneupConfigSettings())
            {
                _oneClickCare.BeginSystemTuneup(o.Options, o.EventPublisher);
            }
            else
            {
                string message = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "07.21_Message_1");
                ShowStandardTaskDialog(message, TaskDialogStandardButtons.Ok);
            }
        }
        #endregion

        /// <summary>
        /// Checks if one click care is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsOneClickCareValid()
        {
            // Returns false before the first report, or when any group is empty. In the empty
            // case, when no run is active, the user is offered a full check. Saying Yes starts the
            // check but still returns false for this call.
            bool valid = true;

            if (!_occReportInitialized)
            {
                valid = false;
            }
            else if (!ValidPerformance || !ValidSystemSettings || !ValidSecurity)
            {
                valid = false;
                if (!_operationInProgress)
                {
                    string message = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "02.02_Message_1");
                    TaskDialogResult result = ShowStandardTaskDialog(message, TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No);
                    if (result == TaskDialogResult.Yes)
                    {
                        if (_userAccessControl.Value.IsUACDisabled())
                        {
                            string strMessage = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                            ShowStandardTaskDialog(strMessage, TaskDialogStandardButtons.Ok);
                            // Leaving here skips setting FilterRefreshEnabled.
                            return valid;
                        }

                        // The flag is set before the call so a command clicked meanwhile is
                        // ignored.
                        _operationInProgress = true;
                        _oneClickCare.BeginOneClickCare(FixType.All, CheckType.User);
                        // The flag is cleared in UpdateCompletedOperation when the check
                        // completes.
                    }
                }
            }
            // The setter raises PropertyChanged, so bindings re-read the getter; for the three
            // groups it recomputes the value from the Valid* properties.
            FilterRefreshEnabled = true;
            return valid;
        }

        /// <summary>
        /// Refreshes OCC states. <seealso cref="OneClickCareAPI.FixType"/>.
        /// </summary>
        /// <param name="fix">The fix.</param>
        public void RefreshOCCStates(FixType fix = FixType.All)
        {
            // Shared by all three groups; GetTileState overwrites both values before each group
            // reads them.
            string state = string.Empty;
            int issues = 0;

            //Set occ TitleBar state
            if ((fix & FixType.Performance) == FixType.Performance)
            {
                GetTileState(PerformanceChecks, ref state, ref issues);
                PerformanceState = state;
                // Imports are filled only after the constructor returns, and the report thread
                // started there can reach this method first. The service is therefore resolved
                // directly when the import is still missing.
                if (_localizationService == null) _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                PerformanceStateTooltip = string.Format((string)_localizationService.GetLocalizedResource("OneClickCarePL", "02.00_Tooltip_2a"), issues);
                PerformanceIssues = issues;

                Trace.WriteLine("RefreshOCCStates: " + fix.ToString());

                if (PerformanceChecks != null)
                {
                    // Clear and each Add run on the UI dispatcher through a synchronous Invoke,
                    // because these collections back the WPF views and this method can run on the
                    // report thread.
                    Action clear = () =>
                    {
                        if (PerformanceChecksWithCommand != null && PerformanceChecksWithCommand.Count > 0)
                        {
                            PerformanceChecksWithCommand.Clear();
                        }
                    };
                    AppCore.UIDispatcher.Invoke(clear, DispatcherPriority.Normal, null);

                    foreach (OCCItem occitem in PerformanceChecks)
                    {
                        // Items without a task name get no row. Rows are rebuilt from scratch, so
                        // the view's sort by SortIndex sets the order.
                        if (!string.IsNullOrEmpty(occitem.TaskName))
                        {
                            Action add = () =>
                            {
                                PerformanceChecksWithCommand.Add(CreateNewOCCItemWithCommand(occitem));
                            };
                            AppCore.UIDispatcher.Invoke(add, DispatcherPriority.Normal, null);
                        }
                    }
                }
            }
            if ((fix & FixType.Security) == FixType.Security)
            {
                GetTileState(SecurityChecks, ref state, ref issues);
                SecurityState = state;
                SecurityStateTooltip = string.Format((string)_localizationService.GetLocalizedResource("OneClickCarePL", "02.00_Tooltip_3a"), issues);
                SecurityIssues = issues;

                // Same rebuild as the performance group: clear on the UI thread, then add a row
                // for each named item.
                if (SecurityChecks != null)
                {
                    Action clear = () =>
                    {
                        if (SecurityChecksWithCommand != null && SecurityChecksWithCommand.Count > 0)
                        {
                            SecurityChecksWithCommand.Clear();
                        }
                    };
                    AppCore.UIDispatcher.Invoke(clear, DispatcherPriority.Normal, null);
                    foreach (OCCItem item in SecurityChecks)
                    {
                        if (!string.IsNullOrEmpty(item.TaskName))
                        {
                            Action add = () =>
                            {
                                SecurityChecksWithCommand.Add(CreateNewOCCItemWithCommand(item));
                            };
                            AppCore.UIDispatcher.Invoke(add, DispatcherPriority.Normal, null);
                        }
                    }
                }
            }
            if ((fix & FixType.SystemSettings) == FixType.SystemSettings)
            {
                GetTileState(SystemSettingsChecks, ref state, ref issues);
                SystemSettingsState = state;
                SystemSettingsStateTooltip = string.Format((string)_localizationService.GetLocalizedResource("OneClickCarePL", "02.00_Tooltip_4a"), issues);
                SystemSettingsIssues = issues;

                if (SystemSettingsChecks != null)
                {
                    // System settings rows are not rebuilt. Each existing row with a matching
                    // TaskId gets the fresh item, and items with no row yet are not added here.
                    foreach (OCCItem item in SystemSettingsChecks)
                    {
                        // Where followed by ToList never yields null, so only the Count test
                        // decides. Only the first matching row is updated.
                        List<OCCItemWithCommand> settingItemList = SystemSettingsChecksWithCommand.Where(h => h.OccItem.TaskId == item.TaskId).ToList();

                        if (settingItemList != null && settingItemList.Count > 0)
                        {
                            settingItemList[0].OccItem = item;
                        }
                    }
                }
            }

            // The change is raised only when every bit of All is present, which is the case for
            // the default argument.
            if ((fix & FixType.All) == FixType.All)
                OnPropertyChanged("LastCheckDateTime");
        }

        [ImportingConstructor]
        public OCCViewModel(IOneClickCare occ)
        {
            _oneClickCare = occ;

            // Resolved directly here, because the [Import] is filled after the constructor and the
            // catch block below needs a logger.
            _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

            PerformanceChecks = new ObservableCollection<OCCItem>();
            PerformanceChecksWithCommand = new ObservableCollection<OCCItemWithCommand>();
            // Sorting by the SortIndex of the wrapped item through a property path.
            // SortDescription is a struct, so each view gets its own copy.
            var sortDescription = new SortDescription("OccItem.SortIndex", ListSortDirection.Ascending);
            // GetDefaultView returns the view WPF also uses when a control binds directly to the
            // same collection, so the sort applies there too.
            PerformanceChecksView = CollectionViewSource.GetDefaultView(PerformanceChecksWithCommand);
            PerformanceChecksView.SortDescriptions.Add(sortDescription);

            SystemSettingsChecks = new ObservableCollection<OCCItem>();
            SystemSettingsChecksWithCommand = new ObservableCollection<OCCItemWithCommand>();
            SystemSettingsChecksView = CollectionViewSource.GetDefaultView(SystemSettingsChecksWithCommand);
            SystemSettingsChecksView.SortDescriptions.Add(sortDescription);

            SecurityChecks = new ObservableCollection<OCCItem>();
            SecurityChecksWithCommand = new ObservableCollection<OCCItemWithCommand>();
            SecurityChecksView = CollectionViewSource.GetDefaultView(SecurityChecksWithCommand);
            SecurityChecksView.SortDescriptions.Add(sortDescription);

            // Assigned before GetOCCReport starts the thread, so the callback is not null when the
            // report arrives.
            _occReportReceived = OCCReportHasBeenReceived;
            GetOCCReport();
            UpdateUICollection();

            //Create delegate commands.
            RunOCCCommand = new DelegateCommand<FixType>(ExecuteOCC, CanExecuteOCC, LockType.UserAccessControl);
            // Both commands take a FixType parameter from the view and run under the
            // UserAccessControl lock type.
            FixAllCommand = new DelegateCommand<FixType>(ExecuteFixAll, CanExecuteFixAll, LockType.UserAccessControl);

            //Create IIoloCommon
            try
            {
                // If resolution fails, _iic stays null, and the license pages in
                // ExecuteFixThisIssue are skipped wherever _iic is tested.
                _iic = AppCore.ApplicationService.GetInstanceOf<IIoloCommon>();
            }
            catch (Exception ex)
            {
                _iic = null;
                _logger.Log("Unable to create IIoloCommon. " + ex.Message, Category.Exception, Priority.Low);
            }

            // DispatchThread.UIThread delivers license changes on the UI thread, where
            // IoloActivated refreshes all groups.
            CrossModuleCommunication<IoloLicenseStatusChange>.Subscribe(IoloActivated, DispatchThread.UIThread);
        }

        private void IoloActivated(IoloLicenseStatusChange change)
        {
           // The default argument refreshes all three groups and the last-check text.
           RefreshOCCStates();
        }                

        /// <summary>
        /// Updates occ checks after completion.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="operation">Type of the OCC operation.</param>
        /// <param name="fix">The fix.</param>
        public void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All)
        {
            // The groups in fix are refreshed before the flag is cleared, so a new command cannot
            // start while the tiles still show the old results. The result and operation arguments
            // are not read.
            RefreshOCCStates(fix);
            _operationInProgress = false;
        }

        public void ExecuteFixAll(FixType fixType)
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string strMessage = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(strMessage, TaskDialogStandardButtons.Ok);
                return;
            }

            // Checked after the UAC test, as in ExecuteOCC.
            if (_operationInProgress) return;

            // Removing before adding keeps exactly one subscription, however many fix-all runs are
            // started.
            _oneClickCare.FixAllCheckRetry -= _oneClickCare_FixAllCheckRetry;
            _oneClickCare.FixAllCheckRetry += _oneClickCare_FixAllCheckRetry;

            _operationInProgress = true;

            // Metrics for FixAll
            // ex: Performance - FixAll
            string action = fixType.ToString();
            // Performance, SystemSettings, Security

            MetricsController.LogItem(action, "FixAll", "Click");

            // Retry prompts raised during this run come back through
            // _oneClickCare_FixAllCheckRetry.
            _oneClickCare.BeginFixAll(fixType);
        }

        public bool CanExecuteFixAll(FixType fixType)
        {
            // Same rule as CanExecuteOCC: any bit of All enables the command.
            bool blnCanExecute = ((fixType & FixType.All) != FixType.None);

            return blnCanExecute;
        }

        #region perform actions on More information, Fix this single issue

        /// <summary>
        /// Executes more info for selected occitem.
        /// </summary>
        /// <param name="selectedItem">The selected item.</param>
        public void ExecuteMoreInfo(object selectedItem)
        {
            // Only wrapped rows are handled. Any other argument, null included, is logged and
            // ignored.
            OCCItemWithCommand o = selectedItem as OCCItemWithCommand;
            if (o != null)
            {
                // An exact, case-sensitive match, unlike the lower-cased test in GetTileState.
                if (o.OccItem.HelpTopic == "BatteryCareFunction")
                {
                    // Metrics for battery care function
                    MetricsController.LogItem("Performance", "Battery care function", "More information", "Click");

                    // The import may still be unset when this runs, so the service is resolved on
                    // demand.
                    if (_highCommonFunc == null) _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                    if (!_highCommonFunc.IsBatteryExist())
                    {
                        string message = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Status_10c5");
                        MessageBox.Show(message, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // Publishing the cross-module message lets another module open its battery
                    // check view. This method returns without showing help.
                    AdvancedToolsXME advanced = new AdvancedToolsXME();
                    advanced.EventTarget = "BatteryCheck";
                    CrossModuleCommunication<AdvancedToolsXME>.Publish(advanced);
                    return;
                }
                else
                {
                    // The help index comes from both the current view type and the item's help
                    // topic.
                    int idx = HelpTopic.GetHelpIndex(this.ModelViewType, o.OccItem.HelpTopic);
                    _iLaunchHelp.ShowHelp(idx);
                }
            }
            else
            {
                _logger.Log("OCCViewModel.ExecuteMoreInfo: Error Selected item (OCCItem) is null", Category.Debug, Priority.High);
            }
        }
        private TaskDialogResult ShowTaskDialog(string message)
        {
            // Cancel is the result if the dialog never sets one.
            TaskDialogResult result = TaskDialogResult.Cancel;

            Action action = () =>
            {
                var taskDialog = new TaskDialog()
                {
                    OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
                    Cancelable = true,
                    StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
                    InstructionText = string.Empty,
                    Caption = "PELVOVAN Care",
                    Icon = TaskDialogStandardIcon.Information,
                    Text = message,
                    StartupLocation = TaskDialogStartupLocation.CenterScreen
                };
                result = taskDialog.Show();
            };

            // Dispatcher.Invoke runs the dialog on the UI thread and waits for it to close, so
            // result holds the pressed button when it returns. Unlike ShowStandardTaskDialog, this
            // can be called from any thread.
            AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
            return result;
        }

        public void ExecuteFixThisIssue(object selectedItem)
        {
            // The UAC notice comes before the in-progress test, as in the other command handlers.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string strMessage = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(strMessage, TaskDialogStandardButtons.Ok);
                return;
            }

            if (_operationInProgress) return;
            // Wrapped rows take the license and upsell path for premium tools. A plain OCCItem
            // takes the battery or generic fix path in the else branch.
            OCCItemWithCommand o = selectedItem as OCCItemWithCommand;
            if (o != null)
            {
                // Called with false here and with true after the upsell step, when the status is
                // read again.
                var status = o.GetIoloLicenseStatus(false);
                var confirmMessage = _localizationService.GetLocalizedResource<string>("", "08.32_Message_1");
                // With NotFound or Expired status, Expired first asks for confirmation, and No
                // marks the item clicked and stops. Both statuses then stop, marking the item
                // clicked, when no connection is allowed. Otherwise the status is read again
                // before dispatching on LinkParam.
                if (status == IoloLicenseStatus.NotFound || status == IoloLicenseStatus.Expired)
                {
                    if (status == IoloLicenseStatus.Expired)
                    {
                        TaskDialogResult result = ShowTaskDialog((string)confirmMessage);
                        if (result == TaskDialogResult.Yes)
                        {
                            //Upsell page has failed to load or does not exist - not connected to internet
                            if (!_launchBrowser.IsConnectionAllowed(true, true))
                            {
                                _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                                return;
                            }
                        }
                        else
                        {
                            _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                            return;
                        }
                    }
                    else
                    {
                        //Upsell page has failed to load or does not exist - not connected to internet
                        if (!_launchBrowser.IsConnectionAllowed(true, true))
                        {
                            _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                            return;
                        }
                    }

                    //Upsell page has launched - refetch license status 
                    status = o.GetIoloLicenseStatus(true);

                }
                else if (status == IoloLicenseStatus.GracePeriod)
                {
                    var taskDialogResult = ShowTaskDialog((string)confirmMessage);

                    if (taskDialogResult == TaskDialogResult.Yes)
                    {
                        if (!_launchBrowser.IsConnectionAllowed(true, true))
                        {
                            _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                            return;
                        }
                    }
                    else
                    {
                        _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                        return;
                    }
                }

                // Only the three premium link parameters act here. For any other value nothing
                // happens and the item is not marked clicked.
                switch (o.OccItem.LinkParam)
                {
                    case CommandLaunchAppParam.Batt_Mem:
                        // NotFound and Expired show the license page when _iic exists and do not
                        // open the tool.
                        if (status == IoloLicenseStatus.NotFound)
                        {
                            if (_iic != null)
                            {
                                _iic.DisplayUpsellOrLicenseMaintenancePage(status, IoloLicenseSource.MiteVelMemory);
                                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
                            }
                        }
                        else if (status == IoloLicenseStatus.Expired)
                        {
                            if (_iic != null)
                            {
                                _iic.DisplayUpsellOrLicenseMaintenancePage(status, IoloLicenseSource.MiteVelMemory);
                                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
                            }
                        }
                        else
                        {
                            // Any other status, such as a grace period or a valid license, opens
                            // the tool. A grace period first shows the license page when a
                            // connection is allowed.
                            HandleGracePeriodUpsell(status, _iic, IoloLicenseSource.MiteVelMemory);
                            if (_memoryOptimizerView == null)
                            {
                                try
                                {
                                    // When the import left this null, the plugin is resolved by
                                    // name, and any failure is swallowed, so the click simply does
                                    // nothing.
                                    _memoryOptimizerView = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("MemoryOptimizerView");
                                    if (_memoryOptimizerView != null)
                                    {
                                        _memoryOptimizerView.Value.NavigateToView();
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _memoryOptimizerView.Value.NavigateToView();
                            }
                        }
                        // Each path through this case marks the item clicked, keyed by its
                        // SortIndex as text.
                        _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                        break;
                    case CommandLaunchAppParam.Batt_Net:
                        if (status == IoloLicenseStatus.NotFound)
                        {
                            if (_iic != null)
                            {
                                _iic.DisplayUpsellOrLicenseMaintenancePage(status, IoloLicenseSource.MiteVelNetwork);
                                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
                            }
                        }
                        else if (status == IoloLicenseStatus.Expired)
                        {
                            if (_iic != null)
                            {
                                _iic.DisplayUpsellOrLicenseMaintenancePage(status, IoloLicenseSource.MiteVelNetwork);
                                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
                            }
                        }
                        else
                        {
                            // Same flow as the memory case, for the network tool and its license
                            // source.
                            HandleGracePeriodUpsell(status, _iic, IoloLicenseSource.MiteVelNetwork);
                            if (_netOptimizerView == null)
                            {
                                try
                                {
                                    _netOptimizerView = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("NetworkOptimizerView");
                                    if (_netOptimizerView != null)
                                    {
                                        _netOptimizerView.Value.NavigateToView();
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _netOptimizerView.Value.NavigateToView();
                            }
                        }
                        _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                        break;
                    case CommandLaunchAppParam.Batt_Prog:
                        if (status == IoloLicenseStatus.NotFound)
                        {
                            if (_iic != null)
                            {
                                _iic.DisplayUpsellOrLicenseMaintenancePage(status, IoloLicenseSource.MiteVelProgram);
                                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
                            }
                        }
                        else if (status == IoloLicenseStatus.Expired)
                        {
                            if (_iic != null)
                            {
                                _iic.DisplayUpsellOrLicenseMaintenancePage(status, IoloLicenseSource.MiteVelProgram);
                                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
                            }
                        }
                        else
                        {
                            // Same flow as the memory case, for the program tool and its license
                            // source.
                            HandleGracePeriodUpsell(status, _iic, IoloLicenseSource.MiteVelProgram);
                            if (_progOptimizerView == null)
                            {
                                try
                                {
                                    _progOptimizerView = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("ProgramOptimizerView");
                                    if (_progOptimizerView != null)
                                    {
                                        _progOptimizerView.Value.NavigateToView();
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _progOptimizerView.Value.NavigateToView();
                            }
                        }
                        _oneClickCare.MarkItemAsClicked(o.OccItem.SortIndex.ToString());
                        break;
                }
            }
            else
            {
                // Plain items come in three kinds: the battery care function, battery health, and
                // any other item, which gets a generic fix.
                OCCItem item = selectedItem as OCCItem;
                if (item != null)
                {
                    if (item.HelpTopic == "BatteryCareFunction")
                    {
                        // Metrics for battery care function
                        MetricsController.LogItem("Performance", "Battery care function", "Change setting", "Click");

                        string name = string.Empty, fullPath = string.Empty;
                        // Looks up the name and full path used below to launch the program; an
                        // empty value for either shows an error message instead.
                        VCCommonFunc.Instance.GetVCCInfor(out name, out fullPath);
                        if (_highCommonFunc == null) _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        // The battery test comes after the lookup, and a missing battery stops
                        // here with a message.
                        if (!_highCommonFunc.IsBatteryExist())
                        {
                            string message = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Status_10c5");
                            MessageBox.Show(message, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        if (!String.IsNullOrEmpty(fullPath) && !String.IsNullOrEmpty(name))
                        {
                            VCCommonFunc.Instance.LaunchProgram(fullPath, name, "", false);
                        }
                        else
                        {
                            //MessageBox launch vcc error
                            string message = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Message_12");
                            MessageBox.Show(message, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        // This path returns without setting the in-progress flag.
                        return;

                    }
                    else if (item.HelpTopic == "BatteryHealth")
                    {
                        //Need to launch different url based on different battery status.
                        #region open Battery Health web site. Redirect and parameter from Contact.xml
                        if (_launchBrowser.IsConnectionAllowed(true, true))
                        {
                            if (_logger == null) _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

                            string url = this.GetBattUrl(item.Result);
                            _logger.Log(string.Concat("Performance Batt:", url), Category.Debug, Priority.Medium);

                            ReplaceURLInLocalPage(url);

                            System.Diagnostics.Process.Start(VCPathManager.LocalPageTemp);
                        }
                        #endregion
                    }
                    else
                    {
                        OneClickCarePL.View.FixItemParameters parameter = new OneClickCarePL.View.FixItemParameters();
                        parameter.Link = item.Link;
                        parameter.LinkParam = item.LinkParam;

                        // The flag is set before the fix starts on its own foreground thread, and
                        // UpdateCompletedOperation clears it.
                        _operationInProgress = true;
                        Thread t = new Thread(() =>
                        {
                            _oneClickCare.BeginFixCheck(item.HelpTopic, item.TaskId, parameter.Link, parameter.LinkParam);
                        });
                        t.Start();

                    }
                }
            }
        }

        private void ReplaceURLInLocalPage(string URLPath)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                // The template is read whole, so every placeholder occurrence can be replaced in
                // one pass.
                using (StreamReader reader = new StreamReader(VCPathManager.LocalPage))
                {
                    builder.Append(reader.ReadToEnd());
                    reader.Close();
                }

                // The part before '?' fills $URLVlu$. A URL with no '?' has no second part; the
                // exception that raises is caught below and no page is written.
                string[] splits = URLPath.Split('?');

                builder.Replace("$URLVlu$", splits[0]);

                string[] nameValues = splits[1].Split('&');
                // Each value starts as the literal text "null", so a missing or empty parameter
                // leaves "null" in its placeholder.
                string redirect = "null";
                string region = "null";
                string osLang = "null";
                string modelNameVlu = "null";
                string categoryVlu = "null";
                string productCode = "null";
                string serial = "null";
                for (int i = 0; i < nameValues.Length; i++)
                {
                    // Split('=') cuts at every '='. Example: "Redirect=1&Region=&Serial=X" gives
                    // redirect "1", region "null" and serial "X". An empty value keeps the default
                    // under both forms used below, continue and the Serial test.
                    string[] nameValue = nameValues[i].Split('=');
                    switch (nameValue[0])
                    {
                        case "Redirect":
                            if (string.IsNullOrEmpty(nameValue[1]))
                            {
                                continue;
                            }
                            redirect = nameValue[1];
                            break;
                        case "Region":
                            if (string.IsNullOrEmpty(nameValue[1]))
                            {
                                continue;
                            }
                            region = nameValue[1];
                            break;
                        case "OSLanguage":
                            if (string.IsNullOrEmpty(nameValue[1]))
                            {
                                continue;
                            }
                            osLang = nameValue[1];
                            break;
                        case "ModelName":
                            if (string.IsNullOrEmpty(nameValue[1]))
                            {
                                continue;
                            }
                            modelNameVlu = nameValue[1];
                            break;
                        case "Category":
                            if (string.IsNullOrEmpty(nameValue[1]))
                            {
                                continue;
                            }
                            categoryVlu = nameValue[1];
                            break;
                        case "ProductCode":
                            if (string.IsNullOrEmpty(nameValue[1]))
                            {
                                continue;
                            }
                            productCode = nameValue[1];
                            break;
                        case "Serial":
                            if (!string.IsNullOrEmpty(nameValue[1]))
                            {
                                serial = nameValue[1];
                            }
                            break;
                    }
                }

                // Replacement happens only after every pair has been read, so the order of pairs
                // in the URL does not matter.
                builder.Replace("$redirectVlu$", redirect);
                builder.Replace("$regionVlu$", region);
                builder.Replace("$languageVlu$", osLang);
                builder.Replace("$modelNameVlu$", modelNameVlu);
                builder.Replace("$categoryVlu$", categoryVlu);
                builder.Replace("$productCodeVlu$", productCode);
                builder.Replace("$serialVlu$", serial);
                string file = VCPathManager.LocalPageTemp;
                // The old temp page is deleted before writing. If the write fails, the catch below
                // leaves no page behind.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                using (StreamWriter sw = new StreamWriter(file))
                {
                    // WriteLine writes the whole page with one trailing line break.
                    sw.WriteLine(builder);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private string GetContactPath(string path, bool useFallback = true)
        {
            string returnPath = string.Empty;
            string regionDefLangPath = string.Empty;

            // Keeps the path from the last "langregion", matched ignoring case, onward. Example:
            // "C:\x\LangRegion\ABC" gives "LangRegion\ABC", so the file is "<ProgramData
            // path>Contact\LangRegion\ABC\Contacts.xml". Without that marker the suffix is empty.
            int xx1 = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (xx1 != -1)
            {
                regionDefLangPath = path.Substring(xx1);
            }
            //获取语言地区的名称
            StringBuilder contactPath = new StringBuilder(VCPathManager.VCProgramDataPath);
            contactPath.Append("Contact\\");
            contactPath.Append(regionDefLangPath);
            contactPath.Append("\\Contacts.xml");

            returnPath = contactPath.ToString();
            // The file counts only when it passes validation against the contacts XSD.
            XsdValidation validation = new XsdValidation(returnPath, VCPathManager.ContactsXSDFilePath);

            // Fallback calls pass false, so each tries only its own path and returns empty on
            // failure. The recursion is therefore one level deep, and each candidate is validated
            // again here.
            if (!validation.Result && useFallback)
            {
                //用户语言地区不存在，使用系统语言地区
                returnPath = GetContactPath(VCCommonFunc.Instance.CurRegionDefLangPath, false);
                //验证contact.xml文件是否合法
                validation = new XsdValidation(returnPath, VCPathManager.ContactsXSDFilePath);

                if (!validation.Result)
                {
                    //系统语言地区不存在，使用默认语言地区
                    returnPath = GetContactPath(VCCommonFunc.Instance.DefaultLangPath, false);

                    //验证contact.xml文件是否合法
                    validation = new XsdValidation(returnPath, VCPathManager.ContactsXSDFilePath);
                }
            }

            //各语言地区文件都不合法
            if (!validation.Result)
            {
                // Callers treat an empty result as having no contact file.
                returnPath = string.Empty;
            }

            return returnPath;
        }

        private bool IsPostProductCode()
        {
            // Returns true only when the contact file loads, BatterySection is found and its
            // ProductCode attribute is "TRUE" in any letter case. Any exception gives false.
            bool isPost = false;
            try
            {
                XMLWrapper xmlDoc = new XMLWrapper();
                VCCommonFunc vcCommonFunc = VCCommonFunc.Instance;
                string contactPath = GetContactPath(vcCommonFunc.LanguagePath);
                if (!string.IsNullOrEmpty(contactPath))
                {
                    bool ret = xmlDoc.LoadXmlFile(contactPath);
                    if (ret)
                    {
                        bool sectionRet = xmlDoc.FindChild2("BatterySection");
                        string value = string.Empty;
                        if (sectionRet)
                        {
                            value = xmlDoc.GetAttrValue("ProductCode");

                            if (!string.IsNullOrEmpty(value) && value.ToUpperInvariant().Equals("TRUE"))
                            {
                                isPost = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return isPost;
        }

        private bool IsPostSerialNum()
        {
            // Same rule as IsPostProductCode, but for the Serial attribute of BatterySection.
            bool isPost = false;
            try
            {
                XMLWrapper xmlDoc = new XMLWrapper();
                VCCommonFunc vcCommonFunc = VCCommonFunc.Instance;
                string contactPath = GetContactPath(vcCommonFunc.LanguagePath);
                if (!string.IsNullOrEmpty(contactPath))
                {
                    bool ret = xmlDoc.LoadXmlFile(contactPath);
                    if (ret)
                    {
                        bool sectionRet = xmlDoc.FindChild2("BatterySection");
                        string value = string.Empty;
                        if (sectionRet)
                        {
                            value = xmlDoc.GetAttrValue("Serial");

                            if (!string.IsNullOrEmpty(value) && value.ToUpperInvariant().Equals("TRUE"))
                            {
                                isPost = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return isPost;
        }

        private string GetBattParameter(CheckResult battStatus)
        {
            // Builds the query string that GetBattUrl appends after '?'. ReplaceURLInLocalPage
            // later splits it on '&' and '='.
            string redirect = GetRedirectFormContact();

            string parameter = string.Empty;
            string productCode = string.Empty;
            string modelName = string.Empty;
            string region = string.Empty;
            string osLanguage = string.Empty;
            string serialNum = string.Empty;
            string categoryValue = string.Empty;

            #region Construct URL to battery care web site
            //根据电池的状态获取附带的Category参数
            SystemInformationWrapper sysWrapper = SystemInformationWrapper.Instance;
            // The model name, region and serial number come from system information helpers; the
            // language comes from the current UI culture.
            sysWrapper.GetModelName(ref modelName);

            LocalizationSupport localizationSupport = new LocalizationSupport();
            region = localizationSupport.GetCurrentRegion();

            string lang = System.Globalization.CultureInfo.CurrentUICulture.ToString();
            // Only the language part before the first dash is kept. For example, "en-US" becomes
            // "en"; a culture name with no dash is used whole.
            int dashIndex = lang.IndexOf("-");
            osLanguage = dashIndex >= 0 ? lang.Substring(0, dashIndex) : lang;

            SystemInformationWrapper.GetSerialNumber(ref serialNum);

            // Ok maps to Batt1 and Recommended to Batt2. Any other result leaves Category empty.
            if (battStatus == CheckResult.Ok)
            {
                //battery is ok
                categoryValue = "Batt1";
            }
            else if (battStatus == CheckResult.Recommended)
            {
                //battery is not ok
                categoryValue = "Batt2";
            }

            //拼接需要传给battery care web site的参数(非国际化的部分)
            parameter = string.Concat("Redirect=", redirect, "&Region=", region, "&OSLanguage=", osLanguage
                            , "&ModelName=", modelName, "&Category=", categoryValue);

            // The product code is the first eight characters of the serial number. With an empty
            // serial it is sent as an empty value.
            if (IsPostProductCode())
            {
                if (!string.IsNullOrEmpty(serialNum))
                {
                    productCode = serialNum.Substring(0, 8);
                }
                parameter = string.Concat(parameter, "&ProductCode=", productCode);
            }
            // Each optional pair is appended only when the contact file turns it on.
            if (IsPostSerialNum())
            {
                parameter = string.Concat(parameter, "&Serial=", serialNum);
            }
            #endregion

            return parameter;
        }

        private string GetRedirectFormContact()
        {
            string redirect = string.Empty;
            XMLWrapper xmlDoc = new XMLWrapper();
            VCCommonFunc vcCommonFunc = VCCommonFunc.Instance;
            // An empty contact path or a file that fails to load returns an empty redirect. A
            // loaded file with no Redirect text returns "1".
            string contactPath = GetContactPath(vcCommonFunc.LanguagePath);

            if (!string.IsNullOrEmpty(contactPath))
            {
                bool ret = xmlDoc.LoadXmlFile(contactPath);

                if (ret)
                {
                    bool secRet = false;
                    // The result of finding BatterySection is not tested; only finding Redirect
                    // decides whether its content is used.
                    xmlDoc.FindChild2("BatterySection");
                    secRet = xmlDoc.FindChild2("Redirect");
                    if (secRet)
                    {
                        redirect = xmlDoc.Content;
                    }
                    if (string.IsNullOrEmpty(redirect))
                    {
                        redirect = "1";
                    }
                }
            }

            return redirect;
        }

        private string GetSubCategoryFormContact(string categoryName)
        {
            // Looks for the first child of BatterySection whose Value attribute equals
            // categoryName. For each of that child's children it appends "&tag=content". Example:
            // tags A and B with contents x and y give "&A=x&B=y".
            string retValue = string.Empty;
            string param = string.Empty;
            try
            {
                XMLWrapper xmlDoc = new XMLWrapper();
                VCCommonFunc vcCommonFunc = VCCommonFunc.Instance;
                string contactPath = GetContactPath(vcCommonFunc.LanguagePath);

                if (!string.IsNullOrEmpty(contactPath))
                {
                    bool ret = xmlDoc.LoadXmlFile(contactPath);

                    if (ret)
                    {
                        bool secRet = xmlDoc.FindChild2("BatterySection");

                        if (secRet && xmlDoc.NumChildren > 0)
                        {
                            xmlDoc = xmlDoc.FirstChild();
                            do
                            {
                                retValue = xmlDoc.GetAttrValue("Value");
                                if (retValue.Equals(categoryName))
                                {
                                    int len = xmlDoc.NumChildren;

                                    for (int j = 0; j < len; j++)
                                    {
                                        param = param + "&" + xmlDoc.GetChild(j).Tag + "=" + xmlDoc.GetChildContentByIndex(j);
                                    }
                                    break;
                                }
                                // The walk ends at the first match or when no sibling is left. An
                                // exception ends it early and returns what was built so far.
                                xmlDoc = xmlDoc.NextSibling();
                            } while (xmlDoc != null);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return param;
        }

        private string GetBattUrl(CheckResult battStatus)
        {
            string url = string.Empty;
            // The base URL comes from the service. When it is empty, no query is added and the
            // empty string is returned.
            url = _oneClickCare.GetBattUrlFromContact();

            if (!string.IsNullOrEmpty(url))
            {
                url = url + "?" + this.GetBattParameter(battStatus);
            }
            return url;
        }

        private void HandleGracePeriodUpsell(IoloLicenseStatus status, IIoloCommon iic, IoloLicenseSource source)
        {
            // Acts only for a grace period with an allowed connection. Other statuses fall
            // through, so the caller opens the tool without a license page.
            if (status == IoloLicenseStatus.GracePeriod && _launchBrowser.IsConnectionAllowed(true, true))
            {
                iic.DisplayUpsellOrLicenseMaintenancePage(status, source);
                MetricsController.LogItem("Performance", "PremiumTools", "IOLOUpsell", "Click");
            }
        }
        #endregion
    }
}
