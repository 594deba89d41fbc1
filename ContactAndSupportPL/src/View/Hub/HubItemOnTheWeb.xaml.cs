/*
 * Supplies the On the Web tile for the contact and support hub area and opens the imported
 * OnTheWebView plugin when clicked. The tile is offered only when the contact view model holds at
 * least one on-the-web entry.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.BaseClasses;
using System.Windows;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.Metrics;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemOnTheWeb.xaml
    /// </summary>
    [HubItemExport("CONTACT_AND_SUPPORT", "06.H_HubAreaTitle_3a", "06.H_HubAreaText_3b", "ContactAndSupport_OnTheWeb", 20)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemOnTheWeb : UserControl, IHubItem
    {
        #region "Imports"
        [Import("OnTheWebView")]
        private Lazy<IPlugin, IPluginMetadata> _supportView;
        
        [Import]
        private ContactAndSupportViewModel _viewModel;

        #endregion

        public HubItemOnTheWeb()
        {
            InitializeComponent();
            // Binds the XAML to this control itself rather than to the view model.
            DataContext = this;
        }

        #region IHubItem Members

        public UIElement GetHubItemVisual()
        {
            // Any null link in the chain or an empty OnTheWeb array yields null instead of the
            // control. Evaluation stops at the first null, so later members are never read on a
            // null parent.
            if (this._viewModel == null
                 ||
                 this._viewModel.ContactAndSupportInfo == null
                 ||
                 this._viewModel.ContactAndSupportInfo.OnTheWeb == null
                 ||
                 this._viewModel.ContactAndSupportInfo.OnTheWeb.Length <= 0)
            {
                return null;
            }
            return this;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("ContactSupport", "Web", "Click");
            // Reading Value creates the target plugin on first use, after the metric has been
            // logged.
            this._supportView.Value.NavigateToView();
        }

        public System.Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return this._supportView; }
        }

        public void Initialize()
        {

        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
