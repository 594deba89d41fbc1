/*
 * Shows the warranty and registration contacts in a medium-size shell page backed by the imported
 * ContactAndSupportViewModel. MEF builds the page with the navigation manager and then fills the
 * localization service and view model imports. Assigning the view model switches it to MyPELVOVAN
 * contacts and binds it. The title depends on whether a warranty contact exists, and the button
 * hands the grid's selected contact to the view model.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ContactAndSupportAPI;
using ContactAndSupportPL.ViewModel;

using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace ContactAndSupportPL.View
{
    [PluginExport(
        "RegistryAndWarrantyView",
        "09.H_NavBar_A",
        "09.H_HubAreaTitle_5a",
        PluginType.View,
        "ContactAndSupport",
        0,
        "ABOUT_PELVOVAN",
        "",
        "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RegistryAndWarrantyView : Page, IPlugin
    {
        #region Fields and Props
        private readonly INavigationManager _navigationManager;

        /// <summary>
        /// MEF fills this after construction, so it is null inside the constructor.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private ContactAndSupportViewModel _viewModel;

        [Import]
        public ContactAndSupportViewModel ViewModel
        {
            get { return _viewModel; }
            // Runs when MEF satisfies the import; ContactViewType is set before DataContext, so
            // bindings first see the view model already switched to this page's contact type.
            set
            {
                _viewModel = value;
                _viewModel.ContactViewType = ContactType.MyPELVOVAN;
                DataContext = _viewModel;
            }
        }
        #endregion

        #region Constructor
        [ImportingConstructor]
        public RegistryAndWarrantyView(INavigationManager navigationManager)
        {
            this.InitializeComponent();
            this._navigationManager = navigationManager;
        }
        #endregion

        #region implement IPlugine

        public UIElement GetUIView()
        {
            return this;
        }

        /// <summary>
        /// Picks "09.04_PageTitle_C" when MyPELVOVANWarrantyContact is null and
        /// "09.04_PageTitle_C1" otherwise; the ViewModel import must already be set.
        /// </summary>
        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>(
                "ContactAndSupport",
                this.ViewModel.MyPELVOVANWarrantyContact == null
                      ? "09.04_PageTitle_C"
                      : "09.04_PageTitle_C1");
        }

        public NavItem GetParent()
        {
            if (this._parentPlugin != null)
            {
                return new NavItem()
                {
                    ViewTitle = this._parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = this._parentPlugin,
                };
            }

            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// The data argument is ignored.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Medium; }
        }
        public string HubKey { get { return "02.00_MenuItem_5"; } }

        public string HelpFilePath { get { return ""; } }
        public int HelpFileIndex { get { return 30300; } }

        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion

        /// <summary>
        /// SelectedItem gives null when nothing is selected or the item is not a Contact, and that
        /// null is still passed to ExecuteContactAction.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Contact dataGridItem = DataGrid_Standard.SelectedItem as Contact;
            this.ViewModel.ExecuteContactAction(dataGridItem);
        }
    }
}
