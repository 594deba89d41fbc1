using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LearnPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using System.ComponentModel;
using LearnAPI;
using MiteVelToolkit.Metrics;
using System.Windows.Data;
using LearnPL.Controls;


namespace LearnPL.View
{
    /// <summary>
    /// Interaction logic for LearnView.xaml
    /// 
    /// This is the view of the Learn page.
    /// </summary>
    [Export()]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [PluginExport("LearnView", "10.H_HubAreaTitle_2a", "10.H_HubAreaText_2b", PluginType.UI, "LearnView", 10, "SOFTWARE_HUB")]

    public partial class LearnView : Page, IPlugin
    {
        private LearnViewModel _viewModel;

        [Import]
        public LearnViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;

                _viewModel.ForceRefreshScreen += RefreshScreen;
                // These bindings are made in the setter because _searchBox is only assigned in the
                // constructor. The setter adds another handler each time it runs, so assigning the
                // view model twice doubles the refresh.
                _searchBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SoftwareSearchItems") { Source = _viewModel });
                _searchBox.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedSearchItem") { Source = _viewModel });
                _searchBox.SelectionChanged += SearchBox_SelectionChanged;
            }
        }
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private readonly ComboBox _searchBox;

        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LearnView()
        {
            InitializeComponent();
            // The combo inside FilterControl is taken here, and the ViewModel setter depends on it
            // being assigned already.
            _searchBox = _SearchFilter.FilterCombo;
            _searchBox.IsEnabled = true;
        }

        #endregion

        #region Public Methods

        private void RefreshScreen(Object sender, EventArgs e)
        {
            // Refreshing the default view of the grid source reapplies its filter and sort.
            Action refreshGridAction = delegate
            {
                CollectionViewSource.GetDefaultView(
 DataGrid_Standard.ItemsSource).Refresh();
                
            };
            // ContextIdle delays the refresh until pending input and render work is done; Invoke
            // blocks the caller until then.
            Dispatcher.Invoke(refreshGridAction,
                System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        #region IPlugin Members

        /// <summary>
        /// Return page as that plugin's UI
        /// </summary>
        /// <returns></returns>
        UIElement IPlugin.GetUIView()
        {
            return this;
        }

        /// <summary>
        /// Plugin Title
        /// </summary>
        /// <returns></returns>
        string IPlugin.GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("LearnView", "10.H_HubAreaTitle_2a");
        }

        /// <summary>
        /// Return this plugin's parent.
        /// </summary>
        /// <returns></returns>
        NavItem IPlugin.GetParent()
        {
            if (_parentPlugin != null)
                return new NavItem
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            return null;
        }

        /// <summary>
        /// No data for this plugin.
        /// </summary>
        /// <param name="data"></param>
        public void SetData(object data)
        {
            
        }

        /// <summary>
        /// Navigate to this view
        /// </summary>
        public void NavigateToView()
        {
            // Resets to the first sub-view each time the page is opened.
            _viewModel.ViewSelectorIndex = 0;
            _navigationManager.NavigateTo(this, null);
            
        }

        /// <summary>
        /// Size of the software hub window when this view is active
        /// </summary>
        public ShellState RequestedSize
        {
            get { return ShellState.Expand; }
        }

        /// <summary>
        /// Global Plugin key
        /// </summary>
        public string HubKey
        {
            get { return "02.00_MenuItem_6"; }
        }


        /// <summary>
        /// Help URL
        /// </summary>
        public string HelpFilePath
        {
            get { return ""; }
        }

        /// <summary>
        /// Help File Index
        /// </summary>
        public int HelpFileIndex
        {
            get { return 40300; }
        }

        /// <summary>
        /// Does Navigation to this plugin change plugin title in the header
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        /// <summary>
        /// Set this plugins parent
        /// </summary>
        /// <param name="plugin"></param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        #endregion
        #endregion

        #region Private Methods

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The click handler reads the item of the row whose button was clicked.
            var element = sender as FrameworkElement;
            var item = element != null ? element.DataContext as SoftwareItem : null;
            if (item == null)
                return;
            // Only the last path segment is logged. For example, "C:\Apps\Tool.exe" is logged as
            // "Tool.exe", and a path with no backslash is logged whole.
            int idx = item.PathLongDecription.LastIndexOf('\\');
            var applicationName = idx == -1 ? item.PathLongDecription : item.PathLongDecription.Substring(idx+1);
            MetricsController.LogItem("Learn", applicationName, "Click");
            ICollectionView source = CollectionViewSource.GetDefaultView(DataGrid_Standard.ItemsSource);
            _viewModel.GotoCoverFlowView(source, item);
        }

        private void SearchBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // The search box selection drives the filter through the view-model binding, so the
            // grid view is refreshed to reapply it.
            CollectionViewSource.GetDefaultView(
 DataGrid_Standard.ItemsSource).Refresh();
            
        }

        #endregion
    }
}
