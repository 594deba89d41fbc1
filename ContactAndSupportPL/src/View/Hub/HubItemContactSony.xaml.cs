/*
 * Supplies a hub tile that opens the contact page. After construction, MEF fills in the view model
 * and a lazy reference to the plugin exported as "ContactSonyView". The hub asks GetHubItemVisual
 * whether to show the tile and calls NavigateToContent when the tile is clicked.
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
    [HubItemExport("CONTACT_AND_SUPPORT", "06.H_HubAreaTitle_2a", "06.H_HubAreaText_2b", "ContactAndSupport_Contact", 10)]
    public partial class HubItemContactSony : UserControl, IHubItem
    {

        [Import]
        private ContactAndSupportViewModel _viewModel;

        /// <summary>
        /// Imported by contract name, so it resolves to the ContactSonyView page, which is created
        /// only when Value is first read during navigation.
        /// </summary>
        [Import("ContactSonyView")]
        private Lazy<IPlugin, IPluginMetadata> _supportView;

        public HubItemContactSony()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        public UIElement GetHubItemVisual()
        {
            // Returns null, which hides the tile, unless the view model has contact info with at
            // least one ContactSony entry. An empty array hides the tile as well.
            return this._viewModel != null && this._viewModel.ContactAndSupportInfo != null && this._viewModel.ContactAndSupportInfo.ContactSony != null && this._viewModel.ContactAndSupportInfo.ContactSony.Length > 0 ? this : null;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("ContactSupport", "ContactSony", "Click");
            this._supportView.Value.NavigateToView();
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return this._supportView; }
        }

        public void Initialize()
        {
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
    }
}
