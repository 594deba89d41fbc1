using AdvancedToolsPL.ViewModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Configuration;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The interface to modify the configuration settings of the diagnostics tool.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ConfigExport("01.5.8_SubMenuOption_1", "01.5.8_SubMenuOption_1", "AdvancedTools", 80, "", "")]
    public partial class DiagnosticsConfigView : UserControl, IConfig
    {  
        // -------------------------------
        // Private/Protected Fields
        // -------------------------------

        private DiagnosticsConfigVeiwModel _viewModel = null;
        private Window _parentWindow;
        // -------------------------------
        // Public Methods
        // -------------------------------

        /// <summary>
        /// Construction function
        /// </summary>
        public DiagnosticsConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// View model.
        /// </summary>
        [Import]
        public DiagnosticsConfigVeiwModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                this._viewModel = value;
                // DataContext is reset on every import, so the bindings always point at the
                // current view model.
                DataContext = value;
            }
        }

        /// <summary>
        /// This method is to return the config view to wizards
        /// </summary>
        /// <returns>System.Windows.UIElement</returns>
        public System.Windows.UIElement GetConfigView()
        {
            // The part is shared, so every caller gets this same element, and WPF lets it sit in
            // only one parent at a time.
            return this;
        }

        /// <summary>
        /// Save the config view setting.
        /// </summary>
        /// <param name="configurationWindow">Owner of this window.</param>
        public void SaveConfigView(System.Windows.Window configurationWindow)
        {
            // These calls need the ViewModel import satisfied; before composition it is null and
            // they throw.
            ViewModel.ConfigMgr.SaveConfigSetting(ViewModel.ConfigSettings);
        }

        /// <summary>
        /// Reload the config settings and apply to view.
        /// </summary>
        public void RestoreConfigView()
        {
            // The settings object is replaced, not edited, so the view shows whatever the manager
            // returns.
            ViewModel.ConfigSettings = ViewModel.ConfigMgr.RestoreConfigSetting();
        }

        /// <summary>
        /// Cacnel the setting. 
        /// </summary>
        public void Cancel()
        {
            // Discarding also goes through the manager; the view keeps no settings of its own.
            ViewModel.ConfigSettings = ViewModel.ConfigMgr.Cancel();
        }

        /// <summary>
        /// The help file path.
        /// </summary>
        public string HelpFilePath
        {
            get
            {
                // Null means no help file path; only the index below is given.
                return null;
            }
        }

        /// <summary>
        /// The help file index.
        /// </summary>
        public int HelpFileIndex
        {
            get
            {
                return 10201;
            }
        }

        /// <summary>
        /// Flag to determine if the admin right is needed. 
        /// </summary>
        public bool RequiresAdminPrivileges
        {
            get
            {
                // Opening this panel needs no elevation.
                return false;
            }
        }

        /// <summary>
        /// Owner window of configuration view.
        /// </summary>
        public Window ParentWindow { get => _parentWindow; set => _parentWindow = value; }
    }
}
