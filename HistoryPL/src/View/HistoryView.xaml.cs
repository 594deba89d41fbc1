using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using HistoryPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace HistoryPL.View
{
    /// <summary>
    /// This class is used to show the history information.
    /// </summary>
    [Export(typeof(HistoryView))]
    [PluginExport("HistoryView",
                  "02.00_MenuItem_8",
                  "08.00_NavBar_A",
                  PluginType.ViewPlugin,
                  "AdvancedTools",
                  10,
                  "ADVANCED_TOOLS",
                  "",
                  "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HistoryView : Page, IPlugin
    {
        Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private readonly INavigationManager _navigationManager;
        private HistoryViewModel _viewModel;

        [Import]
        private ILocalizationService _localizationService;

        TaskDialog _taskDialog;

        #region Public Properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        [Import]
        public HistoryViewModel ViewModel
        {
            // Every read of ViewModel calls DeleteTempItemFromHistory first, so reading it from a
            // handler below also has that side effect.
            get
            {
                _viewModel.DeleteTempItemFromHistory();

                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        bool _viewInitialized = false;
        public bool ViewInitialized { get { return _viewInitialized; } }
        #endregion

        /// <summary>
        /// Empty or null selections are ignored. If the selection is cleared with nothing added,
        /// the combo is set back to its first entry, so a filter is always selected.
        /// </summary>
        private void SearchFilter_SelectedValueChanged(Object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
            {
                var selectedItem = e.AddedItems[0] as string;
                if (String.IsNullOrEmpty(selectedItem)==false)
                {
                    ViewModel.FilterText = selectedItem;
                    ViewModel.RefreshCollectionView();
                }
            }
            else
            {
                if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0))
                {
                    if ((e.AddedItems == null) || (e.AddedItems.Count <= 0))
                    {
                        SearchFilter.FilterCombo.SelectedIndex = 0;
                    }
                }
            }
        }

		/// <summary>
		/// Handlers are hooked after InitializeComponent because the named elements exist only
		/// after it runs.
		/// </summary>
		[ImportingConstructor]
        public HistoryView(INavigationManager navigationManager)
        {
            InitializeComponent();
            _viewInitialized = true;
            _navigationManager = navigationManager;
			SearchFilter.FilterCombo.IsEnabled = true;
            SearchFilter.FilterCombo.SelectionChanged += SearchFilter_SelectedValueChanged;
            // Both grids share this handler, so sorting either one goes through the view model.
            dgHistory.Sorting += dgHistory_Sorting;
            dgSoftware.Sorting += dgHistory_Sorting;
        }

        private void dgHistory_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort. The view model sorts
            // instead, after the display arrays are reset.
            e.Handled = true;
            ViewModel.ResetCurrentDisplayArrays();
            DataGridColumn column = e.Column;

            ViewModel.ApplyColumnSort(ref column);
        }      

        /// <summary>
        /// Gets the ui view.
        /// </summary>
        /// <returns></returns>
        UIElement IPlugin.GetUIView()
        {
            return this;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <returns></returns>
        string IPlugin.GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>(string.Empty, "08.00_PageTitle_C");
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <returns></returns>
        NavItem IPlugin.GetParent()
        {
            // Returns null until SetParent has been called.
            if (_parentPlugin != null)
            {
                return new NavItem
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            }
            return null;
        }

        /// <summary>
        /// Sets the parent.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        void IPlugin.SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="data">The data.</param>
        void IPlugin.SetData(object data)
        {
        }

        /// <summary>
        /// Executes a navigation request to this plugin's view.
        /// </summary>
        void IPlugin.NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        /// <summary>
        /// Gets the requested size.
        /// </summary>
        /// <value>The requested size.</value>
        ShellState IPlugin.RequestedSize
        {
            get { return ShellState.Small; }
        }

        /// <summary>
        /// Setup breadcrumb with this key
        /// </summary>
        string IPlugin.HubKey
        {
            get
            {
                return "02.00_MenuItem_8";
            }
        }

        public string HelpFilePath
        {
            get
            {
                return "";
            }
        }

        public int HelpFileIndex
        {
            get
            {
                return (60300 + 0);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not to switch the plugins implementing this interface
        /// when a breadcrumb is created and clicked. If so, the view needs to hook into the
        /// NaviationManager.BreadcrumbClicked event and call 
        /// NavigationManager.RequestPluginActivation(this.GetUIView()) in the handler.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [switch plugin on create breadcrumb]; otherwise, <c>false</c>.
        /// </value>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        /// <summary>
        /// Handles the Click event of the HyperlinkMore control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void HyperlinkMore_Click(object sender, RoutedEventArgs e)
        {
            // More and Fewer act on dgHistory's current selection, not on the row whose link was
            // clicked. Nothing happens when no row is selected.
            Trace.WriteLine("HyperlinkMore_Click index: " + dgHistory.SelectedIndex);
            var selectedItem = dgHistory.SelectedItem as SoftwareData;
            if (selectedItem != null)
            {
                ViewModel.PerformMoreAction(selectedItem);
            }
        }

        /// <summary>
        /// Handles the Click event of the HyperlinkFewer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void HyperlinkFewer_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("HyperlinkFewer_Click index: " + dgHistory.SelectedIndex);
            var selectedItem = dgHistory.SelectedItem as SoftwareData;
            if (selectedItem != null)
            {
                ViewModel.PerformFewerAction(selectedItem);
            }
        }

        private void SwitchViewHyperlink_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ToggleFullHistoryView();
	        // The filter combo is enabled only while the full history view is shown.
	        SearchFilter.FilterCombo.IsEnabled = ViewModel.FullHistoryView;
        }

        private void HyperlinkDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = dgHistory.SelectedItem as SoftwareData;
            // The selection is passed as is, so the view model receives null when no row is
            // selected.
            ViewModel.PerformThirdLinkAction(selectedItem);
        }

        /// <summary>
        /// Handles the Click event of the HyperlinkExport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void HyperlinkExport_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = dgHistory.SelectedItem as SoftwareData;
            ViewModel.PerformSecondLinkAction(selectedItem);
        }

        /// <summary>
        /// Closing with a result makes that result the return value of Show in RestoreTaskDialog.
        /// The null check covers a click when no dialog has been created.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            if (null != _taskDialog)
                _taskDialog.Close(TaskDialogResult.Yes);
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            if (null != _taskDialog)
               _taskDialog.Close(TaskDialogResult.No);
        }

        // To display task dialog
        private TaskDialogResult RestoreTaskDialog()
        {
            // A new dialog is built on every call and kept in a field so the button handlers can
            // close it.
            _taskDialog = new TaskDialog();

            // The main window becomes the owner, so CenterOwner below positions the dialog over
            // it.
            _taskDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            // Closing the dialog without a button returns a result other than Yes, which
            // Hyperlink_Click treats as a refusal.
            _taskDialog.Cancelable = true;

            TaskDialogButton tdbResetYes = new TaskDialogButton("btnYes", _localizationService.GetLocalizedResource<string>("HistoryPL",
                "08.02_Button_2")); 
            tdbResetYes.Click += new EventHandler(btnYes_Click);
            // Yes is the default button and carries the elevation shield icon.
            tdbResetYes.Default = true;
            tdbResetYes.ShowElevationIcon = true;
            _taskDialog.Controls.Add(tdbResetYes);

            TaskDialogButton tdbResetNo = new TaskDialogButton("btnNo", _localizationService.GetLocalizedResource<string>("HistoryPL",
                "08.02_Button_3"));
            tdbResetNo.Click += new EventHandler(btnNo_Click);
            _taskDialog.Controls.Add(tdbResetNo);

            _taskDialog.InstructionText = String.Empty;
            _taskDialog.Caption = "PELVOVAN Care";
            _taskDialog.Icon = TaskDialogStandardIcon.Information;
            _taskDialog.Text = _localizationService.GetLocalizedResource<string>("HistoryPL",
                "08.02_Message_1");
            _taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            
            return _taskDialog.Show();
        }

        /// <summary>
        /// Open and Restore in both grids use this handler, and it reads the item of the row whose
        /// link was clicked. Preinstalled items need a Yes first, and any other answer stops here. VdcTemp
        /// items open the report window; every other category goes to PerformLinkAction.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = ((FrameworkContentElement)sender).DataContext as SoftwareData;
            if (selectedItem == null)
                return;

            if (selectedItem.Category == HistoryCategory.Preinstalled)
                if (RestoreTaskDialog() != TaskDialogResult.Yes)
                    return;

            if (selectedItem.Category == HistoryCategory.VdcTemp)
            {
                ReportViewerWindow vdcSummaryReportWindow = new ReportViewerWindow(selectedItem);
                vdcSummaryReportWindow.Show();
            }

            if (selectedItem.Category != HistoryCategory.VdcTemp)
                ViewModel.PerformLinkAction(selectedItem);
        }
		
        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            // ItemsSource must be set before SelectedIndex, or index 0 has no item to select.
            // Selecting it raises SelectionChanged, which applies the first filter.
            dgHistory.SelectedIndex = 0;
            this.SearchFilter.FilterCombo.ItemsSource = this.ViewModel.SearchCriteria;
            this.SearchFilter.FilterCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles the SizeChanged event of the DataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs" /> instance containing the event data.</param>
        private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;

            foreach (var column in dataGrid.Columns)
            {
                if (column.MinWidth > 0)
                {
                    // MinWidth is used as a percentage of the grid width minus 8. For example,
                    // ActualWidth 808 gives 800, so MinWidth 50, 20 and 30 become 400, 160 and
                    // 240. Columns with no MinWidth keep their width.
                    column.Width = column.MinWidth * (dataGrid.ActualWidth - 8) / 100;
                }
            }
        }
    }
}
