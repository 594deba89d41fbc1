using ManageMySoftwareAPI;
using System.CodeDom.Compiler;
using System.Windows;
using MiteVelToolkit.Localization;

namespace ManageMySoftwarePL.View
{
    /// <summary>
    /// Interaction logic for RestartPrompt.xaml
    /// Dialog for restart or shutdown
    /// </summary>
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class RestartPrompt : Window
    {
        ILocalizationService _localizationService;
        RestartShutDown _args;
        /// <summary>
        /// Restart or shutdown selection
        /// </summary>
        public RestartShutDown Args { get; set; }
        
        public RestartPrompt(RestartShutDown args, ILocalizationService localizationService)
        {
            InitializeComponent();
            _args = args;
            _localizationService = localizationService;
            this.SetUIBasedOnRestartOrShutDown();
        }
        #region private methods
        /// <summary>
        /// Set UI elements based on whether reboot or shutdown
        /// </summary>
        private void SetUIBasedOnRestartOrShutDown()
        {
            if (_args == RestartShutDown.Shutdown)
            {
                txtHeader.Text = this.GetL10nResource("10.11a_Heading_1");
                txtDescription.Text = this.GetL10nResource("10.11a_Message_2");
                BtnTextRestartNow.Text = this.GetL10nResource("10.11a_Button_3");
                BtnTextRestartLater.Text = this.GetL10nResource("10.11a_Button_4");
            }

        }

        /// <summary>
        /// User selected Restart Now
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRestartNow_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion
        /// <summary>
        /// Retrieves the localized resource for the supplied key.
        /// </summary>
        /// <param name="key">The key to use for lookup.</param>
        /// <returns>The localized string.</returns>
        private string GetL10nResource(string key)
        {
            return (_localizationService.GetLocalizedResource("ManageMySoftware", key) ?? string.Format("[{0}]", key)).ToString();
        }
    }
}
