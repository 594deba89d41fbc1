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
    /// The hardware diagnostics page: the tests this computer offers and the tests other plug-ins
    /// add (PluginExtensionExport "AdvancedTools", "Diagnostics"). Other pages open it by its name,
    /// "DiagnosticsView".
    /// </summary>
    [PluginExport("DiagnosticsView", "02.00_MenuItem_8", "08.10_NavBar_A", PluginType.ViewPlugin, "AdvancedTools", 20, "ADVANCED_TOOLS", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class DiagnosticsView : UserControl, IPlugin
    {
        private readonly INavigationManager _navigationManager;
        private readonly ILocalizationService _localizationService;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [ImportingConstructor]
        public DiagnosticsView(DiagnosticsViewModel viewModel, INavigationManager navigationManager, ILocalizationService localizationService)
        {
            InitializeComponent();
            DataContext = viewModel;
            _navigationManager = navigationManager;
            _localizationService = localizationService;
        }

        public string HubKey { get { return "ADVANCED_TOOLS"; } }
        public ShellState RequestedSize { get { return ShellState.Small; } }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        public string HelpFilePath { get { return null; } }
        public int HelpFileIndex { get { return 10200; } }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>("AdvancedTools", "08.10_PageTitle_C");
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

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }
    }
}
