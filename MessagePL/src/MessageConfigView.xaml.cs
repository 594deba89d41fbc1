/*
 * Provides the messages settings page. The imported view model becomes the control's DataContext.
 * The save, restore and cancel calls each move the view model's ConfigSettings to or from that
 * view model's _configSettingMgr. The part is shared, so one instance and one view model serve
 * every request for this page. The import must therefore have run before any of these calls.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MessagePL.ViewModel;
using MiteVelToolkit.Configuration;

namespace MessagePL.View
{
    [ConfigExport("01.5.1_MenuOption_1", "MessageConfig", "Message", 20, "Message.DisplayNotificationSettings", "True")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MessageConfigView : UserControl, IConfig
    {
        private MessageConfigViewModel _viewModel;

        /// <summary>
        /// Setting the view model also sets DataContext, so the XAML bindings follow whatever
        /// instance is imported.
        /// </summary>
        [Import]
        public MessageConfigViewModel ViewModel 
        {
            set 
            {
                _viewModel = value;
                DataContext = value;
            }
            get 
            {
                return _viewModel;
            }
        }

        public MessageConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// returns this back to the Configview consumer
        /// </summary>
        public UIElement GetConfigView()
        {
            return this;
        }

        public void SaveConfigView(Window configurationWindow)
        {
            _viewModel._configSettingMgr.SaveConfigSetting(ViewModel.ConfigSettings);
        }

        public void RestoreConfigView()
        {
            // Restore and Cancel both replace ConfigSettings with the object the manager returns
            // rather than editing the current one in place.
            ViewModel.ConfigSettings = _viewModel._configSettingMgr.RestoreConfigSetting();
        }

        public void Cancel()
        {
            ViewModel.ConfigSettings = _viewModel._configSettingMgr.Cancel();
        }
        
        public string HelpFilePath
        {
            get { return null; }
        }

        public int HelpFileIndex
        {
            get { return 10200; }
        }

        public bool RequiresAdminPrivileges
        {
            get { return false; }
        }

        public Window ParentWindow { get; set; }
    }
}
