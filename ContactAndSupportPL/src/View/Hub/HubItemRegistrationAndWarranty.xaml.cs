/*
 * Declares a second tile for the about area that points at the same registry and warranty plugin
 * as HubItemRegistration, but never provides a visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Plugins;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.BaseClasses;
using System.ComponentModel.Composition;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemRegistrationAndWarranty.xaml
    /// </summary>
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_5a1", "09.H_HubAreaText_5b1", "ContactAndSupport", 30)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemRegistrationAndWarranty : UserControl, IHubItem
    {
        #region "Imports"
        [Import("RegistryAndWarrantyView")]
        private Lazy<IPlugin, IPluginMetadata> _rwView;

        [Import]
        private ContactAndSupportViewModel _viewModel;

        #endregion

        public HubItemRegistrationAndWarranty()
        {
            InitializeComponent();
        }

        #region IHubItem Members

        public UIElement GetHubItemVisual()
        {
            // Always null, the result the other tiles return when their content is missing; the
            // imported view model is not consulted.
            return null;
        }

        public void NavigateToContent()
        {
            // No metric is logged here, unlike HubItemRegistration; Value creates the plugin on
            // first access.
            this._rwView.Value.NavigateToView();
        }

        public System.Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return this._rwView; }
        }

        public void Initialize()
        {

        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }

}
