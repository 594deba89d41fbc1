/*
 * Shows the partner contacts in a medium-size shell page backed by an imported
 * ContactAndSupportViewModel. MEF constructs it with the navigation manager and then sets the
 * localization and view model imports. The view model setter switches the contact type to
 * SonyPartners and binds it as DataContext. The title uses the resource key that the export
 * attribute lists, and the button forwards the grid's selected contact to the view model.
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
        "SonyPartnersView",
        "06.H_NavBar_A",
        "06.40_NavBar_A",
        PluginType.View,
        "ContactAndSupport",
        0,
        "CONTACT_AND_SUPPORT",
        "",
        "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SonyPartnersView : Page, IPlugin
    {
        #region Fields and Props
        private readonly INavigationManager _navigationManager;

        /// <summary>
        /// MEF sets this after the constructor returns.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private ContactAndSupportViewModel _viewModel;

        [Import]
        public ContactAndSupportViewModel ViewModel
        {
            get { return _viewModel; }
            // Setting ContactViewType before DataContext means bindings first evaluate with the
            // partners contact type.
            set
            {
                _viewModel = value;
                _viewModel.ContactViewType = ContactType.SonyPartners;
                DataContext = _viewModel;
            }
        }
        #endregion

        #region Constructor
        [ImportingConstructor]
        public SonyPartnersView(INavigationManager navigationManager)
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

        public string GetTitle()
        {
            // Uses the same key as the export attribute's third argument, looked up in the
            // ContactAndSupport resources.
            return (string)_localizationService.GetLocalizedResource("ContactAndSupport", "06.40_NavBar_A");
        }

        /// <summary>
        /// Null until SetParent has been called; otherwise the title comes from the parent plugin's
        /// Value, which creates that plugin on first access.
        /// </summary>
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

        public string HubKey { get { return "02.00_MenuItem_9"; } }
        public string HelpFilePath { get { return ""; } }
        public int HelpFileIndex { get { return 70200; } }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion

        /// <summary>
        /// With no Contact selected, null is forwarded unchanged to ExecuteContactAction.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Contact dataGridItem = DataGrid_Standard.SelectedItem as Contact;
            this.ViewModel.ExecuteContactAction(dataGridItem);
        }
    }
}
