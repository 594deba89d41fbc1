using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AdvancedToolsPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The recovery and restore page: recovery media, reinstalling the applications and drivers,
    /// the recovery partition, system and data restore, the BIOS setup.
    /// </summary>
    [Export(typeof(RecoveryView))]
    [PluginExport("RecoveryView", "02.00_MenuItem_8", "08.30_NavBar_A", PluginType.ViewPlugin, "AdvancedTools", 30, "ADVANCED_TOOLS", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RecoveryView : UserControl, IPlugin
    {
        private readonly RecoveryViewModel _viewModel;
        private readonly INavigationManager _navigationManager;
        private readonly ILocalizationService _localizationService;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [ImportingConstructor]
        public RecoveryView(RecoveryViewModel viewModel, INavigationManager navigationManager, ILocalizationService localizationService)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
            _navigationManager = navigationManager;
            _localizationService = localizationService;
        }

        public string HubKey { get { return "ADVANCED_TOOLS"; } }
        public ShellState RequestedSize { get { return ShellState.Small; } }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        public string HelpFilePath { get { return null; } }
        public int HelpFileIndex { get { return 10300; } }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>("AdvancedTools", "08.30_PageTitle_C");
        }

        public NavItem GetParent()
        {
            return _parentPlugin == null ? null
                : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
        }

        public void SetData(object data)
        {
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>Shows the page; what it offers is asked again each time.</summary>
        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
            _viewModel.RefreshAvailability();
        }
    }
}
