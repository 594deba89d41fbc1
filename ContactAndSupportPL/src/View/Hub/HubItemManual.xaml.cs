/*
 * Supplies a hub tile in the ABOUT_PELVOVAN area. When clicked, it launches the manual through the
 * view model instead of navigating to a page.
 */
namespace ContactAndSupportPL.View.Hub
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using ContactAndSupportPL.ViewModel;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Metrics;
    using MiteVelToolkit.Plugins;

    [PartCreationPolicy(CreationPolicy.Shared)]    
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_3a", "09.H_HubAreaText_3b", "ContactAndSupport_Manual", 30)]
    public partial class HubItemManual : UserControl, IHubItem
    {
        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemManual()
        {
            this.InitializeComponent();
        }

        public UIElement GetHubItemVisual()
        {
            // The tile is offered only when the view model has a manual contact. Otherwise null
            // hides it.
            return this._viewModel != null && this._viewModel.MyPELVOVANManualContact != null ? this : null;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("AboutPELVOVAN", "PELVOVANManual", "Click");
            // The click is logged even when the view model is missing, and in that case it does
            // nothing else.
            if (this._viewModel != null) this._viewModel.LaunchManual();
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // No plugin page sits behind this tile, so null is returned.
            get { return null; }
        }

        public void Initialize()
        {
        }


        public event EventHandler<HubItemTextEventArgs> TextChange;
    }
}
