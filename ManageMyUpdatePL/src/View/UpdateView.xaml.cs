/*
 * Lists software updates in a grid and is exported as a shared shell plugin page that wires grid
 * and checkbox events to an update view model. The view model is injected through the ViewModel
 * setter, which sets the data context and subscribes to its property changes. When the update list
 * arrives, the page marks itself initialized and clears the selection unless a software id came in
 * through SetData. Loading the grid starts a thread-pool timer that periodically asks the view
 * model to refresh, and unloading disposes that timer. Row checkboxes push their state to the view
 * model, then the group header checkbox is recomputed by walking the visual tree.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ManageMyUpdatePL.Converter;
using ManageMyUpdatePL.ViewModel;
using MiteVel.Common.DataGridUtilities;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;

namespace ManageMyUpdatePL.View
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>

    [PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExport("UpdateView", "02.00_MenuItem_6", "02.00_CommandLink_6c",
        PluginType.Shell, "Software", 20, "SOFTWARE_HUB", "", "")]
    [Export(typeof(UpdateView))]
    public partial class UpdateView : System.Windows.Controls.Page, IPlugin
    {
        /// <summary>
        /// Assigned through the imported ViewModel setter after construction, not in the
        /// constructor.
        /// </summary>
        private ManageMyUpdatePL.ViewModel.UpdateViewModel _viewModel;
        private readonly INavigationManager _navigationManager;

        /// <summary>
        /// Set by SetParent; GetParent builds a breadcrumb NavItem from it, or returns null when
        /// none was set.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        /// <summary>
        /// Name of the software to preselect, passed in through SetData. Empty means no
        /// preselection, and DoUIWork then clears the grid selection.
        /// </summary>
        private string _callInSoftwareId = string.Empty;
        /// <summary>
        /// Row indexes tracked by DataGrid_SelectionChanged, where -1 means nothing has been
        /// recorded yet; a move to a higher index while a checkbox has focus triggers CheckIt.
        /// </summary>
        private int _previousSelectedIndex = -1;
        private int _currentSelectedIndex = -1;

        /// <summary>
        /// True while a row checkbox has keyboard focus; Checkbox_GotFocus sets it and
        /// Checkbox_LostFocus clears it.
        /// </summary>
        private bool _gotFocus = false;
        /// <summary>
        /// Becomes true in DoUIWork once the update list has arrived, and CheckForUpdatesBtn_Click
        /// resets it; while it is false, CheckBoxChecked clears the grid selection.
        /// </summary>
        private bool _Initlized = false;

        /// <summary>
        /// Thread-pool timer created by InstallRefreshTimer and disposed on unload; its callback
        /// runs off the UI thread.
        /// </summary>
        private Timer _AutoRefreshTimer;

        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private ILaunchBrowser _launchBrowser;

        /// <summary>
        /// MEF calls this constructor first and fills the imported fields and the ViewModel
        /// property afterwards, so _viewModel is not available here.
        /// </summary>
        [ImportingConstructor]
        public UpdateView(INavigationManager navigationManager)
        {
            this.InitializeComponent();

            // When a localization service is registered, the page language follows its current
            // culture, which drives culture-sensitive formatting in bindings.
            var localization = ApplicationService.GetInstanceOf<ILocalizationSupport>();

            if (localization != null)
            {
                this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(localization.GetCurrentCultureName());
            }

            _navigationManager = navigationManager;
            // Loaded Event
            this.swUpdateView.Loaded += UpdateViewLoaded;
            this.swUpdateView.Unloaded += UpdateViewUnloaded;

            // Selects the second row if the grid already holds more than one item;
            // SetSelectedIndex resets the selection on load.
            if (this.swUpdateView.Items.Count > 1)
            {
                this.swUpdateView.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread every RefreshMinutes and calls the view
        /// model directly, not through the dispatcher.
        /// </summary>
        private void PageAutoRefreshTimer(object state)
		{
			_viewModel.ControlledRefresh();
		}

        /// <summary>
        /// Starts the refresh timer, refreshes once right away, then applies any preselection from
        /// SetData. InstallRefreshTimer only creates a timer while the field is null, so the second
        /// call adds no timer if the first one created it.
        /// </summary>
        void UpdateViewLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InstallRefreshTimer();
            _viewModel.ControlledRefresh();
            SetSelectedIndex();
            InstallRefreshTimer();
        }

        void UpdateViewUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
			// Disposing and nulling the timer lets the next Loaded event create a fresh one.
			if (_AutoRefreshTimer != null)
			{
				_AutoRefreshTimer.Dispose();
				_AutoRefreshTimer = null;
			}
		}

		private void InstallRefreshTimer()
		{
			if (_AutoRefreshTimer == null)
			{
				// Both the first delay and the repeat interval equal RefreshMinutes. For example,
				// 15 gives a first refresh 15 minutes after load and one every 15 minutes after
				// that. With zero, the callback fires at once and only once, because a zero period
				// disables repetition.
				TimeSpan dueTime = new TimeSpan(0, _viewModel.RefreshMinutes, 0);
				TimeSpan period = new TimeSpan(0, _viewModel.RefreshMinutes, 0);

				_AutoRefreshTimer = new Timer(
					new TimerCallback(PageAutoRefreshTimer)
					, null
					, dueTime
					, period);
			}
		}

		/// <summary>
		/// Reacts only when GotUpdatesList turns true; every other property name falls through to
		/// the default case.
		/// </summary>
		private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "GotUpdatesList":
                    if (_viewModel.GotUpdatesList)
                    {
                        // PropertyChanged may be raised on a worker thread. In that case DoUIWork
                        // is queued on the UI dispatcher after a short pause; on the UI thread it
                        // is called directly.
                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            Thread.Sleep(500);
                            this.Dispatcher.BeginInvoke(new DoUIWorkDelegate(this.DoUIWork), new object[0]);
                        }
                        else
                        {
                            this.DoUIWork();
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        private delegate void DoUIWorkDelegate();

        /// <summary>
        /// Marks the list as loaded and, when SetData requested no software, leaves the grid
        /// without a selected row.
        /// </summary>
        private void DoUIWork()
        {
            _Initlized = true;

            if (_callInSoftwareId == string.Empty)
            {
                this.swUpdateView.SelectedIndex = -1;
            }
        }

        private void swUpdateView_Loaded(object sender, RoutedEventArgs e)
        {
            SetSelectedIndex();
        }

        /// <summary>
        /// Clears the selection, then selects the row whose Name equals _callInSoftwareId. The
        /// search runs only when an id is set and the grid has more than one item, so a single-item
        /// list is never preselected. The view model is then told whether any row is selected.
        /// </summary>
        private void SetSelectedIndex()
        {
            this.swUpdateView.SelectedIndex = -1;
            if (_callInSoftwareId != string.Empty && this.swUpdateView.Items.Count > 1)
            {
                foreach (ManageMyUpdateAPI.UpdateSoftwareItem item in this.swUpdateView.Items)
                {
                    if (item.Name == _callInSoftwareId)
                    {
                        // The first matching row wins when names repeat, because the loop breaks
                        // on it.
                        this.swUpdateView.SelectedItem = item;
                        this.swUpdateView.SelectedIndex = this.swUpdateView.Items.IndexOf(item);
                        break;
                    }
                }
            }

            if (_viewModel != null)
            {
                _viewModel.IsSelectingASoftware = (this.swUpdateView.SelectedIndex == -1 ? false : true);
            }
        }

        // when the grid is not enabled, it will not set IsChecked as expected, we should do it manaully.
        private void CheckBoxPreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the disabled grid from processing the click, and the
            // state is toggled here instead: null and false become true, and true becomes false.
            e.Handled = true;
            var cb = (CheckBox)sender;
            cb.IsChecked = cb.IsChecked == null ? true : !cb.IsChecked;
        }

        /// <summary>
        /// Keeps the previous and current row index. When the selection moves to a higher row while
        /// a checkbox has focus, that row's CheckedUpdate is toggled on a thread-pool thread.
        /// Example: moving from row 2 to row 5 gives previous 2 and current 5, so CheckIt runs;
        /// moving from 5 back to 3 gives previous 5 and current 3, so it does not.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.DataGrid dataGrid = sender as System.Windows.Controls.DataGrid;

            System.Diagnostics.Trace.WriteLine("[DetailedGrid_SelectionChanged] DataGrid: " + dataGrid);
            if (dataGrid.SelectedIndex >= 0)
            {
                if (_currentSelectedIndex != dataGrid.SelectedIndex)
                {
                    _previousSelectedIndex = _currentSelectedIndex;
                    _currentSelectedIndex = dataGrid.SelectedIndex;
                }
                ManageMyUpdateAPI.UpdateSoftwareItem selectedItem = dataGrid.SelectedItem as ManageMyUpdateAPI.UpdateSoftwareItem;
                if (_previousSelectedIndex < _currentSelectedIndex && _gotFocus)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(CheckIt, selectedItem);
                }
            }

            // Runs even when no row is selected, so the view model sees false once the selection
            // is cleared.
            _viewModel.IsSelectingASoftware = (dataGrid.SelectedIndex == -1 ? false : true);
        }

        /// <summary>
        /// DataGridAids closes any open details window for this click, then the selection flag is
        /// synced again.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        	DataGridAids.CloseDetailsWindow(this.swUpdateView, sender, e);
            _viewModel.IsSelectingASoftware = (this.swUpdateView.SelectedIndex == -1 ? false : true);
        }

        /// <summary>
        /// Runs on a thread-pool thread: it waits 100 ms after the selection change, then flips the
        /// item's CheckedUpdate off the UI thread.
        /// </summary>
        private void CheckIt(object o)
        {
            ManageMyUpdateAPI.UpdateSoftwareItem selectedItem = (ManageMyUpdateAPI.UpdateSoftwareItem)o;
            System.Threading.Thread.Sleep(100);
            selectedItem.CheckedUpdate = !(selectedItem.CheckedUpdate);
            System.Diagnostics.Trace.WriteLine("[CheckIt] ReceiveNewsletter: " + selectedItem.CheckedUpdate);
        }

        private void Checkbox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            bool? bChecked = checkbox.IsChecked;

            System.Diagnostics.Trace.WriteLine("[SelectItemCheckbox_LostFocus] IsChecked: " + bChecked);
            // Once the flag is cleared, selection changes no longer toggle rows through CheckIt.
            _gotFocus = false;
        }

        private void Checkbox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            bool? bChecked = checkbox.IsChecked;

            System.Diagnostics.Trace.WriteLine("[SelectItemCheckbox_GotFocus] IsChecked: " + bChecked);
            // While the flag is set, moving the selection to a higher row in
            // DataGrid_SelectionChanged toggles that row.
            _gotFocus = true;     
        }

        /// <summary>
        /// Sends the clicked row's state to the view model, then refreshes the update-all button,
        /// the total download size and the group header checkbox, in that order.
        /// </summary>
        private void CheckBoxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Before the update list has arrived, a check event clears the grid selection.
            if (_Initlized == false)
            {
                this.swUpdateView.SelectedIndex = -1;
            }

            CheckBox checkbox = (CheckBox)sender;
            // An index of -1 means the checkbox could not be mapped to a row. The per-row update
            // is then skipped, but the totals and the header are still recomputed.
            int index = DataGridAids.FindRowIndexOfClickedElement(this.swUpdateView, checkbox);
            if (index != -1)
            {
                _viewModel.CheckSelectedSoftware(index, checkbox.IsChecked.Value);
            }
            _viewModel.RefreshUpdateAllButton();
            _viewModel.CalculateTotalDownloadSize();
            UpdateGroupCheckBox(checkbox);
        }

        /// <summary>
        /// Finds the Expander around the checkbox and, inside it, the header checkbox named
        /// CategoryCheckbox. Nothing changes if either is missing.
        /// </summary>
        void UpdateGroupCheckBox(DependencyObject checkbox)
        {
            Expander parentExp = FindAncestor<Expander>(checkbox);
            if ( null != parentExp)
            {
                CheckBox header = FindChild<CheckBox>(parentExp, "CategoryCheckbox");
                if ( null != header )
                {
                    // All-selected takes precedence when both flags are true; a mixed selection
                    // gives the indeterminate state.
                    if ( _viewModel.IsAllSoftwareSelectedInGroup)
                        header.IsChecked = true;
                    else if (_viewModel.IsAllSoftwareUnselectedInGroup)
                        header.IsChecked = false;
                    else
                        header.IsChecked = null; // indeterminate
                }
            }
        }

    /// <summary>
    /// Depth-first search below parent for the first T whose Name equals childName. A T child with
    /// another name is not searched further, because only non-T children are recursed into. For the
    /// same reason, a null or empty childName always yields null, as does a parent that is neither
    /// Visual nor Visual3D.
    /// </summary>
    public static T FindChild<T>(DependencyObject parent, string childName)
        where T : DependencyObject
    {
        T foundChild = null;

        if (parent is Visual || parent is Visual3D)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (null != child)
                {
                    T childType = child as T;
                    if (childType == null)
                    {
                        // recursively drill down the tree
                        foundChild = FindChild<T>(child, childName);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null) break;
                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        var frameworkElement = child as FrameworkElement;
                        // If the child's name is set for search
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            // if the child's name is of the request name
                            foundChild = (T)child;
                            break;
                        }
                    }
                }
            }
        }

        return foundChild;
    }

        /// <summary>
        /// Climbs VisualTreeHelper parents recursively and returns the nearest T. It returns null
        /// at the root or when element is neither Visual nor Visual3D.
        /// </summary>
        private T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            T obj = default(T);
            if ((element is Visual) || (element is Visual3D))
            {
                DependencyObject parentElement = VisualTreeHelper.GetParent(element);
                if (parentElement != null)
                {
                    if (!(parentElement is T))
                    {
                        obj = this.FindAncestor<T>(parentElement);
                    }
                    else
                    {
                        obj = (T)parentElement;
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Recovers the group from the header checkbox's ToolTip through the converter's
        /// ConvertBack, then applies the header state to that group's items. The indeterminate
        /// state (null) changes nothing.
        /// </summary>
        private void GroupCheckboxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateGroupToStringConverter converter = new UpdateGroupToStringConverter();
            ManageMyUpdateAPI.SoftwareUpdateGroup updateGroup = (ManageMyUpdateAPI.SoftwareUpdateGroup)converter.ConvertBack(((CheckBox)sender).ToolTip, typeof(String), null, null);
            CheckBox cb = sender as CheckBox;
            bool? bChecked = cb.IsChecked;

            if (bChecked != null)
                CheckAllCategorySoftwareItems(updateGroup, ((CheckBox)sender).IsChecked.Value);
        }

        /// <summary>
        /// Sets CheckedUpdate on every grid item whose Group equals group; items in other groups
        /// keep their state.
        /// </summary>
        public void CheckAllCategorySoftwareItems(ManageMyUpdateAPI.SoftwareUpdateGroup group, bool bChecked)
        {
            int count = 0;

            foreach (ManageMyUpdateAPI.UpdateSoftwareItem updateSoftwareItem in this.swUpdateView.Items)
            {
                if (updateSoftwareItem.Group == group)
                {
                    updateSoftwareItem.CheckedUpdate = bChecked;
                    count++;
                }
            }
        }

        /// <summary>
        /// Resetting _Initlized makes row check events clear the selection until the refreshed list
        /// arrives and DoUIWork runs again.
        /// </summary>
        private void CheckForUpdatesBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _Initlized = false;
            _viewModel.CheckUpdateSoftwareLists();
        }

        #region OS Independent Methods

        public System.Windows.UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // _localizationService is an MEF field import, so the title can only be looked up
            // after composition.
            return _localizationService.GetLocalizedResource<string>("ManageMyUpdate", "11.00_PageTitle_C");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin != null)
            {
                return new NavItem()
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = this._parentPlugin
                };
            }
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Stores the text form of the data for SetSelectedIndex; a null argument leaves the
        /// previous id in place.
        /// </summary>
        public void SetData(object data)
        {
            if (data != null)
            {
                _callInSoftwareId = data.ToString();
            }
        }

        /// <summary>
        /// MEF injects the view model here. The setter binds it as DataContext and subscribes to
        /// PropertyChanged, which is how the page learns the update list has arrived.
        /// </summary>
        [Import]
        public ManageMyUpdatePL.ViewModel.UpdateViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel;

                _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            }
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        #endregion

        #region IPlugin impl

        public MiteVelToolkit.BaseClasses.ShellState RequestedSize
        {
            get
            {
                return MiteVelToolkit.BaseClasses.ShellState.NoSize;
            }
        }

        public string HubKey
        {
            // Same key as the second argument of the PluginExport attribute on this class.
            get { return "02.00_MenuItem_6"; }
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
                return 40200;
            }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Resolves ILaunchBrowser from ApplicationService if the import is unset and opens the
        /// absolute URI. It then marks the event handled so the hyperlink does not navigate by
        /// itself, and logs the click under SoftwareUpdate.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (_launchBrowser == null)
            {
                _launchBrowser = ApplicationService.GetInstanceOf<ILaunchBrowser>();
            }

            _launchBrowser.LaunchBrowser(e.Uri.AbsoluteUri);
            e.Handled = true;
            MetricsController.LogItem("SoftwareUpdate", e.Uri.AbsoluteUri, "Click");
        }

        private void HistoryHyperlink_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.GotoHistoryView();
        }

        /// <summary>
        /// One button serves both actions: it cancels when the selected item's update is running
        /// and installs the selected item otherwise. Exceptions from either call are caught and
        /// ignored.
        /// </summary>
        private void InstallBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ManageMyUpdateAPI.UpdateSoftwareItem currentUpdateSoftware = (ManageMyUpdateAPI.UpdateSoftwareItem)this.swUpdateView.SelectedItem;
                if (currentUpdateSoftware != null && currentUpdateSoftware.UpdateRunning == true)
                {
                    _viewModel.Cancel();
                }
                else
                {
                    _viewModel.InstallIndividualSoftware(this.swUpdateView.SelectedItem);
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// When a row checkbox's enabled state changes, the enclosing group header's enabled state
        /// follows the view model's EnableCheckForUpdatesBtn flag rather than the row checkbox.
        /// </summary>
        private void CheckBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            Expander parentExp = FindAncestor<Expander>(checkbox);
            if (null != parentExp)
            {
                CheckBox header = FindChild<CheckBox>(parentExp, "CategoryCheckbox");
                if (null != header)
                {
                    header.IsEnabled = _viewModel.EnableCheckForUpdatesBtn;
                }
            }
         }
    }
}
