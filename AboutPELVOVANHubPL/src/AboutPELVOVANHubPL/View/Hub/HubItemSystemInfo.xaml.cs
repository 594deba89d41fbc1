/*
 * Two tiles for the ABOUT_PELVOVAN hub, each exported with a title key, a text key and a priority
 * (10 and 40) that the hub view model uses to order them. Each tile holds a lazily imported
 * plugin. When clicked, a tile creates that plugin if needed and asks it to navigate to itself;
 * the system info tile logs a metric first. Plugin exposes the same Lazy, so callers can reach the
 * target without creating it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Metrics;


namespace AboutPELVOVANHubPL.View.Hub
{
    [HubItemExportAttribute("ABOUT_PELVOVAN", "09.H_HubAreaTitle_2a", "09.H_HubAreaText_2b", "AboutPELVOVANHub", 10)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemSystemInfo : UserControl, IHubItem
    {
    #region Member Variables

        /// <summary>
        /// The contract string is the same as the first argument of SystemInfoView's PluginExport.
        /// </summary>
        [Import("SystemInfoView")]
        private  Lazy<IPlugin, IPluginMetadata> _sysInfoView;

    #endregion // Member Variables

    #region Implementation

     public HubItemSystemInfo()
        {
            InitializeComponent();
        }

    #region IHubItem Implementation

        public System.Windows.UIElement GetHubItemVisual()
        {
            return this;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("AboutPELVOVAN", "SystemInformation", "Click");
            // Value creates the shared SystemInfoView on the first click; its NavigateToView
            // passes the page to the navigation manager.
            _sysInfoView.Value.NavigateToView();
        }

        public  Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _sysInfoView; }
        }

        public void Initialize()
        {
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;

        #endregion // IHubItem Implementation

    #endregion Implementation
    }

    [HubItemExportAttribute("ABOUT_PELVOVAN", "09.H_HubAreaTitle_4a", "09.H_HubAreaText_4b", "AboutPELVOVANHub", 40)]
    [PartCreationPolicy(CreationPolicy.Shared)]    
    public partial class HubItemTipsAndTricks : UserControl, IHubItem
    {
        /// <summary>
        /// The hub view model's own sorting drops tiles titled 09.H_HubAreaTitle_4a, so this tile
        /// is skipped on that path.
        /// </summary>
        [Import("TipsAndTricksView")]
        private Lazy<IPlugin, IPluginMetadata> _ttView;

        public HubItemTipsAndTricks()
        {
            InitializeComponent();
        }

        public System.Windows.UIElement GetHubItemVisual()
        {
            return this;
        }

        public void NavigateToContent()
        {
            _ttView.Value.NavigateToView();
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _ttView; }
        }

        public void Initialize()
        {
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
    }
}
