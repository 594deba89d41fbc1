/*
 * Shows contact entries of the on-the-web kind as a navigable page plugin. MEF constructs it with
 * the navigation manager, then sets the localization field and the view model. The view model
 * setter switches the contact type to OnTheWeb and makes the view model the DataContext. A button
 * in the grid runs the selected contact's action through the view model. SetParent records the
 * plugin this page was opened from, and GetParent turns that into a breadcrumb item.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using System;
using MiteVel.Common.Controls;
using ContactAndSupportAPI;
using ContactAndSupportPL.ViewModel;
using System.Windows.Controls.Primitives;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;

namespace ContactAndSupportPL.View
{
	/// <summary>
	/// Interaction logic for OnTheWebView.xaml
	/// </summary>
	[PluginExport("OnTheWebView", "06.H_NavBar_A", "06.30_NavBar_A", PluginType.NativeView, "ContactAndSupport", 0, "CONTACT_AND_SUPPORT")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public partial class OnTheWebView : Page, IPlugin
	{
		private readonly INavigationManager _navigationManager;

		#region "ViewModel"
		[Import]
		private ILocalizationService _localizationService;

		/// <summary>
		/// Stays null until SetParent is called; GetParent depends on it.
		/// </summary>
		private Lazy<IPlugin, IPluginMetadata> _parentPlugin = null;

		private ContactAndSupportViewModel _viewModel;
		[Import]
		public ContactAndSupportViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				_viewModel = value;
				// The view model must be non-null here. If other parts import the same instance,
				// this assignment also changes the contact type they see.
				_viewModel.ContactViewType = ContactType.OnTheWeb;
				DataContext = _viewModel;
			}
        }

		#endregion

		#region "Constructors"
		[ImportingConstructor]
        public OnTheWebView(INavigationManager navigationManager)
		{
			InitializeComponent();
			_navigationManager = navigationManager;

        }
		#endregion

        #region "Other code"
        /// <summary>
        /// Execute Actions for buttons with Url or Phone number or ...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // action is null when no row is selected or the selected item is not a Contact; it is
            // passed on as is.
            Contact action = this.DataGrid_Standard.SelectedItem as Contact;
            ViewModel.ExecuteContactAction(action);
        }
        #endregion

		#region IPlugin Members
		public UIElement GetUIView()
		{
			return this;
		}

		public string GetTitle()
		{
			return (String)_localizationService.GetLocalizedResource("ContactAndSupport", "06.30_NavBar_A");
		}

		public MiteVelToolkit.NavItem GetParent()
		{
			if (_parentPlugin != null)
			{
				// Reading Value creates the parent plugin if it does not exist yet, so that its
				// title can be fetched for the breadcrumb.
				NavItem parentItem = new NavItem()
				{
					ViewTitle = _parentPlugin.Value.GetTitle(),
					Parent = null,
					ParentPlugin = _parentPlugin
				};
				return parentItem;
			}
			return null;
		}

		public void SetParent(System.Lazy<IPlugin, IPluginMetadata> plugin)
		{
            this._parentPlugin = plugin;
		}

		public void SetData(object data)
		{
			// Nothing for the moment			
		}

		public void NavigateToView()
		{
			_navigationManager.NavigateTo(this);
		}

		public MiteVelToolkit.BaseClasses.ShellState RequestedSize
		{
			get { return ShellState.Large; }
		}

        public string HubKey
        {
            get
            {
                // Same key as ContactAndSupportHubView, which ties this page to that hub.
                return "02.00_MenuItem_9";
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
                return 70100;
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

	}
}
