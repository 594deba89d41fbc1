/*
 * Hosts the network diagnostics page as a shared MEF plugin that answers the shell's IPlugin
 * queries with fixed values and a localized title. MEF first calls the importing constructor,
 * which loads the XAML and records the normal cursor. It then sets the imported view model, which
 * becomes the DataContext, gets a reference back to this page and has its AutoFixCommand run at
 * once. UpdateUI switches between the wait cursor and the recorded one, and the AutoFix button
 * starts the view model's AutoFix1 through a delegate call. The three issue buttons open the
 * shared test views through the application service.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Localization;
using NetworkDiagnosticsPL.ViewModel;

namespace NetworkDiagnosticsPL.View
{   
    #region Exports for using NetworkDiagnosticsView

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [PluginExport("NetworkDiagnosticsPlugin", "02.00_MenuItem_7", "AdvancedToolTitle", PluginType.NetworkDiagnostics, "NetworkDiagnostics", 90, "VND", "", "")]
    public partial class NetworkDiagnosticsView : Page , IPlugin
    {
        /// <summary>
        /// Matches AutoFix1's signature so the AutoFix button can start it with BeginInvoke.
        /// </summary>
        private delegate bool AutoFixDelegate();

        private readonly INavigationManager _navigationManager;

        [Import]
        NetworkDiagnosticsViewModel ViewModel
        {
            // Runs when MEF supplies the view model, after the constructor. The order matters: the
            // view model becomes the DataContext and gets its myNDView reference to this page
            // before AutoFixCommand runs, so anything the command does through myNDView finds it
            // already set.
            set
            {
                _ndViewModel = value;
                DataContext = _ndViewModel;
                _ndViewModel.myNDView = this;
                _ndViewModel.AutoFixCommand.Execute(null); 
                
            }
        }

        NetworkDiagnosticsViewModel _ndViewModel;

        [Import]
        ILocalizationService _localizationService;

        /// <summary>
        /// Stays null until SetParent is called; GetParent checks for that.
        /// </summary>
        Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [ImportingConstructor]
        public NetworkDiagnosticsView(INavigationManager navigationManager)
        {
            try
            {
                this.InitializeComponent();
                this._navigationManager = navigationManager;
                // Remembered so UpdateUI(false) can restore whatever cursor the page started with.
                _defaultCursor = this.Cursor;
            }
            catch (Exception e)
            {
                // The exception is shown and not rethrown, so the part is still created even when
                // the XAML fails to load.
                MessageBox.Show("Can not initial NetworkDiagnosticsView: " + e.Message);
            }
           
        }
        #region IPlugin
        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("NetworkDiagnostics", "NDTitle");
        }

        public NavItem GetParent()
        {
            // Without a parent this returns null; reading Value creates the parent plugin if it
            // does not exist yet, so that its title can be read.
            if (_parentPlugin != null)
            {
                return new NavItem()
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    ParentPlugin = _parentPlugin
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

        public BaseClasses.ShellState RequestedSize
        {
            get { return BaseClasses.ShellState.Expanded; }
        }

        public string HubKey
        {
            get { return "";}
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 50300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        private System.Windows.Input.Cursor _defaultCursor;

        /// <summary>
        /// Has the same signature as UpdateUI, so UpdateUI can be wrapped in it.
        /// </summary>
        public delegate void UpdateUIDelegate(bool arg);
        /// <summary>
        /// true shows the wait cursor; false restores the cursor saved in the constructor.
        /// </summary>
        public void UpdateUI(bool state)
        {
            if (state)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;                        
            }
            else
            { 
                this.Cursor = _defaultCursor;
            }
        }      

        private void issue1_Click(object sender, RoutedEventArgs e)
        {
         
            // The test views are exported as shared parts, so every click resolves the same
            // instance and navigates to it.
            testView test = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<testView>();
            test.NavigateToView();
        }

        private void issue2_Click(object sender, RoutedEventArgs e)
        {
           testFixLANView test2 = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<testFixLANView>();

                      test2.NavigateToView();
        }

        private void issue3_Click(object sender, RoutedEventArgs e)
        {
            testFixWLANView test = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<testFixWLANView>();

            test.NavigateToView();
        }

       

        private void AutoButton_Click(object sender, RoutedEventArgs e)
        {
            NetworkDiagnosticsView.AutoFixDelegate af = new NetworkDiagnosticsView.AutoFixDelegate(_ndViewModel.AutoFix1);
            // BeginInvoke runs AutoFix1 on a thread-pool thread and returns at once; with no
            // callback given, its bool result is never collected.
            af.BeginInvoke(null, null);
           
        }
    
    }
    #endregion
}
