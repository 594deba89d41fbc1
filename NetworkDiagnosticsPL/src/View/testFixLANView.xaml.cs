/*
 * Provides a placeholder plugin page, exported as a shared MEF part under its own type, which the
 * diagnostics page's second issue button opens. Navigation goes through the imported navigation
 * manager, so the instance must come from the container, as it does through the GetInstanceOf call
 * there. Its title, hub key and help values are fixed, and it keeps no parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using MiteVelToolkit.Localization;

namespace NetworkDiagnosticsPL.View
{
    #region Exports for using NetworkDiagnosticsView

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(testFixLANView))]

    public partial class testFixLANView : UserControl , IPlugin
    {
        /// <summary>
        /// Filled in by MEF after construction, so NavigateToView works only on an instance the
        /// container has composed.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

    
        public testFixLANView()
        {
            this.InitializeComponent();
        }

        #region IPlugin
 
        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return "testFixLANView";
        }

        public NavItem GetParent()
        {
            return null;
        }     

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }        

        public void SetData(object data)
        {

        }
        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public BaseClasses.ShellState RequestedSize
        {
            get { return BaseClasses.ShellState.Expanded; }
        }

        public string HubKey
        {
            get { return "AdvancedToolTitle"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 0; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
        #endregion

       

       

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Only reports the click in a message box.
            MessageBox.Show("Next Button Clicked");
        }

      
    }
    #endregion

}
