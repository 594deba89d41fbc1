/*
 * Supplies the registration tile for the about area of the hub and opens the imported registry and
 * warranty plugin when clicked. Each click logs a metric before navigating, and whether the tile
 * is shown depends on a single view model property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Plugins;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.BaseClasses;
using System.ComponentModel.Composition;
using MiteVelToolkit.Metrics;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemRegistration.xaml
    /// </summary>
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_5a", "09.H_HubAreaText_5b", "ContactAndSupport_Registration", 31)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemRegistration : UserControl, IHubItem
    {
        #region "Imports"
        /// <summary>
        /// Named import of the registry and warranty view; HubItemRegistrationAndWarranty imports
        /// the same export name.
        /// </summary>
        [Import("RegistryAndWarrantyView")]
        private Lazy<IPlugin, IPluginMetadata> _rwView;

        [Import]
        private ContactAndSupportViewModel _viewModel;

        #endregion

        public HubItemRegistration()
        {
            // Unlike the web and partner tiles, no DataContext is set here.
            InitializeComponent();
        }

        #region IHubItem Members

        public UIElement GetHubItemVisual()
        {
            // The tile is shown only when the view model exists and MyPELVOVANOtherContact is
            // non-null. No length or content check is made, unlike the web and partner tiles.
            if (this._viewModel == null
                 ||
                 this._viewModel.MyPELVOVANOtherContact == null)
            {
                return null;
            }
            return this;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("AboutPELVOVAN", "Registration", "Click");
            // Value creates the registry and warranty plugin on first access; later clicks get the
            // same instance back from the Lazy.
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
