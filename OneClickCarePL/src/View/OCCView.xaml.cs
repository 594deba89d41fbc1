using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using OneClickCarePL.ViewModel;

namespace OneClickCarePL.View
{
    /// <summary>
    /// One-click care's page: a tab for each tile (performance, security, system settings, in the order of
    /// StatusType) with its state, its number of issues and its items, and the tile's Check and Fix All. Its
    /// module opens it at a tile (SetData) on the switches of the tray's icon.
    /// </summary>
    [Export(typeof(OCCView))]
    [PluginExport("OCCView", "05.00_PageTitle_C", "05.00_PageTitle_C", PluginType.View, "OneClickCarePL", 20, "ONE_CLICK_CARE", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OCCView : Page, IPlugin
    {
        private readonly INavigationManager _navigationManager;
        private readonly OCCViewModel _viewModel;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [ImportingConstructor]
        public OCCView(INavigationManager navigationManager, OCCViewModel viewModel)
        {
            _navigationManager = navigationManager;
            // The tabs select their first tile while they are made, which sets the view model's tile.
            _viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // While a tile has no items yet, the view model offers to check them all.
            _viewModel.IsOneClickCareValid();
        }

        private void Tiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.ModelViewType = (StatusType)Tiles.SelectedIndex;
        }

        private void MoreInformation_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ExecuteMoreInfo(((FrameworkElement)sender).DataContext);
        }

        public string HubKey
        {
            get { return "05.00_PageTitle_C"; }
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Free; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return HelpTopic.GetHelpIndex(_viewModel.ModelViewType, string.Empty); }
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _viewModel.FilterPluginTitle;
        }

        public NavItem GetParent()
        {
            return _parentPlugin == null ? null
                : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>The tile to show, a StatusType.</summary>
        public void SetData(object data)
        {
            if (data is StatusType)
            {
                Tiles.SelectedIndex = (int)(StatusType)data;
            }
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }
    }
}
