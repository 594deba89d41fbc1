/*
 * Lists the machine's software and drives install, uninstall and restore for the
 * software-management screen, with confirmation, result and failure dialogs. Loading runs on a
 * background thread: GetSoftwareLists starts DoGetSoftwareList, which fills _softCollection from
 * the manager and publishes a "RefreshSoftwareList" message. DoSoftwareListWork receives that
 * message on the UI thread, copies the sorted items into the displayed and original lists,
 * re-enables item controls and rebuilds the filter options. Filters and searches rebuild the
 * displayed list from the original list. Each install, uninstall or restore disables item controls
 * and hands the manager a completion callback, which reports the outcome, offers a retry that
 * skips confirmation, and re-enables the controls.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using System.Security.Principal;
using System.Collections.ObjectModel;
using MiteVelToolkit;
using MiteVelToolkit.App;
using ManageMySoftwareAPI;
using MiteVelToolkit.BaseClasses;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVelToolkit.Localization;
using System.Windows.Interop;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.AuditMode;
using MiteVel.Utilities;
using MiteVel.Common;

namespace ManageMySoftwarePL.ViewModel
{
    /// <summary>
    /// MEF exports this class and builds it through the importing constructor. The field imports
    /// (_localizationSupport, _nav, _userAccessControl, Plugins) are filled by the container after
    /// construction, so they are not yet set while the constructor runs.
    /// </summary>
    [Export]
    public class InstallViewModel : BaseViewModel, IEvents
    {
        #region Fields

        /// <summary>
        /// Full sorted list from the last load, holding the same item instances as the displayed
        /// list. Every filter, search and installed/not-installed view reads from here, so it must
        /// stay complete while the displayed list is narrowed.
        /// </summary>
        private ObservableCollection<SoftwareItem> _SoftwareContainerOriginalList;
        private readonly ILocalizationService _localizationService;
        private readonly ISoftwareManager _softwareManager;

        /// <summary>
        /// MEF fills this with every exported plugin and its metadata; each Lazy creates its plugin
        /// only when Value is first read.
        /// </summary>
        [ImportMany]
        public IEnumerable<Lazy<IPlugin, IPluginMetadata>> Plugins;

        /// <summary>
        /// List exposed through Software for binding. It is cleared and refilled in place rather
        /// than replaced, so bound views keep the same collection and receive change notifications.
        /// </summary>
        private ObservableCollection<SoftwareItem> _SoftwareContainerList;
        /// <summary>
        /// The failure dialog currently shown. The Try Again and contact handlers close it through
        /// this field, and each new failure replaces it.
        /// </summary>
        private TaskDialog _dialog;
        /// <summary>
        /// Item of the current restore. It is kept in a field so the completion callback and
        /// RestoreTryAgainClick can reach it, and it is passed by ref so the manager may replace
        /// it.
        /// </summary>
        private SoftwareItem _restoreSoftwareItem;
        /// <summary>
        /// Item of the current install, kept in a field for the completion callback and
        /// InstallTryAgainClick and passed to the manager by ref.
        /// </summary>
        private SoftwareItem _installSoftwareItem;
        /// <summary>
        /// Item of the current uninstall, kept in a field for the completion callback and
        /// UninstallTryAgainClick and passed to the manager by ref.
        /// </summary>
        private SoftwareItem _unistallSoftwareItem;
        /// <summary>
        /// True while a background load runs. GetSoftwareLists returns early when it is set, so
        /// repeated reload requests during a load start no second thread.
        /// </summary>
        private bool _bStarted;
        /// <summary>
        /// Filter option strings shown to the user. AddFilter rebuilds them, and FilterSoftwareList
        /// compares the chosen string against the same localized texts.
        /// </summary>
        private ObservableCollection<string> _SearchItems = new ObservableCollection<string>();
        /// <summary>
        /// Raw list the manager fills by ref in DoGetSoftwareList. DoSoftwareListWork sorts it into
        /// the two visible lists.
        /// </summary>
        private ObservableCollection<SoftwareItem> _softCollection = new ObservableCollection<SoftwareItem>();
        /// <summary>
        /// Starts true, so the progress bar shows until something sets it false.
        /// </summary>
        private bool _showProgressBar = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the services first, because every handler and GetSoftwareLists depend on them. It
        /// then attaches to the manager's events and subscribes to the refresh message before
        /// starting the first load. The message published at the end of that load is the only thing
        /// that fills the visible lists.
        /// </summary>
        [ImportingConstructor]
        public InstallViewModel(ISoftwareManager manager, ILocalizationService localizationService, Lazy<MiteVelToolkit.UserAccessControl.UserAccessControl> lazyUserAccessControl)
        {
            _localizationService = localizationService;
            _softwareManager = manager;
            _userAccessControl = lazyUserAccessControl;
            // Reload and new-software events both restart the load on the UI dispatcher, and the
            // update-button event patches a single row.
            _softwareManager.OnReGetSoftwareList += SoftwareManager_OnReGetSoftwareList;
            _softwareManager.OnNewSoftware += SoftwareManager_OnNewSoftware;
            _softwareManager.OnRefreshUpdateButtton += RefreshUpdateButton_EventHandler;

            // These three handlers show dialogs for restart/shutdown, the power-cord prompt and
            // low disk space when the manager raises them.
            _softwareManager.OnNotifyShutdownRestartedNeededEvent += InstallViewModel_OnNotifyShutdownRestartEvent;
            _softwareManager.OnNotifyPlugInPowerCordEvent += InstallViewModel_OnNotifyPlugInPowerCordEvent;
            _softwareManager.OnNotifyHDDSpaceNotEnoughEvent += InstallViewModel_OnNotifyHDDSpaceNotEnoughEvent;

            // Subscribe message sent from manage software UI when e.g. being activated 
            // Ensure SW list complete with status Installed etc 
            CrossModuleCommunication<ManageSoftwareXME>.Subscribe(DoSoftwareListWork, DispatchThread.UI);
            // Runs after the subscription above so the publish at the end of the load is received.
            // It returns at once and leaves the work to a background thread.
            GetSoftwareLists();
        }
        #endregion Constructor


        /// <summary>
        /// Handle the "event" published from the Manage Software UI "Refresh Software List" button
        /// </summary>
        /// <param name="o"></param>
        private void DoSoftwareListWork(object o)
        {
            // Any message that is not this type, or that has another target, is ignored.
            var e = o as ManageSoftwareXME;
            // Also needs both lists to exist. GetSoftwareLists creates them, so a message arriving
            // before any load has started does nothing.
            if (e != null && (e.EventTarget.Equals("RefreshSoftwareList") 
                && _SoftwareContainerOriginalList != null && _SoftwareContainerList != null))
            {
                // Both lists are cleared and refilled with the same instances, sorted by Group and
                // then by Name. For example, items (Group 1, "Zip"), (Group 0, "Media"), (Group 0,
                // "Audio") come out as Audio, Media, Zip.
                _SoftwareContainerList.Clear();
                _SoftwareContainerOriginalList.Clear();
                List<SoftwareItem> sortedSWlist = _softCollection.OrderBy(sw => sw.Group).ThenBy(sw => sw.Name).ToList();
                foreach (SoftwareItem sw in sortedSWlist)
                {
                    _SoftwareContainerList.Add(sw);
                    _SoftwareContainerOriginalList.Add(sw);
                }

                // Passing true still leaves controls disabled when a UAC shield is needed or the
                // machine is in audit mode.
                EnableSoftwareControl(true);
                // Must run after the refill, because the category options are collected from the
                // displayed list.
                AddFilter();
            }
        }

        /// <summary>
        /// Software list -- Property
        /// </summary>
        public ObservableCollection<string> SearchCriteria
        {
            get { return _SearchItems; }
        }
        public bool ShowProgressBar
        {
            // Set, from the base class, runs only when the value actually changes.
            get { return _showProgressBar; }
            set {
                if (_showProgressBar != value)
                    Set("ShowProgressBar", ref _showProgressBar, value);
            }
        }
        /// <summary>
        /// Builds the filter options in a fixed order: the "show all" text, then one formatted
        /// entry per distinct item category, then four fixed options. Items whose Category is
        /// "Unknown" add no entry, and a category repeated across items is added once because the
        /// formatted string is checked with Contains. Example: categories Music, Photo, Music give
        /// "all", Music entry, Photo entry, then the four fixed texts. FilterSoftwareList matches
        /// the chosen option by comparing these same localized strings.
        /// </summary>
        private void AddFilter()
        {
            _SearchItems.Clear();
            _SearchItems.Add(_localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Option_2a").ToString());
            // Template that turns a raw category into its option text; {0} receives sw.Category.
            string firstCategory = _localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Option_2b").ToString();
            foreach (SoftwareItem sw in _SoftwareContainerList)
            {
                if (sw.Category != "Unknown")
                {
                    var CateLocalazied = string.Format(firstCategory, sw.Category);

                    if (!_SearchItems.Contains(CateLocalazied))
                        _SearchItems.Add(CateLocalazied);
                }
            }
            // The four fixed options, which FilterSoftwareList maps to update, uninstall, recover
            // and not-installed-recoverable views.
            _SearchItems.Add(_localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Options_2c").ToString());
            _SearchItems.Add(_localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Options_2d").ToString());
            _SearchItems.Add(_localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Options_2e").ToString());
            _SearchItems.Add(_localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Options_2f").ToString());
        }

        /// <summary>
        /// The internet connection event
        /// </summary>
        void InstallViewModel_OnInternetConnectionEvent(object sender, EventArgs e)
        {
            // The literal "update software" fills the template's placeholder; the dialog offers
            // only OK.
            string sMessage = string.Format(GetL10nResource("01.6.02_Message_1"), "update software");
            ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                            sMessage, string.Empty, TaskDialogButtons.Ok, TaskDialogStandardIcon.Warning);
        }

        /// <summary>
        /// The HDD space not enough event
        /// </summary>
        void InstallViewModel_OnNotifyHDDSpaceNotEnoughEvent(object sender, EventArgs e)
        {
            // Same pattern as the connection warning, using the disk-space message.
            string sMessage = string.Format(GetL10nResource("01.7.02_Message_1"), "update software");
            ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                            sMessage, string.Empty, TaskDialogButtons.Ok, TaskDialogStandardIcon.Warning);
        }

        /// <summary>
        /// The plugin cord event
        /// </summary>
        void InstallViewModel_OnNotifyPlugInPowerCordEvent(object sender, PlugInPowerCordEventEventArgs e)
        {
            // Asks Yes/No and returns the answer through e.Result: Yes gives 1; No, or any other
            // close, gives 0.
            string sMessage = string.Format(GetL10nResource("01.6.03_Message_1"), "update software");
            var pressedButton = ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                            sMessage, string.Empty, TaskDialogButtons.Yes | TaskDialogButtons.No, TaskDialogStandardIcon.Information);

            if (pressedButton == TaskDialogResult.Yes)
                e.Result = 1;
            else
                e.Result = 0;
        }

        /// <summary>
        /// The shutdown/restart event
        /// </summary>
        void InstallViewModel_OnNotifyShutdownRestartEvent(object sender, ShutdownRestartedNeededEventArgs e)
        {
            // Only Restart and ShutDown open a dialog; any other value does nothing.
            if (e.RestartOrShutDown == RestartShutDown.Restart ||
                e.RestartOrShutDown == RestartShutDown.ShutDown)
            {
                // OpenRestartDialog runs on a new STA thread, so this event handler returns
                // without waiting on it. That thread then marshals the dialog itself onto the UI
                // dispatcher.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    OpenRestartDialog(e);
                }));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// Refresh the update button event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RefreshUpdateButton_EventHandler(object sender, ButtonStatusEventArgs e)
        {
            // Linear search by Id through the displayed list, counting positions in iIndex until
            // the match. If the match is the third item, iIndex is 2. With no match, or before the
            // list exists, nothing changes.
            int iIndex = 0;
            var softTemp = new SoftwareItem();
            var bFound = false;
            if (_SoftwareContainerList != null)
    		foreach (SoftwareItem sw in _SoftwareContainerList)
    		{
    			if (sw.Id == e.SMID)
    			{
    				bFound = true;
    				softTemp = sw;
    				break;
    			}
    			iIndex ++;
    		}
            if (bFound)
            {
                // Both ShowUpdate and HasUpdate take the event's flag, so the "has update" filter
                // reflects the same state as the button.
                softTemp.ShowUpdate = e.bShow;
                softTemp.HasUpdate = e.bShow;
                // Writing the same instance back into its slot makes the ObservableCollection
                // raise a Replace notification, so bound rows refresh. It runs on the UI
                // dispatcher because the collection is bound to the UI.
                Action action = delegate { _SoftwareContainerList[iIndex] = softTemp; };
                AppCore.UIDispatcher.Invoke(action);
            }
        }

       
        /// <summary>
        /// Re-get software list.
        /// </summary>
        /// <param name="sender">Fires the event</param>
        /// <param name="e">Event args</param>
        void SoftwareManager_OnReGetSoftwareList(object sender, EventArgs e)
        {
            // Runs on the UI thread so the lists are created there. It is a no-op while a load is
            // already running.
            Action action = delegate { GetSoftwareLists(); };
            AppCore.UIDispatcher.Invoke(action);
        }

        /// <summary>
        /// Find new software.
        /// </summary>
        /// <param name="sender">Fires the event</param>
        /// <param name="e">Event args</param>
        void SoftwareManager_OnNewSoftware(object sender, NewSoftwareEventArgs e)
        {
            // New software triggers the same full reload as a re-get request.
            Action action = delegate { GetSoftwareLists(); };
            AppCore.UIDispatcher.Invoke(action);
        }

        /// <summary>
        /// Open restart or shutdown dialog.
        /// </summary>
        /// <param name="e">ShutdownRestartedNeededEventArgs object</param>
        private void OpenRestartDialog(ShutdownRestartedNeededEventArgs e)
        {
            // Picks the restart or shutdown text set; both share the title key. The one TaskDialog
            // instance is captured by both button lambdas so whichever is clicked can close it.
            string title = string.Empty;
            string notification = string.Empty;
            string button1Txt = string.Empty;
            string button2Txt = string.Empty;
            string head = string.Empty;
            var taskDialog = new TaskDialog();
            if (e.RestartOrShutDown == RestartShutDown.Restart)
            {
                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11_Heading_1");
                head = GetL10nResource("10.11_Message_2");
                button1Txt = GetL10nResource("10.11_Button_3");
                button2Txt = GetL10nResource("10.11_Button_4");

                Action ac = delegate
                {
                    ManageSoftwareUtility.ShowTaskDialog(taskDialog, title, head, notification,
                                                           button1Txt, button2Txt, (s, args) => RestartNowClicked(taskDialog),
                                                           (s, args) => RestartLaterClicked(taskDialog));
                };
                // The dialog is shown on the UI dispatcher at DataBind priority.
                AppCore.UIDispatcher.Invoke(ac, DispatcherPriority.DataBind);
            }
            else if (e.RestartOrShutDown == RestartShutDown.ShutDown)
            {
                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11a_Heading_1");
                head = GetL10nResource("10.11a_Message_2");
                button1Txt = GetL10nResource("10.11a_Button_3");
                button2Txt = GetL10nResource("10.11a_Button_4");

                Action ac = delegate
                {
                    ManageSoftwareUtility.ShowTaskDialog(taskDialog, title, head, notification,
                                                            button1Txt, button2Txt, (s, args) => ShutDownNowClicked(taskDialog),
                                                          (s, args) => ShutDownLaterClicked(taskDialog));
                };
                AppCore.UIDispatcher.Invoke(ac, DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Restart to complete intallation with clicking "Restart Now" button.
        /// </summary>
        /// <param name="taskDialog">Restart to complete intallation TaskDialog object.</param>
        private void RestartNowClicked(TaskDialog taskDialog)
        {
            // Closes the dialog before asking the manager to restart, so it is not left open while
            // the restart runs.
            if (taskDialog != null)
                taskDialog.Close();

            _softwareManager.RestartComputer();
           
        }


        /// <summary>
        /// Restart to complete intallation with clicking "Restart Later" button.
        /// </summary>
        /// <param name="taskDialog">Restart to complete intallation TaskDialog object.</param>
        private void RestartLaterClicked(TaskDialog taskDialog)
        {
            if (taskDialog != null)
                taskDialog.Close();

            // Defers the restart or shutdown through the manager, then publishes the navigation
            // back to the software hub.
            _softwareManager.RestartOrShutdownLater();
            GotoSoftwareHubView();
        }

        /// <summary>
        /// ShutDown to complete intallation with clicking "Shutdown Now" button.
        /// </summary>
        /// <param name="taskDialog">ShutDow to complete intallation TaskDialog object.</param>
        private void ShutDownNowClicked(TaskDialog taskDialog)
        {
            if (taskDialog != null)
                taskDialog.Close();

            // Closes the dialog, then asks the manager to shut the machine down.
            _softwareManager.ShutdownComputer();
            
        }

        /// <summary>
        /// Shutdown to complete intallation with clicking "Shutdown later" button.
        /// </summary>
        /// <param name="taskDialog">Shutdown to complete intallation TaskDialog object.</param>
        private void ShutDownLaterClicked(TaskDialog taskDialog)
        {
            if (taskDialog != null)
                taskDialog.Close();


            // Same path as RestartLaterClicked: the decision is deferred, then the hub view is
            // shown.
            _softwareManager.RestartOrShutdownLater();
            GotoSoftwareHubView();
        }

        ///Software list -- Property
        public ObservableCollection<SoftwareItem> Software
        {
            // Returns the displayed list itself, which can be null until GetSoftwareLists has run.
            get
            {
                return _SoftwareContainerList;
            }
            set
            {
                // Replacing the collection raises PropertyChanged by hand through this class's own
                // event, so bindings switch to the new instance.
                _SoftwareContainerList = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Software"));
            }
        }
        
        /// <summary>
        /// Supplies the current region. When it is not imported, the contact button is left off
        /// every failure dialog.
        /// </summary>
        [Import]
        private ILocalizationSupport _localizationSupport;

        ////' IMPORTED METHODS / PROPERTIES
        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        /// <summary>
        /// Also assigned in the constructor from the injected Lazy.
        /// </summary>
        [Import]
        private Lazy<MiteVelToolkit.UserAccessControl.UserAccessControl> _userAccessControl;
 
        /// <summary>
        /// This function deternmine whether the Update button should be enabled or not
        /// We want to disable it if a UAC shield is required or the application runs in Audit mode
        /// </summary>
        public bool RequireUACShieldOrIsInAuditMode
        {
            get
            {
                // && binds tighter than ||, so the result is true when the access-control value
                // exists and requires a UAC shield, or when an audit-mode service is registered
                // and reports audit mode. Reading Value creates the access-control object on first
                // use.
                var accessContorl = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                return (_userAccessControl != null && _userAccessControl.Value != null && _userAccessControl.Value.RequireUACShield() || (accessContorl != null && accessContorl.IsInAuditMode()));
            }
        }

        /// <summary>
        /// Each item's flag becomes bEnable &amp;&amp; !RequireUACShieldOrIsInAuditMode, so true
        /// can still leave items disabled. The property is re-evaluated for every item. Software
        /// must not be null, which GetSoftwareLists guarantees once it has run.
        /// </summary>
        public void EnableSoftwareControl(bool bEnable)
        {
			foreach (SoftwareItem sw in Software)
                sw.EnableSoftwareItemControl = bEnable && !RequireUACShieldOrIsInAuditMode;
        }


       

        /// <summary>
        /// software list -- when changed notify
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;
        
        /// <summary>
        ///  Open manage software update web site
        /// </summary>
        public void UpdateCurrentSoftware(object parameter)
        {
            // The parameter must be a SoftwareItem; any other type throws InvalidCastException
            // here.
            SoftwareItem selectedItem = (SoftwareItem)parameter;
            GotoManageUpdateView(selectedItem);
        }

        /// <summary>
        /// Publishes a "display updates" command carrying the item's Name; softwareItem must not be
        /// null.
        /// </summary>
        public void GotoManageUpdateView(SoftwareItem softwareItem)
        {
            CrossPluginCommandXME ss = new CrossPluginCommandXME() { Command = "display", 
                                                                    EventTarget = "updates", 
                                                                    Data = softwareItem.Name };
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(ss);
            
        }
        public void GotoSoftwareHubView()
        {
            // Navigation goes through a command-line parameters message with the single argument
            // "-software"; the subscriber acts on it.
            CommandLineParametersXME ss = new CommandLineParametersXME() { CommandLineParameters = new string[] { "-software" } };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(ss);
        }
        /// <summary>
        /// Restore current software.
        /// </summary>
        /// <param name="parameter">The restore selected software item</param>
        public void RestoreCurrentSoftware(object parameter, bool skipValidation = false)
        {
            // A null item returns at once. Storing the item in a field lets the callback and the
            // Try Again handler reuse it.
            _restoreSoftwareItem = (SoftwareItem)parameter;
            if (_restoreSoftwareItem == null)
                return;
            // Version.TryParse sets the out value to null when parsing fails, so the null checks
            // below allow the comparison only when both strings parse.
            Version currVersion = new Version();
            Version verCheckAfterInstall = new Version();
            Version.TryParse(_restoreSoftwareItem.VersionCheckAfterInstall, out verCheckAfterInstall);
            Version.TryParse(_restoreSoftwareItem.Version, out currVersion);

            string sMessage;
            // Version "2.1" against VersionCheckAfterInstall "2.0" gives 2.1 > 2.0 and the 10.08
            // message. Equal or lower versions, or an unparsable string, give 10.05_Message_1c.
            if (currVersion != null && verCheckAfterInstall != null && currVersion > verCheckAfterInstall)
                sMessage = string.Format(GetL10nResource("10.08_Message_1"), _restoreSoftwareItem.Name);
            else
                sMessage = string.Format(GetL10nResource("10.05_Message_1c"), _restoreSoftwareItem.Name);
            
            // With skipValidation, which is the retry path, the confirmation dialog is skipped and
            // the restore goes ahead.
            var bToRestore = skipValidation ? skipValidation :(ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                                    sMessage, string.Empty, TaskDialogButtons.Yes | TaskDialogButtons.No, TaskDialogStandardIcon.Information) == TaskDialogResult.Yes);

            if (bToRestore)
            {
                // Controls stay disabled until the callback re-enables them, on success, on
                // failure or after an exception.
                EnableSoftwareControl(false);

                // Reads the _restoreSoftwareItem field when it runs, not the original parameter,
                // so it sees any item the manager put there through ref.
                Action<bool> fncReport = (bRestoreComplete) =>
                {
                    try
                    {
                        if (_restoreSoftwareItem != null)
                        {
                            if (bRestoreComplete)
                            {
                                string sText = string.Format(GetL10nResource("10.20_Text_5c"), _restoreSoftwareItem.Name);
                                ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                            sText, string.Empty, TaskDialogButtons.Ok, TaskDialogStandardIcon.Information);
                            }
                            else
                            {
                                string sManualText = string.Format(GetL10nResource("10.06_LinkedMessage_1c"), _restoreSoftwareItem.Name);
                                // Try Again reruns the restore for the same item without
                                // confirmation; Contact Support publishes the support message.
                                var restoreTryAgainButton = new TaskDialogButton("TryAgain", GetL10nResource("10.06_Button_2"));
                                restoreTryAgainButton.Click += RestoreTryAgainClick;
                                var btnContact = new TaskDialogButton("ContactSupport", GetL10nResource("10.06_Button_3"));
                                btnContact.Click += DialogContactSupportClick;

                                _dialog = new TaskDialog
                                    {
                                        Caption = GetL10nResource("02.00_Logo_A"),
                                        Text = sManualText,
                                        Icon = TaskDialogStandardIcon.Warning
                                    };
                                

                                _dialog.Controls.Add(restoreTryAgainButton);
                                // Owning the dialog with the main window keeps it tied to the
                                // application window.
                                _dialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                                // The contact button is added only when region support exists and
                                // the region is not exactly "EU" (ordinal, case-sensitive
                                // comparison).
                                if (_localizationSupport != null && !string.Equals(_localizationSupport.GetCurrentRegion(), "EU"))
                                    _dialog.Controls.Add(btnContact);
                                _dialog.Cancelable = true;
                                _dialog.Show();
                            }
                            EnableSoftwareControl(true);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while reporting is traced and the controls are re-enabled,
                        // so the list is not left locked.
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                        EnableSoftwareControl(true);
                    }
                };
                // Passed by ref so the manager can replace the field; the callback then reports on
                // whatever the field holds.
                _softwareManager.RestoreSoftwareItem(ref _restoreSoftwareItem, fncReport);
            }
        }
       
        /// <summary>
        /// Setup some TaskDialog event
        /// </summary>
        /// <param name="sender" >The object which fire the event</param>
        /// <param name="e" >Event argument</param>
        void DialogOkClick(object sender, EventArgs e)
        {
          
            // Closes the shared failure dialog with an Ok result.
            _dialog.Close(TaskDialogResult.Ok);
        }

        void RestoreTryAgainClick(object sender, EventArgs e)
        {
            // Closes the old dialog before retrying; a second failure creates and stores a new
            // one.
            _dialog.Close(TaskDialogResult.CustomButtonClicked);
            RestoreCurrentSoftware(_restoreSoftwareItem, true);
        }

        void DialogContactSupportClick(object sender, EventArgs e)
        {
            _dialog.Close(TaskDialogResult.CustomButtonClicked);
            // Publishes a cross-module message with target "ContactAndSupport" after closing the
            // dialog.
            var ss = new ContactSonyXME() { EventTarget = "ContactAndSupport" };
            CrossModuleCommunication<ContactSonyXME>.Publish(ss);
        }
        /// <summary>
        /// Get localized resource text
        /// </summary>
        /// <param name="key">Resource key</param>
        private string GetL10nResource(string key)
        {
            // When the resource is missing, the key in brackets is returned, so "10.06_Button_2"
            // would show as "[10.06_Button_2]". The direct GetLocalizedResource(...).ToString()
            // calls elsewhere in this class have no such fallback.
            object resource = _localizationService.GetLocalizedResource("ManageMySoftware", key) ?? string.Format("[{0}]", key);
            return resource.ToString();
        }

        /// <summary>
        /// Install current software.
        /// </summary>
        /// <param name="parameter">The install selected software item</param>
        public void InstallCurrentSoftware(object parameter, bool skipValidation = false)
        {
            _installSoftwareItem = (SoftwareItem)parameter;
            // Items in the SoftwareUpdate group are sent to the updates view instead of being
            // installed.
            if(_installSoftwareItem != null && _installSoftwareItem.Group == SoftwareGroup.SoftwareUpdate)
            {
                GotoManageUpdateView(_installSoftwareItem);
                return;
            }

            // Only items that are not installed continue. Null or already installed items fall
            // through without any dialog.
            if (_installSoftwareItem != null && !_installSoftwareItem.IsInstalled)
            {
                string sPopMessage = string.Format(GetL10nResource("10.05_Message_1a"),
                                                  _installSoftwareItem.Name);
                // Starts as skipValidation, so the retry path installs without asking.
                var bInstallIt = skipValidation;
                if (!skipValidation)
                    bInstallIt = (ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                sPopMessage, string.Empty,
                                                TaskDialogButtons.Yes | TaskDialogButtons.No, TaskDialogStandardIcon.Information) == TaskDialogResult.Yes);

                if (bInstallIt)
                {
                    EnableSoftwareControl(false);

                    // Reads _installSoftwareItem at call time, so it follows any replacement the
                    // manager made through ref.
                    Action<bool> fncReport = (bInstallComplete) =>
                    {
                        try
                        {
                            if (_installSoftwareItem != null)
                            {
                                if (bInstallComplete)
                                {
                                    string sPostMessage = string.Format(GetL10nResource("10.20_Text_5a"),
                                                        _installSoftwareItem.Name);
                                    ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                            sPostMessage, string.Empty, TaskDialogButtons.Ok, TaskDialogStandardIcon.Information);
                                    // Removing and re-adding moves the item to the end of the
                                    // displayed list and raises remove/add notifications so its
                                    // row redraws. The original list is not touched.
                                    _SoftwareContainerList.Remove(_installSoftwareItem);
                                    _SoftwareContainerList.Add(_installSoftwareItem);
                                }
                                else
                                {
                                    string sManualText = string.Format(GetL10nResource("10.06_LinkedMessage_1d"), _installSoftwareItem.Name);
                                    var installTryAgainButton = new TaskDialogButton("TryAgain", GetL10nResource("10.06_Button_2"));
                                    installTryAgainButton.Click += InstallTryAgainClick;
                                    var btnContact = new TaskDialogButton("ContactSupport", GetL10nResource("10.06_Button_3"));
                                    btnContact.Click += DialogContactSupportClick;


                                    // Failure dialog with the install-specific text; its Try Again
                                    // button reruns InstallCurrentSoftware without confirmation.
                                    _dialog = new TaskDialog
                                    {
                                        Caption = GetL10nResource("02.00_Logo_A"),
                                        Text = sManualText,
                                        Icon = TaskDialogStandardIcon.Warning,
                                        Cancelable = true,
                                        OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle
                                    };
                                    _dialog.Controls.Add(installTryAgainButton);
                                    // Same region rule as the other failure dialogs: no contact
                                    // button when support is missing or the region is "EU".
                                    if (_localizationSupport != null && !string.Equals(_localizationSupport.GetCurrentRegion(), "EU"))
                                        _dialog.Controls.Add(btnContact);
                                    _dialog.Show();
                                }
                                EnableSoftwareControl(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                            EnableSoftwareControl(true);
                        }
                    };
                    // The manager receives the field by ref and calls fncReport with the outcome.
                    _softwareManager.InstallSoftwareItem(ref _installSoftwareItem, fncReport);
                }
            }
        }
        void InstallTryAgainClick(object sender, EventArgs e)
        {
            _dialog.Close(TaskDialogResult.CustomButtonClicked);
            // Retries with the item stored in the field and skips confirmation.
            InstallCurrentSoftware(_installSoftwareItem, true);
        }


        /// <summary>
        /// Uninstall current software.
        /// </summary>
        /// <param name="parameter">The uninstall selected software item</param>
        public void UninstallCurrentSoftware(object parameter, bool skipValidation = false)
        {
            // A null item returns immediately.
            _unistallSoftwareItem = (SoftwareItem)parameter;
            if (_unistallSoftwareItem == null)
                return;

            // The question depends on Uninstallable: 10.05_Message_1b when it is false,
            // 10.14_Message_1b when it is true. skipValidation skips both questions and leaves
            // doitNow true.
            var doitNow = true;
            if (!_unistallSoftwareItem.Uninstallable && !skipValidation)
            {
                doitNow = (ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                        string.Format(GetL10nResource("10.05_Message_1b"), _unistallSoftwareItem.Name),
                                        string.Empty,
                                        TaskDialogButtons.Yes | TaskDialogButtons.No, TaskDialogStandardIcon.Information) == TaskDialogResult.Yes);
            }
            else if (_unistallSoftwareItem.Uninstallable && !skipValidation)
            {
                doitNow = (ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                        string.Format(GetL10nResource("10.14_Message_1b"), _unistallSoftwareItem.Name),
                                        string.Empty,
                                        TaskDialogButtons.Yes | TaskDialogButtons.No, TaskDialogStandardIcon.Information) == TaskDialogResult.Yes);
            }

            if (doitNow || skipValidation)
            {
                // The item is marked with "-uninstall" before it reaches the manager.
                _unistallSoftwareItem.CommandLineArguments = "-uninstall";
                EnableSoftwareControl(false);
                
                Action<bool> fncReport = (bUninstallComplete) =>
                {
                    try
                    {
                        if (_unistallSoftwareItem != null)
                        {
                            if (bUninstallComplete)
                            {
                                string sPopMessage = string.Format(GetL10nResource("10.20_Text_5b"), _unistallSoftwareItem.Name);
                                // The success dialog is suppressed when the item needs a restart
                                // or shutdown after uninstall.
                                if (!_unistallSoftwareItem.UninstallRestart
                                    && !_unistallSoftwareItem.UninstallShutdown)
                                {
                                    ManageSoftwareUtility.ShowTaskDialog(GetL10nResource("02.00_Logo_A"),
                                                            sPopMessage, string.Empty, TaskDialogButtons.Ok, TaskDialogStandardIcon.Information);
                                }

                                // The item leaves the displayed list and returns at its end only
                                // when Recoverable, so recoverable software stays listed. The
                                // original list is not changed here.
                                if (_SoftwareContainerList.Contains(_unistallSoftwareItem))
                                {
                                    _SoftwareContainerList.Remove(_unistallSoftwareItem);
                                }

                                if (_unistallSoftwareItem.Recoverable)
                                {
                                    _SoftwareContainerList.Add(_unistallSoftwareItem);
                                }
                            }
                            else
                            {
                                // Failure dialog with the uninstall-specific text; Try Again
                                // reruns the uninstall without confirmation.
                                string sManualText = string.Format(GetL10nResource("10.06_LinkedMessage_1b"), _unistallSoftwareItem.Name);
                                var uninstallTryAgainButton = new TaskDialogButton("TryAgain", GetL10nResource("10.06_Button_2"));
                                uninstallTryAgainButton.Click += UninstallTryAgainClick;
                                var btnContact = new TaskDialogButton("ContactSupport", GetL10nResource("10.06_Button_3"));
                                btnContact.Click += DialogContactSupportClick;

                                  _dialog = new TaskDialog
                                      {
                                          Caption = GetL10nResource("02.00_Logo_A"),
                                          Text = sManualText,
                                          Icon = TaskDialogStandardIcon.Warning
                                      };
                                  _dialog.Controls.Add(uninstallTryAgainButton);
                                  _dialog.Cancelable = true;
                                  if (_localizationSupport != null && !string.Equals(_localizationSupport.GetCurrentRegion(), "EU"))
                                      _dialog.Controls.Add(btnContact);
                                  _dialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                                  _dialog.Show();
                            }
                            // Reached after success or failure, so controls unlock either way; the
                            // catch block covers exceptions.
                            EnableSoftwareControl(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                        EnableSoftwareControl(true);
                    }
                };
                // The manager receives the field by ref and calls fncReport when finished.
                _softwareManager.UninstallSoftwareItem(ref _unistallSoftwareItem, fncReport);

            }
        }

        void UninstallTryAgainClick(object sender, EventArgs e)
        {
            _dialog.Close(TaskDialogResult.CustomButtonClicked);
            // Retries with the stored item; skipValidation=true skips both confirmation dialogs.
            UninstallCurrentSoftware(_unistallSoftwareItem, true);
        }

        #region LearnButton
        /// <summary>
        ///  Navigate the learn view while the software item is selected and finish installation already.
        /// </summary>
        private void LearnCurrentSoftware(object parameter)
        {
            // The parameter must be a SoftwareItem; the work is delegated to GotoLearnFlowView.
            SoftwareItem selectedItem = (SoftwareItem)parameter;
            GotoLearnFlowView(selectedItem);
           
        }
        #endregion

        #region Untility Methods

        /// <summary>
        /// Get all software lists.
        /// </summary>
        private void GetSoftwareLists()
        {
            // Only one load runs at a time; the flag is cleared at the end of DoGetSoftwareList.
            if (_bStarted)
                return;

            _bStarted = true;
            // Both lists are created once and then reused, so DoSoftwareListWork's null check
            // passes and bindings keep their instance.
            if (_SoftwareContainerList == null)
                _SoftwareContainerList = new ObservableCollection<SoftwareItem>();
            if (_SoftwareContainerOriginalList == null)
                _SoftwareContainerOriginalList = new ObservableCollection<SoftwareItem>();
            // Background thread, so the UI is not blocked and the thread does not keep the process
            // alive at exit.
            var thread = new Thread(DoGetSoftwareList)
            {
                IsBackground = true,
                Name = "Get software lists thread",
                Priority = ThreadPriority.Normal
            };
            thread.Start();
        }

        private void DoGetSoftwareList()
        {
            // Fetches again while any item has a null or empty Name, up to four fetches with no
            // delay between them. repeat goes 0→1, 1→2 and 2→3 on the first three passes; on the
            // fourth pass repeat >= 3 ends the loop whatever the names are.
            bool bRepeat = true;
            int repeat = 0;
            do
            {
                var bMissDisplayName = false;
                // The manager fills _softCollection by ref on this background thread.
                _softwareManager.GetSoftwareList(ref _softCollection);
                foreach (SoftwareItem sw in _softCollection)
                {
                    if (string.IsNullOrEmpty(sw.Name))
                    {
                        bMissDisplayName = true;
                        break;
                    }
                }
                if (repeat >= 3)
                    bRepeat = false; // Not to repeat
                else
                {
                    repeat++;
                    bRepeat = bMissDisplayName;
                }

            } while (bRepeat);

            // Published even if names are still missing. DoSoftwareListWork receives it on the UI
            // thread and copies the items into the visible lists.
            CrossModuleCommunication<ManageSoftwareXME>.Publish(new ManageSoftwareXME() { EventTarget = "RefreshSoftwareList" });
            // Cleared only after publishing, so reload requests made during the load are ignored,
            // not queued.
            _bStarted = false;
        }

        public string FilterPluginTitle
        {
            get
            {
                // The localized title is read fresh on every get.
                return _localizationService.GetLocalizedResource("ManageMySoftware", "10.00_PageTitle_C").ToString();
            }
        }
        
        public string FilterPluginDescription
        {
            get
            {
                // The localized description is read on every get.
                return _localizationService.GetLocalizedResource("ManageMySoftware", "10.00_InstructionalText_C1").ToString();
            }
        }

        
        /// <summary>
        /// Filter software list
        /// </summary>
        /// <param name="value">The search value</param>
        /// <param name="bFilterList">T:Filter F:Don't filter</param>
        public void FilterSoftwareList(string value, bool bFilterList)
        {
            // Works on a copy of the original list, so repeated filtering always starts from the
            // full set.
            ObservableCollection<SoftwareItem> tempCurrentList = new ObservableCollection<SoftwareItem>();
            CopySoftwareList(_SoftwareContainerOriginalList, ref tempCurrentList);
            // With bFilterList true, value is an option string from AddFilter; otherwise it is
            // free search text.
            if (bFilterList)
            {
                //show all items
                if (value == _localizationService.GetLocalizedResource("ManageMySoftware", "10.01_Option_2a").ToString())
                {
                    var showAllItems = tempCurrentList.ToList();
                    AddedFilteredItemsInContainer(showAllItems);
                }
                else if (value == _localizationService.GetLocalizedResource("ManageMySoftware","10.01_Options_2f").ToString())
                {
                    // Not-installed option: items not installed, Recoverable, and whose update
                    // type is not AnyVersionUpdate.
                    var filteredItems = tempCurrentList
                                            .Where(s => !s.IsInstalled
                                                        && s.Recoverable
                                                        && (s.SoftwareUpdateType != SoftwareUpdateType.AnyVersionUpdate))
                                            .ToList();
                    AddedFilteredItemsInContainer(filteredItems);
                }
                // show software which could check update
                else if(value == _localizationService.GetLocalizedResource("ManageMySoftware","10.01_Options_2c").ToString())
                {
                    
                    // Update option: installed items with HasUpdate set.
                    var filteredItems = tempCurrentList
                                            .Where(s => s.HasUpdate && s.IsInstalled)
                                            .ToList();


                    AddedFilteredItemsInContainer(filteredItems);
                }
                else if (value == _localizationService.GetLocalizedResource("ManageMySoftware","10.01_Options_2d").ToString())
                {
                    // Uninstall option: installed items marked Uninstallable.
                    var filteredItems = tempCurrentList
                                            .Where(s => s.Uninstallable && s.IsInstalled)
                                            .ToList();
                    AddedFilteredItemsInContainer(filteredItems);
                }
                else if (value == _localizationService.GetLocalizedResource("ManageMySoftware","10.01_Options_2e").ToString())
                {
                    // Recover option: installed items marked Recoverable.
                    var filteredItems = tempCurrentList
                                            .Where(s => s.Recoverable && s.IsInstalled)
                                            .ToList();
                    AddedFilteredItemsInContainer(filteredItems);
                }
                else
                {
                    // Any other option is treated as a category entry. Items whose Category
                    // appears anywhere inside the selected text are kept; if the template gives
                    // "Category: Music", items with Category "Music" match.
                    var filteredItems = tempCurrentList.Where(s => value.Contains(s.Category)).ToList();
                    AddedFilteredItemsInContainer(filteredItems);
                }
                
            }
            else
            {
                // search key
                var filteredItems = _SoftwareContainerOriginalList.Where(sw => sw.Name.ToLowerInvariant().Contains(value.ToLowerInvariant())).ToList();
                // Case-insensitive substring search on Name over the original list: "pho" matches
                // "Photo Editor". Every item's Name must be non-null here.
                AddedFilteredItemsInContainer(filteredItems);
            }
        }

        /// <summary>
        /// Clone software list
        /// </summary>
        /// <param name="originallist">Original Software list</param>
        /// <param name="clonedlist">Cloned software</param>
        private void CopySoftwareList(ObservableCollection<SoftwareItem> originallist, ref ObservableCollection<SoftwareItem> clonedlist)
        {
            // Adds the same item references, not copies, so changes to an item show in both lists.
            foreach (SoftwareItem item in originallist)
            {
                clonedlist.Add(item);
            }
        }


        /// <summary>
        /// Add filtered items based on described criterias into software list
        /// </summary>
        /// <param name="filteredItems">List of software items that meet described requirements</param>
        private void AddedFilteredItemsInContainer(List<SoftwareItem> filteredItems)
        {
            // Refills the existing collection so bindings keep the same instance. Each Add raises
            // its own notification.
            _SoftwareContainerList.Clear();
            foreach (SoftwareItem filterItem in filteredItems)
            {
                _SoftwareContainerList.Add(filterItem);
            }
        }

       /// <summary>
        /// Show Installed Software List - Installed and not Installed
        /// </summary>
        /// <param name="bInstalled"></param>
        public void ShowInstalledSoftwareList(bool bInstalled)
        {
            // Rebuilds from the original list, keeping only items whose IsInstalled equals
            // bInstalled.
            _SoftwareContainerList.Clear();
            
            foreach (SoftwareItem sw in _SoftwareContainerOriginalList)
            {
                if (sw.IsInstalled == bInstalled)
                    _SoftwareContainerList.Add(sw);
            }
        }

        /// <summary>
        /// Navigate to the learn view of the selected software
        /// </summary>
        /// <param name="selectedItem"></param>
        public void GotoLearnFlowView(object selectedItem)
        {
            // Requires a SoftwareItem whose MainCategory is set; its CategoryId and the item Name
            // form the learn selection.
            SoftwareItem sw = (SoftwareItem)selectedItem;
            var category = sw.MainCategory.CategoryId;

            CrossPluginCommandXME xme = new CrossPluginCommandXME
            {
                Data = new LearnSelection { Category = category, Application = sw.Name },
                Command = "display",
                EventTarget = "learn"
            };
            // Publishes a "display learn" command; the receiving module performs the navigation.
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(xme);
        }

        #endregion 

        #region IEvents Members
        /// <summary>
        /// Declared to implement IEvents. The handlers in this class are attached to the manager's
        /// own events in the constructor, not to these.
        /// </summary>
        public event ReGetSoftwareListEventHandler OnReGetSoftwareList;
        public event RefreshUpdateButtonEventHandler OnRefreshUpdateButtton;
        public event NewSoftwareEventHandler OnNewSoftware;
        public event InternetConnectionEventHandler OnInternetConnectionEvent;
        public event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;
        public event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;
        public event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;
        public event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;
        public event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;
        public event ProgressbarEventHandler OnProgressEvent;
        public event InstallCompletedEventHandler OnInstallCompletedEvent;
        #endregion
    }
}
