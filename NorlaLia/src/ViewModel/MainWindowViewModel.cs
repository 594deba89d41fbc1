/*
 * Backs the main shell window: it exposes bindable state for the content panel, search box,
 * version tooltip, progress cancel button and internet icon, and it builds the commands that the
 * window's buttons call. Most work is handed to the injected navigation manager or to services
 * fetched from AppCore.ApplicationService, and plugins are reached through
 * CrossModuleCommunication publish, subscribe and ask calls. A live-tile refresh asked for before
 * plugins finish loading is held back: a background thread waits on an AutoResetEvent that the
 * PluginLoadXME handler sets, and only then repeats the refresh. The public methods near the end
 * pass straight through to the private command handlers, so menu code and buttons run the same
 * logic.
 */
namespace NorlaLia.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using AppCore = MiteVelToolkit.App.AppCore.AppCore;
    using BaseClasses = MiteVelToolkit.BaseClasses;
    using ShellState = MiteVelToolkit.BaseClasses.ShellState;
    using MiteVelToolkit;
    using MiteVelToolkit.App;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.StateManager;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.Logger;
    using MiteVelToolkit.ProgressBar;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Search;
    using MiteVelToolkit.ShowHelp;
    using MiteVelToolkit.Configuration;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.Metrics;
    using MiteVelToolkit.APPVersion;
    using NorlaLia.View;

    /// <summary>
    /// View model for MainWindow
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainWindowViewModel : MiteVelToolkit.BaseClasses.BaseViewModel
    {
        /// <summary>
        /// Starts true so the cancel button can be used as soon as ProgressData enables it;
        /// CancelProgress reads this and ProgressData.EnableCancelButton together.
        /// </summary>
        private bool _canCancelProgress = true;
        /// <summary>
        /// Changed only through the InternetString setter, which takes the strings "True" and
        /// "False", and read by its getter to pick the tooltip.
        /// </summary>
        private bool _internetConnected;

        /// <summary>
        /// AllowDefault lets composition leave this null; OnClickedBtn then fetches the service
        /// from AppCore the first time it needs it.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser launchBrowser;

        private readonly ILocalizationService _localizationService;
        private readonly string _versionString;
        private double _contentGridWidth;
        private DelegateCommand _helpButtonClick;

        private UIElement _pluginContent;

        private Cursor _reopenContentPanelCursor;
        private string _searchFont;
        private string _searchString;

        /// <summary>
        /// Signalled once plugins report both initialized and loaded; RefreshThread blocks on it.
        /// Being an AutoResetEvent, a Set made before anyone waits stays pending, so a late WaitOne
        /// returns at once.
        /// </summary>
        private readonly System.Threading.AutoResetEvent _notifyPluginsLoaded;
        /// <summary>
        /// Created at most once, because StartRefreshStatusThread checks for null and never clears
        /// the field afterwards.
        /// </summary>
        private System.Threading.Thread _refreshThread;
        /// <summary>
        /// Set by SignalPluginsLoaded and read by RefreshLiveTiles to choose between refreshing now
        /// and waiting on the background thread.
        /// </summary>
        private bool _pluginsLoaded;

        [Import]
        private Core.HelpMenuManager _helpMenuManager;

        [Import(typeof(ILogger))]
        private ILogger _logger;

        private readonly INavigationManager _navigationManager;

        private IProgressData _progressData;

        [Import]
        private ILocalizationService _localService;

        /// <summary>
        /// Holds the first collection passed to UpdateNavigationItemList; later calls keep this
        /// instance rather than replacing it.
        /// </summary>
        private ObservableCollection<MiteVelToolkit.BreadcrumbActionItem> _breadcrumbList;

        #region Variables
        /// <summary>
        /// Progress data imported from MEF
        /// </summary>
        [Import]
        public IProgressData ProgressData
        {
            get
            {
                return this._progressData;
            }
            set
            {
                // Each assignment adds another CancelChanged handler, so progress changes are
                // mirrored into CancelProgress. The cast means the value must be the toolkit's
                // concrete ProgressData class, or the setter throws.
                this._progressData = value;
                ((MiteVelToolkit.ProgressBar.ProgressData)this.ProgressData).PropertyChanged += new PropertyChangedEventHandler(this.CancelChanged);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Expose isContentPanelVisibleOrNoContentLoaded
        /// </summary>
        public bool IsContentPanelVisibleOrNoContentLoaded
        {
            get
            {
                // True when no plugin is loaded or the panel is showing. The view model raises the
                // change for this from OnContentPanelResized and ReopenContentPanel.
                return (this._navigationManager.GetCurrentPlugin() == null) || this._navigationManager.IsContentPanelVisible();
            }
        }

        /// <summary>
        /// Expose filterPluginView
        /// </summary>
        public string FilterPluginDescription
        {
            // Always empty; there is no backing field.
            get { return string.Empty; }
        }

        /// <summary>
        /// Expose contentPaneVisibility
        /// </summary>
        public Visibility ContentPaneVisibility
        {
            get
            {
                // Hidden rather than Collapsed, so the panel keeps its layout space in WPF while
                // not drawn. The constructor raises the change for this after each navigation.
                if (this._navigationManager.IsContentPanelVisible())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// SearchFont Property
        /// </summary>
        public string SearchFont
        {
            get
            {
                return this._searchFont;
            }

            set
            {
                this._searchFont = value;
                this.OnPropertyChanged("SearchFont");
            }
        }

        /// <summary>
        /// VersionToolTopString Property
        /// </summary>
        public string VersionToolTopString
        {
            get
            {
                // Built once in the constructor and never updated, so no change notification is
                // needed.
                return this._versionString;
            }
        }

        /// <summary>
        /// HelpButtonCommand property
        /// </summary>
        public DelegateCommand HelpButtonCommand
        {
            get { return this._helpButtonClick; }
            set
            {
                this._helpButtonClick = value;
                this.OnPropertyChanged("HelpButtonCommand");
            }
        }

        /// <summary>
        /// InternetButtonCommand property
        /// </summary>
        public ICommand RefreshInternetIconCommand { get; private set; }

        /// <summary>
        /// ConfigCommand property
        /// </summary>
        public ICommand OpenConfigCommand { get; private set; }

        /// <summary>
        /// AboutCommand property
        /// </summary>
        public ICommand ShowAboutCommand { get; private set; }

        /// <summary>
        /// BreadCrumbs NavigateToRootCommand property
        /// </summary>
        public ICommand BreadCrumbsNavigateToRootCommand { get; private set; }

        /// <summary>
        /// RefreshLiveTilesCommand property
        /// </summary>
        public ICommand RefreshLiveTilesCommand { get; private set; }

        /// <summary>
        /// CollapseContentPanelCommand property
        /// </summary>
        public ICommand CollapseContentPanelCommand { get; private set; }

        /// <summary>
        /// CancelProgress property
        /// </summary>
        public ICommand CancelProgressCommand { get; set; }

        /// <summary>
        /// Gets or sets SearchCommand property
        /// </summary>
        public ICommand SearchCommand 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// HelpCommand property
        /// </summary>
        public ICommand HelpCommand
        {
            get;
            set;
        }

        /// <summary>
        /// IoloPage property.
        /// </summary>
        public ICommand NavigateToIoloPageCommand
        {
            get;
            set;
        }

        /// <summary>
        /// ReopenContentPanel property
        /// </summary>
        public ICommand ReopenContentPanelCommand { get; set; }

        /// <summary>
        /// ReopenContentPanelCursor property
        /// </summary>
        public Cursor ReopenContentPanelCursor
        {
            get
            {
                return this._reopenContentPanelCursor;
            }

            set
            {
                this._reopenContentPanelCursor = value;
                this.OnPropertyChanged("ReopenContentPanelCursor");
            }
        }
        #endregion

        /// <summary>
        /// Expose navigation item list
        /// </summary>
        public ObservableCollection<NavItem> NavItemList { get; private set; }

        public ObservableCollection<MiteVelToolkit.BreadcrumbActionItem> BreadcrumbList
        {
            get
            {
                return _breadcrumbList;
            }

            set
            {
                _breadcrumbList = value;
                this.OnPropertyChanged("BreadcrumbList");
            }
        }

        #region Menu and LiveTiles Manager Property
        public NorlaLia.View.MenuView MenuManager { get; set; }

        public NorlaLia.View.LiveTilesView LiveTilesManager { get; set; }

        #endregion
        /// <summary>
        /// Expose content
        /// </summary>
        public UIElement PluginContent
        {
            get { return this._pluginContent; }
            set
            {
                this._pluginContent = value;
                this.OnPropertyChanged("PluginContent");
            }
        }

        /// <summary>
        /// Expose width of ContentGrid/FlyoutPanel - sometime we have trouble binding to Flyout Plugin width
        /// so we bind content to Grid width.
        /// </summary>
        public double ContentGridWidth
        {
            get { return this._contentGridWidth; }
            set
            {
                this._contentGridWidth = value;
                this.OnPropertyChanged("ContentGridWidth");
            }
        }

        /// <summary>
        /// Gets or sets the search string
        /// </summary>
        public string SearchString
        {
            get { return this._searchString; }
            set
            {
                this._searchString = value;
                OnPropertyChanged("SearchString");
            }
        }

        /// <summary>
        /// Gets the internet connection tooltip, or sets the connection state as a string
        /// </summary>
        public string InternetString
        {
            get
            {
                if (this._localService == null)
                {
                    // Falls back to the application service when the MEF import did not fill the
                    // field.
                    this._localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                }

                // The flag picks one of two localized tooltip resources under the NorlaLia key.
                if (_internetConnected == true)
                {
                    return this._localService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4a");
                }
                else
                {
                    return this._localService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4c");
                }
            }

            set
            {
                // The incoming string is compared with bool.ToString(), which gives "True" or
                // "False". For example, "True" while the flag is already true returns early
                // without a notification.
                if (value == _internetConnected.ToString())
                {
                    return;
                }
                else
                {
                    // Only the exact string "True" sets the flag; any other value, including
                    // "true" in lower case or null, clears it.
                    if (value == true.ToString())
                    {
                        _internetConnected = true;
                    }
                    else
                    {
                        _internetConnected = false;
                    }

                }
                // The property name is raised even though the getter returns a tooltip, so
                // bindings re-read the text that matches the new state.
                OnPropertyChanged("InternetString");
            }
        }


        /// <summary>
        /// MainWindowViewModel constructor
        /// </summary>
        [ImportingConstructor]
        public MainWindowViewModel(MenuView menuManager, LiveTilesView liveTilesView, ILocalizationService localizationService, INavigationManager navigationManager)
        {
            this._navigationManager = navigationManager;
            // Navigation can show or hide the content panel, so the visibility binding is told to
            // re-read its value.
            this._navigationManager.OnNavigated += o =>
                {
                    OnPropertyChanged("ContentPaneVisibility");
                };
            // Resizing can open or close the panel, which changes the combined visibility flag.
            this._navigationManager.OnContentPanelResized += (obj, args) =>
                {
                    OnPropertyChanged("IsContentPanelVisibleOrNoContentLoaded");
                };

            // Variable initialization for Menu Manager Property
            this.NavItemList = new ObservableCollection<NavItem>();
            this.MenuManager = menuManager;

            this.LiveTilesManager = liveTilesView;


            // Variable initialization
            this._localizationService = localizationService;

            // initialize command
            this.OpenConfigCommand = new DelegateCommand(this.OnOpenConfig);
            // The About dialog is not opened here; the command is published as a cross-plugin
            // message for whichever module subscribes to "ABOUT_VC".
            this.ShowAboutCommand = new DelegateCommand(() =>
                {
                    CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME() { Command = "ABOUT_VC" });
                });

            this.BreadCrumbsNavigateToRootCommand = new DelegateCommand(this.NavigateToRoot);
            // The live-tile refresh and the internet icon command are built with
            // LockType.QueueCommand, unlike the other commands.
            this.RefreshLiveTilesCommand = new DelegateCommand(this.RefreshLiveTiles, LockType.QueueCommand);
            this.CollapseContentPanelCommand = new DelegateCommand(this.CollapseContentPanel);
            this.CancelProgressCommand = new DelegateCommand(this.OnCancelProgressTask);
            this.SearchCommand = new DelegateCommand(this.OnSearch);
            this.HelpButtonCommand = new DelegateCommand(this.OnHelp);
            this.NavigateToIoloPageCommand = new DelegateCommand(this.NavigateToIoloPage);
            // CanReopenContentPanel acts as the can-execute check, so each time WPF requeries this
            // command the cursor is updated too.
            this.ReopenContentPanelCommand = new DelegateCommand(this.ReopenContentPanel, this.CanReopenContentPanel);
            this.ReopenContentPanelCursor = System.Windows.Input.Cursors.Arrow;
            this.RefreshInternetIconCommand = new DelegateCommand(this.OnClickedBtn, LockType.QueueCommand);

            // Others
            this.ContentGridWidth = 0;

            // Set version
            var versionMsg = (string)this._localizationService.GetLocalizedResource(string.Empty, "02.00_InfoTip_A1");
            var appVersion = AppCore.ApplicationService.GetInstanceOf<IAppVerison>();
            // The localized resource is used as a format string, and the application's version
            // text fills its first placeholder.
            this._versionString = string.Format(versionMsg, appVersion.GetVersion());

            // Search string and default search string
            this.SearchString = (string)this._localizationService.GetLocalizedResource(string.Empty, "02.00_Textbox_C");
            // The box starts out holding localized prompt text, so it is shown in italics.
            this.SearchFont = "Italic";

            // Event subscription
            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.SignalPluginsLoaded);

            // Log the shell launch and version metrics once plugins are loaded
            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.LogShellLaunchAndVersion);

            // Handles command line arguments passed on to plugins; see ParseCommandLine.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(this.ParseCommandLine);

            // Starts unsignalled so RefreshThread blocks until SignalPluginsLoaded calls Set.
            this._notifyPluginsLoaded = new AutoResetEvent(false);
            this._pluginsLoaded = false;
        }

        /// <summary>
        /// Handles the internet icon click: it logs a metric, asks the plugin that answers to
        /// "InternetConnected" whether the connection is up, and hands the answer to the browser
        /// service's connection dialog.
        /// </summary>
        private void OnClickedBtn()
        {
            MetricsController.LogItem("PELVOVAN Shell", "InternetIcon", "Click", null);

            if (this.launchBrowser == null)
            {
                this.launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
            }

            // Called with the replies to the query; only the first entry is read, and its
            // PluginReply must be a boxed bool.
            Action<CrossModuleCallbackData[]> replyFunc = (CrossModuleCallbackData[] replyData) =>
            {
                // A null first reply means no answer, and then no dialog is shown.
                if (replyData[0] != null)
                {
                    this.launchBrowser.ForPopupInternetConnectionDialog((bool)replyData[0].PluginReply);
                }
            };
            QueryInternetIsConnectedXME xmeNew = new QueryInternetIsConnectedXME() { EventTarget = "InternetConnected" };
            CrossModuleCommunication<QueryInternetIsConnectedXME>.Ask(xmeNew, replyFunc);
        }

        /// <summary>
        /// Makes WPF re-evaluate every command's can-execute state on the UI thread; for
        /// ReopenContentPanelCommand that also refreshes the cursor. Any exception from the
        /// dispatcher call is swallowed.
        /// </summary>
        private void TriggerRequerySuggested()
        {
            try
            {
                Action action = () =>
                {
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                };

                // Invoke blocks until the UI thread runs the action, so this can be called from
                // non-UI threads.
                AppCore.UIDispatcher.Invoke(action);
            }
            catch
            {
                // Failures here are ignored; the refresh happens later
            }
        }

        /// <summary>
        /// Scans every argument; matching ignores case because each one is lowered first, and
        /// unknown arguments are skipped. Each occurrence of the flag triggers its own requery.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string arg = xme.CommandLineParameters[i];
                string lower = arg.ToLowerInvariant();

                switch (lower)
                {
                    case "-triggerrequerysuggested":
                        {
                            TriggerRequerySuggested();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Restores the saved plugin layout, then raises both visibility properties so the panel
        /// and its bindings update without waiting for a navigation event.
        /// </summary>
        private void ReopenContentPanel()
        {

            // Pairs with CollapseContentPanel, which saves the state before collapsing.
            this._navigationManager.RestorePluginState();
            this.OnPropertyChanged("IsContentPanelVisibleOrNoContentLoaded");
            this.OnPropertyChanged("ContentPaneVisibility");
        }

        /// <summary>
        /// The panel can be reopened only when a plugin is loaded and the panel is hidden.
        /// </summary>
        private bool CanReopenContentPanel(object data)
        {
            bool ret = this._navigationManager.GetCurrentPlugin() != null && !this._navigationManager.IsContentPanelVisible();
            // Showing a hand cursor only when the command can run tells the user the collapsed
            // strip is clickable.
            this.ReopenContentPanelCursor = (ret ? Cursors.Hand : Cursors.Arrow);

            return ret;
        }

        /// <summary>
        /// Cancel Property
        /// </summary>
        public bool CancelProgress
        {
            get
            {
                // The button counts as cancellable only while ProgressData enables it and no
                // cancel has been issued since the progress bar was last hidden.
                return this.ProgressData.EnableCancelButton && this._canCancelProgress;
            }

            set
            {
                // Both flags are written together, so setting true or false keeps them equal;
                // CancelChanged later resets them to true when progress hides.
                this.ProgressData.EnableCancelButton = value;
                this._canCancelProgress = value;
                this.OnPropertyChanged("CancelProgress");
            }
        }

        /// <summary>
        /// Refreshes message checking and all live tiles. Called before plugins have loaded, it
        /// starts the waiting thread and returns; that thread calls this method again once loading
        /// is signalled, and then _pluginsLoaded is true.
        /// </summary>
        private void RefreshLiveTiles()
        {
            if (!this._pluginsLoaded)
            {
                this.StartRefreshStatusThread();
                return;
            }

            // The message service may be missing, in which case only the tiles are refreshed.
            IMessageBusiness msgBusiness = AppCore.ApplicationService.GetInstanceOf<IMessageBusiness>();

            if (msgBusiness != null)
            {
                msgBusiness.StartCheckingForNewMessages(); 
            }

            MetricsController.LogItem("OneClickCare", "CheckStatus", "Click", null);
            // When reached from RefreshThread this runs on the background thread, not the UI
            // thread.
            this.LiveTilesManager.RefreshLiveTiles();
        }

        /// <summary>
        /// The event that would be raised when the plugins load.
        /// we need to wait for this event so that plugin status is proper
        /// </summary>
        /// <param name="obj">date for the event</param>
        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Both flags must be set; a message with only one of them is ignored.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                this._pluginsLoaded = true;
                this._notifyPluginsLoaded.Set();
            }
        }

        /// <summary>
        /// Logs the version and a launch metric when plugins report both initialized and loaded; a
        /// missing service or empty version skips only the version entry.
        /// </summary>
        private void LogShellLaunchAndVersion(PluginLoadXME obj)
        {
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                var appVersion = AppCore.ApplicationService.GetInstanceOf<IAppVerison>();
                if (appVersion != null)
                {
                    var version = appVersion.GetVersion();
                    if (!string.IsNullOrEmpty(version))
                    {
                        MetricsController.LogItem("MiteVelVersion", version, null, null);
                    }
                }

                MetricsController.LogItem("MiteVelLaunch", "NorlaLiaLaunch", "Start", null);
            }
        }

        /// <summary>
        /// Starts the background thread only if none has been made, so repeated early refresh
        /// clicks share one waiting thread.
        /// </summary>
        private void StartRefreshStatusThread()
        {
            // The thread is a background thread so it does not keep the process alive while still
            // waiting.
            if (this._refreshThread == null)
            {
                this._refreshThread = new System.Threading.Thread(this.RefreshThread);
                this._refreshThread.IsBackground = true;
                this._refreshThread.Priority = ThreadPriority.BelowNormal;
                this._refreshThread.Name = "Refresh OCC Thread";
                this._refreshThread.Start();
            }
        }

        /// <summary>
        /// Waits for plugins to load before refreshing live tiles and sets the status
        /// </summary>
        private void RefreshThread()
        {
            // Blocks until SignalPluginsLoaded sets the event.
            this._notifyPluginsLoaded.WaitOne();

            // _pluginsLoaded is already true here, so this call goes on to refresh instead of
            // starting another thread.
            this.RefreshLiveTiles();
        }

        #region Functions
        /// <summary>
        /// OnHelp method handles the clicking of Help Button
        /// </summary>
        private void OnHelp()
        {
            var helpLauncher = AppCore.ApplicationService.GetInstanceOf<ILaunchHelp>();
            // The current plugin is read again for each value rather than held in a local.
            if (this._navigationManager.GetCurrentPlugin() != null)
            {
                string helpFilePath = this._navigationManager.GetCurrentPlugin().HelpFilePath;
                int helpFileIndex = this._navigationManager.GetCurrentPlugin().HelpFileIndex;

                // Without a file path only the index is passed; with one, both the path and the
                // index go to the help service.
                if (string.IsNullOrEmpty(helpFilePath))
                {
                    helpLauncher.ShowHelp(helpFileIndex);
                }
                else
                {
                    helpLauncher.ShowHelp(helpFilePath, helpFileIndex);
                }
            }
            else
            {
                // With no plugin loaded, help opens at index 0.
                helpLauncher.ShowHelp(0);
            }
        }
        #endregion

        /// <summary>
        /// Method to open help from MenuView
        /// </summary>
        public void OpenHelp()
        {
            this.OnHelp();
        }

        /// <summary>
        /// OnSearch method handles the clicking of Search Button
        /// </summary>
        private void OnSearch()
        {
            SearchProviderManager searchCoordinator = AppCore.ApplicationService.GetInstanceOf<SearchProviderManager>();

            // Empty text is not searched; the search text itself is logged as the metric item.
            if (this.SearchString.Length > 0)
            {
                searchCoordinator.Search(this.SearchString);
                MetricsController.LogItem("SearchandSupport", this.SearchString, "Click", null);
            }
        }

        private void NavigateToIoloPage()
        {
            MiteVelToolkit.App.IConfigManager configMgr = AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.App.IConfigManager>();
            ILaunchBrowser launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();

            var path = configMgr.GetConfig("OneClickCare", "IoloInformationPage", null);
            // A missing setting becomes an empty string, and then no browser is launched.
            path = (path == null) ? string.Empty : path;

            if (!string.IsNullOrEmpty(path))
            {
                launchBrowser.LaunchBrowser(path);
            }
        }

        /// <summary>
        /// OnCancelProgressTask method handles the clicking of CancelProgress Button
        /// </summary>
        private void OnCancelProgressTask()
        {
            // Clearing CancelProgress first disables the button before the cancel callback runs,
            // so a second click cannot cancel again; the cast requires ProgressData to implement
            // IProgressDataCallback.
            this.CancelProgress = false;
            this.ProgressData.EnableCancelButton = false;
            ((IProgressDataCallback)this.ProgressData).OnCancel();
        }

        /// <summary>
        /// Mirrors ProgressData changes: a change to EnableCancelButton re-raises CancelProgress,
        /// and hiding the progress bar re-enables cancelling for the next task.
        /// </summary>
        private void CancelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EnableCancelButton")
            {
                this.OnPropertyChanged("CancelProgress");
            }
            // Only a change to false matters; becoming visible leaves the cancel state as it is.
            if (e.PropertyName == "IsVisible")
            {
                if (!this.ProgressData.IsVisible)
                {
                    this.CancelProgress = true;
                }
            }
        } //CancelChanged

        /// <summary>
        /// Passes the menu header to the imported help menu manager, which must have been composed
        /// before this call.
        /// </summary>
        public void Initialize(MenuItem helpMenuHeader)
        {
            this._helpMenuManager.Initialize(helpMenuHeader);
        }

        /// <summary>
        /// Marks as selected each menu item and each live tile whose localized category equals the
        /// localized hub name of the first breadcrumb, and clears all others.
        /// </summary>
        public void UpdateNavigationItemList(ObservableCollection<MiteVelToolkit.BreadcrumbActionItem> data)
        {
            // Only the first non-null collection is stored; after that the held list is read and
            // the argument is only checked for null.
            if (this.BreadcrumbList == null)
            {
                this.BreadcrumbList = data;
            }

            // An empty breadcrumb list leaves every selection as it is.
            if (data != null && this.BreadcrumbList.Count > 0)
            {
                var menuManager = this.MenuManager;
                var menuViewModel = (MenuViewModel)menuManager.DataContext;
                // Both sides are resolved through localization before comparing, so keys that
                // yield the same text count as the same category.
                string rootPluginName = (string)this._localizationService.GetLocalizedResource(string.Empty, this.BreadcrumbList[0].BreadCrumbItem.PluginValue.HubKey);
                string pluginCategory;
                foreach (NorlaLia.Model.MenuMember member in menuViewModel.MenuItems)
                {
                    pluginCategory = (string)this._localizationService.GetLocalizedResource(string.Empty, member.Plugin.Metadata.CategoryKey);
                    // Exact, case-sensitive string equality; more than one item can be selected
                    // when categories share the same text.
                    if (pluginCategory.Equals(rootPluginName))
                    {
                        member.IsSelected = true;
                    }
                    else
                    {
                        member.IsSelected = false;
                    }
                }

                {
                    // MenuManager and LiveTilesManager must have their own view models as
                    // DataContext, since both casts assume them.
                    var liveTilesManager = this.LiveTilesManager;
                    {
                        var livetilesviewModel = (LiveTilesViewModel)liveTilesManager.DataContext;
                        foreach (NorlaLia.Model.LiveTilesMember member1 in livetilesviewModel.LiveTilesItems)
                        {
                            pluginCategory = (string)this._localizationService.GetLocalizedResource(string.Empty, member1.Plugin.Metadata.CategoryKey);
                            if (pluginCategory.Equals(rootPluginName))
                            {
                                member1.IsSelected = true;
                            }
                            else
                            {
                                member1.IsSelected = false;
                            }
                        }
                    }
                }
            }
        } //UpdateNavigationItemList

        /// <summary>
        /// Navigates to the parent plugin of the first navigation item, so NavItemList must hold at
        /// least one entry.
        /// </summary>
        public void NavigateToRoot()
        {
            // Passes null as the second argument to NavigateTo.
            this._navigationManager.NavigateTo(NavItemList[0].ParentPlugin.Value, null);
        } // NavigateToRoot

        /// <summary>
        /// OnOpenConfig method handles the clicking of config Button
        /// </summary>
        private void OnOpenConfig()
        {
            MetricsController.LogItem("Setting", "DisplaySetting", "Click", null);

            // Get the instance of the configure window
            try
            {
                // ShowDialog blocks until the config window closes; a missing instance skips the
                // dialog silently.
                var config = AppCore.ApplicationService.GetInstanceOf<NorlaLia.View.ConfigView>();
                if (config != null)
                {
                    config.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // Any failure to create or show the window is logged with its message rather than
                // thrown to the command caller.
                this._logger.Log(string.Format("OnOpenConfig: Cannot get instance of config window. Error: {0}", e.Message), Category.Exception, Priority.None);
            }
        } // OnOpenConfig

        /// <summary>
        /// CollapseContentPanel method handles the clicking of CollapseContentPanel Button
        /// </summary>
        private void CollapseContentPanel()
        {
            // Saving first lets ReopenContentPanel restore the same plugin state after the
            // collapse.
            this._navigationManager.SaveCurrentPluginState();
            this._navigationManager.SetContentPanelSize(ShellState.Collapsed);
        }


        #region public interface methods
        /// <summary>
        /// method to open the config window
        /// </summary>
        public void OpenConfig()
        {
            this.OnOpenConfig();
        }

        /// <summary>
        /// method to Cancel the progress task
        /// </summary>
        public void CancelProgressTask()
        {
            this.OnCancelProgressTask();
        }

        /// <summary>
        /// method to collapse the content pane 
        /// </summary>
        public void CollapseContentPane()
        {
            this.CollapseContentPanel();

        }

        /// <summary>
        /// method to refresh all the live tiles
        /// </summary>
        public void RefreshAllLiveTiles()
        {
            this.RefreshLiveTiles();
        }

        #endregion
    }
}
