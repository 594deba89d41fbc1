using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Configuration;
using ManageMyUpdatePL.ViewModel;
using ManageMyUpdateAPI;

namespace ManageMyUpdatePL.View
{
    [ConfigExport("01.5.0_MenuOption_1", "UpdateConfig", "Update", 10, "ManageMyUpdate.EnableGURU", "true")]

    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UpdateConfigView : UserControl, IConfig
    {
        #region private members
        /// <summary>
        /// Set only through the imported ViewModel property; every IConfig member dereferences it,
        /// so they must not run before composition.
        /// </summary>
        private UpdateConfigVeiwModel _viewModel;
        #endregion private members

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateConfigView()
        {
            InitializeComponent();
        }
        #endregion constructor

        #region Import properties
        /// <summary>
        /// Property to import ViewModel
        /// </summary>
        [Import]
        public UpdateConfigVeiwModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // Gives the view model a back-reference to this view, so the two stay paired for
                // the shared instance's lifetime.
                _viewModel.ConfigView = this;
                // Binding is only established once the import is assigned, not in the constructor.
                this.DataContext = value;
            }
        }
        #endregion Import properites

        #region IConfig Members

        /// <summary>
        /// To get a view for configuration
        /// </summary>
        /// <returns>UserControl</returns>
        public UIElement GetConfigView()
        {
            //Load the new settings here
            _viewModel._configSettingMgr.GetConfigSetting();
            // Settings are reloaded each time the view is requested, so the page reflects current
            // stored values rather than edits from an earlier session.
            return this;
        }

        /// <summary>
        /// To save the settings
        /// </summary>
        public void SaveConfigView(Window configurationWindow)
        {
            //Save new settings here       
            _viewModel._configSettingMgr.SaveConfigSetting(_viewModel.ConfigSettings);
        }

        /// <summary>
        /// To restore settings in the view
        /// </summary>
        public void RestoreConfigView()
        {
            //Restore saved settings here
            _viewModel.ConfigSettings = _viewModel._configSettingMgr.RestoreConfigSetting();
        }

        /// <summary>
        /// To notify when the user has cancelled the settings
        /// </summary>
        public void Cancel()
        {
            //Restore the settings which were held current of the settings dialog was last launched
            _viewModel.ConfigSettings = _viewModel._configSettingMgr.Cancel();
        }

        #endregion IConfig Members


        #region IConfig Related Properties
        /// <summary>
        /// Property To View help of Window
        /// </summary>
        public string HelpFilePath
        {
            // Null means this page supplies no help file path; only the help index is given.
            get { return null; }
        }

        /// <summary>
        /// Property to set Help Id of window/view
        /// </summary>
        public int HelpFileIndex
        {
            // Fixed help topic identifier used by the configuration host.
            get { return 10212; }
        }

        /// <summary>
        /// Property to get RequireAdmin
        /// </summary>
        public bool RequiresAdminPrivileges
        {
            // The page is offered to non-admin users.
            get { return false; }
        }

        /// <summary>
        /// To set Parent Window
        /// </summary>
        public Window ParentWindow { get; set; }
        #endregion
    }
}
