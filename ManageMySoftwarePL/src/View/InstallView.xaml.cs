using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.CodeDom.Compiler;
using System.Windows.Input;
using ManageMySoftwareAPI;
using MiteVelToolkit.Metrics;
using ManageMySoftwarePL.ViewModel;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using MiteVelToolkit;
using MiteVel.Common.DataGridUtilities;

namespace ManageMySoftwarePL.View
{
    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    [PluginExport("InstallView", "02.00_MenuItem_6", "02.00_CommandLink_6b", PluginType.MVHubItem, "Software", 50, "SOFTWARE_HUB", "", "")]
    [Export(typeof(InstallView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class InstallView : Page, IPlugin
    {
        /// <summary>
        /// View Model instance of the ManageMySoftware component
        /// </summary>
        InstallViewModel _viewModel;

        /// <summary>
        /// Reference to the localization service
        /// </summary>
        [Import]
        private MiteVelToolkit.Localization.ILocalizationService _localizationService;

        /// <summary>
        /// Reference to Navigation Manager
        /// </summary>
        private readonly INavigationManager _navigationManager;

        /// <summary>
        /// View Model instance of the ManageMySoftware component
        /// </summary>
        [Import]
        public InstallViewModel ViewModel { set { _viewModel = value; DataContext = _viewModel; } }

        /// <summary>
        /// Handler for search box selction change
        /// </summary>
        private void SearchBox_SelectedValueChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem != null)
            {
                string selectedCategory = (sender as ComboBox).SelectedItem.ToString();
                _viewModel.FilterSoftwareList(selectedCategory, true);
                if (DataGrid_Software != null && DataGrid_Software.Items.Count > 0)
                {
                    // Scroll to the first software item and clear the selection
                    DataGrid_Software.ScrollIntoView(DataGrid_Software.Items[0]);
                    DataGrid_Software.SelectedIndex = -1;
                }
            }
            else
            {
                (sender as ComboBox).SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Constructor for the class
        /// </summary>
        [ImportingConstructor]
        public InstallView(INavigationManager manager)
        {
            InitializeComponent();
            _navigationManager = manager;
            this.DataGrid_Software.Loaded += new RoutedEventHandler(this.DataGrid_Software_Loaded);

            SearchFilter.FilterCombo.IsEnabled = true;
            SearchFilter.FilterCombo.SelectionChanged += SearchBox_SelectedValueChanged;
        }

        private void DataGrid_Software_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid_Software.SelectedIndex = -1;
            SearchFilter.FilterCombo.ItemsSource = _viewModel.SearchCriteria;
            SearchFilter.FilterCombo.SelectedIndex = 0;

            // Give the last column the width left over by the other columns
            int noOfColumns = DataGrid_Software.Columns.Count;

            if (noOfColumns > 0)
            {
                double fixedWidth = 0;
                for (int i = 0; i < noOfColumns - 1; i++)
                {
                    fixedWidth += DataGrid_Software.Columns[i].MinWidth;
                }
                DataGrid_Software.Columns[noOfColumns - 1].Width = DataGrid_Software.ActualWidth - fixedWidth;
            }

            _viewModel.ShowProgressBar = false;
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            return this;
        }
        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("ManageMySoftware", "10.00_PageTitle_C");
        }
        public NavItem GetParent()
        {
            return null;
        }
        public void SetParent(System.Lazy<IPlugin, IPluginMetadata> plugin)
        {

        }
        public void SetData(object data)
        {

        }
        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }
        public ShellState RequestedSize { get { return ShellState.ExpandedTabBar; } }
        public string HubKey { get { return "02.00_MenuItem_6"; } }
        public string HelpFilePath
        {
            get
            {
                return string.Empty;
            }
        }

        public int HelpFileIndex
        {
            get
            {
                return 40100;
            }
        }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion
        void LearnHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var item = DataGrid_Software.SelectedItem as SoftwareItem;
            MetricsController.LogItem("ManageSoftware", item.Name, "Learn More");
            _viewModel.GotoLearnFlowView(item);
        }

        void InstallHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var item = DataGrid_Software.SelectedItem as SoftwareItem;
            MetricsController.LogItem("ManageSoftware", item.Name, "AtoNose");
            _viewModel.GotoManageUpdateView(item);
        }

        void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.InstallCurrentSoftware(DataGrid_Software.SelectedItem, false);
        }

        void UninstalllButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.UninstallCurrentSoftware(DataGrid_Software.SelectedItem, false);
        }

        void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RestoreCurrentSoftware(DataGrid_Software.SelectedItem, false);
        }

        void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            SoftwareItem currItem = DataGrid_Software.SelectedItem as SoftwareItem;
            MetricsController.LogItem("ManageSoftware", currItem.Name, "Update", "Click");
            _viewModel.UpdateCurrentSoftware(currItem);
        }

        private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var sizedDataGrid = sender as DataGrid;
            int idx = 0;
            foreach (var col in sizedDataGrid.Columns)
            {
                idx++;
                if (col.MinWidth <= 0) continue;
                col.Width = col.MinWidth * ((sizedDataGrid.ActualWidth - 35) / 100);
            }
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridAids.CloseDetailsWindow(DataGrid_Software, sender, e);
        }

        // Keep the items' selection flags in step with the grid's selection
        private void DataGrid_Software_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (SoftwareItem addedItem in e.AddedItems)
                addedItem.IsSelected = true;
            foreach (SoftwareItem removedItem in e.RemovedItems)
                removedItem.IsSelected = false;
        }
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            var gridRow = DataGridAids.FindRowIndexOfClickedElement(DataGrid_Software, (DependencyObject)sender);
            if (gridRow != -1)
                ((SoftwareItem)DataGrid_Software.Items[gridRow]).IsHovered = true;
        }
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            var gridRow = DataGridAids.FindRowIndexOfClickedElement(DataGrid_Software, (DependencyObject)sender);
            if (gridRow != -1)
                ((SoftwareItem)DataGrid_Software.Items[gridRow]).IsHovered = false;
        }
    }
}
