/*
 * Supplies the partners tile for the contact and support hub area, shown only when the contact
 * view model lists at least one partner entry. Clicking logs a metric and opens the imported
 * SonyPartnersView plugin.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.BaseClasses;
using System.Windows;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemSonyPartners.xaml
    /// </summary>
	[HubItemExport("CONTACT_AND_SUPPORT", "06.H_HubAreaTitle_4a", "06.H_HubAreaText_4b", "ContactAndSupport_Otherlink", 30)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemSonyPartners : UserControl, IHubItem
    {

        #region ImportSatisfying
        [Import("SonyPartnersView")]
        private Lazy<IPlugin, IPluginMetadata> _supportView;

        [Import]
        private ContactAndSupportViewModel _viewModel;

        #endregion

        public HubItemSonyPartners()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the control itself, not the view model.
            DataContext = this;
        }

        #region IHubItem Members

        #region IHubItem
        public UIElement GetHubItemVisual()
        {
            // Same chain as the web tile, but on SonyPartners: any null or an empty array returns
            // null, and short-circuiting keeps later members from being read on a null parent.
            if (this._viewModel == null
                 ||
                 this._viewModel.ContactAndSupportInfo == null
                 ||
                 this._viewModel.ContactAndSupportInfo.SonyPartners == null
                 ||
                 this._viewModel.ContactAndSupportInfo.SonyPartners.Length <= 0)
            {
                return null;
            }
            return this;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("ContactSupport", "Partners", "Click");
            this._supportView.Value.NavigateToView();
        }

        public System.Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // Exposes the lazy import itself, so the caller can read its metadata without creating
            // the view.
            get { return this._supportView; }
        }

        public void Initialize()
        {

        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
        #endregion
    }
}
