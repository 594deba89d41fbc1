/*
 * Drives the Solve hub page. The constructor starts the category tiles and the tune-up, manual,
 * support, VCC and viewbox entries collapsed, subscribes UpdateVisibility to TSEvent, stores the
 * injected ISolve in a static field, and starts a background thread. That thread asks ISolve and
 * the audit-mode service what to show and publishes one TSEvent per answer. UpdateVisibility then
 * maps each event's target string to a bound property, so the worker never sets UI state itself.
 * Each navigation method logs a metric, attaches a lazily created list view to the hub parent
 * plugin and hands it to the navigation manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using SolveAPI;
using SolveAPI.Entities;
using SolvePL.View;
using MiteVelToolkit;
using MiteVelToolkit.AuditMode;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.UserAccessControl;

namespace SolvePL.ViewModel
{
    /// <summary>
    /// SolveViewModel represents the UI logic and state information of the Solve plugin.
    /// </summary>
    [Export]
    public class SolveViewModel : BaseHubViewModel
    {
        #region Event Handlers with Backing Fields

        /// <summary>
        /// Static so that the static worker method DoTroubleShooterWork can read it. Each
        /// construction overwrites it with that instance's injected ISolve before starting the
        /// worker.
        /// </summary>
        [Import(typeof(ISolve)), ]
        private static ISolve _ISolveBL;

        private readonly ObservableCollection<FilterActionItem> _filterItems = new ObservableCollection<FilterActionItem>();
        public ObservableCollection<FilterActionItem> FilterItems
        {
            get { return _filterItems; }
        }

        private readonly List<TroubleshootersCategories.TroubleshooterCategoriesEnum> _availableTroubleshooters =
            new List<TroubleshootersCategories.TroubleshooterCategoriesEnum>();

        /// <summary>
        /// Backing fields for the section and entry visibilities. The constructor collapses them,
        /// and within this class only UpdateVisibility turns them on.
        /// </summary>
        private Visibility _externalDevicesVisible;
        private Visibility _storageAndMediaVisible;
        private Visibility _programAndApplicationsVisible;
        private Visibility _networkAndWirelessVisible;
        private Visibility _systemVisible;
        private Visibility _isVccInstalled;
        private Visibility _isTuneupVisible;
        private Visibility _isPELVOVANManualVisible;
        private Visibility _isSupportVisible;
        private Visibility _isViewboxVisible;


        /// <summary>
        /// Imported by contract name rather than by type, unlike the other list views. Lazy defers
        /// creating the view until a navigation method first reads Value.
        /// </summary>
        [Import("NetworkListView")]
        private Lazy<IPlugin, IPluginMetadata> _networkListView;
        /// <summary>
        /// Pressed and mouse-enter flags per category tile. This class only stores them and raises
        /// notifications; it never reads them.
        /// </summary>
        private bool _systemPressed;
        private bool _systemMouseEnter;
        private bool _programAndApplicationsPressed;
        private bool _programAndApplicationsMouseEnter;
        private bool _networkAndWirelessPressed;
        private bool _networkAndWirelessMouseEnter;
        private bool _externalDevicesPressed;
        private bool _externalDevicesMouseEnter;
        private bool _storageAndMediaPressed;
        private bool _storageAndMediaMouseEnter;
        [Import]
        private Lazy<SystemListView> _systemListView;
        [Import]
        private Lazy<ProgramListView> _programListView;
        [Import]
        private Lazy<ExternalDeviceListView> _externalDeviceListView;
        [Import]
        private Lazy<StorageListView> _storageListView;
        /// <summary>
        /// Read only by ShowUACShield. A missing import leaves the shield collapsed.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl;


        private Visibility _isGuruPresent;

        [Import]
        private ILocalizationService _localizationService;

        #endregion

        #region Public Fields

        /// <summary>
        /// Like every settable property below, the setter stores the value and raises a
        /// notification by name even when the value is unchanged. The string must match the
        /// property name exactly, or bindings will not refresh.
        /// </summary>
        public Visibility ExternalDevicesVisible
        {
            get {return _externalDevicesVisible;}
            set
            {
                _externalDevicesVisible = value;
                OnPropertyChanged("ExternalDevicesVisible");
            }
        }
        public Visibility StorageAndMediaVisible
        {
            get {return _storageAndMediaVisible;}
            set
            {
                _storageAndMediaVisible = value;
                OnPropertyChanged("StorageAndMediaVisible");
            }
        }
        public Visibility ProgramAndApplicationsVisible
        {
            get {return _programAndApplicationsVisible;}
            set
            {
                _programAndApplicationsVisible = value;
                OnPropertyChanged("ProgramAndApplicationsVisible");
            }
        }
        public Visibility NetworkAndWirelessVisible
        {
            get { return _networkAndWirelessVisible; }
            set
            {
                _networkAndWirelessVisible = value;
                OnPropertyChanged("NetworkAndWirelessVisible");
            }
        }
        public Visibility SystemVisible
        {
            get {return _systemVisible;}
            set
            {
                _systemVisible = value;
                OnPropertyChanged("SystemVisible");
            }
        }
        public Visibility IsVCCInstalled
        {
            get { return _isVccInstalled; }
            set
            {
                _isVccInstalled = value;
                OnPropertyChanged("IsVCCInstalled");
            }
        }
        public Visibility IsTuneupVisible
        {
            get { return _isTuneupVisible; }
            set
            {
                _isTuneupVisible = value;
                OnPropertyChanged("IsTuneupVisible");
            }
        }
        public Visibility IsPELVOVANManualVisible
        {
            get { return _isPELVOVANManualVisible; }
            set
            {
                _isPELVOVANManualVisible = value;
                OnPropertyChanged("IsPELVOVANManualVisible");
            }
        }
        public Visibility IsSupportVisible
        {
            get { return _isSupportVisible; }
            set
            {
                _isSupportVisible = value;
                OnPropertyChanged("IsSupportVisible");
            }
        }

        public Visibility IsViewboxVisible
        {
            get { return _isViewboxVisible; }
            set
            {
                _isViewboxVisible = value;
                OnPropertyChanged("IsViewboxVisible");
            }
        }

        public bool SystemPressed
        {
            get {return _systemPressed;}
            set
            {
                _systemPressed = value;
                OnPropertyChanged("SystemPressed");
            }
        }
        public bool SystemMouseEnter
        {
            get {return _systemMouseEnter;}
            set
            {
                _systemMouseEnter = value;
                OnPropertyChanged("SystemMouseEnter");
            }
        }
        public bool ProgramAndApplicationsPressed
        {
            get {return _programAndApplicationsPressed;}
            set
            {
                _programAndApplicationsPressed = value;
                OnPropertyChanged("ProgramAndApplicationsPressed");
            }
        }
        public bool ProgramAndApplicationsMouseEnter
        {
            get {return _programAndApplicationsMouseEnter;}
            set
            {
                _programAndApplicationsMouseEnter = value;
                OnPropertyChanged("ProgramAndApplicationsMouseEnter");
            }
        }
        public bool NetworkAndWirelessPressed
        {
            get { return _networkAndWirelessPressed; }
            set
            {
                _networkAndWirelessPressed = value;
                OnPropertyChanged("NetworkAndWirelessPressed");
            }
        }
        public bool NetworkAndWirelessMouseEnter
        {
            get { return _networkAndWirelessMouseEnter; }
            set
            {
                _networkAndWirelessMouseEnter = value;
                OnPropertyChanged("NetworkAndWirelessMouseEnter");
            }
        }
        public bool ExternalDevicesPressed
        {
            get {return _externalDevicesPressed;}
            set
            {
                _externalDevicesPressed = value;
                OnPropertyChanged("ExternalDevicesPressed");
            }
        }
        public bool ExternalDevicesMouseEnter
        {
            get { return _externalDevicesMouseEnter; }
            set
            {
                _externalDevicesMouseEnter = value;
                OnPropertyChanged("ExternalDevicesMouseEnter");
            }
        }
        public bool StorageAndMediaPressed
        {
            get { return _storageAndMediaPressed; }
            set
            {
                _storageAndMediaPressed=value;
                OnPropertyChanged("StorageAndMediaPressed");
            }
        }
        public bool StorageAndMediaMouseEnter
        {
            get { return _storageAndMediaMouseEnter; }
            set
            {
                _storageAndMediaMouseEnter = value;
                OnPropertyChanged("StorageAndMediaMouseEnter");
            }
        }
        public Visibility IsGURUPresent
        {
            get { return _isGuruPresent; }
            set
            {
                _isGuruPresent = value;
                OnPropertyChanged("IsGURUPresent");
            }
        }
        /// <summary>
        /// Public field behind StackPanelSize. Writing it directly, as the constructor does, raises
        /// no change notification.
        /// </summary>
        public int _StackPanelSize;
        public int StackPanelSize
        {
            get { return _StackPanelSize; }
            set
            {
                _StackPanelSize = value;
                OnPropertyChanged("StackPanelSize");
            }
        }
        public Visibility _StackPanelVisible;
        public Visibility StackPanelVisible
        {
            get { return _StackPanelVisible; }
            set
            {
                _StackPanelVisible = value;
                OnPropertyChanged("StackPanelVisible");
            }
        }
        /// <summary>
        /// Computed on every read, with no backing field and no change notification. Bindings
        /// therefore keep the first value they read unless something refreshes them. It is Visible
        /// only when the UserAccessControl import and its Value exist and RequireUACShield returns
        /// true. Reading Value creates the instance on first use.
        /// </summary>
        public Visibility ShowUACShield
        {
            get
            {
                var visibility = Visibility.Collapsed;
                if (_userAccessControl != null && _userAccessControl.Value != null)
                {
                    visibility = _userAccessControl.Value.RequireUACShield()
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }

                return visibility;
            }
        }

        #endregion

        #region Constructor

        [ImportingConstructor]
        public SolveViewModel(ISolve solve, IConfigManager configManager)
            : base("SOLVE_HUB")
        {
            // Subscribing before the worker thread starts means the events it publishes already
            // have a handler when they arrive.
            CrossModuleCommunication<TSEvent>.Subscribe(UpdateVisibility, DispatchThread.Current);

            _ConfigManager = configManager;
            // Going through the properties raises notifications even here. Each entry becomes
            // visible later only if a TSEvent with a matching target arrives.
            IsVCCInstalled = Visibility.Collapsed;
            IsTuneupVisible = Visibility.Collapsed;
            IsPELVOVANManualVisible = Visibility.Collapsed;
            IsSupportVisible = Visibility.Collapsed;
            IsViewboxVisible = Visibility.Collapsed;
            NetworkAndWirelessVisible = Visibility.Collapsed;
            ExternalDevicesVisible = Visibility.Collapsed;
            SystemVisible = Visibility.Collapsed;
            ProgramAndApplicationsVisible = Visibility.Collapsed;
            StorageAndMediaVisible = Visibility.Collapsed;
            // These are written through the fields, so no notification fires. The panel starts in
            // the same state that a RotateHidden event sets: hidden, with size 0.
            _StackPanelSize = 0;
            _StackPanelVisible = Visibility.Hidden;

            bool _bguru = true ;
            // Replaces the initial true: the value is true only when both update checks return
            // false. For example, if PELVOVANUpdateIsEnbale returns true, the negation gives false
            // and IsGURUPresent becomes Collapsed.
            _bguru = ((!PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale()) && (!PELVOVANUpdateCheckMgr.LaunchPELVOVANUpdateAppIsEnbale()));
            IsGURUPresent =  _bguru ? Visibility.Visible :Visibility.Collapsed;
            // Must be assigned before the thread starts, because DoTroubleShooterWork reads this
            // static field and publishes nothing when it is null.
            _ISolveBL = solve;

            // Runs as a background thread so the ISolve queries do not block construction and the
            // thread does not keep the process alive on exit.
            var _SDworker =
                new Thread(DoTroubleShooterWork)
                {
                    IsBackground = true,
                    Name = "Call to Solve BL",
                    Priority = ThreadPriority.Normal
                };
            _SDworker.Start();

        }
        /// <summary>
        /// Runs once on the worker thread. UpdateOCAFiles runs first, so every visibility event
        /// waits for it, and an exception there means nothing is published. After that, the VCC,
        /// manual and support entries each get one event with Visible or Collapsed taken from
        /// ISolve. The tune-up entry depends on audit mode, and each recognised category publishes
        /// Visible under its own name.
        /// </summary>
        static void DoTroubleShooterWork()
        {
            try
            {
            if (_ISolveBL != null)
            {
                _ISolveBL.UpdateOCAFiles();
                
                CrossModuleCommunication<TSEvent>.Publish(new TSEvent { EventTarget = "VCC",
                    ItemVisibility = _ISolveBL.IsVCCInstalled() ? Visibility.Visible : Visibility.Collapsed });

                CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                {
                    EventTarget = "PELVOVANManual",
                    ItemVisibility = _ISolveBL.IsPELVOVANManualVisible() ? Visibility.Visible : Visibility.Collapsed
                });
                CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                {
                    EventTarget = "Support",
                    ItemVisibility = _ISolveBL.IsSupportVisible() ? Visibility.Visible : Visibility.Collapsed
                });

                // Tune-up is shown outside audit mode and hidden inside it. When no IAuditMode
                // instance is returned, no event is sent and the entry keeps its collapsed start
                // state.
                IAuditMode mode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                if (mode != null)
                {
                    CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                    {
                        EventTarget = "SystemTune-up",
                        ItemVisibility = mode.IsInAuditMode() ? Visibility.Collapsed : Visibility.Visible
                    });
                }

                // Only the five names Input, Storage, Applications, Network and System publish
                // anything, and the comparison is case-sensitive; other categories are skipped.
                // Each event reuses the category name as its target, which UpdateVisibility maps
                // to a tile. For example, a category named Input sets ExternalDevicesVisible to
                // Visible. No category ever reports Collapsed, so a tile missing from the list
                // simply stays collapsed.
                var categories = _ISolveBL.GetCategories();
                foreach (var category in categories)
                {
                    if (category.Name.Equals("Input"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                        {
                            EventTarget = category.Name,
                            ItemVisibility = Visibility.Visible
                        });
                    }
                    else if (category.Name.Equals("Storage"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                        {
                            EventTarget = category.Name,
                            ItemVisibility = Visibility.Visible
                        });
                    }
                    else if (category.Name.Equals("Applications"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                        {
                            EventTarget = category.Name,
                            ItemVisibility = Visibility.Visible
                        });
                    }
                    else if (category.Name.Equals("Network"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                        {
                            EventTarget = category.Name,
                            ItemVisibility = Visibility.Visible
                        });
                    }
                    else if (category.Name.Equals("System"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                        {
                            EventTarget = category.Name,
                            ItemVisibility = Visibility.Visible
                        });
                    }
                }
            }
            }
            catch (Exception)
            {
                // Entries that were not reported before the failure stay collapsed.
            }
        }
        #endregion


        

        #region Pub/Sub Methods

        /// <summary>
        /// Handles every TSEvent delivered through the constructor's subscription. Objects that are
        /// not a TSEvent are ignored. EventTarget must be non-null because Equals is called on it.
        /// Matches are exact and case-sensitive, and only the first matching branch runs.
        /// </summary>
        private void UpdateVisibility(object o)
        {
            var eventItem = o as TSEvent;
            if (eventItem != null)
            {
                if (eventItem.EventTarget.Equals("VCC"))
                {
                    IsVCCInstalled = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("SystemTune-up"))
                {
                    IsTuneupVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("PELVOVANManual"))
                {
                    IsPELVOVANManualVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("Support"))
                {
                    IsSupportVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("Input"))
                {
                    ExternalDevicesVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("Storage"))
                {
                    StorageAndMediaVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("Network"))
                {
                    NetworkAndWirelessVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("Applications"))
                {
                    ProgramAndApplicationsVisible = eventItem.ItemVisibility;
                }
                else if (eventItem.EventTarget.Equals("System"))
                {
                    SystemVisible = eventItem.ItemVisibility;
                }
                else if(eventItem.EventTarget.Equals("RotateHidden"))
                {
                    // The rotate targets switch the stack panel as a pair: hidden with size 0, or
                    // visible with size 400.
                    StackPanelVisible = Visibility.Hidden;
                    StackPanelSize = 0;
                }
                else if (eventItem.EventTarget.Equals("RotateShow"))
                {
                    StackPanelVisible = Visibility.Visible;
                    StackPanelSize = 400;
                }

                // Runs for every TSEvent, including targets that match no branch. The first event
                // of any kind therefore reveals the viewbox, and nothing in this class hides it
                // again.
                IsViewboxVisible = Visibility.Visible;
            }
        }
        #endregion

        #region Navigation Methods

        /// <summary>
        /// Every navigation method follows the same order. It logs a click metric, creates the view
        /// on the first read of Value, gives it the parent from GetParent (which may be null), then
        /// navigates.
        /// </summary>
        public void NavigateToNetworkAndWireless()
        {
            MetricsController.LogItem("Troubleshooter", "NetworkAndWireless", "Click");
            _networkListView.Value.SetParent(GetParent());
            NavigateToView(_networkListView.Value);
        }
        public void NavigateToProgramAndApplications()
        {
            MetricsController.LogItem("Troubleshooter", "ProgramsAndSoftware", "Click");
            _programListView.Value.SetParent(GetParent());
            NavigateToView(_programListView.Value);
            // Called only for the programs view, after NavigateToView returns; this is the only
            // navigation method that calls into ISolve.
            _ISolveBL.RunFlightDataRecorder();
        }
        public void NavigateToExternalDevices()
        {
            MetricsController.LogItem("Troubleshooter", "ConnectedDevices", "Click");
            _externalDeviceListView.Value.SetParent(GetParent());
            NavigateToView(_externalDeviceListView.Value);
        }
        public void NavigateToStorageAndMedia()
        {
            MetricsController.LogItem("Troubleshooter", "StorageAndMedia", "Click");
            _storageListView.Value.SetParent(GetParent());
            NavigateToView(_storageListView.Value);
        }
        public void NavigateToSystem()
        {
            MetricsController.LogItem("Troubleshooter", "System", "Click");
            _systemListView.Value.SetParent(GetParent());
            NavigateToView(_systemListView.Value);
        }

        /// <summary>
        /// _nav is a field import, which MEF fills only after the importing constructor returns.
        /// Navigation therefore cannot be used from the constructor.
        /// </summary>
        public void NavigateToView(IPlugin plugin)
        {
            _nav.NavigateTo(plugin, null);
        }

        /// <summary>
        /// Returns the hub plugin registered under that key, or null when the hub has no such
        /// entry. The dictionary is fetched again for the lookup rather than reused.
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> GetParent()
        {
            if (_nav.GetHubPlugins().ContainsKey("02.00_MenuItem_7"))
            {
                return _nav.GetHubPlugins()["02.00_MenuItem_7"];
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Always Collapsed, with no setter and no notification.
        /// </summary>
        public Visibility GridOneVisibility
        {
            get { return Visibility.Collapsed; }
        }

        /// <summary>
        /// Looked up on every read, with null as the first argument, whereas the list view models
        /// pass Solve.
        /// </summary>
        public string FilterPluginTitle
        {
            get { return _localizationService.GetLocalizedResource(null, "07.00_PageTitle_C"); }
        }

        public string FilterPluginDescription
        {
            get { return _localizationService.GetLocalizedResource(null, "07.00_Subheading_1"); }
        }

        /// <summary>
        /// Only publishes a SystemTuneupXME event; any tune-up work is left to whatever subscribes
        /// to it.
        /// </summary>
        public void PerformSystemTuneup()
        {
            CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME { EventTarget = "OneClickCare" });                
        }

        /// <summary>
        /// The constructor also assigns this field from its parameter, and as a field import MEF
        /// fills it again after construction.
        /// </summary>
        [Import]
        private IConfigManager _ConfigManager;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;



    }
}
