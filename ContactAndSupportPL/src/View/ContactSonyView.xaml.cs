/*
 * Provides the navigation page that lists support contacts for the contact-and-support plugin. MEF
 * builds one shared instance through the importing constructor, then injects the view model
 * through the ViewModel setter, which sets ContactType.ContactSony and makes it the data context.
 * The shell then drives the IPlugin members: NavigateToView hands the page to the navigation
 * manager, GetTitle and GetParent feed the breadcrumb, and a button click passes the grid's
 * selected contact back to the view model.
 */
namespace ContactAndSupportPL.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using ContactAndSupportPL.ViewModel;
    using MiteVelToolkit;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Plugins;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [PluginExport("ContactSonyView", "06.H_NavBar_A", "06.20_NavBar_A", PluginType.View, "ContactAndSupport", 0, "CONTACT_AND_SUPPORT", "", "")]

    public partial class ContactSonyView : Page, IPlugin
    {
        private readonly INavigationManager _navigationManager;

        /// <summary>
        /// Stays null until the shell calls SetParent, and while it is null GetParent returns null,
        /// so the page has no breadcrumb parent.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        private ContactAndSupportViewModel _viewModel;

        [Import]
        public ContactAndSupportViewModel ViewModel
        {
            set
            {
                this._viewModel = value;
                // The contact view type is set before DataContext, so bindings created by the
                // DataContext change already see it.
                this._viewModel.ContactViewType = ContactType.ContactSony;
                this.DataContext = _viewModel;
            }

            get
            {
                return this._viewModel;
            }
        }

        /// <summary>
        /// Constructor to initialise the Contact And Support PDU-1 Plugin
        /// When MEF instantiated, the ViewModel gets set through the properties.
        /// </summary>
        [ImportingConstructor]
        public ContactSonyView(INavigationManager navigationManager)
        {
            this.InitializeComponent();
            this._navigationManager = navigationManager;

        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // _localizationService is a field import filled after the constructor runs, so the
            // title can be read only after composition. The key matches the one given in
            // PluginExport.
            return this._localizationService.GetLocalizedResource<string>("ContactAndSupport", "06.20_NavBar_A");
        }

        public NavItem GetParent()
        {
            // Reading Value on the lazy parent creates that plugin on first use, just to get its
            // title for a one-level breadcrumb item.
            return this._parentPlugin != null ? new NavItem { ViewTitle = this._parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = this._parentPlugin } : null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            this._parentPlugin = plugin;
        }

        /// <summary>
        /// Incoming data is ignored, because the page's content comes only from the bound view
        /// model.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            this._navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Medium; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_9"; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 70300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The cast uses as, so no selection, or a row of another type, reaches
            // ExecuteContactAction as null.
            var selectedContact = this.DataGrid_Standard.SelectedItem as ContactAndSupportAPI.Contact;
            this.ViewModel.ExecuteContactAction(selectedContact);
        }

        [Import]
        private ILocalizationService _localizationService;
    }
}
