/*
 * Hosts the Contact and Support hub page as a shared plugin part for the shell. MEF fills the
 * navigation and localization fields and the view model property after construction, so the
 * IPlugin members only work once composition has run. Setting the view model also makes it the
 * page's DataContext, which is how the XAML bindings reach it. NavigateToView hands this page to
 * the navigation manager. The title uses the same resource key as the hub key and the export's
 * menu label.
 */
using System.ComponentModel.Composition;
using System;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for ContactAndSupportHubView.xaml
    /// </summary>
	[PluginExport("02.00_MenuItem_9", "02.00_Description_9a", PluginType.NativeView, "ContactAndSupport", 50, "CONTACT_AND_SUPPORT")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ContactAndSupportHubView : Page, IPlugin
    {
        #region "Imports"
        [Import]
        private INavigationManager _navigationManager;

        private ContactAndSupportHubViewModel _viewModel;

        [Import]
        private ILocalizationService _localizationService;
        #endregion

        public ContactAndSupportHubView()
        {
            InitializeComponent();
        }

        #region "Properties"

        /// <summary>
        /// Private import setter: each value MEF assigns replaces both the field and the
        /// DataContext, keeping the two in step.
        /// </summary>
        [Import]
        private ContactAndSupportHubViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;

                DataContext = value;
            }
        }

        #endregion
        #region IPlugin Members

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>(String.Empty, "02.00_MenuItem_9");
        }

        public MiteVelToolkit.NavItem GetParent()
        {
            // Returns no parent item, unlike OnTheWebView, which builds one once SetParent has
            // been called.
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
            this._navigationManager.NavigateTo(this);
        }

        public MiteVelToolkit.BaseClasses.ShellState RequestedSize
        {
            get { return ShellState.Large; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_9"; }
        }
        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 70000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion
    }
}
