/*
 * Adds a Network Diagnostics entry to the Network group of the Solve area as one shared part, and
 * shows itself as that entry's visual. A click on the entry calls NavigateToContent. That gives
 * the imported Network Diagnostics plugin the network list view as its parent, logs a start
 * metric, then asks the plugin to show its view.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
#endregion

namespace NetworkDiagnosticsPL.View
{
    
    [PluginExtensionExport("Solve", "Network", "NetworkDiagnostics", "NDTitle", "TroubleShootingString1", 0)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class NetworkDiagnosticsTroubleshootingExtensionView : UserControl, IPluginExtension
    {

        #region Metrics
        private const string MetricsArea = "NetworkDiag";
        private const string MetricsAction = "Start";
        private const string MetricsResult = "Click";
        #endregion

        
        [Import("NetworkDiagnosticsPlugin")]
        Lazy<IPlugin, IPluginMetadata> _plugin;
        [Import("NetworkListView")]
        Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        public NetworkDiagnosticsTroubleshootingExtensionView()
        {
            InitializeComponent();
        }

        #region IPluginExtension members

        public UIElement GetPluginExtensionVisual
        {
            get { return this; }
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _plugin; }
        }

        /// <summary>
        /// This method is called when the user clicks on this plugin toolbutton
        /// </summary>
        public void NavigateToContent()
        {

            // The parent is set before NavigateToView on each click, so the plugin gets the
            // network list view as its parent before it navigates.
            _plugin.Value.SetParent(_parentPlugin);
            MetricsController.LogItem(MetricsArea, MetricsAction, MetricsResult);
            _plugin.Value.NavigateToView();
        }
        #endregion
    }
}
