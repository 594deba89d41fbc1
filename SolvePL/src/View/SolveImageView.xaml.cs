/*
 * Backs the Troubleshooter's Solve page, a plugin page that MEF creates fresh for each import and
 * hands to the shell through IPlugin. Imported services supply the view model, localization,
 * navigation, the Solve business layer, a lazily built diagnostics plugin and user access control.
 * The view model import also becomes the page's DataContext. Five category tiles are driven by
 * paired mouse handlers that toggle tooltips, hover overlays and the view model's MouseEnter and
 * Pressed flags, then navigate on release or click. Seven quick links publish cross-module events,
 * navigate, or launch outside tools, and log a metrics entry when they act.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolveAPI;
using SolvePL.ViewModel;
using MiteVel.Common;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.UserAccessControl;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.App;

namespace SolvePL.View
{
    /// <summary>
    /// Interaction logic for SolveImageView.xaml
    /// </summary>
    [Export(typeof(SolveView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [PluginExport("02.00_MenuItem_7", "02.00_Description_7a", PluginType.EntryCard, "Troubleshooter", 30, "Solve", "", "")]
    public partial class SolveView : System.Windows.Controls.Page, IPlugin
    {
        private const string PUBLISHER_FIXITEMS = "FixItems";
        private const string PUBLISHER_FIXALL = "FixAll";
        /// <summary>
        /// Used both as the EventPublisher of the tune-up event and as the metric item name in
        /// Quicklink3, so the two stay in step.
        /// </summary>
        private const string PUBLISHER_SYSTEMTUNEUP = "SystemTuneup";

        /// <summary>
        /// Backing field for the imported view model; the handlers below read it through the
        /// _viewModel property.
        /// </summary>
        SolveViewModel _solveViewModel;
        /// <summary>
        /// MEF sets this after the constructor runs, so DataContext is still unset during
        /// InitializeComponent and bindings resolve only once the import lands. Routing the
        /// assignment through the setter keeps the field and DataContext on the same instance.
        /// </summary>
        [Import]
        private SolveViewModel _viewModel
        {
            get { return _solveViewModel; }
            set
            {
                _solveViewModel = value;
                this.DataContext = value;
            }
        }

        [Import]
        ILocalizationService _localizationService;
        /// <summary>
        /// Business layer used to launch VCC and support, and the source of VCCFinishEvent.
        /// </summary>
        [Import(typeof(ISolve))]
        ISolve _ISolveBL;
        [Import]
        INavigationManager _navigationManager;
        /// <summary>
        /// Lazy, so the diagnostics plugin is created only when Quicklink2 first reads Value.
        /// </summary>
        [Import("DiagnosticsView")]
        System.Lazy<IPlugin, IPluginMetadata> _diagnosticsView;
        /// <summary>
        /// Also lazy; first built when Quicklink3 or Quicklink4 calls IsUACDisabled.
        /// </summary>
        [Import]
        System.Lazy<UserAccessControl> _userAccessControl;

        public SolveView()
        {
            InitializeComponent();
        }

        public UIElement GetUIView()
        {
            // The page itself is the shell content; no wrapper is built.
            return (this);
        }

        public string GetTitle()
        {
            // Explicit cast: a null resource passes through as null, but a resource that is not a
            // string would throw InvalidCastException.
            string SolveTitle = (string)_localizationService.GetLocalizedResource("Solve", "07.00_PageTitle_C");
            return SolveTitle;
        }

        /// <summary>
        /// Get parent of content in BreadcrumbNav
        /// </summary>
        /// <returns></returns>
        public NavItem GetParent()
        {
            //return null for top-level
            return null;
        }

        /// <summary>
        /// Set's the parent plugin when top level plugin navigates to this plugin.
        /// </summary>
        /// <param name="plugin">active plugin</param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        /// <summary>
        /// Set data from another plugin:
        /// </summary>
        /// <param name="data"></param>
        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            // Asks the navigation manager to show this page with no accompanying data.
            _navigationManager.NavigateTo(this, null);
        }

        /// <summary>
        /// This will indicate an screen size preferenece for the given plugin.
        /// We cannot guarantee to be in the requested size beacause multiple
        /// plugins can request space at the same time or the user might restrict its size.
        /// </summary>
        public ShellState RequestedSize
        {
            // Only a preference; Quicklink5 later drops the panel to Normal, and the VCC finish
            // handler restores the saved plugin state.
            get { return ShellState.Large; }
        }

        public string HubKey
        {
            // Matches the menu-item key given first in the PluginExport attribute on this class.
            get { return "02.00_MenuItem_7"; }
        }

        /// <summary>
        /// Inidicates the name of the help file for the given plugin.
        /// </summary>
        public string HelpFilePath
        {
            get
            { return ""; }
        }

        /// <summary>
        /// Indicates the index to get to the correct help topic or help page.
        /// </summary>
        public int HelpFileIndex
        {
            get { return 50000; }
        }

        /// <summary>
        /// True if this plugin is switching navigation stack
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        /// <summary>
        /// Hover entry for a tile: shows its tooltip, makes its hover overlay fully opaque and
        /// tells the view model the pointer is over it. The other four tiles follow the same
        /// pattern with their own elements and flags.
        /// </summary>
        private void StorageAndMedia_MouseEnter(object sender, MouseEventArgs e)
        {
            StorageAndMediaTooltip.Visibility = System.Windows.Visibility.Visible;
            StorageMediaHover.Opacity = 1.0;
            _viewModel.StorageAndMediaMouseEnter = true;
        }

        /// <summary>
        /// Leaving clears Pressed as well as MouseEnter, so a press that starts on the tile and is
        /// dragged off does not leave the tile looking pressed.
        /// </summary>
        private void StorageAndMedia_MouseLeave(object sender, MouseEventArgs e)
        {
            StorageAndMediaTooltip.Visibility = System.Windows.Visibility.Collapsed;
            StorageMediaHover.Opacity = 0.0;
            _viewModel.StorageAndMediaPressed = false;
            _viewModel.StorageAndMediaMouseEnter = false;
        }

        private void NetworkAndWireless_MouseEnter(object sender, MouseEventArgs e)
        {
            NetworkAndWirelessTooltip.Visibility = System.Windows.Visibility.Visible;
            NetworkDevicesHover.Opacity = 1.0;
            _viewModel.NetworkAndWirelessMouseEnter = true;
        }

        private void NetworkAndWireless_MouseLeave(object sender, MouseEventArgs e)
        {
            NetworkAndWirelessTooltip.Visibility = System.Windows.Visibility.Collapsed;
            NetworkDevicesHover.Opacity = 0.0;
            _viewModel.NetworkAndWirelessPressed = false;
            _viewModel.NetworkAndWirelessMouseEnter = false;
        }

        private void SystemButton_MouseEnter(object sender, MouseEventArgs e)
        {
            SystemTooltip.Visibility = System.Windows.Visibility.Visible;
            SystemHover.Opacity = 1.0;
            _viewModel.SystemMouseEnter = true;
        }

        private void SystemButton_MouseLeave(object sender, MouseEventArgs e)
        {
            SystemTooltip.Visibility = System.Windows.Visibility.Collapsed;
            SystemHover.Opacity = 0.0;
            _viewModel.SystemPressed = false;
            _viewModel.SystemMouseEnter = false;
        }

        private void ExternalDevices_MouseEnter(object sender, MouseEventArgs e)
        {
            ExternalDevicesTooltip.Visibility = System.Windows.Visibility.Visible;
            ExternalDevicesHover.Opacity = 1.0;
            _viewModel.ExternalDevicesMouseEnter = true;
        }

        private void ExternalDevices_MouseLeave(object sender, MouseEventArgs e)
        {
            ExternalDevicesTooltip.Visibility = System.Windows.Visibility.Collapsed;
            ExternalDevicesHover.Opacity = 0.0;
            _viewModel.ExternalDevicesPressed = false;
            _viewModel.ExternalDevicesMouseEnter = false;
        }

        private void ProgramAndApplications_MouseEnter(object sender, MouseEventArgs e)
        {
            ProgramAndApplicationsTooltip.Visibility = System.Windows.Visibility.Visible;
            ProgramsSoftwareHover.Opacity = 1.0;
            _viewModel.ProgramAndApplicationsMouseEnter = true;
        }

        private void ProgramAndApplications_MouseLeave(object sender, MouseEventArgs e)
        {
            ProgramAndApplicationsTooltip.Visibility = System.Windows.Visibility.Collapsed;
            ProgramsSoftwareHover.Opacity = 0.0;
            _viewModel.ProgramAndApplicationsPressed = false;
            _viewModel.ProgramAndApplicationsMouseEnter = false;
        }

        /// <summary>
        /// Release completes the press set in the matching MouseDown: navigate first, then clear
        /// Pressed so the tile returns to its normal look. The four other MouseUp handlers do the
        /// same for their tiles.
        /// </summary>
        private void NetworkAndWireless_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.NavigateToNetworkAndWireless();
            _viewModel.NetworkAndWirelessPressed = false;
        }

        private void ProgramAndApplications_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.NavigateToProgramAndApplications();
            _viewModel.ProgramAndApplicationsPressed = false;
        }

        private void ExternalDevices_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.NavigateToExternalDevices();
            _viewModel.ExternalDevicesPressed = false;
        }

        private void StorageAndMedia_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.NavigateToStorageAndMedia();
            _viewModel.StorageAndMediaPressed = false;
        }

        private void SystemButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.NavigateToSystem();
            _viewModel.SystemPressed = false;
        }

        private void Quicklink1_Click(object sender, RoutedEventArgs e)
        {
            // Publishes a status-check event aimed at "-manualcheck" to StatusCheckXME
            // subscribers; the metric is logged after Publish returns.
            CrossModuleCommunication<StatusCheckXME>.Publish(new StatusCheckXME { EventTarget = "-manualcheck" });
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "StatusCheck", "Click");
        }

        private void Quicklink2_Click(object sender, RoutedEventArgs e)
        {
            // Reading Value builds the diagnostics plugin on first use, then asks it to navigate
            // to its own view.
            _diagnosticsView.Value.NavigateToView();
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "Diagnostic", "Click");
        }

        private void Quicklink3_Click(object sender, RoutedEventArgs e)
        {
            // When IsUACDisabled reports true, the user gets a localized notice and the method
            // returns before publishing the tune-up event or logging a metric.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                // Null is passed as the resource set here, unlike GetTitle, which names "Solve".
                string message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string caption = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");

                MessageBox.Show(message, caption);
                return;
            }
            CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME { EventTarget = "oneclickcare", EventPublisher = PUBLISHER_SYSTEMTUNEUP });
            MetricsController.LogItem("Troubleshooter", "QuickLinks", PUBLISHER_SYSTEMTUNEUP, "Click");
        }

        private void Quicklink4_Click(object sender, RoutedEventArgs e)
        {
            // Same IsUACDisabled guard as Quicklink3; on true nothing is published and no metric
            // is logged.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string caption = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");

                MessageBox.Show(message, caption);
                return;
            }

            // Passes no navigation manager, so the published self-heal event carries null for it.
            PublishToSelfHeal(null);
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "SelfHeal", "Click");
        }

        /// <summary>
        /// Call SelfHeal module for erase old task of SelfHeal.
        /// </summary>
        public void PublishToSelfHeal(INavigationManager navigationManager)
        {
            // Wraps the given navigation manager, which may be null, in a self-heal event and
            // publishes it to SolveSelfHealXME subscribers.
            SolveSelfHealXME solveSelfHealXME = new SolveSelfHealXME()
            {
                NavigationManager = navigationManager,
                EventTarget = "-launchSefHeal"
            };

            CrossModuleCommunication<SolveSelfHealXME>.Publish(solveSelfHealXME);
        }

        private void Quicklink5_Click(object sender, RoutedEventArgs e)
        {
            // The handler is subscribed before the launch so a finish event raised during
            // LaunchVCC is not missed. The current plugin state is saved before the panel drops to
            // Normal size, so the finish handler can bring back the layout from before the launch.
            _ISolveBL.VCCFinishEvent += new VCCFinishEventHandler(_ISolveBL_VCCFinishEvent);
            _ISolveBL.LaunchVCC();
            _navigationManager.SaveCurrentPluginState();
            _navigationManager.SetContentPanelSize(ShellState.Normal);
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "PELVOVANControlCenter", "Click");
        }

        /// <summary>
        /// Runs when the business layer raises VCCFinishEvent.
        /// </summary>
        void _ISolveBL_VCCFinishEvent()
        {
            Action action = () =>
            {
                _navigationManager.RestorePluginState();
            };
            // Invoke runs synchronously on the UI dispatcher at DataBind priority, so the state
            // saved in Quicklink5 is restored before this handler unsubscribes.
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            // A new delegate built from the same instance and method compares equal to the one
            // added in Quicklink5, so this removes that subscription and limits it to one finish
            // event.
            _ISolveBL.VCCFinishEvent -= new VCCFinishEventHandler(_ISolveBL_VCCFinishEvent);
        }

        private void Quicklink6_Click(object sender, RoutedEventArgs e)
        {
            // Launch only; unlike Quicklink5, the page state is not saved and the panel is not
            // resized.
            _ISolveBL.LaunchSupport();
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "On-LineSupport", "Click");
        }

        private void Quicklink7_Click(object sender, RoutedEventArgs e)
        {
            // A one-element argument array, published as CommandLineParametersXME for the
            // subscribing module to interpret.
            string[] commandParameters = new string[] { "-VAIOMANUAL" };

            CommandLineParametersXME commandLineParameters = new CommandLineParametersXME
            {
                CommandLineParameters = commandParameters
            };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(commandLineParameters);
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "PELVOVANManual", "Click");
        }

        private void ExternalDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the tile pressed; MouseUp or MouseLeave clears the flag again. The four other
            // MouseDown handlers do the same for their tiles.
            _viewModel.ExternalDevicesPressed = true;
        }

        private void StorageAndMedia_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.StorageAndMediaPressed = true;
        }

        private void SystemButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.SystemPressed = true;
        }

        private void ProgramAndApplications_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ProgramAndApplicationsPressed = true;
        }

        private void NetworkAndWireless_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.NetworkAndWirelessPressed = true;
        }

        /// <summary>
        /// Click handlers navigate without touching the Pressed flags, whereas the MouseUp handlers
        /// both navigate and clear them.
        /// </summary>
        private void ExternalDevices_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NavigateToExternalDevices();
        }

        private void ProgramAndApplications_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NavigateToProgramAndApplications();
        }

        private void NetworkAndWireless_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NavigateToNetworkAndWireless();
        }

        private void StorageAndMedia_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NavigateToStorageAndMedia();
        }

        private void SystemButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NavigateToSystem();
        }
    }
}
